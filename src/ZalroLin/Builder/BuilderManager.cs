using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using ZalroLin.Controllers;
using ZalroLin.Model;
using ZalroLin.Utils;
using ZalroLin.Updater;

namespace ZalroLin.Builder
{
    /// <summary>
    /// Builds update packages: reads the index, zips every component whose resources changed,
    /// stores each zip's MD5 and writes the index zip and checksum into the build folder.
    /// </summary>
    class BuilderManager : ZalroLinTask
    {
        public string DirectoryBuild { get; set; }

        public string PathWork { get; set; }

        public string PathBuild { get; set; }

        public string IndexFile { get; set; }

        /// <summary>
        /// Fills blank settings with defaults and resolves the paths. Must run before the private
        /// CreatePackages, which takes the resolved values.
        /// </summary>
        private void Init()
        {           
            logger.Info("Inizializzazione...");

            if (StringUtils.isBlank(PathWork))
            {
                // A blank work path falls back to the folder of the running executable.
                PathWork = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
            else
            {
                PathWork = FileUtils.PathVerificaECrea(PathWork);
            }
            logger.Debug("PathWork={0}", PathWork);

            if (StringUtils.isBlank(PathBuild))
            {
                // The default name is DirectoryBuild, an underscore and a timestamp to the minute.
                // Two runs in the same minute get the same folder, and the second run empties it
                // before building.
                PathBuild = Path.Combine(PathWork, DirectoryBuild + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH.mm"));
            }
            else
            {
                PathBuild = FileUtils.PathVerificaECrea(PathBuild);
            }
            logger.Debug("PathBuild={0}", PathBuild);

            // A missing or unset index file is replaced by app.esx in the work path. If that is
            // also missing, CreatePackages only logs an error.
            if (string.IsNullOrEmpty(IndexFile) || !File.Exists(IndexFile))
            {
                IndexFile = Path.Combine(PathWork, "app.esx");
            }
            logger.Debug("IndexFile={0}", IndexFile);
        }

        /// <summary>
        /// forceRebuild marks every component as changed, whatever the stored hashes say.
        /// </summary>
        public void CreatePackages(bool forceRebuild)
        {
            Init();
            CreatePackages(PathWork, PathBuild, IndexFile, forceRebuild);
        }

        /// <summary>
        /// Four phases: load index, hash resources, zip changed components, save index. Cancel, a
        /// hashing failure or a missing resource aborts before anything is zipped, leaving only the
        /// backup and an empty build folder.
        /// </summary>
        private void CreatePackages(string workPath, string buildPath, string indexFile, bool forceRebuild)
        {
            DateTime dtStart = DateTime.Now;

            using (fTaskStatus f = new fTaskStatus("Builder"))
            {
                f.Show();
                f.BuildMode();
                f.StartMainTask("Builder", 4);
                
                if (File.Exists(indexFile))
                {
                    // The backup is overwritten on every run and is taken before the index is
                    // loaded or changed.
                    File.Copy(indexFile, indexFile + ".bak", true);
                    
                    f.StartSubTask("Leggiamo le istruzioni", 1);
                    // Carica app.esx (poi uso index)
                    logger.Info("Caricamento configurazione da {0}...", indexFile);
                    Index index = IndexController.Load(indexFile);
                    f.NextSubTask(string.Empty);
                    
                    logger.Debug("Compilazione in {0}", buildPath);

                    // The build folder is always emptied, so the File.Copy calls without overwrite
                    // below cannot hit existing files.
                    if (Directory.Exists(buildPath))
                        Directory.Delete(buildPath,true);
                    Directory.CreateDirectory(buildPath);

                    bool hasAborted = false;
                    // Lista degli oggetti da compilare
                    ZalroLin.Utils.HashSet<Component> compList = new ZalroLin.Utils.HashSet<Component>();

                    f.AddMainTask("Verifica dei Moduli", index.Modules.Count);

                    // Legge tutti i moduli e tutti i componenti
                    foreach (ZalroLin.Model.Module module in index.Modules)
                    {
                        f.NextMainTask("Verifica del Modulo " + module.Name);
                        Application.DoEvents();

                        logger.Debug("****");
                        logger.Info("Verifica modulo \"{0}\"...", module.Name);
                        logger.Debug("****");

                        f.AddMainTask("Verifica del Modulo " + module.Name, module.UsedComponents.Count);
                        // Per ogni componente
                        foreach (ComponentItem compItem in module.UsedComponents)
                        {
                            Application.DoEvents();

                            // A component used by several modules is checked once per module; the
                            // set keeps it only once in compList.
                            Component comp = compItem.ParentModule.ParentApplication.ComponentsDictionary[compItem.Name];

                            logger.Debug("****");
                            logger.Info("Verifica stato risorse componente \"{0}\"...", comp.Name);
                            logger.Debug("****");

                            f.StartSubTask(string.Empty, comp.Resources.Count);
                            // Per ogni risorsa verifica la modifica del contenuto
                            foreach (Resource res in comp.Resources)
                            {
                                // Cancel is checked once per resource. break only leaves the
                                // resource loop, so the hasAborted checks after the component and
                                // module loops carry the abort outward.
                                if (f.CancelAction)
                                {
                                    hasAborted = true;
                                    break;
                                }

                                f.NextSubTask("Componente " + compItem.Name);
                                Application.DoEvents();

                                logger.Debug("Source={0}", res.Source);
                                logger.Debug("Path={0}", res.Dest);

                                // Ricalcola il path: se la risorsa non esiste il path è relativo alla cartella di lavoro
                                string sFileToUse = StringUtils.isNotBlank(res.Source)? res.Source: res.Dest;
                                // A path that doesn't exist as given is taken as relative to the
                                // work path. The leading backslash is stripped because
                                // Path.Combine returns a rooted second argument unchanged:
                                // "\bin\a.dll" with "C:\w" gives "C:\w\bin\a.dll".
                                if (!File.Exists(sFileToUse) && !Directory.Exists(sFileToUse))
                                {
                                    if (sFileToUse.StartsWith(@"\"))
                                        sFileToUse = sFileToUse.Substring(1);

                                    sFileToUse = Path.Combine(workPath, sFileToUse);
                                    logger.Debug("Uso il path relativo e lo calcolo in {0}", sFileToUse);
                                }

                                string md5;
                                // Il file esiste
                                if (File.Exists(sFileToUse))
                                {
                                    // Aggiorna FileToUse con il path che verrà utilizzato
                                    res.FileToUse = sFileToUse;

                                    // A file that can't be hashed aborts the whole build, not just
                                    // this component.
                                    try
                                    {
                                        // Calcola l'HashCode del file
                                        md5 = MD5Utils.GetMD5HashFromFile(sFileToUse);

                                        // Se il file nell'index è diverso allora aggiungi il componente nella lista degli oggetti
                                        // Verifica inoltre che il md5 del componente sia stato impostato
                                        if (res.MD5 != md5 || forceRebuild || StringUtils.isBlank(comp.MD5))
                                        {
                                            // A blank component MD5 also forces a rebuild, so a
                                            // component that has never been zipped is built even
                                            // when its resource hashes match.
                                            res.MD5 = md5;
                                            compList.Add(comp);

                                            logger.Debug("Il file e' aggiornato");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.Error(ex.Message);
                                        hasAborted = true;
                                        break;
                                    }
                                }
                                else if (Directory.Exists(sFileToUse))
                                {
                                    // Aggiorna FileToUse con il path che verrà utilizzato
                                    res.FileToUse = sFileToUse;

                                    // Calcola l'HashCode della stringa
                                    md5 = MD5Utils.GetMD5HashFromString(res.Dest);

                                    // Se la cartella nell'index è diversa allora aggiungi il componente nella lista degli oggetti da compilare
                                    // Verifica inoltre che il md5 del componente sia stato impostato
                                    if ((res.MD5 != md5) || forceRebuild || (comp.MD5 == ""))
                                    {
                                        // For a folder only the Dest text is hashed, so edits to
                                        // the files inside don't mark the component as changed;
                                        // only a different Dest or forceRebuild does.
                                        res.MD5 = md5;
                                        compList.Add(comp);

                                        logger.Debug("La cartella e' cambiata");
                                    }
                                }
                                else
                                {
                                    // A resource missing both as given and relative to the work
                                    // path aborts the build.
                                    logger.Error("Impossibile trovare la risorsa: {0}", res.Dest);
                                    hasAborted = true;
                                    break;
                                }
                            }
                            if (hasAborted)
                                break;
                        }
                        if (hasAborted)
                            break;
                    }

                    // After an abort the index is not saved and no package is written.
                    if (!hasAborted)
                    {
                        f.StartSubTask("Compilazione", compList.Count);
                        // Per ogni componente viene creato lo zip e calcolato il suo md5
                        foreach (Component comp in compList.Keys)
                        {
                            f.NextSubTask(comp.Name);
                            Application.DoEvents();

                            logger.Info("");
                            logger.Debug("****");
                            logger.Info("Compilazione componente \"{0}\"...", comp.Name);
                            logger.Debug("****");

                            // Calcola il nome del file
                            string zipFileName = Path.Combine(buildPath, comp.Name + ".esc");
                            string md5FileName = Path.Combine(buildPath, comp.Name + ".esk");

                            logger.Debug("zipFileName={0}", zipFileName);
                            logger.Debug("md5FileName={0}", md5FileName);

                            // Crea lo zip del componente
                            logger.Info("Creazione zip del componente...", comp.Name);
                            // The zip must be complete before hashing; its MD5 goes into comp.MD5
                            // and from there into the saved index.
                            ZipUtils.CreateZip(comp.Resources, zipFileName);

                            logger.Info("Calcolo md5 del componente...", comp.Name);
                            try
                            {
                                // Calcola l'MD5 dello zip
                                string md5 = MD5Utils.GetMD5HashFromFile(zipFileName);
                                // Salva l'MD5 nella struttura
                                comp.MD5 = md5;
                            }
                            catch (Exception ex)
                            {
                                // A failed zip hash is only logged. comp.MD5 keeps its old value,
                                // and a blank one makes the next run rebuild this component.
                                logger.Error(ex.Message);
                            }
                        }

                        // Aggiorna la data di compilazione di app.esx se almeno un componente è stato aggiornato
                        if (compList.Count > 0)
                        {
                            // BuildDate changes only when at least one component was built.
                            index.BuildDate = DateTime.Now;
                        }
                        
                        logger.Info("Salvataggio {0}...", indexFile);
                        // Salva app.esx con i nuovi md5 in uno zip
                        string appZipFileName = Path.Combine(Path.GetDirectoryName(indexFile), Path.GetFileNameWithoutExtension(indexFile) + ".zip");
                        IndexController.SerializeToZip(index, appZipFileName, false);
                        
                        // Calcola il MD5 dello zip di app.esx
                        string appEskFileName = Path.Combine(Path.GetDirectoryName(indexFile), Path.GetFileNameWithoutExtension(indexFile) + ".esk");
                        // The .esk holds the MD5 of the zipped index, not of the .esx file.
                        string md5index = MD5Utils.GetMD5HashFromFile(appZipFileName);
                        FileUtils.ScriviFileDiTesto(appEskFileName, md5index);

                        // Copia i file di app.esx nella directory di build
                        File.Copy(appEskFileName, Path.Combine(buildPath, Path.GetFileName(appEskFileName)));
                        File.Copy(indexFile, Path.Combine(buildPath, Path.GetFileName(indexFile)));
                        File.Copy(appZipFileName, Path.Combine(buildPath, Path.GetFileName(appZipFileName)));

                        // Cancella i file temporanei rimasti nel path di lavoro
                        if (File.Exists(appEskFileName))
                            File.Delete(appEskFileName);
                        if (File.Exists(appZipFileName))
                            File.Delete(appZipFileName);

                        // Visualizza un riepilogo
                        TimeSpan time = DateTime.Now - dtStart;

                        StringBuilder message = new StringBuilder();
                        message.AppendFormat("-------\n");
                        message.AppendFormat("Moduli: {0}\n", index.Modules.Count);
                        message.AppendFormat("Componenti: {0}\n", index.Components.Count);
                        message.AppendFormat("Componenti Da Buildare: {0}\n", compList.Count);
                        // Only the minutes and seconds parts are shown, so a run of 1 h 2 min 5 s
                        // prints "02:05".
                        message.AppendFormat("Durata: {0:00}:{1:00}\n", time.Minutes, time.Seconds);
                        message.AppendFormat("-------\n");

                        string msg = message.ToString();
                        logger.Info(msg);

                        f.ShowInfoMessage(msg);
                    }
                }
                else
                {
                    logger.Error("Impossibile caricare {0}...", indexFile);
                }

                // Also reached after an abort or a missing index, so the form is always closed.
                f.EndMainTask(string.Empty);
                f.Pause(250);
                f.Close();
            }
        }
    }
}
