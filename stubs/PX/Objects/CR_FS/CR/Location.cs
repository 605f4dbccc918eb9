// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: business account locations.
using System;
using PX.Data;

namespace PX.Objects.CR
{
    [Serializable]
    [PXCacheName("Location")]
    public class Location : PXBqlTable, IBqlTable
    {
        [PXDBInt(IsKey = true)]
        [PXUIField(DisplayName = "Business Account")]
        public virtual int? BAccountID { get; set; }
        public abstract class bAccountID : PX.Data.BQL.BqlInt.Field<bAccountID> { }

        [PXDBIdentity(IsKey = true)]
        [PXUIField(DisplayName = "Location ID")]
        public virtual int? LocationID { get; set; }
        public abstract class locationID : PX.Data.BQL.BqlInt.Field<locationID> { }

        [PXDBString(30, IsUnicode = true)]
        [PXUIField(DisplayName = "Location")]
        public virtual string LocationCD { get; set; }
        public abstract class locationCD : PX.Data.BQL.BqlString.Field<locationCD> { }
    }

    /// <summary>The customer settings of a location (its customer price class).</summary>
    [Serializable]
    [PXCacheName("Location Customer Settings")]
    public class LocationExtAddress : PXBqlTable, IBqlTable
    {
        [PXDBInt(IsKey = true)]
        [PXUIField(DisplayName = "Business Account")]
        public virtual int? LocationBAccountID { get; set; }
        public abstract class locationBAccountID : PX.Data.BQL.BqlInt.Field<locationBAccountID> { }

        [PXDBInt(IsKey = true)]
        [PXUIField(DisplayName = "Location ID")]
        public virtual int? LocationID { get; set; }
        public abstract class locationID : PX.Data.BQL.BqlInt.Field<locationID> { }

        [PXDBString(10, IsUnicode = true)]
        [PXUIField(DisplayName = "Customer Price Class")]
        public virtual string CPriceClassID { get; set; }
        public abstract class cPriceClassID : PX.Data.BQL.BqlString.Field<cPriceClassID> { }
    }
}

namespace PX.Objects.CR.Standalone
{
    [Serializable]
    [PXCacheName("Location")]
    public class Location : PXBqlTable, IBqlTable
    {
        [PXDBInt(IsKey = true)]
        public virtual int? BAccountID { get; set; }
        public abstract class bAccountID : PX.Data.BQL.BqlInt.Field<bAccountID> { }

        [PXDBInt(IsKey = true)]
        public virtual int? LocationID { get; set; }
        public abstract class locationID : PX.Data.BQL.BqlInt.Field<locationID> { }
    }
}
