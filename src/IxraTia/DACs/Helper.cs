/*
 * Wraps two status strings and the integer 4 as BQL constants so that queries can compare fields
 * against them.
 */
namespace IxraTia.DACs
{
	/// <summary>BQL constants of the rebate batch.</summary>
	public static class Helper
	{
		public class newStatus : PX.Data.BQL.BqlString.Constant<newStatus> { public newStatus() : base("New") { } }
		public class pendingStatus : PX.Data.BQL.BqlString.Constant<pendingStatus> { public pendingStatus() : base("Pending") { } }
		public class payablesInvoiceID : PX.Data.BQL.BqlInt.Constant<payablesInvoiceID> { public payablesInvoiceID() : base(4) { } }
	}
}
