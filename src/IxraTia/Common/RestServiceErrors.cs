/*
 * Holds the message list that HandleJsonError writes out, one per line.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IxraTia.Common
{
    public class RestServiceErrors
    {
        [JsonProperty("")]
        public List<string> Errors { get; set; }
    }
}
