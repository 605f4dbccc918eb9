// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: business accounts.
using System;
using PX.Data;

namespace PX.Objects.CR
{
    [Serializable]
    [PXCacheName("Business Account")]
    public class BAccount : PXBqlTable, IBqlTable
    {
        /// <summary>
        /// In this stub the business account is keyed by this identity, whereas in the host
        /// framework the key is the account code AcctCD and BAccountID is an identity only.
        /// </summary>
        [PXDBIdentity(IsKey = true)]
        [PXUIField(DisplayName = "Account ID")]
        public virtual int? BAccountID { get; set; }
        public abstract class bAccountID : PX.Data.BQL.BqlInt.Field<bAccountID> { }

        [PXDBString(2, IsFixed = true)]
        [PXUIField(DisplayName = "Type")]
        public virtual string Type { get; set; }
        public abstract class type : PX.Data.BQL.BqlString.Field<type> { }

        [PXDBString(1, IsFixed = true)]
        [PXUIField(DisplayName = "Vendor Status")]
        public virtual string VStatus { get; set; }
        public abstract class vStatus : PX.Data.BQL.BqlString.Field<vStatus> { }

        [PXNote]
        public virtual Guid? NoteID { get; set; }
        public abstract class noteID : PX.Data.BQL.BqlGuid.Field<noteID> { }
    }

    /// <summary>Values of BAccount.Type.</summary>
    public static class BAccountType
    {
        public const string CustomerType = "CU";
        public const string VendorType = "VE";
        public const string CombinedType = "VC";

        public class customerType : PX.Data.BQL.BqlString.Constant<customerType> { public customerType() : base(CustomerType) { } }
        public class vendorType : PX.Data.BQL.BqlString.Constant<vendorType> { public vendorType() : base(VendorType) { } }
        public class combinedType : PX.Data.BQL.BqlString.Constant<combinedType> { public combinedType() : base(CombinedType) { } }
    }
}
