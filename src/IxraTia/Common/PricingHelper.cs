using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Objects.CN.Common.Extensions;
using PX.Objects.AR;
using PX.Objects.CR;
using PX.Objects.FS;
using PX.Objects.IN;
using PX.Objects.SO;
using IxraTia.DACs;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Xml;
using System.Xml.Linq;

namespace IxraTia.Common
{
    /// <summary>
    /// Static helpers that build one pricing request (a "Document" root with one "DocumentLine" per
    /// line) and turn the pricing service reply into a price preview popup.
    /// </summary>
    public class PricingHelper
    {
        /// <summary>
        /// Method to add line and many other names to the document.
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
        /// <param name="price"></param>
        /// <param name="inputDoc"></param>
        public static void AddDocumentLineFriendlyNames(PXGraph currentGraph, RPMSetting rPMSetting,
            IBqlTable documentLine, string custPriceClass,
            int? customerID, int? inventoryID, int? siteID,
            string curyID, decimal? quantity, string uOM, decimal price,
            ref XmlDocument inputDoc)
        {
            // The caller must already have created the "Document" root element; if it is absent,
            // SelectSingleNode returns null and the AppendChild below throws.
            XmlNode document = inputDoc.SelectSingleNode("Document");
            // The line element is attached to the document before its children are built, so any
            // early return must detach it again or an empty DocumentLine is sent.
            XmlNode inputDocLine = inputDoc.CreateElement("DocumentLine");
            document.AppendChild(inputDocLine);

            //Add the Document Line ID. LineNBR, TransactionID, CartLineNBR
            XmlNode inputDocLineDLineID = inputDoc.CreateElement("DocumentLineID");
            inputDocLineDLineID.InnerText = documentLine.GetPropertyValue<int?>(Constants.PropLineNbr).ToString();
            inputDocLine.AppendChild(inputDocLineDLineID);

            //Add the price schedule ID. Usually the customer price class, warehouse  
            XmlNode inputDocLinePriceScheduleID = inputDoc.CreateElement("PriceScheduleID");
            // A pricing mode that matches none of these cases leaves PriceScheduleID empty but
            // still sends the line.
            switch (rPMSetting.PricingModeID)
            {
                case PricingModeIDAttribute.Customer:
                    inputDocLinePriceScheduleID.InnerText = string.Empty;
                    break;
                case PricingModeIDAttribute.CustomerPriceClass:
                    if (string.IsNullOrEmpty(custPriceClass))
                    {
                        // In customer price class mode a line with no price class is dropped from
                        // the request entirely, not sent with an empty schedule. The rest of the
                        // document is left unchanged.
                        document.RemoveChild(inputDocLine);
                        return;
                    }
                    else
                    {
                        inputDocLinePriceScheduleID.InnerText = custPriceClass;
                    }
                    break;
                case PricingModeIDAttribute.Warehouse:
                    // Warehouse mode still sends the price class value here, not the site, so the
                    // schedule depends on what the caller passes in.
                    inputDocLinePriceScheduleID.InnerText = custPriceClass;
                    break;
            }
            inputDocLine.AppendChild(inputDocLinePriceScheduleID);

            //Add the customer id number.
            //Eg AR000006
            Customer customer = PXSelect<Customer, Where<Customer.bAccountID,
                                                    Equal<Required<Customer.bAccountID>>>>
                                .Select(currentGraph, customerID);
            XmlNode inputDocLineCustomerID= inputDoc.CreateElement("CustomerNumber");
            // With no Customer row for customerID (or no customerID), an empty number is sent.
            inputDocLineCustomerID.InnerText = customer?.AcctCD ?? string.Empty;
            inputDocLine.AppendChild(inputDocLineCustomerID);

            //Add the item number. 
            //Eg AAA00002
            InventoryItem inventoryItem = PXSelect<InventoryItem, Where<InventoryItem.inventoryID,
                                                                Equal<Required<SOLine.inventoryID>>>>
                                .Select(currentGraph, inventoryID);
            XmlNode inputDocLineInventoryID = inputDoc.CreateElement("ItemNumber");
            inputDocLineInventoryID.InnerText = inventoryItem?.InventoryCD ?? string.Empty;
            inputDocLine.AppendChild(inputDocLineInventoryID);

            //Add the Location/Warehouse hoping it is a warehouse
            //Eg. NHY
            XmlNode inputDocLineSiteID = inputDoc.CreateElement("LocationID");
            // This is the numeric site key as text, not the warehouse code shown in the example
            // above.
            inputDocLineSiteID.InnerText = siteID?.ToString() ?? string.Empty;
            inputDocLine.AppendChild(inputDocLineSiteID);

            //Add the UOM/Stocking Unit
            //Eg. LB 
            XmlNode inputDocLineUOM = inputDoc.CreateElement("UofMName");
            inputDocLineUOM.InnerText = uOM ?? string.Empty;
            inputDocLine.AppendChild(inputDocLineUOM);

            //Add the line Quantity
            //Eg. 5.0000
            XmlNode inputDocLineQuantity = inputDoc.CreateElement("Quantity");
            // Numbers and dates are written in the invariant culture, whatever the server's locale.
            inputDocLineQuantity.InnerText = quantity?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            inputDocLine.AppendChild(inputDocLineQuantity);

            //Add the line Currency ID
            //Eg. USD
            XmlNode inputDocLineCuryID = inputDoc.CreateElement("CurrencyAlphaCode");
            inputDocLineCuryID.InnerText = curyID ?? string.Empty;
            inputDocLine.AppendChild(inputDocLineCuryID);

            //Add the line calculation date
            //Eg. 7/11/2019 1:27:44 PM
            DateTime? date = RetrieveDateBasedOnType(currentGraph, documentLine, rPMSetting);
            XmlNode inputDocLineDate = inputDoc.CreateElement("Date");
            // A missing date gives an empty element. A present date uses the invariant culture's
            // general format, as in the example above.
            inputDocLineDate.InnerText = date?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            inputDocLine.AppendChild(inputDocLineDate);

            //Add the unit Price
            XmlNode inputDocLineUnitPrice = inputDoc.CreateElement("OriginatingUnitPrice");
            // price is non-nullable, so this always has a value. A zero price is sent as "0".
            inputDocLineUnitPrice.InnerText = price.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            inputDocLine.AppendChild(inputDocLineUnitPrice);

            //Add the rest of the spec related attributes
            XmlNode inputDocLineAttributes = inputDoc.CreateElement("DocumentAttributes");

            // The attribute setup rows are keyed by this display name, not by a real screen ID. A
            // line type with no match gives an empty string, so it matches only setup rows with an
            // empty screen ID.
            var documentScreenID = RetrieveScreenID(documentLine);
            var attributes =
                PXSelect<RPMDocumentAttribute,
                    Where<RPMDocumentAttribute.screenID, Equal<Required<RPMDocumentAttribute.screenID>>>>
                    .Select(currentGraph, documentScreenID);

            foreach (RPMDocumentAttribute attribute in attributes)
            {
                //Get the main DAC entry associated with the attribute from the view user has initiated
                var cache = currentGraph.Caches[attribute.DataClass];
                if (cache != null)
                {
                    //Add the attribute to the Document Lines XML
                    var fieldToRetrieve = attribute.DataField;
                    // Custom attributes are read with GetValueExt, so the value sent is the
                    // cache's display value rather than the raw field.
                    if (attribute.IsCustom == true)
                    {
                        object valueToSerialize = null;
                        //Check if the attribute exists on the screen's corresponding line DAC.
                        if (attribute.DataClass == documentLine.GetType().Name)
                        {
                            // The attribute lives on the line DAC itself, so it is read straight
                            // from this line.
                            valueToSerialize = cache.GetValueExt(documentLine, fieldToRetrieve);
                        }
                        //Check if the attribute exists on the screen's corresponding header DAC
                        else
                        {
                            // Any other DAC is treated as the document header and is found again
                            // for each custom attribute. This costs one query per attribute per
                            // line.
                            IBqlTable documentHeader = RetrieveDocumentHeader(currentGraph, documentLine);
                            valueToSerialize = cache.GetValueExt(documentHeader, fieldToRetrieve);
                        }
                        //Set the attribute to the XML Document only if it has a value
                        if (valueToSerialize != null)
                        {
                            var sAttributeValue = valueToSerialize.ToString();
                            XmlElement inputDocLineAttribute = inputDoc.CreateElement("DocumentAttribute");
                            inputDocLineAttribute.SetAttribute("name", attribute.DocumentAttributeName);
                            inputDocLineAttribute.InnerText = sAttributeValue;
                            inputDocLineAttributes.AppendChild(inputDocLineAttribute);
                        }
                    }
                    else
                    {
                        //Retrieve value either from document line or document header
                        object valueToSerialize = cache.GetValue(documentLine, fieldToRetrieve) ?? cache.GetValue(cache.Current, fieldToRetrieve);
                        //Set the attribute to the XML Document only if it has a value
                        if (valueToSerialize != null)
                        {
                            var sAttributeValue = valueToSerialize.ToString();
                            XmlElement inputDocLineAttribute = inputDoc.CreateElement("DocumentAttribute");
                            inputDocLineAttribute.SetAttribute("name", attribute.DocumentAttributeName);
                            inputDocLineAttribute.InnerText = sAttributeValue;
                            inputDocLineAttributes.AppendChild(inputDocLineAttribute);
                        }
                    }
                }
            }
            // DocumentAttributes is always appended last, even when it is empty, so every kept
            // line has the same element order.
            inputDocLine.AppendChild(inputDocLineAttributes);
        }

        /// <summary>
        /// Method to add line and many other names to the document.
        /// </summary>
        /// <param name="currentGraph"></param>
        /// <param name="rPMSetting"></param>
        /// <param name="documentLine"></param>
        /// <param name="customerPriceClass"></param>
        /// <param name="curyID"></param>
        /// <param name="customerID"></param>
        /// <param name="price"></param>
        /// <param name="inputDoc"></param>
        public static void AddDocumentLine(PXGraph currentGraph, RPMSetting rPMSetting,
            IBqlTable documentLine, string curyID, decimal price,
            int? customerID, ref XmlDocument inputDoc,
            string customerPriceClass = null)
        {
            XmlNode document = inputDoc.SelectSingleNode("Document");
            XmlNode inputDocLine = inputDoc.CreateElement("DocumentLine");
            document.AppendChild(inputDocLine);

            //Add the Document Line ID. LineNBR, TransactionID, CartLineNBR
            XmlNode inputDocLineDLineID = inputDoc.CreateElement("DocumentLineID");
            inputDocLineDLineID.InnerText = documentLine.GetPropertyValue<int?>(Constants.PropLineNbr).ToString();
            inputDocLine.AppendChild(inputDocLineDLineID);

            //Add the price schedule ID. Usually the customer price class, warehouse  
            XmlNode inputDocLinePriceScheduleID = inputDoc.CreateElement("PriceScheduleID");
            // An explicit price class from the caller wins. Otherwise it is read from the line's
            // extension. An unsupported line type yields an empty string, which drops the line in
            // price class mode.
            string custPriceClass = customerPriceClass ?? RetrieveCustomerPriceClass(documentLine);
            switch (rPMSetting.PricingModeID)
            {
                case PricingModeIDAttribute.Customer:
                    inputDocLinePriceScheduleID.InnerText = string.Empty;
                    break;
                case PricingModeIDAttribute.CustomerPriceClass:
                    if (string.IsNullOrEmpty(custPriceClass))
                    {
                        document.RemoveChild(inputDocLine);
                        return;
                    }
                    else
                    {
                        inputDocLinePriceScheduleID.InnerText = custPriceClass;
                    }
                    break;
                case PricingModeIDAttribute.Warehouse:
                    inputDocLinePriceScheduleID.InnerText = custPriceClass;
                    break;
            }
            inputDocLine.AppendChild(inputDocLinePriceScheduleID);

            //Add the customer id Number.
            XmlNode inputDocLineCustomerID = inputDoc.CreateElement("CustomerID");
            inputDocLineCustomerID.InnerText = customerID?.ToString() ?? string.Empty;
            inputDocLine.AppendChild(inputDocLineCustomerID);

            //Add the item id Number.
            int? inventoryID = documentLine.GetPropertyValue<int?>(Constants.PropInventoryID);
            XmlNode inputDocLineInventoryID = inputDoc.CreateElement("ItemID");
            inputDocLineInventoryID.InnerText = inventoryID?.ToString() ?? string.Empty;
            inputDocLine.AppendChild(inputDocLineInventoryID);

            //Add the Location/Warehouse ID
            int? siteID = documentLine.GetPropertyValue<int?>(Constants.PropSiteID);
            XmlNode inputDocLineSiteID = inputDoc.CreateElement("LocationID");
            inputDocLineSiteID.InnerText = siteID?.ToString() ?? string.Empty;
            inputDocLine.AppendChild(inputDocLineSiteID);

            //Add the UOM ID
            var uom = documentLine.GetPropertyValue<string>(Constants.PropUOM);

            // UofMID is the RecordID of the item's unit conversion whose from-unit is the line's
            // UOM. If no conversion row exists for that pair, an empty element is sent.
            INUnit inventoryUnit = PXSelect<INUnit,
                                Where<INUnit.inventoryID, Equal<Required<SOLine.inventoryID>>,
                                    And<Where<INUnit.fromUnit, Equal<Required<SOLine.uOM>>>>>>
                                .Select(currentGraph, inventoryID, uom);

            XmlNode inputDocLineUOMID = inputDoc.CreateElement("UofMID");
            inputDocLineUOMID.InnerText = inventoryUnit?.RecordID?.ToString() ?? string.Empty;
            inputDocLine.AppendChild(inputDocLineUOMID);

            //Add the line Quantity
            decimal? quantity = RetrieveLineQuantityAmount(documentLine);
            XmlNode inputDocLineQuantity = inputDoc.CreateElement("Quantity");
            inputDocLineQuantity.InnerText = quantity?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            inputDocLine.AppendChild(inputDocLineQuantity);

            //Add the line Currency ID
            XmlNode inputDocLineCuryID = inputDoc.CreateElement("CurrencyID");
            inputDocLineCuryID.InnerText = curyID ?? string.Empty;
            inputDocLine.AppendChild(inputDocLineCuryID);

            //Add the line calculation date
            DateTime? date = RetrieveDateBasedOnType(currentGraph, documentLine, rPMSetting);
            XmlNode inputDocLineDate = inputDoc.CreateElement("Date");
            inputDocLineDate.InnerText = date?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            inputDocLine.AppendChild(inputDocLineDate);

            //Add the unit Price
            XmlNode inputDocLineUnitPrice = inputDoc.CreateElement("OriginatingUnitPrice");
            inputDocLineUnitPrice.InnerText = price.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            inputDocLine.AppendChild(inputDocLineUnitPrice);

            //Add the rest of the spec related attributes
            XmlNode inputDocLineAttributes = inputDoc.CreateElement("DocumentAttributes");

            var documentScreenID = RetrieveScreenID(documentLine);
            var attributes =
                PXSelect<RPMDocumentAttribute,
                    Where<RPMDocumentAttribute.screenID, Equal<Required<RPMDocumentAttribute.screenID>>>>
                    .Select(currentGraph, documentScreenID);
            foreach (RPMDocumentAttribute attribute in attributes)
            {
                //Get the main DAC entry associated with the attribute from the view user has initiated
                var cache = currentGraph.Caches[attribute.DataClass];
                if (cache != null)
                {
                    //Add the attribute to the Document Lines XML
                    var fieldToRetrieve = attribute.DataField;
                    if (attribute.IsCustom == true)
                    {
                        object valueToSerialize = null;
                        //Check if the attribute exists on the screen's corresponding line DAC.
                        if (attribute.DataClass == documentLine.GetType().Name)
                        {
                            valueToSerialize = cache.GetValueExt(documentLine, fieldToRetrieve);
                        }
                        //Check if the attribute exists on the screen's corresponding header DAC
                        else
                        {
                            IBqlTable documentHeader = RetrieveDocumentHeader(currentGraph, documentLine);
                            valueToSerialize = cache.GetValueExt(documentHeader, fieldToRetrieve);
                        }
                        //Set the attribute to the XML Document only if it has a value
                        if (valueToSerialize != null)
                        {
                            var sAttributeValue = valueToSerialize.ToString();
                            XmlElement inputDocLineAttribute = inputDoc.CreateElement("DocumentAttribute");
                            inputDocLineAttribute.SetAttribute("name", attribute.DocumentAttributeName);
                            inputDocLineAttribute.InnerText = sAttributeValue;
                            inputDocLineAttributes.AppendChild(inputDocLineAttribute);
                        }
                    }
                    else
                    {
                        //Retrieve value either from document line or document header
                        object valueToSerialize = cache.GetValue(documentLine, fieldToRetrieve) ?? cache.GetValue(cache.Current, fieldToRetrieve);
                        // The shared branch below works the same way as in
                        // AddDocumentLineFriendlyNames: built-in fields come from the line, then
                        // from the cache's Current record.
                        //Set the attribute to the XML Document only if it has a value
                        if (valueToSerialize != null)
                        {
                            var sAttributeValue = valueToSerialize.ToString();
                            XmlElement inputDocLineAttribute = inputDoc.CreateElement("DocumentAttribute");
                            inputDocLineAttribute.SetAttribute("name", attribute.DocumentAttributeName);
                            inputDocLineAttribute.InnerText = sAttributeValue;
                            inputDocLineAttributes.AppendChild(inputDocLineAttribute);
                        }
                    }
                }
            }

            inputDocLine.AppendChild(inputDocLineAttributes);
        }

        /// <summary>
        /// Retrieves the document line's customer price class.
        /// </summary>
        /// <param name="documentLine"></param>
        /// <returns></returns>
        private static string RetrieveCustomerPriceClass(IBqlTable documentLine)
        {
            var customerPriceClass = string.Empty;
            var linesType = documentLine.GetType();

            // The switch matches on the runtime class name, so a subclass of one of these DACs
            // with a different name falls through.
            switch (linesType.Name)
            {
                case nameof(ARTran):
                    var arTranExt = ((ARTran)documentLine).GetExtension<RPMARTranExtension>();
                    customerPriceClass = arTranExt.UsrRPMCustomerPriceClassID;
                    break;

                case nameof(FSAppointmentDet):
                    var appointmentDetExt = ((FSAppointmentDet)documentLine).GetExtension<RPMFSAppointmentDetExtension>();
                    customerPriceClass = appointmentDetExt.UsrRPMCustomerPriceClassID;
                    break;

                case nameof(FSSODet):
                    var soDetExt = ((FSSODet)documentLine).GetExtension<RPMFSSODetExtension>();
                    customerPriceClass = soDetExt.UsrRPMCustomerPriceClassID;
                    break;

                case nameof(CROpportunityProducts):
                    var productExt = ((CROpportunityProducts)documentLine).GetExtension<RPMCROpportunityProductsExtensions>();
                    customerPriceClass = productExt.UsrRPMCustomerPriceClassID;
                    break;

                case nameof(SOLine):
                    var soLineExt = ((SOLine)documentLine).GetExtension<RPMSOLineExtension>();
                    customerPriceClass = soLineExt.UsrRPMCustomerPriceClassID;
                    break;
            }

            return customerPriceClass;
        }

        /// <summary>
        /// Retrieves the Calculation Date depending on the specification of the screen which is invoking pricing. 
        /// DateBasedOnType. Eg. on SO it is DocDate, RequestDate, DueDate, InvoiceDate, ShipDate based on the specification.
        /// </summary>
        /// <param name="currentGraph"></param>
        /// <param name="documentLine"></param>
        /// <returns></returns>
        private static DateTime? RetrieveDateBasedOnType(PXGraph currentGraph, IBqlTable documentLine, RPMSetting rPMSetting)
        {
            DateTime? date = null;

            var linesType = documentLine.GetType();

            //Eg. public class ARTran : PX.Data.IBqlTable
            switch (linesType.Name)
            {
                case nameof(ARTran):
                    switch(rPMSetting.InvoiceBasisDateID)
                    {
                        case InvoiceBasisDateIDAttribute.InvoiceDate:
                            date = documentLine.GetPropertyValue<DateTime?>(Constants.PropDocDate);
                            break;
                        case InvoiceBasisDateIDAttribute.InvoiceDueDate:
                            date = documentLine.GetPropertyValue<DateTime?>(Constants.PropDueDate);
                            break;
                        case InvoiceBasisDateIDAttribute.DiscountDate:
                            date = documentLine.GetPropertyValue<DateTime?>(Constants.PropDiscountDate);
                            break;
                        default:
                            date = documentLine.GetPropertyValue<DateTime?>(Constants.PropDocDate);
                            break;
                    }
                    break;
                //Eg.public class FSAppointmentDet: IBqlTable, ISortOrder
                case nameof(FSAppointmentDet):
                    switch (rPMSetting.UsrServiceOrderBasisDateID)
                    {
                        case ServiceOrderBasisDateIDAttribute.ExecutionDate:
                            date = documentLine.GetPropertyValue<DateTime?>(Constants.PropExecutionDate);
                            break;
                        case ServiceOrderBasisDateIDAttribute.ScheduledDate:
                            date = documentLine.GetPropertyValue<DateTime?>(Constants.PropScheduledDateTimeBegin);
                            break;
                        default:
                            date = documentLine.GetPropertyValue<DateTime?>(Constants.PropExecutionDate);
                            break;
                    }
                    break;
                //Eg.public class FSSODet : IBqlTable, ISortOrder
                case nameof(FSSODet):
                    // Service order lines always use the order date, whatever basis is configured.
                    switch (rPMSetting.UsrServiceOrderBasisDateID)
                    {
                        default:
                            date = documentLine.GetPropertyValue<DateTime?>(Constants.PropOrderDate);
                            break;
                    }
                    break;
                case nameof(CROpportunityProducts):
                    Guid quoteId = documentLine.GetPropertyValue<Guid>(Constants.PropQuoteID);
                    CRQuote quote = PXSelect<CRQuote, Where<CRQuote.quoteID,
                                                    Equal<Required<CRQuote.quoteID>>>>.Select(currentGraph, quoteId);
                    // A matching quote means the line came from a quote. Otherwise the line's
                    // QuoteID is looked up as an opportunity's default quote, and that
                    // opportunity's close date is used.
                    if (quote != null) // The pricing is initiated from a quote's screen
                        date = quote.DocumentDate;
                    else //The pricing is initiated from an opportunity's screen
                    {
                        CROpportunity opportunity = PXSelect<CROpportunity, Where<CROpportunity.defQuoteID,
                                                        Equal<Required<CROpportunity.defQuoteID>>>>.Select(currentGraph, quoteId);
                        // If no opportunity has this default quote either (a document not saved
                        // yet), no date is sent.
                        date = opportunity?.CloseDate;
                    }
                    break;
                case nameof(SOLine):
                    switch(rPMSetting.SalesOrderBasisDateID)
                    {
                        case SalesOrderBasisDateIDAttribute.OrderDate:
                            date = documentLine.GetPropertyValue<DateTime?>(Constants.PropOrderDate);
                            break;
                        case SalesOrderBasisDateIDAttribute.RequestDate:
                            date = documentLine.GetPropertyValue<DateTime?>(Constants.PropRequestDate);
                            break;
                        case SalesOrderBasisDateIDAttribute.DueDate:
                            date = documentLine.GetPropertyValue<DateTime?>(Constants.PropDueDate);
                            break;
                        case SalesOrderBasisDateIDAttribute.InvoiceDate:
                            date = documentLine.GetPropertyValue<DateTime?>(Constants.PropInvoiceDate);
                            break;
                        case SalesOrderBasisDateIDAttribute.ShipDate:
                            date = documentLine.GetPropertyValue<DateTime?>(Constants.PropShippedDate);
                            break;
                        default:
                            date = documentLine.GetPropertyValue<DateTime?>(Constants.PropLineDate);
                            break;
                    }
                   break;
            }
            return date;
        }
        
        /// <summary>
        /// Rerieves the document header for the specific screen which is invoking the pricing based on the document line for the specific screen.
        //// For eg. on screen AR302000 the header is ARInvoice and the line which reference it is ARTran.
        /// </summary>
        /// <param name="currentGraph"></param>
        /// <param name="documentLine"></param>
        /// <returns></returns>
         private static IBqlTable RetrieveDocumentHeader(PXGraph currentGraph, IBqlTable documentLine)
        {
            IBqlTable documentHeader = null;

            var linesType = documentLine.GetType();
            switch (linesType.Name)
            {
                case nameof(ARTran):
                    var invoiceNumberAR = documentLine.GetPropertyValue<string>(Constants.PropRefNbr);
                    ARInvoice invoice = PXSelect<ARInvoice, Where<ARInvoice.docType, Equal<Required<ARTran.tranType>>,
                                                        And<ARInvoice.refNbr, Equal<Required<ARTran.refNbr>>>>>
                                                        .Select(currentGraph, documentLine.GetPropertyValue<string>("TranType"), invoiceNumberAR);
                    documentHeader = invoice;
                    break;

                case nameof(FSAppointmentDet):
                    var appointmentNbr = documentLine.GetPropertyValue<string>(Constants.PropRefNbr);
                    FSAppointment appointment = PXSelect<FSAppointment, Where<FSAppointment.srvOrdType, Equal<Required<FSAppointmentDet.srvOrdType>>,
                                                        And<FSAppointment.refNbr, Equal<Required<FSAppointmentDet.refNbr>>>>>
                                                        .Select(currentGraph, documentLine.GetPropertyValue<string>("SrvOrdType"), appointmentNbr);
                    documentHeader = appointment;
                    break;

                case nameof(FSSODet):
                    var serviceOrderNbr = documentLine.GetPropertyValue<string>(Constants.PropRefNbr);
                    FSServiceOrder serviceOrder = PXSelect<FSServiceOrder, Where<FSServiceOrder.srvOrdType, Equal<Required<FSSODet.srvOrdType>>,
                                                        And<FSServiceOrder.refNbr, Equal<Required<FSSODet.refNbr>>>>>
                                                        .Select(currentGraph, documentLine.GetPropertyValue<string>("SrvOrdType"), serviceOrderNbr);
                    documentHeader = serviceOrder;
                    break;

                case nameof(CROpportunityProducts):
                    Guid quoteId = documentLine.GetPropertyValue<Guid>(Constants.PropQuoteID);
                    CRQuote quote = PXSelect<CRQuote, Where<CRQuote.quoteID,
                                                    Equal<Required<CROpportunityProducts.quoteID>>>>.Select(currentGraph, quoteId);
                    // This is null when the line belongs to an opportunity and not to a quote,
                    // because only CRQuote is looked up.
                    documentHeader = quote; //Could be either from a quote or an opportunity screen
                    break;

                case nameof(SOLine):
                    var orderNbr = documentLine.GetPropertyValue<string>(Constants.PropOrderNbr);
                    SOOrder salesOrder = PXSelect<SOOrder, Where<SOOrder.orderType, Equal<Required<SOLine.orderType>>,
                                                        And<SOOrder.orderNbr, Equal<Required<SOLine.orderNbr>>>>>
                                                        .Select(currentGraph, documentLine.GetPropertyValue<string>("OrderType"), orderNbr);
                    documentHeader = salesOrder;
                    break;
            }
            return documentHeader;
        }
        
        /// <summary>
        /// Retrieves the Qty linear amount field of the DAC which has a reference to composite DocumentLine.
        /// </summary>
        /// <param name="documentLine"></param>
        /// <returns></returns>
        private static decimal? RetrieveLineQuantityAmount(IBqlTable documentLine)
        {
            decimal? quantity = null;

            var linesType = documentLine.GetType();
            switch (linesType.Name)
            {
                case nameof(ARTran):
                    quantity = documentLine.GetPropertyValue<decimal?>("Qty");
                    break;
                case nameof(FSAppointmentDet):
                case nameof(FSSODet):
                    quantity = documentLine.GetPropertyValue<decimal?>("EstimatedQty");
                    break;
                case nameof(CROpportunityProducts):
                    quantity = documentLine.GetPropertyValue<decimal?>("Quantity");
                    break;
                case nameof(SOLine):
                    quantity = documentLine.GetPropertyValue<decimal?>("OrderQty");
                    break;
            }
            return quantity;
        }
        
        /// <summary>
        /// Retrieves the document line's screen/form ID based on the DAC which the line references.
        /// </summary>
        /// <param name="documentLine"></param>
        /// <returns></returns>
        private static string RetrieveScreenID(IBqlTable documentLine)
        {
            string documentScreenID = string.Empty;
            var linesType = documentLine.GetType();
            switch (linesType.Name)
            {
                case nameof(ARTran):
                    documentScreenID = "Invoice";
                    break;
                case nameof(FSAppointmentDet):
                    documentScreenID = "Appointment";
                    break;
                case nameof(FSSODet):
                    documentScreenID = "Service Order";
                    break;
                case nameof(CROpportunityProducts):
                    documentScreenID = "Quote/Opportunity";
                    break;
                case nameof(SOLine):
                    documentScreenID = "Order";
                    break;
            }

            return documentScreenID;
        }

        /// <summary>
        /// Calls the Price Preview service which the suite provides.
        /// </summary>
        /// <param name="rPMSetting"></param>
        /// <param name="inputDoc"></param>
        public static void CallPricePreview(RPMSetting rPMSetting, XmlDocument inputDoc)
        {
            // The whole document is sent as one string with no XML declaration.
            string inputString = inputDoc.OuterXml;

            //Call the service.
            HttpResponseMessage httpResponseMessage = RPMWebServicesHelper.CallPricePreviewService(inputString, rPMSetting);

            //Capture the result from the service.
            string response = httpResponseMessage.Content.ReadAsStringAsync().Result;

            //Actual call succesfull or failed.
            if (httpResponseMessage.IsSuccessStatusCode == true)
            {
                //Parse and sort the output.
                XDocument xDocument = XDocument.Parse(response);
                // Lines are shown sorted by schedule name; a missing name sorts as empty, that is
                // first. The service's own DocumentLineID is not used as the key.
                List<XElement> documentLines = xDocument.Descendants("DocumentLine")
                                                        .OrderBy(dl => (string)dl.Element("PriceScheduleName") ?? string.Empty)
                                                        .ToList();
                //Get a new Price Preview graph.
                RPMPricePreviewInq rPMPricePreviewInq = PXGraph.CreateInstance<RPMPricePreviewInq>();

                //Insert input objects to the graph.
                List <RPMDocumentLine> rPMDocumentLines = new List<RPMDocumentLine>();
                // Preview line ids are given in sorted order starting at 1. Each adjustment is
                // linked to its line through this same number.
                int nextLineNumber = 1;
                foreach (XElement dl in documentLines)
                {
                    var dynamicChoice = dl.Element("DynamicChoice")?.Value;
                    var priceScheduleName = dl.Element("PriceScheduleName")?.Value;
                    var rank = dl.Element("Rank")?.Value; ;
                    var docLineId = dl.Element("DocumentLineID")?.Value;
                    var priceScheduleId = dl.Element("PriceScheduleID")?.Value;
                    var modifiedUnitPrice = dl.Element("ModifiedUnitPrice")?.Value;
                    var priceWasFound = dl.Element("PriceWasFound")?.Value;
                    var priceDiagnosticRunId = dl.Element("PricingDiagnosticRunID")?.Value;
                    var statusCode = dl.Element("StatusCode")?.Value;
                    var errorMessage = dl.Element("ErrorMessage")?.Value;

                    // Decimals are parsed in the invariant culture. A number field that is present
                    // but malformed throws and ends the preview.
                    rPMDocumentLines.Add(new RPMDocumentLine
                    {
                        Id = nextLineNumber,
                        DynamicChoice = CustomBoolParse(dynamicChoice),
                        PriceScheduleName = priceScheduleName,
                        Rank = string.IsNullOrEmpty(rank) ? (int?)null : int.Parse(rank),
                        PriceScheduleID = priceScheduleId,
                        ModifiedUnitPrice = string.IsNullOrEmpty(modifiedUnitPrice) ? (decimal?)null : decimal.Parse(modifiedUnitPrice, CultureInfo.InvariantCulture),
                        PriceWasFound = CustomBoolParse(priceWasFound),
                        PricingDiagnosticRunID = string.IsNullOrEmpty(priceDiagnosticRunId) ? (int?)null : int.Parse(priceDiagnosticRunId),
                        StatusCode = string.IsNullOrEmpty(statusCode) ? (int?)null : int.Parse(statusCode),
                        ErrorMessage = errorMessage,
                    });

                    var priceAdjustmentNodes = dl.Element("PriceAdjustments")?.Elements("PriceAdjustment");  
                    var pricingAdjustmentExists = false;
                    if (priceAdjustmentNodes != null)
                    {
                        foreach (XElement pa in priceAdjustmentNodes)
                        {
                            pricingAdjustmentExists = true;
                            var pricingAdjustmentName = pa.Element("PriceAdjustmentName")?.Value;
                            var pricingAdjustmentAmount = pa.Element("PriceAdjustmentAmount")?.Value;
                            var pricingAdjustmentDebitGLAccount = pa.Element("DebitGLAccount")?.Value;
                            var pricingAdjustmentCreditGLAccount = pa.Element("CreditGLAccount")?.Value;
                            var pricingAdjustmentUserCanEdit = pa.Element("UserCanEdit")?.Value;
                            var pricingAdjustmentAffectsMargins = pa.Element("AdjustmentAffectsMargins")?.Value;
                            var pricingAdjustmentModifyUnitPrice = pa.Element("AdjustmentModifiesUnitPrice")?.Value;

                            var pricingAdjustment = new RPMLineAdjustment
                            {
                                AdjustmentAmount = string.IsNullOrEmpty(pricingAdjustmentAmount) ? (decimal?)null : decimal.Parse(pricingAdjustmentAmount, CultureInfo.InvariantCulture),
                                AffectsMargin = CustomBoolParse(pricingAdjustmentAffectsMargins),
                                IsEditable = CustomBoolParse(pricingAdjustmentUserCanEdit),
                                LineNbr = nextLineNumber,
                                ModifyUnitPrice = CustomBoolParse(pricingAdjustmentModifyUnitPrice),
                                Name = pricingAdjustmentName,
                                RefNbr = "PRICEPREVIEW",
                                TranType = "PRICEPREVIEW"
                            };

                            // Adjustments go into the graph as they are read, before their lines
                            // are inserted in bulk below.
                            rPMPricePreviewInq.RPMLineAdjustments.Insert(pricingAdjustment);
                        }
                    }

                    // The flag is set on the line just added above. It tells the screen whether
                    // this line has at least one adjustment.
                    rPMDocumentLines[rPMDocumentLines.Count - 1].PriceAdjustments = pricingAdjustmentExists;
                    nextLineNumber++;
                }
                //Insert the lines into the graph view.
                rPMPricePreviewInq.RPMDocumentLines.Cache.InsertAll(rPMDocumentLines);

                //Redirect.
                var redirect = new PXRedirectRequiredException(rPMPricePreviewInq, "Price Preview")
                {
                    Mode = PXBaseRedirectException.WindowMode.Popup
                };

                // In Acumatica, throwing PXRedirectRequiredException is how the popup is opened.
                // Code placed after this point never runs.
                throw redirect;
            }
            else
            {
                // Service failures surface to the user as the parsed error text.
                throw new PXException(RPMFormHelper.HandleJsonError(response));
            }
        }

        /// <summary>
        /// Lenient boolean parse: "true" and "1" mean true, "false" and "0" mean false, case and
        /// surrounding space are ignored. Anything else, including empty input, gives null rather
        /// than an error.
        /// </summary>
        private static bool? CustomBoolParse(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            value = value.Trim().ToLower();

            if (value == "true" || value == "1")
            {
                return true;
            }

            if (value == "false" || value == "0")
            {
                return false;
            }

            return null;
        }
    }
}
