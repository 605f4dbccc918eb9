/*
 * Stores pricing messages as database rows, each keyed to a document and, optionally, a line
 * through TranType, RefNbr and LineNbr. RefNbr carries eleven parent links that cover sales orders
 * and lines, AR invoices and lines, CRM opportunities, quotes and quote products, and field
 * service orders, appointments and their lines. The framework finds a message's parent by matching
 * those key fields of the current message row. Quote-related links compare the quote GUID,
 * converted to a string, with RefNbr, while the others compare document type and number. Severity
 * and MessageText carry the same two values as the PriceResponseMessage transfer class.
 */
using PX.Data;
using PX.Objects.AR;
using PX.Objects.CR;
using PX.Objects.FS;
using PX.Objects.SO;
using System;

namespace IxraTia.DACs
{
    /// <summary>
    /// PXCacheName sets the display name the framework uses for this table's cache.
    /// </summary>
    [Serializable]
    [PXCacheName("RPMMessage")]
    public class RPMMessage : PXBqlTable, IBqlTable
    {
        #region Columns

        #region Id
        /// <summary>
        /// The database-generated identity is the only key, so any number of messages may share the
        /// same document and line.
        /// </summary>
        [PXDBIdentity(IsKey = true)]
        [PXUIField(DisplayName = "Id")]
        public virtual int? Id { get; set; }
        public abstract class id : PX.Data.BQL.BqlInt.Field<id> { }
        #endregion

        #region Active
        /// <summary>
        /// Defaults to true when a row is inserted without a value.
        /// </summary>
        [PXDBBool]
        [PXDefault(true)]
        [PXUIField(DisplayName = "Active")]
        public virtual bool? Active { get; set; }
        public abstract class active : PX.Data.BQL.BqlBool.Field<active> { }
        #endregion

        #region Tstamp
        /// <summary>
        /// Row version kept by the database. The framework compares it on update, so a message
        /// changed in another session fails to save instead of being silently overwritten.
        /// </summary>
        [PXDBTimestamp]
        [PXUIField(DisplayName = "Tstamp")]
        public virtual byte[] Tstamp { get; set; }
        public abstract class tstamp : PX.Data.BQL.BqlByteArray.Field<tstamp> { }
        #endregion

        #region CreatedByID
        /// <summary>
        /// This field and the five audit fields below are filled by the framework with the user,
        /// screen and time of the insert and of the last update.
        /// </summary>
        [PXDBCreatedByID]
        public virtual Guid? CreatedByID { get; set; }
        public abstract class createdByID : PX.Data.BQL.BqlGuid.Field<createdByID> { }
        #endregion

        #region CreatedByScreenID
        [PXDBCreatedByScreenID]
        public virtual string CreatedByScreenID { get; set; }
        public abstract class createdByScreenID : PX.Data.BQL.BqlString.Field<createdByScreenID> { }
        #endregion

        #region CreatedDateTime
        [PXDBCreatedDateTime]
        [PXUIField(DisplayName = "Created Date Time")]
        public virtual DateTime? CreatedDateTime { get; set; }
        public abstract class createdDateTime : PX.Data.BQL.BqlDateTime.Field<createdDateTime> { }
        #endregion

        #region LastModifiedByID
        [PXDBLastModifiedByID]
        public virtual Guid? LastModifiedByID { get; set; }
        public abstract class lastModifiedByID : PX.Data.BQL.BqlGuid.Field<lastModifiedByID> { }
        #endregion

        #region LastModifiedByScreenID
        [PXDBLastModifiedByScreenID]
        public virtual string LastModifiedByScreenID { get; set; }
        public abstract class lastModifiedByScreenID : PX.Data.BQL.BqlString.Field<lastModifiedByScreenID> { }
        #endregion

        #region LastModifiedDateTime
        [PXDBLastModifiedDateTime]
        [PXUIField(DisplayName = "Last Modified Date Time")]
        public virtual DateTime? LastModifiedDateTime { get; set; }
        public abstract class lastModifiedDateTime : PX.Data.BQL.BqlDateTime.Field<lastModifiedDateTime> { }
        #endregion

        #region Noteid
        /// <summary>
        /// PXNote gives each row a note ID that links it to notes and attached files.
        /// </summary>
        [PXNote]
        [PXUIField(DisplayName = "Noteid")]
        public virtual Guid? Noteid { get; set; }
        public abstract class noteid : PX.Data.BQL.BqlGuid.Field<noteid> { }
        #endregion

        #region MessageText
        /// <summary>
        /// Holds up to 500 Unicode characters of message text.
        /// </summary>
        [PXDBString(500, IsUnicode = true, InputMask = "")]
        [PXUIField(DisplayName = "Message", Enabled = true)]
        public virtual string MessageText { get; set; }
        public abstract class messageText : PX.Data.BQL.BqlString.Field<messageText> { }
        #endregion

        #region Severity
        /// <summary>
        /// Up to 10 characters. No list of allowed values is enforced on this column.
        /// </summary>
        [PXDBString(10, IsUnicode = true, InputMask = "")]
        [PXUIField(DisplayName = "Severity")]
        public virtual string Severity { get; set; }
        public abstract class severity : PX.Data.BQL.BqlString.Field<severity> { }
        #endregion

        #region TranType
        /// <summary>
        /// Fixed three-character column holding the parent's sales order type, AR document type or
        /// service order type. The quote, opportunity and quote product links do not read it.
        /// </summary>
        [PXDBString(3, IsFixed = true, InputMask = "")]
        public virtual string TranType { get; set; }
        public abstract class tranType : PX.Data.BQL.BqlString.Field<tranType> { }
        #endregion

        #region RefNbr
        /// <summary>
        /// Each PXParent names one possible parent type and matches when that parent's keys equal
        /// this row's TranType, RefNbr and, for line parents, LineNbr. For quotes, RefNbr holds a
        /// GUID string, which is 36 characters and fits the 40-character column. A single quote
        /// GUID can match both CRQuote by quoteID and CROpportunity by defQuoteID. The four
        /// PXDBDefault attributes copy the current order, invoice, service order or appointment
        /// number into RefNbr on save. This lets a message created before its document is numbered
        /// still point to that document.
        /// </summary>
        [PXParent(typeof(Select<SOOrder,
            Where<
                SOOrder.orderType, Equal<Current<RPMMessage.tranType>>,
                And<
                    SOOrder.orderNbr, Equal<Current<RPMMessage.refNbr>>
                >
            >
        >))]
        [PXParent(typeof(Select<ARInvoice,
            Where<
                ARInvoice.docType, Equal<Current<RPMMessage.tranType>>,
                And<
                    ARInvoice.refNbr, Equal<Current<RPMMessage.refNbr>>
                >
            >
        >))]
        [PXParent(typeof(Select<CROpportunityProducts,
            Where<
                CROpportunityProducts.lineNbr, Equal<Current<RPMMessage.lineNbr>>,
                And<
                    ConvertToStr<CROpportunityProducts.quoteID>, Equal<Current<RPMMessage.refNbr>>
                >
            >
        >))]
        [PXParent(typeof(Select<CRQuote,
            Where<
                ConvertToStr<CRQuote.quoteID>, Equal<Current<RPMMessage.refNbr>>
            >
        >))]
        [PXParent(typeof(Select<CROpportunity,
            Where<
                ConvertToStr<CROpportunity.defQuoteID>, Equal<Current<RPMMessage.refNbr>>
            >
        >))]
        [PXParent(typeof(Select<FSAppointmentDet,
            Where<
                FSAppointmentDet.srvOrdType, Equal<Current<RPMMessage.tranType>>,
                And<FSAppointmentDet.refNbr, Equal<Current<RPMMessage.refNbr>>,
                    And<FSAppointmentDet.lineNbr, Equal<Current<RPMMessage.lineNbr>>
                >>
            >
        >))]
        [PXParent(typeof(Select<FSAppointment,
            Where<
                FSAppointment.srvOrdType, Equal<Current<RPMMessage.tranType>>,
                And<
                    FSAppointment.refNbr, Equal<Current<RPMMessage.refNbr>>
                >
            >
        >))]
        [PXParent(typeof(Select<FSSODet,
            Where<
                FSSODet.srvOrdType, Equal<Current<RPMMessage.tranType>>,
                And<
                    FSSODet.refNbr, Equal<Current<RPMMessage.refNbr>>, 
                    And<FSSODet.lineNbr, Equal<Current<RPMMessage.lineNbr>>
                >>
            >
        >))]
        [PXParent(typeof(Select<FSServiceOrder,
            Where<
                FSServiceOrder.srvOrdType, Equal<Current<RPMMessage.tranType>>,
                And<
                    FSServiceOrder.refNbr, Equal<Current<RPMMessage.refNbr>>
                >
            >
        >))]
        [PXParent(typeof(Select<ARTran,
            Where<
                ARTran.tranType, Equal<Current<RPMMessage.tranType>>,
                And<
                    ARTran.refNbr, Equal<Current<RPMMessage.refNbr>>, 
                    And<ARTran.lineNbr, Equal<Current<RPMMessage.lineNbr>>
                >>
            >
        >))]
        [PXParent(typeof(Select<SOLine,
            Where<
                SOLine.orderType, Equal<Current<RPMMessage.tranType>>,
                And<
                    SOLine.orderNbr, Equal<Current<RPMMessage.refNbr>>,
                    And<SOLine.lineNbr, Equal<Current<RPMMessage.lineNbr>>
                >>
            >
        >))]
        [PXDBDefault(typeof(SOOrder.orderNbr))]
        [PXDBDefault(typeof(ARInvoice.refNbr))]
        [PXDBDefault(typeof(FSServiceOrder.refNbr))]
        [PXDBDefault(typeof(FSAppointment.refNbr))]
        [PXDBString(40, IsUnicode = true, InputMask = "")]
        [PXUIField(DisplayName = "Ref Nbr", Enabled = false)]
        public virtual string RefNbr { get; set; }
        public abstract class refNbr : PX.Data.BQL.BqlString.Field<refNbr> { }
        #endregion

        #region LineNbr
        /// <summary>
        /// Line number of the parent line. Line-level links match on it and header links ignore it,
        /// so it can stay null for header messages.
        /// </summary>
        [PXDBInt()]
        public virtual Int32? LineNbr { get; set; }
        public abstract class lineNbr : PX.Data.BQL.BqlInt.Field<lineNbr> { }
        #endregion

        #region DocumentLevelMessage
        /// <summary>
        /// Defaults to true on insert regardless of LineNbr. None of the parent links read it.
        /// </summary>
        [PXDBBool]
        [PXDefault(true)]
        [PXUIField(DisplayName = "DocumentLevelMessage")]
        public virtual bool? DocumentLevelMessage { get; set; }
        public abstract class documentLevelMessage : PX.Data.BQL.BqlBool.Field<documentLevelMessage> { }
        #endregion

        #endregion
    }
}
