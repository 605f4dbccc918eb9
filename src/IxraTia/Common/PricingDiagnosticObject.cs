/*
 * Maps one record of the pricing diagnostics JSON reply by the JSON names in the attributes;
 * viewDiagnostics copies only RunDateTime, ResultData and ResultSummary onward.
 */
using System;
using Newtonsoft.Json;

namespace IxraTia.Common
{
    public class PricingDiagnosticObject
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("runDateTime")]
        public DateTime RunDateTime { get; set; }

        [JsonProperty("resultData")]
        public string ResultData { get; set; }

        [JsonProperty("resultSummary")]
        public string ResultSummary { get; set; }

        /// <summary>
        /// The audit fields are typed object, so any JSON value, null included, is taken without
        /// conversion.
        /// </summary>
        [JsonProperty("createdOn")]
        public object CreatedOn { get; set; }

        [JsonProperty("createdBy")]
        public object CreatedBy { get; set; }

        [JsonProperty("modifiedOn")]
        public object ModifiedOn { get; set; }

        [JsonProperty("modifiedBy")]
        public object ModifiedBy { get; set; }
    }
}
