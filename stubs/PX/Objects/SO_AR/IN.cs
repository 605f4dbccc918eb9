// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: stock items, units, warehouses, item costs.
using System;
using PX.Data;

namespace PX.Objects.IN
{
    [Serializable]
    [PXCacheName("Stock Item")]
    public class InventoryItem : PXBqlTable, IBqlTable
    {
        /// <summary>The base unit of an item (null when the item is not found); the screens default a line's unit to it.</summary>
        internal static string BaseUnitOf(PXGraph graph, int? inventoryID)
        {
            if (inventoryID == null) return null;
            InventoryItem item = PXSelect<InventoryItem, Where<InventoryItem.inventoryID, Equal<Required<InventoryItem.inventoryID>>>>.Select(graph, inventoryID);
            return item?.BaseUnit;
        }

        [PXDBIdentity(IsKey = true)]
        [PXUIField(DisplayName = "Inventory ID")]
        public virtual int? InventoryID { get; set; }
        public abstract class inventoryID : PX.Data.BQL.BqlInt.Field<inventoryID> { }

        /// <summary>
        /// InventoryCD is not a key in this stub, unlike Acumatica, where the item code is a key
        /// field next to the identity InventoryID.
        /// </summary>
        [PXDBString(30, IsUnicode = true)]
        [PXUIField(DisplayName = "Inventory CD")]
        public virtual string InventoryCD { get; set; }
        public abstract class inventoryCD : PX.Data.BQL.BqlString.Field<inventoryCD> { }

        [PXDBString(255, IsUnicode = true)]
        [PXUIField(DisplayName = "Description")]
        public virtual string Descr { get; set; }
        public abstract class descr : PX.Data.BQL.BqlString.Field<descr> { }

        [PXDBString(6, IsUnicode = true)]
        [PXUIField(DisplayName = "Base Unit")]
        public virtual string BaseUnit { get; set; }
        public abstract class baseUnit : PX.Data.BQL.BqlString.Field<baseUnit> { }
    }

    /// <summary>A unit of an item: FromUnit converts to the item's base unit by UnitRate (UnitMultDiv "M" multiply, "D" divide).</summary>
    [Serializable]
    [PXCacheName("Unit Conversion")]
    public class INUnit : PXBqlTable, IBqlTable
    {
        /// <summary>The unique key of a unit conversion (nothing is used from it).</summary>
        public class UK
        {
        }

        [PXDBLong]
        [PXUIField(DisplayName = "Record ID")]
        public virtual long? RecordID { get; set; }
        public abstract class recordID : PX.Data.BQL.BqlLong.Field<recordID> { }

        [PXDBInt(IsKey = true)]
        [PXUIField(DisplayName = "Inventory ID")]
        public virtual int? InventoryID { get; set; }
        public abstract class inventoryID : PX.Data.BQL.BqlInt.Field<inventoryID> { }

        [PXDBString(6, IsKey = true, IsUnicode = true)]
        [PXUIField(DisplayName = "From Unit")]
        public virtual string FromUnit { get; set; }
        public abstract class fromUnit : PX.Data.BQL.BqlString.Field<fromUnit> { }

        [PXDBString(1, IsFixed = true)]
        [PXDefault("M")]
        [PXUIField(DisplayName = "Multiply/Divide")]
        public virtual string UnitMultDiv { get; set; }
        public abstract class unitMultDiv : PX.Data.BQL.BqlString.Field<unitMultDiv> { }

        [PXDBDecimal(6)]
        [PXDefault(TypeCode.Decimal, "1.0")]
        [PXUIField(DisplayName = "Conversion Factor")]
        public virtual decimal? UnitRate { get; set; }
        public abstract class unitRate : PX.Data.BQL.BqlDecimal.Field<unitRate> { }
    }

    [Serializable]
    [PXCacheName("Warehouse")]
    public class INSite : PXBqlTable, IBqlTable
    {
        [PXDBIdentity(IsKey = true)]
        [PXUIField(DisplayName = "Site ID")]
        public virtual int? SiteID { get; set; }
        public abstract class siteID : PX.Data.BQL.BqlInt.Field<siteID> { }

        /// <summary>
        /// SiteCD is not a key in this stub, unlike Acumatica, where the warehouse code is a key
        /// field next to the identity SiteID.
        /// </summary>
        [PXDBString(30, IsUnicode = true)]
        [PXUIField(DisplayName = "Warehouse")]
        public virtual string SiteCD { get; set; }
        public abstract class siteCD : PX.Data.BQL.BqlString.Field<siteCD> { }
    }

    [Serializable]
    [PXCacheName("Item Cost")]
    public class INItemCost : PXBqlTable, IBqlTable
    {
        [PXDBInt(IsKey = true)]
        [PXUIField(DisplayName = "Inventory ID")]
        public virtual int? InventoryID { get; set; }
        public abstract class inventoryID : PX.Data.BQL.BqlInt.Field<inventoryID> { }

        [PXDBDecimal(4)]
        [PXUIField(DisplayName = "Last Cost")]
        public virtual decimal? LastCost { get; set; }
        public abstract class lastCost : PX.Data.BQL.BqlDecimal.Field<lastCost> { }
    }
}
