/*
 * Defines a stored record of one pricing result: the price schedule chosen and its rank, whether a
 * price was found, the resulting unit price, and a status code and error message, tagged with a
 * diagnostic run number. Rows are keyed only by a database identity, so nothing here ties a row to
 * a specific document line; any such link comes from the code that writes these rows. Every value
 * except the adjustments flag is persisted. The framework fills in the audit, concurrency and note
 * columns.
 */
using System;
using PX.Objects.IN;
using PX.Data;
using PX.Objects.GL;
using PX.Objects.AR;
using PX.Objects.SO;
using PX.Objects.CM;
using PX.Objects.CA;
using PX.Objects.CS;
using PX.Objects.CR;
using PX.Objects.CT;
using PX.Objects.TX;
using PX.Objects.FA;
using PX.Objects.FS;
using PX.Objects.PO;
using PX.Objects.BQLConstants;
using PX.Api;

namespace IxraTia.DACs
{
	[Serializable]
	[PXCacheName("RPMDocumentLine")]
	public class RPMDocumentLine : PXBqlTable, IBqlTable
	{
		#region Id
		public abstract class id : PX.Data.BQL.BqlInt.Field<id> { }
        /// <summary>
        /// The database assigns this on insert, so until the row is saved the framework holds a
        /// temporary placeholder and a new row's Id must not be treated as final.
        /// </summary>
        [PXDBIdentity(IsKey = true)]
		[PXUIField(DisplayName = "Id")]
		public virtual int? Id
		{
			get;
			set;
		}
		#endregion
		#region DynamicChoice
		public abstract class dynamicChoice : PX.Data.BQL.BqlBool.Field<dynamicChoice> { }
		[PXDBBool()]
		[PXUIField(DisplayName = "Dynamic Choice")]
		public virtual bool? DynamicChoice
		{
			get;
			set;
		}
		#endregion
		#region PriceScheduleName
		public abstract class priceScheduleName : PX.Data.BQL.BqlString.Field<priceScheduleName> { }
        /// <summary>
        /// Up to 200 Unicode characters, the same limit as PriceScheduleID below.
        /// </summary>
        [PXDBString(200, IsUnicode = true, InputMask = "")]
        [PXUIField(DisplayName = "Schedule")]
		public virtual string PriceScheduleName
		{
			get;
			set;
		}
		#endregion
		#region Rank
		public abstract class rank : PX.Data.BQL.BqlInt.Field<rank> { }
		[PXDBInt()]
        [PXUIField(DisplayName = "Rank")]
		public virtual int? Rank
		{
			get;
			set;
		}
		#endregion
		#region PriceScheduleID
		public abstract class priceScheduleID : PX.Data.BQL.BqlString.Field<priceScheduleID> { }
        [PXDBString(200, IsUnicode = true, InputMask = "")]
        [PXUIField(DisplayName = "Price Schedule ID")]
		public virtual string PriceScheduleID
		{
			get;
			set;
		}
		#endregion
		#region ModifiedUnitPrice
		public abstract class modifiedUnitPrice : PX.Data.BQL.BqlDecimal.Field<modifiedUnitPrice> { }
        /// <summary>
        /// Stored with five decimal places, so 12.345678 is kept as 12.34568; comparisons with
        /// other prices should allow for that rounding.
        /// </summary>
        [PXDBDecimal(5)]
        [PXUIField(DisplayName = "Modified Unit Price")]
		public virtual decimal? ModifiedUnitPrice
		{
			get;
			set;
		}
		#endregion
		#region PriceWasFound
		public abstract class priceWasFound : PX.Data.BQL.BqlBool.Field<priceWasFound> { }
		[PXDBBool()]
        [PXUIField(DisplayName = "Price Was Found")]
		public virtual bool? PriceWasFound
		{
			get;
			set;
		}
		#endregion
		#region PricingDiagnosticRunID
		public abstract class pricingDiagnosticRunID : PX.Data.BQL.BqlInt.Field<pricingDiagnosticRunID> { }
		/// <summary>
		/// Plain integer with no default or declared link, so grouping rows by run depends entirely
		/// on callers setting it.
		/// </summary>
		[PXDBInt()]
        [PXUIField(DisplayName = "Pricing Diagnostic Run ID")]
		public virtual int? PricingDiagnosticRunID
		{
			get;
			set;
		}
		#endregion
		#region StatusCode
		public abstract class statusCode : PX.Data.BQL.BqlInt.Field<statusCode> { }
        [PXDBInt()]
        [PXUIField(DisplayName = "Status Code")]
		public virtual int? StatusCode
		{
			get;
			set;
		}
		#endregion
		#region ErrorMessage
		public abstract class errorMessage : PX.Data.BQL.BqlString.Field<errorMessage> { }
        /// <summary>
        /// No length is given for this string, unlike the 200-character schedule fields above.
        /// </summary>
        [PXDBString(IsUnicode = true, InputMask = "")]
        [PXUIField(DisplayName = "Error Message")]
		public virtual string ErrorMessage
		{
			get;
			set;
		}
		#endregion
		#region PriceAdjustments
		public abstract class priceAdjustments : PX.Data.BQL.BqlBool.Field<priceAdjustments> { }
		/// <summary>
		/// Unbound: PXBool is not persisted, so this flag is empty on every row read from the
		/// database until code sets it in memory.
		/// </summary>
		[PXBool()]
        [PXUIField(DisplayName = "Price Adjustments")]
		public virtual bool? PriceAdjustments
		{
			get;
			set;
		}
		#endregion
		#region Tstamp
		public abstract class tstamp : PX.Data.BQL.BqlByteArray.Field<tstamp> { }
		/// <summary>
		/// Row version the framework checks for optimistic concurrency; a save fails if the row
		/// changed since it was read.
		/// </summary>
		[PXDBTimestamp()]
        [PXUIField(DisplayName = "Tstamp")]
		public virtual byte[] Tstamp
		{
			get;
			set;
		}
		#endregion
		#region CreatedByID
		public abstract class createdByID : PX.Data.BQL.BqlGuid.Field<createdByID> { }
		/// <summary>
		/// This and the audit columns after it are filled by the framework on insert and update,
		/// not by code here.
		/// </summary>
		[PXDBCreatedByID()]
		public virtual Guid? CreatedByID
		{
			get;
			set;
		}
		#endregion
		#region CreatedByScreenID
		public abstract class createdByScreenID : PX.Data.BQL.BqlString.Field<createdByScreenID> { }
		[PXDBCreatedByScreenID()]
		public virtual string CreatedByScreenID
		{
			get;
			set;
		}
		#endregion
		#region CreatedDateTime
		public abstract class createdDateTime : PX.Data.BQL.BqlDateTime.Field<createdDateTime> { }
		[PXDBCreatedDateTime()]
        [PXUIField(DisplayName = "Created Date Time")]
		public virtual DateTime? CreatedDateTime
		{
			get;
			set;
		}
		#endregion
		#region LastModifiedByID
		public abstract class lastModifiedByID : PX.Data.BQL.BqlGuid.Field<lastModifiedByID> { }
		[PXDBLastModifiedByID()]
		public virtual Guid? LastModifiedByID
		{
			get;
			set;
		}
		#endregion
		#region LastModifiedByScreenID
		public abstract class lastModifiedByScreenID : PX.Data.BQL.BqlString.Field<lastModifiedByScreenID> { }
		[PXDBLastModifiedByScreenID()]
		public virtual string LastModifiedByScreenID
		{
			get;
			set;
		}
		#endregion
		#region LastModifiedDateTime
		public abstract class lastModifiedDateTime : PX.Data.BQL.BqlDateTime.Field<lastModifiedDateTime> { }
		[PXDBLastModifiedDateTime()]
        [PXUIField(DisplayName = "Last Modified Date Time")]
		public virtual DateTime? LastModifiedDateTime
		{
			get;
			set;
		}
		#endregion
		#region Noteid
		public abstract class noteid : PX.Data.BQL.BqlGuid.Field<noteid> { }
		/// <summary>
		/// Gives the row a note identifier so notes and attachments can hang off it.
		/// </summary>
		[PXNote()]
        [PXUIField(DisplayName = "Noteid")]
		public virtual Guid? Noteid
		{
			get;
			set;
		}
		#endregion
	}
}
