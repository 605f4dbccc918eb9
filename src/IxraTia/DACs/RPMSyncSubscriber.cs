/*
 * Database table of sync subscribers. Each row says which entity type a business-process event
 * feeds into the sync queue and which field in the event row identifies the record. Noteid acts as
 * the handler ID: the customization plugin seeds rows with fixed Noteids. The handler factory
 * looks a subscriber up by Noteid and wraps it in an RPMCustomEventAction, which copies these
 * settings into each queue entry.
 */
using PX.Data;
using PX.Objects.CR;
using System;
namespace IxraTia.DACs
{
	/// <summary>
	/// Opening a subscriber record navigates to RPMSyncSubscriberMaint.
	/// </summary>
	[PXPrimaryGraph(typeof(RPMSyncSubscriberMaint))]
	[Serializable]
	[PXCacheName("RPMSyncSubscriber")]
	public class RPMSyncSubscriber : PXBqlTable, IBqlTable, IBqlTableSystemDataStorage
	{
		#region Id
		[PXDBIdentity(IsKey = true)]
		[PXUIField(DisplayName = "Id")]
		public virtual int? Id { get; set; }
		public abstract class id : PX.Data.BQL.BqlInt.Field<id> { }
		#endregion
		#region Active
		/// <summary>
		/// New subscribers start out active. The plugin also sets this value explicitly.
		/// </summary>
		[PXDBBool()]
		[PXDefault(true)]
		[PXUIField(DisplayName = "Active")]
		public virtual bool? Active { get; set; }
		public abstract class active : PX.Data.BQL.BqlBool.Field<active> { }
		#endregion
		#region Tstamp
		/// <summary>
		/// Row version used by the framework for concurrency checks.
		/// </summary>
		[PXDBTimestamp()]
		[PXUIField(DisplayName = "Tstamp")]
		public virtual byte[] Tstamp { get; set; }
		public abstract class tstamp : PX.Data.BQL.BqlByteArray.Field<tstamp> { }
		#endregion
		#region CreatedByID
		[PXDBCreatedByID]
		public virtual Guid? CreatedByID { get; set; }
		public abstract class createdByID : PX.Data.BQL.BqlGuid.Field<createdByID> { }
		#endregion
		#region CreatedByScreenID
		[PXDBCreatedByScreenID]
		public virtual string CreatedByScreenID { get; set; }
		public abstract class createdByScreenID : PX.Data.BQL.BqlString.Field<createdByScreenID> { }
		#endregion
		#region CreatedDateTime
		[PXDBCreatedDateTime()]
		[PXUIField(DisplayName = "Created Date Time")]
		public virtual DateTime? CreatedDateTime { get; set; }
		public abstract class createdDateTime : PX.Data.BQL.BqlDateTime.Field<createdDateTime> { }
		#endregion
		#region LastModifiedByID
		[PXDBLastModifiedByID]
		public virtual Guid? LastModifiedByID { get; set; }
		public abstract class lastModifiedByID : PX.Data.BQL.BqlGuid.Field<lastModifiedByID> { }
		#endregion
		#region LastModifiedByScreenID
		[PXDBLastModifiedByScreenID]
		public virtual string LastModifiedByScreenID { get; set; }
		public abstract class lastModifiedByScreenID : PX.Data.BQL.BqlString.Field<lastModifiedByScreenID> { }
		#endregion
		#region LastModifiedDateTime
		[PXDBLastModifiedDateTime()]
		[PXUIField(DisplayName = "Last Modified Date Time")]
		public virtual DateTime? LastModifiedDateTime { get; set; }
		public abstract class lastModifiedDateTime : PX.Data.BQL.BqlDateTime.Field<lastModifiedDateTime> { }
		#endregion
		#region Noteid
		/// <summary>
		/// Doubles as the business-process handler ID. The factory expects at most one row per
		/// value, because it calls SingleOrDefault. The plugin assigns fixed GUIDs here instead of
		/// letting the note attribute create them.
		/// </summary>
		[PXNote]
		[PXUIField(DisplayName = "Noteid")]
		public virtual Guid? Noteid { get; set; }
		public abstract class noteid : PX.Data.BQL.BqlGuid.Field<noteid> { }
		#endregion
		#region Name
		/// <summary>
		/// The plugin checks by name whether a subscriber already exists, so two rows with the same
		/// name make it skip the insert.
		/// </summary>
		[PXDBString(1000, IsUnicode = true)]
		[PXUIField(DisplayName = "Name")]
		public virtual string Name { get; set; }
		public abstract class name : PX.Data.BQL.BqlString.Field<name> { }
		#endregion

		#region SyncEntityType
		/// <summary>
		/// Copied unchanged into each queue entry's UsrEntityType, for example "Customer" or
		/// "Item".
		/// </summary>
		[PXDBString(1000)]
		[PXUIField(DisplayName = "Sync Entity Type")]
		public virtual string SyncEntityType { get; set; }
		public abstract class syncEntityType : PX.Data.BQL.BqlString.Field<syncEntityType> { }

		#endregion
		#region SyncSetName

		/// <summary>
		/// Copied into each queue entry's UsrSyncSetName. The seeded subscribers leave it null.
		/// </summary>
		[PXDBString(1000)]
		[PXUIField(DisplayName = "Sync Set Name")]
		public virtual string SyncSetName { get; set; }
		public abstract class syncSetName : PX.Data.BQL.BqlString.Field<syncSetName> { }

		#endregion
		#region PrimaryRecordFieldName

		/// <summary>
		/// The event action lowercases the first letter and matches keys equal to it or ending in
		/// "_" plus it. For example, "AcctCD" becomes "acctCD" and matches "BAccount_acctCD". If
		/// the value is null or blank, the first value in the row is used instead.
		/// </summary>
		[PXDBString(1000)]
		[PXUIField(DisplayName = "Primary Record Field Name")]
		public virtual string PrimaryRecordFieldName { get; set; }
		public abstract class primaryRecordFieldName : PX.Data.BQL.BqlString.Field<primaryRecordFieldName> { }

		#endregion
	}
}
