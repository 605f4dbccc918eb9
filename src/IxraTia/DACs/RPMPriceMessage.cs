/*
 * Database table for price messages, each with a name, a short message text and a severity level.
 * It also has the standard audit, row-version and note columns, which the framework fills in.
 * RPMPriceMessageMaint reads and saves these rows.
 */
using System;
using PX.Data;
using PX.Data.BQL;

namespace IxraTia.DACs
{
	[Serializable]
	[PXCacheName("RPMPriceMessage")]
	public class RPMPriceMessage : PXBqlTable, IBqlTable, IBqlTableSystemDataStorage
	{
		#region Id
		/// <summary>
		/// The database generates the value, so it stays null until the row is saved.
		/// </summary>
		[PXDBIdentity(IsKey = true)]
		[PXUIField(DisplayName = "Id")]
		public virtual int? Id { get; set; }
		/// <summary>
		/// Each nested abstract class like this one is the BQL field reference used in queries and
		/// Where clauses.
		/// </summary>
		public abstract class id : PX.Data.BQL.BqlInt.Field<id> { }
		#endregion
		#region Active
		/// <summary>
		/// New rows start out active unless the caller sets the value.
		/// </summary>
		[PXDBBool()]
		[PXDefault(true)]
		[PXUIField(DisplayName = "Active")]
		public virtual bool? Active { get; set; }
		public abstract class active : PX.Data.BQL.BqlBool.Field<active> { }
		#endregion
		#region Tstamp
		/// <summary>
		/// Row version used by the framework for concurrency checks. It is not set by code.
		/// </summary>
		[PXDBTimestamp()]
		[PXUIField(DisplayName = "Tstamp")]
		public virtual byte[] Tstamp { get; set; }
		public abstract class tstamp : PX.Data.BQL.BqlByteArray.Field<tstamp> { }
		#endregion
		#region CreatedByID
		/// <summary>
		/// This field and the other created and last-modified fields are filled in automatically
		/// when the row is saved.
		/// </summary>
		[PXDBCreatedByID()]
		public virtual Guid? CreatedByID { get; set; }
		public abstract class createdByID : PX.Data.BQL.BqlGuid.Field<createdByID> { }
		#endregion
		#region CreatedByScreenID
		[PXDBCreatedByScreenID()]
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
		[PXDBLastModifiedByID()]
		public virtual Guid? LastModifiedByID { get; set; }
		public abstract class lastModifiedByID : PX.Data.BQL.BqlGuid.Field<lastModifiedByID> { }
		#endregion
		#region LastModifiedByScreenID
		[PXDBLastModifiedByScreenID()]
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
		/// Note link GUID. The framework creates one if the value is left null.
		/// </summary>
		[PXNote()]
		[PXUIField(DisplayName = "Noteid")]
		public virtual Guid? Noteid { get; set; }
		public abstract class noteid : PX.Data.BQL.BqlGuid.Field<noteid> { }
		#endregion
		#region Name
		/// <summary>
		/// Holds up to 1000 Unicode characters.
		/// </summary>
		[PXDBString(1000, IsUnicode = true)]
		[PXUIField(DisplayName = "Name")]
		public virtual string Name { get; set; }
		public abstract class name : PX.Data.BQL.BqlString.Field<name> { }
		#endregion
		#region MessageText
		/// <summary>
		/// The column holds only 100 characters, far less than Name. The field is hidden in the UI
		/// but can still be edited.
		/// </summary>
		[PXDBString(100, IsUnicode = true, InputMask = "")]
		[PXUIField(DisplayName = "Message", Enabled = true, Visible = false)]
		public virtual string MessageText { get; set; }
		public abstract class messageText : PX.Data.BQL.BqlString.Field<messageText> { }
		#endregion
		#region Severity
		/// <summary>
		/// Stored as an integer and shown through the list below: 0 is INFO, 1 is WARN, 2 is ERR.
		/// The Null persisting check means a row with no severity cannot be saved.
		/// </summary>
		[PXDBInt()]
		[PXDefault(PersistingCheck = PXPersistingCheck.Null)]
		[PXIntList(
			new int[] { 0, 1, 2 },
			new string[] { "INFO", "WARN", "ERR" }
		)]
		[PXUIField(DisplayName = "Severity")]
		public virtual int? Severity { get; set; }
		public abstract class severity : PX.Data.BQL.BqlInt.Field<severity> { }
		#endregion
	}
}
