/*
 * Holds process-wide static settings: the base host that MessageService puts in front of every
 * request URL, and a lock flag.
 */
namespace CoolTVData
{
    public class HostHelper
    {
        private static string host = "http://portal.example";

        public static string HOST
        {
            get { return HostHelper.host; }
            set { HostHelper.host = value; }
        }

        public static bool IsLock { get; set; }

    }
}
