// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: document numbering shared by the document screens.
using System;
using System.Collections.Generic;
using System.Threading;
using PX.Data;

namespace PX.Objects.Common
{
    /// <summary>
    /// Numbers of new documents: a temporary number ("&lt;NEW1&gt;"...) while the document is unsaved,
    /// replaced at its first save by the next number of its sequence (prefix + six digits, e.g. "SO000001").
    /// </summary>
    internal static class DocumentNumbering
    {
        private const string TemporaryPrefix = "<NEW";
        private static int lastTemporary;

        public static string NewTemporaryNumber() => TemporaryPrefix + Interlocked.Increment(ref lastTemporary) + ">";

        public static bool IsTemporary(string number) => number == null || number.StartsWith(TemporaryPrefix, StringComparison.Ordinal);

        /// <summary>A plain graph to read the saved rows with (the saving graph's cache holds rows being renumbered).</summary>
        public static PXGraph StoredRowsReader() => PXGraph.CreateInstance<PXGraph>();

        /// <summary>The number after the highest used number of the sequence.</summary>
        public static string Next(string prefix, IEnumerable<string> usedNumbers)
        {
            int last = 0;
            foreach (string used in usedNumbers)
            {
                if (used == null || !used.StartsWith(prefix, StringComparison.Ordinal)) continue;
                if (int.TryParse(used.Substring(prefix.Length), out int n) && n > last) last = n;
            }
            return prefix + (last + 1).ToString("D6");
        }
    }
}
