/*
 * Turns the running environment into id strings looked up in the static OSTypes and BrowserTypes
 * lists, which only assembly code can assign. GetUserAgent labels the host as out-of-browser, an
 * IE version or Other. It then returns the Id of the BrowserTypes entry whose Name matches that
 * label. GetOsName does the same with an OS label and OSTypes. GetUId keeps one generated GUID per
 * application in isolated storage settings.
 */
using System.Windows;
using System.Windows.Browser;
using System.Collections.Generic;

namespace CoolTVData
{
    public class EnvironmentHelper
    {
        public static List<OSType> OSTypes { get; internal set; }

        public static List<BrowserType> BrowserTypes { get; internal set; }

        #region Public methods

        public static string GetUserAgent()
        {
            // Without the list no id can be found, so a fixed text is returned at once.
            if (BrowserTypes == null)
                return "unkown";

            string type = GetBrowserTypeName();

            // Out-of-browser skips the search and gives "0", the same result as finding no match.
            if (type == "OOB")
                return "0";

            // The first entry whose Name equals the label wins, and the comparison is
            // case-sensitive.
            foreach (var item in BrowserTypes)
            {
                if (item.Name == type)
                {
                    return item.Id.ToString();
                }
            }

            return "0";

        }

        private static string GetBrowserTypeName()
        {
            if (!Application.Current.IsRunningOutOfBrowser)
            {
                if (HtmlPage.BrowserInformation.Name == "Microsoft Internet Explorer")
                {
                    string version = HtmlPage.BrowserInformation.ProductVersion;
                    // Appends only the first character of the version string, so for example
                    // "8.0.7600" gives "IE8".
                    return "IE" + version[0];
                }
                else
                {
                    return "Other";
                }
            }
            else
            {
                return "OOB";
            }
        }

        public static string GetOsName()
        {
            // Without the list GetOsName returns "2", which is different from the "0" it gives
            // when no entry matches.
            if (OSTypes == null)
                return "2";

            string name = GetOsTypeName();
            foreach (var item in OSTypes)
            {
                if (item.Name == name)
                {
                    return item.Id.ToString();
                }
            }
            return "0";
        }

        private static string GetOsTypeName()
        {
            string type = System.Environment.OSVersion.Platform.ToString();
            if (type == "Win32NT")
            {
                // Any major version above 5 maps to "windows 7", so both 6.0 and 6.1 do, while 5.1
                // maps to "windows xp".
                if (System.Environment.OSVersion.Version.Major > 5)
                {
                    return "windows 7";
                }
                else
                {
                    return "windows xp";
                }
            }
            else if (type == "MacOSX")
            {
                return "mac";
            }
            else
            {
                return "Other";
            }
        }

        public static string GetUId()
        {
            // The first call creates the id under the key "GetUId" and saves it, so every later
            // call returns the same value.
            if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("GetUId"))
            {
                return (string)System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["GetUId"];
            }
            else
            {
                string uid = System.Guid.NewGuid().ToString();
                System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Add("GetUId", uid);
                System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Save();
                return uid;
            }
        }
        #endregion
    }
}
