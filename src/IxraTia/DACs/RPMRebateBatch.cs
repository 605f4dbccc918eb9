/*
 * Holds the stored header of a price adjustment batch: a GL account and subaccount filter, the
 * kind of document to generate, an inventory item, a debit/credit rule, and a customer or vendor,
 * plus the batch total and a reference to the generated document. Editing rules live in
 * attributes: most inputs unlock only while Status matches one of the Helper constants
 * pendingStatus or newStatus. DocumentToCreateID decides whether the customer or the vendor is
 * required and editable. BatchDocTranType and BatchDocRefNbr together point at the generated
 * document and back four PXParent links.
 */
using System;
using PX.Data;
using PX.Data.BQL;
using PX.Objects.AR;
using PX.Objects.AP;
using PX.Objects.IN;
using PX.Objects.GL;
using PX.Objects.SO;
using PX.Objects.CR;
using static IxraTia.DACs.Helper;

namespace IxraTia.DACs
{
    /// <summary>
    /// Keyed by BatchNbr, not by the identity column; the nested abstract classes are the BQL
    /// tokens the conditions below use to read the current row.
    /// </summary>
    [Serializable]
    [PXCacheName("RPMRebateBatch")]
    public class RPMRebateBatch : PXBqlTable, IBqlTable
    {
        #region Status
        /// <summary>
        /// Defaults to the literal "New" and is read-only in the UI, so only code changes it; every
        /// PXUIEnabled condition here reads it, so it decides which inputs stay editable.
        /// </summary>
        [PXDBString(50, IsUnicode = true)]
        [PXUIField(DisplayName = "Batch Status", IsReadOnly = true)]
        [PXDefault("New")]
        public virtual string Status { get; set; }
        public abstract class status : BqlString.Field<status> { }
        #endregion

        #region Id
        /// <summary>
        /// Database identity that is not marked as key, so a number is generated per row but
        /// records are located by BatchNbr.
        /// </summary>
        [PXDBIdentity(IsKey = false)]
        public virtual int? Id { get; set; }
        public abstract class id : BqlInt.Field<id> { }
        #endregion

        #region Description
        /// <summary>
        /// PXUIRequired marks the field as required while PXDefault with PersistingCheck.Nothing
        /// turns off the default attribute's own null check; the same pairing recurs on the other
        /// inputs.
        /// </summary>
        [PXDBString(200, IsUnicode = true)]
        [PXUIField(DisplayName = "Description")]
        [PXUIRequired(typeof(True))]
        [PXDefault(PersistingCheck = PXPersistingCheck.Nothing)]
        public virtual string Description { get; set; }
        public abstract class description : BqlString.Field<description> { }
        #endregion

        #region GLAccountFilter
        /// <summary>
        /// Offers only active GL accounts through the ACCOUNT dimension, showing code and
        /// description; the stored value is the internal account ID, not the code.
        /// </summary>
        [PXDBInt]
        [PXUIField(DisplayName = "GL Account Filter")]
        [PXUIRequired(typeof(True))]
        [PXDefault(PersistingCheck = PXPersistingCheck.Nothing)]
        [PXDimensionSelector("ACCOUNT", typeof(Search<Account.accountID, Where<Account.active, Equal<True>>>),typeof(Account.accountCD), typeof(Account.accountCD), typeof(Account.description), DescriptionField = typeof(Account.description))]
        [PXUIEnabled(typeof(Where<RPMRebateBatch.status, Equal<pendingStatus>, Or<RPMRebateBatch.status, Equal<newStatus>>>))]
        public virtual int? GLAccountFilterID { get; set; }
        public abstract class gLAccountFilterID : BqlInt.Field<gLAccountFilterID> { }
        #endregion

        #region GLSubAccountFilter
        /// <summary>
        /// Unlike the account filter it has no PXUIRequired, so it may stay empty; only active
        /// subaccounts are offered.
        /// </summary>
        [PXDBInt]
        [PXUIField(DisplayName = "GL Subaccount Filter")]
        [PXDefault(PersistingCheck = PXPersistingCheck.Nothing)]
        [PXDimensionSelector("SUBACCOUNT", typeof(Search<Sub.subID, Where<Sub.active, Equal<True>>>), typeof(Sub.subCD), typeof(Sub.subCD), typeof(Sub.description), DescriptionField = typeof(Sub.description))]
        [PXUIEnabled(typeof(Where<RPMRebateBatch.status, Equal<pendingStatus>, Or<RPMRebateBatch.status, Equal<newStatus>>>))]
        public virtual int? GLSubAccountFilterID { get; set; }
        public abstract class gLSubAccountFilterID : BqlInt.Field<gLSubAccountFilterID> { }
        #endregion

        #region DocumentToCreateID
        /// <summary>
        /// Codes and labels pair by position: 5 Credit Memo, 0 Receivables Invoice, 1 Sales Quote,
        /// 2 Sales Order, 3 Sales Invoice, 4 Payables Invoice, so Credit Memo lists first despite
        /// the highest code. This value also switches which of CustomerID and VendorID is required
        /// and editable.
        /// </summary>
        [PXDBInt]
        [PXIntList(new[] { 5, 0, 1, 2, 3, 4 }, new[] { "Credit Memo", "Receivables Invoice", "Sales Quote", "Sales Order", "Sales Invoice", "Payables Invoice" })]
        [PXUIField(DisplayName = "Document To Create")]
        [PXUIRequired(typeof(True))]
        [PXDefault(PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIEnabled(typeof(Where<RPMRebateBatch.status, Equal<pendingStatus>, Or<RPMRebateBatch.status, Equal<newStatus>>>))]
        public virtual int? DocumentToCreateID { get; set; }
        public abstract class documentToCreateID : BqlInt.Field<documentToCreateID> { }
        #endregion

        #region InventoryItemID
        /// <summary>
        /// Required, and picked from all inventory items since the search has no status filter; the
        /// internal inventory ID is stored.
        /// </summary>
        [PXDBInt]
        [PXUIField(DisplayName = "Inventory Item")]
        [PXUIRequired(typeof(True))]
        [PXDefault(PersistingCheck = PXPersistingCheck.Nothing)]
        [PXDimensionSelector("INVENTORY", typeof(Search<InventoryItem.inventoryID>), typeof(InventoryItem.inventoryCD), typeof(InventoryItem.inventoryCD), typeof(InventoryItem.descr), DescriptionField = typeof(InventoryItem.descr))]
        [PXUIEnabled(typeof(Where<RPMRebateBatch.status, Equal<pendingStatus>, Or<RPMRebateBatch.status, Equal<newStatus>>>))]
        public virtual int? InventoryItemID { get; set; }
        public abstract class inventoryItemID : BqlInt.Field<inventoryItemID> { }
        #endregion

        #region DebitCreditActionID
        /// <summary>
        /// Code 0 is labeled Add Debits / Subtract Credits and code 1 Add Credits / Subtract
        /// Debits.
        /// </summary>
        [PXDBInt]
        [PXUIField(DisplayName = "Debit / Credit Action")]
        [PXIntList(new[] { 0, 1 }, new[] { "Add Debits / Subtract Credits", "Add Credits / Subtract Debits" })]
        [PXUIRequired(typeof(True))]
        [PXDefault(PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIEnabled(typeof(Where<RPMRebateBatch.status, Equal<pendingStatus>, Or<RPMRebateBatch.status, Equal<newStatus>>>))]
        public virtual int? DebitCreditActionID { get; set; }
        public abstract class debitCreditActionID : BqlInt.Field<debitCreditActionID> { }
        #endregion

        #region CustomerID
        /// <summary>
        /// Required whenever DocumentToCreateID differs from the Helper constant payablesInvoiceID,
        /// and editable only if the status check also passes; offers active business accounts of
        /// customer or combined type.
        /// </summary>
        [PXDBInt]
        [PXUIField(DisplayName = "Customer")]
        [PXUIRequired(typeof(Where<RPMRebateBatch.documentToCreateID, NotEqual< payablesInvoiceID>>))]
        [PXUIEnabled(typeof(Where<RPMRebateBatch.documentToCreateID, NotEqual<payablesInvoiceID>, And<Where<RPMRebateBatch.status, Equal<pendingStatus>, Or<RPMRebateBatch.status, Equal<newStatus>>>>>))]
        [PXDefault(PersistingCheck = PXPersistingCheck.Nothing)]
        [PXDimensionSelector("BIZACCT", typeof(Search<Customer.bAccountID, Where<Customer.status, Equal<CustomerStatus.active>,And<Where<Customer.type, Equal<BAccountType.customerType>, Or<Customer.type, Equal<BAccountType.combinedType>>>>>>), typeof(Customer.acctCD), typeof(Customer.acctCD), typeof(Customer.acctName))]
        public virtual int? CustomerID { get; set; }
        public abstract class customerID : BqlInt.Field<customerID> { }
        #endregion

        #region VendorID
        /// <summary>
        /// Mirror of CustomerID: required and editable only when DocumentToCreateID equals
        /// payablesInvoiceID, so once a document type is chosen just one of the two is required;
        /// offers active vendors of vendor or combined type.
        /// </summary>
        [PXDBInt]
        [PXUIField(DisplayName = "Vendor")]
        [PXUIRequired(typeof(Where<RPMRebateBatch.documentToCreateID, Equal<payablesInvoiceID>>))]
        [PXUIEnabled(typeof(Where<RPMRebateBatch.documentToCreateID, Equal<payablesInvoiceID>, And<Where<RPMRebateBatch.status, Equal<pendingStatus>, Or<RPMRebateBatch.status, Equal<newStatus>>>>>))]
        [PXDefault(PersistingCheck = PXPersistingCheck.Nothing)]
        [PXDimensionSelector("BIZACCT", typeof(Search<Vendor.bAccountID, Where<BAccount.vStatus, Equal<VendorStatus.active>, And<Where<BAccount.type, Equal<BAccountType.vendorType>, Or<Vendor.type, Equal<BAccountType.combinedType>>>>>>), typeof(Vendor.acctCD), typeof(Vendor.acctCD), typeof(Vendor.acctName))]
        public virtual int? VendorID { get; set; }
        public abstract class vendorID : BqlInt.Field<vendorID> { }
        #endregion

        #region BatchNbr
        /// <summary>
        /// The only key column; a new row starts with the literal "&lt;NEW&gt;". The selector lists
        /// every batch number with its description so an existing batch can be loaded.
        /// </summary>
        [PXDBString(50, IsUnicode = true, IsKey = true)]
        [PXUIField(DisplayName = "Price Adjustment Batch Number")]
        [PXDefault("<NEW>")]
        [PXSelector(typeof(Search<RPMRebateBatch.batchNbr>),
            typeof(RPMRebateBatch.batchNbr),
            typeof(RPMRebateBatch.description))]
        [PXUIEnabled(typeof(Where<RPMRebateBatch.status, Equal<pendingStatus>, Or<RPMRebateBatch.status, Equal<newStatus>>>))]
        public virtual string BatchNbr { get; set; }
        public abstract class batchNbr : BqlString.Field<batchNbr> { }
        #endregion

        #region Active
        [PXDBBool]
        [PXDefault(true)]
        [PXUIField(DisplayName = "Active")]
        public virtual bool? Active { get; set; }
        public abstract class active : BqlBool.Field<active> { }
        #endregion

        #region BatchTotal
        /// <summary>
        /// Kept to five decimal places and read-only in the UI; with no default it stays null until
        /// code assigns it.
        /// </summary>
        [PXDBDecimal(5)]
        [PXUIField(DisplayName = "Batch Total", IsReadOnly = true)]
        public virtual Decimal? BatchTotal { get; set; }
        public abstract class batchTotal : BqlDecimal.Field<batchTotal> { }
        #endregion

        #region BatchDocTranType
        /// <summary>
        /// Fixed three-character type code paired with BatchDocRefNbr to identify the generated
        /// document; it has no UI field, so only code sets it.
        /// </summary>
        [PXDBString(3, IsFixed = true)]
        public virtual String BatchDocTranType { get; set; }
        public abstract class batchDocTranType : BqlString.Field<batchDocTranType> { }
        #endregion

        #region BatchDocRefNbr
        /// <summary>
        /// Each PXParent matches this type and number against a different column pair: ARTran
        /// tranType/refNbr, SOLine orderType/orderNbr, CROpportunity
        /// primaryQuoteType/opportunityID, CRQuote quoteType/quoteNbr. Which one finds a record
        /// depends on the stored type code, so both fields are set together.
        /// </summary>
        [PXDBString(15, IsUnicode = true)]
        [PXParent(typeof(Select<ARTran,
            Where<ARTran.tranType, Equal<Current<RPMRebateBatch.batchDocTranType>>,
            And<ARTran.refNbr,
            Equal<Current<RPMRebateBatch.batchDocRefNbr>>>>>))]
        [PXParent(typeof(Select<SOLine,
            Where<SOLine.orderType, Equal<Current<RPMRebateBatch.batchDocTranType>>,
            And<SOLine.orderNbr,
            Equal<Current<RPMRebateBatch.batchDocRefNbr>>>>>))]
        [PXParent(typeof(Select<CROpportunity,
            Where<CROpportunity.primaryQuoteType, Equal<Current<RPMRebateBatch.batchDocTranType>>,
            And<CROpportunity.opportunityID,
            Equal<Current<RPMRebateBatch.batchDocRefNbr>>>>>))]
        [PXParent(typeof(Select<CRQuote,
            Where<CRQuote.quoteType, Equal<Current<RPMRebateBatch.batchDocTranType>>,
            And<CRQuote.quoteNbr,
            Equal<Current<RPMRebateBatch.batchDocRefNbr>>>>>))]
        [PXUIField(DisplayName = "Batch Doc Ref Nbr", Enabled = false)]
        public virtual String BatchDocRefNbr { get; set; }
        public abstract class batchDocRefNbr : BqlString.Field<batchDocRefNbr> { }
        #endregion

        #region Tstamp
        /// <summary>
        /// Row version the framework compares on update to detect a concurrent change.
        /// </summary>
        [PXDBTimestamp]
        [PXUIField(DisplayName = "Tstamp")]
        public virtual byte[] Tstamp { get; set; }
        public abstract class tstamp : BqlByteArray.Field<tstamp> { }
        #endregion


        #region CreatedByID
        /// <summary>
        /// This and the audit columns below are filled in by the framework on insert and update.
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
        /// Links the batch to the framework's notes and attachments.
        /// </summary>
        [PXNote()]
        public virtual Guid? Noteid { get; set; }
        public abstract class noteid : BqlGuid.Field<noteid> { }
        #endregion
    }
}
