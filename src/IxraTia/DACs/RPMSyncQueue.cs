/*
 * Declares a queue row for one record to be synchronized with RPM: the entity and record, the
 * branch, an entity type and a sync set name, a status, and a creation time and note ID that the
 * framework fills in.
 */
using PX.Data;
using System;
namespace IxraTia.DACs
{
	/// <summary>
	/// A record waiting to be synchronized with RPM: queued by business events, re-sent by the export.
	/// </summary>
	[Serializable]
	[PXCacheName("RPMSyncQueue")]
	public class RPMSyncQueue : PXBqlTable, IBqlTable
	{
		#region Id
		/// <summary>
		/// The database assigns Id on insert, and it is the only key, so the same entity record can
		/// be queued more than once.
		/// </summary>
		[PXDBIdentity(IsKey = true)]
		[PXUIField(DisplayName = "Id")]
		public virtual int? Id { get; set; }
		public abstract class id : PX.Data.BQL.BqlInt.Field<id> { }
		#endregion
		#region EntityID
		[PXDBInt()]
		[PXUIField(DisplayName = "Entity")]
		public virtual int? EntityID { get; set; }
		public abstract class entityID : PX.Data.BQL.BqlInt.Field<entityID> { }
		#endregion
		#region EntityRecordID
		/// <summary>
		/// The record's identifier is text of up to 255 characters, while EntityID is an integer.
		/// </summary>
		[PXDBString(255, IsUnicode = true)]
		[PXUIField(DisplayName = "Entity Record ID")]
		public virtual string EntityRecordID { get; set; }
		public abstract class entityRecordID : PX.Data.BQL.BqlString.Field<entityRecordID> { }
		#endregion
		#region Status
		/// <summary>
		/// New rows default to 0, labelled Processing; 1 is Completed and 2 is Failed.
		/// </summary>
		[PXDBInt()]
		[PXDefault(0)]
		[PXIntList(new[] { 0, 1, 2 }, new[] { "Processing", "Completed", "Failed" })]
		[PXUIField(DisplayName = "Status")]
		public virtual int? Status { get; set; }
		public abstract class status : PX.Data.BQL.BqlInt.Field<status> { }
		#endregion
		#region BranchID
		/// <summary>
		/// Has no default, so the branch stays null unless the caller sets it.
		/// </summary>
		[PXDBInt()]
		[PXUIField(DisplayName = "Branch")]
		public virtual int? BranchID { get; set; }
		public abstract class branchID : PX.Data.BQL.BqlInt.Field<branchID> { }
		#endregion
		#region UsrEntityType
		[PXDBString(255, IsUnicode = true)]
		[PXUIField(DisplayName = "Entity Type")]
		public virtual string UsrEntityType { get; set; }
		public abstract class usrEntityType : PX.Data.BQL.BqlString.Field<usrEntityType> { }
		#endregion
		#region UsrSyncSetName
		[PXDBString(255, IsUnicode = true)]
		[PXUIField(DisplayName = "Sync Set Name")]
		public virtual string UsrSyncSetName { get; set; }
		public abstract class usrSyncSetName : PX.Data.BQL.BqlString.Field<usrSyncSetName> { }
		#endregion
		#region CreatedDateTime
		/// <summary>
		/// The framework sets this when the row is inserted; callers do not set it.
		/// </summary>
		[PXDBCreatedDateTime()]
		[PXUIField(DisplayName = "Created Date Time")]
		public virtual DateTime? CreatedDateTime { get; set; }
		public abstract class createdDateTime : PX.Data.BQL.BqlDateTime.Field<createdDateTime> { }
		#endregion
		#region Noteid
		/// <summary>
		/// PXNote makes the framework assign a Guid to this field for a new row, and that Guid
		/// links the row to its notes and attachments.
		/// </summary>
		[PXNote]
		[PXUIField(DisplayName = "Noteid")]
		public virtual Guid? Noteid { get; set; }
		public abstract class noteid : PX.Data.BQL.BqlGuid.Field<noteid> { }
		#endregion
	}
}
