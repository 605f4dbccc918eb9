/*
 * Defines a graph that edits RPMSyncQueue records with save and cancel actions. It also declares
 * two filter views over field-less nested tables, whose cache names mark them as the sync-queue
 * master and detail tables.
 */
using System;
using PX.Data;
using IxraTia.DACs;

namespace IxraTia
{
    public class RPMSyncQueueMaint : PXGraph<RPMSyncQueueMaint>
    {
        public PXSelect<RPMSyncQueue> RPMSyncQueues;
        public PXSave<RPMSyncQueue> Save;
        public PXCancel<RPMSyncQueue> Cancel;

        #region Data Views
        [PXCacheName("SyncQueueMasterTable")]
        [Serializable]
        public class RPMMasterTable : PXBqlTable, IBqlTable, IBqlTableSystemDataStorage { }

        /// <summary>
        /// These nested types are scoped to this graph, so the same names in other graphs do not
        /// clash.
        /// </summary>
        public PXFilter<RPMMasterTable> MasterView;

        [PXCacheName("SyncQueueDetailTable")]
        [Serializable]
        public class RPMDetailsTable : PXBqlTable, IBqlTable, IBqlTableSystemDataStorage { }

        public PXFilter<RPMDetailsTable> DetailsView;
        #endregion
    }
}
