/*
 * Hidden table type with no fields, usable only as an empty filter row.
 */
using PX.Data;
using System;

namespace IxraTia.DACs
{
    [Serializable]
    [PXHidden]
    public class RPMMessagesFilter : PXBqlTable, IBqlTable { }
}
