/*
 * Lists open sales orders that match the filter and recalculates their prices and discounts in
 * bulk. The documents delegate queries SOOrder one page at a time and turns each order into an
 * unbound row. Each row is held in the grid cache so the user can tick rows. On Recalculate, the
 * framework passes the ticked rows to ProcessDocuments on a new graph instance. That method
 * reloads each order in one reused SOOrderEntry, runs its discount recalculation action and saves,
 * recording success or the exception on each row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PX.Common;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.AR;
using PX.Objects.CR;
using PX.Objects.Common.Discount;
using PX.Objects.Common.DataIntegrity;
using PX.Objects.CS;
using PX.Objects.GL;
using PX.Objects.CM;
using PX.Objects.FS;
using PX.Objects.SO;

namespace IxraTia
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using PX.Data;
    using PX.Data.BQL;
    using PX.Data.BQL.Fluent;
    using PX.Objects.GL;
    using PX.Objects.SO;
    using PX.Objects.Common;
    using PX.Objects.AR;
    using PX.Objects.Common.Discount;
    using IxraTia.DACs;

    /// <summary>
    /// Mass Recalculate screen - allows user to select document type, filter date range,
    /// select documents via checkboxes, and reprocess them.
    /// Built on PXFilteredProcessing.
    /// </summary>
    public class RPMMassRecalcProcess : PXGraph<RPMMassRecalcProcess>
    {
        #region Actions

        /// <summary>
        /// Resets the filter and the grid to their initial state.
        /// </summary>
        public PXCancel<RPMMassRecalcFilter> Cancel;

        #endregion

        #region Selects

        /// <summary>
        /// Filter view for document selection criteria.
        /// </summary>
        public PXFilter<RPMMassRecalcFilter> Filter;

        /// <summary>
        /// The main collection for documents (list of sales orders).
        /// </summary>
        [PXVirtualDAC]
        [PXFilterable()]
        public PXFilteredProcessing<RPMMassRecalcDocument, RPMMassRecalcFilter> Documents;

        #endregion

        #region Constructor

        /// <summary>
        /// Enables editing so the Selected checkbox can be changed in the grid.
        /// </summary>
        public RPMMassRecalcProcess()
        {
            // Configure the main grid
            Documents.Cache.AllowUpdate = true;
            Documents.SetSelected<RPMMassRecalcDocument.selected>();

            // Set the process caption
            Documents.SetProcessCaption("Recalculate");
            Documents.SetProcessAllCaption("Recalculate All");

            // Set the processing logic delegate
            Documents.SetProcessDelegate((list) =>
            {
                // The lambda creates a separate graph and calls ProcessDocuments on it, so the
                // work does not depend on this instance's state.
                RPMMassRecalcProcess graph = CreateInstance<RPMMassRecalcProcess>();
                graph.ProcessDocuments(list);
            });
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Clears the cached rows and the view's stored results so the delegate runs again for the
        /// new type and does not show rows from the old one.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<RPMMassRecalcFilter, RPMMassRecalcFilter.documentType> e)
        {
            // When document type changes, refresh the document list
            Documents.Cache.Clear();
            Documents.View.Clear();
        }

        #endregion

        #region Processing Logic

        /// <summary>
        /// Process the selected documents - recalculate unit prices and discounts.
        /// </summary>
        private void ProcessDocuments(List<RPMMassRecalcDocument> list)
        {
            // A single order-entry graph is reused for the whole list; Clear at the start of each
            // loop removes the previous order's state before the next is loaded.
            SOOrderEntry soGraph = CreateInstance<SOOrderEntry>();
            
            foreach (RPMMassRecalcDocument doc in list)
            {
                // Makes this row current so the following SetInfo, SetProcessed or SetError calls
                // are recorded against it.
                PXProcessing<RPMMassRecalcDocument>.SetCurrentItem(doc);
                
                try
                {
                    soGraph.Clear();
                    
                    // Load the order
                    soGraph.Document.Current = soGraph.Document.Search<SOOrder.orderNbr>(doc.RefNbr, doc.TranType);
                    
                    // When no order matches, the row is neither marked processed nor given an
                    // error.
                    if (soGraph.Document.Current != null)
                    {
                        // Set recalculation options
                        var filter = soGraph.recalcdiscountsfilter.Current;
                        // The recalculation options are changed on the current filter record and
                        // then pushed through Update, so the order graph's cache sees the new
                        // values before the action runs.
                        filter.RecalcTarget = "ALL";
                        filter.RecalcUnitPrices = true;
                        filter.RecalcDiscounts = true;
                        soGraph.recalcdiscountsfilter.Update(filter);
                        
                        // Execute the recalculation
                        PXAdapter adapter = new PXAdapter(soGraph.Document.View);
                        // Runs the order graph's own recalculation action over the loaded
                        // document, then Save persists the changed lines and totals.
                        soGraph.RecalculateDiscountsAction(adapter);
                        soGraph.Save.Press();
                        
                        // Mark as processed
                        PXProcessing<RPMMassRecalcDocument>.SetInfo("Recalculated Successful");
                        PXProcessing<RPMMassRecalcDocument>.SetProcessed();
                    }
                }
                catch (Exception ex)
                {
                    // An exception marks only this row as failed, and the loop goes on to the next
                    // document.
                    PXProcessing<RPMMassRecalcDocument>.SetError(ex);
                }
            }
        }

        #endregion

        #region Delegate Implementation

        /// <summary>
        /// Populate the document list based on filter criteria.
        /// </summary>
        protected virtual IEnumerable documents()
        {
            RPMMassRecalcFilter filter = Filter.Current;
            
            // With no filter or a blank type the grid stays empty.
            if (filter == null || string.IsNullOrWhiteSpace(filter.DocumentType))
                yield break;

            // The delegate pages by itself: it passes the grid's start row and page size to the
            // query and receives the total row count back.
            int startRow = PXView.StartRow;
            int maximumRows = PXView.MaximumRows;
            int totalRows = 0;

            List<RPMMassRecalcDocument> rows = null;
            
            // Only "SO" is read; every other type gives an empty list.
            switch (filter.DocumentType)
            {
                case "SO":
                    rows = GetSalesOrders(filter, ref startRow, maximumRows, ref totalRows);
                    break;
                default:
                    rows = new List<RPMMassRecalcDocument>();
                    break;
            }

            // The query has already skipped to the requested page, so StartRow is reset to zero;
            // otherwise the framework would skip those rows a second time in the page it receives.
            PXView.StartRow = 0; // Reset after paging is complete
            
            foreach (RPMMassRecalcDocument row in rows)
            {
                // Holds each row in the Documents cache so it stays there between requests,
                // together with the Selected value the user sets.
                GraphHelper.Hold(Documents.Cache, row);
                yield return row;
            }
        }

        /// <summary>
        /// Get Sales Orders based on filter criteria.
        /// </summary>
        private List<RPMMassRecalcDocument> GetSalesOrders(
            RPMMassRecalcFilter filter, 
            ref int startRow, 
            int maximumRows, 
            ref int totalRows)
        {
            // Every query excludes completed orders and orders on hold; the filter fields then add
            // more conditions.
            BqlCommand select = new Select<SOOrder>();
            List<object> parameters = new List<object>();
            
            // Build WHERE clause
            select = select.WhereAnd<Where<SOOrder.completed, NotEqual<True>, And<SOOrder.hold, NotEqual<True>>>>();
            
            // Each optional condition appends one Required parameter, in the same order as its
            // WhereAnd. For example, branch 5 with only a from-date gives the parameters [5,
            // fromDate].
            if (filter.BranchID.HasValue)
            {
                select = select.WhereAnd<Where<SOOrder.branchID, Equal<Required<SOOrder.branchID>>>>();
                parameters.Add(filter.BranchID);
            }
            
            if (!string.IsNullOrWhiteSpace(filter.OrderType))
            {
                select = select.WhereAnd<Where<SOOrder.orderType, Equal<Required<SOOrder.orderType>>>>();
                parameters.Add(filter.OrderType);
            }
            
            if (filter.FromDate.HasValue)
            {
                select = select.WhereAnd<Where<SOOrder.orderDate, GreaterEqual<Required<SOOrder.orderDate>>>>();
                parameters.Add(filter.FromDate);
            }
            
            if (filter.ToDate.HasValue)
            {
                select = select.WhereAnd<Where<SOOrder.orderDate, LessEqual<Required<SOOrder.orderDate>>>>();
                parameters.Add(filter.ToDate);
            }

            // Read-only view over the built command. The paged Select fills startRow and totalRows
            // by reference for the caller.
            PXView view = new PXView(this, true, select);
            var results = view.Select(null, parameters.ToArray(), null, null, null, null, 
                ref startRow, maximumRows, ref totalRows);

            List<RPMMassRecalcDocument> list = new List<RPMMassRecalcDocument>();
            
            foreach (SOOrder order in GraphHelper.RowCast<SOOrder>(results))
            {
                // Looks up the customer once per order to get its code; a missing customer leaves
                // CustomerCD null.
                Customer customer = Customer.PK.Find(this, order.CustomerID);
                
                // The previous and new totals are not set here, so they start as null.
                RPMMassRecalcDocument doc = new RPMMassRecalcDocument
                {
                    DocumentType = "SO",
                    TranType = order.OrderType,
                    RefNbr = order.OrderNbr,
                    DocDate = order.OrderDate,
                    BranchID = order.BranchID,
                    CustomerID = order.CustomerID,
                    CustomerCD = customer?.AcctCD,
                    Status = order.Status,
                    CuryOrderTotal = order.CuryOrderTotal
                };
                
                list.Add(doc);
            }
            
            return list;
        }

        #endregion

    }
}
