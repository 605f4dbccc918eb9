/*
 * Adds the same seven persisted custom columns to the service order detail record FSSODet, with
 * the same names, types and UI settings as the appointment detail extension, so each column loads
 * and saves with its detail row. Every property has a BQL field class for use in queries and event
 * handlers. Users can edit only the diagnostics ID and customer price class. The price-found flag,
 * modified price, cost and margin values are display-only.
 */
using PX.Data;
using PX.Objects.CS;
using PX.Objects.AR;
using PX.Objects.SO;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using static PX.Objects.IN.INUnit.UK;
using PX.Objects.IN;

namespace PX.Objects.FS
{
    public sealed class RPMFSSODetExtension : PXCacheExtension<PX.Objects.FS.FSSODet>
    {

        #region UsrRPMDiagnosticsID
        /// <summary>
        /// Nullable int; its UI field leaves Enabled at its default, so it stays editable on
        /// screen.
        /// </summary>
        [PXDBInt]
        [PXUIField(DisplayName = "Diagnostics ID")]
        public int? UsrRPMDiagnosticsID { get; set; }
        /// <summary>
        /// The lowercase first letter is the only difference from the property name, which the
        /// framework relies on to bind the two.
        /// </summary>
        public abstract class usrRPMDiagnosticsID : BqlInt.Field<usrRPMDiagnosticsID> { }
        #endregion

        #region UsrRPMIsPriceFound
        [PXDBBool]
        [PXUIField(DisplayName = "Price Was Found", Enabled = false)]
        public bool? UsrRPMIsPriceFound { get; set; }
        public abstract class usrRPMIsPriceFound : BqlBool.Field<usrRPMIsPriceFound> { }
        #endregion

        #region UsrRPMModifiedUnitPrice
        [PXDBDecimal()]
        [PXUIField(DisplayName = "Modified Unit Price", Enabled = false)]
        public decimal? UsrRPMModifiedUnitPrice { get; set; }
        public abstract class usrRPMModifiedUnitPrice : BqlDecimal.Field<usrRPMModifiedUnitPrice> { }
        #endregion

        #region UsrRPMCustomerPriceClassID
        /// <summary>
        /// Limited to 10 characters; the selector offers only price class IDs found in ARPriceClass
        /// and validates entered values against them.
        /// </summary>
        [PXDBString(10)]
        [PXSelector(typeof(Search<ARPriceClass.priceClassID>))]
        [PXUIField(DisplayName = "Customer Price Class", Enabled = true)]
        public string UsrRPMCustomerPriceClassID { get; set; }
        public abstract class usrRPMCustomerPriceClassID : BqlString.Field<usrRPMCustomerPriceClassID> { }
        #endregion

        #region  UsrRPMItemCost
        /// <summary>
        /// Plain backing field; the property adds no logic in get or set.
        /// </summary>
        private decimal? _UsrRPMItemCost;
        [PXDBDecimal(19)]
        [PXUIField(DisplayName = "Item Cost", Enabled = false)]
        public decimal? UsrRPMItemCost
        {
            get
            {
                return _UsrRPMItemCost;
            }
            set
            {
                _UsrRPMItemCost = value;
            }
        }
        public abstract class usrRPMItemCost : BqlDecimal.Field<usrRPMItemCost> { }
        #endregion

        #region  UsrRPMUnitPriceMarginCalculation
        private decimal? _UsrRPMUnitPriceMarginCalculation;
        [PXDBDecimal(19)]
        [PXUIField(DisplayName = "Unit Price Margin Calculation", Enabled = false)]
        public decimal? UsrRPMUnitPriceMarginCalculation
        {
            get
            {
                return _UsrRPMUnitPriceMarginCalculation;
            }
            set
            {
                _UsrRPMUnitPriceMarginCalculation = value;
            }
        }
        public abstract class usrRPMUnitPriceMarginCalculation : BqlDecimal.Field<usrRPMUnitPriceMarginCalculation> { }
        #endregion

        #region  UsrRPMMarginPercent
        private decimal? _UsrRPMMarginPercent;
        /// <summary>
        /// 19 is the precision passed to the attribute, the same as for item cost and margin
        /// calculation, while the modified unit price uses the default.
        /// </summary>
        [PXDBDecimal(19)]
        [PXUIField(DisplayName = "Margin Percent", Enabled = false)]
        public decimal? UsrRPMMarginPercent
        {
            get
            {
                return _UsrRPMMarginPercent;
            }
            set
            {
                _UsrRPMMarginPercent = value;
            }
        }
        public abstract class usrRPMMarginPercent : BqlDecimal.Field<usrRPMMarginPercent> { }
        #endregion

    }
}
