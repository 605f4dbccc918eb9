/*
 * Declares an empty, hidden data type with no fields of its own.
 */
using System;
using PX.Data;

namespace IxraTia.DACs
{
	[Serializable]
	[PXHidden]
	public class RPMCustomPanel : PXBqlTable, IBqlTable
	{
	}
}
