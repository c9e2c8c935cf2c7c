// Stand-in for Silverlight's System.IO.IsolatedStorage.IsolatedStorageSettings: only the members
// CoolTVData calls. Save writes the settings to a file in the user's isolated store, and the first
// access in a later run reads them back.
namespace System.IO.IsolatedStorage
{
    using System.Collections.Generic;
    using System.Runtime.Serialization.Formatters.Binary;

    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "ApplicationSettings.bin";

        private static IsolatedStorageSettings applicationSettings;

        private readonly Dictionary<string, object> settings = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return applicationSettings ?? (applicationSettings = new IsolatedStorageSettings()); }
        }

        private IsolatedStorageSettings()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForDomain())
            {
                if (store.FileExists(FileName))
                {
                    using (Stream stream = store.OpenFile(FileName, FileMode.Open, FileAccess.Read))
                    {
                        settings = (Dictionary<string, object>)new BinaryFormatter().Deserialize(stream);
                    }
                }
            }
        }

        public object this[string key]
        {
            // Get-only in this stub, while Silverlight's indexer can also set a value; here only
            // Add stores one.
            get { return settings[key]; }
        }

        public bool Contains(string key)
        {
            return settings.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            settings.Add(key, value);
        }

        public void Save()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForDomain())
            using (Stream stream = store.OpenFile(FileName, FileMode.Create, FileAccess.Write))
            {
                new BinaryFormatter().Serialize(stream, settings);
            }
        }
    }
}
