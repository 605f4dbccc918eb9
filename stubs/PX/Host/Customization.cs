// Stand-in of the host ERP framework (plain, in memory), written from this package's calls.
using System.Collections.Generic;

namespace Customization
{
    /// <summary>
    /// Base of a customization's publish step. The host calls UpdateDatabase when the
    /// customization is published and prints the lines the plugin wrote with WriteLog.
    /// </summary>
    public abstract class CustomizationPlugin
    {
        public List<string> Log { get; } = new List<string>();

        public virtual void UpdateDatabase()
        {
        }

        public void WriteLog(string message)
        {
            Log.Add(message);
        }
    }
}
