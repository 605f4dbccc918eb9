// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: sales prices, the receivables invoice screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PX.Data;
using PX.Objects.Common;
using PX.Objects.Common.Discount;
using PX.Objects.CR;
using PX.Objects.GL;
using PX.Objects.IN;

namespace PX.Objects.AR
{
    /// <summary>
    /// Sales prices. The screens default a line's unit price through <see cref="FindSalesPrice"/> (which
    /// the package overrides); this stand-in keeps no price list, so its own body finds no price.
    /// </summary>
    public class ARSalesPriceMaint : PXGraph<ARSalesPriceMaint>
    {
        /// <summary>A price found for an item.</summary>
        public class SalesPriceItem
        {
            public SalesPriceItem(string uom, decimal price, string curyid, string priceType = null, bool prorated = false, bool discountable = false)
            {
                UOM = uom;
                Price = price;
                CuryID = curyid;
                PriceType = priceType;
                Prorated = prorated;
                Discountable = discountable;
            }

            public string UOM { get; }
            public decimal Price { get; }
            public string CuryID { get; }
            public string PriceType { get; }
            public bool Prorated { get; }
            public bool Discountable { get; }
        }

        public virtual SalesPriceItem FindSalesPrice(PXCache sender, string custPriceClass, int? customerID, int? inventoryID, string lotSerialNbr,
            int? siteID, string baseCuryID, string curyID, decimal? quantity, string UOM, DateTime date, bool isFairValue, string taxCalcMode)
        {
            return (SalesPriceItem)PXOverrideChain.Invoke(this, nameof(FindSalesPrice),
                new[] { typeof(PXCache), typeof(string), typeof(int?), typeof(int?), typeof(string), typeof(int?), typeof(string), typeof(string),
                        typeof(decimal?), typeof(string), typeof(DateTime), typeof(bool), typeof(string) },
                new object[] { sender, custPriceClass, customerID, inventoryID, lotSerialNbr, siteID, baseCuryID, curyID, quantity, UOM, date, isFairValue, taxCalcMode },
                a => null);
        }

        private static readonly ConditionalWeakTable<PXGraph, ARSalesPriceMaint> byScreen = new ConditionalWeakTable<PXGraph, ARSalesPriceMaint>();

        /// <summary>
        /// The unit price a screen defaults a line to: a manual price stays, a line without item gets 0, else FindSalesPrice on the
        /// screen's ARSalesPriceMaint (one per screen graph, created with CreateInstance so it carries its extensions), 0 when no
        /// price is found. Without a document date the business date is used.
        /// </summary>
        public static decimal DefaultUnitPrice(PXCache sender, bool? manualPrice, decimal? currentPrice, int? customerID, int? inventoryID,
            int? siteID, string curyID, decimal? quantity, string uom, DateTime? documentDate)
        {
            if (manualPrice == true) return currentPrice ?? 0m;
            if (inventoryID == null) return 0m;
            DateTime date = documentDate ?? sender.Graph.Accessinfo.BusinessDate ?? DateTime.Today;
            ARSalesPriceMaint maint = byScreen.GetValue(sender.Graph, g => PXGraph.CreateInstance<ARSalesPriceMaint>());
            Company company = PXSelect<Company>.Select(sender.Graph);
            SalesPriceItem item = maint.FindSalesPrice(sender, null, customerID, inventoryID, null, siteID, company?.BaseCuryID, curyID, quantity, uom, date, false, null);
            return item?.Price ?? 0m;
        }

        /// <summary>The default location of a customer: its DefLocationID, else its first location.</summary>
        internal static int? CustomerDefaultLocation(PXGraph graph, int? customerID)
        {
            if (customerID == null) return null;
            Customer customer = Customer.PK.Find(graph, customerID);
            if (customer?.DefLocationID != null) return customer.DefLocationID;
            Location location = PXSelect<Location, Where<Location.bAccountID, Equal<Required<Location.bAccountID>>>>.Select(graph, customerID);
            return location?.LocationID;
        }

        /// <summary>The company's base currency.</summary>
        internal static string BaseCurrency(PXGraph graph)
        {
            Company company = PXSelect<Company>.Select(graph);
            return company?.BaseCuryID;
        }
    }

    /// <summary>
    /// The receivables invoice screen: a document and its lines (numbered per document), prices defaulted
    /// through ARSalesPriceMaint.FindSalesPrice, Recalculate Prices, numbering ("AR000001"...) at the first save.
    /// </summary>
    public class ARInvoiceEntry : PXGraph<ARInvoiceEntry>
    {
        public PXSave<ARInvoice> Save;
        public PXCancel<ARInvoice> Cancel;

        public PXSelect<ARInvoice> Document;

        public PXSelect<ARTran, Where<ARTran.tranType, Equal<Current<ARInvoice.docType>>, And<ARTran.refNbr, Equal<Current<ARInvoice.refNbr>>>>> Transactions;

        /// <summary>Options of Recalculate Prices (set them, then press the action).</summary>
        public PXFilter<RecalcDiscountsParamFilter> recalcdiscountsfilter;

        public PXAction<ARInvoice> recalculateDiscountsAction;

        /// <summary>Recalculates the lines in scope of <c>recalcdiscountsfilter</c>, then saves the document.</summary>
        [PXUIField(DisplayName = "Recalculate Prices")]
        [PXButton]
        public virtual IEnumerable RecalculateDiscountsAction(PXAdapter adapter)
        {
            RecalculateDiscountsProc(true);
            Save.Press();
            return adapter.Get();
        }

        /// <summary>Re-defaults the unit price of the lines in scope (the current line for "LNE", all for "ALL").</summary>
        public virtual void RecalculateDiscountsProc(bool redirect)
        {
            PXOverrideChain.Invoke(this, nameof(RecalculateDiscountsProc), new[] { typeof(bool) }, new object[] { redirect }, a =>
            {
                RecalcDiscountsParamFilter filter = recalcdiscountsfilter.Current;
                List<ARTran> lines = new List<ARTran>();
                if (filter.RecalcTarget == RecalcDiscountsParamFilter.CurrentLine)
                {
                    if (Transactions.Current != null) lines.Add(Transactions.Current);
                }
                else
                {
                    foreach (ARTran line in Transactions.Select()) lines.Add(line);
                }
                foreach (ARTran line in lines)
                {
                    if (filter.RecalcUnitPrices == true && line.ManualPrice != true)
                        Transactions.Cache.SetDefaultExt<ARTran.curyUnitPrice>(line);
                    Transactions.Cache.Update(line);
                }
                return null;
            });
        }

        protected virtual void ARInvoice_RefNbr_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            e.NewValue = DocumentNumbering.NewTemporaryNumber();
        }

        protected virtual void ARInvoice_DocDate_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            e.NewValue = Accessinfo.BusinessDate;
        }

        protected virtual void ARInvoice_DueDate_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            e.NewValue = ((ARInvoice)e.Row).DocDate;
        }

        protected virtual void ARInvoice_DiscDate_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            e.NewValue = ((ARInvoice)e.Row).DocDate;
        }

        protected virtual void ARInvoice_CuryID_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            e.NewValue = ARSalesPriceMaint.BaseCurrency(this);
        }

        protected virtual void ARInvoice_CustomerLocationID_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            e.NewValue = ARSalesPriceMaint.CustomerDefaultLocation(this, ((ARInvoice)e.Row).CustomerID);
        }

        protected virtual void ARInvoice_CustomerID_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
        {
            sender.SetDefaultExt<ARInvoice.customerLocationID>(e.Row);
        }

        /// <summary>Gives a new document its number at its first save.</summary>
        protected virtual void ARInvoice_RowPersisting(PXCache sender, PXRowPersistingEventArgs e)
        {
            ARInvoice doc = (ARInvoice)e.Row;
            if (e.Operation == PXDBOperation.Insert && DocumentNumbering.IsTemporary(doc.RefNbr))
            {
                List<string> used = new List<string>();
                foreach (ARInvoice other in PXSelect<ARInvoice>.Select(DocumentNumbering.StoredRowsReader())) used.Add(other.RefNbr);
                doc.RefNbr = DocumentNumbering.Next("AR", used);
            }
        }

        /// <summary>The line's price: FindSalesPrice for a line that is not ManualPrice (0 when no price); a manual price stays.</summary>
        protected virtual void ARTran_CuryUnitPrice_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            ARTran line = e.Row as ARTran;
            if (line == null) return;
            ARInvoice doc = Document.Current;
            e.NewValue = ARSalesPriceMaint.DefaultUnitPrice(sender, line.ManualPrice, line.CuryUnitPrice, doc?.CustomerID ?? line.CustomerID,
                line.InventoryID, line.SiteID, doc?.CuryID, line.Qty, line.UOM, doc?.DocDate);
        }

        protected virtual void ARTran_UOM_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            e.NewValue = InventoryItem.BaseUnitOf(this, ((ARTran)e.Row).InventoryID);
        }

        protected virtual void ARTran_InventoryID_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
        {
            ARTran line = (ARTran)e.Row;
            sender.SetValue<ARTran.uOM>(line, InventoryItem.BaseUnitOf(this, line.InventoryID));
            RedefaultPrice(sender, line);
        }

        protected virtual void ARTran_Qty_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e) => RedefaultPrice(sender, (ARTran)e.Row);

        protected virtual void ARTran_UOM_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e) => RedefaultPrice(sender, (ARTran)e.Row);

        private static void RedefaultPrice(PXCache sender, ARTran line)
        {
            if (line.ManualPrice != true) sender.SetDefaultExt<ARTran.curyUnitPrice>(line);
        }

        protected virtual void ARTran_CuryUnitPrice_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e) => SetAmounts((ARTran)e.Row);

        protected virtual void ARTran_RowInserted(PXCache sender, PXRowInsertedEventArgs e)
        {
            SetAmounts((ARTran)e.Row);
            UpdateTotal();
        }

        protected virtual void ARTran_RowUpdated(PXCache sender, PXRowUpdatedEventArgs e)
        {
            SetAmounts((ARTran)e.Row);
            UpdateTotal();
        }

        protected virtual void ARTran_RowDeleted(PXCache sender, PXRowDeletedEventArgs e) => UpdateTotal();

        private static void SetAmounts(ARTran line)
        {
            line.UnitPrice = line.CuryUnitPrice;
            line.CuryExtPrice = (line.Qty ?? 0m) * (line.CuryUnitPrice ?? 0m);
        }

        private void UpdateTotal()
        {
            ARInvoice doc = Document.Current;
            if (doc == null) return;
            decimal total = 0m;
            foreach (ARTran line in Transactions.Select()) total += line.CuryExtPrice ?? 0m;
            if (doc.CuryLineTotal != total)
            {
                doc.CuryLineTotal = total;
                Document.Update(doc);
            }
        }
    }
}
