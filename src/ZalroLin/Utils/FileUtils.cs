/*
 * Thin static wrappers over System.IO: create a folder or an empty marker file only when it is
 * missing, delete a file or a whole folder only when it is present, and read or overwrite a text
 * file in full.
 */
using System.IO;
using NLog;

namespace ZalroLin.Utils
{
    public static class FileUtils
    {
        static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Crea la directory se non esiste e restituisce il percorso
        /// </summary>
        public static string PathVerificaECrea(string path)
        {
            // Directory.CreateDirectory also creates any missing parent folders. The path is
            // returned unchanged so the call can be used inline.
            if (!Directory.Exists(path))
            {
                logger.Debug("Crea directory {0}", path);
                Directory.CreateDirectory(path);
            }
            return path;
        }

        public static bool Exists(string file)
        {
            return File.Exists(file);
        }

        /// <summary>
        /// Crea un file vuoto (marcatore, es. Base.updated) se non esiste
        /// </summary>
        public static void CreateIfNotExist(string file)
        {
            if (!File.Exists(file))
            {
                // File.Create returns an open stream; closing it at once leaves a zero-length file
                // with no handle held.
                File.Create(file).Close();
            }
        }

        public static void DeleteFileIfExist(string file)
        {
            if (File.Exists(file))
            {
                File.Delete(file);
            }
        }

        public static void DeleteFolderIfExist(string folder)
        {
            if (Directory.Exists(folder))
            {
                // Passing true deletes the folder with all its content. The existence check turns
                // a missing folder into a no-op instead of an exception.
                Directory.Delete(folder, true);
            }
        }

        public static string LeggiFileDiTestoToEnd(string file)
        {
            using (StreamReader sr = new StreamReader(file))
            {
                return sr.ReadToEnd();
            }
        }

        public static void ScriviFileDiTesto(string file, string text)
        {
            // Passing false as the append flag truncates an existing file, so the text replaces
            // the old content rather than being added to it.
            using (StreamWriter sw = new StreamWriter(file, false))
            {
                sw.Write(text);
            }
        }
    }
}
