/*
 * A minimal maintenance graph over RPMPriceMessage rows: one view plus Save and Cancel actions,
 * with no logic of its own.
 */
using PX.Data;
using PX.Objects.FS;
using PX.Objects.AR;
using PX.Objects.IN;
using PX.Objects;
using PX.Common;
using PX.TM;
using IxraTia.DACs;

namespace IxraTia
{
    public class RPMPriceMessageMaint : PXGraph<RPMPriceMessageMaint>
    {
        public PXSelect<RPMPriceMessage> RPMPriceMessageMaints;
        public PXCancel<RPMPriceMessage> Cancel;
        public PXSave<RPMPriceMessage> Save;
    }
}
