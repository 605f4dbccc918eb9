/*
 * Maps the errors, type, title, status and traceId fields of a JSON error reply; HandleJsonError
 * reads only the errors object and ignores the rest.
 */
using Newtonsoft.Json;

namespace IxraTia.Common
{
    public class RestServiceError
    {
        [JsonProperty("errors")]
        public RestServiceErrors AllErrors { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("traceId")]
        public string TraceId { get; set; }

    }
}
