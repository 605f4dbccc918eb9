/*
 * Sends rows from a data-sync export scenario to an external replication web service as JSON,
 * through the IPXSYProvider interface. Export checks the current branch's RPMSetting, then cuts
 * the table into batches of up to 1000 rows. For each batch, BuildJsonBody looks up each row's key
 * in the database and serializes the matches, and Export posts the result to
 * WebServiceURL/api/RPMReplication?EntityType=<object>. When a batch gets a success status, its
 * rows are reported through the callback. RPMItem is different: BuildJsonBody posts
 * unit-of-measure schedules, units and items itself through CallImportWebService, and returns the
 * outcome to Export in the shared IsSuccessResponse field. RPMSyncQueue rows skip BuildJsonBody
 * and go through CleanUpErroredSyncQueues, which posts each matching queue entry and deletes it
 * locally on success.
 */
using PX.Api;
using PX.Data;
using PX.DataSync;
using PX.Objects;
using PX.Objects.FS;
using PX.Objects.GL;
using PX.Objects.IN;
using PX.Objects.SO;
using IxraTia.Common;
using IxraTia.DACs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using static IxraTia.DataProviders.ExportObjects;
using PX.Objects.AR;
using PX.Objects.CS;
using Currency = PX.Objects.CM.Currency;

namespace IxraTia.DataProviders
{
    /// <summary>   
    ///  The provider of Export in RPM Replication Scenarios that reported error codes
    /// </summary>
    public class RPMExportProvider : IPXSYProvider
    {
        protected const string MsgId = "MsgId";

        string IPXSYProvider.DefaultFileExtension => ".json";

        string IPXSYProvider.ProviderName => "Alrovan Provider";

        //This flag needs to be set as we are not exporting the complete successful rows but the successful rows
        //within a large batch. If any error occurs during the export, this flags is not set and we later export
        //the remaining successful rows once again using the last error reporting 
        private bool IsSuccessResponse = false; 

        //Builds the json object which contains the values entered for each columns of the screen.
        private string BuildJsonBody(string objectName, PXSYTable table, PXGraph graph)
        {
            // Stays empty for RPMItem, which posts its own calls and never assigns it, and for any
            // object name without a case, so those names return an empty string.
            var objectToExport = string.Empty;

            // In each case below, a row whose key matches no database record is skipped without an
            // error, so the JSON array can hold fewer entries than the batch has rows.
            switch (objectName)
            {
                #region RPMCurrency
                case "RPMCurrency":
                    var currencies = new List<CurrencyExport>();

                    foreach (var row in table)
                    {
                        string Description, CuryID, ERPID;
                        
                        // The first column is the single mapped field "Currency ID" that
                        // GetSchemaFields declares for this object.
                        var CurCD = row[0];

                        // Returns the first currency with this ID, or null when none matches.
                        Currency Cur = PXSelectBase<Currency, PXSelect<Currency, 
                            Where<Currency.curyID, Equal<Required<Currency.curyID>>>>.Config>.Select(graph, CurCD);

                        if (Cur != null)
                        {
                            Description = Cur.Description;
                            CuryID = Cur.CuryID;
                            // The currency code serves as both AlphaCode and ERPID; for example,
                            // "USD" is sent twice, with the description as Name.
                            ERPID = Cur.CuryID;

                            var currency = new CurrencyExport
                            {
                                Name = Description,
                                AlphaCode = CuryID,
                                ERPID = ERPID
                            };

                            currencies.Add(currency);
                        }
                    }

                    // Produces a JSON array; a batch with no matching currencies serializes to
                    // "[]".
                    objectToExport = JsonConvert.SerializeObject(currencies);
                    break;
                #endregion
                #region RPMCustomer
                case "RPMCustomer":
                    var customers = new List<CustomerExport>();

                    foreach (var row in table)
                    {
                        string Name, Number, ERPID;

                        // The key is the customer's account code, taken from the mapped "Customer
                        // ID" column.
                        var cusCD = row[0];

                        Customer cus = PXSelectBase<Customer, PXSelect<Customer,
                            Where<Customer.acctCD, Equal<Required<Customer.acctCD>>>>.Config>.Select(graph, cusCD);


                        if (cus != null)
                        {
                            Name = cus.AcctName;
                            Number = cus.AcctCD;
                            // ERPID is the numeric internal BAccountID as text, while Number keeps
                            // the readable account code the row was keyed by.
                            ERPID = cus.BAccountID.ToString();

                            var customer = new CustomerExport
                            {
                                Name = Name,
                                Number = Number,
                                ERPID = ERPID
                            };

                            customers.Add(customer);
                        }
                    }

                    objectToExport = JsonConvert.SerializeObject(customers);
                    break;
                #endregion
                #region RPMCustomerAttributeValue
                case "RPMCustomerAttributeValue":
                    var customerAttributes = new List<CustomerAttributeValueExport>();
                    // Columns are found by header text, which must match the names GetSchemaFields
                    // declares for this object exactly.
                    var valueIndex = table.Columns.IndexOf("Value");
                    var attrNameIndex = table.Columns.IndexOf("Customer Attribute Name");
                    foreach (var row in table)
                    {
                        // Rows without an attribute name are skipped before any database lookup.
                        if (row[attrNameIndex] != null)
                        {
                            string cusERPID, Value, cusAttrName;

                            var cusCD = row[0];

                            Customer cus = PXSelectBase<Customer, PXSelect<Customer,
                                Where<Customer.acctCD, Equal<Required<Customer.acctCD>>>>.Config>.Select(graph, cusCD);                            

                            if (cus != null)
                            {
                                cusERPID = cus.BAccountID.ToString();
                                // A missing value is sent as an empty string, not null, so the
                                // JSON always has a Value.
                                Value = row[valueIndex] ?? string.Empty;
                                cusAttrName = row[attrNameIndex];

                                var customerAttribute = new CustomerAttributeValueExport
                                {
                                    CustomerERPID = cusERPID,
                                    CustomerAttributeName = cusAttrName,
                                    Value = Value
                                };

                                customerAttributes.Add(customerAttribute);
                            }
                        }
                    }

                    objectToExport = JsonConvert.SerializeObject(customerAttributes);
                    break;
                #endregion

                #region RPMGLAccount
                case "RPMGLAccount":
                    var gLAccounts = new List<GLAccountExport>();

                    foreach (var row in table)
                    {
                        string Name, Number, ERPID;

                        // One column holds either an account key or a subaccount key, as its
                        // schema label "Account ID Or Sub. ID" says, and the same value is used
                        // for both lookups below.
                        var AcctCD = row[0];

                        Account account = PXSelectBase<Account, PXSelect<Account,
                            Where<Account.accountID, Equal<Required<Account.accountID>>>>.Config>.Select(graph, AcctCD);

                        Sub subaccount = PXSelectBase<Sub, PXSelect<Sub,
                            Where<Sub.subID, Equal<Required<Sub.subID>>>>.Config>.Select(graph, AcctCD);

                        // With the subaccount feature on, exported GL accounts are
                        // account/subaccount pairs; with it off, they are bare accounts.
                        var subAccountInstalled = PXAccess.FeatureInstalled<FeaturesSet.subAccount>();

                        // An account counts as a match only when its code, ID and description are
                        // all present; otherwise the subaccount branch below is tried.
                        if (account != null && !string.IsNullOrWhiteSpace(account.AccountCD) && account.AccountID != null && !string.IsNullOrWhiteSpace(account.Description))
                        {
                            if (subAccountInstalled)
                            {
                                // Reads every subaccount in the table, so one matched account
                                // expands into one entry per subaccount that has a code, ID and
                                // description.
                                var subAccounts = PXSelectBase<Sub, PXSelect<Sub>.Config>.Select(graph);
                                foreach (Sub sub in subAccounts)
                                {
                                    if (sub != null && !string.IsNullOrWhiteSpace(sub.SubCD) && sub.SubID != null && !string.IsNullOrWhiteSpace(sub.Description))
                                    {
                                        // Pairs are joined with "|"; for example, AccountID 10 and
                                        // SubID 467 give ERPID "10|467". The Name joins the two
                                        // descriptions with " | ", spaces included.
                                        ERPID = account.AccountID + "|" + sub.SubID;
                                      
                                        Number = account.AccountCD + "|" + sub.SubCD;

                                        Name = account.Description + " | " + sub.Description;

                                        var gLAccount = new GLAccountExport
                                        {
                                            Name = Name,
                                            Number = Number,
                                            ERPID = ERPID
                                        };

                                        gLAccounts.Add(gLAccount);
                                    }
                                }
                            }
                            else
                            {
                                // Without subaccounts, the entry carries the account's own ID,
                                // code and description.
                                ERPID = account.AccountID.ToString();
                                Number = account.AccountCD;
                                Name = account.Description;

                                var gLAccount = new GLAccountExport
                                {
                                    Name = Name,
                                    Number = Number,
                                    ERPID = ERPID
                                };

                                gLAccounts.Add(gLAccount);
                            }
                        }
                        else if (subaccount != null && subAccountInstalled && !string.IsNullOrWhiteSpace(subaccount.SubCD) && subaccount.SubID != null && !string.IsNullOrWhiteSpace(subaccount.Description))
                        {
                            // The key matched a subaccount rather than a valid account. This
                            // branch runs only with subaccounts enabled, and it pairs that
                            // subaccount with every valid account.
                            var accounts = PXSelectBase<Account, PXSelect<Account>.Config>.Select(graph);

                            foreach (Account acct in accounts)
                            {
                                if (acct != null && !string.IsNullOrWhiteSpace(acct.AccountCD) && acct.AccountID != null && !string.IsNullOrWhiteSpace(acct.Description))
                                {
                                    ERPID = acct.AccountID + "|" + subaccount.SubID;

                                    Number = acct.AccountCD + "|" + subaccount.SubCD;

                                    Name = acct.Description + " | " + subaccount.Description;

                                    var gLAccount = new GLAccountExport
                                    {
                                        Name = Name,
                                        Number = Number,
                                        ERPID = ERPID
                                    };

                                    gLAccounts.Add(gLAccount);
                                }
                            }
                        }
                    }

                    objectToExport = JsonConvert.SerializeObject(gLAccounts);
                    break;
                #endregion

                #region RPMHistoricalSales
                case "RPMHistoricalSales":
                    var historicalSales = new List<HistoricalSalesExport>();
                    // Each index depends on the header text matching the field names declared for
                    // RPMHistoricalSales in GetSchemaFields.
                    var indexERPID = table.Columns.IndexOf("ERP ID");
                    var indexDocNumber = table.Columns.IndexOf("Document Number");
                    var indexDocLineNumber = table.Columns.IndexOf("Document Line Number");
                    var indexCusERPID = table.Columns.IndexOf("Customer ID");
                    var indexItemERPID = table.Columns.IndexOf("Inventory ID");
                    var indexQtyInBase = table.Columns.IndexOf("Quantity");
                    var indexEPrice = table.Columns.IndexOf("Extended Unit Price");
                    var indexDateSold = table.Columns.IndexOf("Date Sold");
                    
                    foreach (var row in table)
                    {
                        // A row is used if any one of these columns has a value. ERP ID is not
                        // checked, so a row with only an ERP ID is skipped.
                        if (row[indexDocNumber] != null || row[indexDocLineNumber] != null || row[indexCusERPID] != null
                            || row[indexItemERPID] != null || row[indexQtyInBase] != null || row[indexEPrice] != null || row[indexDateSold] != null)
                        {
                            decimal qtyInBase, extendedPriceAmount;
                            DateTime dateSold;
                            string ERPID;

                            // A failed parse leaves 0 or DateTime.MinValue, so an unreadable
                            // quantity, price or date is sent as that default instead of dropping
                            // the row.
                            Decimal.TryParse(row[indexQtyInBase], out qtyInBase);
                            Decimal.TryParse(row[indexEPrice], out extendedPriceAmount);                            
                            DateTime.TryParse(row[indexDateSold], out dateSold);
                            // The ?? applies after the concatenation. When ERP ID is empty,
                            // document number "SO0001" and line "2" give ERPID "SO0001 2".
                            ERPID = row[indexERPID] ?? row[indexDocNumber] + " " + row[indexDocLineNumber];

                            InventoryItem item = PXSelectBase<InventoryItem, PXSelect<InventoryItem,
                                Where<InventoryItem.inventoryCD, Equal<Required<InventoryItem.inventoryCD>>>>.Config>.Select(graph, row[indexItemERPID]);

                            // The customer column may hold the internal account ID; if no customer
                            // has that ID, the same value is retried as an account code below.
                            Customer customer = PXSelectBase<Customer, PXSelect<Customer,
                                Where<Customer.bAccountID, Equal<Required<Customer.bAccountID>>>>.Config>.Select(graph, row[indexCusERPID]);

                            if (customer == null)
                            {
                                customer = PXSelectBase<Customer, PXSelect<Customer,
                                    Where<Customer.acctCD, Equal<Required<Customer.acctCD>>>>.Config>.Select(graph, row[indexCusERPID]);
                            }

                            // Sales for an unknown customer or item are dropped from the batch
                            // without an error.
                            if (customer != null && item != null)
                            {
                                // Customer and item are sent by their internal numeric IDs,
                                // whatever form the row used to find them.
                                var historicalSale = new HistoricalSalesExport
                                {
                                    ERPID = ERPID,
                                    DocReference = row[indexDocNumber],
                                    DocLineReference = row[indexDocLineNumber],
                                    CustomerERPID = customer.BAccountID.ToString(),
                                    ItemERPID = item.InventoryID.ToString(),
                                    QuantityInBase = qtyInBase,
                                    ExtendedPriceAmount = extendedPriceAmount,
                                    DateSold = dateSold
                                };

                                historicalSales.Add(historicalSale);
                            }
                        }
                    }

                    objectToExport = JsonConvert.SerializeObject(historicalSales);
                    break;

                #endregion

                #region RPMItem
                case "RPMItem":                    
                    // Three lists are filled per batch: one schedule per item, one unit entry per
                    // INUnit conversion row, and the items themselves.
                    var items = new List<ExportObjects.ItemExport>();
                    var UofMs = new List<ExportObjects.UofMExport>();
                    var UofMSchedules = new List< ExportObjects.UofMScheduleExport>();

                    foreach (var row in table)
                    {
                        InventoryItem InvtItem = PXSelectBase<InventoryItem, PXSelect<InventoryItem,
                            Where<InventoryItem.inventoryCD, Equal<Required<InventoryItem.inventoryCD>>>>.Config>.Select(graph, row[0]);

                        if (InvtItem != null)
                        {
                            var ItemNumber = InvtItem.InventoryCD;
                            var ItemERPID = InvtItem.InventoryID.ToString();

                            // Each item gets its own UofM schedule keyed by its InventoryID, and
                            // both the item and its units point to it by that ID.
                            UofMSchedules.Add(new UofMScheduleExport
                            {
                                Name = ItemNumber,
                                ERPID = ItemERPID
                            });

                            // Selects every unit conversion record stored for this inventory item,
                            // base unit included.
                            var units = PXSelectBase<INUnit, PXSelect<INUnit,
                                Where<INUnit.inventoryID, Equal<Required<InventoryItem.inventoryID>>>>.Config>.Select(graph, InvtItem.InventoryID);
                            foreach (INUnit invtUnit in units)
                            {
                                // The defaults describe the base unit: quantity 1 and IsBase false
                                // until the check below sets it.
                                var QtyInBase = 1.0M;
                                var IsBase = false;
                                var UofMScheduleERPID = InvtItem.InventoryID.ToString();
                                var ERPID = invtUnit.RecordID.ToString();
                                var Name = invtUnit.FromUnit;
                                // The base unit is flagged as base and keeps a quantity of 1.
                                if (invtUnit.FromUnit == InvtItem.BaseUnit)
                                { IsBase = true; }
                                else
                                {
                                    // "M" means one unit equals UnitRate base units, so BOX with
                                    // rate 12 gives 12. "D" divides, so rate 4 gives 0.25. A null
                                    // rate falls back to 1.
                                    if (invtUnit.UnitMultDiv == "M")
                                        { QtyInBase = invtUnit.UnitRate ?? 1.0M; }
                                    else if (invtUnit.UnitMultDiv == "D")
                                        { QtyInBase = 1 / invtUnit.UnitRate ?? 1.0M; }
                                }

                                // Flags and quantities go out as text, so IsBase becomes "True" or
                                // "False" and the decimal uses the current culture's format.
                                UofMs.Add(new UofMExport
                                {
                                    Name = Name,
                                    UnitOfMeasureScheduleERPID = UofMScheduleERPID,
                                    IsBase = IsBase.ToString(),
                                    QuantityInBase = QtyInBase.ToString(),
                                    ERPID = ERPID
                                });
                            }

                            var ERPId = InvtItem.InventoryID.ToString();
                            // The inventory code stands in for a missing description as Name,
                            // while Description itself may stay null.
                            var itemName = InvtItem.Descr ?? InvtItem.InventoryCD;
                            var Description = InvtItem.Descr;
                            var UofMScheduleERPId = InvtItem.InventoryID.ToString();
                            
                            // When the optional second column "Inventory Number - Optional" has a
                            // value, it replaces the inventory code as the item number.
                            items.Add(new ExportObjects.ItemExport
                            {
                                Name = itemName,
                                Number = row[1] ?? InvtItem.InventoryCD,
                                Description = Description,
                                UofMScheduleERPID = UofMScheduleERPId,
                                ERPID = ERPId
                            });
                        }
                    }

                    //Calling Item export service along with the UOM schedule and UOM export services
                    //if it is only for Items or Items data with UOM schedule and UOM data then
                    //3 batches (or API calls) will be achieved for each data
                    if(UofMSchedules.Count > 0)
                    {
                        // Schedules are posted first because units and items refer to them; if
                        // this call fails, neither units nor items are posted.
                        var uofMScheduleSetup = JsonConvert.SerializeObject(UofMSchedules);
                        HttpResponseMessage ScheduleResponseMsg = CallImportWebService("RPMUofMSchedule", uofMScheduleSetup);
                        if (ScheduleResponseMsg.IsSuccessStatusCode)
                        {                            
                            if (UofMs.Count > 0)
                            {
                                var uofMSetup = JsonConvert.SerializeObject(UofMs);
                                // If the unit post fails, the method returns early with the flag
                                // false, so items are not sent and Export does not report the
                                // batch.
                                HttpResponseMessage UofMResponseMsg = CallImportWebService("RPMUofM", uofMSetup);
                                if (!UofMResponseMsg.IsSuccessStatusCode)
                                {
                                    IsSuccessResponse = false;
                                    return objectToExport;
                                }
                            }
                            if (items.Count > 0)
                            {
                                var itemsSetup = JsonConvert.SerializeObject(items);
                                // Only the item post decides the flag's final value, which Export
                                // reads because it skips its own post for RPMItem.
                                HttpResponseMessage ItemResponse = CallImportWebService(objectName, itemsSetup);
                                if (ItemResponse.IsSuccessStatusCode)
                                {
                                    IsSuccessResponse = ItemResponse.IsSuccessStatusCode;
                                }
                                else { IsSuccessResponse = false; }
                            }
                        }
                        else
                        {
                            IsSuccessResponse = false;
                        }
                    }
                    // objectToExport is never set in this case, so the empty string goes back to
                    // Export, which does not post it.
                    break;
                #endregion

                #region RPMItemCurrency
                case "RPMItemCurrency":
                    // A known company name selects that Company row; otherwise the first Company
                    // row is used. Every entry below is priced in this row's base currency.
                    var company = PXAccess.GetCompanyName();
                    Company baseCompany;
                    if (!string.IsNullOrWhiteSpace(company))
                    {
                        baseCompany = PXSelectBase<Company, PXSelect<Company,
                            Where<Company.companyCD, Equal<Required<Company.companyCD>>>>.Config>.Select(graph, company);
                    }
                    else
                    {
                        baseCompany = PXSelectBase<Company, PXSelect<Company>.Config>.Select(graph);
                    }
                    // Amounts are read per row and then scaled for each unit of the item.
                    var listPriceAmountIndex = table.Columns.IndexOf("List Price Amount");
                    var costAmountIndex = table.Columns.IndexOf("Cost Amount");
                    var itemCurrencies = new List<ExportObjects.ItemCurrencyExport>();

                    foreach (var row in table)
                    {
                        InventoryItem invtItem = PXSelectBase<InventoryItem, PXSelect<InventoryItem,
                                Where<InventoryItem.inventoryCD, Equal<Required<InventoryItem.inventoryCD>>>>.Config>.Select(graph, row[0]);

                        // Rows of an unknown item are dropped from the batch without an error.
                        if (invtItem == null)
                            continue;

                        // Produces one price entry per unit conversion record of the item, all
                        // sharing the row's amounts.
                        var units = PXSelectBase<INUnit, PXSelect<INUnit,
                            Where<INUnit.inventoryID, Equal<Required<InventoryItem.inventoryID>>>>.Config>.Select(graph, invtItem.InventoryID);
                        foreach (INUnit invtUnit in units)
                        {
                            // Base-unit entries keep a factor of 1, so their amounts are sent as
                            // entered.
                            var conversionFactor = 1.0M;
                            var itemERPID = invtItem.InventoryID.ToString();
                            var unitOfMeasureERPID = invtUnit.RecordID.ToString();
                            var currencyERPID = baseCompany.BaseCuryID;
                            var costAmount = 0.0M;
                            var listPriceAmount = 0.0M;
                            if (invtUnit.FromUnit != invtItem.BaseUnit)
                            {
                                // Amounts are taken as per-base-unit values. Cost 2.50 with "M"
                                // rate 12 becomes 30.00 for that unit, and with "D" rate 4 it
                                // becomes 0.625; a "D" rate of zero keeps the factor 1.
                                if (invtUnit.UnitMultDiv == "M")
                                {
                                    conversionFactor = invtUnit.UnitRate ?? 1.0M;
                                }
                                else if (invtUnit.UnitMultDiv == "D" && invtUnit.UnitRate != 0)
                                {
                                    conversionFactor = 1 / invtUnit.UnitRate ?? 1.0M;
                                }
                            }

                            // An empty or unreadable cost becomes 0, and the entry is still sent.
                            if (!Decimal.TryParse(row[costAmountIndex], out costAmount))
                            {
                                costAmount = 0.0M;
                            }
                            costAmount = costAmount * conversionFactor;
                            // List price follows the same parse-or-zero rule and the same unit
                            // factor as cost.
                            if (!Decimal.TryParse(row[listPriceAmountIndex], out listPriceAmount))
                            {
                                listPriceAmount = 0.0M;
                            }
                            listPriceAmount = listPriceAmount * conversionFactor;

                            itemCurrencies.Add(new ExportObjects.ItemCurrencyExport
                            {
                                ItemERPID = itemERPID,
                                UnitOfMeasureERPID = unitOfMeasureERPID,
                                CurrencyERPID = currencyERPID,
                                CostAmount = costAmount.ToString(),
                                ListPriceAmount = listPriceAmount.ToString()
                            });
                        }
                    }

                    objectToExport = JsonConvert.SerializeObject(itemCurrencies);
                    break;
                #endregion

                #region RPMItemAttributeValue
                case "RPMItemAttributeValue":
                    var itemAttributes = new List<ExportObjects.ItemAttributeValueExport>();
                    var valueItemIndex = table.Columns.IndexOf("Value");
                    var ItemattrNameIndex = table.Columns.IndexOf("Item Attribute Name");
                    foreach (var row in table)
                    {
                        // As with customer attributes, rows without an attribute name are skipped,
                        // and a missing value is sent as an empty string.
                        if (row[ItemattrNameIndex] != null)
                        {
                            string itemERPID, ItemValue, invtAttrName;

                            var itemCD = row[0];

                            InventoryItem item = PXSelectBase<InventoryItem, PXSelect<InventoryItem,
                                Where<InventoryItem.inventoryCD, Equal<Required<InventoryItem.inventoryCD>>>>.Config>.Select(graph, itemCD);

                            if (item != null)
                            {
                                // The item is sent by its internal InventoryID, not the inventory
                                // code the row was keyed by.
                                itemERPID = item.InventoryID.ToString();
                                invtAttrName = row[ItemattrNameIndex];
                                ItemValue = row[valueItemIndex] ?? string.Empty;

                                itemAttributes.Add(new ExportObjects.ItemAttributeValueExport
                                {
                                    ItemERPID = itemERPID,
                                    ItemAttributeName = invtAttrName,
                                    Value = ItemValue
                                });
                            }
                        }
                    }
                    objectToExport = JsonConvert.SerializeObject(itemAttributes);
                    break;
                #endregion

                #region RPMLocation
                case "RPMLocation":
                    var locations = new List<LocationExport>();
                    foreach (var row in table)
                    {
                        string ERPID, Name;

                        // The key is the warehouse code from the mapped "Warehouse ID" column.
                        var siteCD = row[0];

                        INSite site = PXSelectBase<INSite, PXSelect<INSite,
                            Where<INSite.siteCD, Equal<Required<INSite.siteCD>>>>.Config>.Select(graph, siteCD);


                        if (site != null)
                        {
                            // ERPID is the numeric SiteID, and Name is the warehouse code rather
                            // than a description.
                            ERPID = site.SiteID.ToString();
                            Name = site.SiteCD;

                            var location = new LocationExport
                            {
                                ERPID = ERPID,
                                Name = Name
                            };

                            locations.Add(location);
                        }

                    }

                    objectToExport = JsonConvert.SerializeObject(locations);
                    break;
                #endregion
                #region RPMPriceSchedule
                case "RPMPriceSchedule":
                    var priceSchedules = new List<ExportObjects.PriceScheduleExport>();
                    foreach (var row in table)
                    {
                        var priceClassID = row[0];

                        ARPriceClass priceClass = PXSelectBase<ARPriceClass, PXSelect<ARPriceClass,
                            Where<ARPriceClass.priceClassID, Equal<Required<ARPriceClass.priceClassID>>>>.Config>.Select(graph, priceClassID);

                        if (priceClass != null)
                        {
                            // The price class code itself is the ERPID, and its description is the
                            // Name.
                            string ERPID = priceClass.PriceClassID;
                            string Name = priceClass.Description;

                            var priceSchedule = new ExportObjects.PriceScheduleExport
                            {
                                ERPID = ERPID,
                                Name = Name
                            };

                            priceSchedules.Add(priceSchedule);
                        }
                    }
                    objectToExport = JsonConvert.SerializeObject(priceSchedules);
                    break;
                    #endregion
            }

            return objectToExport;
        }

        //To call the web service for making the API call and export values
        private HttpResponseMessage CallImportWebService(string entityType, string jsonObject)
        {
            // Reads the RPMSetting of the current branch in a new graph; a missing company ID or
            // web service URL raises a PXException before anything is sent.
            var graph = PXGraph.CreateInstance<RPMSettingMaint>();
            RPMSetting settings = PXSelect<RPMSetting, Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(graph);
            if (settings != null && settings.RPMCompanyID != null && settings.WebServiceURL != null)
            {
                // jsonObject is already JSON, so serializing it again sends it as one quoted JSON
                // string; Export encodes its bodies the same way.
                var jsonRecordEntity = JsonConvert.SerializeObject(jsonObject);

                    // Sending the CompanyID to the RPM Server, to distinguish between the Company Database
                    var COMPANY_ID = settings.RPMCompanyID;
                    var apiLink = settings.WebServiceURL + "/api/RPMReplication?EntityType=" + entityType;

                    HttpClient client = new HttpClient();

                    client.DefaultRequestHeaders.Add("CompanyID", COMPANY_ID);

                    HttpContent content = new StringContent(
                        jsonRecordEntity, System.Text.Encoding.UTF8, "application/json");
                    // Blocks the calling thread until the reply arrives; a non-success status is
                    // returned to the caller, not thrown.
                    var ResponseMessage = client.PostAsync(apiLink, content).Result;
                    return ResponseMessage;
            }
            else
            {
                throw new PXException("Please configure your Company ID and the Web Service URL on the RPM Settings before exporting.");
            }
        }

        PXStringState[] IPXSYProvider.GetParametersDefenition()
        {
            // The provider takes no parameters, and SetParameters below ignores whatever it is
            // given.
            return Array.Empty<PXStringState>();
        }

        public PXSYParameter[] GetParameters()
        {
            return Array.Empty<PXSYParameter>();
        }

        void IPXSYProvider.SetParameters(PXSYParameter[] parameters)
        {
        }

        //To be used in the source mapping section for selecting the entities that needs data export
        string[] IPXSYProvider.GetSchemaObjects()
        {
            // Each name here has a case in GetSchemaFields and, except RPMSyncQueue, which Export
            // sends to the cleanup path, a case in BuildJsonBody.
            var schemaObjects = new List<string>();

            schemaObjects.Add("RPMCurrency");
            schemaObjects.Add("RPMCustomer");
            schemaObjects.Add("RPMCustomerAttributeValue");
            schemaObjects.Add("RPMGLAccount");
            schemaObjects.Add("RPMHistoricalSales");
            schemaObjects.Add("RPMItem");
            schemaObjects.Add("RPMItemAttributeValue");
            schemaObjects.Add("RPMItemCurrency");
            schemaObjects.Add("RPMLocation");
            schemaObjects.Add("RPMPriceSchedule");
            schemaObjects.Add("RPMSyncQueue");

            return schemaObjects.ToArray();
        }

        //To be used in the source mapping section for showing out the fields that user should edit to have data export to a validated format
        PXFieldState[] IPXSYProvider.GetSchemaFields(string objectName)
        {
            var fields = new List<PXFieldState>();

            // These field names become the column headers that BuildJsonBody finds with IndexOf,
            // so renaming one here means changing the matching lookup there.
            switch (objectName)
            {
                #region RPMCurrency
                case "RPMCurrency":
                    fields.Add(CreateFieldState(new SchemaFieldInfo(0, "Currency ID")));
                    break;
                #endregion
                #region RPMCustomer
                case "RPMCustomer":
                    fields.Add(CreateFieldState(new SchemaFieldInfo(0, "Customer ID")));
                    break;
                #endregion
                #region RPMCustomerAttributeValue
                case "RPMCustomerAttributeValue":
                    fields.Add(CreateFieldState(new SchemaFieldInfo(1, "Customer ID")));
                    fields.Add(CreateFieldState(new SchemaFieldInfo(2, "Customer Attribute Name")));
                    fields.Add(CreateFieldState(new SchemaFieldInfo(3, "Value")));

                    break;
                #endregion
                #region RPMGLAccount
                case "RPMGLAccount":
                    // One field serves both the account lookup and the subaccount lookup in
                    // BuildJsonBody.
                    fields.Add(CreateFieldState(new SchemaFieldInfo(0, "Account ID Or Sub. ID")));
                    break;
                #endregion
                #region RPMHistoricalSales
                case "RPMHistoricalSales":
                    fields.Add(CreateFieldState(new SchemaFieldInfo(0, "ERP ID")));
                    fields.Add(CreateFieldState(new SchemaFieldInfo(0, "Document Number")));
                    fields.Add(CreateFieldState(new SchemaFieldInfo(0, "Document Line Number")));
                    fields.Add(CreateFieldState(new SchemaFieldInfo(0, "Customer ID")));
                    fields.Add(CreateFieldState(new SchemaFieldInfo(0, "Inventory ID")));
                    fields.Add(CreateFieldState(new SchemaFieldInfo(0, "Quantity")));
                    fields.Add(CreateFieldState(new SchemaFieldInfo(0, "Extended Unit Price")));
                    fields.Add(CreateFieldState(new SchemaFieldInfo(0, "Date Sold")));

                    break;
                #endregion
                #region RPMItem
                case "RPMItem":
                    fields.Add(CreateFieldState(new SchemaFieldInfo(0, "Inventory ID")));
                    // BuildJsonBody reads this optional column as row[1] and uses it only when it
                    // has a value.
                    fields.Add(CreateFieldState(new SchemaFieldInfo(0, "Inventory Number - Optional")));
                    break;
                #endregion
                #region RPMItemCurrency
                case "RPMItemCurrency":
                    fields.Add(CreateFieldState(new SchemaFieldInfo(0, "Inventory ID")));
                    fields.Add(CreateFieldState(new SchemaFieldInfo(4, "Cost Amount")));
                    fields.Add(CreateFieldState(new SchemaFieldInfo(5, "List Price Amount")));
                    break;
                #endregion                

                #region RPMItemAttributeValue
                case "RPMItemAttributeValue":
                    fields.Add(CreateFieldState(new SchemaFieldInfo(1, "Inventory ID")));
                    fields.Add(CreateFieldState(new SchemaFieldInfo(2, "Item Attribute Name")));
                    fields.Add(CreateFieldState(new SchemaFieldInfo(3, "Value")));
                    break;
                #endregion

                #region RPMLocation
                case "RPMLocation":
                    fields.Add(CreateFieldState(new SchemaFieldInfo(0, "Warehouse ID")));
                    break;
                #endregion
                #region RPMPriceSchedule
                case "RPMPriceSchedule":
                    fields.Add(CreateFieldState(new SchemaFieldInfo(0, "Price Class ID")));
                    break;
                #endregion
                #region RPMSyncQueue
                case "RPMSyncQueue":
                    // The note ID in this column must parse as a Guid, or the cleanup path skips
                    // the row.
                    fields.Add(CreateFieldState(new SchemaFieldInfo(0, "Sync Queue Note ID")));
                    break;
                    #endregion
            }
            return fields.ToArray();
        }

        protected PXFieldState CreateFieldState(SchemaFieldInfo field)
        {
            // Builds a field state from the field's data type, length and name, with the name
            // repeated for the display arguments and everything else left unset.
            return PXFieldState.CreateInstance(
                null,
                field.DataType, false,
                true,
                null,
                null, field.Length,
                null /* defaultValue*/,
                field.Name,
                field.Name, field.Name,
                null, PXErrorLevel.Undefined,
                null /* visible*/,
                null /* readOnly*/,
                null /* required*/,
                PXUIVisibility.Undefined,
                null /* className*/,
                null /* allowedValues*/,
                null /* allowedLabels*/);
        }

        #region IPXSYProvider Members
        PXSYTable IPXSYProvider.Import(string objectName, string[] fieldNames, PXSYFilterRow[] filters, string lastTimeStamp, PXSYSyncTypes syncType)
        {
            // Export-only provider: any import request fails with NotSupportedException.
            throw new NotSupportedException();
        }
        void IPXSYProvider.Export(string objectName, PXSYTable table, bool breakOnError, Action<SyProviderRowResult> callback)
        {
            //Options to include batch limits when exporting bulk values to the external ERP/RPM to avoid time out issues
            int batchLimit = 1000;
            // Batches cover [0,1000), [1000,2000) and so on; 2500 rows give three batches, the
            // last of 500 rows.
            int len = table.Rows.Count;

            var graph = PXGraph.CreateInstance<RPMSettingMaint>();
            // Export needs the same two settings as CallImportWebService and raises the same
            // exception without them.
            RPMSetting rPMSetting = GetCurrentBranchSetting();
            if (rPMSetting != null && rPMSetting.RPMCompanyID != null && rPMSetting.WebServiceURL != null)
            {
                // Sending the CompanyID to the RPM Server, to distinguish between the Company Database
                var COMPANY_ID = rPMSetting.RPMCompanyID;

                // Sync-queue rows go to the cleanup path instead of the replication endpoint and
                // are reported afterwards, in one pass.
                if (objectName == "RPMSyncQueue")
                {
                    CleanUpErroredSyncQueues(rPMSetting, table, callback);
                    // This overload raises the callback only for rows that cleanup marked
                    // processed, not for rows whose note ID did not parse, whose entry was missing
                    // or not in status 2, or whose post failed.
                    InvokeCallback(table, callback);
                }
                else
                {
                    // Every batch of this object posts to one endpoint, with the object name as
                    // EntityType.
                    var apiLink = rPMSetting.WebServiceURL + "/api/RPMReplication?EntityType=" + objectName;

                    HttpClient client = new HttpClient();

                    client.DefaultRequestHeaders.Add("CompanyID", COMPANY_ID);

                    // Starting export process in batches
                    for (int i = 0; i < len; i += batchLimit)
                    {
                        // Copies the slice into a new table with the same columns; for i = 2000
                        // and 2500 rows, GetRange takes 500 rows starting at 2000.
                        int upper = Math.Min(i + batchLimit, len);
                        var tableRows = new PXSYTable(table.Columns);

                        tableRows.Rows.AddRange(table.Rows.GetRange(i, upper - i));

                        // This graph serves all lookups in BuildJsonBody for the batch, not only
                        // currency ones.
                        var graphCurrency = PXGraph.CreateInstance<PX.Objects.CM.CurrencyMaint>();

                        var jsonRecordEntity = BuildJsonBody(objectName, tableRows, graphCurrency);

                        // As Items Export is sequential and requires both UOM and UOM Schedule as parent entities
                        if(objectName != "RPMItem")
                        {
                            // Wraps the JSON text as a JSON string, the same encoding
                            // CallImportWebService uses.
                            var jsonObj = JsonConvert.SerializeObject(jsonRecordEntity);

                            HttpContent content = new StringContent(
                                jsonObj, System.Text.Encoding.UTF8, "application/json");

                            // Waits for the reply; a non-success status only sets the flag below.
                            var ResponseMessage = client.PostAsync(apiLink, content).Result;

                            IsSuccessResponse = ResponseMessage.IsSuccessStatusCode;

                            // With breakOnError, the first failed batch ends the export, and later
                            // batches are never sent. Without it, the failed batch goes unreported
                            // and the loop continues.
                            if (breakOnError && !(IsSuccessResponse))
                            {
                                //reached the error
                                return;
                            }
                        }                        

                        // Includes the actual batch of rows that has been exported
                        if (IsSuccessResponse)
                        {
                            // Indices refer to the original table, not tableRows, so the callback
                            // gets each row's position in the full export. For RPMItem, the flag
                            // is the one BuildJsonBody set.
                            InvokeCallback(table, callback, i, upper);
                        }
                    }
                }
            }
            else
            {
                throw new PXException("Please configure your Company ID and the Web Service URL on the RPM Settings before exporting.");
            }
        }

        public RPMSetting GetCurrentBranchSetting()
        {
            var graph = PXGraph.CreateInstance<RPMSettingMaint>();
            // Returns the setting whose branch matches the current branch, or null if the branch
            // has none.
            return PXSelect<RPMSetting, Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(graph);
        }

        /// <summary>
        /// To Clean Up Errored Sync Queue
        /// </summary>
        /// <param name="rPMSetting">RPM Settings</param>
        /// <param name="table">table</param>
        /// <param name="callback">The callback</param>
        private void CleanUpErroredSyncQueues(RPMSetting rPMSetting, PXSYTable table, Action<SyProviderRowResult> callback)
        {
            // One graph serves every row, and each successful post saves its own deletion at once.
            var syncQueueGraph = PXGraph.CreateInstance<RPMSyncQueueMaint>();

            // Counts every row, skipped ones included, so it always equals the row's position in
            // the table.
            var index = 0;
            foreach (var row in table)
            {
                var noteId = row[0];

                //Get Sync queue by Note Id
                Guid SyncQueueNoteId;

                //convert string to a Guid
                if (Guid.TryParse(noteId, out SyncQueueNoteId))
                {
                    RPMSyncQueue syncQueueByNoteId =
                        PXSelect<RPMSyncQueue, Where<RPMSyncQueue.noteid, Equal<Required<RPMSyncQueue.noteid>>>>.Select(syncQueueGraph, SyncQueueNoteId);

                    // Only entries with Status 2 are posted; entries that are missing or in
                    // another status stay as they are.
                    if (syncQueueByNoteId != null && syncQueueByNoteId.Status == 2)
                    {
                        //Post to RPM sync queue
                        PostToSyncQueueInRPM(rPMSetting, syncQueueGraph: syncQueueGraph, newSyncQueue: syncQueueByNoteId, row: row, callback, index);
                    }
                }

                index++;
            }

        }

        /// <summary>
        /// Post To Sync Queue In RPM
        /// </summary>
        private void PostToSyncQueueInRPM(RPMSetting rPMSetting, RPMSyncQueueMaint syncQueueGraph, RPMSyncQueue newSyncQueue, PXSYRow row, Action<SyProviderRowResult> callback, int rowNumber)
        {
            // EntityTypeId and Status are the same fixed values for every entry; only the creation
            // time and entity IDs vary.
            var syncQueueModel = new
            {
                CreatedDateTime = newSyncQueue.CreatedDateTime,
                EntityID = newSyncQueue.EntityID,
                EntityTypeId = 89,
                EntityRecordID = newSyncQueue.EntityRecordID,
                Status = 93
            };

            // Serialize our concrete class into a JSON
            var queueJsonObject = JsonConvert.SerializeObject(syncQueueModel);

            //Prepare query
            RPMSyncQueue syncQueueByNoteId =
                PXSelect<RPMSyncQueue, Where<RPMSyncQueue.noteid, Equal<Required<RPMSyncQueue.noteid>>>>.Select(syncQueueGraph, newSyncQueue.Noteid);

            // Send to RPM sync queue table
            var response = RPMWebServicesHelper.PostSyncQueueService(queueJsonObject, rPMSetting).Result;

            if (response != null && response.IsSuccessStatusCode)
            {
                // The local entry is deleted and saved only after the service accepts it. A
                // failure leaves both the entry and the row unprocessed, so the row is not
                // reported.
                syncQueueGraph.RPMSyncQueues.Delete(syncQueueByNoteId);

                syncQueueGraph.Actions.PressSave();

                //mark as done
                row.IsProcessed = true;
            }
        }



        /// <summary>
        /// Marks rows from startIndex up to, not including, endIndex as processed and reports each
        /// by its table position; for example, 1000 and 2000 report rows 1000 through 1999.
        /// </summary>
        protected virtual void InvokeCallback(PXSYTable table, Action<SyProviderRowResult> callback, int startIndex, int endIndex)
        {
            for (var rowNumber = startIndex; rowNumber < endIndex; rowNumber++)
            {
                table.Rows[rowNumber].IsProcessed = true;
                callback(new SyProviderRowResult(rowNumber));
            }
        }

        /// <summary>
        /// Runs once after cleanup has gone through the whole table, using table.Count as the
        /// number of rows to check.
        /// </summary>
        protected virtual void InvokeCallback(PXSYTable table, Action<SyProviderRowResult> callback)
        {
            for (var rowNumber = 0; rowNumber < table.Count; rowNumber++)
            {
                // Unlike the ranged overload, this one does not set IsProcessed; rows keep what
                // cleanup set, and only processed rows are reported.
                if (table.Rows[rowNumber].IsProcessed)
                    callback(new SyProviderRowResult(rowNumber));
            }
        }
        #endregion
    }
}
