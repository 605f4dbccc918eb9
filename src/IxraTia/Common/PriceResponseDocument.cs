/*
 * Plain data containers for a price response: a document holds a list of lines, and each line
 * holds the lookup outcome, a status with error text, and its own list of computations. The
 * classes hold no logic, and no list property is initialized, so Lines and Computations stay null
 * until assigned.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography;
using PX.Common;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.SM;
using PX.Objects.CS;
using PX.Objects.CN.Common.Services.DataProviders;
using PX.Objects.SO;
using PX.Objects.AM;
using PX.Objects.GL;
using PX.Objects.PM;
using PX.Objects.IN;
using PX.Objects.CT;
using PX.Objects.AR;
using PX.Objects.FS;
using PX.Objects.EP;
using static PX.Objects.SO.SOOrderEntry;

namespace IxraTia.Common
{
public class PriceResponseDocument
{
    public List<PriceResponseLine> Lines { get; set; }
}

public class PriceResponseLine
{
    public int    LineNumber                   { get; set; }

    public string FoundScheduleERPID           { get; set; }
    public string FoundScheduleName            { get; set; }
    public decimal FoundUnitPrice              { get; set; }
    /// <summary>
    /// This flag is kept apart from FoundUnitPrice because that decimal defaults to zero and cannot
    /// show on its own whether a price was found.
    /// </summary>
    public bool PriceWasFound                  { get; set; }
    public int DiagnosticLogID                 { get; set; }

    public int    StatusCode                   { get; set; }
    public string ErrorMessage                 { get; set; }

    public List<PriceResponseComputation>   Computations { get; set; }
}

public class PriceResponseComputation
{
    public string Name                           { get; set; }
    public decimal Amount                        { get; set; }

    public string DebitGLAccountNumber           { get; set; }
    public string CreditGLAccountNumber          { get; set; }

    /// <summary>
    /// These classes only store this flag; they never apply Amount to FoundUnitPrice.
    /// </summary>
    public bool ModifiesUnitPrice { get; set; }

    public string Comment { get; set; }
}

}
