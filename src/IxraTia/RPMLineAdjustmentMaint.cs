/*
 * Declares three screen graphs. The first edits line adjustment records with save and cancel. The
 * second lists document lines and shows the adjustments tied to the current line under the
 * PRICEPREVIEW reference; its action opens pricing diagnostics for that line's run and warns when
 * none can be shown. The third lists pricing diagnostic records.
 */
using PX.Data;
using PX.Objects.AR;
using PX.Objects.SO;
using PX.Objects.CS;
using PX.Objects.CM;
using PX.Objects.GL;
using PX.Objects.IN;
using PX.Objects.TX;
using System.Collections.Generic;
using System.Linq;
using PX.CS;
using IxraTia.Common;
using IxraTia.DACs;

namespace IxraTia
{
    public class RPMLineAdjustmentMaint : PXGraph<RPMLineAdjustmentMaint>
    {
        /// <summary>
        /// Primary view, so the Save and Cancel buttons below act on its RPMLineAdjustment records.
        /// </summary>
        public PXSelect<RPMLineAdjustment> RPMLineAdjustments;

        public PXCancel<RPMLineAdjustment> Cancel;
        public PXSave<RPMLineAdjustment> Save;
    }

    /// <summary>
    /// BQL string constant, so the preview query can compare refNbr against the fixed value
    /// PRICEPREVIEW.
    /// </summary>
    public class PRICEPREVIEW : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlString, string>.Constant<PRICEPREVIEW>
    {
        public PRICEPREVIEW() : base("PRICEPREVIEW") { }
    }

    public class RPMPricePreviewInq : PXGraph<RPMPricePreviewInq>
    {
        public PXSelect<RPMDocumentLine> RPMDocumentLines;

        /// <summary>
        /// Shows only adjustments whose lineNbr equals the current document line's id and whose
        /// refNbr is PRICEPREVIEW.
        /// </summary>
        public PX.Data.BQL.Fluent.FbqlSelect<PX.Data.BQL.Fluent.SelectFromBase<IxraTia.DACs.RPMLineAdjustment, PX.Common.TypeArrayOf<PX.Data.BQL.Fluent.IFbqlJoin>.Empty>.Where<PX.Data.BQL.BqlChainableConditionBase<PX.Common.TypeArrayOf<PX.Data.IBqlBinary>.FilledWith<PX.Data.And<PX.Data.BQL.Compare<IxraTia.DACs.RPMLineAdjustment.lineNbr, PX.Data.Equal<PX.Data.BQL.BqlField<IxraTia.DACs.RPMDocumentLine.id, PX.Data.BQL.IBqlInt>.FromCurrent>>>>>.And<PX.Data.BQL.BqlOperand<IxraTia.DACs.RPMLineAdjustment.refNbr, PX.Data.BQL.IBqlString>.IsEqual<PRICEPREVIEW>>>, RPMLineAdjustment>.View RPMLineAdjustments;

        public PXAction<RPMDocumentLine> RPMViewDiagnostics;

        [PXUIField(DisplayName = "View Diagnostics", Enabled = true)]
        [PXButton(CommitChanges = true)]
        public virtual System.Collections.IEnumerable rPMViewDiagnostics(PXAdapter adapter)
        {
            // Reads the settings row for the user's current branch; a branch without a settings row
            // counts as pricing off, and nothing is shown.
            RPMSetting setting = PXSelect<RPMSetting, Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(this);
            
            if (setting.VerifyRPMPricing())
            {
                // Runs the view before Current is read; if no line results, the null-conditional
                // below passes a null run ID.
                RPMDocumentLines.View.SelectSingle();

                RPMDocumentLine line = RPMDocumentLines.Current;

                // A false result means the diagnostics for this run ID could not be shown, so the
                // user gets a warning.
                if (!RPMFormHelper.viewDiagnostics(setting, line?.PricingDiagnosticRunID))
                {
                    RPMDocumentLines.Ask("Warning", "Diagnostics are not available for the line selected.", MessageButtons.OK, MessageIcon.Warning, true);
                }
            }

            // Returns the adapter's records, as a button handler must.
            return adapter.Get();
        }
    }

    public class RPMPricingDiagnosticsInq : PXGraph<RPMPricingDiagnosticsInq>
    {
        public PXSelect<RPMPricingDiagnostic> RPMPricingDiagnostics;
    }
}
