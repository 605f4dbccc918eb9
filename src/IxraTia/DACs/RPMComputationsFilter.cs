/*
 * Declares a hidden table class that has no fields of its own.
 */
using System;
using PX.Data;

namespace IxraTia.DACs
{
    [Serializable]
    [PXHidden]
    public class RPMComputationsFilter : PXBqlTable, IBqlTable, IBqlTableSystemDataStorage
    {
        
    }
}
