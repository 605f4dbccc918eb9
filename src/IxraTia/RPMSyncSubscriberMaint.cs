/*
 * Maintenance graph for sync subscribers, with navigation and edit actions. The plugin inserts
 * through its RPMSyncSubscribers view, and the handler factory uses this graph to open a
 * subscriber for editing.
 */
using PX.Data;
using PX.Common;

namespace IxraTia
{
    public class RPMSyncSubscriberMaint : PXGraph<RPMSyncSubscriberMaint>
    {
        public PXSelect<DACs.RPMSyncSubscriber> RPMSyncSubscribers;
        public PXSave<DACs.RPMSyncSubscriber> Save;
        public PXCancel<DACs.RPMSyncSubscriber> Cancel;
        public PXInsert<DACs.RPMSyncSubscriber> Add;
        public PXDelete<DACs.RPMSyncSubscriber> Delete;
        public PXPrevious<DACs.RPMSyncSubscriber> Previous;
        public PXCopyPasteAction<DACs.RPMSyncSubscriber> CopyPaste;
        public PXNext<DACs.RPMSyncSubscriber> Next;
    }
}
