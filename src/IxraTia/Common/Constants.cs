/*
 * String constants naming properties of documents and lines, so that reflection code can look a
 * field up by name instead of through a typed member; nothing here checks that a given class has a
 * property of that name.
 */
namespace IxraTia.Common
{
	/// <summary>Names of the document and line properties that PricingHelper reads by reflection.</summary>
	public static class Constants
	{
		public const string PropLineNbr = "LineNbr";
		public const string PropRefNbr = "RefNbr";
		public const string PropQuoteID = "QuoteID";
		public const string PropOrderNbr = "OrderNbr";
		public const string PropInventoryID = "InventoryID";
		public const string PropSiteID = "SiteID";
		public const string PropUOM = "UOM";
		public const string PropDocDate = "DocDate";
		public const string PropDueDate = "DueDate";
		public const string PropDiscountDate = "DiscDate";
		public const string PropExecutionDate = "ExecutionDate";
		public const string PropScheduledDateTimeBegin = "ScheduledDateTimeBegin";
		public const string PropOrderDate = "OrderDate";
		public const string PropRequestDate = "RequestDate";
		public const string PropInvoiceDate = "InvoiceDate";
		public const string PropShippedDate = "ShipDate";
		/// <summary>
		/// Same value as PropDocDate, so a line's date is read from the DocDate property.
		/// </summary>
		public const string PropLineDate = "DocDate";
	}
}
