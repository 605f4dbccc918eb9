/*
 * Defines the unbound row type shown in the mass-recalculation grid. The graph builds one row per
 * sales order it reads and holds it in the cache; no shown code saves these rows. DocumentType,
 * TranType and RefNbr together form the key, so two rows match only when all three are equal.
 * Selected is the processing checkbox: the graph registers it with SetSelected, and only checked
 * rows reach the processing delegate. The processing step finds the order again from TranType and
 * RefNbr.
 */
using System;
using PX.Data;
using PX.Data.BQL;
using PX.Objects.GL;

namespace IxraTia.DACs
{
    /// <summary>
    /// Represents a document for mass recalculation (e.g., Sales Order).
    /// </summary>
    [Serializable]
    [PXCacheName("RPMMassRecalcDocument")]
    public class RPMMassRecalcDocument : PXBqlTable, IBqlTable, IBqlTableSystemDataStorage
    {
        #region Selected
        /// <summary>
        /// Selection checkbox for mass recalculation.
        /// </summary>
        [PXBool()]
        [PXDefault(false, PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Selected")]
        public virtual bool? Selected { get; set; }
        /// <summary>
        /// SetSelected in the graph constructor points at this field, so the processing framework
        /// uses it to decide which rows go to the delegate.
        /// </summary>
        public abstract class selected : PX.Data.BQL.BqlBool.Field<selected> { }
        #endregion

        #region DocumentType
        /// <summary>
        /// Document type: SO, AR, QO
        /// </summary>
        [PXString(2, IsFixed = true, IsKey = true)]
        [PXUIField(DisplayName = "Doc Type")]
        public virtual string DocumentType { get; set; }
        /// <summary>
        /// Part of the three-field key; the graph fills it with "SO" for every row it builds from
        /// sales orders.
        /// </summary>
        public abstract class documentType : PX.Data.BQL.BqlString.Field<documentType> { }
        #endregion

        #region TranType
        /// <summary>
        /// Transaction type (Order Type for SO).
        /// </summary>
        [PXString(2, IsUnicode = false, IsKey = true)]
        [PXUIField(DisplayName = "Order Type")]
        public virtual string TranType { get; set; }
        /// <summary>
        /// Part of the key; holds the order type, which processing passes back with RefNbr to find
        /// the same order again.
        /// </summary>
        public abstract class tranType : PX.Data.BQL.BqlString.Field<tranType> { }
        #endregion

        #region RefNbr
        /// <summary>
        /// Document reference number.
        /// </summary>
        [PXString(15, IsUnicode = true, IsKey = true)]
        [PXUIField(DisplayName = "Ref Nbr")]
        public virtual string RefNbr { get; set; }
        /// <summary>
        /// Part of the key; the order number is unique only together with the order type, so both
        /// stay keys.
        /// </summary>
        public abstract class refNbr : PX.Data.BQL.BqlString.Field<refNbr> { }
        #endregion

        #region DocDate
        /// <summary>
        /// Document date.
        /// </summary>
        [PXDate()]
        [PXUIField(DisplayName = "Date")]
        public virtual DateTime? DocDate { get; set; }
        /// <summary>
        /// Copied from the order date. Because it is unbound, the From and To filters are applied
        /// in the sales order query, not on this field.
        /// </summary>
        public abstract class docDate : PX.Data.BQL.BqlDateTime.Field<docDate> { }
        #endregion

        #region BranchID
        /// <summary>
        /// Branch identifier.
        /// </summary>
        [Branch(null, null, true, true, true, IsDBField = false)]
        public virtual int? BranchID { get; set; }
        /// <summary>
        /// IsDBField = false keeps the branch field unbound, like every other field on this virtual
        /// row.
        /// </summary>
        public abstract class branchID : PX.Data.BQL.BqlInt.Field<branchID> { }
        #endregion

        #region CustomerID
        /// <summary>
        /// Customer identifier.
        /// </summary>
        [PXInt()]
        [PXUIField(DisplayName = "Customer")]
        public virtual int? CustomerID { get; set; }
        /// <summary>
        /// Holds the numeric customer key, which the graph uses to look up the customer and fill
        /// CustomerCD.
        /// </summary>
        public abstract class customerID : PX.Data.BQL.BqlInt.Field<customerID> { }
        #endregion

        #region CustomerCD
        /// <summary>
        /// Customer code.
        /// </summary>
        [PXString(30, IsUnicode = true)]
        [PXUIField(DisplayName = "Customer")]
        public virtual string CustomerCD { get; set; }
        /// <summary>
        /// Filled from the customer's AcctCD. It stays null when the customer lookup finds nothing.
        /// It carries the same "Customer" display name as CustomerID.
        /// </summary>
        public abstract class customerCD : PX.Data.BQL.BqlString.Field<customerCD> { }
        #endregion

        #region CuryOrderTotal
        /// <summary>
        /// Order total amount.
        /// </summary>
        [PXDecimal()]
        [PXUIField(DisplayName = "Current Total")]
        public virtual decimal? CuryOrderTotal { get; set; }
        /// <summary>
        /// Set from the order's CuryOrderTotal when the list is built, so it shows the total before
        /// any recalculation in this run.
        /// </summary>
        public abstract class curyOrderTotal : PX.Data.BQL.BqlDecimal.Field<curyOrderTotal> { }
        #endregion

        #region PreviousCuryOrderTotal
        /// <summary>
        /// Previous order total before recalculation.
        /// </summary>
        [PXDecimal()]
        [PXUIField(DisplayName = "Previous Total")]
        public virtual decimal? PreviousCuryOrderTotal { get; set; }
        /// <summary>
        /// Unbound decimal with no default, so it stays null unless code assigns it.
        /// </summary>
        public abstract class previousCuryOrderTotal : PX.Data.BQL.BqlDecimal.Field<previousCuryOrderTotal> { }
        #endregion

        #region NewCuryOrderTotal
        /// <summary>
        /// New order total after recalculation.
        /// </summary>
        [PXDecimal()]
        [PXUIField(DisplayName = "New Total")]
        public virtual decimal? NewCuryOrderTotal { get; set; }
        /// <summary>
        /// Unbound decimal with no default, so it stays null unless code assigns it.
        /// </summary>
        public abstract class newCuryOrderTotal : PX.Data.BQL.BqlDecimal.Field<newCuryOrderTotal> { }
        #endregion

        #region Status
        /// <summary>
        /// Document status.
        /// </summary>
        [PXString(1, IsFixed = true)]
        [PXUIField(DisplayName = "Status")]
        public virtual string Status { get; set; }
        /// <summary>
        /// Copied as-is from the order's one-character status code.
        /// </summary>
        public abstract class status : PX.Data.BQL.BqlString.Field<status> { }
        #endregion

        #region Noteid
        /// <summary>
        /// Note identifier.
        /// </summary>
        [PXNote()]
        [PXUIField(DisplayName = "Noteid")]
        public virtual Guid? Noteid { get; set; }
        /// <summary>
        /// PXNote on an unbound row gives the row a note identifier field in the cache.
        /// </summary>
        public abstract class noteid : PX.Data.BQL.BqlGuid.Field<noteid> { }
        #endregion
    }
}
