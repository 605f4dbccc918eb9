// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: currencies, features, projects, the recalculate-prices filter.
using System;
using PX.Data;

namespace PX.Objects.CM
{
    [Serializable]
    [PXCacheName("Currency")]
    public class Currency : PXBqlTable, IBqlTable
    {
        [PXDBString(5, IsKey = true, IsUnicode = true)]
        [PXUIField(DisplayName = "Currency ID")]
        public virtual string CuryID { get; set; }
        public abstract class curyID : PX.Data.BQL.BqlString.Field<curyID> { }

        [PXDBString(60, IsUnicode = true)]
        [PXUIField(DisplayName = "Description")]
        public virtual string Description { get; set; }
        public abstract class description : PX.Data.BQL.BqlString.Field<description> { }
    }

    [Serializable]
    [PXCacheName("Currency Info")]
    public class CurrencyInfo : PXBqlTable, IBqlTable
    {
        [PXDBIdentity(IsKey = true)]
        public virtual int? CuryInfoID { get; set; }
        public abstract class curyInfoID : PX.Data.BQL.BqlInt.Field<curyInfoID> { }

        [PXDBString(5, IsUnicode = true)]
        public virtual string CuryID { get; set; }
        public abstract class curyID : PX.Data.BQL.BqlString.Field<curyID> { }
    }

    /// <summary>The currencies screen (the package uses it only as a graph to query with).</summary>
    public class CurrencyMaint : PXGraph<CurrencyMaint>
    {
        public PXSelect<Currency> CuryListRecords;
        public PXSave<Currency> Save;
        public PXCancel<Currency> Cancel;
    }
}

namespace PX.Objects.CS
{
    /// <summary>The features switched on for the company.</summary>
    [Serializable]
    [PXCacheName("Enabled Features")]
    public class FeaturesSet : PXBqlTable, IBqlTable
    {
        [PXDBBool]
        [PXDefault(true)]
        [PXUIField(DisplayName = "Subaccounts")]
        public virtual bool? SubAccount { get; set; }
        public abstract class subAccount : PX.Data.BQL.BqlBool.Field<subAccount> { }
    }
}

namespace PX.Objects.PM
{
    /// <summary>Default of a project field; <c>NonProject()</c> is the id meaning "no project".</summary>
    public class ProjectDefaultAttribute : PXDefaultAttribute
    {
        public const int NonProjectID = 0;

        public ProjectDefaultAttribute() : base(NonProjectID) { }

        public static int? NonProject() => NonProjectID;
    }
}

namespace PX.Objects.Common.Discount
{
    /// <summary>Options of the Recalculate Prices dialog: target "ALL" (every line) or "LNE" (the current line).</summary>
    [Serializable]
    [PXHidden]
    public class RecalcDiscountsParamFilter : PXBqlTable, IBqlTable
    {
        public const string AllLines = "ALL";
        public const string CurrentLine = "LNE";

        [PXString(3, IsFixed = true)]
        [PXDefault(AllLines)]
        [PXStringList(new[] { AllLines, CurrentLine }, new[] { "All Lines", "Current Line" })]
        [PXUIField(DisplayName = "Recalculate")]
        public virtual string RecalcTarget { get; set; }
        public abstract class recalcTarget : PX.Data.BQL.BqlString.Field<recalcTarget> { }

        [PXBool]
        [PXDefault(true)]
        [PXUIField(DisplayName = "Set Current Unit Prices")]
        public virtual bool? RecalcUnitPrices { get; set; }
        public abstract class recalcUnitPrices : PX.Data.BQL.BqlBool.Field<recalcUnitPrices> { }

        [PXBool]
        [PXDefault(true)]
        [PXUIField(DisplayName = "Recalculate Discounts")]
        public virtual bool? RecalcDiscounts { get; set; }
        public abstract class recalcDiscounts : PX.Data.BQL.BqlBool.Field<recalcDiscounts> { }
    }
}
