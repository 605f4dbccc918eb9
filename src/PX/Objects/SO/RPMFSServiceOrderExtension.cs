/*
 * Extends field service orders with two generic text header values and two generic numeric header
 * values, stored as extra columns on the service order row.
 */
using PX.Data;
using PX.Objects.FS;

namespace PX.Objects.SO
{
    /// <summary>
    /// A cache extension of FSServiceOrder, so the values are saved with the service order itself.
    /// </summary>
    public sealed class RPMFSServiceOrderExtension : PXCacheExtension<FSServiceOrder>
    {
        #region UsrRPMHeaderStringValue1
        /// <summary>
        /// Up to 1000 Unicode characters. UsrRPMHeaderStringValue2 has the same limit.
        /// </summary>
        [PXDBString(1000, IsUnicode = true)]
        [PXUIField]
        public string UsrRPMHeaderStringValue1 { get; set; }
        public abstract class usrRPMHeaderStringValue1 : PX.Data.BQL.BqlString.Field<usrRPMHeaderStringValue1> { }
        #endregion

        #region UsrRPMHeaderStringValue2
        [PXDBString(1000, IsUnicode = true)]
        [PXUIField]
        public string UsrRPMHeaderStringValue2 { get; set; }
        public abstract class usrRPMHeaderStringValue2 : PX.Data.BQL.BqlString.Field<usrRPMHeaderStringValue2> { }
        #endregion

        #region UsrRPMHeaderNumericValue1
        /// <summary>
        /// Nullable decimal with precision 19. It stays null until a value is set, and the second
        /// numeric field is identical.
        /// </summary>
        [PXDBDecimal(19)]
        [PXUIField]
        public decimal? UsrRPMHeaderNumericValue1 { get; set; }
        public abstract class usrRPMHeaderNumericValue1 : PX.Data.BQL.BqlDecimal.Field<usrRPMHeaderNumericValue1> { }
        #endregion

        #region UsrRPMHeaderNumericValue2
        [PXDBDecimal(19)]
        [PXUIField]
        public decimal? UsrRPMHeaderNumericValue2 { get; set; }
        public abstract class usrRPMHeaderNumericValue2 : PX.Data.BQL.BqlDecimal.Field<usrRPMHeaderNumericValue2> { }
        #endregion
    }
}
