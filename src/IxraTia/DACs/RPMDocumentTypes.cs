/*
 * Short codes naming the three document kinds: sales order, invoice, quote.
 */
namespace IxraTia.DACs
{
    public static class RPMDocumentTypes
    {
        public const string SalesOrder = "SO";

        public const string Invoice = "AR";

        public const string Quote = "QO";
    }
}
