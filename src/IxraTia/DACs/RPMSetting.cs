/*
 * Declares the per-branch RPM settings row: connection fields, a pricing switch and mode, a price
 * option, the date each document type is priced by, and a currency override. The integer fields
 * that carry list attributes take their allowed values and labels from the attribute classes
 * below, which pair each value with the label at the same index. Every integer and bool field
 * other than Id and BranchID has a PXDefault of 0 or false, so a new row starts at the first item
 * of each list (for example, Customer for the pricing mode and Order Date for sales orders).
 */
using PX.Data;
using System;
namespace IxraTia.DACs
{
	/// <summary>
	/// RPM connection and pricing settings, one row per branch; every lookup is by the user's branch.
	/// </summary>
	[Serializable]
	[PXCacheName("RPMSetting")]
	public class RPMSetting : PXBqlTable, IBqlTable
	{
		#region Id
		/// <summary>
		/// Rows are keyed by this database identity, not by BranchID.
		/// </summary>
		[PXDBIdentity(IsKey = true)]
		[PXUIField(DisplayName = "Id")]
		public virtual int? Id { get; set; }
		public abstract class id : PX.Data.BQL.BqlInt.Field<id> { }
		#endregion
		#region BranchID
		/// <summary>
		/// Has no default, so a row can be saved with no branch.
		/// </summary>
		[PXDBInt()]
		[PXUIField(DisplayName = "Branch")]
		public virtual int? BranchID { get; set; }
		public abstract class branchID : PX.Data.BQL.BqlInt.Field<branchID> { }
		#endregion
		#region ActivatePricing
		/// <summary>
		/// Pricing stays off for a new row until this field is set.
		/// </summary>
		[PXDBBool()]
		[PXDefault(false)]
		[PXUIField(DisplayName = "Activate Pricing")]
		public virtual bool? ActivatePricing { get; set; }
		public abstract class activatePricing : PX.Data.BQL.BqlBool.Field<activatePricing> { }
		#endregion
		#region RPMCompanyID
		/// <summary>
		/// The lengths 100 here and 500 for the URL limit what the string fields accept.
		/// </summary>
		[PXDBString(100, IsUnicode = true)]
		[PXUIField(DisplayName = "RPM Company ID")]
		public virtual string RPMCompanyID { get; set; }
		public abstract class rPMCompanyID : PX.Data.BQL.BqlString.Field<rPMCompanyID> { }
		#endregion
		#region WebServiceURL
		[PXDBString(500, IsUnicode = true)]
		[PXUIField(DisplayName = "Web Service URL")]
		public virtual string WebServiceURL { get; set; }
		public abstract class webServiceURL : PX.Data.BQL.BqlString.Field<webServiceURL> { }
		#endregion
		#region PricingModeID
		[PXDBInt()]
		[PXDefault(0)]
		[PricingModeID]
		[PXUIField(DisplayName = "Pricing Mode")]
		public virtual int? PricingModeID { get; set; }
		public abstract class pricingModeID : PX.Data.BQL.BqlInt.Field<pricingModeID> { }
		#endregion
		#region UsrGetPriceOption
		/// <summary>
		/// Unlike the other integer settings, it has no list attribute, so any integer is accepted
		/// and the screen shows the number itself.
		/// </summary>
		[PXDBInt()]
		[PXDefault(0)]
		[PXUIField(DisplayName = "Get Price Option")]
		public virtual int? UsrGetPriceOption { get; set; }
		public abstract class usrGetPriceOption : PX.Data.BQL.BqlInt.Field<usrGetPriceOption> { }
		#endregion
		#region InvoiceBasisDateID
		[PXDBInt()]
		[PXDefault(0)]
		[InvoiceBasisDateID]
		[PXUIField(DisplayName = "Invoice Basis Date")]
		public virtual int? InvoiceBasisDateID { get; set; }
		public abstract class invoiceBasisDateID : PX.Data.BQL.BqlInt.Field<invoiceBasisDateID> { }
		#endregion
		#region SalesOrderBasisDateID
		[PXDBInt()]
		[PXDefault(0)]
		[SalesOrderBasisDateID]
		[PXUIField(DisplayName = "Sales Order Basis Date")]
		public virtual int? SalesOrderBasisDateID { get; set; }
		public abstract class salesOrderBasisDateID : PX.Data.BQL.BqlInt.Field<salesOrderBasisDateID> { }
		#endregion
		#region UsrServiceOrderBasisDateID
		/// <summary>
		/// The list attribute here is ServiceOrderBasisDateID, so the default 0 means Execution
		/// Date.
		/// </summary>
		[PXDBInt()]
		[PXDefault(0)]
		[ServiceOrderBasisDateID]
		[PXUIField(DisplayName = "Service Order Basis Date")]
		public virtual int? UsrServiceOrderBasisDateID { get; set; }
		public abstract class usrServiceOrderBasisDateID : PX.Data.BQL.BqlInt.Field<usrServiceOrderBasisDateID> { }
		#endregion
		#region UsrOverrideAcumaticaCurrencyConversion
		[PXDBBool()]
		[PXDefault(false)]
		[PXUIField(DisplayName = "Override Currency Conversion")]
		public virtual bool? UsrOverrideAcumaticaCurrencyConversion { get; set; }
		public abstract class usrOverrideAcumaticaCurrencyConversion : PX.Data.BQL.BqlBool.Field<usrOverrideAcumaticaCurrencyConversion> { }
		#endregion
	}

	/// <summary>Pricing modes; mode 2 is the one in which the screens ask the hybrid prompt.</summary>
	public static class RPMPricingMode
	{
		/// <summary>
		/// Same number as PricingModeIDAttribute.Warehouse, so a branch whose mode shows as
		/// Warehouse has PricingModeID equal to Hybrid.
		/// </summary>
		public const int Hybrid = 2;
	}

	public class PricingModeIDAttribute : PXIntListAttribute
	{
		public const int Customer = 0;
		public const int CustomerPriceClass = 1;
		public const int Warehouse = 2;
		public PricingModeIDAttribute() : base(new[] { Customer, CustomerPriceClass, Warehouse }, new[] { "Customer", "Customer Price Class", "Warehouse" }) { }
	}

	public class InvoiceBasisDateIDAttribute : PXIntListAttribute
	{
		public const int InvoiceDate = 0;
		public const int InvoiceDueDate = 1;
		public const int DiscountDate = 2;
		public InvoiceBasisDateIDAttribute() : base(new[] { InvoiceDate, InvoiceDueDate, DiscountDate }, new[] { "Invoice Date", "Invoice Due Date", "Discount Date" }) { }
	}

	public class SalesOrderBasisDateIDAttribute : PXIntListAttribute
	{
		public const int OrderDate = 0;
		public const int RequestDate = 1;
		public const int DueDate = 2;
		/// <summary>
		/// This constant is 3, while InvoiceBasisDateIDAttribute.InvoiceDate is 0, so each constant
		/// must be qualified by its class to say which list it belongs to.
		/// </summary>
		public const int InvoiceDate = 3;
		public const int ShipDate = 4;
		public SalesOrderBasisDateIDAttribute() : base(new[] { OrderDate, RequestDate, DueDate, InvoiceDate, ShipDate }, new[] { "Order Date", "Request Date", "Due Date", "Invoice Date", "Ship Date" }) { }
	}

	public class ServiceOrderBasisDateIDAttribute : PXIntListAttribute
	{
		public const int ExecutionDate = 0;
		public const int ScheduledDate = 1;
		public ServiceOrderBasisDateIDAttribute() : base(new[] { ExecutionDate, ScheduledDate }, new[] { "Execution Date", "Scheduled Date" }) { }
	}
}
