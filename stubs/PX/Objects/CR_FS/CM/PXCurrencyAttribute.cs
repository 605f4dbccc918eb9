// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: currency conversion of a row's amounts.
using PX.Data;

namespace PX.Objects.CM
{
    /// <summary>Converts amounts of a row between its document currency and the base currency.</summary>
    public class PXCurrencyAttribute : PXEventSubscriberAttribute
    {
        /// <summary>The base-currency value of a document-currency amount of the row: the same amount, as this stand-in keeps no rates.</summary>
        public static void CuryConvBase(PXCache sender, object row, decimal curyval, out decimal baseval)
        {
            baseval = curyval;
        }
    }
}
