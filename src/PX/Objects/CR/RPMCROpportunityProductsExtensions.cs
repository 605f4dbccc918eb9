/*
 * Adds persisted pricing fields to opportunity product lines: a modified unit price, a customer
 * price class, a price-found flag, a diagnostics ID, an item cost, a margin-calculation price and
 * a margin percent. Each field pairs a nullable property with a BQL field class, so queries and
 * cache calls can name it.
 */
using PX.Data;
using PX.Objects.AR;
using PX.Objects.IN;
using IxraTia.DACs;

namespace PX.Objects.CR
{
    public sealed class RPMCROpportunityProductsExtensions : PXCacheExtension<CROpportunityProducts>
    {
        #region UsrRPMModifiedUnitPrice
        /// <summary>
        /// Read-only on screen, as are the other decimals and the price-found flag; only the price
        /// class and the diagnostics ID are left editable.
        /// </summary>
        [PXDBDecimalAttribute()]
        [PXUIField(DisplayName = "Modified Unit Price", Enabled = false)]
        public decimal? UsrRPMModifiedUnitPrice { get; set; }
        public abstract class usrRPMModifiedUnitPrice : PX.Data.BQL.BqlDecimal.Field<usrRPMModifiedUnitPrice> { }
        #endregion

        #region UsrRPMCustomerPriceClassID
        /// <summary>
        /// Ten characters wide, and picked from the price class IDs defined in receivables.
        /// </summary>
        [PXDBString(10)]
        [PXSelector(typeof(Search<ARPriceClass.priceClassID>))]
        [PXUIField(DisplayName = "Customer Price Class", Enabled = true)]
        public string UsrRPMCustomerPriceClassID { get; set; }
        public abstract class usrRPMCustomerPriceClassID : PX.Data.BQL.BqlString.Field<usrRPMCustomerPriceClassID> { }
        #endregion

        #region UsrRPMIsPriceFound
        [PXDBBoolAttribute()]
        [PXUIField(DisplayName = "Price Was Found", Enabled = false)]
        public bool? UsrRPMIsPriceFound { get; set; }
        public abstract class usrRPMIsPriceFound : PX.Data.BQL.BqlBool.Field<usrRPMIsPriceFound> { }
        #endregion

        #region UsrRPMDiagnosticsID
        [PXDBIntAttribute()]
        [PXUIField(DisplayName = "Diagnostics ID")]
        public int? UsrRPMDiagnosticsID { get; set; }
        public abstract class usrRPMDiagnosticsID : PX.Data.BQL.BqlInt.Field<usrRPMDiagnosticsID> { }
        #endregion

        #region UsrRPMItemCost
        /// <summary>
        /// The cost and both margin fields declare a precision of 19, while the modified unit price
        /// takes the attribute's default.
        /// </summary>
        [PXDBDecimal(19)]
        [PXUIField(DisplayName = "Item Cost", Enabled = false)]
        public decimal? UsrRPMItemCost { get; set; }
        public abstract class usrRPMItemCost : PX.Data.BQL.BqlDecimal.Field<usrRPMItemCost> { }
        #endregion

        #region UsrRPMUnitPriceMarginCalculation
        [PXDBDecimal(19)]
        [PXUIField(DisplayName = "Unit Price Margin Calculation", Enabled = false)]
        public decimal? UsrRPMUnitPriceMarginCalculation { get; set; }
        public abstract class usrRPMUnitPriceMarginCalculation : PX.Data.BQL.BqlDecimal.Field<usrRPMUnitPriceMarginCalculation> { }
        #endregion

        #region UsrRPMMarginPercent
        [PXDBDecimal(19)]
        [PXUIField(DisplayName = "Margin Percent", Enabled = false)]
        public decimal? UsrRPMMarginPercent { get; set; }
        public abstract class usrRPMMarginPercent : PX.Data.BQL.BqlDecimal.Field<usrRPMMarginPercent> { }
        #endregion
    }
}
