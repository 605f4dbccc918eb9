/*
 * Defines a stored price adjustment attached to one document line. That line can be a sales order
 * line, an AR transaction line, a CRM quote or opportunity product line, or a field-service order
 * or appointment line. Each row finds its parent through three values, TranType, RefNbr and
 * LineNbr, and the parent declarations let the framework locate that parent and remove these rows
 * along with it. The amount, debit and credit accounts and subaccounts, and the margin, unit-price
 * and tracking flags describe how the adjustment is booked. Two unbound fields support picking
 * rows into a rebate batch and showing the AR document date.
 */
using PX.Objects.IN;
using PX.Data;
using PX.Objects.GL;
using PX.Objects.AR;
using PX.Objects.SO;
using PX.Objects.CM;
using PX.Objects.CA;
using PX.Objects.CS;
using PX.Objects.CR;
using PX.Objects.CT;
using PX.Objects.TX;
using PX.Objects.FA;
using PX.Objects.FS;
using PX.Objects.PO;
using PX.Objects.BQLConstants;
using PX.Api;
using System;

namespace IxraTia.DACs
{
	[Serializable]
	[PXCacheName("RPMLineAdjustment")]
	public class RPMLineAdjustment : PXBqlTable, IBqlTable
	{
        /// <summary>
        /// String constants compared with the current rebate batch status in SelectedRebate's
        /// enable condition; together with newStatus they must match the stored status text
        /// exactly, including case.
        /// </summary>
        public class pendingStatus : PX.Data.BQL.BqlString.Constant<pendingStatus>
        {
            public pendingStatus() : base("Pending") { ;}
        }
        public class newStatus : PX.Data.BQL.BqlString.Constant<newStatus>
        {
            public newStatus() : base("New") { ;}
        }

		#region Id
		public abstract class id : PX.Data.BQL.BqlInt.Field<id> { }
        /// <summary>
        /// The only key; TranType, RefNbr and LineNbr are not keys, so several adjustments can
        /// point at the same parent line.
        /// </summary>
        [PXDBIdentity(IsKey = true)]
        [PXUIField(DisplayName = "Id")]
		public virtual int? Id
		{
			get;
			set;
		}
		#endregion
		#region Name
		public abstract class name : PX.Data.BQL.BqlString.Field<name> { }
        /// <summary>
        /// Shown read-only, so the name comes from code rather than user input.
        /// </summary>
        [PXDBString(200, IsUnicode = true, InputMask = "")]
		[PXUIField(DisplayName = "Name", Enabled = false)]
		public virtual string Name
		{
			get;
			set;
		}
		#endregion
		#region AdjustmentAmount
		public abstract class adjustmentAmount : PX.Data.BQL.BqlDecimal.Field<adjustmentAmount> { }
        /// <summary>
        /// Five stored decimals, e.g. 1.234567 saves as 1.23457. Editable only while IsEditable is
        /// true, and since IsEditable defaults to false a newly inserted row keeps its amount
        /// locked until code sets that flag.
        /// </summary>
        [PXDBDecimal(5)]
		[PXUIField(DisplayName = "Adjustment Amount")]
		[PXUIEnabled(typeof(Where<isEditable, Equal<True>>))]
		public virtual decimal? AdjustmentAmount
		{
			get;
			set;
		}
		#endregion
		#region DebitGLAccountID
		public abstract class debitGLAccountID : PX.Data.BQL.BqlInt.Field<debitGLAccountID> { }
		/// <summary>
		/// Passes SOLine.branchID as the branch field for the account selector; the value is
		/// read-only on screen, so code must set it.
		/// </summary>
		[Account(typeof(SOLine.branchID), DisplayName = "Debit Account", Visibility = PXUIVisibility.Visible, DescriptionField = typeof(Account.description), Enabled = false)]
        public virtual int? DebitGLAccountID
		{
			get;
			set;
		}
		#endregion
		#region CreditGLAccountID
		public abstract class creditGLAccountID : PX.Data.BQL.BqlInt.Field<creditGLAccountID> { }
		/// <summary>
		/// Configured like the debit account: same branch field, same read-only display.
		/// </summary>
		[Account(typeof(SOLine.branchID), DisplayName = "Credit Account", Visibility = PXUIVisibility.Visible, DescriptionField = typeof(Account.description), Enabled = false)]
		public virtual int? CreditGLAccountID
		{
			get;
			set;
		}
		#endregion
		#region CreditSubaccount
		public abstract class creditSubaccount : PX.Data.BQL.BqlInt.Field<creditSubaccount> { }
		/// <summary>
		/// Explicit backing field; the property behaves like the auto-properties elsewhere in this
		/// type.
		/// </summary>
		protected int? _CreditSubaccount;
		/// <summary>
		/// Subaccount selector tied to SOLine.branchID like the accounts above, read-only on
		/// screen; the debit subaccount below is declared the same way.
		/// </summary>
		[SubAccount(typeof(SOLine.branchID), DisplayName = "Credit Subaccount", Visibility = PXUIVisibility.Visible, DescriptionField = typeof(Sub.description), Enabled = false)]
		public virtual int? CreditSubaccount
		{
			get
			{
				return _CreditSubaccount;
			}
			set
			{
				_CreditSubaccount = value;
			}
		}
		#endregion
		#region DebitSubaccount
		public abstract class debitSubaccount : PX.Data.BQL.BqlInt.Field<debitSubaccount> { }
		protected int? _DebitSubaccount;
		[SubAccount(typeof(SOLine.branchID), DisplayName = "Debit Subaccount", Visibility = PXUIVisibility.Visible, DescriptionField = typeof(Sub.description), Enabled = false)]
		public virtual int? DebitSubaccount
		{
			get
			{
				return _DebitSubaccount;
			}
			set
			{
				_DebitSubaccount = value;
			}
		}
		#endregion
		#region AffectsMargin
		public abstract class affectsMargin : PX.Data.BQL.BqlBool.Field<affectsMargin> { }
		/// <summary>
		/// Read-only on screen, like ModifyUnitPrice and TrackAdjustments below; these flags are
		/// set by code and shown for information.
		/// </summary>
		[PXDBBool()]
		[PXUIField(DisplayName = "Affects Margin", Enabled = false)]
		public virtual bool? AffectsMargin
		{
			get;
			set;
		}
		#endregion
		#region IsEditable
		public abstract class isEditable : PX.Data.BQL.BqlBool.Field<isEditable> { }
		/// <summary>
		/// Defaults to false and drives the enable condition on AdjustmentAmount, so setting it to
		/// true is what lets a user change the amount.
		/// </summary>
		[PXDBBool()]
        [PXDefault(false)]
		[PXUIField(DisplayName = "Is Editable", Enabled = false)]
		public virtual bool? IsEditable
		{
			get;
			set;
		}
		#endregion
		#region ModifyUnitPrice
		public abstract class modifyUnitPrice : PX.Data.BQL.BqlBool.Field<modifyUnitPrice> { }
		[PXDBBool()]
		[PXUIField(DisplayName = "Modify Unit Price", Enabled = false)]
		public virtual bool? ModifyUnitPrice
		{
			get;
			set;
		}
		#endregion
		#region TrackAdjustments
		public abstract class trackAdjustments : PX.Data.BQL.BqlBool.Field<trackAdjustments> { }
		[PXDBBool()]
		[PXUIField(DisplayName = "Track Adjustments", Enabled = false)]
		public virtual bool? TrackAdjustments
		{
			get;
			set;
		}
		#endregion
		#region TranType
		public abstract class tranType : PX.Data.BQL.BqlString.Field<tranType> { }
		/// <summary>
		/// Holds the parent's type code (order type, AR tran type, product line type or FS tran
		/// type), three fixed characters; the parent lookups all match on it.
		/// </summary>
		[PXDBString(3, IsFixed = true, InputMask = "")]
        public virtual string TranType
		{
			get;
			set;
		}
		#endregion
		#region RefNbr
		public abstract class refNbr : PX.Data.BQL.BqlString.Field<refNbr> { }
        [PXDBString(15, IsUnicode = true, InputMask = "")]
        [PXDBDefault(typeof(SOLine.orderNbr))]
        [PXDBDefault(typeof(ARTran.refNbr))]
        [PXDBDefault(typeof(CRQuote.quoteNbr))]
        [PXDBDefault(typeof(CROpportunity.opportunityID))]
        [PXDBDefault(typeof(FSSODet.refNbr))]
        [PXDBDefault(typeof(FSAppointmentDet.refNbr))]

        [PXParent(typeof(Select<SOLine, Where<SOLine.orderType, Equal<Current<RPMLineAdjustment.tranType>>,
            And<SOLine.orderNbr, Equal<Current<RPMLineAdjustment.refNbr>>, And<SOLine.lineNbr, Equal<Current<RPMLineAdjustment.lineNbr>>>>>>))]
        [PXParent(typeof(
            Select<ARTran, Where<ARTran.tranType, Equal<Current<RPMLineAdjustment.tranType>>,
                And<ARTran.refNbr, Equal<Current<RPMLineAdjustment.refNbr>>, And<ARTran.lineNbr, Equal<Current<RPMLineAdjustment.lineNbr>>>>>>))]
        [PXParent(typeof(
            Select2<CROpportunityProducts,
            InnerJoin<CRQuote,
                On<CROpportunityProducts.lineType, Equal<Current<RPMLineAdjustment.tranType>>,
                And<CRQuote.quoteNbr, Equal<Current<RPMLineAdjustment.refNbr>>,
                And<CRQuote.quoteID, Equal<CROpportunityProducts.quoteID>>>>>,
            Where<CROpportunityProducts.lineNbr, Equal<Current<RPMLineAdjustment.lineNbr>>>>))]
        [PXParent(typeof(
            Select2<CROpportunityProducts,
            InnerJoin<CROpportunity,
                On<CROpportunityProducts.lineType, Equal<Current<RPMLineAdjustment.tranType>>,
                And<CROpportunity.opportunityID, Equal<Current<RPMLineAdjustment.refNbr>>,
                And<CROpportunity.defQuoteID, Equal<CROpportunityProducts.quoteID>>>>>,
            Where<CROpportunityProducts.lineNbr, Equal<Current<RPMLineAdjustment.lineNbr>>>>))]
        [PXParent(typeof(
            Select<FSSODet, Where<FSSODet.tranType, Equal<Current<RPMLineAdjustment.tranType>>,
            And<FSSODet.refNbr, Equal<Current<RPMLineAdjustment.refNbr>>, And<FSSODet.lineNbr, Equal<Current<RPMLineAdjustment.lineNbr>>>>>>))]
        [PXParent(typeof(
            Select<FSAppointmentDet, Where<FSAppointmentDet.tranType, Equal<Current<RPMLineAdjustment.tranType>>, And<FSAppointmentDet.refNbr, Equal<Current<RPMLineAdjustment.refNbr>>, And<FSAppointmentDet.lineNbr, Equal<Current<RPMLineAdjustment.lineNbr>>>>>
            >))]
        [PXUIField(DisplayName = "Ref Nbr", Enabled = false)]
		public virtual string RefNbr
		{
			get;
			set;
		}
		#endregion
		#region LineNbr
		public abstract class lineNbr : PX.Data.BQL.BqlInt.Field<lineNbr> { }
        /// <summary>
        /// Defaults only from ARTran.lineNbr, so for other parents the caller must set it.
        /// PersistingCheck Nothing lets the row save even with a null line number. The same six
        /// parent lookups as on RefNbr are declared again here.
        /// </summary>
        [PXDBInt]
        [PXDBDefault(typeof(ARTran.lineNbr), PersistingCheck = PXPersistingCheck.Nothing)]
        [PXParent(typeof(
            Select<ARTran, Where<ARTran.tranType, Equal<Current<RPMLineAdjustment.tranType>>, 
                And<ARTran.refNbr, Equal<Current<RPMLineAdjustment.refNbr>>, And<ARTran.lineNbr, Equal<Current<RPMLineAdjustment.lineNbr>>>>>>))]
        [PXParent(typeof(
            Select<SOLine, Where<SOLine.orderType, Equal<Current<RPMLineAdjustment.tranType>>, 
            And<SOLine.orderNbr, Equal<Current<RPMLineAdjustment.refNbr>>, And<SOLine.lineNbr, Equal<Current<RPMLineAdjustment.lineNbr>>>>>>))]
        [PXParent(typeof(
            Select2<CROpportunityProducts,
            InnerJoin<CRQuote,
                On<CROpportunityProducts.lineType, Equal<Current<RPMLineAdjustment.tranType>>,
                And<CRQuote.quoteNbr, Equal<Current<RPMLineAdjustment.refNbr>>,
                And<CRQuote.quoteID, Equal<CROpportunityProducts.quoteID>>>>>,
            Where<CROpportunityProducts.lineNbr, Equal<Current<RPMLineAdjustment.lineNbr>>>>))]
        [PXParent(typeof(
            Select2<CROpportunityProducts,
			InnerJoin<CROpportunity,
				On<CROpportunityProducts.lineType, Equal<Current<RPMLineAdjustment.tranType>>,
				And<CROpportunity.opportunityID, Equal<Current<RPMLineAdjustment.refNbr>>,
				And<CROpportunity.defQuoteID, Equal<CROpportunityProducts.quoteID>>>>>,
			Where<CROpportunityProducts.lineNbr, Equal<Current<RPMLineAdjustment.lineNbr>>>>))]
        [PXParent(typeof(
            Select<FSSODet,
			Where<FSSODet.tranType, Equal<Current<RPMLineAdjustment.tranType>>,
				And<FSSODet.refNbr, Equal<Current<RPMLineAdjustment.refNbr>>, And<FSSODet.lineNbr, Equal<Current<RPMLineAdjustment.lineNbr>>>>>>))]
        [PXParent(typeof(
            Select<FSAppointmentDet,
			Where<FSAppointmentDet.tranType, Equal<Current<RPMLineAdjustment.tranType>>,
				And<FSAppointmentDet.refNbr, Equal<Current<RPMLineAdjustment.refNbr>>, And<FSAppointmentDet.lineNbr, Equal<Current<RPMLineAdjustment.lineNbr>>>>>>))]
        public virtual int? LineNbr
		{
			get;
			set;
		}
		#endregion
		#region Active
		public abstract class active : PX.Data.BQL.BqlBool.Field<active> { }
		/// <summary>
		/// New rows start active unless code clears the flag.
		/// </summary>
		[PXDBBool()]
        [PXDefault(true)]
		[PXUIField(DisplayName = "Active")]
		public virtual bool? Active
		{
			get;
			set;
		}
		#endregion
		#region Tstamp
		public abstract class tstamp : PX.Data.BQL.BqlByteArray.Field<tstamp> { }
		/// <summary>
		/// Row version the framework checks for optimistic concurrency; a save fails if the row
		/// changed since it was read.
		/// </summary>
		[PXDBTimestamp()]
        [PXUIField(DisplayName = "Tstamp")]
		public virtual byte[] Tstamp
		{
			get;
			set;
		}
		#endregion
		#region CreatedByID
		public abstract class createdByID : PX.Data.BQL.BqlGuid.Field<createdByID> { }
		/// <summary>
		/// This and the audit columns after it are filled by the framework on insert and update.
		/// </summary>
		[PXDBCreatedByID()]
		public virtual Guid? CreatedByID
		{
			get;
			set;
		}
		#endregion
		#region CreatedByScreenID
		public abstract class createdByScreenID : PX.Data.BQL.BqlString.Field<createdByScreenID> { }
		[PXDBCreatedByScreenID()]
		public virtual string CreatedByScreenID
		{
			get;
			set;
		}
		#endregion
		#region CreatedDateTime
		public abstract class createdDateTime : PX.Data.BQL.BqlDateTime.Field<createdDateTime> { }
		[PXDBCreatedDateTime()]
        [PXUIField(DisplayName = "Created Date Time")]
		public virtual DateTime? CreatedDateTime
		{
			get;
			set;
		}
		#endregion
		#region LastModifiedByID
		public abstract class lastModifiedByID : PX.Data.BQL.BqlGuid.Field<lastModifiedByID> { }
		[PXDBLastModifiedByID()]
		public virtual Guid? LastModifiedByID
		{
			get;
			set;
		}
		#endregion
		#region LastModifiedByScreenID
		public abstract class lastModifiedByScreenID : PX.Data.BQL.BqlString.Field<lastModifiedByScreenID> { }
		[PXDBLastModifiedByScreenID()]
		public virtual string LastModifiedByScreenID
		{
			get;
			set;
		}
		#endregion
		#region LastModifiedDateTime
		public abstract class lastModifiedDateTime : PX.Data.BQL.BqlDateTime.Field<lastModifiedDateTime> { }
		[PXDBLastModifiedDateTime()]
        [PXUIField(DisplayName = "Last Modified Date Time")]
		public virtual DateTime? LastModifiedDateTime
		{
			get;
			set;
		}
		#endregion
		#region Noteid
		public abstract class noteid : PX.Data.BQL.BqlGuid.Field<noteid> { }
		/// <summary>
		/// Gives the row a note identifier so notes and attachments can hang off it.
		/// </summary>
		[PXNote()]
		public virtual Guid? Noteid
		{
			get;
			set;
		}
		#endregion
		#region OriginalAdjustmentAmount
		public abstract class originalAdjustmentAmount : PX.Data.BQL.BqlDecimal.Field<originalAdjustmentAmount> { }
		protected decimal? _OriginalAdjustmentAmount;
        /// <summary>
        /// Stored with 19 decimal places, against five for AdjustmentAmount; nothing in this type
        /// fills it, so it holds whatever code saves.
        /// </summary>
        [PXDBDecimal(19)]
		[PXUIField(DisplayName = "OriginalAdjustmentAmount")]
		public virtual decimal? OriginalAdjustmentAmount
		{
			get
			{
				return _OriginalAdjustmentAmount;
			}
			set
			{
				_OriginalAdjustmentAmount = value;
			}
		}
		#endregion
		#region BatchNbrRef
		public abstract class batchNbrRef : PX.Data.BQL.BqlString.Field<batchNbrRef> { }
		/// <summary>
		/// Up to 50 Unicode characters; a non-null value is what makes SelectedRebate default to
		/// checked.
		/// </summary>
		[PXDBString(50, IsUnicode = true, InputMask = "")]
        [PXUIField(DisplayName = "Batch Nbr Ref")]
		public virtual string BatchNbrRef
		{
			get;
			set;
		}
		#endregion
		#region SelectedRebate
		public abstract class selectedRebate : IBqlField { }
		/// <summary>
		/// Unbound, so the selection exists only in memory. It starts true when BatchNbrRef is set
		/// and false otherwise, and it can be changed only while the current rebate batch status is
		/// Pending or New. Example: a row with BatchNbrRef set, viewed under a batch in New status,
		/// shows checked and editable; under any other status it is read-only.
		/// </summary>
		[PXBool()]
		[PXUIField(DisplayName = "Selected")]
        [PXUIEnabled(typeof(Where<Current<RPMRebateBatch.status>, Equal<pendingStatus>, 
            Or<Current<RPMRebateBatch.status>, Equal<newStatus>>>))]
		[PXUnboundDefault(typeof(Where<batchNbrRef, IsNotNull>))]
		public virtual bool? SelectedRebate
		{
			get;
			set;
		}
		#endregion

        #region DocumentDate
        public abstract class documentDate : IBqlField { }
        /// <summary>
        /// Unbound; filled by searching for the AR invoice whose doc type equals TranType and whose
        /// ref number equals RefNbr. When the parent is not an AR document no invoice matches, and
        /// the date stays empty.
        /// </summary>
        [PXDate]
        [PXUIField(DisplayName = "Document Date")]
        [PXUnboundDefault(typeof(Search<ARInvoice.docDate, Where<ARInvoice.docType, Equal<Current<RPMLineAdjustment.tranType>>, 
                        And<ARInvoice.refNbr, Equal<Current<RPMLineAdjustment.refNbr>>>>>))]
        public virtual DateTime? DocumentDate { get; set; }
        #endregion
    }
}
