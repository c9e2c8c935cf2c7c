/*
 * Holds the update description: whether the upgrade is forced, the newest available version string
 * and where to download it. [Serializable] lets BinaryFormatter write it, and XmlSerializer reads
 * and writes its public read-write properties.
 */
using System;

namespace Update.Relation
{
    [Serializable]
    public class UpdateInfo
    {

        bool forceUpgrade;

        public bool ForceUpgrade
        {
            get { return forceUpgrade; }
            set { forceUpgrade = value; }
        }
        string lastedAvailableVerssion;

        public string LastedAvailableVerssion
        {
            get { return lastedAvailableVerssion; }
            set { lastedAvailableVerssion = value; }
        }
        string downloadAdress;

        public string DownloadAdress
        {
            get { return downloadAdress; }
            set { downloadAdress = value; }
        }

    }
}
