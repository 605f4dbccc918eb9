/*
 * Adds seven persisted custom columns to the appointment detail record FSAppointmentDet through a
 * cache extension, so they load and save with each detail row. Each property pairs with a BQL
 * field class that queries, attributes and event handlers use to refer to the column. Price found,
 * modified unit price, item cost, margin calculation and margin percent are shown read-only, so
 * they change only through code. The diagnostics ID and customer price class stay editable on
 * screen.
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
    public sealed class RPMFSAppointmentDetExtension : PXCacheExtension<PX.Objects.FS.FSAppointmentDet>
    {

        #region UsrRPMDiagnosticsID
        /// <summary>
        /// Nullable int with no Enabled setting on its UI field, so users can edit it, unlike the
        /// price and margin fields below.
        /// </summary>
        [PXDBInt]
        [PXUIField(DisplayName = "Diagnostics ID")]
        public int? UsrRPMDiagnosticsID { get; set; }
        /// <summary>
        /// The class name matches the property name with a lowercase first letter, which is how the
        /// framework ties the BQL field to the column.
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
        /// <summary>
        /// No precision argument, so the attribute's default number of decimal places applies
        /// rather than the 19 used by the cost and margin columns.
        /// </summary>
        [PXDBDecimal()]
        [PXUIField(DisplayName = "Modified Unit Price", Enabled = false)]
        public decimal? UsrRPMModifiedUnitPrice { get; set; }
        public abstract class usrRPMModifiedUnitPrice : BqlDecimal.Field<usrRPMModifiedUnitPrice> { }
        #endregion

        #region UsrRPMCustomerPriceClassID
        /// <summary>
        /// Stores at most 10 characters; the selector lists price class IDs from ARPriceClass for
        /// picking and checks typed values against them.
        /// </summary>
        [PXDBString(10)]
        [PXSelector(typeof(Search<ARPriceClass.priceClassID>))]
        [PXUIField(DisplayName = "Customer Price Class", Enabled = true)]
        public string UsrRPMCustomerPriceClassID { get; set; }
        public abstract class usrRPMCustomerPriceClassID : BqlString.Field<usrRPMCustomerPriceClassID> { }
        #endregion

        #region  UsrRPMItemCost
        /// <summary>
        /// Explicit backing field; get and set only pass the value through, so it acts like the
        /// auto-properties above.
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
