/*
 * Wraps a price response document in a single Document property.
 */
namespace IxraTia.Common
{
    public class PriceResponse
    {
        public PriceResponseDocument Document { get; set; }
    }
}
