/*
 * Declares the row shape of a pricing diagnostic run: a database identity key, a run time, and two
 * Unicode text fields holding a short summary and the full result data.
 */
using PX.Data;
using System;
namespace IxraTia.DACs
{
	/// <summary>
	/// One pricing diagnostic run as RPM returns it; rows live only in the diagnostics inquiry.
	/// </summary>
	[Serializable]
	[PXHidden]
	[PXCacheName("RPMPricingDiagnostic")]
	public class RPMPricingDiagnostic : PXBqlTable, IBqlTable
	{
		#region Id
		/// <summary>
		/// PXDBIdentity lets the database assign Id when a row is inserted, and it is the table's
		/// only key.
		/// </summary>
		[PXDBIdentity(IsKey = true)]
		[PXUIField(DisplayName = "Id")]
		public virtual int? Id { get; set; }
		public abstract class id : PX.Data.BQL.BqlInt.Field<id> { }
		#endregion
		#region RunDateTime
		/// <summary>
		/// PXDate, unlike the PXDB attributes on the other fields, is unbound, so the run time is
		/// neither stored in nor read from the database.
		/// </summary>
		[PXDate()]
		[PXUIField(DisplayName = "Run Date Time")]
		public virtual DateTime? RunDateTime { get; set; }
		public abstract class runDateTime : PX.Data.BQL.BqlDateTime.Field<runDateTime> { }
		#endregion
		#region ResultSummary
		/// <summary>
		/// With no length argument, the attribute sets no size limit on the text.
		/// </summary>
		[PXDBString(IsUnicode = true)]
		[PXUIField(DisplayName = "Result Summary")]
		public virtual string ResultSummary { get; set; }
		public abstract class resultSummary : PX.Data.BQL.BqlString.Field<resultSummary> { }
		#endregion
		#region ResultData
		[PXDBString(IsUnicode = true)]
		[PXUIField(DisplayName = "Result Data")]
		public virtual string ResultData { get; set; }
		public abstract class resultData : PX.Data.BQL.BqlString.Field<resultData> { }
		#endregion
	}
}
