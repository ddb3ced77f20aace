/*
 * Provides a cross-process lock by keeping a ".blk" file in a working directory open with no
 * sharing. The constructor retries CreateBlock once a second until it succeeds or the attempt or
 * time limit runs out, and Locked stays false if it fails. RemoveBlock, reached through Dispose or
 * the finalizer, closes the stream and deletes the file only if this instance took the lock.
 */
using System;
using System.IO;
using NLog;
using System.Threading;

namespace ZalroLin.Utils
{
    internal class LockFile : IDisposable
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private FileStream fs;

        public string BlockFile { get; set; }
        public bool Locked { get; set; }

        public LockFile(string workingPath, string nomeModulo, int tentativi, int timeout)
        {
            this.Locked = false;
            this.BlockFile = Path.Combine(workingPath, nomeModulo + ".blk");

            DateTime tempoAttesa = DateTime.Now;
            TimeSpan tempoTrascorso = TimeSpan.Zero;
            int numeroTentativi = 1;
            // Zero for either limit means no bound on it; when both are zero or below, no lock is
            // attempted.
            if (tentativi <= 0 && timeout <= 0)
            {
                return;
            }
            // Example: tentativi 3, timeout 0; three failed attempts each sleep one second,
            // numeroTentativi reaches 4, the loop ends and the limit error below is logged.
            while ((numeroTentativi <= tentativi || tentativi == 0) && (tempoTrascorso.TotalSeconds <= timeout || timeout == 0))
            {
                try
                {
                    CreateBlock();
                    break;
                }
                catch (Exception)
                {
                    tempoTrascorso = DateTime.Now - tempoAttesa;
                    numeroTentativi++;
                    Thread.Sleep(1000);
                    logger.Warn("Attesa di " + nomeModulo + "...");
                }
            }
            if (numeroTentativi > tentativi && tentativi != 0)
            {
                logger.Error("Superato il numero massimo di Tentativi");
            }
            if (tempoTrascorso.TotalSeconds > timeout && timeout != 0)
            {
                logger.Error("Timeout attesa");
            }
        }

        public void CreateBlock()
        {
            // FileShare.None makes any other open of the file fail while fs stays open, which is
            // what the retry loop and IsFileLocked detect.
            fs = File.Open(this.BlockFile, FileMode.OpenOrCreate, FileAccess.Read, FileShare.None);
            this.Locked = true;
            logger.Debug("Crea lock {0}", this.BlockFile);
        }

        public bool ExistBlock()
        {
            return File.Exists(this.BlockFile) && IsFileLocked();
        }

        private bool IsFileLocked()
        {
            bool locked = true;
            FileStream fs = null;
            try
            {
                // Any exception here, not only a sharing violation, is reported as locked.
                fs = File.Open(this.BlockFile, FileMode.Open);
                locked = false;
            }
            catch (Exception) { }
            finally
            {
                if (fs != null) fs.Close();
            }
            return locked;
        }

        public void RemoveBlock()
        {
            if (fs != null) fs.Close();
            // Only the instance that acquired the lock deletes the file, so a waiter that failed
            // does not remove the holder's file.
            if (this.Locked)
            {
                if (File.Exists(this.BlockFile))
                {
                    try
                    {
                        File.Delete(this.BlockFile);
                        logger.Debug("Eliminato lock {0}", this.BlockFile);
                    }
                    catch (Exception) { }
                }
            }
            this.Locked = false;
        }

        public void Dispose()
        {
            this.RemoveBlock();
        }

        ~LockFile()
        {
            this.Dispose();
        }
    }
}
