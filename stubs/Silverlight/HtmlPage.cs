// Stand-in for Silverlight's System.Windows.Browser.HtmlPage: only the members CoolTVData calls.
// The browser's name and version are read at each access from SILVERLIGHT_BROWSER_NAME and
// SILVERLIGHT_BROWSER_VERSION, as the hosting browser would report them.
namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static BrowserInformation BrowserInformation
        {
            get
            {
                return new BrowserInformation
                {
                    Name = Environment.GetEnvironmentVariable("SILVERLIGHT_BROWSER_NAME") ?? "",
                    ProductVersion = Environment.GetEnvironmentVariable("SILVERLIGHT_BROWSER_VERSION") ?? "",
                };
            }
        }
    }

    public class BrowserInformation
    {
        public string Name { get; internal set; }

        public string ProductVersion { get; internal set; }
    }
}
