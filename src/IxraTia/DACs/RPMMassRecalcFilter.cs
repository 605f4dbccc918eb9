/*
 * Holds the criteria for the mass-recalculation screen. The document list reads DocumentType first
 * and returns nothing when it is blank. BranchID, OrderType and the two dates each add a condition
 * to the sales order query only when they have a value.
 */
using System;
using PX.Data;
using PX.Data.BQL;
using PX.Objects.GL;

namespace IxraTia.DACs
{
    [Serializable]
    [PXCacheName("RPMMassRecalcFilter")]
    public class RPMMassRecalcFilter : PXBqlTable, IBqlTable, IBqlTableSystemDataStorage
    {
        #region DocumentType
        /// <summary>
        /// Defaults to "SO", which is the only type the document list fills. "AR" and "QO" are
        /// offered but produce an empty grid.
        /// </summary>
        [PXString(2, IsFixed = true)]
        [PXDefault("SO")]
        [PXUIField(DisplayName = "Document Type", Required = true)]
        [PXStringList(
            new[] { "SO", "AR", "QO" },
            new[] { "Sales Order", "Invoice", "Quote/Opportunity" })]
        public virtual string DocumentType { get; set; }
        public abstract class documentType : PX.Data.BQL.BqlString.Field<documentType> { }
        #endregion

        #region BranchID
        /// <summary>
        /// Defaults to the user's current branch from AccessInfo, so a new filter already narrows
        /// the list to that branch.
        /// </summary>
        [Branch(typeof(AccessInfo.branchID), IsDBField = false)]
        [PXUIField(DisplayName = "Branch")]
        public virtual int? BranchID { get; set; }
        public abstract class branchID : PX.Data.BQL.BqlInt.Field<branchID> { }
        #endregion

        #region OrderType
        /// <summary>
        /// The mask forces two uppercase letters. The selector offers every SO order type, and an
        /// empty value leaves order type unfiltered.
        /// </summary>
        [PXString(2, IsFixed = true, InputMask = ">aa")]
        [PXSelector(typeof(Search<global::PX.Objects.SO.SOOrderType.orderType>),
            DescriptionField = typeof(global::PX.Objects.SO.SOOrderType.descr))]
        [PXUIField(DisplayName = "Order Type")]
        public virtual string OrderType { get; set; }
        public abstract class orderType : PX.Data.BQL.BqlString.Field<orderType> { }
        #endregion

        #region FromDate
        /// <summary>
        /// Inclusive lower bound on the order date; it is compared with GreaterEqual.
        /// </summary>
        [PXDate()]
        [PXUIField(DisplayName = "From Date")]
        public virtual DateTime? FromDate { get; set; }
        public abstract class fromDate : PX.Data.BQL.BqlDateTime.Field<fromDate> { }
        #endregion

        #region ToDate
        /// <summary>
        /// Inclusive upper bound on the order date, compared with LessEqual. A from-date later than
        /// the to-date yields no rows.
        /// </summary>
        [PXDate()]
        [PXUIField(DisplayName = "To Date")]
        public virtual DateTime? ToDate { get; set; }
        public abstract class toDate : PX.Data.BQL.BqlDateTime.Field<toDate> { }
        #endregion
    }
}
