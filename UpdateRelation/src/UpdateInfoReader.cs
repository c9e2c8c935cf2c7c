/*
 * Loads an UpdateInfo from a file and chooses the format by extension: ".xml" or ".txt" is read as
 * XML, and any other extension as BinaryFormatter data. SerializerRead swallows read errors and
 * returns null, which CheckUpdate treats as having no usable version file. XmlRead instead parses
 * element by element and lets load errors propagate.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Update.Relation
{
    public static class UpdateInfoReader
    {
        public static UpdateInfo SerializerRead(string fileName)
        {
            FileType fileType = AnalyzeFile(fileName);
            if (fileType == FileType.Document)
                return ReadXml(fileName);
            else if (fileType == FileType.Binary)
                return ReadBinary(fileName);
            else
                return null;
        }

        public static UpdateInfo XmlRead(string fileName)
        {
            FileType fileType = AnalyzeFile(fileName);
            if (fileType != FileType.Document)
                throw new NotSupportedException("不支持xml以外的格式");

            return NormalReadXml(fileName);
        } 

        #region 共用部分

        /// <summary>
        /// The comparison is case-sensitive, so "Info.XML" or a name with no extension is classed
        /// as Binary.
        /// </summary>
        static FileType AnalyzeFile(string fileName)
        {
            string extension = Path.GetExtension(fileName);
            if (extension == ".xml"||extension == ".txt")
            {
                return FileType.Document;
            }
            else
                return FileType.Binary;
        }
        #endregion

        #region xml解析

        static UpdateInfo ReadXml(string fileName)
        {
            UpdateInfo info = null;
            XmlSerializer serializer = new XmlSerializer(typeof(UpdateInfo));
            XmlReaderSettings settings = new XmlReaderSettings();
            // A DTD in the file raises an error, which is caught below. The null resolver means no
            // external resources are fetched.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            try
            {
                using (Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (XmlReader reader = XmlReader.Create(stream, settings))
                {
                    // Any failure, such as a missing file, malformed XML or an unexpected root
                    // element, is caught and leaves info null.
                    info = serializer.Deserialize(reader) as UpdateInfo;
                }
            }
            catch
            { }
            return info;
        }

        /// <summary>
        /// Reads only the first ForceUpgrade, LastedAvailableVerssion and DownloadAdress children
        /// of the root and ignores the root's own name. Missing elements keep their defaults of
        /// false, null and null.
        /// </summary>
        static UpdateInfo NormalReadXml(string fileName)
        { UpdateInfo info = new UpdateInfo();
            XElement root = XElement.Load(fileName);
            XElement forceUpgrade = (from fu in root.Elements("ForceUpgrade")
                                           select fu).FirstOrDefault();
            if (forceUpgrade != null)
            {
                bool result = false;
                // TryParse accepts "true" or "false" in any letter case; anything else, such as
                // "yes", leaves result false.
                bool.TryParse(forceUpgrade.Value,out result);
                info.ForceUpgrade = result;
            }
            XElement lastedAvailableVerssion = (from lav in root.Elements("LastedAvailableVerssion")
                                           select lav).FirstOrDefault();
            if (lastedAvailableVerssion != null)
            {               
                info.LastedAvailableVerssion = lastedAvailableVerssion.Value;
            }
            XElement downloadAdress = (from da in root.Elements("DownloadAdress")
                                           select da).FirstOrDefault();
            if (downloadAdress != null)
            {
                info.DownloadAdress = downloadAdress.Value;
            }
            return info;
        }
        #endregion

        #region 二进制序列化

        static UpdateInfo ReadBinary(string fileName)
        {
            UpdateInfo info = null;
            IFormatter formatter = new BinaryFormatter();
            // The binder limits which types the stream may name; see UpdateInfoBinder.
            formatter.Binder = new UpdateInfoBinder();
            try
            {
                using (Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    info = formatter.Deserialize(stream) as UpdateInfo;
                }
            }
            catch
            { }
            return info;
        }

        /// <summary>
        /// Maps a serialized type name to a Type only when it equals UpdateInfo's full name, and
        /// ignores the assembly name. Any other name throws SerializationException, which
        /// ReadBinary catches, so the read returns null.
        /// </summary>
        sealed class UpdateInfoBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(UpdateInfo).FullName)
                    return typeof(UpdateInfo);
                throw new SerializationException("不支持的类型: " + typeName);
            }
        }

        #endregion

    }
}
