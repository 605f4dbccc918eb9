// Replacement of the RPM pricing service (plain, in memory, on 127.0.0.1), written from this package's calls.
//
// Run: dotnet run --project stubs/RPMService -- [--urls http://127.0.0.1:5080] [--data <path to data.json>]
// Tests start it in-process with RPMService.ServiceHost.Start(url, dataPath) (port 0 picks a free port; see RunningService.Url).
//
// The data file (JSON; default data.json beside the program):
//   Companies      : company ids accepted in the CompanyID header, e.g. ["IXR1"].
//   Customers      : { Number (customer code, sent as CustomerNumber), ERPID (BAccountID, sent as CustomerID),
//                      PriceScheduleID (schedule used when the request names none) }.
//   Items          : { Number (inventory code, sent as ItemNumber), ERPID (InventoryID, sent as ItemID),
//                      Units: [{ Name (unit code, sent as UofMName), ERPID (INUnit RecordID, sent as UofMID) }] }.
//   PriceSchedules : { ID (= price class / PriceScheduleID), Name, Rank (lower ranks first when nothing names a schedule),
//                      Prices: [{ Item, Unit, Currency, From, To (dates, optional),
//                                 Breaks: [{ MinQuantity, UnitPrice }] }],
//                      Adjustments: [{ Name, Amount (per unit), ModifiesUnitPrice (added to the price), AffectsMargin,
//                                      UserCanEdit, DebitGLAccount, CreditGLAccount ("account|sub") }] }.
using System;
using System.IO;

namespace RPMService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string url = "http://127.0.0.1:5080";
            string dataPath = Path.Combine(AppContext.BaseDirectory, "data.json");
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--urls")
                    url = args[i + 1];
                else if (args[i] == "--data")
                    dataPath = args[i + 1];
            }
            Console.WriteLine($"[RPMService] listening on {url}, data {Path.GetFullPath(dataPath)}");
            ServiceHost.Build(url, dataPath).Run();
        }
    }
}
