/*
 * Reads and writes the application index as XML, either as a bare file or wrapped in a zip.
 * LoadZip extracts the archive into its own directory, deserializes the fixed-name index file
 * there through Load, then deletes that file. SerializeToZip writes the same fixed-name file
 * beside the target zip, zips it and optionally removes it. Load rebuilds the index's lookup
 * structure before returning, so callers get dictionaries and parent links already filled.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using ZalroLin.Model;
using ZalroLin.Utils;
using NLog;

namespace ZalroLin.Controllers
{
    class IndexController
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        public static Index Load(string fileXml)
        {
            logger.Debug("INDEX: start loading {0}", fileXml);
            Index index = null;
            using (FileStream fs = new FileStream(fileXml, FileMode.Open))
            {
                XmlSerializer s = new XmlSerializer(typeof(Index));
                index = (Index)s.Deserialize(fs);
            }

            // Needed because the dictionaries and parent links are XmlIgnore and come back empty.
            // Dictionary.Add throws here if two components or two modules share a name.
            index.RefreshStructure();
            logger.Debug("INDEX: loading complete {0}", fileXml);
            return index;
        }

        public static Index LoadZip(string fileZip)
        {
            // Extraction goes into the zip's own directory, and the index is then read from that
            // directory under DEFAULT_INDEX_FILE_NAME.
            ZipUtils.UnzipFile(fileZip, Path.GetDirectoryName(fileZip));
            var fileXml = Path.Combine(Path.GetDirectoryName(fileZip), Configuration.DEFAULT_INDEX_FILE_NAME);
            var index = Load(fileXml);
            File.Delete(fileXml);
            return index;
        }

        private static void SerializeToXml(Index index, string fileXml)
        {
            // FileMode.Create truncates an existing file of the same name.
            using (FileStream fs = new FileStream(fileXml, FileMode.Create))
            {
                XmlSerializer s = new XmlSerializer(index.GetType());
                s.Serialize(fs, index);
            }
        }

        public static void SerializeToZip(Index index, string fileZip, bool deleteIndex)
        {
            var indexXmlFile = Path.Combine(Path.GetDirectoryName(fileZip), Configuration.DEFAULT_INDEX_FILE_NAME);
            SerializeToXml(index, indexXmlFile);
            ZipUtils.CreateZip(indexXmlFile, fileZip);
            if (deleteIndex)
                if (File.Exists(indexXmlFile)) File.Delete(indexXmlFile);
        }
    }
}
