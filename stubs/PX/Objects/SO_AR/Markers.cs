// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: reflection helpers of PX.Objects.CN.Common.Extensions, and the PX.Objects namespaces the package imports without using anything from them.
using System.Collections.Generic;
using System.Reflection;
using PX.Data;

namespace PX.Objects.CN.Common.Extensions
{
    public static class ObjectPropertyExtensions
    {
        /// <summary>The value of the entity's public property of that name; default(T) when there is no such property or its value is null.</summary>
        public static T GetPropertyValue<T>(this object entity, string propertyName)
        {
            PropertyInfo property = entity?.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
            object value = property?.GetValue(entity);
            return value == null ? default(T) : (T)value;
        }
    }

    public static class CacheInsertExtensions
    {
        /// <summary>Inserts each item into the cache (as cache.Insert does); returns the inserted rows.</summary>
        public static IEnumerable<object> InsertAll(this PXCache cache, IEnumerable<object> items)
        {
            List<object> inserted = new List<object>();
            foreach (object item in items) inserted.Add(cache.Insert(item));
            return inserted;
        }
    }
}

// The package imports these namespaces but uses nothing from them.

namespace PX.Objects.AM { public static class ObjectsAMNamespace { } }
namespace PX.Objects.AR.BQL { public static class ObjectsARBQLNamespace { } }
namespace PX.Objects.AR.CCPaymentProcessing.Helpers { public static class ObjectsCCPaymentHelpersNamespace { } }
namespace PX.Objects.BQLConstants { public static class ObjectsBQLConstantsNamespace { } }
namespace PX.Objects.CA { public static class ObjectsCANamespace { } }
namespace PX.Objects.CM.Extensions { public static class ObjectsCMExtensionsNamespace { } }
namespace PX.Objects.CN.Common.Services.DataProviders { public static class ObjectsCNDataProvidersNamespace { } }
namespace PX.Objects.CT { public static class ObjectsCTNamespace { } }
namespace PX.Objects.Common.DataIntegrity { public static class ObjectsDataIntegrityNamespace { } }
namespace PX.Objects.Common.Discount.Models { public static class ObjectsDiscountModelsNamespace { } }
namespace PX.Objects.Common.Exceptions { public static class ObjectsCommonExceptionsNamespace { } }
namespace PX.Objects.EP { public static class ObjectsEPNamespace { } }
namespace PX.Objects.Extensions.Discount { public static class ObjectsExtensionsDiscountNamespace { } }
namespace PX.Objects.Extensions.MultiCurrency { public static class ObjectsMultiCurrencyNamespace { } }
namespace PX.Objects.FA { public static class ObjectsFANamespace { } }
namespace PX.Objects.GL.FinPeriods { public static class ObjectsFinPeriodsNamespace { } }
namespace PX.Objects.GL.FinPeriods.TableDefinition { public static class ObjectsFinPeriodTablesNamespace { } }
namespace PX.Objects.PO { public static class ObjectsPONamespace { } }
namespace PX.Objects.SM { public static class ObjectsSMNamespace { } }
namespace PX.Objects.TX { public static class ObjectsTXNamespace { } }
