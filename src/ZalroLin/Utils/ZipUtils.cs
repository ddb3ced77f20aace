/*
 * Writes zip archives with SharpZipLib at maximum compression, either from file paths or from
 * Resource objects that pair a source path with its name inside the archive. It also offers a
 * buffered stream copy. The writing loops copy each file in 4096-byte chunks and call
 * Application.DoEvents between chunks, so a Windows Forms window on the calling thread keeps
 * handling messages while large files are compressed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Tar;
using System.Windows.Forms;
using ZalroLin.Model;
using NLog;

namespace ZalroLin.Utils
{
    //ZIP
    public partial class ZipUtils
    {
        static Logger logger = LogManager.GetCurrentClassLogger();
        const int BUFFER_SIZE = 4096; 
        /// <summary>
        /// Stores the file under its bare file name.
        /// </summary>
        public static void CreateZip(string filename, string fileZip)
        {
            CreateZip(new string[] { filename },fileZip, false); 
        }

        public static void CreateZip(string filename, string fileZip, bool withRelativePath)
        {
            CreateZip(new string[] { filename }, fileZip, withRelativePath);
        }


        /// <summary>
        /// With withRelativePath, CleanName turns the path into the entry name: it drops any drive
        /// or share prefix and leading separators and uses forward slashes. Otherwise only the file
        /// name is kept, so two files with the same name from different folders get the same entry
        /// name. Each entry carries the file's last write time.
        /// </summary>
        public static void CreateZip(string[] filenames, string fileZip, bool withRelativePath)
        {

            using (ZipOutputStream s = new ZipOutputStream(File.Create(fileZip)))
            {
                s.SetLevel(9); // 0 - store only to 9 - means best compression
                byte[] buffer = new byte[BUFFER_SIZE];
                foreach (string filename in filenames)
                {
                    String relativePath="";
                    if (withRelativePath)
                    {
                        relativePath = ZipEntry.CleanName(filename);
                    }
                    else
                    {
                        relativePath = Path.GetFileName(filename);
                    }
                    ZipEntry entry = new ZipEntry(relativePath);

                    FileInfo fi = new FileInfo(filename);
                    entry.DateTime = fi.LastWriteTime;

                    s.PutNextEntry(entry);

                    using (FileStream fs = File.OpenRead(filename))
                    {
                        int sourceBytes;
                        // The final Read returns 0, and the matching zero-length Write adds
                        // nothing, so the loop needs no extra check.
                        do
                        {
                            sourceBytes = fs.Read(buffer, 0, buffer.Length);
                            s.Write(buffer, 0, sourceBytes);
                            Application.DoEvents();
                        } while (sourceBytes > 0);
                    }
                    Application.DoEvents();
                }
                // Finish writes the central directory, without which the archive cannot be read.
                s.Finish();
                s.Close();
            }
        }
        /// <summary>
        /// Reads each entry from Resource.FileToUse and names it by Resource.Dest. A path that is
        /// neither a file nor a directory is logged at Debug and skipped rather than failing the
        /// archive.
        /// </summary>
        public static void CreateZip(List<Resource> resources, string fileZip)
        {
            using (ZipOutputStream s = new ZipOutputStream(File.Create(fileZip)))
            {
                s.SetLevel(9); // 0 - store only to 9 - means best compression
                byte[] buffer = new byte[BUFFER_SIZE];
                foreach (Resource rs in resources)
                {
                    string filename = rs.FileToUse;
                    if (File.Exists(filename) || Directory.Exists(filename))
                    {
                        //la directory deve finire per / se non esiste la aggiungo
                        string dest = rs.Dest;
                        if (filename.StartsWith("\\"))
                        {
                            // A path that starts with a backslash is rooted on the current drive,
                            // and GetFullPath adds the drive letter.
                            filename = Path.GetFullPath(filename);
                        }
                        // A directory yields only an empty entry whose name ends in "/", which
                        // marks it as a folder. Its contents are not added here, because data is
                        // written only for files.
                        if (!File.Exists(filename) && Directory.Exists(filename)) {
                            if (!dest.EndsWith("/"))
                            {
                                dest += "/";
                            }
                        }
                        //fine aggiunta /
                        ZipEntry entry = new ZipEntry(ZipEntry.CleanName(dest)); //il nome non può cominciare con \2.2.8_Rit.1.55.2\ ma senza \ all'inizio
                        FileInfo fi = new FileInfo(filename);
                        entry.DateTime = fi.LastWriteTime;

                        s.PutNextEntry(entry);
                        if (File.Exists(filename))
                        {
                            using (FileStream fs = File.OpenRead(filename))
                            {
                                int sourceBytes;
                                do
                                {
                                    sourceBytes = fs.Read(buffer, 0, buffer.Length);
                                    s.Write(buffer, 0, sourceBytes);
                                    Application.DoEvents();
                                } while (sourceBytes > 0);
                                if (filename != rs.Dest)
                                {
                                    logger.Debug("Zippato il file {0} in {1}", filename, rs.Dest);
                                }
                                else
                                {
                                    logger.Debug("Zippato il file {0}", rs.Dest);
                                }
                            }
                        }
                    }
                    else
                    {
                        logger.Debug("Impossibile trovare il file da zippare {0}", filename);
                    }
                }
                s.Finish();
                s.Close();
            }
        }

        /// <summary>
        /// Copies from the source's current position until Read returns 0, and returns the number
        /// of bytes copied. Neither stream is flushed or closed. Example: 10000 bytes are read as
        /// 4096, 4096 and 1808, and the method returns 10000.
        /// </summary>
        public static long CopyTo(Stream source, Stream destination)
        {
            byte[] buffer = new byte[BUFFER_SIZE];
            int read;
            long totalBytes = 0;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                destination.Write(buffer, 0, read);
                totalBytes += read;
            }
            return totalBytes;
        }
    }

}
