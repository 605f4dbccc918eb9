namespace IxraTia.Common
    {
    /// <summary>
    /// A DTO class for messages
    /// </summary>
    public class PriceResponseMessage
        {
        /// <summary>
        /// Specifies the severity
        /// </summary>
        public string Severity { get; set; }

        /// <summary>
        /// Specifies the message text
        /// </summary>
        public string MessageText { get; set; }
    }
    }
