// Stand-in of the host ERP framework (plain, in memory), written from this package's calls.

namespace PX.SM
{
    /// <summary>A notification template (read by the package's unused CustomEventAction).</summary>
    public class Notification
    {
        public string Name { get; set; }

        public string Subject { get; set; }

        public string NTo { get; set; }

        public string Body { get; set; }
    }
}

// The package imports these namespaces but uses nothing from them.

namespace PX.PushNotifications
{
    public static class PushNotificationsNamespace
    {
    }
}

namespace PX.Metadata
{
    public static class MetadataNamespace
    {
    }
}

namespace PX.TM
{
    public static class TMNamespace
    {
    }
}

namespace PX.CS
{
    public static class CSNamespace
    {
    }
}
