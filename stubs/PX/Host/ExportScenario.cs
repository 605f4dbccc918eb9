// Stand-in of the host ERP framework (plain, in memory), written from this package's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using PX.Data;

namespace PX.Api
{
    /// <summary>
    /// The host's export scenario, as the example host and the tests drive it: lists a provider's
    /// objects and fields, and exports rows of an object through the provider.
    /// </summary>
    public static class ExportScenario
    {
        public static string[] GetObjects(IPXSYProvider provider)
        {
            return provider.GetSchemaObjects();
        }

        public static PXFieldState[] GetFields(IPXSYProvider provider, string objectName)
        {
            return provider.GetSchemaFields(objectName);
        }

        /// <summary>
        /// Runs provider.Export for the object with a table of the given columns and rows (values by column,
        /// in column order). Returns, per given row: whether the provider marked it processed and whether it
        /// reported the row through the callback. The provider's exceptions reach the caller.
        /// </summary>
        public static List<(int RowNumber, bool IsProcessed, bool Reported)> Export(IPXSYProvider provider, string objectName,
            IEnumerable<string> columns, IEnumerable<IEnumerable<string>> rows, bool breakOnError)
        {
            var table = new PXSYTable(columns);
            foreach (IEnumerable<string> values in rows)
                table.Rows.Add(new PXSYRow(values));

            var reported = new HashSet<int>();
            provider.Export(objectName, table, breakOnError, result => reported.Add(result.RowNumber));

            return table.Rows
                .Select((row, i) => (i, row.IsProcessed, reported.Contains(i)))
                .ToList();
        }
    }
}
