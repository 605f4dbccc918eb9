/*
 * Extends the AR invoice line with seven stored pricing fields: modified unit price, customer
 * price class, a price-found flag, a diagnostics ID, item cost, the price used for margin
 * calculation, and the margin percent. The invoice entry extension fills them from the matching
 * sales order line. It rewrites the price and margin fields when an adjustment is reverted.
 */
using PX.Data;
using PX.Objects.AR;
using PX.Data.BQL;
using System;


namespace PX.Objects.AR
{
    public sealed class RPMARTranExtension : PXCacheExtension<ARTran> 
    {
        #region UsrRPMModifiedUnitPrice
        [PXDBDecimal()]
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

        #region UsrRPMIsPriceFound
        [PXDBBool()]
        [PXUIField(DisplayName = "Price Was Found", Enabled = false)]
        public bool? UsrRPMIsPriceFound
        { get; set; }
        public abstract class usrRPMIsPriceFound : BqlType<IBqlBool, bool>.Field<usrRPMIsPriceFound> { }
        #endregion

        #region UsrRPMDiagnosticsID
        /// <summary>
        /// The invoice extension reads a value here as a sign that pricing data exists. A line that
        /// already has one is not re-copied on insert, and Revert Price does nothing to a line
        /// without one.
        /// </summary>
        [PXDBInt()]
        [PXUIField(DisplayName = "Diagnostics ID")]
        public int? UsrRPMDiagnosticsID
        { get;  set; }
        public abstract class usrRPMDiagnosticsID : BqlType<IBqlInt, int>.Field<usrRPMDiagnosticsID> { }
        #endregion

        #region UsrRPMItemCost
        [PXDBDecimal(19)]
        [PXUIField(DisplayName = "Item Cost", Enabled = false)]
        public Decimal? UsrRPMItemCost
        { get; set; }
        public abstract class usrRPMItemCost : BqlType<IBqlDecimal, Decimal>.Field<usrRPMItemCost> { }
        #endregion

        #region UsrRPMUnitPriceMarginCalculation
        /// <summary>
        /// Running price basis for the margin. Reverting an adjustment that affects margin adds the
        /// price change to this value before the margin percent is recomputed.
        /// </summary>
        [PXDBDecimal(19)]
        [PXUIField(DisplayName = "Unit Price Margin Calculation", Enabled = false)]
        public Decimal? UsrRPMUnitPriceMarginCalculation
        { get; set; }
        public abstract class usrRPMUnitPriceMarginCalculation : BqlType<IBqlDecimal, Decimal>.Field<usrRPMUnitPriceMarginCalculation> { }
        #endregion

        #region UsrRPMMarginPercent
        /// <summary>
        /// Held as a fraction, not a percentage: a margin price of 100 and an item cost of 75 give
        /// (100 - 75) / 100 = 0.25.
        /// </summary>
        [PXDBDecimal(19)]
        [PXUIField(DisplayName = "Margin Percent", Enabled = false)]
        public Decimal? UsrRPMMarginPercent
        { get; set; }
        public abstract class usrRPMMarginPercent : BqlType<IBqlDecimal, Decimal>.Field<usrRPMMarginPercent> { }
        #endregion
    }
}
