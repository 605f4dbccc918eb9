/*
 * Replaces the sales-price lookup of ARSalesPriceMaint with a call to an external pricing web
 * service, when the line being priced is not manually priced and the branch's RPMSetting passes
 * its check. The line, its graph and several options arrive through PXContext slots filled
 * elsewhere, and results go back out through the RPMFullResponse, RPMLineResponse and
 * RPMPricingError slots. FindSalesPrice builds an XML Document of DocumentLine elements, either
 * for one line or for every line of the document, sends it, and passes the reply to
 * ProcessResponse. That method replaces the line's RPMLineAdjustment rows, writes the returned
 * figures onto the line's extension fields and yields the modified unit price.
 */
using PX.Objects.AR;
using System;
using System.Collections;
using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Common;
using System.Xml;
using System.Reflection;
using PX.Objects.IN;
using PX.Objects.CM.Extensions;
using PX.Objects.SO;
using PX.Objects.CA;
using PX.Objects.Common.Discount.Models;
using IxraTia.DACs;
using PX.Objects.CN.Common.Extensions;
using IxraTia.Common;
using PX.Objects.CR;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using PX.Objects.FS;
using System.Text;
using System.Linq;
using System.Globalization;

namespace PX.Objects.AR
{
    /// <summary>
    /// Pricing starts in the FindSalesPrice override; the private members below are helpers it
    /// reaches directly or through the XML builders and ProcessResponse.
    /// </summary>
    public class RPMARSalesPriceMaintExtension : PXGraphExtension<ARSalesPriceMaint>
    {
        /// <summary>
        /// Declares a view over RPMLineAdjustment on the graph. The inserts and deletes of
        /// adjustment rows in this class do not go through this field; they use the view object
        /// stored in the RPMLineAdjustmentsDataView slot.
        /// </summary>
        public SelectFrom<RPMLineAdjustment>.View RPMLineAdjustments;

        /// <summary>
        /// Raw body of the latest pricing-service reply. In multi-line mode it is first taken from
        /// the RPMFullResponse slot and is filled by a new call only when that slot is blank. In
        /// single-line mode GetPriceForSingleLine overwrites it on each call. ProcessResponse reads
        /// it as XML.
        /// </summary>
        private string _fullDocumentResponse = string.Empty;
        /// <summary>
        /// Pending message held as (level, text). SetErrorMessageSlot appends to the text and
        /// raises the level to Error once any Error arrives. FindSalesPrice copies the pair to the
        /// RPMPricingError slot and resets it to two empty strings just before it returns. A thrown
        /// exception skips that step, so the text stays on the instance until the next normal
        /// return.
        /// </summary>
        private (string, string) _errHandling = (String.Empty, String.Empty);

        /// <summary>
        /// Signature of the base FindSalesPrice. PXOverride matches the override by its base
        /// parameters followed by a delegate of this shape, and calling the delegate runs the base
        /// lookup.
        /// </summary>
        public delegate ARSalesPriceMaint.SalesPriceItem FindSalesPriceDelegate(PXCache sender, string custPriceClass, int? customerID, int? inventoryID,
            string lotSerialNbr, int? siteID, string baseCuryID, string curyID, decimal? quantity, string UOM, DateTime date, bool isFairValue, string taxCalcMode);

        /// <summary>
        /// Overridden Method to handle the Pricing for IxraTia
        /// 1. Check the screen we are on and utilize the correct piece here
        /// 2. obtain all data from the screen we are on, and populate the XML to be sent
        /// 3. call web service to provide the data/get pricing!
        /// 4. handle response to push the data back into the system to be ready for the end user/ people using acumatica as well.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="custPriceClass"></param>
        /// <param name="customerID"></param>
        /// <param name="inventoryID"></param>
        /// <param name="lotSerialNbr"></param>
        /// <param name="siteID"></param>
        /// <param name="curyID"></param>
        /// <param name="quantity"></param>
        /// <param name="UOM"></param>
        /// <param name="date"></param>
        /// <param name="isFairValue"></param>
        /// <param name="taxCalcMode"></param>
        /// <param name="baseMethod"></param>
        /// <returns>SalesPriceItem</returns>
        [PXOverride]
        public virtual ARSalesPriceMaint.SalesPriceItem
            FindSalesPrice(
                PXCache sender,
                string custPriceClass,
                int? customerID,
                int? inventoryID,
                string lotSerialNbr,
                int? siteID,
                string baseCuryID,
                string curyID,
                decimal? quantity,
                string UOM,
                DateTime date,
                bool isFairValue,
                string taxCalcMode,
                FindSalesPriceDelegate baseMethod)
        {
            // handle base call initially so we have the information from that if needed.
            ARSalesPriceMaint.SalesPriceItem baseReturn = baseMethod(sender, custPriceClass, customerID, inventoryID, lotSerialNbr, siteID,
                baseCuryID, curyID, quantity, UOM, date, isFairValue, taxCalcMode);
            // Graph of the screen whose line is being priced, taken from a context slot. Every
            // select for settings, customers, items, units and headers runs against this graph
            // rather than Base. The graph must be present once the branch fallback below is
            // reached, because its Accessinfo is read there.
            PXGraph currentGraph = PXContext.GetSlot<PXGraph>("RPMCurrentGraph");

            // Starting price: the base lookup's price, or 0 when the base finds nothing. It is
            // used only as the OriginatingUnitPrice of the single-line request, and the service's
            // price replaces it. When any guard below fails, baseReturn is returned untouched.
            decimal price = baseReturn?.Price ?? 0m;
            // Currency as passed in. It is kept because curyID may be swapped for the
            // RPMCurrencyCode slot below. The per-line base lookups in the multi-line loop use
            // this original code, while the XML and the returned SalesPriceItem use the swapped
            // one. Example: called with EUR and a slot value of USD, base prices are found in EUR
            // but sent and returned as USD.
            string prevCuryID = curyID;

            // handle override verification

            // check that the passed values are valid first
            if ((inventoryID != null) && UOM != null)
            {
                // The line being priced, as set in the RPMDocumentLine slot. Its runtime type name
                // (ARTran, FSAppointmentDet, FSSODet, CROpportunityProducts or SOLine) decides
                // which fields the Retrieve helpers read. For any other type those helpers return
                // empty strings or null. With no line in the slot, the base price is returned as
                // is.
                var documentLine = PXContext.GetSlot<IBqlTable>("RPMDocumentLine");
                if (documentLine != null)
                {
                    // ManualPrice is read by name, and a null value counts as false, so only lines
                    // explicitly marked manual keep the base price.
                    bool manualPrice = ((bool?)documentLine.GetPropertyValue<object>("ManualPrice")).GetValueOrDefault();
                    if (!manualPrice)
                    {
                        // Branch is chosen in order: the line's own BranchID, then the access info
                        // of the screen's graph, then that of Base. Example: a line with no
                        // BranchID, on a graph whose user is in branch 3, uses branch 3.
                        var branchId = (int?)documentLine.GetPropertyValue<object>("BranchID") ?? currentGraph.Accessinfo?.BranchID ?? Base.Accessinfo.BranchID;

                        if (branchId != null)
                        {
                            // Setting lookup falls back in three steps: the chosen branch, then
                            // the graph's current AccessInfo branch, then the first RPMSetting row
                            // of any branch. Example: if branch 5 has no setting and the current
                            // branch 3 has one, branch 3's setting is used.
                            RPMSetting rpmSetting = PXSelect<RPMSetting, Where<RPMSetting.branchID, Equal<Required<RPMSetting.branchID>>>>.Select(currentGraph, branchId);
                            if (rpmSetting == null)
                            {
                                rpmSetting = PXSelect<RPMSetting, Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(currentGraph);
                                if (rpmSetting == null)
                                {
                                    rpmSetting = PXSelect<RPMSetting>.Select(currentGraph);
                                }
                            }

                            // Pricing through the service goes ahead only when the setting's
                            // VerifyRPMPricing check returns true; otherwise the base
                            // SalesPriceItem is returned unchanged.
                            if (rpmSetting.VerifyRPMPricing())
                            {
                                // With the currency override on, the service is asked for prices
                                // in the currency held in the RPMCurrencyCode slot, and the
                                // returned SalesPriceItem is stamped with that code too.
                                if (rpmSetting.UsrOverrideAcumaticaCurrencyConversion == true)
                                {
                                    curyID = PXContext.GetSlot<string>("RPMCurrencyCode");
                                }

                                // A nullable flag. Only an explicit true takes the whole-document
                                // path; null or false prices this line alone.
                                var recalcWithMultiLine = PXContext.GetSlot<bool?>("RPMRecalcWithMultiLine");
                                if (recalcWithMultiLine == true)
                                {
                                    // On the first line of a whole-document recalculation this
                                    // slot is blank, so the request is built and sent once. Every
                                    // later line in the same context finds the body here and goes
                                    // straight to parsing it for its own LineNbr.
                                    _fullDocumentResponse = PXContext.GetSlot<string>("RPMFullResponse");
                                    if (string.IsNullOrWhiteSpace(_fullDocumentResponse))
                                    {
                                        // The document's lines come from the RPMFullDocument slot,
                                        // expected as an enumerable of PXResult whose first table
                                        // is the line. If the slot holds something that is not
                                        // enumerable, no call is made. The body then stays blank,
                                        // ProcessResponse returns 0, and the line is priced at 0.
                                        var items = PXContext.GetSlot<object>("RPMFullDocument");
                                        var type = items.GetType();
                                        var enumerable = items as IEnumerable;
                                        if (enumerable != null)
                                        {

                                            // The root element must exist before the builders run,
                                            // since each builder finds it with SelectSingleNode
                                            // and appends its DocumentLine there.
                                            XmlDocument inputDoc = new XmlDocument();
                                            XmlNode dNode = inputDoc.CreateElement("Document");
                                            inputDoc.AppendChild(dNode);
                                            foreach (var item in enumerable)
                                            {
                                                // Each item is cast directly, so anything other than
                                                // a PXResult throws. A result whose first table is
                                                // null is skipped and adds no line.
                                                var result = (PXResult)item;
                                                if (result != null)
                                                {
                                                    if (result[0] != null)
                                                    {
                                                        var dLine = (IBqlTable)result[0];
                                                        // Each line goes out with its own base price, looked
                                                        // up as the current line's was.
                                                        decimal linePrice = baseMethod(sender, custPriceClass, customerID, dLine.GetPropertyValue<int?>("InventoryID"), dLine.GetPropertyValue<string>("LotSerialNbr"),
                                                            dLine.GetPropertyValue<int?>("SiteID"), baseCuryID, prevCuryID, RetrieveLineQuantityAmount(dLine), dLine.GetPropertyValue<string>("UOM"), date, isFairValue, taxCalcMode)?.Price ?? 0m;
                                                        // UsrGetPriceOption 1 sends readable keys: customer
                                                        // AcctCD as CustomerNumber, InventoryCD as
                                                        // ItemNumber, the unit text as UofMName, and
                                                        // CurrencyAlphaCode. Any other value sends internal
                                                        // keys: CustomerID, ItemID, the INUnit RecordID as
                                                        // UofMID, and CurrencyID. The element order is
                                                        // otherwise the same on both paths.
                                                        if (rpmSetting.UsrGetPriceOption == 1)
                                                        {
                                                            AddDocumentLineFriendlyNames(currentGraph, rpmSetting, dLine, curyID, linePrice, customerID, ref inputDoc);
                                                        }
                                                        else
                                                        {
                                                            AddDocumentLine(currentGraph, rpmSetting, dLine, curyID, linePrice, customerID, ref inputDoc);
                                                        }
                                                    }
                                                }
                                            }

                                            // One request carries every line. The body is read
                                            // synchronously by waiting on the content task's
                                            // Result.
                                            var response = RPMWebServicesHelper.CallGetPriceService(inputDoc.OuterXml, rpmSetting);
                                            _fullDocumentResponse = response.Content.ReadAsStringAsync().Result;
                                            // The response is cached, so later lines in the same
                                            // recalculation do not retry the call.
                                            PXContext.SetSlot("RPMFullResponse", _fullDocumentResponse);

                                            // A failed call shows the parsed error on the
                                            // price-class field and stops the recalculation with
                                            // it, so no line parses the error body as prices.
                                            if (!response.IsSuccessStatusCode)
                                            {
                                                var message = RPMFormHelper.HandleJsonError(_fullDocumentResponse);
                                                sender.RaiseExceptionHandling<RPMCROpportunityProductsExtensions.usrRPMCustomerPriceClassID>(documentLine, false,
                                                    new PXSetPropertyException(documentLine, message, PXErrorLevel.Error));
                                                throw new PXException(message);
                                            }
                                        }
                                    }
                                    // Both a freshly fetched and a cached body are parsed here.
                                    // ProcessResponse picks the DocumentLine whose DocumentLineID
                                    // equals this line's LineNbr, and returns 0 when none matches,
                                    // for example when the line was dropped from the request for
                                    // lacking a price class.
                                    price = ProcessResponse(sender, currentGraph, _fullDocumentResponse, documentLine, inventoryID.Value);
                                }
                                else
                                {
                                    // Single-line path: the request holds only this line, with the
                                    // base price as OriginatingUnitPrice. A missing price class or
                                    // a failed call yields 0 here, and that 0 becomes the returned
                                    // price.
                                    price = GetPriceForSingleLine(sender, currentGraph, rpmSetting, documentLine, custPriceClass,
                                    customerID, inventoryID, siteID, curyID, quantity, UOM, date, price);
                                    var recalcFromDialog = PXContext.GetSlot<bool?>("RPMRecalcFromDialog");
                                }

                                // The service price replaces the base result while keeping the
                                // base PriceType, Prorated and Discountable values. When the base
                                // found nothing, the two flags default to false and the price type
                                // is null.
                                baseReturn = new ARSalesPriceMaint.SalesPriceItem(UOM, price, curyID, baseReturn?.PriceType, baseReturn?.Prorated ?? false, baseReturn?.Discountable ?? false);
                            }
                        }
                    }
                }
            }

            // Publishes the warnings or errors gathered during this call, then clears them so the
            // next call on this instance starts empty. Calls that skipped pricing publish an empty
            // pair.
            PXContext.SetSlot("RPMPricingError", _errHandling);
            _errHandling = (String.Empty, String.Empty);

            currentGraph = null;

            return baseReturn;
        }

        /// <summary>
        /// Get the price from RPM and pull the information from the passed document line to process the values into the proper fields for RPM
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="currentGraph"></param>
        /// <param name="rPMSetting"></param>
        /// <param name="documentLine"></param>
        /// <param name="custPriceClass"></param>
        /// <param name="customerID"></param>
        /// <param name="inventoryID"></param>
        /// <param name="siteID"></param>
        /// <param name="curyID"></param>
        /// <param name="quantity"></param>
        /// <param name="uOM"></param>
        /// <param name="date"></param>
        /// <param name="price"></param>
        /// <returns>the modified price for the passed in line.</returns>
        private decimal GetPriceForSingleLine(PXCache sender, PXGraph currentGraph, RPMSetting rPMSetting, IBqlTable documentLine,
          string custPriceClass, int? customerID, int? inventoryID, int? siteID, string curyID, decimal? quantity,
          string uOM, DateTime date, decimal price)
        {
            // Prices one line: it checks the price-class requirement, builds a one-line request,
            // sends it and parses the reply. It returns 0 on a missing class or a failed call;
            // otherwise it returns the line's ModifiedUnitPrice from the reply.
            decimal modifiedPrice = 0m;

            // The custPriceClass argument is overwritten from the line's own extension field, so
            // the caller's value is never sent.
            custPriceClass = RetrieveCustomerPriceClass(documentLine);
            // In CustomerPriceClass mode a blank class stops the call: a warning is queued for
            // RPMPricingError and 0 is returned. Example: an SOLine with no class under that mode
            // gets price 0, and FindSalesPrice publishes the Static pricing text. Because this
            // check already rejects blank and whitespace classes, the builders' removal branch for
            // this mode does not trigger on this path.
            if (rPMSetting.PricingModeID == PricingModeIDAttribute.CustomerPriceClass && String.IsNullOrWhiteSpace(custPriceClass))
            {
                SetErrorMessageSlot("Warning", "When using Static pricing with RPM, a Customer Price Class is required.");
                return modifiedPrice;
            }

            // Create input doc
            XmlDocument inputDoc = new XmlDocument();
            XmlNode dNode = inputDoc.CreateElement("Document");
            inputDoc.AppendChild(dNode);

            // Same key-style choice as the whole-document path, but here the values come from the
            // method arguments rather than from the line.
            if (rPMSetting.UsrGetPriceOption == 1)
            {
                AddDocumentLineFriendlyNames(currentGraph, rPMSetting, documentLine, custPriceClass, customerID, inventoryID, siteID, curyID, quantity, uOM, date, price, ref inputDoc);
            }
            else
            {
                AddDocumentLine(currentGraph, rPMSetting, documentLine, custPriceClass, customerID, inventoryID, siteID, curyID, quantity, uOM, date, price, ref inputDoc);
            }

            // call web service
            var response = RPMWebServicesHelper.CallGetPriceService(inputDoc.OuterXml, rPMSetting);

            // The body is read synchronously by waiting on the content task and is kept in the
            // shared field.
            _fullDocumentResponse = response.Content.ReadAsStringAsync().Result;

            // Unlike the whole-document path, a failure here does not throw. The parsed error is
            // attached to the price-class field as an Error. The line's old adjustments stay in
            // place because ProcessResponse is skipped, and 0 is returned.
            if (!response.IsSuccessStatusCode)
            {
                var message = RPMFormHelper.HandleJsonError(_fullDocumentResponse);
                sender.RaiseExceptionHandling<RPMCROpportunityProductsExtensions.usrRPMCustomerPriceClassID>(documentLine, false,
                    new PXSetPropertyException(documentLine, message, PXErrorLevel.Error));
            }
            else
            {
                // inventoryID is non-null here because FindSalesPrice reaches this path only after
                // checking it.
                modifiedPrice = ProcessResponse(sender, currentGraph, _fullDocumentResponse, documentLine, inventoryID.Value);

                // The reply is exposed in the RPMLineResponse slot only after a successful parse.
                PXContext.SetSlot("RPMLineResponse", _fullDocumentResponse);
            }

            return modifiedPrice;

        }

        /// <summary>
        /// adds document line to xmlDocument in the structure we need to send to the pricing service
        /// </summary>
        /// <param name="currentGraph"></param>
        /// <param name="rPMSetting"></param>
        /// <param name="documentLine"></param>
        /// <param name="curyID"></param>
        /// <param name="customerID"></param>
        private void AddDocumentLineFriendlyNames(PXGraph currentGraph, RPMSetting rPMSetting, IBqlTable documentLine, string custPriceClass, int? customerID,
            int? inventoryID, int? siteID, string curyID, decimal? quantity, string uOM, DateTime date, decimal price, ref XmlDocument inputDoc)
        {
            // Appends one DocumentLine using readable keys, with children in this fixed order:
            // DocumentLineID, PriceScheduleID, CustomerNumber, ItemNumber, LocationID, UofMName,
            // Quantity, CurrencyAlphaCode, Date, OriginatingUnitPrice and DocumentAttributes.
            // Item, site, unit, quantity and price come from the arguments; the line number, date
            // and attributes are read from the line. The Document root must already exist.
            XmlNode dNode = inputDoc.SelectSingleNode("Document");

            // The line element is attached before its children are built, which is why the
            // missing-class case below has to detach it again.
            XmlNode dLineNode = inputDoc.CreateElement("DocumentLine");
            dNode.AppendChild(dLineNode);
            // will look like <DocumentLine>

            XmlNode dLineIDNode = inputDoc.CreateElement("DocumentLineID");
            // LineNbr is the key ProcessResponse uses to match the reply to the line. A null
            // LineNbr gives an empty element, since a null nullable prints as an empty string.
            dLineIDNode.InnerText = documentLine.GetPropertyValue<int?>("LineNbr").ToString();
            dLineNode.AppendChild(dLineIDNode);
            // will look like <DocumentLine><DocumentLineID>

            XmlNode priceGroupIDNode = inputDoc.CreateElement("PriceScheduleID");
            // Price schedule by mode: Customer sends an empty schedule, while CustomerPriceClass
            // and Warehouse both send the price class. A mode that matches no case still appends
            // the element, left empty.
            switch (rPMSetting.PricingModeID)
            {
                case PricingModeIDAttribute.Customer:
                    priceGroupIDNode.InnerText = string.Empty;
                    break;
                case PricingModeIDAttribute.CustomerPriceClass:
                    // In CustomerPriceClass mode a line without a class is taken out of the
                    // request entirely and nothing more is added for it. The reply then has no
                    // entry for that line, and its price becomes 0.
                    if (string.IsNullOrEmpty(custPriceClass))
                    {
                        dNode.RemoveChild(dLineNode);
                        return;
                    }

                    priceGroupIDNode.InnerText = custPriceClass;
                    break;
                case PricingModeIDAttribute.Warehouse:
                    priceGroupIDNode.InnerText = custPriceClass;
                    break;
            }
            dLineNode.AppendChild(priceGroupIDNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID>

            Customer customer = PXSelect<Customer, Where<Customer.bAccountID, Equal<Required<Customer.bAccountID>>>>.Select(currentGraph, customerID);
            XmlNode customerIDNode = inputDoc.CreateElement("CustomerNumber");
            // CustomerNumber is the customer's AcctCD. An unknown or null customerID gives an
            // empty element rather than an error.
            customerIDNode.InnerText = customer?.AcctCD ?? string.Empty;
            dLineNode.AppendChild(customerIDNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID>

            InventoryItem inventoryItem = PXSelect<InventoryItem, Where<InventoryItem.inventoryID, Equal<Required<SOLine.inventoryID>>>>.Select(currentGraph, inventoryID);
            XmlNode itemIDNode = inputDoc.CreateElement("ItemNumber");
            // ItemNumber is the InventoryCD, left empty when the item is not found.
            itemIDNode.InnerText = inventoryItem?.InventoryCD ?? string.Empty;
            dLineNode.AppendChild(itemIDNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID>

            XmlNode locationIDNode = inputDoc.CreateElement("LocationID");
            // LocationID is the numeric site id, even in this readable form.
            locationIDNode.InnerText = siteID?.ToString() ?? string.Empty;
            dLineNode.AppendChild(locationIDNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID><LocationID>

            XmlNode unitOfMeasureNameNode = inputDoc.CreateElement("UofMName");
            // UofMName sends the unit code itself; the internal-key form sends an INUnit record id
            // instead.
            unitOfMeasureNameNode.InnerText = uOM ?? string.Empty;
            dLineNode.AppendChild(unitOfMeasureNameNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID><LocationID><UofMID>

            XmlNode qtyNode = inputDoc.CreateElement("Quantity");
            // Numbers and dates are written in the invariant culture, whatever the thread culture.
            qtyNode.InnerText = quantity?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            dLineNode.AppendChild(qtyNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID><LocationID><UofMID><Quantity>

            XmlNode currencyIDNode = inputDoc.CreateElement("CurrencyAlphaCode");
            currencyIDNode.InnerText = curyID ?? string.Empty;
            dLineNode.AppendChild(currencyIDNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID><LocationID><UofMID><Quantity><CurrencyID>

            var dateTime = RetrieveDateBasedOnType(currentGraph, documentLine, rPMSetting);

            XmlNode dateNode = inputDoc.CreateElement("Date");
            // A null date gives an empty string. A non-null date uses the invariant culture's
            // default format.
            dateNode.InnerText = dateTime?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            dLineNode.AppendChild(dateNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID><LocationID><UofMID><Quantity><CurrencyID><Date>

            XmlNode originalUnitPriceNode = inputDoc.CreateElement("OriginatingUnitPrice");
            // OriginatingUnitPrice is the base price the caller found. A decimal keeps its scale,
            // so 12.50m goes out as 12.50, and 0 is sent when the base lookup found nothing.
            originalUnitPriceNode.InnerText = price.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            dLineNode.AppendChild(originalUnitPriceNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID><LocationID><UofMID><Quantity><CurrencyID><Date><OriginatingUnitPrice>

            XmlNode documentAttributesNode = inputDoc.CreateElement("DocumentAttributes");
            // Extra attributes are driven by RPMDocumentAttribute rows whose ScreenID equals the
            // label from RetrieveScreenID, such as Order for an SOLine. Each row names a data
            // class, a field, and the attribute name to send.
            var screenID = RetrieveScreenID(documentLine);
            var rPMDocumentAttributesMappingRecords = PXSelect<RPMDocumentAttribute, Where<RPMDocumentAttribute.screenID, Equal<Required<RPMDocumentAttribute.screenID>>>>.Select(currentGraph, screenID);
            foreach (RPMDocumentAttribute rPMDocumentAttributesMappingRecord in rPMDocumentAttributesMappingRecords)
            {

                // The mapped field is read through the graph's cache for the row's data class;
                // rows for which that lookup gives null are skipped.
                var dataClassCache = currentGraph.Caches[rPMDocumentAttributesMappingRecord.DataClass];
                if (dataClassCache != null)
                {
                    var dataField = rPMDocumentAttributesMappingRecord.DataField;
                    // Custom mappings read through GetValueExt. They read from the line when the
                    // data class is the line's own type name, and otherwise from the header found
                    // by RetrieveDocumentHeader. An IsCustom of null counts as false.
                    if (rPMDocumentAttributesMappingRecord.IsCustom ?? false)
                    {
                        object val = null;
                        var name = documentLine.GetType()?.Name;
                        if (rPMDocumentAttributesMappingRecord.DataClass == name)
                        {
                            val = dataClassCache.GetValueExt(documentLine, dataField);
                        }
                        else
                        {
                            var cur = RetrieveDocumentHeader(currentGraph, documentLine);
                            val = dataClassCache.GetValueExt(cur, dataField);
                        }

                        // Null values add no element. The text comes from ToString, which follows
                        // the thread culture for numbers and dates, unlike the Quantity and Date
                        // elements.
                        if (val != null)
                        {
                            var documentAttributeNode = inputDoc.CreateElement("DocumentAttribute");
                            documentAttributeNode.SetAttribute("name", rPMDocumentAttributesMappingRecord.DocumentAttributeName);
                            documentAttributeNode.InnerText = val.ToString();
                            documentAttributesNode.AppendChild(documentAttributeNode);
                        }

                    }
                    else
                    {
                        // Standard mappings read the raw field from the line, and fall back to the
                        // cache's Current record when the line gives null.
                        var val = dataClassCache.GetValue(documentLine, dataField) ?? dataClassCache.GetValue(dataClassCache.Current, dataField);
                        if (val != null)
                        {

                            var documentAttributeNode = inputDoc.CreateElement("DocumentAttribute");
                            documentAttributeNode.SetAttribute("name", rPMDocumentAttributesMappingRecord.DocumentAttributeName);
                            documentAttributeNode.InnerText = val.ToString();
                            documentAttributesNode.AppendChild(documentAttributeNode);
                        }
                    }
                }
            }
            // DocumentAttributes is appended even when it has no children, so every line that
            // stays in the request ends with this element.
            dLineNode.AppendChild(documentAttributesNode);
        }


        /// <summary>
        /// adds document line to xmlDocument in the structure we need to send to the pricing service
        /// </summary>
        /// <param name="currentGraph"></param>
        /// <param name="rPMSetting"></param>
        /// <param name="documentLine"></param>
        /// <param name="curyID"></param>
        /// <param name="customerID"></param>
        private void AddDocumentLineFriendlyNames(PXGraph currentGraph, RPMSetting rPMSetting, IBqlTable documentLine, string curyID, decimal price, int? customerID, ref XmlDocument inputDoc)
        {
            // Whole-document variant of the readable-key builder. It takes only the currency, base
            // price and customer, and reads the price class, item, site, unit and quantity from
            // the line itself, so each document line is described by its own values. The element
            // names and order match the other readable-key overload.
            XmlNode dNode = inputDoc.SelectSingleNode("Document");

            XmlNode dLineNode = inputDoc.CreateElement("DocumentLine");
            dNode.AppendChild(dLineNode);
            // will look like <DocumentLine>

            XmlNode dLineIDNode = inputDoc.CreateElement("DocumentLineID");
            dLineIDNode.InnerText = documentLine.GetPropertyValue<int?>("LineNbr").ToString();
            dLineNode.AppendChild(dLineIDNode);
            // will look like <DocumentLine><DocumentLineID>

            XmlNode priceGroupIDNode = inputDoc.CreateElement("PriceScheduleID");

            // Price class is read from the line's extension field; in CustomerPriceClass mode a
            // blank value drops the line below.
            var custPriceClass = RetrieveCustomerPriceClass(documentLine);
            switch (rPMSetting.PricingModeID)
            {
                case PricingModeIDAttribute.Customer:
                    priceGroupIDNode.InnerText = string.Empty;
                    break;
                case PricingModeIDAttribute.CustomerPriceClass:
                    if (string.IsNullOrEmpty(custPriceClass))
                    {
                        dNode.RemoveChild(dLineNode);
                        return;
                    }

                    priceGroupIDNode.InnerText = custPriceClass;
                    break;
                case PricingModeIDAttribute.Warehouse:
                    priceGroupIDNode.InnerText = custPriceClass;
                    break;
            }
            dLineNode.AppendChild(priceGroupIDNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID>

            Customer customer = PXSelect<Customer, Where<Customer.bAccountID, Equal<Required<Customer.bAccountID>>>>.Select(currentGraph, customerID);
            XmlNode customerIDNode = inputDoc.CreateElement("CustomerNumber");
            customerIDNode.InnerText = customer?.AcctCD ?? string.Empty;
            dLineNode.AppendChild(customerIDNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID>

            var inventoryID = documentLine.GetPropertyValue<int?>("InventoryID");
            // Inventory id is read by property name from the line. When it is null or unknown the
            // lookup finds nothing and ItemNumber stays empty.
            InventoryItem inventoryItem = PXSelect<InventoryItem, Where<InventoryItem.inventoryID, Equal<Required<SOLine.inventoryID>>>>.Select(currentGraph, inventoryID);
            XmlNode itemIDNode = inputDoc.CreateElement("ItemNumber");
            itemIDNode.InnerText = inventoryItem?.InventoryCD ?? string.Empty;
            dLineNode.AppendChild(itemIDNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID>

            var locationID = documentLine.GetPropertyValue<int?>("SiteID");
            XmlNode locationIDNode = inputDoc.CreateElement("LocationID");
            locationIDNode.InnerText = locationID?.ToString() ?? string.Empty;
            dLineNode.AppendChild(locationIDNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID><LocationID>

            var UOM = documentLine.GetPropertyValue<string>("UOM");
            XmlNode unitOfMeasureNameNode = inputDoc.CreateElement("UofMName");
            unitOfMeasureNameNode.InnerText = UOM ?? string.Empty;
            dLineNode.AppendChild(unitOfMeasureNameNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID><LocationID><UofMID>

            var qty = RetrieveLineQuantityAmount(documentLine);
            XmlNode qtyNode = inputDoc.CreateElement("Quantity");
            // The quantity field differs by line type, for example OrderQty for SOLine and
            // EstimatedQty for service lines. An unsupported type gives null and an empty element.
            qtyNode.InnerText = qty?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            dLineNode.AppendChild(qtyNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID><LocationID><UofMID><Quantity>

            XmlNode currencyIDNode = inputDoc.CreateElement("CurrencyAlphaCode");
            currencyIDNode.InnerText = curyID ?? string.Empty;
            dLineNode.AppendChild(currencyIDNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID><LocationID><UofMID><Quantity><CurrencyID>

            var date = RetrieveDateBasedOnType(currentGraph, documentLine, rPMSetting);

            XmlNode dateNode = inputDoc.CreateElement("Date");
            // RetrieveDateBasedOnType picks the date from the setting's basis for this line type;
            // null gives an empty element.
            dateNode.InnerText = date?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            dLineNode.AppendChild(dateNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID><LocationID><UofMID><Quantity><CurrencyID><Date>

            XmlNode originalUnitPriceNode = inputDoc.CreateElement("OriginatingUnitPrice");
            originalUnitPriceNode.InnerText = price.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            dLineNode.AppendChild(originalUnitPriceNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID><LocationID><UofMID><Quantity><CurrencyID><Date><OriginatingUnitPrice>

            XmlNode documentAttributesNode = inputDoc.CreateElement("DocumentAttributes");
            var screenID = RetrieveScreenID(documentLine);
            var rPMDocumentAttributesMappingRecords = PXSelect<RPMDocumentAttribute, Where<RPMDocumentAttribute.screenID, Equal<Required<RPMDocumentAttribute.screenID>>>>.Select(currentGraph, screenID);
            foreach (RPMDocumentAttribute rPMDocumentAttributesMappingRecord in rPMDocumentAttributesMappingRecords)
            {

                var dataClassCache = currentGraph.Caches[rPMDocumentAttributesMappingRecord.DataClass];
                if (dataClassCache != null)
                {
                    var dataField = rPMDocumentAttributesMappingRecord.DataField;
                    if (rPMDocumentAttributesMappingRecord.IsCustom ?? false)
                    {
                        object val = null;
                        var name = documentLine.GetType()?.Name;
                        if (rPMDocumentAttributesMappingRecord.DataClass == name)
                        {
                            val = dataClassCache.GetValueExt(documentLine, dataField);
                        }
                        else
                        {
                            var cur = RetrieveDocumentHeader(currentGraph, documentLine);
                            val = dataClassCache.GetValueExt(cur, dataField);
                        }

                        if (val != null)
                        {
                            var documentAttributeNode = inputDoc.CreateElement("DocumentAttribute");
                            documentAttributeNode.SetAttribute("name", rPMDocumentAttributesMappingRecord.DocumentAttributeName);
                            documentAttributeNode.InnerText = val.ToString();

                            documentAttributesNode.AppendChild(documentAttributeNode);
                        }

                    }
                    else
                    {
                        var val = dataClassCache.GetValue(documentLine, dataField) ?? dataClassCache.GetValue(dataClassCache.Current, dataField);
                        if (val != null)
                        {

                            var documentAttributeNode = inputDoc.CreateElement("DocumentAttribute");
                            documentAttributeNode.SetAttribute("name", rPMDocumentAttributesMappingRecord.DocumentAttributeName);
                            documentAttributeNode.InnerText = val.ToString();

                            documentAttributesNode.AppendChild(documentAttributeNode);
                        }
                    }
                }
            }
            dLineNode.AppendChild(documentAttributesNode);
        }

        /// <summary>
        /// Adds the passed document line to the inputDocument if already created, xml form.
        /// </summary>
        /// <param name="currentGraph"></param>
        /// <param name="rPMSetting"></param>
        /// <param name="documentLine"></param>
        /// <param name="custPriceClass"></param>
        /// <param name="customerID"></param>
        /// <param name="inventoryID"></param>
        /// <param name="siteID"></param>
        /// <param name="curyID"></param>
        /// <param name="quantity"></param>
        /// <param name="uOM"></param>
        /// <param name="date"></param>
        /// <param name="price"></param>
        /// <param name="inputDoc"></param>
        private void AddDocumentLine(PXGraph currentGraph, RPMSetting rPMSetting, IBqlTable documentLine,
            string custPriceClass, int? customerID, int? inventoryID, int? siteID, string curyID, decimal? quantity,
            string uOM, DateTime date, decimal price, ref XmlDocument inputDoc)
        {
            // Appends one DocumentLine using internal keys, with children DocumentLineID,
            // PriceScheduleID, CustomerID, ItemID, LocationID, UofMID, Quantity, CurrencyID, Date,
            // OriginatingUnitPrice and DocumentAttributes. Values come from the arguments except
            // the line number, date and attributes, which are read from the line, as in the
            // readable-key single-line overload.
            XmlNode dNode = inputDoc.SelectSingleNode("Document");

            XmlNode dLineNode = inputDoc.CreateElement("DocumentLine");
            dNode.AppendChild(dLineNode);
            // will look like <DocumentLine>

            XmlNode dLineIDNode = inputDoc.CreateElement("DocumentLineID");
            dLineIDNode.InnerText = documentLine.GetPropertyValue<int?>("LineNbr").ToString();
            dLineNode.AppendChild(dLineIDNode);
            // will look like <DocumentLine><DocumentLineID>

            XmlNode priceGroupIDNode = inputDoc.CreateElement("PriceScheduleID");
            switch (rPMSetting.PricingModeID)
            {
                case PricingModeIDAttribute.Customer:
                    priceGroupIDNode.InnerText = string.Empty;
                    break;
                case PricingModeIDAttribute.CustomerPriceClass:
                    if (string.IsNullOrEmpty(custPriceClass))
                    {
                        dNode.RemoveChild(dLineNode);
                        return;
                    }

                    priceGroupIDNode.InnerText = custPriceClass;
                    break;
                case PricingModeIDAttribute.Warehouse:

                    priceGroupIDNode.InnerText = custPriceClass;
                    break;
            }
            dLineNode.AppendChild(priceGroupIDNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID>

            XmlNode customerIDNode = inputDoc.CreateElement("CustomerID");
            // CustomerID and ItemID carry the numeric ids as text, for example 7015, with no
            // lookup.
            customerIDNode.InnerText = customerID?.ToString() ?? string.Empty;
            dLineNode.AppendChild(customerIDNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID>

            XmlNode itemIDNode = inputDoc.CreateElement("ItemID");
            itemIDNode.InnerText = inventoryID?.ToString() ?? string.Empty;
            dLineNode.AppendChild(itemIDNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID>

            XmlNode locationIDNode = inputDoc.CreateElement("LocationID");
            locationIDNode.InnerText = siteID?.ToString() ?? string.Empty;
            dLineNode.AppendChild(locationIDNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID><LocationID>

            INUnit inUnit = PXSelect<INUnit, Where<INUnit.inventoryID, Equal<Required<SOLine.inventoryID>>, And<Where<INUnit.fromUnit, Equal<Required<SOLine.uOM>>>>>>.Select(currentGraph, inventoryID, uOM);
            XmlNode unitOfMeasureIDNode = inputDoc.CreateElement("UofMID");
            unitOfMeasureIDNode.InnerText = inUnit?.RecordID?.ToString() ?? string.Empty;
            dLineNode.AppendChild(unitOfMeasureIDNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID><LocationID><UofMID>

            XmlNode qtyNode = inputDoc.CreateElement("Quantity");
            qtyNode.InnerText = quantity?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            dLineNode.AppendChild(qtyNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID><LocationID><UofMID><Quantity>

            XmlNode currencyIDNode = inputDoc.CreateElement("CurrencyID");
            // CurrencyID carries the same code that the readable form sends as CurrencyAlphaCode;
            // only the element name differs.
            currencyIDNode.InnerText = curyID ?? string.Empty;
            dLineNode.AppendChild(currencyIDNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID><LocationID><UofMID><Quantity><CurrencyID>

            var dateTime = RetrieveDateBasedOnType(currentGraph, documentLine, rPMSetting);

            XmlNode dateNode = inputDoc.CreateElement("Date");
            dateNode.InnerText = dateTime?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            dLineNode.AppendChild(dateNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID><LocationID><UofMID><Quantity><CurrencyID><Date>

            XmlNode originalUnitPriceNode = inputDoc.CreateElement("OriginatingUnitPrice");
            originalUnitPriceNode.InnerText = price.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            dLineNode.AppendChild(originalUnitPriceNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID><LocationID><UofMID><Quantity><CurrencyID><Date><OriginatingUnitPrice>

            XmlNode documentAttributesNode = inputDoc.CreateElement("DocumentAttributes");
            var screenID = RetrieveScreenID(documentLine);
            var rPMDocumentAttributesMappingRecords = PXSelect<RPMDocumentAttribute, Where<RPMDocumentAttribute.screenID, Equal<Required<RPMDocumentAttribute.screenID>>>>.Select(currentGraph, screenID);
            foreach (RPMDocumentAttribute rPMDocumentAttributesMappingRecord in rPMDocumentAttributesMappingRecords)
            {

                var dataClassCache = currentGraph.Caches[rPMDocumentAttributesMappingRecord.DataClass];
                if (dataClassCache != null)
                {
                    var dataField = rPMDocumentAttributesMappingRecord.DataField;
                    if (rPMDocumentAttributesMappingRecord.IsCustom ?? false)
                    {
                        object val = null;
                        var name = documentLine.GetType()?.Name;
                        if (rPMDocumentAttributesMappingRecord.DataClass == name)
                        {
                            val = dataClassCache.GetValueExt(documentLine, dataField);
                        }
                        else
                        {
                            var cur = RetrieveDocumentHeader(currentGraph, documentLine);
                            val = dataClassCache.GetValueExt(cur, dataField);
                        }

                        if (val != null)
                        {
                            var documentAttributeNode = inputDoc.CreateElement("DocumentAttribute");
                            documentAttributeNode.SetAttribute("name", rPMDocumentAttributesMappingRecord.DocumentAttributeName);
                            documentAttributeNode.InnerText = val.ToString();
                            documentAttributesNode.AppendChild(documentAttributeNode);
                        }

                    }
                    else
                    {
                        var val = dataClassCache.GetValue(documentLine, dataField) ?? dataClassCache.GetValue(dataClassCache.Current, dataField);


                        if (val != null)
                        {

                            var documentAttributeNode = inputDoc.CreateElement("DocumentAttribute");
                            documentAttributeNode.SetAttribute("name", rPMDocumentAttributesMappingRecord.DocumentAttributeName);
                            documentAttributeNode.InnerText = val.ToString();
                            documentAttributesNode.AppendChild(documentAttributeNode);
                        }
                    }
                }
            }
            dLineNode.AppendChild(documentAttributesNode);
        }

        /// <summary>
        /// Adds the passed document line to the inputDocument, reading the needed values from the line itself.
        /// </summary>
        /// <param name="currentGraph"></param>
        /// <param name="rPMSetting"></param>
        /// <param name="documentLine"></param>
        /// <param name="curyID"></param>
        /// <param name="price"></param>
        /// <param name="customerID"></param>
        /// <param name="inputDoc"></param>
        private void AddDocumentLine(PXGraph currentGraph, RPMSetting rPMSetting, IBqlTable documentLine,
            string curyID, decimal price, int? customerID, ref XmlDocument inputDoc)
        {
            // Whole-document variant of the internal-key builder. Apart from currency, base price
            // and customer, every value is read from the line, so each document line is sent with
            // its own item, site, unit and quantity.
            XmlNode dNode = inputDoc.SelectSingleNode("Document");

            XmlNode dLineNode = inputDoc.CreateElement("DocumentLine");
            dNode.AppendChild(dLineNode);
            // will look like <DocumentLine>

            XmlNode dLineIDNode = inputDoc.CreateElement("DocumentLineID");
            dLineIDNode.InnerText = documentLine.GetPropertyValue<int?>("LineNbr").ToString();
            dLineNode.AppendChild(dLineIDNode);
            // will look like <DocumentLine><DocumentLineID>

            XmlNode priceGroupIDNode = inputDoc.CreateElement("PriceScheduleID");
            var custPriceClass = RetrieveCustomerPriceClass(documentLine);
            switch (rPMSetting.PricingModeID)
            {
                case PricingModeIDAttribute.Customer:
                    priceGroupIDNode.InnerText = string.Empty;
                    break;
                case PricingModeIDAttribute.CustomerPriceClass:
                    if (string.IsNullOrEmpty(custPriceClass))
                    {
                        dNode.RemoveChild(dLineNode);
                        return;
                    }

                    priceGroupIDNode.InnerText = custPriceClass;
                    break;
                case PricingModeIDAttribute.Warehouse:
                    priceGroupIDNode.InnerText = custPriceClass;
                    break;
            }
            dLineNode.AppendChild(priceGroupIDNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID>

            XmlNode customerIDNode = inputDoc.CreateElement("CustomerID");
            customerIDNode.InnerText = customerID?.ToString() ?? string.Empty;
            dLineNode.AppendChild(customerIDNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID>

            var inventoryID = documentLine.GetPropertyValue<int?>("InventoryID");

            XmlNode itemIDNode = inputDoc.CreateElement("ItemID");
            itemIDNode.InnerText = inventoryID?.ToString() ?? string.Empty;
            dLineNode.AppendChild(itemIDNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID>

            var siteID = documentLine.GetPropertyValue<int?>("SiteID");
            XmlNode locationIDNode = inputDoc.CreateElement("LocationID");
            locationIDNode.InnerText = siteID?.ToString() ?? string.Empty;
            dLineNode.AppendChild(locationIDNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID><LocationID>

            var UOM = documentLine.GetPropertyValue<string>("UOM");
            // The unit id lookup uses the line's own item and unit rather than arguments.
            INUnit inUnit = PXSelect<INUnit, Where<INUnit.inventoryID, Equal<Required<SOLine.inventoryID>>, And<Where<INUnit.fromUnit, Equal<Required<SOLine.uOM>>>>>>.Select(currentGraph, inventoryID, UOM);
            XmlNode unitOfMeasureIDNode = inputDoc.CreateElement("UofMID");
            unitOfMeasureIDNode.InnerText = inUnit?.RecordID?.ToString() ?? string.Empty;
            dLineNode.AppendChild(unitOfMeasureIDNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID><LocationID><UofMID>

            var qty = RetrieveLineQuantityAmount(documentLine);
            XmlNode qtyNode = inputDoc.CreateElement("Quantity");
            qtyNode.InnerText = qty?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            dLineNode.AppendChild(qtyNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID><LocationID><UofMID><Quantity>

            XmlNode currencyIDNode = inputDoc.CreateElement("CurrencyID");
            currencyIDNode.InnerText = curyID ?? string.Empty;
            dLineNode.AppendChild(currencyIDNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID><LocationID><UofMID><Quantity><CurrencyID>

            var date = RetrieveDateBasedOnType(currentGraph, documentLine, rPMSetting);

            XmlNode dateNode = inputDoc.CreateElement("Date");
            dateNode.InnerText = date?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            dLineNode.AppendChild(dateNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID><LocationID><UofMID><Quantity><CurrencyID><Date>

            XmlNode originalUnitPriceNode = inputDoc.CreateElement("OriginatingUnitPrice");
            originalUnitPriceNode.InnerText = price.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            dLineNode.AppendChild(originalUnitPriceNode);
            // will look like <DocumentLine><DocumentLineID><PriceScheduleID><CustomerID><ItemID><LocationID><UofMID><Quantity><CurrencyID><Date><OriginatingUnitPrice>

            XmlNode documentAttributesNode = inputDoc.CreateElement("DocumentAttributes");
            var screenID = RetrieveScreenID(documentLine);
            var rPMDocumentAttributesMappingRecords = PXSelect<RPMDocumentAttribute, Where<RPMDocumentAttribute.screenID, Equal<Required<RPMDocumentAttribute.screenID>>>>.Select(currentGraph, screenID);
            foreach (RPMDocumentAttribute rPMDocumentAttributesMappingRecord in rPMDocumentAttributesMappingRecords)
            {

                var dataClassCache = currentGraph.Caches[rPMDocumentAttributesMappingRecord.DataClass];
                if (dataClassCache != null)
                {
                    var dataField = rPMDocumentAttributesMappingRecord.DataField;
                    if (rPMDocumentAttributesMappingRecord.IsCustom ?? false)
                    {
                        object val = null;
                        var name = documentLine.GetType()?.Name;
                        if (rPMDocumentAttributesMappingRecord.DataClass == name)
                        {
                            val = dataClassCache.GetValueExt(documentLine, dataField);
                        }
                        else
                        {
                            var cur = RetrieveDocumentHeader(currentGraph, documentLine);
                            val = dataClassCache.GetValueExt(cur, dataField);
                        }

                        if (val != null)
                        {
                            var documentAttributeNode = inputDoc.CreateElement("DocumentAttribute");
                            documentAttributeNode.SetAttribute("name", rPMDocumentAttributesMappingRecord.DocumentAttributeName);
                            documentAttributeNode.InnerText = val.ToString();

                            documentAttributesNode.AppendChild(documentAttributeNode);
                        }

                    }
                    else
                    {
                        var val = dataClassCache.GetValue(documentLine, dataField) ?? dataClassCache.GetValue(dataClassCache.Current, dataField);
                        if (val != null)
                        {

                            var documentAttributeNode = inputDoc.CreateElement("DocumentAttribute");
                            documentAttributeNode.SetAttribute("name", rPMDocumentAttributesMappingRecord.DocumentAttributeName);
                            documentAttributeNode.InnerText = val.ToString();

                            documentAttributesNode.AppendChild(documentAttributeNode);
                        }
                    }
                }
            }
            dLineNode.AppendChild(documentAttributesNode);
        }

        /// <summary>
        /// Handle response and insert into input
        /// </summary>
        /// <param name="cache"></param>
        /// <param name="currentGraph"></param>
        /// <param name="outputXML"></param>
        /// <param name="documentLine"></param>
        private decimal ProcessResponse(PXCache cache, PXGraph currentGraph, string outputXML, IBqlTable documentLine, int inventoryID)
        {
            // Existing adjustment rows for this line are removed first, keyed by transaction type,
            // document number and LineNbr, so a reprice never stacks new rows on old ones. The
            // deletion happens even when the body is blank.
            var lineNbr = documentLine.GetPropertyValue<int?>("LineNbr");
            var refNbr = RetrieveRefNbr(currentGraph, documentLine);
            DeleteAdjustmentLines(RetrieveTransactionType(documentLine), refNbr, lineNbr);

            decimal modifiedUnitPrice = 0m;
            
            // A blank body yields 0 after the deletion, leaving the line without adjustments.
            if (!string.IsNullOrWhiteSpace(outputXML))
            {
                var doc = new XmlDocument();
                // Malformed XML throws here; the callers pass no error body.
                doc.LoadXml(outputXML);
                var root = doc.DocumentElement;

                // Only DocumentLine children of the root are read. Each must carry DocumentLineID,
                // since reading the text of a missing child throws.
                var dLines = root.SelectNodes("DocumentLine");
                foreach (XmlNode dl in dLines)
                {
                    var documentLineId = dl.SelectSingleNode("DocumentLineID").InnerText;
                    // The id is parsed as an integer and compared with the nullable LineNbr, so a
                    // line with no LineNbr never matches. If several elements share the id,
                    // adjustments are created for all of them and the last one's price wins.
                    if (!string.IsNullOrWhiteSpace(documentLineId) && int.Parse(documentLineId) == lineNbr)
                    {
                        // Sum of the margin-only adjustment amounts for this line.
                        // CreateAdjustmentLine fills it through the ref argument, and
                        // UpdateLineFields later subtracts it from the price.
                        decimal totalMarginAmount = 0.00m;
                        var priceAdjustments = dl.SelectNodes("PriceAdjustments/PriceAdjustment");
                        if (priceAdjustments != null && priceAdjustments.Count > 0)
                        {
                            foreach (XmlNode priceAdjustment in priceAdjustments)
                            {
                                CreateAdjustmentLine(currentGraph, priceAdjustment, documentLine, ref totalMarginAmount);
                            }
                        }

                        // The line fields are written before the price is parsed for the return
                        // value; both read the same ModifiedUnitPrice text.
                        UpdateLineFields(cache, currentGraph, dl, documentLine, inventoryID, totalMarginAmount);
                        modifiedUnitPrice = decimal.Parse(dl.SelectSingleNode("ModifiedUnitPrice").InnerText, CultureInfo.InvariantCulture);
                    }
                }
                // The cache is marked dirty whenever a body was parsed, even if no element matched
                // this line.
                cache.IsDirty = true;
            }

            return modifiedUnitPrice;
        }

        /// <summary>
        /// create adjustment lines for the current line in the users screen.
        /// </summary>
        /// <param name="currentGraph"></param>
        /// <param name="priceAdjustment"></param>
        /// <param name="documentLine"></param>
        private RPMLineAdjustment CreateAdjustmentLine(PXGraph currentGraph, XmlNode priceAdjustment, IBqlTable documentLine, ref decimal totalMarginAmount)
        {
            // Turns one PriceAdjustment element into an RPMLineAdjustment row. Every child read
            // here must be present, since a missing one throws. A flag is true only for the exact
            // text 1.
            var name = priceAdjustment.SelectSingleNode("PriceAdjustmentName").InnerText;
            var isEditable = priceAdjustment.SelectSingleNode("UserCanEdit").InnerText == "1";
            var affectsMargin = priceAdjustment.SelectSingleNode("AdjustmentAffectsMargins").InnerText == "1";
            var modifiesUnitPrice = priceAdjustment.SelectSingleNode("AdjustmentModifiesUnitPrice").InnerText == "1";
            var trackAdjustments = false;

            decimal? amount = null;

            // The amount is parsed with the invariant culture and the Number style, so -2.50 or
            // 1,000.00 are accepted. Unparsable text leaves the amount unset and out of the margin
            // total. Only amounts that affect margins but do not modify the unit price count.
            // Example: -2 (affects margin only) and 5 (affects and modifies) give a total of -2.
            if (Decimal.TryParse(priceAdjustment.SelectSingleNode("PriceAdjustmentAmount").InnerText, NumberStyles.Number, CultureInfo.InvariantCulture, out var value))
            {
                amount = value;
                if (affectsMargin && !modifiesUnitPrice)
                {
                    totalMarginAmount += amount.Value;
                }
            }

            // Accounts arrive as account|subaccount. Example: 40000|12 gives account 40000 and
            // subaccount 12, while 40000 alone leaves the subaccount empty. Three or more parts
            // also leave it empty, since only exactly two parts set it.
            var debitGL = priceAdjustment.SelectSingleNode("DebitGLAccount").InnerText.Split('|');
            var debitSU = string.Empty;
            var debitAccount = debitGL[0];
            if (debitGL.Count() == 2)
            {
                debitSU = debitGL[1];
            }

            var creditGL = priceAdjustment.SelectSingleNode("CreditGLAccount").InnerText.Split('|');
            var creditSU = string.Empty;
            var creditAccount = creditGL[0];
            if (creditGL.Count() == 2)
            {
                creditSU = creditGL[1];
            }

            int? debitGLAcct = null;
            // Each part is kept only if it parses as an int; otherwise that field is left unset on
            // the new row.
            if (Int32.TryParse(debitAccount, out var debitGLAcctId))
            {
                debitGLAcct = debitGLAcctId;
            }

            int? debitSubaccount = null;
            if (Int32.TryParse(debitSU, out var debitSubaccountId))
            {
                debitSubaccount = debitSubaccountId;
            }

            int? creditGLAcct = null;
            if (Int32.TryParse(creditAccount, out var creditGLAcctId))
            {
                creditGLAcct = creditGLAcctId;
            }

            int? creditSubaccount = null;
            if (Int32.TryParse(creditSU, out var creditSubaccountId))
            {
                creditSubaccount = creditSubaccountId;
            }

            RPMLineAdjustment newAdjustmentLine = new RPMLineAdjustment();

            // Both amount fields start equal, and neither is set when parsing failed.
            if (amount != null)
            {
                newAdjustmentLine.AdjustmentAmount = amount;
                newAdjustmentLine.OriginalAdjustmentAmount = amount;
            }
            newAdjustmentLine.AffectsMargin = affectsMargin;
            // TrackAdjustments becomes true when either the credit or the debit account parsed; a
            // subaccount alone does not set it.
            if (creditGLAcct != null)
            {
                newAdjustmentLine.CreditGLAccountID = creditGLAcct;
                trackAdjustments = true;
            }
            if (creditSubaccount != null)
            {
                newAdjustmentLine.CreditSubaccount = creditSubaccount;
            }
            if (debitGLAcct != null)
            {
                newAdjustmentLine.DebitGLAccountID = debitGLAcct;
                trackAdjustments = true;
            }
            if (debitSubaccount != null)
            {
                newAdjustmentLine.DebitSubaccount = debitSubaccount;
            }
            // RefNbr, TranType and LineNbr are the same keys DeleteAdjustmentLines filters on, so
            // the next reprice of this line removes this row.
            var refNbr = RetrieveRefNbr(currentGraph, documentLine);
            var transactionType = RetrieveTransactionType(documentLine);
            newAdjustmentLine.IsEditable = isEditable;
            newAdjustmentLine.LineNbr = documentLine.GetPropertyValue<int?>("LineNbr");
            newAdjustmentLine.ModifyUnitPrice = modifiesUnitPrice;
            newAdjustmentLine.Name = name;
            newAdjustmentLine.RefNbr = refNbr;
            newAdjustmentLine.TranType = transactionType;
            newAdjustmentLine.TrackAdjustments = trackAdjustments;
            
            // The row goes in through the data view stored in the RPMLineAdjustmentsDataView slot.
            // Its Insert method is found by reflection as one taking exactly an RPMLineAdjustment.
            // If the slot object has no such method, GetMethod gives null and the Invoke call
            // throws. The inserted row is returned, or null when Insert returns another type.
            var dataView = PXContext.GetSlot<object>("RPMLineAdjustmentsDataView");
            var parameters = new object[] { newAdjustmentLine  };
            MethodInfo theMethod = dataView.GetType().GetMethod("Insert", new Type[] { typeof(RPMLineAdjustment) });
            var insertedObject = theMethod.Invoke(dataView, parameters);

            return insertedObject as RPMLineAdjustment;
        }

        /// <summary>
        /// gets the customer price class we need to apparently just for this one adjustment?
        /// </summary>
        /// <param name="documentLine"></param>
        /// <returns></returns>
        private string RetrieveCustomerPriceClass(IBqlTable documentLine)
        {
            // Reads the price class from the RPM extension of the line's runtime type. Matching is
            // by exact type name, so an unlisted type, including a subclass with another name,
            // gives an empty string.
            var customerPriceClass = string.Empty;

            var name = documentLine.GetType()?.Name;
            switch (name)
            {
                case "ARTran":
                    customerPriceClass = PXCache<ARTran>.GetExtension<RPMARTranExtension>((ARTran)documentLine).UsrRPMCustomerPriceClassID;
                    break;
                case "FSAppointmentDet":
                    customerPriceClass = PXCache<FSAppointmentDet>.GetExtension<RPMFSAppointmentDetExtension>((FSAppointmentDet)documentLine).UsrRPMCustomerPriceClassID;
                    break;
                case "FSSODet":
                    customerPriceClass = PXCache<FSSODet>.GetExtension<RPMFSSODetExtension>((FSSODet)documentLine).UsrRPMCustomerPriceClassID;
                    break;
                case "CROpportunityProducts":
                    customerPriceClass = PXCache<CROpportunityProducts>.GetExtension<RPMCROpportunityProductsExtensions>((CROpportunityProducts)documentLine).UsrRPMCustomerPriceClassID;
                    break;
                case "SOLine":
                    customerPriceClass = PXCache<SOLine>.GetExtension<RPMSOLineExtension>((SOLine)documentLine).UsrRPMCustomerPriceClassID;
                    break;
            }

            return customerPriceClass;
        }

        /// <summary>
        /// gets the refnbr for the document line that we can assume is the quote/opportunity quote number in this instance
        /// </summary>
        /// <param name="currentGraph"></param>
        /// <param name="documentLine"></param>
        /// <returns></returns>
        private string RetrieveRefNbr(PXGraph currentGraph, IBqlTable documentLine)
        {
            // Document number used to key adjustment rows: RefNbr for invoice and service lines,
            // OrderNbr for sales orders. For CR products it is the quote number when a CRQuote has
            // the line's QuoteID, and otherwise the OpportunityID of the opportunity whose default
            // quote is that id.
            var pricingDocumentNumber = string.Empty;

            var name = documentLine.GetType()?.Name;
            switch (name)
            {
                case "ARTran":
                case "FSAppointmentDet":
                case "FSSODet":
                    pricingDocumentNumber = documentLine.GetPropertyValue<string>("RefNbr");
                    break;
                case "CROpportunityProducts":
                    var quoteId = documentLine.GetPropertyValue<Guid>("QuoteID");
                    CRQuote cRQuote = PXSelect<CRQuote, Where<CRQuote.quoteID, Equal<Required<CRQuote.quoteID>>>>.Select(currentGraph, quoteId);
                    if (cRQuote != null)
                    {
                        // this is a quote
                        pricingDocumentNumber = cRQuote.QuoteNbr;
                    }
                    else
                    {
                        CROpportunity cROpportunity = PXSelect<CROpportunity, Where<CROpportunity.defQuoteID, Equal<Required<CROpportunity.defQuoteID>>>>.Select(currentGraph, quoteId);
                        // this is an opportunity
                        pricingDocumentNumber = cROpportunity.OpportunityID;
                    }
                    break;
                case "SOLine":
                    pricingDocumentNumber = documentLine.GetPropertyValue<string>("OrderNbr");
                    break;
            }

            return pricingDocumentNumber;
        }

        /// <summary>
        /// Retrieves the transaction type for the line
        /// </summary>
        /// <param name="documentLine"></param>
        /// <returns></returns>
        private string RetrieveTransactionType(IBqlTable documentLine)
        {
            // Transaction type used with the document number as the adjustment key: TranType for
            // invoice and service lines, LineType for CR products, and OrderType for sales orders.
            // Other types give an empty string.
            var TransactionType = string.Empty;

            var name = documentLine.GetType()?.Name;
            switch (name)
            {
                case "ARTran":
                case "FSAppointmentDet":
                case "FSSODet":
                    TransactionType = documentLine.GetPropertyValue<string>("TranType");
                    break;
                case "CROpportunityProducts":
                    TransactionType = documentLine.GetPropertyValue<string>("LineType");
                    break;
                case "SOLine":
                    TransactionType = documentLine.GetPropertyValue<string>("OrderType");
                    break;
            }

            return TransactionType;
        }

        /// <summary>
        /// retrieve the quantity from the current line we are working in.
        /// </summary>
        /// <param name="documentLine"></param>
        /// <returns></returns>
        private decimal? RetrieveLineQuantityAmount(IBqlTable documentLine)
        {
            // Quantity field per line type: Qty, EstimatedQty, Quantity or OrderQty. An unlisted
            // type gives null, which the builders send as an empty Quantity.
            decimal? Qty = null;

            var name = documentLine.GetType()?.Name;
            switch (name)
            {
                case "ARTran":
                    Qty = documentLine.GetPropertyValue<decimal?>("Qty");
                    break;
                case "FSAppointmentDet":
                case "FSSODet":
                    Qty = documentLine.GetPropertyValue<decimal?>("EstimatedQty");
                    break;
                case "CROpportunityProducts":
                    Qty = documentLine.GetPropertyValue<decimal?>("Quantity");
                    break;
                case "SOLine":
                    Qty = documentLine.GetPropertyValue<decimal?>("OrderQty");
                    break;
            }

            return Qty;
        }

        /// <summary>
        /// handles options for the user to select what date from an acumatica screen is sent along to the start date value here.
        /// </summary>
        /// <param name="currentGraph"></param>
        /// <param name="documentLine"></param>
        /// <param name="rPMSetting"></param>
        /// <returns></returns>
        private DateTime? RetrieveDateBasedOnType(PXGraph currentGraph, IBqlTable documentLine, RPMSetting rPMSetting)
        {
            // Date sent to the service, chosen by line type and setting. Invoices use the
            // InvoiceBasisDateID choice, defaulting to DocDate. Appointments use
            // ScheduledDateTimeBegin, or else ExecutionDate. CR products use the quote's
            // DocumentDate, or else the opportunity's CloseDate. Sales orders follow
            // SalesOrderBasisDateID, defaulting to DocDate.
            DateTime? documentDate = null;

            var name = documentLine.GetType()?.Name;
            switch (name)
            {
                case "ARTran":
                    switch (rPMSetting.InvoiceBasisDateID)
                    {
                        case InvoiceBasisDateIDAttribute.InvoiceDate:
                            documentDate = documentLine.GetPropertyValue<DateTime?>("DocDate");
                            break;
                        case InvoiceBasisDateIDAttribute.InvoiceDueDate:
                            documentDate = documentLine.GetPropertyValue<DateTime?>("DueDate");
                            break;
                        case InvoiceBasisDateIDAttribute.DiscountDate:
                            documentDate = documentLine.GetPropertyValue<DateTime?>("DiscDate");
                            break;
                        default:
                            documentDate = documentLine.GetPropertyValue<DateTime?>("DocDate");
                            break;
                    }
                    break;
                case "FSAppointmentDet":
                    switch (rPMSetting.UsrServiceOrderBasisDateID)
                    {
                        case ServiceOrderBasisDateIDAttribute.ScheduledDate:
                            documentDate = documentLine.GetPropertyValue<DateTime?>("ScheduledDateTimeBegin");
                            break;
                        default:
                            documentDate = documentLine.GetPropertyValue<DateTime?>("ExecutionDate");
                            break;
                    }
                    break;
                case "FSSODet":
                    // Every UsrServiceOrderBasisDateID value falls to the default branch, so a
                    // service order line always sends OrderDate.
                    switch (rPMSetting.UsrServiceOrderBasisDateID)
                    {
                        default:
                            documentDate = documentLine.GetPropertyValue<DateTime?>("OrderDate");
                            break;
                    }
                    break;
                case "CROpportunityProducts":
                    var quoteId = documentLine.GetPropertyValue<Guid>("QuoteID");
                    CRQuote cRQuote = PXSelect<CRQuote, Where<CRQuote.quoteID, Equal<Required<CRQuote.quoteID>>>>.Select(currentGraph, quoteId);
                    if (cRQuote != null)
                    {
                        // this is a quote
                        documentDate = cRQuote.DocumentDate;
                    }
                    else
                    {
                        CROpportunity cROpportunity = PXSelect<CROpportunity, Where<CROpportunity.defQuoteID, Equal<Required<CROpportunity.defQuoteID>>>>.Select(currentGraph, quoteId);
                        // this is an opportunity
                        documentDate = cROpportunity.CloseDate;
                    }
                    break;
                case "SOLine":
                    switch (rPMSetting.SalesOrderBasisDateID)
                    {
                        case SalesOrderBasisDateIDAttribute.OrderDate:
                            documentDate = documentLine.GetPropertyValue<DateTime?>("OrderDate");
                            break;
                        case SalesOrderBasisDateIDAttribute.RequestDate:
                            documentDate = documentLine.GetPropertyValue<DateTime?>("RequestDate");
                            break;
                        case SalesOrderBasisDateIDAttribute.DueDate:
                            documentDate = documentLine.GetPropertyValue<DateTime?>("DueDate");
                            break;
                        case SalesOrderBasisDateIDAttribute.InvoiceDate:
                            documentDate = documentLine.GetPropertyValue<DateTime?>("InvoiceDate");
                            break;
                        case SalesOrderBasisDateIDAttribute.ShipDate:
                            documentDate = documentLine.GetPropertyValue<DateTime?>("ShipDate");
                            break;
                        default:
                            documentDate = documentLine.GetPropertyValue<DateTime?>("DocDate");
                            break;
                    }
                    break;
            }

            return documentDate;
        }

        /// <summary>
        /// retrieve the screenID helps retrieve attribute values based on the document type
        /// </summary>
        /// <param name="documentLine"></param>
        /// <returns></returns>
        private string RetrieveScreenID(IBqlTable documentLine)
        {
            // The returned label must equal the ScreenID stored on RPMDocumentAttribute rows for
            // their mappings to apply. Example: an FSSODet line selects rows whose ScreenID is
            // Service Order.
            var screenId = string.Empty;

            var name = documentLine.GetType()?.Name;
            switch (name)
            {
                case "ARTran":
                    screenId = "Invoice";
                    break;
                case "FSAppointmentDet":
                    screenId = "Appointment";
                    break;
                case "FSSODet":
                    screenId = "Service Order";
                    break;
                case "CROpportunityProducts":
                    screenId = "Quote/Opportunity";
                    break;
                case "SOLine":
                    screenId = "Order";
                    break;
            }

            return screenId;
        }

        /// <summary>
        /// retrieve the document header, this is being used to get information needed to fill in header attributes.
        /// </summary>
        /// <param name="currentGraph"></param>
        /// <param name="documentLine"></param>
        /// <returns></returns>
        private IBqlTable RetrieveDocumentHeader(PXGraph currentGraph, IBqlTable documentLine)
        {
            // Header record for custom attribute mappings whose data class is not the line's type:
            // ARInvoice by TranType and RefNbr, FSAppointment or FSServiceOrder by SrvOrdType and
            // RefNbr, CRQuote by QuoteID, SOOrder by OrderType and OrderNbr. Unlike
            // RetrieveRefNbr, there is no opportunity fallback, and a missing record or unlisted
            // type gives null.
            IBqlTable header = null;

            var name = documentLine.GetType()?.Name;
            switch (name)
            {
                case "ARTran":
                    var refNbr = documentLine.GetPropertyValue<string>("RefNbr");
                    var invoice = (ARInvoice)PXSelect<ARInvoice, Where<ARInvoice.docType, Equal<Required<ARTran.tranType>>, And<ARInvoice.refNbr, Equal<Required<ARTran.refNbr>>>>>.Select(currentGraph, documentLine.GetPropertyValue<string>("TranType"), refNbr);
                    header = invoice;
                    break;
                case "FSAppointmentDet":
                    var refNbrLine = documentLine.GetPropertyValue<string>("RefNbr");
                    FSAppointment fSAppointment = PXSelect<FSAppointment, Where<FSAppointment.srvOrdType, Equal<Required<FSAppointmentDet.srvOrdType>>, And<FSAppointment.refNbr, Equal<Required<FSAppointmentDet.refNbr>>>>>.Select(currentGraph, documentLine.GetPropertyValue<string>("SrvOrdType"), refNbrLine);
                    header = fSAppointment;
                    break;
                case "FSSODet":
                    var orderNbrLine = documentLine.GetPropertyValue<string>("RefNbr");
                    FSServiceOrder fSServiceOrder = PXSelect<FSServiceOrder, Where<FSServiceOrder.srvOrdType, Equal<Required<FSSODet.srvOrdType>>, And<FSServiceOrder.refNbr, Equal<Required<FSSODet.refNbr>>>>>.Select(currentGraph, documentLine.GetPropertyValue<string>("SrvOrdType"), orderNbrLine);
                    header = fSServiceOrder;
                    break;
                case "CROpportunityProducts":
                    var quoteId = documentLine.GetPropertyValue<Guid>("QuoteID");
                    CRQuote cRQuote = PXSelect<CRQuote, Where<CRQuote.quoteID, Equal<Required<CROpportunityProducts.quoteID>>>>.Select(currentGraph, quoteId);
                    header = cRQuote;
                    break;
                case "SOLine":
                    var orderNbr = documentLine.GetPropertyValue<string>("OrderNbr");
                    var sOOrder = (SOOrder)PXSelect<SOOrder, Where<SOOrder.orderType, Equal<Required<SOLine.orderType>>, And<SOOrder.orderNbr, Equal<Required<SOLine.orderNbr>>>>>.Select(currentGraph, documentLine.GetPropertyValue<string>("OrderType"), orderNbr);
                    header = sOOrder;
                    break;
            }

            return header;
        }

        /// <summary>
        /// Update the current line object with the proper data as needed.
        /// </summary>
        /// <param name="cache"></param>
        /// <param name="documentLineNode"></param>
        /// <param name="documentLine"></param>
        private void UpdateLineFields(PXCache cache, PXGraph currentGraph, XmlNode documentLineNode, IBqlTable documentLine, int inventoryID, decimal totalMarginAmount)
        {
            // Reads ModifiedUnitPrice, PriceScheduleID, PriceWasFound and PricingDiagnosticRunID
            // from the matched element. All four must be present, and the price and run id must
            // parse, or this throws.
            var newPrice = decimal.Parse(documentLineNode.SelectSingleNode("ModifiedUnitPrice").InnerText, CultureInfo.InvariantCulture);
            var PriceGroupId = documentLineNode.SelectSingleNode("PriceScheduleID").InnerText;
            var priceWasFound = documentLineNode.SelectSingleNode("PriceWasFound").InnerText == "1";
            var diagnosticsID = Int32.Parse(documentLineNode.SelectSingleNode("PricingDiagnosticRunID").InnerText);

            // Cost is the LastCost of the first INItemCost row found for the item, or 0 when there
            // is none.
            INItemCost inventoryCost = PXSelect<INItemCost, Where<INItemCost.inventoryID, Equal<Required<ARTran.inventoryID>>>>.Select(currentGraph, inventoryID);
            decimal marginPct = 0m;
            decimal lastCost = inventoryCost?.LastCost ?? 0.00m;
            // The margin base is the service price less the margin-only adjustments. The percent
            // is the margin of that base over last cost, as a fraction. Example: price 100, margin
            // adjustments 10 and last cost 60 give a base of 90 and (90 − 60) / 90 ≈ 0.3333.
            decimal marginsCalc = newPrice - totalMarginAmount;
            // A zero base leaves the percent at 0 instead of dividing by zero, for example price
            // 50 with 50 of margin adjustments.
            if (marginsCalc != 0.00m)
            {
                marginPct = (marginsCalc - lastCost) / marginsCalc;
            }

            // A blank schedule id is stored as null rather than as whitespace.
            if (string.IsNullOrWhiteSpace(PriceGroupId))
            {
                PriceGroupId = null;
            }

            //now do the UI specific updates since we are done with the base calc from the method above
            if (!priceWasFound)
            {
                // When no price was found, only a warning is attached to the price-found field.
                // None of the extension fields are written, so values from an earlier pricing
                // remain, while ProcessResponse still returns this element's ModifiedUnitPrice.
                cache.RaiseExceptionHandling<RPMSOLineExtension.usrRPMIsPriceFound>(documentLine, false,
                    new PXSetPropertyException(documentLine, "RPM was unable to find a price with the values inputted", PXErrorLevel.Warning));
            }
            else
            {
                // set the extension fields
                cache.SetValueExt<RPMSOLineExtension.usrRPMModifiedUnitPrice>(documentLine, newPrice);
                // The fields are set with SetValueExt, so their field events run. They are
                // addressed through the SOLine extension's field classes whatever the line type.
                cache.SetValueExt<RPMSOLineExtension.usrRPMCustomerPriceClassID>(documentLine, PriceGroupId);
                cache.SetValueExt<RPMSOLineExtension.usrRPMDiagnosticsID>(documentLine, diagnosticsID);
                cache.SetValueExt<RPMSOLineExtension.usrRPMIsPriceFound>(documentLine, priceWasFound);
                cache.SetValueExt<RPMSOLineExtension.usrRPMUnitPriceMarginCalculation>(documentLine, marginsCalc);
                cache.SetValueExt<RPMSOLineExtension.usrRPMMarginPercent>(documentLine, marginPct);
                cache.SetValueExt<RPMSOLineExtension.usrRPMItemCost>(documentLine, lastCost);
                    
                cache.IsDirty = true;
            }
        }

        private void ClearOutRPMLineValues(PXCache cache, IBqlTable documentLine)
        {
            // Resets the RPM figures on a sales order line and clears ManualPrice. The line is
            // cast to SOLine, so any other line type throws. The values are written straight onto
            // the extension and then again through SetValueExt. ManualPrice is set with SetValue,
            // which raises no field events.
            PXCache<SOLine>.GetExtension<RPMSOLineExtension>((SOLine)documentLine).UsrRPMModifiedUnitPrice = null;
            PXCache<SOLine>.GetExtension<RPMSOLineExtension>((SOLine)documentLine).UsrRPMCustomerPriceClassID = null;
            PXCache<SOLine>.GetExtension<RPMSOLineExtension>((SOLine)documentLine).UsrRPMDiagnosticsID = null;
            PXCache<SOLine>.GetExtension<RPMSOLineExtension>((SOLine)documentLine).UsrRPMIsPriceFound = null;
            PXCache<SOLine>.GetExtension<RPMSOLineExtension>((SOLine)documentLine).UsrRPMUnitPriceMarginCalculation = null;
            PXCache<SOLine>.GetExtension<RPMSOLineExtension>((SOLine)documentLine).UsrRPMMarginPercent = null;
            PXCache<SOLine>.GetExtension<RPMSOLineExtension>((SOLine)documentLine).UsrRPMItemCost = null;
            cache.SetValue<SOLine.manualPrice>(documentLine, false);

            cache.SetValueExt<RPMSOLineExtension.usrRPMModifiedUnitPrice>(documentLine, null);
            cache.SetValueExt<RPMSOLineExtension.usrRPMCustomerPriceClassID>(documentLine, null);
            cache.SetValueExt<RPMSOLineExtension.usrRPMDiagnosticsID>(documentLine, null);
            cache.SetValueExt<RPMSOLineExtension.usrRPMIsPriceFound>(documentLine, null);
            cache.SetValueExt<RPMSOLineExtension.usrRPMUnitPriceMarginCalculation>(documentLine, null);
            cache.SetValueExt<RPMSOLineExtension.usrRPMMarginPercent>(documentLine, null);
            cache.SetValueExt<RPMSOLineExtension.usrRPMItemCost>(documentLine, null);

            cache.IsDirty = true;
        }

        private void DeleteAdjustmentLines(string tranType, string refNbr, int? lineNumber)
        {
            // Removes every stored adjustment row for one document line through the view in the
            // RPMLineAdjustmentsDataView slot, calling its Delete method by reflection. Nothing is
            // deleted when the line number is null or the document number is blank.
            var dataView = PXContext.GetSlot<object>("RPMLineAdjustmentsDataView");
            if (lineNumber != null && !string.IsNullOrWhiteSpace(refNbr))
            {
                var currentGraph = PXContext.GetSlot<PXGraph>("RPMCurrentGraph");
                // The rows are selected through the graph in the RPMCurrentGraph slot and must
                // match type, number and line exactly.
                var RPMLineAdjustmentRecords = PXSelect<RPMLineAdjustment, Where<RPMLineAdjustment.tranType, Equal<Required<RPMLineAdjustment.tranType>>, And<RPMLineAdjustment.refNbr, Equal<Required<RPMLineAdjustment.refNbr>>, And<RPMLineAdjustment.lineNbr, Equal<Required<RPMLineAdjustment.lineNbr>>>>>>.Select(currentGraph, tranType, refNbr, lineNumber);
                foreach (RPMLineAdjustment rPMLineAdjustmentRecord in RPMLineAdjustmentRecords)
                {
                    var parameters = new object[] { rPMLineAdjustmentRecord };
                    MethodInfo theMethod = dataView.GetType().GetMethod("Delete", new Type[] { typeof(RPMLineAdjustment) });
                    theMethod.Invoke(dataView, parameters);
                }
            }
        }

        /// <summary>
        /// Update error messages for the UI to handle in the filter tab
        /// </summary>
        /// <param name="type"></param>
        /// <param name="message"></param>
        public void SetErrorMessageSlot(string type, string message)
        {
            // Appends a message to the pending text and sets the level: Error once either the
            // pending or the new level is Error, otherwise Warning. Each AppendLine adds a line
            // break, so the text begins with an empty line when nothing was pending. Example:
            // pending (Warning, A) plus (Error, B) gives level Error with A and B on separate
            // lines, and a later Warning keeps Error.
            StringBuilder msg = new StringBuilder();
            msg.AppendLine(_errHandling.Item2);
            msg.AppendLine(message);

            if (_errHandling.Item1 == "Error" || type == "Error")
            {
                type = "Error";
            }
            else
            {
                type = "Warning";
            }

            _errHandling = (type, msg.ToString());
        }
    }
}
