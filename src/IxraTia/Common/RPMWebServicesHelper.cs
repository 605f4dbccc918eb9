/*
 * Calls the remote pricing service's REST endpoints, each built by appending a path to
 * RPMSetting.WebServiceURL and sent with RPMCompanyID in a CompanyID header. The price and
 * price-preview calls send their input as an escaped, quoted string and block on the reply. The
 * sync-queue call is awaited and posts its input unchanged. Diagnostics and ping are plain GETs,
 * and callers read the status and body of the returned response themselves.
 */
using PX.Data;
using PX.Objects.CS;
using Newtonsoft.Json;
using IxraTia.DACs;
using System.Net.Http;
using System.Text;
using static IxraTia.Common.IxraTiaConst;
using System;
using System.Threading.Tasks;

namespace IxraTia.Common
{
    public class RPMWebServicesHelper
    {
        public static HttpResponseMessage CallGetPriceService(string inputXML, RPMSetting rPMSetting)
        {
            // The payload is sent as a quoted JSON string literal: for example, a'b becomes
            // 'a\'b' and a\b becomes 'a\\b'.
            string filteredRequest = inputXML.Replace("\\", "\\\\").Replace("'", "\\'");				//required for creating proper path for web service
            // Double quotes are escaped too, so a"b becomes a\"b.
            filteredRequest = filteredRequest.Replace("\"", "\\\"");

            filteredRequest = "'" + filteredRequest + "'";

            //get ixratiasettings
            string authenticationToken = rPMSetting.RPMCompanyID;
            string webServiceURL = rPMSetting.WebServiceURL + "/api/RPMPrice";

            var client = new HttpClient();
            client.DefaultRequestHeaders.Add("CompanyID", authenticationToken);
            var content = new StringContent(filteredRequest, Encoding.UTF8, "application/json");
            // .Result blocks the calling thread until the POST completes; a failed request
            // surfaces as an AggregateException rather than as a status code.
            return client.PostAsync(webServiceURL, content).Result;		//make the webservice call

        }

        /// <summary>
        /// Same escaping, header and blocking as CallGetPriceService; only the endpoint path
        /// differs.
        /// </summary>
        public static HttpResponseMessage CallPricePreviewService(string inputXML, RPMSetting rPMSetting)
        {
            string filteredRequest = inputXML.Replace("\\", "\\\\").Replace("'", "\\'");          //required for creating proper path for web service
            filteredRequest = filteredRequest.Replace("\"", "\\\"");

            filteredRequest = "'" + filteredRequest + "'";

            //get ixratiasettings
            string authenticationToken = rPMSetting.RPMCompanyID;
            string webServiceURL = rPMSetting.WebServiceURL + "/api/RPMPricePreview";

            var client = new HttpClient();
            client.DefaultRequestHeaders.Add("CompanyID", authenticationToken);
            var content = new StringContent(filteredRequest, Encoding.UTF8, "application/json");
            return client.PostAsync(webServiceURL, content).Result; //make the webservice call
        }

        public static async Task<HttpResponseMessage> PostSyncQueueService(string inputData, RPMSetting rPMSetting)
        {
            string apiUrl = rPMSetting.WebServiceURL + "/api/RPMSyncQueues";
            string companyID = rPMSetting.RPMCompanyID;

            // Unlike the price calls, the data is posted as given, without quoting or escaping.
            var content = new StringContent(inputData, Encoding.UTF8, "application/json");
            var client = new HttpClient();
            client.DefaultRequestHeaders.Add("CompanyID", companyID);

            try
            {
                var result = await client.PostAsync(apiUrl, content);

                if (result.IsSuccessStatusCode)
                {
                    Console.WriteLine("Data sent successfully.");
                }
                else
                {
                    Console.WriteLine($"Failed to send data. Status code: {result.StatusCode}");
                }

                return result;
            }
            catch (Exception)
            {
                // Any exception during the POST, such as a network error, yields null, so callers
                // must check for null before reading the status.
                return null;
            }
        }


        public static HttpResponseMessage GetPricingDiagnosticsService(RPMSetting rPMSetting, int diagnosticID)
        {
            //get pricingmanagementsettings
            string companyID = rPMSetting.RPMCompanyID;
            // The ID travels as the Filter_ID query value; viewDiagnostics expects the reply body
            // to be a JSON array of diagnostic records.
            string webServiceURL = rPMSetting.WebServiceURL + "/api/RPMPricingDiagnostics?Filter_ID=" + diagnosticID.ToString();

            var client = new HttpClient();
            client.DefaultRequestHeaders.Add("CompanyID", companyID);
            return client.GetAsync(webServiceURL).Result;
        }

        /// <summary>
        /// Sends a GET with only the company header; the caller judges reachability from the
        /// returned response.
        /// </summary>
        public static HttpResponseMessage PingService(RPMSetting rPMSetting)
        {
            string companyID = rPMSetting.RPMCompanyID;
            string webServiceURL = rPMSetting.WebServiceURL + "/api/RPMPing";

            var client = new HttpClient();
            client.DefaultRequestHeaders.Add("CompanyID", companyID);
            return client.GetAsync(webServiceURL).Result;
        }
    }
}
