/*
 * Adds to the sales order line the same seven stored pricing fields that the AR invoice line
 * extension declares, under matching names. When an invoice line is created from an order line,
 * the invoice entry extension copies each value across one to one, but only if this line's
 * diagnostics ID has a value.
 */
using PX.Objects.SO;
using PX.Data.BQL;
using PX.Data;
using System;
using PX.Objects.AR;


namespace PX.Objects.SO
{
    public sealed class RPMSOLineExtension : PXCacheExtension<SOLine>
    {

        #region UsrRPMDiagnosticsID
        /// <summary>
        /// A value here is what makes the invoice extension copy this line's pricing fields and
        /// adjustment rows onto the invoice line.
        /// </summary>
        [PXDBInt()]
        [PXUIField(DisplayName = "Diagnostics ID")]
        public int? UsrRPMDiagnosticsID
        { get; set; }
        public abstract class usrRPMDiagnosticsID : BqlType<IBqlInt, int>.Field<usrRPMDiagnosticsID> { }
        #endregion

        #region UsrRPMIsPriceFound
        [PXDBBool()]        
        [PXUIField(DisplayName = "Price Was Found", Enabled = false)]
        public bool? UsrRPMIsPriceFound
        { get; set; }
        public abstract class usrRPMIsPriceFound : BqlType<IBqlBool, bool>.Field<usrRPMIsPriceFound> { }
        #endregion

        #region UsrRPMModifiedUnitPrice
        [PXDBDecimal]
        [PXUIField(DisplayName = "Modified Unit Price", Enabled = false)]
        public Decimal? UsrRPMModifiedUnitPrice
        { get; set; }
        public abstract class usrRPMModifiedUnitPrice : BqlType<IBqlDecimal, Decimal>.Field<usrRPMModifiedUnitPrice> { }
        #endregion

        #region UsrRPMCustomerPriceClassID
        /// <summary>
        /// The customer price class is editable, unlike most fields here. The selector offers price
        /// class IDs, and the column holds up to 10 characters.
        /// </summary>
        [PXDBString(10)]
        [PXUIField(DisplayName = "Customer Price Class", Enabled = true)]
        [PXSelector(typeof(Search<ARPriceClass.priceClassID>))]
        public string UsrRPMCustomerPriceClassID
        { get; set; }
        public abstract class usrRPMCustomerPriceClassID : BqlType<IBqlString, string>.Field<usrRPMCustomerPriceClassID> { }
        #endregion

        #region UsrRPMItemCost
        [PXDBDecimal(19)]
        [PXUIField(DisplayName = "Item Cost", Enabled = false)]
        public Decimal? UsrRPMItemCost
        {
            get;
            set;
        }
        public abstract class usrRPMItemCost : BqlType<IBqlDecimal, Decimal>.Field<usrRPMItemCost> { }
        #endregion

        #region UsrRPMUnitPriceMarginCalculation
        /// <summary>
        /// The invoice extension copies this value unchanged. Reverting an invoice adjustment later
        /// adds the price change to the invoice copy before the margin is recomputed.
        /// </summary>
        [PXDBDecimal(19)]
        [PXUIField(DisplayName = "Unit Price Margin Calculation", Enabled = false)]
        public Decimal? UsrRPMUnitPriceMarginCalculation
        {
            get;
            set;
        }
        public abstract class usrRPMUnitPriceMarginCalculation : BqlType<IBqlDecimal, Decimal>.Field<usrRPMUnitPriceMarginCalculation> { }
        #endregion

        #region UsrRPMMarginPercent
        /// <summary>
        /// Copied unchanged to the invoice line, where it is kept as a fraction such as 0.25.
        /// </summary>
        [PXDBDecimal(19)]
        [PXUIField(DisplayName = "Margin Percent", Enabled = false)]
        public Decimal? UsrRPMMarginPercent
        {
            get;
            set;
        }
        public abstract class usrRPMMarginPercent : BqlType<IBqlDecimal, Decimal>.Field<usrRPMMarginPercent> { }
        #endregion
    }
}
