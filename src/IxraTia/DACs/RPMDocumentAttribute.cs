/*
 * Stores one configurable document attribute per row: a document type picked from five fixed
 * screen values, the data class and data field it refers to, and a display name, plus custom and
 * active flags. Each property is paired with a nested abstract class, which is the BQL field token
 * used to name that column in queries and attribute conditions. On insert and update the framework
 * fills the identity, timestamp and audit columns, so callers supply only the descriptive values
 * and flags.
 */
using System;
using PX.Data;
using PX.Data.BQL;

namespace IxraTia.DACs
{
    /// <summary>
    /// This Data Access Class is used for storing Document Attribute codes.
    /// </summary>
    [Serializable]
    [PXCacheName("RPMDocumentAttribute")]
    public class RPMDocumentAttribute : PXBqlTable, IBqlTable
    {
        #region Id
        /// <summary>
        /// Database-generated identity and the only key, so rows are addressed by this number;
        /// ScreenID, DataClass and DataField are not part of the key and may repeat across rows.
        /// </summary>
        [PXDBIdentity(IsKey = true)]
        public virtual Int32? Id { get; set; }
        public abstract class id : BqlInt.Field<id> { }
        #endregion

        #region ScreenID
        /// <summary>
        /// Stored value and label are the same text for all five choices, so the column holds the
        /// literal label, e.g. "Quote/Opportunity" (17 characters, within the 20-character limit).
        /// </summary>
        [PXDBString(20, IsUnicode=true)]
        [PXUIField(DisplayName = "Screen ID")]
        [PXStringList(
            new string[] { "Invoice", "Order", "Quote/Opportunity", "Service Order", "Appointment" },
            new string[] { "Invoice", "Order", "Quote/Opportunity", "Service Order", "Appointment" }
        )]
        public virtual String ScreenID { get; set; }
        public abstract class screenID : BqlString.Field<screenID> { }
        #endregion

        #region DataClass
        /// <summary>
        /// Free text of up to 100 Unicode characters with no selector, so nothing in this record
        /// checks that the named class or field exists; DataField below follows the same rule.
        /// </summary>
        [PXDBString(100, IsUnicode=true)]
        [PXUIField(DisplayName = "Data Class")]
        public virtual String DataClass { get; set; }
        public abstract class dataClass : BqlString.Field<dataClass> { }
        #endregion

        #region DataField
        [PXDBString(100, IsUnicode=true)]
        [PXUIField(DisplayName = "Data Field")]
        public virtual String DataField { get; set; }
        public abstract class dataField : BqlString.Field<dataField> { }
        #endregion

        #region DocumentAttributeName
        /// <summary>
        /// Has no default, so it stays null unless a value is entered.
        /// </summary>
        [PXDBString(100, IsUnicode=true)]
        [PXUIField(DisplayName = "Document Attribute Name")]
        public virtual String DocumentAttributeName { get; set; }
        public abstract class documentAttributeName : BqlString.Field<documentAttributeName> { }
        #endregion

        #region IsCustom
        /// <summary>
        /// New rows start as not custom; a row counts as custom only once this is set to true.
        /// </summary>
        [PXDBBool()]
        [PXDefault(false)]
        [PXUIField(DisplayName = "Is Custom")]
        public virtual Boolean? IsCustom { get; set; }
        public abstract class isCustom : BqlBool.Field<isCustom> { }
        #endregion

        #region Active
        /// <summary>
        /// New rows start active; clearing the flag keeps the row in the table.
        /// </summary>
        [PXDBBool()]
        [PXDefault(true)]
        [PXUIField(DisplayName = "Active")]
        public virtual Boolean? Active { get; set; }
        public abstract class active : BqlBool.Field<active> { }
        #endregion

        #region Tstamp
        /// <summary>
        /// Row version maintained by the database on each save; the framework compares it on update
        /// to detect that another session changed the row first.
        /// </summary>
        [PXDBTimestamp()]
        [PXUIField(DisplayName = "Tstamp")]
        public virtual Byte[] Tstamp { get; set; }
        public abstract class tstamp : BqlByteArray.Field<tstamp> { }
        #endregion


        #region CreatedByID
        /// <summary>
        /// This and the created and last-modified columns below are filled in by the framework on
        /// insert and update from the current user, screen and time.
        /// </summary>
        [PXDBCreatedByID()]
        public virtual Guid? CreatedByID { get; set; }
        public abstract class createdByID : BqlGuid.Field<createdByID> { }
        #endregion
        #region CreatedByScreenID
        [PXDBCreatedByScreenID()]
        public virtual string CreatedByScreenID { get; set; }
        public abstract class createdByScreenID : BqlString.Field<createdByScreenID> { }
        #endregion
        #region CreatedDateTime
        [PXDBCreatedDateTime()]
        public virtual DateTime? CreatedDateTime { get; set; }
        public abstract class createdDateTime : BqlDateTime.Field<createdDateTime> { }
        #endregion
        #region LastModifiedByID
        [PXDBLastModifiedByID()]
        public virtual Guid? LastModifiedByID { get; set; }
        public abstract class lastModifiedByID : BqlGuid.Field<lastModifiedByID> { }
        #endregion
        #region LastModifiedByScreenID
        [PXDBLastModifiedByScreenID()]
        public virtual string LastModifiedByScreenID { get; set; }
        public abstract class lastModifiedByScreenID : BqlString.Field<lastModifiedByScreenID> { }
        #endregion
        #region LastModifiedDateTime
        [PXDBLastModifiedDateTime()]
        public virtual DateTime? LastModifiedDateTime { get; set; }
        public abstract class lastModifiedDateTime : BqlDateTime.Field<lastModifiedDateTime> { }
        #endregion
        #region Noteid
        /// <summary>
        /// Links the row to the framework's notes and attachments through this GUID.
        /// </summary>
        [PXNote()]
        public virtual Guid? Noteid { get; set; }
        public abstract class noteid : BqlGuid.Field<noteid> { }
        #endregion
    }
}
