/*
 * Holds process-wide settings in a lazily created singleton. Callers set the public properties on
 * GetInstance(), then call Init, which runs ConfigurationInit once. That run derives the client
 * and server paths, the download and lock directories, the index file path and the normalized
 * update site. Server mode is inferred from the client and server paths differing.
 * ModuleFileUpdated depends on directoryDownloadsClient, which is set only by that initialization.
 */
using System;
using System.Reflection;
using System.Net;
using System.IO;
using NLog;
using ZalroLin.Utils;

namespace ZalroLin.Model
{
    public class Configuration
	{
		private Logger logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Created on the first GetInstance call and returned on every later call.
		/// </summary>
		private static Configuration singletonInizialized;
		//Default
		public const string DEFAULT_COMPONENT_UPDATED_EXT = ".updated";
		public const string DEFAULT_COMPONENT_DONE_EXT = ".done";
		public const string DEFAULT_BLOCK_FILE_EXT = ".blk";
		public const string DEFAULT_INDEX_FILE_NAME_ZIP = "app.zip";
		public const string DEFAULT_INDEX_FILE_NAME = "app.esx";
		public const string DEFAULT_COMPONENT_EXT = ".esc";
		public const string DEFAULT_FILE_EXT_ZIP = ".zip";
		public const string DEFAULT_MD5FILE_EXT = ".esk";
		//Properties common settings
		public bool OffLine { get; set; }
		public string PathClient { get; set; }
		public string directoryDownloadsClient;
		public string directoryDownloadsServer;
		public string directoryBlockClient;
		public string directoryBlockServer;
		public bool serverMode;
		public string PathServer { get; set; }
		public bool DownloadAll { get; set; }
		public string PathIndexFile { get; set; }
		public string URIUpdateSite { get; set; }
		public WebProxy ProxyToUse { get; set; }		
		//configuration settings
		public string ConfSubFolderDownload { get; set; }
		public string ConfSubFolderBlock { get; set; }
		public int ConfLockNumTentativi { get; set; }
		public int ConfLockTimeout { get; set; }
		public int ConfDownloadTimeout { get; set; }
		public bool ConfForceDownloads { get; set; }
		private bool Inizialized {get;set;}
		
		/// <summary>
		/// Order matters: PathServer falls back to the resolved PathClient, and the download
		/// directories, index path and offline fallback are all built from those two paths.
		/// </summary>
		private void ConfigurationInit()
		{
			logger.Info("Inizializzazione...");
			if(StringUtils.isBlank(PathClient)) {
				// A blank client path defaults to the directory of the executing assembly.
				PathClient = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			}else {
				PathClient = FileUtils.PathVerificaECrea(PathClient);
			}
			logger.Debug("Path1={0}",PathClient);
			if(StringUtils.isBlank(PathServer)) {
				PathServer= this.PathClient;
			}else {
				PathServer = FileUtils.PathVerificaECrea(PathServer);
			}
			logger.Debug("Path2={0}",PathServer);
			//Imposto se sono in modalità server o in modalità client
			serverMode = !string.Equals(this.PathClient, PathServer, StringComparison.OrdinalIgnoreCase);
			logger.Debug("serverMode={0}",serverMode);
			//direcotory in cui vengono scaricati i componenti sempre sul client
			directoryDownloadsClient = FileUtils.PathVerificaECrea(Path.Combine(PathClient,ConfSubFolderDownload));
			//directory in cui vengono scaricati i componenti anche sul server per essere riutilizzati
			directoryDownloadsServer = FileUtils.PathVerificaECrea(Path.Combine(PathServer,ConfSubFolderDownload));
			//Percorso dell'Index file
			if (string.IsNullOrEmpty(PathIndexFile) || ! File.Exists(PathIndexFile))
			{
				PathIndexFile = Path.Combine(PathClient, DEFAULT_INDEX_FILE_NAME);
			}
			logger.Debug("IndexFile={0}",PathIndexFile);
			//Percorso del Lock file
			directoryBlockClient = PathClient;
			FileUtils.PathVerificaECrea(directoryBlockClient);
			logger.Debug("directoryBlockClient={0}",directoryBlockClient);
			directoryBlockServer = Path.Combine(PathServer, ConfSubFolderBlock);
			FileUtils.PathVerificaECrea(directoryBlockServer);
			logger.Debug("directoryBlockServer={0}",directoryBlockServer);
			//Normalizzazione del path
			if(!string.IsNullOrEmpty(URIUpdateSite)) {
				// A value that names an existing local directory gets a trailing backslash, and
				// anything else is treated as a URL and gets a trailing slash. Example: a site
				// ending in "upd" becomes "upd/".
				if(!Directory.Exists(URIUpdateSite)) {
					if (!URIUpdateSite.EndsWith("/"))
						URIUpdateSite += "/";
				} else {
					if (!URIUpdateSite.EndsWith("\\"))
						URIUpdateSite += "\\";
				}
				logger.Debug("UrlUpdateSite={0}",URIUpdateSite);
			}
			//controllo se la variabile è una path valida
			if (OffLine)
			{	//scrivo l'UpdateSite in modo da specificare la Directory di Download del Server
				if(this.PathServer!=this.PathClient)
					URIUpdateSite = this.directoryDownloadsServer;
				if(!Directory.Exists(URIUpdateSite)) {
					logger.Error("Impossibile leggere la Directory di aggiornamento specificata: {0}",URIUpdateSite);
					URIUpdateSite = this.directoryDownloadsClient;
					logger.Warn("La directory da cui ci si aspetta l'aggiornamento diventa: {0}",URIUpdateSite);
				}
				logger.Debug("OffLine UrlUpdateSite={0}",URIUpdateSite);
				
			}
			// Set only at the very end, so if any earlier step throws, the next Init call runs the
			// whole initialization again.
			Inizialized = true;
		}
		
		public static Configuration GetInstance()
		{
			if(singletonInizialized == null) {
				singletonInizialized = new Configuration();
			}
			return singletonInizialized;
		}
		
		public static void Init()
		{
			Configuration conf = GetInstance();
			if (!conf.Inizialized){
				conf.ConfigurationInit();
			}
		}
        /// <summary>
        /// Restituisce il file di updated relativo al modulo specificato
        /// </summary>
        /// <param name="nomeModulo">Modulo per cui richiedere il .update</param>
		internal string ModuleFileUpdated(string nomeModulo) {
			// Example: module "core" maps to "core.updated" inside directoryDownloadsClient.
			return Path.Combine(directoryDownloadsClient,nomeModulo+DEFAULT_COMPONENT_UPDATED_EXT);
		}
	}
}
