// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: opportunities and quotes.
using System;
using PX.Data;

namespace PX.Objects.CR
{
    [Serializable]
    [PXCacheName("Opportunity")]
    public class CROpportunity : PXBqlTable, IBqlTable
    {
        /// <summary>A temporary number until the opportunity is saved, then numbered (OpportunityMaint).</summary>
        [PXDBString(15, IsKey = true, IsUnicode = true)]
        [PXUIField(DisplayName = "Opportunity ID")]
        public virtual string OpportunityID { get; set; }
        public abstract class opportunityID : PX.Data.BQL.BqlString.Field<opportunityID> { }

        /// <summary>The QuoteID of the opportunity's own products; given when the opportunity is inserted.</summary>
        [PXDBGuid]
        public virtual Guid? DefQuoteID { get; set; }
        public abstract class defQuoteID : PX.Data.BQL.BqlGuid.Field<defQuoteID> { }

        [PXDBString(1, IsFixed = true)]
        [PXDefault(CRQuoteType.Distribution)]
        [PXUIField(DisplayName = "Quote Type")]
        public virtual string PrimaryQuoteType { get; set; }
        public abstract class primaryQuoteType : PX.Data.BQL.BqlString.Field<primaryQuoteType> { }

        [PXDBInt]
        [PXUIField(DisplayName = "Business Account")]
        public virtual int? BAccountID { get; set; }
        public abstract class bAccountID : PX.Data.BQL.BqlInt.Field<bAccountID> { }

        [PXDBInt]
        [PXUIField(DisplayName = "Location")]
        public virtual int? LocationID { get; set; }
        public abstract class locationID : PX.Data.BQL.BqlInt.Field<locationID> { }

        [PXDBString(5, IsUnicode = true)]
        [PXUIField(DisplayName = "Currency")]
        public virtual string CuryID { get; set; }
        public abstract class curyID : PX.Data.BQL.BqlString.Field<curyID> { }

        [PXDBDate]
        [PXDefault(typeof(AccessInfo.businessDate))]
        [PXUIField(DisplayName = "Estimated Close Date")]
        public virtual DateTime? CloseDate { get; set; }
        public abstract class closeDate : PX.Data.BQL.BqlDateTime.Field<closeDate> { }

        /// <summary>Counter of the opportunity's product lines.</summary>
        [PXDBInt]
        [PXDefault(0)]
        public virtual int? ProductCntr { get; set; }
        public abstract class productCntr : PX.Data.BQL.BqlInt.Field<productCntr> { }
    }

    [Serializable]
    [PXCacheName("Quote")]
    public class CRQuote : PXBqlTable, IBqlTable
    {
        /// <summary>A temporary number until the quote is saved, then numbered (QuoteMaint).</summary>
        [PXDBString(15, IsKey = true, IsUnicode = true)]
        [PXUIField(DisplayName = "Quote Nbr.")]
        public virtual string QuoteNbr { get; set; }
        public abstract class quoteNbr : PX.Data.BQL.BqlString.Field<quoteNbr> { }

        /// <summary>The QuoteID of the quote's products; given when the quote is inserted.</summary>
        [PXDBGuid]
        public virtual Guid? QuoteID { get; set; }
        public abstract class quoteID : PX.Data.BQL.BqlGuid.Field<quoteID> { }

        [PXDBString(1, IsFixed = true)]
        [PXDefault(CRQuoteType.Distribution)]
        [PXUIField(DisplayName = "Type")]
        public virtual string QuoteType { get; set; }
        public abstract class quoteType : PX.Data.BQL.BqlString.Field<quoteType> { }

        [PXDBString(15, IsUnicode = true)]
        [PXUIField(DisplayName = "Opportunity ID")]
        public virtual string OpportunityID { get; set; }
        public abstract class opportunityID : PX.Data.BQL.BqlString.Field<opportunityID> { }

        [PXDBInt]
        [PXUIField(DisplayName = "Business Account")]
        public virtual int? BAccountID { get; set; }
        public abstract class bAccountID : PX.Data.BQL.BqlInt.Field<bAccountID> { }

        [PXDBInt]
        [PXUIField(DisplayName = "Location")]
        public virtual int? LocationID { get; set; }
        public abstract class locationID : PX.Data.BQL.BqlInt.Field<locationID> { }

        [PXDBString(5, IsUnicode = true)]
        [PXUIField(DisplayName = "Currency")]
        public virtual string CuryID { get; set; }
        public abstract class curyID : PX.Data.BQL.BqlString.Field<curyID> { }

        [PXDBDate]
        [PXDefault(typeof(AccessInfo.businessDate))]
        [PXUIField(DisplayName = "Date")]
        public virtual DateTime? DocumentDate { get; set; }
        public abstract class documentDate : PX.Data.BQL.BqlDateTime.Field<documentDate> { }

        /// <summary>Counter of the quote's product lines.</summary>
        [PXDBInt]
        [PXDefault(0)]
        public virtual int? ProductCntr { get; set; }
        public abstract class productCntr : PX.Data.BQL.BqlInt.Field<productCntr> { }
    }

    /// <summary>Values of CRQuote.QuoteType.</summary>
    internal static class CRQuoteType
    {
        public const string Distribution = "D";
    }
}
