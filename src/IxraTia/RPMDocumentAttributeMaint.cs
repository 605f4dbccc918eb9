/*
 * Defines a graph that edits RPMDocumentAttribute records through one select view with save and
 * cancel actions. It also declares two filter views over field-less nested tables, whose cache
 * names mark them as the master and detail tables for document attributes.
 */
using System;
using PX.Data;
using IxraTia.DACs;
using IxraTia.Common;

namespace IxraTia
{
    public class RPMDocumentAttributeMaint : PXGraph<RPMDocumentAttributeMaint>
    {
        public PXSelect<RPMDocumentAttribute> RPMDocumentAttributes;
        public PXSave<RPMDocumentAttribute> Save;
        public PXCancel<RPMDocumentAttribute> Cancel;

        #region Data Views
        /// <summary>
        /// A PXFilter view keeps its single row in the cache, so neither of these views reads from
        /// the database.
        /// </summary>
        [PXCacheName("DocumentAttributeMasterTable")]
        [Serializable]
        public class RPMMasterTable : PXBqlTable, IBqlTable, IBqlTableSystemDataStorage { }

        public PXFilter<RPMMasterTable> MasterView;

        [PXCacheName("DocumentAttributeDetailTable")]
        [Serializable]
        public class RPMDetailsTable : PXBqlTable, IBqlTable, IBqlTableSystemDataStorage { }

        public PXFilter<RPMDetailsTable> DetailsView;
        #endregion
    }
}
