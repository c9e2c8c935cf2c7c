/*
 * Writes an UpdateInfo to disk as XML or as binary, the two formats UpdateInfoReader reads back.
 * Create picks the writer from the FileType argument. Each writer first calls CreateDirectory to
 * remove the old file or make its folder.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;

namespace Update.Relation
{
    public static class UpdateInfoGenerator
    {
        /// <summary>
        /// A FileType value other than Binary or Document writes nothing.
        /// </summary>
        public static void Create(UpdateInfo updateInfo,string fileName, FileType fileType)
        {
            if (fileType == FileType.Binary)
                GenerateBinary(updateInfo,fileName);
            else if (fileType == FileType.Document)
                GenerateXml(updateInfo,fileName);
        }

        /// <summary>
        /// Deletes an existing file at the path; otherwise it creates the parent folder if it is
        /// absent, so the write that follows does not fail on a missing directory.
        /// </summary>
        public static void CreateDirectory(string fileName)
        {
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            else
            {
                string dir = Path.GetDirectoryName(fileName);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }
        }

        private static void GenerateXml(UpdateInfo updateInfo,string fileName)
        {
            CreateDirectory(fileName);
            XmlSerializer serializer = new XmlSerializer(typeof(UpdateInfo));           
            // The false argument overwrites the file instead of appending to it.
            using (TextWriter writer = new StreamWriter(fileName, false, Encoding.UTF8))
            {
                serializer.Serialize(writer, updateInfo);
            }           
        }


        private static void GenerateBinary(UpdateInfo updateInfo, string fileName)
        {
            CreateDirectory(fileName);
            IFormatter formatter = new BinaryFormatter();
            // FileMode.Create creates the file or truncates it, and FileShare.None keeps other
            // handles out until the write finishes.
            using (Stream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                formatter.Serialize(stream, updateInfo);
            }
        }




    }
}
