using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using ZalroLin.Properties;
using NLog;

namespace ZalroLin.Utils
{
    public class MD5Utils
    {
        /// <summary>
        /// ATTENZIONE  utilizza  le proprieta  LockTimeout  LockNumTentativi settate nel Settings  
        /// in particolare vengono utilizzate nel caso di accesso concorrente al file, 
        /// questo utilizzo sta cominciando a dare problemi nel caso LockNumTentativi sia un numero elevato
        /// per esempio con LockNumTentativi=180000 il tempo di attesa se il file e' bloccato e' di 3 ore.
        /// sarebbe piu' corretto lanciare la exception per i primi tentativi e poi se subito dopo ci
        /// riesce e' OK 
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetMD5HashFromFile(string fileName)
        {
            StringBuilder sb = new StringBuilder();
            // A setting of zero or less falls back to 10 attempts.
            int n = (Settings.Default.LockNumTentativi > 0) ? Settings.Default.LockNumTentativi : 10;
            // LockTimeout is in seconds, while Sleep takes milliseconds.
            int lockTimeout = Settings.Default.LockTimeout * 1000;
            // Total wait is (attempts - 1) x LockTimeout. With 10 attempts and LockTimeout 5 that
            // is nine sleeps of 5000 ms, about 45 s, before the last error is rethrown.
            while (n > 0)
            {
                n--;
                try
                {

                    using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                        byte[] retVal = md5.ComputeHash(file);
                        file.Close();

                        for (int i = 0; i < retVal.Length; i++)
                        {
                            // Lowercase hex with two digits per byte, so the 16-byte hash gives 32
                            // characters.
                            sb.Append(retVal[i].ToString("x2"));
                        }
                    }

                }
                catch (Exception exc)
                {
                    if (n == 0)
                    {
                        logger.Error(exc);
                        throw;
                    }
                    else
                    {
                        logger.Warn("Attesa di " + fileName + "...");
                        // Clears any partial hash text so a retry never appends to it.
                        sb.Length = 0;
                        Thread.Sleep(lockTimeout);
                        continue;
                    }
                }
                // Reached only after a successful hash, because the failure branch either throws
                // or continues.
                break;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Hashes only the first path that exists and ignores the rest. Returns an empty string
        /// when none exists.
        /// </summary>
        public static string GetMD5HashFromExistingFile(params String[] fileNames)
        {
            string res = "";
            foreach (String file in fileNames)
            {
                if (File.Exists(file))
                {
                    res = GetMD5HashFromFile(file);
                    break;
                }
            }
            return res;
        }

        internal static string GetMD5HashFromString(string resourceFile)
        {
            StringBuilder sb = new StringBuilder();

            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // The hash is over the UTF-8 bytes, so equal text always gives the same value whatever
            // the system code page.
            byte[] retVal = md5.ComputeHash(new UTF8Encoding().GetBytes(resourceFile));

            for (int i = 0; i < retVal.Length; i++)
            {
                sb.Append(retVal[i].ToString("x2"));
            }

            return sb.ToString();
        }
        private static Logger logger = LogManager.GetCurrentClassLogger();
    }
}
