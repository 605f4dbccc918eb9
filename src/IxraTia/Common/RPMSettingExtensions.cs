/*
 * Decides whether pricing calls may run: a missing settings record or an unset ActivatePricing
 * flag both count as inactive.
 */
using PX.Data;
using IxraTia.DACs;
using PX.Objects.SO;
using static IxraTia.Common.IxraTiaConst;
using PX.Data.Description;
using PX.Data.Wiki.Parser;
using PX.Data.EP;
using PX.Objects.EP;

namespace IxraTia.Common
{
    public static  class RPMSettingExtensions
    {
        public static bool VerifyRPMPricing(this RPMSetting rPMSetting)
        {
            return rPMSetting != null && (rPMSetting.ActivatePricing??false);
        }
    }
}
