/*
 * Extracts every entry of a zip archive into a folder with DotNetZip, first creating the folder if
 * it is missing, with status messages turned off.
 */
using Ionic.Zip;
using System.IO;

namespace ZalroLin.Utils
{
    public partial class ZipUtils
    {
        public static void UnzipFile(string zipFilePath, string folder)
        {
            Directory.CreateDirectory(folder);
            ReadOptions options = new ReadOptions
            {
                // Specify the output of the message(s)
                StatusMessageWriter = null
            };
            using (ZipFile zip = ZipFile.Read(zipFilePath,options))
            {
                zip.ExtractAll(folder);
            }
        }
    }
}
