/*
 * Fetches pricing diagnostics from the remote pricing service and opens them in a new window,
 * deletes stored line price adjustments, and turns the service's JSON error replies into text.
 * viewDiagnostics checks the settings with VerifyRPMPricing and calls
 * RPMWebServicesHelper.GetPricingDiagnosticsService. It then either fills a fresh
 * RPMPricingDiagnosticsInq graph and redirects to it, or raises a PXException built by
 * HandleJsonError.
 */
using PX.Data;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using IxraTia.DACs;
using Newtonsoft.Json;

namespace IxraTia.Common
{
    public class RPMFormHelper
    {
        /// <summary>
        /// Returns false when pricing is not active, no ID is given or the reply holds no records;
        /// otherwise the call ends by throwing.
        /// </summary>
        public static bool viewDiagnostics(RPMSetting rPMSetting, int? diagnosticID)
        {
            var isSuccess = false;

            if (rPMSetting.VerifyRPMPricing())
                {
                    if (diagnosticID != null)
                    {
                        var responseMessage = RPMWebServicesHelper.GetPricingDiagnosticsService(rPMSetting, diagnosticID.Value);
                        var content = responseMessage.Content.ReadAsStringAsync().Result;

                        if (responseMessage.IsSuccessStatusCode)
                        {
                            List<PricingDiagnosticObject> pricingDiagnostics = JsonConvert.DeserializeObject<List<PricingDiagnosticObject>>(content);

                            // Unpack the records

                            foreach (PricingDiagnosticObject data in pricingDiagnostics)
                            {
                                // The redirect is thrown inside the first pass, so only the first
                                // record is inserted and shown; the graph's cache carries that row
                                // into the new window.
                                var rpmPricingDiagnosticsInq = PXGraph.CreateInstance<RPMPricingDiagnosticsInq>();
                                RPMPricingDiagnostic pricingDiagnostic = new RPMPricingDiagnostic();
                                pricingDiagnostic.ResultData = data.ResultData;
                                pricingDiagnostic.ResultSummary = data.ResultSummary;
                                pricingDiagnostic.RunDateTime = data.RunDateTime;
                                rpmPricingDiagnosticsInq.RPMPricingDiagnostics.Insert(pricingDiagnostic);
                                isSuccess = true;

                                // PXRedirectRequiredException is how the platform navigates, so it
                                // must leave this method uncaught to reach the UI; Mode New opens
                                // a separate window.
                                PXRedirectRequiredException redirect = new PXRedirectRequiredException(rpmPricingDiagnosticsInq, "View Diagnostics")
                                {
                                    Mode = PXBaseRedirectException.WindowMode.New
                                };
                                throw redirect;
                            }
                        }
                        else
                        {
                            throw new PXException(HandleJsonError(content));
                        }

                    }
                }

            return isSuccess;
        }

        public static void DeleteExistingPriceAdjustments(string lineNumber, string docType, string refNbr)
        {
            // Deletes directly in the database, bypassing graph caches and events, every
            // RPMLineAdjustment row that matches the line number, transaction type and reference
            // number together.
            PXDatabase.Delete<RPMLineAdjustment>(new PXDataFieldRestrict<RPMLineAdjustment.lineNbr>(lineNumber), new PXDataFieldRestrict<RPMLineAdjustment.tranType>(docType), new PXDataFieldRestrict<RPMLineAdjustment.refNbr>(refNbr));
        }

        /// <summary>
        /// Adds one line per message in the errors list and returns an empty string when the
        /// payload has no errors object; invalid JSON, a null result or a null list raises an
        /// exception whose message is added instead.
        /// </summary>
        public static string HandleJsonError(string jsonError)
        {
            StringBuilder sb = new StringBuilder();

            try
            {
                RestServiceError result = JsonConvert.DeserializeObject<RestServiceError>(jsonError);

                if (result.AllErrors != null)
                {
                    foreach (string oneError in result.AllErrors.Errors)
                    {
                        sb.AppendLine(oneError);
                    }
                }

            }
            catch (Exception e)
            {
                sb.AppendLine(e.Message);
            }

            return sb.ToString();
        }
    }
}
