/*
 * Adds pricing behaviour to the opportunity screen: price recalculation, line defaulting,
 * adjustment edits, a diagnostics view, a price preview and a revert action, plus copying of
 * pricing data when quotes, sales orders and invoices are created from an opportunity. Most
 * methods first read the RPMSetting row for the current branch and act only when
 * VerifyRPMPricing() returns true. State moves between methods through named PXContext slots. The
 * creation overrides store the filter's RecalculatePrices flag in "RPMRecalculatePrice", and
 * RowInserting handlers on the newly created graphs read it. When it is false, each new line keeps
 * its price and receives the source line's pricing fields and adjustment rows. Edits to an
 * adjustment amount and the revert action both shift the line's unit price and margin through
 * UpdateMarginAndUnitPrice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Objects.AR;
using PX.Objects.CR;
using PX.Objects.IN;
using PX.Objects.SO;
using IxraTia;
using IxraTia.Common;
using IxraTia.DACs;
using PX.Common;

namespace PX.Objects.CR
{
	/// <summary>
	/// Graph extension over OpportunityMaint that also depends on four of its standard extensions.
	/// Here Base3 is the member that exposes recalcdiscountsfilter, and Base the one that exposes
	/// Opportunity and Products.
	/// </summary>
	public class RPMOpportunityMaintExtension
    : PXGraphExtension<OpportunityMaint.SalesPrice, OpportunityMaint.Discount, OpportunityMaint.CRCreateSalesOrderExt, OpportunityMaint.CRCreateInvoiceExt, OpportunityMaint>
  {
        /// <summary>
        /// Filter view behind the dialog raised by AskExt in RecalculatePrices when the pricing
        /// mode is Hybrid; its OK and Ignore answers pick what happens to the lines' customer price
        /// class.
        /// </summary>
        public PXFilter<RPMCustomPanel> RPMHybridPromptPanel;

        /// <summary>
        /// Action handled by rPMViewDiagnostics.
        /// </summary>
        public PXAction<CROpportunity> RPMViewDiagnostics;

        /// <summary>
        /// Action handled by rPMRevertLinePrice; its button is declared with Visible = false.
        /// </summary>
        public PXAction<CROpportunityProducts> RPMRevertLinePrice;

        /// <summary>
        /// Action handled by rPMPricePreview.
        /// </summary>
        public PXAction<CROpportunityProducts> RPMPricePreview;

        #region Overridden Methods

        [PXOverride]
        [PXUIField(DisplayName = "Recalculate Prices", MapEnableRights = PXCacheRights.Update, MapViewRights = PXCacheRights.Select)]
        [PXButton]
        public virtual IEnumerable RecalculatePrices(PXAdapter adapter, RecalculatePricesDelegate baseMethod)
        {
            // Resets the response slot before any pricing runs; it is cleared again after the base
            // call.
            PXContext.SetSlot<string>("RPMFullResponse", string.Empty);
            // Settings are per branch; the current branch from AccessInfo selects the row.
            RPMSetting rpmConfiguration = PXSelect<RPMSetting, Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(Base);
            if (rpmConfiguration.VerifyRPMPricing())
            {
                // The recalculation dialog's target, compared below against "ALL" and "LNE".
                string target = Base3.recalcdiscountsfilter.Current.RecalcTarget;
                if (target.Equals("ALL"))
                {
                    // For an all-lines recalculation, a flag and the whole set of products are
                    // placed in slots so they are present during the base call.
                    PXContext.SetSlot<bool>("RPMRecalcWithMultiLine", true);
                    // Lines are selected by the opportunity's default quote ID, so the stored set
                    // belongs to that quote.
                    PXResultset<CROpportunityProducts> searchResult = PXSelect<CROpportunityProducts, Where<CROpportunityProducts.quoteID, Equal<Required<CRQuote.quoteID>>>>.Select(Base, new object[]
                    {
                        Base.Opportunity.Current.DefQuoteID
                    });
                    PXContext.SetSlot<object>("RPMFullDocument", searchResult);
                }
                // Only Hybrid mode asks the user; other modes go straight to the base
                // recalculation.
                if (rpmConfiguration.PricingModeID == RPMPricingMode.Hybrid)
                {
                    // The answer decides what happens to the customer price class. OK clears it,
                    // Ignore flags lines that have none, and any other answer changes nothing
                    // before the base call.
                    WebDialogResult webDialogResult = RPMHybridPromptPanel.AskExt();
                    if (webDialogResult == WebDialogResult.OK)
                    {
                        // "LNE" limits the change to the selected line; any other target,
                        // including "ALL", goes over every product line.
                        if (target.Equals("LNE"))
                        {
                            CROpportunityProducts line = Base.Products.Current;
                            // Setting the class to null through SetValueExt raises the field's
                            // events, unlike assigning the DAC property directly.
                            Base.Products.Cache.SetValueExt<RPMCROpportunityProductsExtensions.usrRPMCustomerPriceClassID>(line, null);
                        }
                        else
                        {
                            foreach (CROpportunityProducts line in Base.Products.Select())
                            {
                                Base.Products.Cache.SetValueExt<RPMCROpportunityProductsExtensions.usrRPMCustomerPriceClassID>(line, null);
                            }
                        }
                    }
                    else
                    {
                        // Ignore keeps the static classes but marks each affected line that has
                        // none with a field error.
                        if (webDialogResult == WebDialogResult.Ignore)
                        {
                            if (target.Equals("LNE"))
                            {
                                CROpportunityProducts line = Base.Products.Current;
                                if (line.GetExtension<RPMCROpportunityProductsExtensions>().UsrRPMCustomerPriceClassID == null)
                                {
                                    PXUIFieldAttribute.SetError<RPMCROpportunityProductsExtensions.usrRPMCustomerPriceClassID>(Base.Products.Cache, line, "When using Static pricing with RPM, a Customer Price Class is required.");
                                }
                            }
                            else
                            {
                                foreach (CROpportunityProducts line in Base.Products.Select())
                                {
                                    if (line.GetExtension<RPMCROpportunityProductsExtensions>().UsrRPMCustomerPriceClassID == null)
                                    {
                                        PXUIFieldAttribute.SetError<RPMCROpportunityProductsExtensions.usrRPMCustomerPriceClassID>(Base.Products.Cache, line, "When using Static pricing with RPM, a Customer Price Class is required.");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The base recalculation runs in every branch above, with whatever slots were set
            // still in place.
            IEnumerable baseResult = baseMethod.Invoke(adapter);
            // All three slots are cleared after the base call so they do not carry into later
            // operations in the same context.
            PXContext.ClearSlot("RPMFullDocument");
            PXContext.ClearSlot("RPMFullResponse");
            PXContext.ClearSlot("RPMRecalcWithMultiLine");
            return baseResult;
		}

        [PXOverride]
        public virtual void DoCreateInvoice(ARInvoiceEntry docgraph, PX.Objects.CR.Extensions.CRCreateInvoice.Document masterEntity, PX.Objects.CR.Extensions.CRCreateInvoice.CreateInvoicesFilter filter, DoCreateInvoiceDelegate baseMethod)
        {
            // A value already in the slot is kept, so a caller that set the flag first is not
            // overridden by this filter.
            bool? recalculatePrice = PXContext.GetSlot<bool?>("RPMRecalculatePrice");
            if (!recalculatePrice.HasValue)
            {
                PXContext.SetSlot<bool>("RPMRecalculatePrice", filter.RecalculatePrices.Value);
            }
            // The base invoice creation runs while the slot holds the flag, which the ARTran
            // RowInserting handler below reads.
            baseMethod(docgraph, masterEntity, filter);
            // The slot is cleared after the call, including a value that an outer caller placed
            // there.
            PXContext.ClearSlot("RPMRecalculatePrice");
        }

        [PXOverride]
        public virtual void DoCreateInvoice(Action del)
        {
            // Registers a handler on each ARInvoiceEntry created after this point, so it also
            // applies to the graph the base creation builds.
            PXGraph.InstanceCreated.AddHandler<ARInvoiceEntry>(delegate (ARInvoiceEntry graph)
            {
                graph.RowInserting.AddHandler<ARTran>(delegate (PXCache cache, PXRowInsertingEventArgs args)
                {
                    // Slot value to outcome: null gives recalculation (keepPrices false), true
                    // gives recalculation, false keeps prices. For example, a filter with
                    // RecalculatePrices unchecked leads to keepPrices true.
                    bool? recalculatePrice = PXContext.GetSlot<bool?>("RPMRecalculatePrice");
                    bool keepPrices;
                    if (recalculatePrice != null)
                    {
                        keepPrices = !recalculatePrice.Value;
                    }
                    else
                    {
                        keepPrices = false;
                    }
                    if (keepPrices)
                    {
                        ARTran newARTran = (ARTran)args.Row;
                        // ManualPrice is set directly with SetValue, so field events do not fire,
                        // and the copied price is treated as manual.
                        cache.SetValue<ARTran.manualPrice>(newARTran, true);
                        // The source line is taken from PXResult<CROpportunityProducts>.Current,
                        // so this depends on the base loop having the matching opportunity line
                        // current when the ARTran is inserted.
                        CROpportunityProducts originalLine = PXResult<CROpportunityProducts>.Current;
                        this.CopyRPMFieldsInvoice(cache, newARTran, originalLine);
                    }
                });
            });
            del();
        }

        [PXOverride]
        public virtual void DoCreateSalesOrder(SOOrderEntry docgraph, PX.Objects.CR.Extensions.CRCreateSalesOrder.Document masterEntity, PX.Objects.CR.Extensions.CRCreateSalesOrder.CreateSalesOrderFilter filter, DoCreateSalesOrderDelegate baseMethod)
        {
            // Same flag handling as the invoice override: the slot is set only if it is empty and
            // is cleared after the base call.
            bool? recalculatePrice = PXContext.GetSlot<bool?>("RPMRecalculatePrice");
            if (!recalculatePrice.HasValue)
            {
                PXContext.SetSlot<bool>("RPMRecalculatePrice", filter.RecalculatePrices.Value);
            }
            baseMethod(docgraph, masterEntity, filter);
            PXContext.ClearSlot("RPMRecalculatePrice");
        }

        [PXOverride]
        public virtual void DoCreateSalesOrder(Action del)
        {
            // Registers on each SOOrderEntry created after this point; the SOLine handler mirrors
            // the ARTran one and copies into the sales order extension fields.
            PXGraph.InstanceCreated.AddHandler<SOOrderEntry>(delegate (SOOrderEntry graph)
            {
                graph.RowInserting.AddHandler<SOLine>(delegate (PXCache cache, PXRowInsertingEventArgs args)
                {
                    // Null or true means recalculate; only an explicit false keeps prices.
                    bool? recalculatePrice = PXContext.GetSlot<bool?>("RPMRecalculatePrice");
                    bool keepPrices;
                    if (recalculatePrice != null)
                    {
                        keepPrices = !recalculatePrice.Value;
                    }
                    else
                    {
                        keepPrices = false;
                    }
                    if (keepPrices)
                    {
                        SOLine newSOLine = (SOLine)args.Row;
                        cache.SetValue<SOLine.manualPrice>(newSOLine, true);
                        // Relies on PXResult<CROpportunityProducts>.Current being the opportunity
                        // line that produced this SOLine.
                        CROpportunityProducts originalLine = PXResult<CROpportunityProducts>.Current;
                        this.CopyRPMFieldsSalesOrder(cache, newSOLine, originalLine);
                    }
                });
            });
            del();
        }

        [PXOverride]
        public virtual void CreateNewQuote(CROpportunity opportunity, OpportunityMaint.CreateQuotesFilter param, WebDialogResult result, CreateNewQuoteDelegate baseMethod)
        {
            // Quote creation stores the same flag from the quote filter, read by the quote line
            // handler registered in CreateQuote.
            bool? recalculatePrice = PXContext.GetSlot<bool?>("RPMRecalculatePrice");
            if (!recalculatePrice.HasValue)
            {
                PXContext.SetSlot<bool>("RPMRecalculatePrice", param.RecalculatePrices.Value);
            }
            baseMethod(opportunity, param, result);
            PXContext.ClearSlot("RPMRecalculatePrice");
        }

        [PXOverride]
        public virtual IEnumerable CreateQuote(PXAdapter adapter, CreateQuoteDelegate baseMethod)
        {
            // Handler for each QuoteMaint created during the base action; for quote lines it only
            // sets ManualPrice when prices are kept.
            PXGraph.InstanceCreated.AddHandler<QuoteMaint>(delegate (QuoteMaint graph)
            {
                graph.RowInserting.AddHandler<CROpportunityProducts>(delegate (PXCache cache, PXRowInsertingEventArgs args)
                {
                    // Same decision as the document handlers: only an explicit false in the slot
                    // keeps prices.
                    bool? recalculatePrice = PXContext.GetSlot<bool?>("RPMRecalculatePrice");
                    bool keepPrices;
                    if (recalculatePrice != null)
                    {
                        keepPrices = !recalculatePrice.Value;
                    }
                    else
                    {
                        keepPrices = false;
                    }
                    if (keepPrices)
                    {
                        CROpportunityProducts newQuoteLine = (CROpportunityProducts)args.Row;
                        cache.SetValue<CROpportunityProducts.manualPrice>(newQuoteLine, true);
                        CROpportunityProducts originalLine = PXResult<CROpportunityProducts>.Current;
                    }
                });
            });
            // The base action runs after registration, so quote graphs it creates already carry
            // the handler.
            return baseMethod(adapter);
        }

        #endregion

        [PXUIField(DisplayName = "View Diagnostics", Enabled = true)]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable rPMViewDiagnostics(PXAdapter adapter)
        {
            // Nothing happens when pricing is not verified for the branch; the adapter result is
            // still returned.
            RPMSetting rpmConfiguration = PXSelect<RPMSetting, Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(Base);
            if (rpmConfiguration.VerifyRPMPricing())
            {
                CROpportunityProducts currentLine = Base.Products.Current;
                // The null-conditional chain yields a null ID when no line is selected or its
                // extension is absent; the helper then decides whether diagnostics can be shown.
                int? diagnosticsId = currentLine?.GetExtension<RPMCROpportunityProductsExtensions>()?.UsrRPMDiagnosticsID;
                if (!RPMFormHelper.viewDiagnostics(rpmConfiguration, diagnosticsId))
                {
                    // A false return from viewDiagnostics shows a warning instead of opening
                    // anything.
                    Base.Opportunity.Ask("Warning", "Diagnostics are not available for the line selected.", MessageButtons.OK, MessageIcon.Warning, true);
                }
            }
            return adapter.Get();
        }

        [PXUIField(DisplayName = "Revert Price", Visible = false)]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable rPMRevertLinePrice(PXAdapter adapter)
        {
            RPMSetting rpmConfiguration = PXSelect<RPMSetting, Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(Base);
            if (rpmConfiguration.VerifyRPMPricing())
            {
                CROpportunityProducts currentLine = Base.Products.Current;
                // Reverting applies only when pricing is verified; the selected line is passed,
                // and UpdateMarginAndUnitPrice also reads Products.Current.
                DefaultLinePricesToOriginal(currentLine);
            }
            return adapter.Get();
        }

        [PXUIField(DisplayName = "Price Preview", Enabled = true)]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable rPMPricePreview(PXAdapter adapter)
        {
            RPMSetting rpmConfiguration = PXSelect<RPMSetting, Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(Base);
            CROpportunityProducts currentLine = Base.Products.Current;
            // With pricing not verified or no line selected, the action returns without building a
            // request.
            if (!rpmConfiguration.VerifyRPMPricing() || currentLine == null)
            {
                return adapter.Get();
            }
            RPMPricingDiagnosticsInq graphInstance = PXGraph.CreateInstance<RPMPricingDiagnosticsInq>();
            XmlDocument xmlDocument = new XmlDocument();
            // The request is an XML document whose root element is "Document"; the helper adds the
            // line under it through the ref parameter.
            XmlNode node = xmlDocument.CreateElement("Document");
            xmlDocument.AppendChild(node);

            string CuryID = Base.Opportunity.Current.CuryID;
            // UsrGetPriceOption 1 selects the friendly-names line format with explicit customer,
            // item, site, currency, quantity and UOM; any other value uses AddDocumentLine.
            if (rpmConfiguration.UsrGetPriceOption == 1)
            {
                // A null unit price is sent as 0 through GetValueOrDefault.
                PricingHelper.AddDocumentLineFriendlyNames(graphInstance, rpmConfiguration, currentLine, "PRICEPREVIEW", currentLine.CustomerID, currentLine.InventoryID, currentLine.SiteID, CuryID, currentLine.Qty, currentLine.UOM, currentLine.CuryUnitPrice.GetValueOrDefault(), ref xmlDocument);
            }
            else
            {
                PricingHelper.AddDocumentLine(graphInstance, rpmConfiguration, currentLine, CuryID, currentLine.CuryUnitPrice.GetValueOrDefault(), currentLine.CustomerID, ref xmlDocument, "PRICEPREVIEW");
            }

            // The document built above is passed with the branch settings to the preview call.
            PricingHelper.CallPricePreview(rpmConfiguration, xmlDocument);
            return adapter.Get();
        }

        #region Helper Methods

        /// <summary>
        /// Moves the current product line's price by the change in one adjustment's amount, and
        /// recomputes the margin when the adjustment affects it. For example, with an old amount of
        /// 5, a new amount of 8, a unit price of 100, a margin price of 100 and a cost of 60, the
        /// difference is 3, the unit price becomes 103 and the margin is (103 - 60) / 103, about
        /// 0.417.
        /// </summary>
        private void UpdateMarginAndUnitPrice(PXCache productCache, RPMLineAdjustment currentAdjustment, decimal newAdjustmentAmount)
        {
            // Works on Products.Current rather than a passed line, so callers must have the target
            // line current.
            CROpportunityProducts currentLine = Base.Products.Current;
            // A null adjustment or amount counts as 0 for the difference.
            decimal currentAmount = currentAdjustment?.AdjustmentAmount ?? 0m;
            decimal difference = 0m;
            if (currentAmount != newAdjustmentAmount)
            {
                difference = newAdjustmentAmount - currentAmount;
            }
            decimal unitPrice = currentLine.CuryUnitPrice ?? 0m;
            if (currentAdjustment.AffectsMargin.GetValueOrDefault())
            {
                decimal itemCost = currentLine.GetExtension<RPMCROpportunityProductsExtensions>().UsrRPMItemCost ?? 0m;
                decimal newMarginUnitPrice = (currentLine.GetExtension<RPMCROpportunityProductsExtensions>().UsrRPMUnitPriceMarginCalculation ?? 0m) + difference;
                // A zero margin price would divide by zero, so in that case the margin fields are
                // left unchanged.
                if (newMarginUnitPrice != 0m)
                {
                    // The margin is a fraction of the price, not a percentage: (price - cost) /
                    // price.
                    decimal newMargin = (newMarginUnitPrice - itemCost) / newMarginUnitPrice;
                    productCache.SetValueExt<RPMCROpportunityProductsExtensions.usrRPMUnitPriceMarginCalculation>(currentLine, newMarginUnitPrice);
                    productCache.SetValueExt<RPMCROpportunityProductsExtensions.usrRPMMarginPercent>(currentLine, newMargin);
                }
            }
            unitPrice += difference;
            // The unit price and the modified-price field get the same new value; a zero
            // difference writes the price back unchanged.
            productCache.SetValueExt<CROpportunityProducts.curyUnitPrice>(currentLine, unitPrice);
            productCache.SetValueExt<RPMCROpportunityProductsExtensions.usrRPMModifiedUnitPrice>(currentLine, unitPrice);
            // Marking the cache dirty flags the line changes as pending.
            productCache.IsDirty = true;
        }

        /// <summary>
        /// Restores each adjustment of the line to its stored original amount and shifts the line
        /// price back by the same differences. Lines without a diagnostics ID are left untouched.
        /// </summary>
        private void DefaultLinePricesToOriginal(CROpportunityProducts currentLine)
        {
            if (currentLine.GetExtension<RPMCROpportunityProductsExtensions>().UsrRPMDiagnosticsID != null)
            {
                PXCache productCache = Base.Products.Cache;
                // Adjustments are selected by opportunity ID and line number, matching the keys
                // the line adjustments view filters on.
                PXResultset<RPMLineAdjustment> searchResult = PXSelect<RPMLineAdjustment, Where<RPMLineAdjustment.refNbr, Equal<Required<CROpportunity.opportunityID>>, And<RPMLineAdjustment.lineNbr, Equal<Required<CROpportunityProducts.lineNbr>>>>>.Select(Base, new object[] {
                    Base.Opportunity.Current.OpportunityID,
                    currentLine.LineNbr
                });
                foreach (RPMLineAdjustment adjustment in searchResult)
                {
                    // The price shift must come before the amount is overwritten, because
                    // UpdateMarginAndUnitPrice reads the current AdjustmentAmount. For example,
                    // current 8 and original 5 move the price by -3.
                    UpdateMarginAndUnitPrice(productCache, adjustment, adjustment.OriginalAdjustmentAmount.GetValueOrDefault());

                    adjustment.AdjustmentAmount = adjustment.OriginalAdjustmentAmount;
                    // The reset amount goes through the view's Update, so the change is tracked in
                    // the adjustment cache.
                    RPMLineAdjustments.Update(adjustment);
                }
                // One Update of the line after the loop commits the accumulated price and margin
                // changes.
                productCache.Update(currentLine);
            }
        }
        #endregion

        #region Line Adjustments Selector

        /// <summary>
        /// Adjustment rows for the current opportunity and current product line; its Current values
        /// come from the opportunity and product caches.
        /// </summary>
        public SelectFrom<RPMLineAdjustment>
                .Where<RPMLineAdjustment.refNbr.IsEqual<CROpportunity.opportunityID.FromCurrent>
                    .And<RPMLineAdjustment.lineNbr.IsEqual<CROpportunityProducts.lineNbr.FromCurrent>>>.View
          RPMLineAdjustments;

        /// <summary>
        /// Wraps the base defaulting of the line unit price with context slots: the line, this
        /// extension's adjustments view, the graph and the opportunity currency.
        /// </summary>
        protected virtual void CROpportunityProducts_CuryUnitPrice_FieldDefaulting(
            PXCache sender, PXFieldDefaultingEventArgs e,
            PXFieldDefaulting InvokeBaseHandler)
        {
            CROpportunityProducts row = e.Row as CROpportunityProducts;

            #region Passing parameter to RPM 

            // Each slot is filled only when empty, so values already placed by an outer caller are
            // left as they are.
            IBqlTable documentLine = PXContext.GetSlot<IBqlTable>("RPMDocumentLine");

            if (documentLine == null)
            {
                PXContext.SetSlot<IBqlTable>("RPMDocumentLine", row);
            }

            object dataView = PXContext.GetSlot<object>("RPMLineAdjustmentsDataView");

            if (dataView == null)
            {
                PXContext.SetSlot("RPMLineAdjustmentsDataView", this.RPMLineAdjustments);
            }

            PXGraph currentGraph = PXContext.GetSlot<PXGraph>("RPMCurrentGraph");

            if (currentGraph == null)
            {
                PXContext.SetSlot("RPMCurrentGraph", Base);
            }

            string currencyCode = PXContext.GetSlot<string>("RPMCurrencyCode");

            if (currencyCode == null)
            {
                PXContext.SetSlot("RPMCurrencyCode", Base.Opportunity.Current.CuryID);
            }

            #endregion
            
            // The base handler runs while all four slots are set.
            InvokeBaseHandler(sender, e);

            // All four slots are cleared after the base call, including ones an outer caller set
            // before this handler ran.
            PXContext.ClearSlot("RPMCurrencyCode");
            PXContext.ClearSlot("RPMCurrentGraph");
            PXContext.ClearSlot("RPMLineAdjustmentsDataView");
            PXContext.ClearSlot("RPMDocumentLine");
        }
        #endregion

        #region RPMLineAdjustment Field Update Events
        /// <summary>
        /// Sets the new line's customer price class from the pricing mode after the base insert
        /// logic has run.
        /// </summary>
        protected void CROpportunityProducts_RowInserting(PXCache cache, PXRowInsertingEventArgs e,
            PXRowInserting InvokeBaseHandler)
        {
            if (InvokeBaseHandler != null)
                InvokeBaseHandler(cache, e);
            var currentLine = (CROpportunityProducts)e.Row;
            RPMSetting rpmConfiguration = PXSelect<RPMSetting, Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(Base);
            if (rpmConfiguration.VerifyRPMPricing())
            {
                // In customer-price-class mode the class comes from the opportunity's location; in
                // every other verified mode it is cleared to null.
                if (rpmConfiguration.PricingModeID == PricingModeIDAttribute.CustomerPriceClass)
                {
                    int? customerId = Base.Opportunity.Current.BAccountID;
                    int? locationId = Base.Opportunity.Current.LocationID;
                    // With no account or no location on the opportunity, the line's class is left
                    // as it was.
                    if (customerId != null && locationId != null)
                    {
                        // The location row is found by the opportunity's business account and
                        // location ID.
                        LocationExtAddress dfltLocation =
                                PXSelect<
                                    LocationExtAddress,
                                Where<
                                    LocationExtAddress.locationBAccountID, Equal<Required<Customer.bAccountID>>,
                                    And<Where<LocationExtAddress.locationID, Equal<Required<Location.locationID>>>>>>.
                                Select(Base, customerId, locationId);

                        // Assigned straight to the extension property during RowInserting, so no
                        // field events fire for it.
                        currentLine.GetExtension<RPMCROpportunityProductsExtensions>().UsrRPMCustomerPriceClassID = dfltLocation.CPriceClassID;
                    }
                }
                else
                {
                    currentLine.GetExtension<RPMCROpportunityProductsExtensions>().UsrRPMCustomerPriceClassID = null;
                }
            }
        }

        /// <summary>
        /// Guards manual edits of an adjustment amount and, once the user confirms, carries the
        /// change into the line price.
        /// </summary>
        protected void RPMLineAdjustment_AdjustmentAmount_FieldUpdating(PXCache cache, PXFieldUpdatingEventArgs e,
    PXFieldUpdating InvokeBaseHandler)
        {
            RPMSetting rpmConfiguration = PXSelect<RPMSetting, Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(Base);
            if (rpmConfiguration.VerifyRPMPricing())
            {
                var currentAdjustment = e.Row as RPMLineAdjustment;
                decimal? currentAmount = currentAdjustment?.AdjustmentAmount,
                    newAmount = (decimal?)e.NewValue;

                // An unchanged amount needs no action.
                if (newAmount != currentAmount)
                {
                    // Clearing a set amount is refused without asking: the old value is restored
                    // and the update is cancelled.
                    if (!newAmount.HasValue && currentAmount.HasValue)
                    {
                        e.NewValue = currentAmount;
                        e.Cancel = true;
                    }
                    else
                    {
                        // The else branch is reached only when the new amount has a value, since
                        // two nulls compare equal and a null new amount with a set current amount
                        // was handled above; this makes newAmount.Value below safe to read.
                        WebDialogResult result = Base.Opportunity.Ask("Warning", "Editing a Price Adjustment will NOT recalculate other adjustment amounts that are dependent on this one." +
                                                                        "Also, Diagnostics will not reflect any changes you make here." +
                                                                        "Do you want to continue?",
                                        MessageButtons.YesNo, MessageIcon.Warning, true);
                        if (result == WebDialogResult.Yes)
                        {
                            // The base handler runs only after the user answers Yes.
                            InvokeBaseHandler?.Invoke(cache, e);

                            CROpportunityProducts currentLine = Base.Products.Current;
                            PXCache productCache = Base.Products.Cache;
                            // ManualPrice is set before the price moves, so the edited price is
                            // treated as manual.
                            productCache.SetValueExt<CROpportunityProducts.manualPrice>(currentLine, true);
                            // The difference is worked out from the amount still stored on the
                            // row, because the new value has not been written yet.
                            UpdateMarginAndUnitPrice(productCache, currentAdjustment, newAmount.Value);
                            productCache.Update(currentLine);
                        }
                        else
                        {
                            if (result == WebDialogResult.No)
                            {
                                // No restores the old amount and cancels the update; any other
                                // answer leaves the event as it is.
                                e.NewValue = currentAmount;
                                e.Cancel = true;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Copy RPM fields to quote and documents

        #region Invoice DocGen 

        /// <summary>
        /// Copies the opportunity line's pricing extension fields onto the new ARTran, then copies
        /// each of its adjustment rows into the invoice graph.
        /// </summary>
        private void CopyRPMFieldsInvoice(PXCache cache, ARTran newARTran, CROpportunityProducts originalLine)
        {
            RPMCROpportunityProductsExtensions productExt = originalLine.GetExtension<RPMCROpportunityProductsExtensions>();
            cache.SetValueExt<RPMARTranExtension.usrRPMModifiedUnitPrice>(newARTran, productExt.UsrRPMModifiedUnitPrice);
            cache.SetValueExt<RPMARTranExtension.usrRPMCustomerPriceClassID>(newARTran, productExt.UsrRPMCustomerPriceClassID);
            cache.SetValueExt<RPMARTranExtension.usrRPMDiagnosticsID>(newARTran, productExt.UsrRPMDiagnosticsID);
            cache.SetValueExt<RPMARTranExtension.usrRPMIsPriceFound>(newARTran, productExt.UsrRPMIsPriceFound);
            cache.SetValueExt<RPMARTranExtension.usrRPMUnitPriceMarginCalculation>(newARTran, productExt.UsrRPMUnitPriceMarginCalculation);
            cache.SetValueExt<RPMARTranExtension.usrRPMMarginPercent>(newARTran, productExt.UsrRPMMarginPercent);
            cache.SetValueExt<RPMARTranExtension.usrRPMItemCost>(newARTran, productExt.UsrRPMItemCost);
            cache.IsDirty = true;

            // Adjustments are selected by opportunity ID and the source line's number, the same
            // keys the opportunity stores them under.
            PXResultset<RPMLineAdjustment> lineAdjustments = PXSelect<RPMLineAdjustment,
    Where<RPMLineAdjustment.refNbr, Equal<Required<CRQuote.quoteNbr>>,
        And<RPMLineAdjustment.lineNbr, Equal<Required<CROpportunityProducts.lineNbr>>>>>.Select(Base, new object[]
    {
        Base.Opportunity.Current.OpportunityID,
        originalLine.LineNbr
    });
            foreach (PXResult<RPMLineAdjustment> item in lineAdjustments)
            {
                RPMLineAdjustment adjustmentLine = (RPMLineAdjustment)item;
                CopyAdjustmentLinesInvoice(cache, adjustmentLine, newARTran);
            }


        }

        #endregion

        #region SalesOrder DocGen 

        /// <summary>
        /// Sales order counterpart of CopyRPMFieldsInvoice: the same seven fields go to the SOLine
        /// extension and the adjustments go into the order graph.
        /// </summary>
        private void CopyRPMFieldsSalesOrder(PXCache cache, SOLine newSOLine, CROpportunityProducts originalLine)
        {
            RPMCROpportunityProductsExtensions productExt = originalLine.GetExtension<RPMCROpportunityProductsExtensions>();
            cache.SetValueExt<RPMSOLineExtension.usrRPMModifiedUnitPrice>(newSOLine, productExt.UsrRPMModifiedUnitPrice);
            cache.SetValueExt<RPMSOLineExtension.usrRPMCustomerPriceClassID>(newSOLine, productExt.UsrRPMCustomerPriceClassID);
            cache.SetValueExt<RPMSOLineExtension.usrRPMDiagnosticsID>(newSOLine, productExt.UsrRPMDiagnosticsID);
            cache.SetValueExt<RPMSOLineExtension.usrRPMIsPriceFound>(newSOLine, productExt.UsrRPMIsPriceFound);
            cache.SetValueExt<RPMSOLineExtension.usrRPMUnitPriceMarginCalculation>(newSOLine, productExt.UsrRPMUnitPriceMarginCalculation);
            cache.SetValueExt<RPMSOLineExtension.usrRPMMarginPercent>(newSOLine, productExt.UsrRPMMarginPercent);
            cache.SetValueExt<RPMSOLineExtension.usrRPMItemCost>(newSOLine, productExt.UsrRPMItemCost);

            cache.IsDirty = true;

            // The same adjustment lookup as the invoice copy: opportunity ID and source line
            // number.
            PXResultset<RPMLineAdjustment> lineAdjustments = PXSelect<RPMLineAdjustment,
Where<RPMLineAdjustment.refNbr, Equal<Required<CRQuote.quoteNbr>>,
    And<RPMLineAdjustment.lineNbr, Equal<Required<CROpportunityProducts.lineNbr>>>>>.Select(Base, new object[]
{
    Base.Opportunity.Current.OpportunityID,
    originalLine.LineNbr
});
            foreach (PXResult<RPMLineAdjustment> item in lineAdjustments)
            {
                RPMLineAdjustment adjustmentLine = (RPMLineAdjustment)item;
                CopyAdjustmentLinesSalesOrder(cache, adjustmentLine, newSOLine);
            }
        }

        #endregion


        /// <summary>
        /// Creates one adjustment row in the invoice graph that copies the source row and is keyed
        /// to the new ARTran.
        /// </summary>
        private void CopyAdjustmentLinesInvoice(PXCache cache, RPMLineAdjustment adjustmentLine, ARTran newARTran)
        {
            PXGraph currentGraph = cache.Graph;
            RPMARInvoiceEntryExtension extGraph = currentGraph.GetExtension<RPMARInvoiceEntryExtension>();
            // Insert is called before any fields are set; the values are applied afterwards
            // through Update.
            RPMLineAdjustment newRPMLine = extGraph.RPMLineAdjustments.Insert();
            newRPMLine.AdjustmentAmount = adjustmentLine.AdjustmentAmount;
            // The new row's original amount takes the source's current amount, not its original
            // one, so a later revert on the invoice returns to the amount at copy time.
            newRPMLine.OriginalAdjustmentAmount = adjustmentLine.AdjustmentAmount;
            newRPMLine.AffectsMargin = adjustmentLine.AffectsMargin;
            newRPMLine.CreditGLAccountID = adjustmentLine.CreditGLAccountID;
            newRPMLine.CreditSubaccount = adjustmentLine.CreditSubaccount;
            newRPMLine.DebitGLAccountID = adjustmentLine.DebitGLAccountID;
            newRPMLine.DebitSubaccount = adjustmentLine.DebitSubaccount;
            newRPMLine.IsEditable = adjustmentLine.IsEditable;
            // The copy takes the new invoice line's number, as the sales order copy below does.
            newRPMLine.LineNbr = newARTran.LineNbr;
            newRPMLine.ModifyUnitPrice = adjustmentLine.ModifyUnitPrice;
            newRPMLine.Name = adjustmentLine.Name;
            // RefNbr and TranType come from the ARTran, tying the row to the new invoice document.
            newRPMLine.RefNbr = newARTran.RefNbr;
            newRPMLine.TranType = newARTran.TranType;
            newRPMLine.TrackAdjustments = adjustmentLine.TrackAdjustments;
            extGraph.RPMLineAdjustments.Update(newRPMLine);
            // The parent link to the ARTran is set explicitly on the adjustment cache.
            PXParentAttribute.SetParent(extGraph.RPMLineAdjustments.Cache, newRPMLine, typeof(ARTran), newARTran);
        }

        /// <summary>
        /// Same copy for sales orders; here RefNbr takes the order number and TranType the order
        /// type.
        /// </summary>
        private void CopyAdjustmentLinesSalesOrder(PXCache cache, RPMLineAdjustment adjustmentLine, SOLine newSOLine)
        {
            PXGraph currentGraph = cache.Graph;
            RPMSOOrderEntryExtension extGraph = currentGraph.GetExtension<RPMSOOrderEntryExtension>();
            RPMLineAdjustment newRPMLine = extGraph.RPMLineAdjustments.Insert();
            newRPMLine.AdjustmentAmount = adjustmentLine.AdjustmentAmount;
            // As with invoices, the current amount becomes the new row's original amount.
            newRPMLine.OriginalAdjustmentAmount = adjustmentLine.AdjustmentAmount;
            newRPMLine.AffectsMargin = adjustmentLine.AffectsMargin;
            newRPMLine.CreditGLAccountID = adjustmentLine.CreditGLAccountID;
            newRPMLine.CreditSubaccount = adjustmentLine.CreditSubaccount;
            newRPMLine.DebitGLAccountID = adjustmentLine.DebitGLAccountID;
            newRPMLine.DebitSubaccount = adjustmentLine.DebitSubaccount;
            newRPMLine.IsEditable = adjustmentLine.IsEditable;
            newRPMLine.LineNbr = newSOLine.LineNbr;
            newRPMLine.ModifyUnitPrice = adjustmentLine.ModifyUnitPrice;
            newRPMLine.Name = adjustmentLine.Name;
            newRPMLine.RefNbr = newSOLine.OrderNbr;
            newRPMLine.TranType = newSOLine.OrderType;
            newRPMLine.TrackAdjustments = adjustmentLine.TrackAdjustments;
            extGraph.RPMLineAdjustments.Update(newRPMLine);
            // Links the new adjustment to its SOLine as parent.
            PXParentAttribute.SetParent(extGraph.RPMLineAdjustments.Cache, newRPMLine, typeof(SOLine), newSOLine);
        }
		#endregion

        /// <summary>
        /// Delegate types for the base methods that the PXOverride methods above receive and call;
        /// each one's parameters match its override's leading parameters.
        /// </summary>
        public delegate void CreateNewQuoteDelegate(CROpportunity opportunity, OpportunityMaint.CreateQuotesFilter param, WebDialogResult result);

        public delegate IEnumerable CreateQuoteDelegate(PXAdapter adapter);

        public delegate void DoCreateInvoiceDelegate(ARInvoiceEntry docgraph, PX.Objects.CR.Extensions.CRCreateInvoice.Document masterEntity, PX.Objects.CR.Extensions.CRCreateInvoice.CreateInvoicesFilter filter);

        public delegate void DoCreateSalesOrderDelegate(SOOrderEntry docgraph, PX.Objects.CR.Extensions.CRCreateSalesOrder.Document masterEntity, PX.Objects.CR.Extensions.CRCreateSalesOrder.CreateSalesOrderFilter filter);

        public delegate IEnumerable RecalculatePricesDelegate(PXAdapter adapter);
	}
}
