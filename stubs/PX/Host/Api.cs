// Stand-in of the host ERP framework (plain, in memory), written from this package's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using PX.Data;

namespace PX.Api
{
    /// <summary>A data provider of the integration services (export scenarios).</summary>
    public interface IPXSYProvider
    {
        string DefaultFileExtension { get; }
        string ProviderName { get; }
        PXStringState[] GetParametersDefenition();
        PXSYParameter[] GetParameters();
        void SetParameters(PXSYParameter[] parameters);
        string[] GetSchemaObjects();
        PXFieldState[] GetSchemaFields(string objectName);
        PXSYTable Import(string objectName, string[] fieldNames, PXSYFilterRow[] filters, string lastTimeStamp, PXSYSyncTypes syncType);
        void Export(string objectName, PXSYTable table, bool breakOnError, Action<SyProviderRowResult> callback);
    }

    /// <summary>Rows of one object handed to a provider: column names and the rows' values as text.</summary>
    public class PXSYTable : IEnumerable<PXSYRow>
    {
        public PXSYTable(IEnumerable<string> columns)
        {
            Columns = new List<string>(columns);
        }

        public List<string> Columns { get; }

        public List<PXSYRow> Rows { get; } = new List<PXSYRow>();

        public int Count => Rows.Count;

        public IEnumerator<PXSYRow> GetEnumerator() => Rows.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>One row of a PXSYTable: a value per column, and whether the provider processed it.</summary>
    public class PXSYRow
    {
        private readonly List<string> values;

        public PXSYRow(IEnumerable<string> values)
        {
            this.values = new List<string>(values);
        }

        // A column the row has no value for (or no such column, index -1) reads as null.
        public string this[int index] => index >= 0 && index < values.Count ? values[index] : null;

        public bool IsProcessed { get; set; }
    }

    /// <summary>A provider parameter (the package's provider has none).</summary>
    public class PXSYParameter
    {
    }

    /// <summary>A filter of an import (the package's provider does not import).</summary>
    public class PXSYFilterRow
    {
    }

    /// <summary>Kind of an import (the package's provider does not import).</summary>
    public enum PXSYSyncTypes
    {
    }

    /// <summary>What a provider reports for a row it exported.</summary>
    public class SyProviderRowResult
    {
        public SyProviderRowResult(int rowNumber)
        {
            RowNumber = rowNumber;
        }

        public int RowNumber { get; }
    }

    /// <summary>A field a provider offers for an object.</summary>
    public class SchemaFieldInfo
    {
        public SchemaFieldInfo(int index, string name)
        {
            Index = index;
            Name = name;
        }

        public int Index { get; }

        public string Name { get; }

        public Type DataType { get; set; } = typeof(string);

        public int Length { get; set; }
    }
}

namespace PX.DataSync
{
    /// <summary>Marks the namespace; the package imports it but uses nothing from it.</summary>
    public static class DataSyncNamespace
    {
    }
}
