// Stand-in for Silverlight's System.Windows.Application: only the members CoolTVData calls.
// The out-of-browser flag is read at each access from SILVERLIGHT_OUT_OF_BROWSER ("true" or not).
namespace System.Windows
{
    public class Application
    {
        private static readonly Application current = new Application();

        public static Application Current
        {
            get { return current; }
        }

        public bool IsRunningOutOfBrowser
        {
            get { return Environment.GetEnvironmentVariable("SILVERLIGHT_OUT_OF_BROWSER") == "true"; }
        }
    }
}
