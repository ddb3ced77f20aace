/*
 * Parses the command line into a task, leftover module names and option values, then prints usage
 * and returns 1 if no task was chosen, parsing failed or an unknown option was left over. It then
 * fills the shared Configuration singleton from the application settings and the options. Next it
 * runs exactly one task: it encrypts a text, builds packages with BuilderManager, or runs an index
 * or update task on UpdaterManager. The task's result is the process exit code, and any exception
 * during the task is logged and turned into 1.
 */
using System;
using System.Collections.Generic;
using Mono.Options;
using NLog;
using ZalroLin.Builder;
using ZalroLin.Model;
using ZalroLin.Properties;
using ZalroLin.Updater;
using ZalroLin.Utils;

namespace ZalroLin
{
    static class Program
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <returns>
        /// L'esito del task (codici di UpdaterManager), 1 in caso di errore
        /// </returns>
        [STAThread]
        static int Main(string[] args)
        {
            // Each option's callback writes into these locals while Parse runs. When several task
            // options are given, the last one wins: "-S -IU" leaves task == "IU".
            string task = null, pathWork = null, pathBuild = null, indexFile = null;
            string path1 = null, path2 = null, url = null, testo = null;
            bool force = false, offline = false, all = false, debug = false;
            var options = new OptionSet {
                { "B", "Builder: crea i pacchetti di aggiornamento da app.esx", v => task = "B" },
                { "work=", "Builder: cartella di lavoro (default: cartella dell'eseguibile)", v => pathWork = v },
                { "build=", "Builder: cartella dei pacchetti (default: Build_<data> nella cartella di lavoro)", v => pathBuild = v },
                { "f", "Builder: ricrea tutti i componenti", v => force = true },
                { "S", "IndexUpdate, IndexCheck e Update dei MODULI indicati", v => task = "S" },
                { "IU", "IndexUpdate: aggiorna il file index", v => task = "IU" },
                { "IC", "IndexCheck: marca .updated i moduli gia' aggiornati", v => task = "IC" },
                { "U", "Update dei MODULI indicati; senza moduli installa i pacchetti gia' scaricati", v => task = "U" },
                { "path1=", "cartella del Client (default: cartella dell'eseguibile)", v => path1 = v },
                { "path2=", "cartella del Server (modalita' server se diversa da path1)", v => path2 = v },
                { "url=", "sito di aggiornamento, URL o cartella (default: UrlUpdateSite)", v => url = v },
                { "offline", "aggiornamento dalla cartella Downloads del Server", v => offline = true },
                { "all", "aggiorna tutti i moduli", v => all = true },
                { "index=", "file index (default: app.esx)", v => indexFile = v },
                { "debug", "log di livello Debug", v => debug = true },
                { "encrypt=", "cripta il TESTO da mettere in ProxyPassword", v => { task = "encrypt"; testo = v; } },
            };
            List<string> moduli;
            try
            {
                // Parse returns the arguments that no option claimed, and these become the module
                // names, so "-S Base Extra" gives moduli = ["Base", "Extra"].
                moduli = options.Parse(args);
            }
            catch (OptionException e)
            {
                Console.WriteLine(e.Message);
                moduli = null;
            }
            // An unknown switch such as "-X" does not throw; it comes back among the leftovers, so
            // the check for a leading "-" is what rejects it. "-offline" alone is rejected because
            // it sets no task.
            if (task == null || moduli == null || moduli.Exists(m => m.StartsWith("-")))
            {
                Console.WriteLine("Uso: ZalroLin -B | -S MODULO... | -IU | -IC | -U [MODULO...] | -encrypt=TESTO [opzioni]");
                options.WriteOptionDescriptions(Console.Out);
                return 1;
            }

            // Debug logging is switched on before any configuration or task work, so every later
            // step can write Debug lines.
            if (debug)
            {
                NLogUtils.setLogLevel(LogLevel.Debug, ".*");
            }

            // Configuration is filled here, before either manager is constructed, and for every
            // task, including -encrypt and -B.
            Configuration conf = Configuration.GetInstance();
            conf.ConfSubFolderDownload = Settings.Default.SubFolderDownload;
            conf.ConfSubFolderBlock = Settings.Default.SubFolderBlock;
            conf.ConfLockNumTentativi = Settings.Default.LockNumTentativi;
            conf.ConfLockTimeout = Settings.Default.LockTimeout;
            conf.ConfDownloadTimeout = Settings.Default.DownloadTimeout;
            // A blank or missing -url falls back to the UrlUpdateSite setting.
            conf.URIUpdateSite = StringUtils.isNotBlank(url) ? url : Settings.Default.UrlUpdateSite;
            conf.ProxyToUse = WebUtils.configureProxy(Settings.Default.ProxyEnabled, Settings.Default.ProxyServer, Settings.Default.ProxyPort,
                Settings.Default.ProxyAuthentication, Settings.Default.ProxyUsername,
                Cryptography.Decrypt(Settings.Default.ProxyPassword, Cryptography.Default_EncryptionKey));
            // Both paths stay null when their option is absent.
            conf.PathClient = path1;
            conf.PathServer = path2;
            conf.OffLine = offline;
            // -U senza moduli: ExecuteUpdate elabora tutti i moduli solo con DownloadAll
            conf.DownloadAll = all || (task == "U" && moduli.Count == 0);
            conf.PathIndexFile = indexFile;

            try
            {
                // -encrypt only prints the cipher text and returns 0; it creates no manager.
                if (task == "encrypt")
                {
                    Console.WriteLine(Cryptography.Encrypt(testo, Cryptography.Default_EncryptionKey));
                    return 0;
                }
                if (task == "B")
                {
                    // DirectoryBuild comes from settings, while the folders and index come from
                    // the options and may be null; -f is passed as force.
                    using (var builder = new BuilderManager { DirectoryBuild = Settings.Default.DirectoryBuild, PathWork = pathWork, PathBuild = pathBuild, IndexFile = indexFile })
                    {
                        builder.CreatePackages(force);
                    }
                    return 0;
                }
                // Every remaining task shares this one UpdaterManager, which is disposed once the
                // task's code has been returned.
                using (var updater = new UpdaterManager())
                {
                    switch (task)
                    {
                        case "S":
                            return updater.TaskStart(moduli);
                        case "IU":
                            return updater.TaskIndexUpdate();
                        case "IC":
                            return updater.TaskIndexCheck();
                        default:
                            // Only "U" reaches this branch, because "encrypt" and "B" have already
                            // returned. With no modules it installs what is already downloaded,
                            // relying on DownloadAll being set above.
                            return moduli.Count == 0 ? updater.TaskUpdateAll() : updater.TaskUpdateModules(moduli);
                    }
                }
            }
            catch (Exception e)
            {
                // Parse errors are handled earlier, so this catch covers only failures inside the
                // task, and each one becomes exit code 1.
                logger.Error(e, "Errore durante il task {0}", task);
                return 1;
            }
        }
    }
}
