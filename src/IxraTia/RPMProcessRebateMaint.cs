/*
 * Maintains rebate batches: it gathers line adjustments into a batch, keeps a signed batch total,
 * and turns the batch into one financial document. A line joins the current batch when its
 * SelectedRebate flag is set, because RPMLineAdjustment_RowUpdated copies the batch number into
 * BatchNbrRef and sums the lines again. The GL account and subaccount filters on the batch limit
 * which lines are offered, and changing them can release every line. On first save a new batch
 * gets a number built from its Id, and that number is passed to its lines. Processing creates an
 * AR, SO or AP document for BatchTotal and records its reference, while Status decides which
 * actions are enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using IxraTia.DACs;
using PX.Objects.IN;
using PX.Objects.AP;
using PX.Objects.SO;
using PX.Objects.AR;
using PX.Objects.CR;
using PX.Objects.CS;
using PX.Objects.PM;
using PX.Objects.Common;

namespace IxraTia
{
    public class RPMProcessRebateMaint : PXGraph<RPMProcessRebateMaint>
    {

        /// <summary>
        /// Lines already in the batch: BatchNbrRef must equal the current batch's BatchNbr. While a
        /// new batch is unsaved that value is "&lt;NEW&gt;", and RowPersisted later replaces it on
        /// the lines.
        /// </summary>
        public PXSelect<RPMLineAdjustment, Where<RPMLineAdjustment.batchNbrRef, Equal<Current<RPMRebateBatch.batchNbr>>>> RPMBatchLineAdjustments;
        /// <summary>
        /// Candidate lines are those not yet in any batch, joined to their AR invoice by refNbr and
        /// docType, whose invoice status equals one of the two constants below. The GL filter has
        /// four cases. With both filters null, every line matches. With only a subaccount set, the
        /// debit or credit subaccount must match it. With only an account set, the debit or credit
        /// account must match it. With both set, the debit account and subaccount must match as a
        /// pair, or the credit pair must. For example, account 1200 with subaccount 5 matches a
        /// line debiting 1200/5 but not one debiting 1200/6.
        /// </summary>
        public SelectFrom<RPMLineAdjustment>.
        InnerJoin<ARInvoice>.On<ARInvoice.refNbr.IsEqual<RPMLineAdjustment.refNbr>.And<ARInvoice.docType.IsEqual<RPMLineAdjustment.tranType>>>.
        Where<RPMLineAdjustment.batchNbrRef.IsNull.
        And<ARInvoice.status.IsEqual<RPMProcessRebateMaint.openDocStatus.AsString>.Or<ARInvoice.status.IsEqual<RPMProcessRebateMaint.closedDocStatus.AsString>>>.
        And<Current<RPMRebateBatch.gLAccountFilterID>.IsNull.And<Current<RPMRebateBatch.gLSubAccountFilterID>.IsNull>.
            Or<Current<RPMRebateBatch.gLAccountFilterID>.IsNull.And<RPMLineAdjustment.debitSubaccount.IsEqual<Current<RPMRebateBatch.gLSubAccountFilterID>.AsInt>.
                Or<RPMLineAdjustment.creditSubaccount.IsEqual<Current<RPMRebateBatch.gLSubAccountFilterID>.AsInt>>>>.
            Or<Current<RPMRebateBatch.gLSubAccountFilterID>.IsNull.And<RPMLineAdjustment.debitGLAccountID.IsEqual<Current<RPMRebateBatch.gLAccountFilterID>.AsInt>.
                Or<RPMLineAdjustment.creditGLAccountID.IsEqual<Current<RPMRebateBatch.gLAccountFilterID>.AsInt>>>>.
            Or<RPMLineAdjustment.debitGLAccountID.IsEqual<Current<RPMRebateBatch.gLAccountFilterID>.AsInt>.And<RPMLineAdjustment.debitSubaccount.IsEqual<Current<RPMRebateBatch.gLSubAccountFilterID>.AsInt>>.
                Or<RPMLineAdjustment.creditGLAccountID.IsEqual<Current<RPMRebateBatch.gLAccountFilterID>.AsInt>.And<RPMLineAdjustment.creditSubaccount.IsEqual<Current<RPMRebateBatch.gLSubAccountFilterID>.AsInt>>>>>>.
        View RPMAllLineAdjustments;
        /// <summary>
        /// Standard record actions over RPMRebateBatch. Delete is guarded by
        /// RPMRebateBatch_RowDeleting and is enabled or disabled by status in RowSelected.
        /// </summary>
        public PXSave<RPMRebateBatch> Save;
        public PXCancel<RPMRebateBatch> Cancel;
        public PXInsert<RPMRebateBatch> Add;
        public PXDelete<RPMRebateBatch> Delete;
        public PXFirst<RPMRebateBatch> First;
        public PXPrevious<RPMRebateBatch> Prev;
        public PXNext<RPMRebateBatch> Next;
        public PXLast<RPMRebateBatch> Last;
        /// <summary>
        /// Custom actions. Each is handled by the method with the same name in lower camel case
        /// below.
        /// </summary>
        public PXAction<RPMRebateBatch> ProcessBatch;
        public PXAction<RPMRebateBatch> DisassociateBatch;
        public PXAction<RPMRebateBatch> ViewBatchDocument;
        public PXAction<RPMRebateBatch> ViewAdjustmentDocument;
        /// <summary>
        /// Supplies the Current batch that the view filters, action handlers, event handlers and
        /// total calculation all read.
        /// </summary>
        public PXSelect<RPMRebateBatch> MasterView;

        #region ActionHandlers

        /// <summary>
        /// BQL string constants, so the candidate view can compare ARInvoice.status against fixed
        /// codes. A line qualifies when its invoice has either code.
        /// </summary>
        public class openDocStatus : BqlType<IBqlString, string>.Constant<openDocStatus> { public openDocStatus() : base("N") { } }
        public class closedDocStatus : BqlType<IBqlString, string>.Constant<closedDocStatus> { public closedDocStatus() : base("C") { } }

        /// <summary>
        /// Refuses a batch whose total is below zero and otherwise creates its document in a long
        /// operation. The batch is captured before the operation starts, and the operation works on
        /// a new instance of this graph. The switch repeats the CreateXxx helpers inline, but with
        /// Qty computed as docCount + 1, which is 1. A DocumentToCreateID outside 0 to 5 creates
        /// nothing and leaves the batch as it was. The adapter rows are returned at once, without
        /// waiting for the operation to finish.
        /// </summary>
        [PXUIField(DisplayName = "Process", Enabled = true)]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable processBatch(PXAdapter adapter)
        {
            // This check runs before the long operation starts, so a negative total fails in the
            // request itself. A total of exactly 0 passes.
            if (MasterView.Current.BatchTotal < 0)
            {
                throw new PXException("A Batch cannot be processed if the total is negative. Perhaps change the Debit / Credit Action.");
            }

            var items = adapter.Get();
            var rebateBatch = MasterView.Current;

            PXLongOperation.StartOperation(this, delegate ()
            {
                // The batch status is written through this separate graph instance, not through
                // the graph that handled the button press.
                var graph = CreateInstance<RPMProcessRebateMaint>();

                (string docNbr, string docTranType)? processedDocument = null;
                int docCount = 0;

                switch (rebateBatch.DocumentToCreateID)
                {
                    case 0:  // Receivables
                        var arEntry = PXGraph.CreateInstance<ARInvoiceEntry>();

                        // Document and invoice dates come from DateTime.Now on the server at the
                        // moment of processing.
                        var doc = new ARInvoice
                        {
                            DocDate = DateTime.Now,
                            InvoiceDate = DateTime.Now,
                            CustomerID = rebateBatch.CustomerID,
                            DocDesc = rebateBatch.Description
                        };
                        doc = arEntry.Document.Insert(doc);

                        // Unit price and extended price are both BatchTotal with a quantity of 1,
                        // so the line amount equals the batch total.
                        var line = new ARTran
                        {
                            InventoryID = rebateBatch.InventoryItemID,
                            Qty = docCount + 1,
                            CuryExtPrice = rebateBatch.BatchTotal,
                            CuryUnitPrice = rebateBatch.BatchTotal,
                            ManualPrice = true
                        };
                        arEntry.Transactions.Update(line);
                        arEntry.Actions.PressSave();

                        arEntry.Document.Update(doc);
                        processedDocument = (doc.RefNbr, doc.DocType);
                        break;
                    case 1:   // Sales quote
                        var soEntryQuote = PXGraph.CreateInstance<SOOrderEntry>();

                        // The quote's CustomerLocationID is the LocationID of the first Location
                        // row returned for the customer. The customer needs at least one location,
                        // because the result is dereferenced directly.
                        var quoteDoc = new SOOrder
                        {
                            OrderDate = DateTime.Now,
                            RequestDate = DateTime.Now,
                            CustomerID = rebateBatch.CustomerID,
                            OrderType = "QT",
                            OrderDesc = rebateBatch.Description,
                            CustomerLocationID = ((Location)PXSelect<Location,
                                Where<Location.bAccountID, Equal<Required<Location.bAccountID>>>>.Select(soEntryQuote, rebateBatch.CustomerID)).LocationID
                        };
                        quoteDoc = soEntryQuote.Document.Insert(quoteDoc);

                        var quoteLine = new SOLine
                        {
                            InventoryID = rebateBatch.InventoryItemID,
                            Qty = docCount + 1,
                            CuryExtPrice = rebateBatch.BatchTotal,
                            CuryUnitPrice = rebateBatch.BatchTotal,
                            ManualPrice = true
                        };
                        soEntryQuote.Transactions.Update(quoteLine);

                        soEntryQuote.Document.Update(quoteDoc);
                        soEntryQuote.Actions.PressSave();
                        processedDocument = (quoteDoc.RefNbr, quoteDoc.OrderType);

                        break;
                    case 2:  // Sales order
                        var soEntry = PXGraph.CreateInstance<SOOrderEntry>();

                        // OrderType is not set here, so the order type is whatever default
                        // SOOrderEntry supplies. The type stored on the batch is read back after
                        // the save.
                        var orderDoc = new SOOrder
                        {
                            OrderDate = DateTime.Now,
                            RequestDate = DateTime.Now,
                            CustomerID = rebateBatch.CustomerID,
                            OrderDesc = rebateBatch.Description,

                        };
                        orderDoc = soEntry.Document.Insert(orderDoc);

                        var orderLine = new SOLine
                        {
                            InventoryID = rebateBatch.InventoryItemID,
                            Qty = docCount + 1,
                            CuryExtPrice = rebateBatch.BatchTotal,
                            CuryUnitPrice = rebateBatch.BatchTotal,
                            ManualPrice = true
                        };
                        soEntry.Transactions.Update(orderLine);
                        soEntry.Actions.PressSave();

                        soEntry.Document.Update(orderDoc);
                        processedDocument = (orderDoc.RefNbr, orderDoc.OrderType);
                        break;
                    case 3:  // Sales invoice
                        var soEntryInvoice = PXGraph.CreateInstance<SOOrderEntry>();

                        // The sales invoice is created as an SOOrder with OrderType "IN", using
                        // the same first-location lookup as the quote.
                        var invDoc = new SOOrder
                        {
                            DocDate = DateTime.Now,
                            InvoiceDate = DateTime.Now,
                            CustomerID = rebateBatch.CustomerID,
                            OrderType = "IN",
                            OrderDesc = rebateBatch.Description,
                            CustomerLocationID = ((Location)PXSelect<Location,
                                Where<Location.bAccountID, Equal<Required<Location.bAccountID>>>>.Select(soEntryInvoice, rebateBatch.CustomerID)).LocationID
                        };
                        invDoc = soEntryInvoice.Document.Insert(invDoc);

                        var invoiceLine = new SOLine
                        {
                            InventoryID = rebateBatch.InventoryItemID,
                            Qty = docCount + 1,
                            CuryExtPrice = rebateBatch.BatchTotal,
                            CuryUnitPrice = rebateBatch.BatchTotal,
                            ManualPrice = true
                        };
                        soEntryInvoice.Transactions.Update(invoiceLine);
                        soEntryInvoice.Actions.PressSave();

                        soEntryInvoice.Document.Update(invDoc);
                        processedDocument = (invDoc.RefNbr, invDoc.OrderType);
                        break;
                    case 4:  // Payables   
                        var apEntry = PXGraph.CreateInstance<APInvoiceEntry>();

                        // The AP bill's InvoiceNbr is taken from the batch number, and the bill is
                        // created outside any project with retainage off.
                        var payInvoice = new APInvoice
                        {
                            DocDate = DateTime.Now,
                            InvoiceDate = DateTime.Now,
                            VendorID = rebateBatch.VendorID,
                            InvoiceNbr = rebateBatch.BatchNbr,
                            DocDesc = rebateBatch.Description,
                            ProjectID = ProjectDefaultAttribute.NonProject(),
                            RetainageApply = false
                        };
                        payInvoice = apEntry.Document.Insert(payInvoice);

                        // The line sets the base and currency unit cost and the currency line
                        // amount, all to BatchTotal, and also marks itself non-project.
                        var payLine = new APTran
                        {
                            InventoryID = rebateBatch.InventoryItemID,
                            Qty = docCount + 1,
                            UnitCost = rebateBatch.BatchTotal,
                            CuryLineAmt = rebateBatch.BatchTotal,
                            CuryUnitCost = rebateBatch.BatchTotal,
                            ManualPrice = true,
                            ProjectID = ProjectDefaultAttribute.NonProject()
                        };
                        apEntry.Transactions.Update(payLine);

                        apEntry.Document.Update(payInvoice);
                        apEntry.Actions.PressSave();
                        processedDocument = (payInvoice.RefNbr, payInvoice.DocType);
                        break;
                    case 5:  // Credit memo 
                        var aREntry = PXGraph.CreateInstance<ARInvoiceEntry>();

                        // Same as the receivables case except DocType is fixed to CreditMemo.
                        var cmDoc = new ARInvoice
                        {
                            DocDate = DateTime.Now,
                            InvoiceDate = DateTime.Now,
                            CustomerID = rebateBatch.CustomerID,
                            DocDesc = rebateBatch.Description,
                            DocType = ARDocType.CreditMemo
                        };
                        cmDoc = aREntry.Document.Insert(cmDoc);

                        var cmLine = new ARTran
                        {
                            InventoryID = rebateBatch.InventoryItemID,
                            Qty = docCount + 1,
                            CuryExtPrice = rebateBatch.BatchTotal,
                            CuryUnitPrice = rebateBatch.BatchTotal,
                            ManualPrice = true
                        };
                        aREntry.Transactions.Update(cmLine);
                        aREntry.Actions.PressSave();

                        aREntry.Document.Update(cmDoc);
                        processedDocument = (cmDoc.RefNbr, cmDoc.DocType);
                        break;
                }

                // Status and document reference are written only when a branch above produced a
                // document. They are then saved through the separate graph instance.
                if (processedDocument != null)
                {
                    graph.MasterView.Cache.SetValueExt<RPMRebateBatch.status>(rebateBatch, "Processed");
                    graph.MasterView.Cache.SetValueExt<RPMRebateBatch.batchDocRefNbr>(rebateBatch, processedDocument.Value.docNbr);
                    graph.MasterView.Cache.SetValueExt<RPMRebateBatch.batchDocTranType>(rebateBatch, processedDocument.Value.docTranType);
                    graph.MasterView.Cache.Update(rebateBatch);
                    graph.Actions.PressSave();
                }
            });
            return items;
        }

        /// <summary>
        /// Runs the same processing as the long operation in processBatch, but synchronously on
        /// this graph through CreateFinancialDocument. It then saves with the Save action. It has
        /// no negative-total check.
        /// </summary>
        private void ProcessRebatesProcess()
        {
            RPMRebateBatch batch = MasterView.Current;

            (string docNbr, string docTranType)? processedDocument = CreateFinancialDocument();

            if (processedDocument != null)
            {
                MasterView.Cache.SetValueExt<RPMRebateBatch.status>(batch, "Processed");
                MasterView.Cache.SetValueExt<RPMRebateBatch.batchDocRefNbr>(batch, processedDocument.Value.docNbr);
                MasterView.Cache.SetValueExt<RPMRebateBatch.batchDocTranType>(batch, processedDocument.Value.docTranType);
                MasterView.Cache.Update(batch);


                Save.Press();
            }
        }

        /// <summary>
        /// Releases every line in the batch and marks the batch "Disassociated", once the user
        /// confirms. Confirmation works through the framework's Ask round trip, which runs this
        /// handler again after the user answers. OK releases the lines and saves. Any other answer
        /// returns the rows unchanged.
        /// </summary>
        [PXUIField(DisplayName = "Disassociate", Enabled = true)]
        [PXButton(CommitChanges = true)]
        protected virtual IEnumerable disassociateBatch(PXAdapter adapter)
        {
            if (MasterView.Ask("Warning", "This will remove the BatchRefNbr from the Adjustment Lines currently in this batch.", MessageButtons.OKCancel, MessageIcon.Warning, true) == WebDialogResult.OK)
            {
                //remove batch from adjustments
                RemoveBatchNbrFromAdjustments();

                //save current batch as disassociated
                MasterView.Current.Status = "Disassociated";
                // UpdateCurrent pushes the direct Status assignment through the cache so the
                // following save writes it.
                MasterView.UpdateCurrent();
                return Save.Press(adapter);
            }
            return adapter.Get();
        }

        [PXButton(CommitChanges = true)]
        [PXUIField]
        protected virtual IEnumerable viewBatchDocument(PXAdapter adapter)
        {
            string docType = MasterView.Current.BatchDocTranType;
            string refNbr = MasterView.Current.BatchDocRefNbr;

            switch (MasterView.Current.DocumentToCreateID)
            {
                case 0:  // Receivables
                case 5:  // Credit Memo
                    ARInvoice invDoc = PXSelect<ARInvoice,
                                Where<ARInvoice.docType, Equal<Required<ARInvoice.docType>>,
                                And<ARInvoice.refNbr, Equal<Required<ARInvoice.refNbr>>>>>.Select(this, docType, refNbr);

                    ARInvoiceEntry invEntry = PXGraph.CreateInstance<ARInvoiceEntry>();
                    invEntry.Document.Current = invDoc;
                    if (invEntry.Document.Current != null)
                    {
                        throw new PXRedirectRequiredException(invEntry, true, "AR Invoice");
                    }
                    break;
                case 1:   // Sales quote
                case 2:   // Sales order
                    // Quotes and orders share one lookup because both are stored as SOOrder rows.
                    // The stored type goes in as orderType and the stored reference as orderNbr.
                    var salesOrder = (SOOrder)PXSelect<SOOrder,
                        Where<SOOrder.orderType, Equal<Required<SOOrder.orderType>>,
                            And<SOOrder.orderNbr, Equal<Required<SOOrder.orderNbr>>>>>.Select(this, docType, refNbr);
                    var graph = PXGraph.CreateInstance<SOOrderEntry>();
                    graph.Document.Current = salesOrder;
                    if (graph.Document.Current != null)
                    {
                        throw new PXRedirectRequiredException(graph, true, "Sales Order");

                    }
                    break;
                case 3:   // Sales Invoice
                    // The sales invoice is also an SOOrder row, read with the same query. Only the
                    // screen title differs.
                    var salesInvoice = (SOOrder)PXSelect<SOOrder,
                        Where<SOOrder.orderType, Equal<Required<SOOrder.orderType>>,
                            And<SOOrder.orderNbr, Equal<Required<SOOrder.orderNbr>>>>>.Select(this, docType, refNbr);
                    var invGraph = PXGraph.CreateInstance<SOOrderEntry>();
                    invGraph.Document.Current = salesInvoice;
                    if (invGraph.Document.Current != null)
                    {
                        throw new PXRedirectRequiredException(invGraph, true, "Invoices");

                    }
                    break;
                case 4:   // Payables
                    APInvoice apDoc = PXSelect<APInvoice,
                                Where<APInvoice.docType, Equal<Required<APInvoice.docType>>,
                                And<APInvoice.refNbr, Equal<Required<APInvoice.refNbr>>>>>.Select(this, docType, refNbr);

                    APInvoiceEntry apEntry = PXGraph.CreateInstance<APInvoiceEntry>();
                    apEntry.Document.Current = apDoc;
                    if (apEntry.Document.Current != null)
                    {
                        throw new PXRedirectRequiredException(apEntry, true, "AP Invoice");
                    }
                    break;
                default:
                    break;
            }

            return adapter.Get();
        }

        [PXButton(CommitChanges = true)]
        [PXUIField]
        protected virtual IEnumerable viewAdjustmentDocument(PXAdapter adapter)
        {
            string docType = RPMBatchLineAdjustments.Current.TranType.Trim();
            string refNbr = RPMBatchLineAdjustments.Current.RefNbr;

            switch (docType)
            {
                case "INV":  // Receivables
                    ARInvoice invDoc = PXSelect<ARInvoice,
                                Where<ARInvoice.docType, Equal<Required<ARInvoice.docType>>,
                                And<ARInvoice.refNbr, Equal<Required<ARInvoice.refNbr>>>>>.Select(this, docType, refNbr);

                    ARInvoiceEntry invEntry = PXGraph.CreateInstance<ARInvoiceEntry>();
                    invEntry.Document.Current = invDoc;
                    if (invEntry.Document.Current != null)
                    {
                        throw new PXRedirectRequiredException(invEntry, true, "AR Invoice");
                    }
                    break;
                case "SO":
                    var salesOrder = (SOOrder)PXSelect<SOOrder,
                        Where<SOOrder.orderType, Equal<Required<SOOrder.orderType>>,
                            And<SOOrder.orderNbr, Equal<Required<SOOrder.orderNbr>>>>>.Select(this, docType, refNbr);
                    var graph = PXGraph.CreateInstance<SOOrderEntry>();
                    graph.Document.Current = salesOrder;
                    if (graph.Document.Current != null)
                    {
                        throw new PXRedirectRequiredException(graph, true, "Sales Order");

                    }
                    break;
                default:
                    break;
            }

            return adapter.Get();
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Gives a newly saved batch its number and passes that number to its lines. Once the Id is
        /// known, for example 42, the number becomes "BAT00042". D5 pads to at least five digits,
        /// so Id 123456 gives "BAT123456". The direct database update and the line Persist happen
        /// only while the transaction is Open. The in-memory backfill sets BatchNbr off
        /// "&lt;NEW&gt;", so later passes of this event for the same row skip the whole block.
        /// </summary>
        protected void RPMRebateBatch_RowPersisted(PXCache cache, PXRowPersistedEventArgs e, PXRowPersisted InvokeBaseHandler)
        {
            if (InvokeBaseHandler != null) InvokeBaseHandler(cache, e);

            var row = (RPMRebateBatch)e.Row;
            if (row.BatchNbr == "<NEW>" && row.Id != -2147483647)
            {
                // Built from Id, so the number depends on the identity value that the insert
                // assigned.
                string batchNbr = "BAT" + row.Id.Value.ToString("D5");

                if (e.TranStatus == PXTranStatus.Open)
                {
                    // update the row with a proper BatchNumber
                    PXDatabase.Update<RPMRebateBatch>(
                        new PXDataFieldAssign<RPMRebateBatch.batchNbr>(batchNbr),
                        new PXDataFieldAssign<RPMRebateBatch.status>("Pending"),
                        new PXDataFieldRestrict<RPMRebateBatch.id>(row.Id));
                }

                row.BatchNbr = batchNbr;// Backfill values - used by Event Handler
                row.Status = "Pending";// Backfill values - used by Event Handler

                // Update the child rows
                var otherRows = RPMBatchLineAdjustments.Cache.Updated;
                foreach (RPMLineAdjustment adjustment in otherRows)
                {
                    RPMBatchLineAdjustments.Cache.SetValue<RPMLineAdjustment.batchNbrRef>(adjustment, batchNbr);
                    RPMBatchLineAdjustments.Cache.IsDirty = true;
                    RPMBatchLineAdjustments.Cache.Update(adjustment);

                    if (e.TranStatus == PXTranStatus.Open)
                    { RPMBatchLineAdjustments.Cache.Persist(adjustment, PXDBOperation.Update); }

                }

            }
        }

        /// <summary>
        /// Puts "&lt;NEW&gt;" back whenever BatchNbr changes while Id still holds the placeholder
        /// value. RowPersisted relies on that marker to know the batch still needs a number.
        /// </summary>
        protected void RPMRebateBatch_BatchNbr_FieldUpdated(PXCache cache, PXFieldUpdatedEventArgs e, PXFieldUpdated InvokeBaseHandler)
        {
            if (InvokeBaseHandler != null) InvokeBaseHandler(cache, e);

            var row = (RPMRebateBatch)e.Row;
            if (row.Id == -2147483647)
            {
                row.BatchNbr = "<NEW>";
            }
        }

        /// <summary>
        /// The account uses FieldUpdating but the subaccount uses FieldUpdated, so the prompt fires
        /// before or after the value change. Answering No keeps the old value.
        /// </summary>
        protected void _(Events.FieldUpdating<RPMRebateBatch, RPMRebateBatch.gLAccountFilterID> e)
        {
            // Restoring NewValue from OldValue cancels the change before it reaches the row.
            if (!GLFieldsChanging()) e.NewValue = e.OldValue;
        }

        protected void _(Events.FieldUpdated<RPMRebateBatch, RPMRebateBatch.gLSubAccountFilterID> e)
        {
            // SetValue writes the old subaccount back without raising field events again, so this
            // handler is not entered a second time.
            if (!GLFieldsChanging()) e.Cache.SetValue<RPMRebateBatch.gLSubAccountFilterID>(e.Row, e.OldValue);
        }

        /// <summary>
        /// Switching between the debit and credit actions flips the sign rule in
        /// UpdateBatchTotal(row), so the total is summed again. It is written only when the result
        /// differs.
        /// </summary>
        protected void _(Events.FieldUpdated<RPMRebateBatch, RPMRebateBatch.debitCreditActionID> e)
        {
            RPMRebateBatch row = e.Row;
            if (row?.DebitCreditActionID != null)
            {
                var total = UpdateBatchTotal();
                if (total != MasterView.Current.BatchTotal)
                {
                    MasterView.Cache.SetValue<RPMRebateBatch.batchTotal>(MasterView.Current, total);
                }
            }
        }

        /// <summary>
        /// A batch targets either a vendor or a customer, never both. Choosing the payables
        /// document (4) clears CustomerID. Any other document type clears VendorID.
        /// </summary>
        protected void _(Events.FieldUpdated<RPMRebateBatch, RPMRebateBatch.documentToCreateID> e)
        {
            RPMRebateBatch batch = e.Row;
            if (batch?.DocumentToCreateID != null)
            {
                switch (batch.DocumentToCreateID)
                {
                    case 4:
                        MasterView.Cache.SetValue<RPMRebateBatch.customerID>(MasterView.Current, null);
                        batch.CustomerID = null;
                        break;
                    default:
                        MasterView.Cache.SetValue<RPMRebateBatch.vendorID>(MasterView.Current, null);
                        batch.VendorID = null; 
                        break;

                }
            }
        }

        /// <summary>
        /// Blocks deletion while any line still references this batch. The check runs before the
        /// base handler, so the exception stops the delete.
        /// </summary>
        protected void RPMRebateBatch_RowDeleting(PXCache cache, PXRowDeletingEventArgs e, PXRowDeleting InvokeBaseHandler)
        {
            if (RPMBatchLineAdjustments.Any())
            {
                throw new PXException("Please Disassociate or remove any Associated Line Adjustments before deleting");
            }

            if (InvokeBaseHandler != null) InvokeBaseHandler(cache, e);
        }

        /// <summary>
        /// Enables actions by status. "New" with the placeholder Id disables process, delete and
        /// disassociate. "New" with a real Id and "Pending" allow process and delete. "Processed"
        /// allows only disassociate. "Disassociated" allows none of them. "New" with a null Id, and
        /// any other status, leave the buttons as they were.
        /// </summary>
        protected void RPMRebateBatch_RowSelected(PXCache cache, PXRowSelectedEventArgs e, PXRowSelected InvokeBaseHandler)
        {
            if (InvokeBaseHandler != null) InvokeBaseHandler(cache, e);

            var row = (RPMRebateBatch)e.Row;
            if (row == null) return;

            switch (row.Status)
            {
                case "New":
                    if (row.Id != null)
                    {
                        if (row.Id == -2147483647)
                        {
                            ProcessBatch.SetEnabled(false);
                            Delete.SetEnabled(false);
                            DisassociateBatch.SetEnabled(false);
                        }
                        else
                        {
                            ProcessBatch.SetEnabled(true);
                            Delete.SetEnabled(true);
                            DisassociateBatch.SetEnabled(false);
                        }
                    }
                    break;
                case "Pending":
                    ProcessBatch.SetEnabled(true);
                    Delete.SetEnabled(true);
                    DisassociateBatch.SetEnabled(false);
                    break;
                case "Processed":
                    ProcessBatch.SetEnabled(false);
                    Delete.SetEnabled(false);
                    DisassociateBatch.SetEnabled(true);
                    break;
                case "Disassociated":
                    ProcessBatch.SetEnabled(false);
                    Delete.SetEnabled(false);
                    DisassociateBatch.SetEnabled(false);
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Keeps BatchNbrRef in step with SelectedRebate. A ticked line takes the current batch
        /// number, and an unticked line gets null. The inner Cache.Update raises this handler
        /// again. By then the values match, so the check stops the repeat. Both views are refreshed
        /// so the line moves between the candidate and batch grids, and the total is then summed
        /// again.
        /// </summary>
        protected void RPMLineAdjustment_RowUpdated(PXCache cache, PXRowUpdatedEventArgs e, PXRowUpdated InvokeBaseHandler)
        {
            if (InvokeBaseHandler != null) InvokeBaseHandler(cache, e);

            RPMLineAdjustment row = (RPMLineAdjustment)e.Row;
            if (row != null)
            {
                string batchNbr = null;
                // With no current batch, a ticked line also gets null.
                if (row.SelectedRebate == true) { batchNbr = MasterView.Current?.BatchNbr; }

                if (row.BatchNbrRef != batchNbr)
                {
                    RPMBatchLineAdjustments.Cache.SetValue<RPMLineAdjustment.batchNbrRef>(row, batchNbr);
                    RPMBatchLineAdjustments.Cache.IsDirty = true;
                    RPMBatchLineAdjustments.Cache.Update(row);
                    RPMAllLineAdjustments.View.RequestRefresh();
                    RPMBatchLineAdjustments.View.RequestRefresh();

                    var total = UpdateBatchTotal();
                    if (total != MasterView.Current.BatchTotal)
                    {
                        MasterView.Cache.SetValue<RPMRebateBatch.batchTotal>(MasterView.Current, total);
                        MasterView.Cache.IsDirty = true;
                        MasterView.UpdateCurrent();
                    }

                }
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Asks before dropping lines whose account no longer fits. On Yes every line is released
        /// and the total falls to 0. Returns false only in the No case.
        /// </summary>
        private bool GLFieldsChanging()
        {
            // Stays true unless the user answers No. Callers treat false as "put the old filter
            // value back".
            bool process = true;

            if (RPMBatchLineAdjustments.Select().Count > 0)
            {
                string message = "Changing the GL Account will remove all of the Line Adjustments from the current batch. Do you wish to continue?";
                WebDialogResult answer = MasterView.Ask("Warning", message, MessageButtons.YesNo, MessageIcon.Warning, false);
                if (answer == WebDialogResult.Yes)
                {
                    //remove batch from adjustments
                    RemoveBatchNbrFromAdjustments();
                    RPMAllLineAdjustments.View.RequestRefresh();

                    var total = UpdateBatchTotal();
                    if (total != MasterView.Current.BatchTotal)
                    {
                        MasterView.Cache.SetValue<RPMRebateBatch.batchTotal>(MasterView.Current, total);
                        MasterView.Cache.IsDirty = true;
                        MasterView.UpdateCurrent();
                    }
                }
                else if (answer == WebDialogResult.No)
                {
                    process = false;
                    // Clearing the dialog answer lets the same question be asked again the next
                    // time a filter changes.
                    MasterView.ClearDialog();
                }
            }
            else
            {
                // No lines are in the batch, so nothing needs confirming. Only the candidate grid
                // must reload under the new filter.
                RPMAllLineAdjustments.View.RequestRefresh();
            }

            return process;
        }

        /// <summary>
        /// Each Update raises RPMLineAdjustment_RowUpdated. Because SelectedRebate is already false
        /// and BatchNbrRef already null, that handler finds no change to make.
        /// </summary>
        private void RemoveBatchNbrFromAdjustments()
        {
            foreach (RPMLineAdjustment adjustment in RPMBatchLineAdjustments.Select())
            {
                RPMBatchLineAdjustments.Cache.SetValue<RPMLineAdjustment.batchNbrRef>(adjustment, null);
                RPMBatchLineAdjustments.Cache.IsDirty = true;
                RPMBatchLineAdjustments.Cache.SetValue<RPMLineAdjustment.selectedRebate>(adjustment, false);
                RPMBatchLineAdjustments.Cache.Update(adjustment);
            }
        }

        /// <summary>
        /// Sums the signed amount of every ticked line in the batch. Unticked lines add nothing,
        /// and an empty batch gives 0.
        /// </summary>
        protected decimal UpdateBatchTotal()
        {
            decimal total = 0;

            foreach (RPMLineAdjustment row in RPMBatchLineAdjustments.Select())
            {
                if (row.SelectedRebate == true)
                {
                    total += UpdateBatchTotal(row);
                }
            }

            return total;
        }

        /// <summary>
        /// Signs one line's AdjustmentAmount by which side matches the batch filters and by the
        /// debit/credit action. With action 0, a debit match of 50 gives +50 and a credit match
        /// gives -50. Action 1 reverses both signs. Any other action, or a line matching neither
        /// side, gives 0. The debit test runs first, so a line matching both sides, which includes
        /// every line when both filters are null, is always counted as a debit.
        /// </summary>
        private decimal UpdateBatchTotal(RPMLineAdjustment row)
        {
            int multiplicand = -1;
            decimal amount = 0;
            int batchDebitCreditActionID = MasterView.Current.DebitCreditActionID ?? 0;
            int? batchGLAccountFilterID = MasterView.Current.GLAccountFilterID;
            int? batchGLSubAccountFilterID = MasterView.Current.GLSubAccountFilterID;

            // Add it when it is a debit
            // Or Reverse the doc
            // An unset account or subaccount filter matches any value, as in the candidate view.
            if ((batchGLAccountFilterID == null || row.DebitGLAccountID == batchGLAccountFilterID) && (batchGLSubAccountFilterID == null || row.DebitSubaccount == batchGLSubAccountFilterID))
            {
                if (batchDebitCreditActionID == 0)
                {
                    amount = row.AdjustmentAmount ?? 0;
                }
                else if (batchDebitCreditActionID == 1)
                {
                    amount = multiplicand * (row.AdjustmentAmount ?? 0);
                }
            }
            // Add it when it is a credit
            else if ((batchGLAccountFilterID == null || row.CreditGLAccountID == batchGLAccountFilterID) && (batchGLSubAccountFilterID == null || row.CreditSubaccount == batchGLSubAccountFilterID))
            {
                if (batchDebitCreditActionID == 0)
                {
                    amount = multiplicand * (row.AdjustmentAmount ?? 0);
                }
                else if (batchDebitCreditActionID == 1)
                {
                    amount = row.AdjustmentAmount ?? 0;
                }
            }

            return amount;

        }

        /// <summary>
        /// Dispatches on DocumentToCreateID to the matching CreateXxx helper. A value outside 0 to
        /// 5 returns null, and the caller then leaves the batch unchanged.
        /// </summary>
        private (string docNbr, string docTranType)? CreateFinancialDocument()
        {
            RPMRebateBatch batch = MasterView.Current;

            (string docNbr, string docTranType)? processedDocument = null;

            switch (batch.DocumentToCreateID)
            {
                case 0:  // Receivables
                    processedDocument = CreateReceivablesInvoice(batch);
                    break;
                case 1:   // Sales quote
                    processedDocument = CreateSalesQuote(batch);
                    break;
                case 2:   // Sales order
                    processedDocument = CreateSalesOrder(batch);
                    break;
                case 3:   // Sales Invoice
                    processedDocument = CreateSalesInvoice(batch);
                    break;
                case 4:   // Payables
                    processedDocument = CreatePayablesInvoice(batch);
                    break;
                case 5:   // Credit Memo
                    processedDocument = CreateCreditMemo(batch);
                    break;                
            }

            return processedDocument;
        }

        /// <summary>
        /// Each helper creates its entry graph, inserts a header from the batch, adds one line for
        /// quantity 1 priced at BatchTotal, and saves. It returns the reference and type that
        /// viewBatchDocument later uses to find the document again.
        /// </summary>
        protected (string docNbr, string docTranType) CreateReceivablesInvoice(RPMRebateBatch currentBatch)
        {
            int docCount = 1;

            var arEntry = PXGraph.CreateInstance<ARInvoiceEntry>();

            var doc = new ARInvoice
            {
                DocDate = DateTime.Now,
                InvoiceDate = DateTime.Now,
                CustomerID = currentBatch.CustomerID,
                DocDesc = currentBatch.Description
            };
            doc = arEntry.Document.Insert(doc);

            var line = new ARTran
            {
                InventoryID = currentBatch.InventoryItemID,
                Qty = docCount,
                CuryExtPrice = currentBatch.BatchTotal,
                CuryUnitPrice = currentBatch.BatchTotal,
                ManualPrice = true
            };
            arEntry.Transactions.Update(line);
            arEntry.Actions.PressSave();

            arEntry.Document.Update(doc);
            
            return (doc.RefNbr, doc.DocType);
        }

        /// <summary>
        /// Requires the customer to have at least one Location row, because the first one found is
        /// dereferenced for CustomerLocationID.
        /// </summary>
        protected (string docNbr, string docTranType) CreateSalesQuote(RPMRebateBatch currentBatch)
        {
            int docCount = 1;

            var soEntryQuote = PXGraph.CreateInstance<SOOrderEntry>();

            var quoteDoc = new SOOrder
            {
                OrderDate = DateTime.Now,
                RequestDate = DateTime.Now,
                CustomerID = currentBatch.CustomerID,
                OrderType = "QT",
                OrderDesc = currentBatch.Description,
                CustomerLocationID = ((Location)PXSelect<Location,
                    Where<Location.bAccountID, Equal<Required<Location.bAccountID>>>>.Select(soEntryQuote, currentBatch.CustomerID)).LocationID
            };
            quoteDoc = soEntryQuote.Document.Insert(quoteDoc);

            var quoteLine = new SOLine
            {
                InventoryID = currentBatch.InventoryItemID,
                Qty = docCount,
                CuryExtPrice = currentBatch.BatchTotal,
                CuryUnitPrice = currentBatch.BatchTotal,
                ManualPrice = true
            };
            soEntryQuote.Transactions.Update(quoteLine);

            soEntryQuote.Document.Update(quoteDoc);
            soEntryQuote.Actions.PressSave();
            
            return (quoteDoc.RefNbr, quoteDoc.OrderType);
        }

        /// <summary>
        /// No OrderType is set, so SOOrderEntry's default decides the returned type.
        /// </summary>
        protected (string docNbr, string docTranType) CreateSalesOrder(RPMRebateBatch currentBatch)
        {
            int docCount = 1;

            var soEntry = PXGraph.CreateInstance<SOOrderEntry>();

            var orderDoc = new SOOrder
            {
                OrderDate = DateTime.Now,
                RequestDate = DateTime.Now,
                CustomerID = currentBatch.CustomerID,
                OrderDesc = currentBatch.Description,

            };
            orderDoc = soEntry.Document.Insert(orderDoc);

            var orderLine = new SOLine
            {
                InventoryID = currentBatch.InventoryItemID,
                Qty = docCount,
                CuryExtPrice = currentBatch.BatchTotal,
                CuryUnitPrice = currentBatch.BatchTotal,
                ManualPrice = true
            };
            soEntry.Transactions.Update(orderLine);
            soEntry.Actions.PressSave();

            soEntry.Document.Update(orderDoc);

            return (orderDoc.RefNbr, orderDoc.OrderType);
        }

        /// <summary>
        /// Creates the invoice as an SOOrder of type "IN", with the customer's first location.
        /// </summary>
        protected (string docNbr, string docTranType) CreateSalesInvoice(RPMRebateBatch currentBatch)
        {
            int docCount = 1;

            var soEntryInvoice = PXGraph.CreateInstance<SOOrderEntry>();

            var invDoc = new SOOrder
            {
                DocDate = DateTime.Now,
                InvoiceDate = DateTime.Now,
                CustomerID = currentBatch.CustomerID,
                OrderType = "IN",
                OrderDesc = currentBatch.Description,
                CustomerLocationID = ((Location)PXSelect<Location,
                    Where<Location.bAccountID, Equal<Required<Location.bAccountID>>>>.Select(soEntryInvoice, currentBatch.CustomerID)).LocationID
            };
            invDoc = soEntryInvoice.Document.Insert(invDoc);

            var invoiceLine = new SOLine
            {
                InventoryID = currentBatch.InventoryItemID,
                Qty = docCount,
                CuryExtPrice = currentBatch.BatchTotal,
                CuryUnitPrice = currentBatch.BatchTotal,
                ManualPrice = true
            };
            soEntryInvoice.Transactions.Update(invoiceLine);
            soEntryInvoice.Actions.PressSave();

            soEntryInvoice.Document.Update(invDoc);

            return (invDoc.RefNbr, invDoc.OrderType);
        }

        /// <summary>
        /// Bills the batch's vendor. The batch number goes in as the vendor invoice number, and
        /// header and line are both marked non-project.
        /// </summary>
        protected (string docNbr, string docTranType) CreatePayablesInvoice(RPMRebateBatch currentBatch)
        {
            int docCount = 1;

            var apEntry = PXGraph.CreateInstance<APInvoiceEntry>();

            var payInvoice = new APInvoice
            {
                DocDate = DateTime.Now,
                InvoiceDate = DateTime.Now,
                VendorID = currentBatch.VendorID,
                InvoiceNbr = currentBatch.BatchNbr,
                DocDesc = currentBatch.Description,
                ProjectID = ProjectDefaultAttribute.NonProject(),
                RetainageApply = false
            };
            payInvoice = apEntry.Document.Insert(payInvoice);

            var payLine = new APTran
            {
                InventoryID = currentBatch.InventoryItemID,
                Qty = docCount,
                UnitCost = currentBatch.BatchTotal,
                CuryLineAmt = currentBatch.BatchTotal,
                CuryUnitCost = currentBatch.BatchTotal,
                ManualPrice = true,
                ProjectID = ProjectDefaultAttribute.NonProject()
            };
            apEntry.Transactions.Update(payLine);
            
            apEntry.Document.Update(payInvoice);
            apEntry.Actions.PressSave();

            return (payInvoice.RefNbr, payInvoice.DocType);
        }

        /// <summary>
        /// Same as CreateReceivablesInvoice except the header's DocType is fixed to CreditMemo
        /// before the insert.
        /// </summary>
        protected (string docNbr, string docTranType) CreateCreditMemo(RPMRebateBatch currentBatch)
        {
            int docCount = 1;

            var aREntry = PXGraph.CreateInstance<ARInvoiceEntry>();

            var cmDoc = new ARInvoice
            {
                DocDate = DateTime.Now,
                InvoiceDate = DateTime.Now,
                CustomerID = currentBatch.CustomerID,
                DocDesc = currentBatch.Description,
                DocType = ARDocType.CreditMemo
            };
            cmDoc = aREntry.Document.Insert(cmDoc);

            var cmLine = new ARTran
            {
                InventoryID = currentBatch.InventoryItemID,
                Qty = docCount,
                CuryExtPrice = currentBatch.BatchTotal,
                CuryUnitPrice = currentBatch.BatchTotal,
                ManualPrice = true
            };
            aREntry.Transactions.Update(cmLine);
            aREntry.Actions.PressSave();

            aREntry.Document.Update(cmDoc);
            
            return (cmDoc.RefNbr, cmDoc.DocType);
        }

        #endregion
    }
}
