// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: general ledger accounts, subaccounts, company, account/branch attributes.
using System;
using PX.Data;

namespace PX.Objects.GL
{
    [Serializable]
    [PXCacheName("Account")]
    public class Account : PXBqlTable, IBqlTable
    {
        [PXDBIdentity(IsKey = true)]
        [PXUIField(DisplayName = "Account ID")]
        public virtual int? AccountID { get; set; }
        public abstract class accountID : PX.Data.BQL.BqlInt.Field<accountID> { }

        [PXDBString(10, IsUnicode = true)]
        [PXUIField(DisplayName = "Account")]
        public virtual string AccountCD { get; set; }
        public abstract class accountCD : PX.Data.BQL.BqlString.Field<accountCD> { }

        [PXDBString(60, IsUnicode = true)]
        [PXUIField(DisplayName = "Description")]
        public virtual string Description { get; set; }
        public abstract class description : PX.Data.BQL.BqlString.Field<description> { }

        [PXDBBool]
        [PXDefault(true)]
        [PXUIField(DisplayName = "Active")]
        public virtual bool? Active { get; set; }
        public abstract class active : PX.Data.BQL.BqlBool.Field<active> { }
    }

    [Serializable]
    [PXCacheName("Subaccount")]
    public class Sub : PXBqlTable, IBqlTable
    {
        [PXDBIdentity(IsKey = true)]
        [PXUIField(DisplayName = "Subaccount ID")]
        public virtual int? SubID { get; set; }
        public abstract class subID : PX.Data.BQL.BqlInt.Field<subID> { }

        [PXDBString(30, IsUnicode = true)]
        [PXUIField(DisplayName = "Subaccount")]
        public virtual string SubCD { get; set; }
        public abstract class subCD : PX.Data.BQL.BqlString.Field<subCD> { }

        [PXDBString(60, IsUnicode = true)]
        [PXUIField(DisplayName = "Description")]
        public virtual string Description { get; set; }
        public abstract class description : PX.Data.BQL.BqlString.Field<description> { }

        [PXDBBool]
        [PXDefault(true)]
        [PXUIField(DisplayName = "Active")]
        public virtual bool? Active { get; set; }
        public abstract class active : PX.Data.BQL.BqlBool.Field<active> { }
    }

    [Serializable]
    [PXCacheName("Company")]
    public class Company : PXBqlTable, IBqlTable
    {
        [PXDBString(128, IsKey = true, IsUnicode = true)]
        [PXUIField(DisplayName = "Company")]
        public virtual string CompanyCD { get; set; }
        public abstract class companyCD : PX.Data.BQL.BqlString.Field<companyCD> { }

        [PXDBString(5, IsUnicode = true)]
        [PXUIField(DisplayName = "Base Currency")]
        public virtual string BaseCuryID { get; set; }
        public abstract class baseCuryID : PX.Data.BQL.BqlString.Field<baseCuryID> { }
    }

    /// <summary>A GL account field (a stored int) of a row whose branch is in <c>branchField</c>.</summary>
    public class AccountAttribute : PXDBIntAttribute
    {
        /// <summary>
        /// Only the branch field is used by the constructor; DisplayName, Visibility,
        /// DescriptionField and Enabled are kept but never applied, so no account lookup or
        /// validation happens, unlike the framework attribute, which selects and checks the
        /// account.
        /// </summary>
        public AccountAttribute(Type branchField) { BranchField = branchField; }
        public Type BranchField { get; }
        public string DisplayName { get; set; }
        public PXUIVisibility Visibility { get; set; }
        public Type DescriptionField { get; set; }
        public bool Enabled { get; set; } = true;
    }

    /// <summary>A GL subaccount field (a stored int) of a row whose branch is in <c>branchField</c>.</summary>
    public class SubAccountAttribute : PXDBIntAttribute
    {
        public SubAccountAttribute(Type branchField) { BranchField = branchField; }
        public Type BranchField { get; }
        public string DisplayName { get; set; }
        public PXUIVisibility Visibility { get; set; }
        public Type DescriptionField { get; set; }
        public bool Enabled { get; set; } = true;
    }

    /// <summary>
    /// A branch field: its default is the value of <c>sourceType</c> (the user's branch for
    /// <c>AccessInfo.branchID</c>). The package places it only on unbound fields (IsDBField = false).
    /// </summary>
    public class BranchAttribute : PXDefaultAttribute
    {
        /// <summary>
        /// This is only a default here: it binds no field type or selector and checks nothing on
        /// save, unlike the framework branch field; the second constructor ignores searchType,
        /// hideBranchField, useDefaulting and isDetail, and IsDBField is stored but never read.
        /// </summary>
        public BranchAttribute(Type sourceType) : base(sourceType) { PersistingCheck = PXPersistingCheck.Nothing; }

        public BranchAttribute(Type sourceType, Type searchType, bool hideBranchField, bool useDefaulting, bool isDetail)
            : base(sourceType) { PersistingCheck = PXPersistingCheck.Nothing; }

        public bool IsDBField { get; set; } = true;
    }
}
