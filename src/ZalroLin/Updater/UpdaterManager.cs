/*
 * Keeps a client installation in step with a published index of modules and components. Every
 * public Task method goes through RunAction, which checks connectivity, takes a client lock file
 * and opens a progress form around one action. Index update fetches the index zip and its MD5,
 * unzips it and installs the index file, clearing module .updated markers when it changes. Index
 * check rebuilds those markers. Update downloads and verifies component .esc packages under lock
 * files, then unzips and copies their resources with backup and rollback. userForm and
 * runningLocks carry state between RunAction and the helpers it calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

using ZalroLin.Controllers;
using ZalroLin.Model;
using ZalroLin.Utils;

namespace ZalroLin.Updater
{
	/// <summary>
	/// Public Task methods return an integer code where 0 means success. Private helpers rely on
	/// userForm existing, so they are only called while RunAction holds it open.
	/// </summary>
	internal class UpdaterManager : ZalroLinTask
	{
		public Configuration Config { get; set; }
		/// <summary>
		/// The names double as lock file names through ToString, for example INDEX_CHECK. UDPATE
		/// updates modules, INDEX_CHECK rebuilds .updated markers and INDEX_UPDATE refreshes the
		/// index file.
		/// </summary>
		public enum Actions { UDPATE, INDEX_CHECK, INDEX_UPDATE };
		/// <summary>
		/// Joined with UDPATE it gives "UDPATE_EXA", the name ExecuteUpdate takes to mean a full
		/// update with no module given.
		/// </summary>
		private const string EXA_NAME = "EXA";
		/// <summary>
		/// Results of IU_DeployIndexFileToClient. ExecuteIndexUpdate treats UPDATED and
		/// ALREADY_UPDATED as success, and only UPDATED clears the module markers.
		/// </summary>
		private const int DEPLOY_NOT_UPDATED = 0;
		private const int DEPLOY_UPDATED = 1;
		private const int DEPLOY_ALREADY_UPDATED = 2;

		/// <summary>
		/// Created and disposed by RunAction for each action. ExecuteUpdate, U_DeployComponents,
		/// ExecuteIndexCheck and UI downloads use it.
		/// </summary>
		private fTaskStatus userForm;
		/// <summary>
		/// Locks taken during an update on component .esc names and on modules in the server block
		/// folder. They stay held until UnlockAllESC runs in RunAction's finally. The list is
		/// created lazily in ExecuteUpdate.
		/// </summary>
		private List<LockFile> runningLocks;

		public UpdaterManager ()
		{
			this.Config = Configuration.GetInstance ();
		}

		/// <returns>
		/// 0 OK
		/// 1 Errore
		/// 5 Impossibile impostare Lock su Client
		/// 7 IndexUpdate fallito prima di Update
		/// </returns>
		private int RunAction (Actions action, string nomeModulo, bool calledFromS)
		{
			// Result codes: 0 OK, 1 error, 5 client lock not obtained, 7 index check failed before
			// update; ExecuteUpdate can also return 3 or 4. Starting at 1 means any path that sets
			// nothing reports failure, for example an online client with no connection.
			int returned = 1;
			// init configuration
			Configuration.Init ();

			// The connectivity check only runs for an online client. Offline and server mode skip
			// it, and on failure CheckInternetConnection shows a warning box.
			if (Config.OffLine || Config.serverMode || this.CheckInternetConnection ()) {
				string lockFileName = nomeModulo;
				if (string.IsNullOrEmpty (nomeModulo)) {
					// Example: UDPATE with no module gives "UDPATE_EXA", while INDEX_UPDATE with
					// no module gives "INDEX_UPDATE". The same name serves as the lock file name
					// and, for a full update, as the module name passed to ExecuteUpdate.
					lockFileName = (action == Actions.UDPATE ? Actions.UDPATE + "_" + EXA_NAME : action.ToString ());
				} 

				// se <module> e UDPWATE verifica se esiste <module>.updated = gia' aggiornato
				if (!string.IsNullOrEmpty (nomeModulo) && action == Actions.UDPATE) {
					// This marker is written by ExecuteUpdate on success or by ExecuteIndexCheck.
					// When present, the action returns 0 without taking a lock or opening the
					// form.
					string updatedModule = Path.Combine (Config.directoryDownloadsClient, nomeModulo + ".updated");
					if (FileUtils.Exists (updatedModule)) {
						returned = 0;
						logger.Debug ("Presente .UPDATED per modulo {0}, NON eseguo procedura UPDATE", nomeModulo);
					}
				}
				
				if (returned != 0) {
					// create lock
					using (var lfck = new LockFile (Config.directoryBlockClient, lockFileName, Config.ConfLockNumTentativi, Config.ConfLockTimeout)) {
						if (lfck.Locked) {
							using (userForm = new fTaskStatus("Aggiornamento")) {
								// activity
								switch (action) {
								case Actions.INDEX_UPDATE:
									if (this.ExecuteIndexUpdate (calledFromS)) {
										returned = 0;
									}
									break;
								case Actions.INDEX_CHECK:
									this.userForm.ForceIndexMode ();
									this.userForm.ShowForce ();
									this.userForm.StartMainTask ("Controllo Indice", 3);
									if (this.ExecuteIndexCheck ()) {
										returned = 0;
									}
									break;

								case Actions.UDPATE:
									// When called from TaskStart, the index was already refreshed
									// there, so it is skipped. Otherwise ExecuteIndexUpdate runs
									// with calledFromS false, which returns false instead of
									// downloading when the local zip no longer matches the online
									// MD5; that gives 7.
									if (calledFromS || this.ExecuteIndexUpdate (calledFromS)) {
										try {
											// For a full update lockFileName is "UDPATE_EXA", so
											// ExecuteUpdate switches to full-update handling.
											returned = ExecuteUpdate(string.IsNullOrEmpty (nomeModulo) ? lockFileName : nomeModulo, Config.DownloadAll);
										} catch (Exception e) {
											logger.Error ("ExecuteUpdate ERRORE: {0}", e.Message);
											logger.Error (e.ToString ());
											throw e;
										} finally {
											// Releases every lock taken during ExecuteUpdate,
											// including when it throws.
											this.UnlockAllESC ();
										}
									} else {
										returned = 7;
										logger.Warn ("Chiamata ad -IU ritorna false (chiamata fatta da -U {0})", nomeModulo);
									}
									break;
								}
								userForm.EndMainTask ("");
								userForm.Close ();
							}
						} else {
							returned = 5;
							logger.Warn ("Impossibile creare {0}.blk su Client", lockFileName);
						}
					}
				}
			}

			return returned;
		}


		#region Update modules (-U)

		/// <summary>
		/// Scans the requested modules, or all modules when downloadAll is set, then downloads,
		/// locks and verifies their components and finally deploys them. It returns 0 when done or
		/// when nothing was needed. It returns 1 for a missing index, a download or MD5 failure, or
		/// a failed deploy; 3 when a server module lock fails; and 4 when a component lock fails.
		/// </summary>
		private int ExecuteUpdate (string nomeModulo, bool downloadAll)
		{
			int returned = 1;

			logger.Info ("Update \"" + nomeModulo + "\"");

			// verifico se presente <modulo>.updated (= modulo gia' aggiornato)
			string updatedModule = Config.ModuleFileUpdated (nomeModulo);
			bool executeEvenIfModuleWasUpdated = false;
			// With DownloadAll the existing marker is ignored and every module is rescanned.
			// Otherwise a marker for nomeModulo means there is nothing to do.
			if (!downloadAll) {
				executeEvenIfModuleWasUpdated = File.Exists (updatedModule);
			}

			if (!executeEvenIfModuleWasUpdated) {
				logger.Info ("Verifica se aggiornamento disponibile...");
				userForm.ShowForce ();
				userForm.StartMainTask ("Aggiornamento", 3);

				// verifico esistenza file di index
				if (!File.Exists (Config.PathIndexFile)) {
					// The index file is produced by ExecuteIndexUpdate, so that step has to run
					// before an update.
					logger.Error("File index non presente: richiamare IndexUpdate prima di Update <Modulo>.");
					return returned;
				}

				// cronometro
				DateTime jobStartTime = System.DateTime.Now;
				Crono.start ("Update");

				// stabilisco la lista dei moduli da analizzare
				List<Module> moduliDaAnalizzare = new List<Module> ();
				Index index = IndexController.Load (Config.PathIndexFile);
				// True only for the name RunAction builds when no module is given.
				bool updateCompleto = nomeModulo.Equals (Actions.UDPATE + "_" + EXA_NAME);
				if (downloadAll) {
					// se DownloadAll allora li processo tutti
					moduliDaAnalizzare.AddRange (index.Modules);
				} else {
					// altrimenti solo quello indicato
					Module selectedModule = index.ModulesDictionary [nomeModulo];
					moduliDaAnalizzare.Add (selectedModule);
				}

				string directoryDownloadsClient = Config.directoryDownloadsClient;
				var componentsDownloaded = new Utils.HashSet<Component> ();
				// Keyed by name, so a component shared by several modules is handled once per run.
				// It is added before any check, so a skipped or failed component is not revisited
				// by a later module.
				var componentsProcessed = new Utils.HashSet<string> ();
				// For a full update, holds the current module's components until its scan ends.
				// They are then moved into componentsDownloaded.
				var exaOnlyComponents = new Utils.HashSet<Component> ();
				// LockComponent adds to this list, so it must exist before the first component is
				// locked.
				if (runningLocks == null) {
					runningLocks = new List<LockFile> ();
				}
				bool componentDownloadError = false;
				foreach (Module modulo in moduliDaAnalizzare) {
					Application.DoEvents ();

					// verifico se presente il modulo da analizzare
					updatedModule = Config.ModuleFileUpdated (modulo.Name);
					// Modules that already have a marker are skipped completely.
					if (!File.Exists (updatedModule)) {
						// creo un blk di modulo
						LockFile lfModule = null;
						// verifica dei componenti USATI dal MODULO da aggiornare
						foreach (ComponentItem cItemF in modulo.UsedComponents) {
							Application.DoEvents ();
							Component cToProcess = cItemF.Component ();
							string componentName = cToProcess.Name;
							if (!componentsProcessed.ContainsKey (componentName)) {
								componentsProcessed.Add (componentName);
								// cambio directory
								directoryDownloadsClient = ComputeDownloadComponentPath (cToProcess, cItemF, Config.directoryDownloadsClient, Config.directoryDownloadsServer);
								cToProcess.PathServer = Config.directoryDownloadsServer;
								cToProcess.PathClient = Config.directoryDownloadsClient;
								cToProcess.PathDeploy = directoryDownloadsClient;
								logger.Debug ("Componente {0} pathServer={1}", componentName, cToProcess.PathServer);
								logger.Debug ("Componente {0} pathClient={1}", componentName, cToProcess.PathClient);
								logger.Debug ("Componente {0} pathDeploy={1}", componentName, cToProcess.PathDeploy);
								string componentMd5 = cToProcess.MD5;
								string lockDirectory = Config.directoryBlockClient;
								bool isComponentAlreadyDownloadedAndUpdated = false;
								int statusCode = 0;
								// verifico l'MD5 
								// in caso di componente gia' scaricato 
								// su server -> client (potrebbe essere aggiornato)
								// solo se in modalita' server e deploy su repository
								if (Config.serverMode && cToProcess.PathDeploy.Equals (cToProcess.PathServer)) {
									statusCode = IsComponentUpdated (componentName, cToProcess.PathServer, componentMd5);
									if (statusCode > 0) {
										if (statusCode != 3) {
											// non faccio niente da fare il componente e' aggiornato...
											continue;
										}
										// componente gia' scaricato ma non installato...lo copio da li' sul Client
										isComponentAlreadyDownloadedAndUpdated = true;
										logger.Info (componentName + " gia' presente e MD5 corretto in " + cToProcess.PathServer);
										TryToCopy (Path.Combine (cToProcess.PathServer, componentName + ".esc"), Path.Combine (cToProcess.PathClient, componentName + ".esc"));
										// blocco su Server
										lockDirectory = Config.directoryBlockServer;
									}
								}
								// in caso di componente gia' scaricato 
								// su client (potrebbe essere aggiornato)
								if (statusCode == 0) {
									// Only reached when the server check did not run or found
									// nothing. A 3 here means the client already holds a matching
									// .esc, so no download is needed.
									statusCode = IsComponentUpdated (componentName, cToProcess.PathClient, componentMd5);
									if (statusCode > 0) {
										if (statusCode != 3) {
											// non faccio niente da fare il componente e' aggiornato...
											continue;
										}
										isComponentAlreadyDownloadedAndUpdated = true;
										logger.Info (componentName + " gia' presente e MD5 corretto in " + cToProcess.PathClient);
									}
								}

								// verifico di non aver bisogno di ottenere il blocco su Server
								if ((lockDirectory.Equals (Config.directoryBlockServer) && lfModule == null)) {
									lfModule = new LockFile (Config.directoryBlockServer, modulo.Name, Config.ConfLockNumTentativi, Config.ConfLockTimeout);
									if (lfModule.Locked) {
										// aggiungo la lista del LOCK
										runningLocks.Add (lfModule);
									} else {
										componentDownloadError = true;
										returned = 3;
										logger.Warn("Impossibile creare {0}.blk su Server", modulo.Name);
										break;
									}
								}

								// componente ESC
								string componentESC = componentName + ".esc";
								// Lock del componente
								if (LockComponent (componentName, lockDirectory)) {
									if (!isComponentAlreadyDownloadedAndUpdated) {
										// In a full update, a component that is not already
										// present ends that module's scan without downloading and
										// without error. Components collected earlier in the
										// module still move to the deploy list.
										if (updateCompleto) {
											// se il componente non e' presente e UPDATE con nessun modulo => ESC mancanti
											// vanno ignorati
											logger.Info ("Componente {0} non presente o non valido. Ignorato aggiornanento Modulo {1}", componentName, modulo.Name);
											break;
										}
										// When the deploy folder is the update site itself,
										// nothing is downloaded.
										if (!directoryDownloadsClient.Equals (Config.URIUpdateSite)) {
											// copio il pacchetto sul Client preso da Server
											string componentClientPath = Path.Combine (cToProcess.PathClient, componentESC);
											// Downloads into the client folder with the progress
											// UI, then checks the MD5 against the index. A failed
											// download or a mismatch stops the scan and leaves
											// code 1.
											isComponentAlreadyDownloadedAndUpdated = this.DownloadFromSiteOrCopyFromOfflinePath (componentESC, componentClientPath, true);
											if (isComponentAlreadyDownloadedAndUpdated) {
												if (this.VerifyFileWithMD5 (componentClientPath, componentMd5)) {
													logger.Debug ("MD5 del file scaricato OK");
												} else {
													// componente su Client Scaricato ma con md5 NON verificato
													componentDownloadError = true;
													logger.Error("Verifica file scaricato non valido " + componentClientPath);
													break;
												}
											} else {
												componentDownloadError = true;
												logger.Error ("Download annullato dall'utente o errore durante il download di " + componentESC);
												break;
											}
										}
									}

									if (updateCompleto) {
										exaOnlyComponents.Add (cToProcess);
									} else {
										componentsDownloaded.Add (cToProcess);
									}
									// modulo tutto ok
									continue;
								} else {
									// A component lock failure gives code 4.
									componentDownloadError = true;
									returned = 4;
									break;
								}
							}
						}
						if (componentDownloadError) {
							// Any error empties both lists and stops scanning modules, so nothing
							// is deployed and the code stays 1, 3 or 4.
							componentsDownloaded.Clear ();
							exaOnlyComponents.Clear();
							break;
						}
						//a questo punto ho tolto dalla lista componentsDownloaded gli esc validi, 
						//i delta vengono aggiunti direttamente alla lista di quelli da scompattare
						//altrimenti sbagliava la catena dei delta e mi veniva fuori un delta finale presente
						//ma non scompattabile
						if (updateCompleto && exaOnlyComponents.Count > 0) {
							//trasferisco i delta nella lista di estrazione
							foreach (Component comp in exaOnlyComponents.Keys) {
								componentsDownloaded.Add (comp);
							}
							//svuoto la lista dei delta
							exaOnlyComponents.Clear ();
						}
					}
				}

				if (!componentDownloadError) {
					// processo i componenti scaricati
					bool deploySucceeded = false;
					if (componentsDownloaded.Count > 0) {
						// decomprimo e deploy
						deploySucceeded = this.U_DeployComponents (nomeModulo, componentsDownloaded);
					}

					// tutto ok?
					if (componentsDownloaded.Count == 0 | deploySucceeded) {
						updatedModule = Path.Combine (Config.directoryDownloadsClient, nomeModulo + ".updated");
						FileUtils.CreateIfNotExist (updatedModule);
						returned = 0;
					}
				}

				TimeSpan jobRuntime = System.DateTime.Now - jobStartTime;
				logger.Info ("-------");
				logger.Info ("Componenti da aggiornare: {0}", componentsDownloaded.Count);
				logger.Info ("Durata: {0:00}:{1:00}", jobRuntime.Minutes, jobRuntime.Seconds);
				Crono.stopLogInfo ("Update", logger);
				logger.Info ("-------");
			} else {
				// Reached when downloadAll is off and the marker for nomeModulo already exists.
				returned = 0;
				logger.Debug (updatedModule);
				logger.Info ("Aggiornamento non necessario");
			}
			return returned;
		}

		/**
		* Verifica se il MD5 index equivale
		* al md5 per il componente indicato
		*/
		private int IsComponentUpdated (string componentName, string path, string componentMd5Index)
		{
			// Checks three files under path in order, returning 1 if the .esk text equals the
			// index MD5, 2 if the .esc.done hash equals it, 3 if the .esc hash equals it, and 0
			// otherwise. The .esk and .esc.done files are left by a successful U_DeployComponents,
			// so 1 and 2 mean deployed and 3 means downloaded only.
			string componentMd5;
			string componentFilePath = Path.Combine (path, componentName + ".esk"); 
			if (File.Exists (componentFilePath)) {
				logger.Debug ("Leggo MD5 Componente da {0}", componentFilePath);
				componentMd5 = FileUtils.LeggiFileDiTestoToEnd (componentFilePath);
				if (componentMd5Index.Equals (componentMd5)) {
					// il componente finale esiste 
					return 1;
				} 
			}

			// componente scaricato ma con differente nome
			componentFilePath = Path.Combine(path, componentName + ".esc.done");
			if (File.Exists (componentFilePath))
			{
				// il componente e' gia' stato scaricato
				logger.Debug ("Calcolo MD5 di {0}", componentFilePath);
				componentMd5 = MD5Utils.GetMD5HashFromFile(componentFilePath);
				if (componentMd5Index.Equals (componentMd5)) {
					// il componente finale esiste 
					return 2;
				}
			}

			// controllo se esiste il componente scaricato
			componentFilePath = Path.Combine (path, componentName + ".esc");
			if (File.Exists (componentFilePath)) {
				// il componente e' gia' stato scaricato
				logger.Debug ("Calcolo MD5 di {0}", componentFilePath);
				componentMd5 = MD5Utils.GetMD5HashFromFile(componentFilePath);
				if (componentMd5Index.Equals (componentMd5)) {
					// il componente finale esiste 
					return 3;
				}
			}

			return 0;
		}

		/// <summary>
		/// Runs in two phases: first every .esc is unzipped into PathClient\nomeModulo\component,
		/// then each resource is copied to its destination according to its Mode. Any failure
		/// restores backups and deletes newly added files. It returns true only if every resource
		/// of every component was placed and verified.
		/// </summary>
		private bool U_DeployComponents (string nomeModulo, Utils.HashSet<Component> componentsDownloaded)
		{
			bool returned = true;

			var directoryEstrazione = new List<String>();

			// estraggo tutti i componenti scaricati
			userForm.ShowForce ();
			userForm.StartSubTask("Estrazione in corso...",  componentsDownloaded.Count); 
			Application.DoEvents ();
			foreach (Component componentDownloaded in componentsDownloaded.Keys) {
				userForm.NextSubTask ("");
				Application.DoEvents ();
				string componentName = componentDownloaded.Name;
				// Example: PathClient "D:\dl", module "M1", component "C1" give "D:\dl\M1\C1". The
				// folder is deleted first so files left from an earlier run do not mix in.
				string directoryEstrazioneModulo = Path.Combine (componentDownloaded.PathClient, nomeModulo);
				string directoryEstrazioneComponente = Path.Combine (directoryEstrazioneModulo, componentName);
				FileUtils.DeleteFolderIfExist (directoryEstrazioneComponente);
				logger.Debug ("working on {0}", directoryEstrazioneComponente);
				Directory.CreateDirectory (directoryEstrazioneComponente);

				string compressedComponentPath = Path.Combine (componentDownloaded.PathClient, componentName + ".esc");
				logger.Info ("unzipping {0}", compressedComponentPath);
				ZipUtils.UnzipFile (compressedComponentPath, directoryEstrazioneComponente);
				// Module folders are gathered once each and deleted at the end whatever the
				// outcome.
				if (!directoryEstrazione.Contains (directoryEstrazioneModulo)) {
					directoryEstrazione.Add (directoryEstrazioneModulo);
				}
			}

			// componenti estratti aggiorno le risorse
			userForm.AddMainTask ("", componentsDownloaded.Count);
			var modifiedResources = new List<string>(); // risorse modificate: vanno eliminate nel caso di abort 
			var resourcesOnlyAdded = new List<string>(); // risorse solo aggiunte: vanno eliminate nel caso di abort
			Application.DoEvents ();
			//uso la classe di comodo
			Crono.start ("aggiornamento");

			foreach (Component element in componentsDownloaded.Keys) {
				userForm.StartSubTask ("Aggiornamento in corso...", element.Resources.Count);
				Application.DoEvents ();
				string componentName = element.Name;
				string directoryEstrazioneModulo = element.PathClient;
				// Rebuilds the same extraction folder the first phase used.
				string directoryEstrazioneComponente = Path.Combine (Path.Combine (directoryEstrazioneModulo, nomeModulo), componentName);
				logger.Info ("Spostamento di {0}", componentName);

				foreach (Resource resource in element.Resources) {
					userForm.NextSubTask ("");
					Application.DoEvents ();
					string relativePath = resource.Dest;
					logger.Debug ("relativePath={0}", relativePath);
					string destRoot = resource.DestRoot;
					logger.Debug ("destRoot={0}", destRoot);
					// A DestRoot containing BOOKMARK_PATH2 has it replaced with Config.PathServer.
					if (StringUtils.isNotBlank (destRoot) && destRoot.IndexOf (Resource.BOOKMARK_PATH2) > -1) {
						destRoot = destRoot.Replace (Resource.BOOKMARK_PATH2, Config.PathServer);
						logger.Debug ("destRoot={0}", destRoot);
					}
					// elimina il primo carattere in caso di "/"
					if (relativePath.StartsWith ("/") || relativePath.StartsWith ("\\")) {
						relativePath = relativePath.Substring (1);
					}

					// ottengo il percorso sorgente delle risorse
					string extractedResource = Path.Combine (directoryEstrazioneComponente, relativePath);
					logger.Debug("extractedResource={0}", extractedResource);
					// percorso base per destinazione
					string destResource = Path.Combine (Config.PathClient, relativePath);
					logger.Debug ("destResource={0}", destResource);
					// percorso per backup
					string bakResource = Path.Combine (Config.PathClient, relativePath + ".bak");
					logger.Debug("bakResource={0}", bakResource);
					// modifico le destinazioni se ho override da config.xml
					if (StringUtils.isNotBlank (destRoot)) {
						// cartella riassegnata
						destResource = Path.Combine (destRoot, relativePath);
						logger.Debug("destResource={0}", destResource);
						// percorso per backup
						bakResource = Path.Combine (destRoot, relativePath + ".bak");
						logger.Debug ("bakResource={0}", bakResource);
					}

					try {
						string destBase = (StringUtils.isNotBlank (destRoot) ? destRoot : Config.PathClient);
						// Rejects a resource whose source or destination resolves outside its base
						// folder, for example a Dest of "..\..\x". The exception falls into the
						// catch below and triggers rollback.
						if (!IsInsideFolder (directoryEstrazioneComponente, extractedResource) || !IsInsideFolder (destBase, destResource)) {
							throw new IOException ("Percorso risorsa non valido: " + resource.Dest);
						}
						if (File.Exists (extractedResource)) {
							bool resourceAlreadyExist = false;
							// file gia' esistente
							if (File.Exists (destResource)) {
								// neveroverwrite e file gia' presente -> evito il bak
								if (resource.Mode != Resource.MODE_NEVER) {
									// backup se gia' esistente per eventuale ripristino 
									logger.Debug ("Copia {0} in {1}", destResource, bakResource);
									File.Copy (destResource, bakResource, true);
								} else {
									logger.Debug ("Risorsa {0} esiste ma non richiede sovrascrittura ed evito il bak", destResource);
								}
								resourceAlreadyExist = true;
							}
							// creo se non esiste la directory di destinazione
							string destResourceDirectory = Path.GetDirectoryName (destResource);
							if (!Directory.Exists (destResourceDirectory)) {
								logger.Debug ("Crea directory {0}", destResourceDirectory);
								Directory.CreateDirectory (destResourceDirectory);
							}
							switch (resource.Mode) {
							case Resource.MODE_NEVER:
								if (!resourceAlreadyExist) {
									CopiaEVerificaCopia (extractedResource, destResource, resourceAlreadyExist, modifiedResources, resourcesOnlyAdded, resource.MD5);
								}
								// else non fa niente perche ha il file e non va modificato per design
								break;
							// The file is copied only when the extracted file is newer by
							// LastWriteTime, or when the destination is missing.
							case Resource.MODE_NEWERDATE:
								FileInfo sourceFileInfoNewerDate = new FileInfo (extractedResource);
								if (resourceAlreadyExist) {
									FileInfo destFileInfoNewerDate = new FileInfo (destResource);
									if (sourceFileInfoNewerDate.LastWriteTime > destFileInfoNewerDate.LastWriteTime) {
										CopiaEVerificaCopia (extractedResource, destResource, resourceAlreadyExist, modifiedResources, resourcesOnlyAdded, resource.MD5);
									}
								} else {
									CopiaEVerificaCopia (extractedResource, destResource, resourceAlreadyExist, modifiedResources, resourcesOnlyAdded, resource.MD5);
								}
								break;
							case Resource.MODE_NEWERVERSION:
								FileVersionInfo sourceFileInfoNewerVersion = FileVersionInfo.GetVersionInfo (extractedResource); 
								FileVersionInfo destFileInfoNewerVersion = (resourceAlreadyExist ? FileVersionInfo.GetVersionInfo (destResource) : FileVersionInfo.GetVersionInfo (extractedResource));
								// Commas become dots so a version written as "1,2,3,4" parses as
								// 1.2.3.4. When the destination is missing its version is read
								// from the source, and the copy happens anyway.
								Version srcVersion = new Version (sourceFileInfoNewerVersion.FileVersion.Replace (",", "."));
								Version dstVersion = new Version (destFileInfoNewerVersion.FileVersion.Replace (",", "."));
								if (!resourceAlreadyExist || srcVersion.CompareTo (dstVersion) > 0) {
									CopiaEVerificaCopia (extractedResource, destResource, resourceAlreadyExist, modifiedResources, resourcesOnlyAdded, resource.MD5);
								}
								break;
							default:
								// sovrascrittura sempre
								CopiaEVerificaCopia (extractedResource, destResource, resourceAlreadyExist, modifiedResources, resourcesOnlyAdded, resource.MD5);
								break;
							}
						} else if (Directory.Exists (extractedResource) && (!Directory.Exists (destResource))) {
							// directory vuote pacchettizzate
							Directory.CreateDirectory (destResource); 
						}
					} catch (Exception e) {
						// Any failure ends this component's resources: an invalid path, a copy or
						// MD5 mismatch, or an unparsable version. The check after the loop then
						// stops all components.
						returned = false;
						logger.Error (e);
						break;
					}
				} // foreach in risorse

				if (!returned) {
					break;
				}

				// In server mode the .esc is also copied to the server folder, so other clients
				// can find it.
				if (Config.serverMode) {
					// copio esc sul Server
					string componentFileInClientPath = Path.Combine (element.PathClient, componentName + ".esc");
					string componentFileInServerPath = Path.Combine (element.PathServer, componentName + ".esc");
					TryToCopy (componentFileInClientPath, componentFileInServerPath);

				}

				// timer
				Crono.lapLogDebug ("aggiornamento", logger);
			} // foreach in componenti

			Crono.stopLogInfo ("aggiornamento", logger);
			userForm.StartSubTask("Operazioni finali...", modifiedResources.Count);

			if (returned) {
				logger.Info ("Pulizia files di backup");
			} else {
				logger.Warn ("Ripristino files originali");
			}

			// o cancello i backup o riporto indietro i file
			Crono.start ("rimozionebakoripristino");
			// Only files that were actually copied are in modifiedResources. Backups made for
			// files that were then left unchanged are not touched here.
			foreach (string modifiedResource in modifiedResources) {
				Application.DoEvents ();
				userForm.NextSubTask ("");
				string backupModifiedResource = modifiedResource + ".bak";
				if (returned) {
					// tutto ok => elimino i backup
					if (File.Exists(backupModifiedResource)) {
						logger.Debug ("Elimina bak {0}", backupModifiedResource);
						File.Delete (backupModifiedResource);
					}
				} else {
					// estrazione o verifica fallita => ripristino
					if (File.Exists (backupModifiedResource)) {
						logger.Debug ("Ripristina da bak {0}", backupModifiedResource);
						File.Copy(backupModifiedResource, modifiedResource, true);
						File.Delete (backupModifiedResource);
					} else if(resourcesOnlyAdded.Contains(modifiedResource)) {
						logger.Debug ("Elimina la nuova risorsa {0}", modifiedResource);
						File.Delete (modifiedResource); // ripristino semplice eliminazione del file
					} else {
						logger.Warn ("Impossibile ripristinare da {0}", backupModifiedResource);
					}
				}
			}

			if (returned) {
				// drop esc -> done + md5 
				foreach (Component element in componentsDownloaded.Keys) {
					string escPath = Path.Combine (element.PathClient, element.Name + ".esc"); 
					string donePath = Path.Combine (element.PathClient, element.Name + ".esc.done");
					string doneMd5Path = Path.Combine (element.PathClient, element.Name + ".esk");
					string componentMd5 = MD5Utils.GetMD5HashFromFile (escPath);
					FileUtils.ScriviFileDiTesto (doneMd5Path, componentMd5);

					// rispetta il path di server e client
					if (Config.serverMode && element.PathDeploy.Equals(element.PathServer)) {
						string doneMd5Path2 = Path.Combine (element.PathServer, element.Name + ".esk");
						TryToCopy(doneMd5Path, doneMd5Path2);
					}
					File.Copy (escPath, donePath, true);
					FileUtils.DeleteFileIfExist (escPath);
				}
			}
			Crono.stopLogDebug ("rimozionebakoripristino", logger);

			// fine progress bar
			userForm.NextMainTask("", 100);

			// cancello la cartella di sistemazione aggiornamenti
			logger.Info ("Cancellazione cartella estrazione modulo");
			Crono.start ("pulizia");
			foreach (var directory in directoryEstrazione) {
				logger.Debug ("Eliminazione {0}", directory);
				FileUtils.DeleteFolderIfExist (directory);
			}
			Crono.stopLogDebug ("pulizia", logger);

			return returned;
		}

		/// <summary>
		/// Normalises both paths and appends a separator, then tests the prefix case-insensitively.
		/// For example base "C:\App" becomes "C:\App\", so "C:\AppOld\x" does not match and
		/// "C:\App\..\x" resolves to "C:\x\" and fails. A path equal to the base counts as inside,
		/// and an empty base means the current folder.
		/// </summary>
		private static bool IsInsideFolder (string baseFolder, string path)
		{
			string separator = Path.DirectorySeparatorChar.ToString ();
			string root = Path.GetFullPath (string.IsNullOrEmpty (baseFolder) ? "." : baseFolder);
			if (!root.EndsWith (separator)) {
				root += separator;
			}
			string full = Path.GetFullPath (path);
			if (!full.EndsWith (separator)) {
				full += separator;
			}
			return full.StartsWith (root, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Overwrites the destination, retrying on any exception up to LockNumTentativi times, or
		/// 10 when that setting is 0 or less. It sleeps LockTimeout seconds between attempts, so 10
		/// attempts means at most 9 waits. After the last failure it logs and returns without
		/// throwing.
		/// </summary>
		private void TryToCopy (string sourceFileName, string destFileName)
		{
			int tentativiMax = (Properties.Settings.Default.LockNumTentativi > 0 ? Properties.Settings.Default.LockNumTentativi : 10);
			int timeOut = (Properties.Settings.Default.LockTimeout * 1000);
			while (tentativiMax > 0) {
				tentativiMax--;
				try {
					File.Copy (sourceFileName, destFileName, true);
				} catch (Exception e) {
					if (tentativiMax == 0) {
						logger.Error (e);
					} else {
						logger.Warn ("Attesa di " + destFileName + "...");
						System.Threading.Thread.Sleep (timeOut);
					}
					continue;
				}
				break;
			}
		}

		#endregion

		// procedura controllo indice
		#region Index check (-IC)

		/// <summary>
		/// Controlla lo stato dei moduli rispetto all'indice
		/// </summary>
		private bool ExecuteIndexCheck ()
		{
			// The form's main task was started with 3 steps in RunAction; two of them advance here
			// before the module loop. Returns true whatever the modules' state.
			logger.Info ("IndexCheck...");
			Index index = IndexController.Load (Config.PathIndexFile);
			userForm.NextMainTask ("", 100);
			// All markers are wiped first, so only modules verified in this run end up marked.
			this.DeleteAllFilesUpdated (Config.directoryDownloadsClient);
			userForm.NextMainTask ("", 100);

			userForm.StartSubTask ("Verifica", index.Modules.Count);
			logger.Debug ("Verifica " + index.Modules.Count + " moduli");
			foreach (Module module in index.Modules) {
				Application.DoEvents ();

				string moduleName = module.Name;
				logger.Debug ("Verifico " + moduleName);
				string moduleDone = Path.Combine (Config.directoryDownloadsClient, moduleName + ".updated");
				bool moduleDoneCurrentStatus = false;
				foreach (ComponentItem usedComponent in module.UsedComponents) {
					Application.DoEvents ();

					moduleDoneCurrentStatus = false;
					Component component = usedComponent.Component ();
					string componentName = component.Name;
					string componentMd5 = component.MD5;
					string directoryDownload = ComputeDownloadComponentPath (component, usedComponent, Config.directoryDownloadsClient, Config.directoryDownloadsServer);
					// verifico se esiste su server
					if (Config.serverMode && directoryDownload.Equals (Config.directoryDownloadsServer)) {
						// verifico se esiste su server
						if (IsComponentUpdated (componentName, directoryDownload, componentMd5) > 0) {
							moduleDoneCurrentStatus = true;
						}
					}

					if (!moduleDoneCurrentStatus) {
						// carenza file esc, allora vado a verificare su Client
						int componentKey = IsComponentUpdated (componentName, Config.directoryDownloadsClient, componentMd5);
						if (componentKey > 0 && componentKey < 3) {
							moduleDoneCurrentStatus = true;
						}
					}

					if (!moduleDoneCurrentStatus) {
						break;
					}
				}

				// Every component has to pass for the marker to be written. A module with no
				// components leaves the flag false and gets no marker.
				if (moduleDoneCurrentStatus) {
					FileUtils.CreateIfNotExist (moduleDone);
				}
				userForm.NextSubTask ("");
			}
			return true;
		}

		/// <summary>
		/// Deletes only top-level *.updated files, which include the module markers and the index
		/// marker.
		/// </summary>
		private void DeleteAllFilesUpdated (string path)
		{
			logger.Info ("Cancello tutti i .updated");
			DirectoryInfo directoryInfoObj = new DirectoryInfo (path);
			foreach (FileInfo fileObj in directoryInfoObj.GetFiles("*.updated")) {
				Application.DoEvents ();
				fileObj.Delete ();
			}
		}

		#endregion

		/// <summary>
		/// Returns false after showing a warning box when WebUtils reports no connection.
		/// </summary>
		private bool CheckInternetConnection ()
		{
			bool returned = true;

			if (!WebUtils.checkInternetConnection ()) {
				returned = false;
				MessageBox.Show ("Impossibile verificare la disponibilità di nuovi Aggiornamenti.\n" +
					"Controllare le impostazioni della connessione Internet.",
					"Aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			return returned;
		}

		/// <summary>
		/// Copies with TryToCopy, then compares the destination's MD5 with the expected one. A
		/// match, or an empty expected MD5, records the destination in updatedResources, and also
		/// in newCopiedResources if it did not exist before. A mismatch throws, which
		/// U_DeployComponents turns into rollback.
		/// </summary>
		private bool CopiaEVerificaCopia (string extractedResource, string destResource, bool destResourceAlreadyExist, List<string> updatedResources, List<string> newCopiedResources, string md5Originale)
		{
			bool retry = false;
			logger.Debug ("CopiaEVerificaCopia copia di: " + extractedResource);
			this.TryToCopy (extractedResource, destResource);
			string newMd5 = MD5Utils.GetMD5HashFromFile (destResource);
			if (string.IsNullOrEmpty (md5Originale) || md5Originale.Equals (newMd5)) {
				if (string.IsNullOrEmpty (md5Originale)) {
					// se md5Originale non esiste, non si puo' verificare la copia
					logger.Warn ("CopiaEVerificaCopia impossibile verificare la copia, md5 originale non disponibile: " + destResource);
				} else {
					logger.Debug ("CopiaEVerificaCopia copia verificata: " + destResource);
				}
				retry = true;
				updatedResources.Add (destResource);
				if (!destResourceAlreadyExist) {
					newCopiedResources.Add (destResource);
				}
			} else {
				logger.Warn ("CopiaEVerificaCopia copia non verificata: " + destResource);
				throw new Exception ("Superato il numero massimo di tentativi per la copia della risorsa: " + destResource);
			}

			return retry;
		}

		/// <summary>
		/// Returns directoryServer when the component's Download, or failing that the item's
		/// Download, contains BOOKMARK_PATH2; otherwise it returns directoryClient. The component
		/// is checked first, and a null component falls back to the item's name.
		/// </summary>
		private string ComputeDownloadComponentPath (Component component, ComponentItem usedComponent, string directoryClient, string directoryServer)
		{
			// uno dei due e' valorizzato
			string componentName = (component != null ? component.Name : usedComponent.Name);
			// CLIENT di default path
			string usedDownloadPath = directoryClient;


			// component in priorita' su ComponentItem
			if (component != null && StringUtils.isNotBlank (component.Download) && component.Download.IndexOf (Resource.BOOKMARK_PATH2) > -1) {
				usedDownloadPath = directoryServer;
				logger.Debug ("component {0} su config.Path2 {1}", componentName, component.Download);
			} else if (usedComponent != null && StringUtils.isNotBlank (usedComponent.Download) && usedComponent.Download.IndexOf (Resource.BOOKMARK_PATH2) > -1) {
				usedDownloadPath = directoryServer;
				logger.Debug ("usedComponent {0} su config.Path2 {1}", componentName, usedComponent.Download);
			}

			return usedDownloadPath;
		}

		#region locking

		/// <summary>
		/// Imposta il LOCK su file ESC
		/// </summary>
		/// <param name="componentToLock">Nome del componente da bloccare.</param>
		/// <param name="directoryBlock"></param>
		private bool LockComponent (string componentToLock, string directoryBlock)
		{
			// The lock file name is the component name plus ".esc". A successful lock is not
			// released here: it goes into runningLocks until UnlockAllESC.
			string nomeFileComponente = componentToLock + ".esc";
			LockFile lfComponente = new LockFile (directoryBlock, nomeFileComponente, Config.ConfLockNumTentativi, Config.ConfLockTimeout);
			if (!lfComponente.Locked) {
				logger.Warn ("LockESC: impossibile creare blk {0} su {1}", nomeFileComponente, directoryBlock);
			} else {
				logger.Debug ("LockESC: creato blk {0} su {1}", nomeFileComponente, directoryBlock);
				this.runningLocks.Add (lfComponente);
			}

			return lfComponente.Locked;
		}

		/// <summary>
		/// Rimuovo il lock dei componenti
		/// </summary>
		private void UnlockAllESC ()
		{
			// Releases every lock in runningLocks and empties the list, so a later RunAction
			// starts with none held.
			if (runningLocks != null && runningLocks.Count > 0) {
				logger.Debug ("UnlockAllESC: rimuovo i blk creati");
				foreach (LockFile lfModule in runningLocks) {
					lfModule.RemoveBlock ();
				}
				runningLocks.Clear ();
			}
		}

		#endregion


		/// <summary>
		/// Under the server "app" lock it runs index update, then index check, returning 2 if the
		/// lock is not obtained. The lock is released before module updates begin. Modules are then
		/// updated in order, stopping at the first nonzero code.
		/// </summary>
		public int TaskStart (List<string> modules)
		{
			int esito = 1;

			// init configuration
			Configuration.Init ();

			using (var lfck = new LockFile (Config.directoryBlockServer, "app", Config.ConfLockNumTentativi, Config.ConfLockTimeout)) {
				if (lfck.Locked) {
					// - index update
					logger.Info ("-> IndexUpdate");
					esito = this.RunAction (Actions.INDEX_UPDATE, "", true);
					if (esito == 0) {
						// - index check
						logger.Info ("-> IndexCheck");
						esito = this.RunAction (Actions.INDEX_CHECK, "", true);
					} else {
						logger.Error ("Chiamata IndexUpdate con esito negativo.");
					}
				} else {
					esito = 2;
					logger.Warn("Impossibile creare app.blk su Server");
				}
			}

			if (esito == 0) {
				// in base ai moduli
				esito = 1;
				foreach (var module in modules) {
					logger.Info ("-> Update modulo {0}", module);
					esito = this.RunAction (Actions.UDPATE, module, true);
					if (esito > 0) {
						logger.Error ("Chiamata Update modulo {0} con esito negativo.", module);
						break;
					}
				}
			}

			return esito;
		}

		/// <summary>
		/// With calledFromS true, a local index zip that differs from the online MD5 is downloaded
		/// again.
		/// </summary>
		public int TaskIndexUpdate ()
		{
			return this.RunAction (Actions.INDEX_UPDATE, "", true);
		}

		public int TaskIndexCheck ()
		{
			return this.RunAction (Actions.INDEX_CHECK, "", false);
		}

		public int TaskUpdateAll ()
		{
			// Full update. It first runs the index update in check-only mode, so a stale index
			// returns 7.
			return this.RunAction (Actions.UDPATE, "", false);
		}

		/// <summary>
		/// The result is the first nonzero code, or 0 when all modules succeed or the list is
		/// empty.
		/// </summary>
		public int TaskUpdateModules (List<string> modules)
		{
			int esito = 0;
			foreach (var module in modules) {
				esito = 0;
				esito += this.RunAction (Actions.UDPATE, module, false);
				if (esito > 0) {
					break;
				}
			}

			return esito;
		}

		/// <summary>
		/// Deletes dest first, so the result reflects only this call. Online with a connection, it
		/// downloads from URIUpdateSite; online without one, it copies from the server downloads
		/// folder if the file exists there. Offline in server mode it copies from URIUpdateSite as
		/// a folder; offline otherwise it fetches nothing and returns false.
		/// </summary>
		private bool DownloadFromSiteOrCopyFromOfflinePath (string fileName, string dest, bool showUI)
		{
			FileUtils.DeleteFileIfExist (dest);
			
			// download md5 da sito centrale oppure copia da local
			if (!Config.OffLine) {
				if (WebUtils.checkInternetConnection ()) {
					if (!showUI) {
						WebUtils.DownloadFile (Config.URIUpdateSite + fileName, dest, Config.ProxyToUse);
					} else {
						userForm.StartDownload (Config.URIUpdateSite + fileName, dest, Config.ConfDownloadTimeout, Config.ProxyToUse, true);
					}
				} else {
					String localFile = Path.Combine (Config.directoryDownloadsServer, fileName);
					if (File.Exists (localFile)) {
						File.Copy (localFile, dest, true);
					}
				}
			} else if (Config.serverMode) {
				File.Copy (Path.Combine(Config.URIUpdateSite, fileName), dest, true);
			}
			
			return File.Exists (dest);
		}
		
		private bool VerifyFileWithMD5 (string sourceFile, string MD5)
		{
			return MD5.Equals (MD5Utils.GetMD5HashFromFile (sourceFile));
		}

		/// <summary>
		/// The expected hash is read as text from fileMD5. A missing sourceFile is compared as "".
		/// </summary>
		private bool VerifyFileWithMD5File (string sourceFile, string fileMD5)
		{
			string md5 = FileUtils.LeggiFileDiTestoToEnd (fileMD5);
			string md5_sourceFile = "";
			if (File.Exists (sourceFile)) {
				md5_sourceFile = MD5Utils.GetMD5HashFromFile (sourceFile);
			}

			return md5_sourceFile.Equals (md5);
		}

		/// <summary>
		/// True only when both files exist and their MD5 hashes match.
		/// </summary>
		private bool VerifyFile (string source, string dest)
		{
			string md5_dest = "";
			if (File.Exists (dest)) {
				md5_dest = MD5Utils.GetMD5HashFromFile (dest);
			}
			string md5_source = "";
			if (File.Exists (source)) {
				md5_source = MD5Utils.GetMD5HashFromFile (source);
			}

			return ((md5_dest != "") && (md5_source != "") && md5_dest.Equals (md5_source));
		}

		/// <summary>
		/// Copies source over dest when dest is missing or differs, returning DEPLOY_UPDATED. When
		/// they are equal it creates the marker and returns DEPLOY_ALREADY_UPDATED.
		/// </summary>
		private int IU_DeployIndexFileToClient (string source, string dest, string alreadyUpdatedMarker)
		{
			int esito = DEPLOY_NOT_UPDATED;
			if (!File.Exists (dest)) {
				File.Copy (source, dest);
				logger.Debug ("IndexUpdate: file index copiato perche' non presente");
				esito = DEPLOY_UPDATED;
			} else if (!VerifyFile (dest, source)) {
				File.Copy (source, dest, true);
				logger.Debug ("IndexUpdate: file index aggiornato");
				esito = DEPLOY_UPDATED;
			} else {
				FileUtils.CreateIfNotExist (alreadyUpdatedMarker);
				logger.Debug ("IndexUpdate: file index non richiede aggiornamento");
				esito = DEPLOY_ALREADY_UPDATED;
			}
			return esito;
		}

		/// <summary>
		/// Online only: copies source into the repository folder when it is missing there or its
		/// MD5 differs. Returns true only if a copy happened.
		/// </summary>
		private bool IU_CopyFileToRepository (string source, string destRepoPath)
		{
			bool esito = false;
			string fileTarget = Path.GetFileName (source);
			if (!Config.OffLine) {
				logger.Debug ("IndexUpdate: procedura aggiornamento file {0} sul Server", fileTarget);
				string dest = Path.Combine (destRepoPath, fileTarget);
				if (!File.Exists (dest)) {
					File.Copy (source, dest, true);
					logger.Debug ("IndexUpdate: copiato il file {0} sul Server perché mancante", fileTarget);
					esito = true;
				} else if (!VerifyFile (source, dest)) {
					File.Copy (source, dest, true);
					logger.Debug ("IndexUpdate: aggiornato il file {0} sul Server - sono diversi", fileTarget);
					esito = true;
				} else {
					// NON aggiornato perche' file uguali
					logger.Debug ("IndexUpdate: NON aggiornato il file {0} sul Server perche' uguale", fileTarget);
				}
			} else {
				logger.Debug ("IndexUpdate: procedura aggiornamento file {0} sul Server NON PREVISTA perche' OFFLINE", fileTarget);
			}
			return esito;
		}

		/// <summary>
		/// Like IU_CopyFileToRepository, but the repository copy is judged by the hash stored in
		/// its MD5 file, not by hashing the copy itself.
		/// </summary>
		private bool IU_CopyFileToRepositoryCheckRepoMD5 (string source, string MD5StoreFileName, string destRepoPath)
		{
			bool esito = false;
			string fileTarget = Path.GetFileName (source);
			if (!Config.OffLine) {
				logger.Debug ("IndexUpdate: procedura aggiornamento file {0} sul Server", fileTarget);
				string dest = Path.Combine (destRepoPath, fileTarget);
				string md5Dest = Path.Combine (destRepoPath, MD5StoreFileName);
				if (!File.Exists (dest)) {
					File.Copy (source, dest, true);
					logger.Debug ("IndexUpdate: copiato il file {0} sul Server perché mancante", fileTarget);
					esito = true;
				} else if (!VerifyFileWithMD5File (source, md5Dest)) {
					File.Copy (source, dest, true);
					logger.Debug ("IndexUpdate: aggiornato il file {0} sul Server - MD5 repo diversi", fileTarget);
					esito = true;
				} else {
					// NON aggiornato perche' file uguali
					logger.Debug ("IndexUpdate: NON aggiornato il file {0} sul Server perche' MD5 repo uguale", fileTarget);
				}
			} else {
				logger.Debug ("IndexUpdate: procedura aggiornamento file {0} sul Server NON PREVISTA perche' OFFLINE", fileTarget);
			}
			return esito;
		}

		#region INDEX_UPDATE

		/// <summary>
		/// Derives file names from PathIndexFile, refreshes the index zip when its MD5 disagrees
		/// with the online one, then unzips and installs the index. In server mode it mirrors the
		/// zip and MD5 to the repository. Any exception is logged and gives false.
		/// </summary>
		private bool ExecuteIndexUpdate (bool calledFromS)
		{
			bool returned = false;
			logger.Info ("IndexUpdate...");
			try {
				string indexFile = Path.GetFileName (Config.PathIndexFile);
				string indexZipFileToGet = Path.GetFileNameWithoutExtension (Config.PathIndexFile) + ".zip"; 
				string indexMD5FileToGet = Path.GetFileNameWithoutExtension (Config.PathIndexFile) + ".esk";

				string indexMD5 = Path.Combine (Config.directoryDownloadsClient, indexMD5FileToGet);
				string indexExtracted = Path.Combine (Config.directoryDownloadsClient, indexFile);
				string indexZip = Path.Combine (Config.directoryDownloadsClient, indexZipFileToGet);

				// Example: PathIndexFile "...\index.xml" gives "index.xml", "index.zip",
				// "index.esk" and the marker "index.updated".
				string indexZipAlreadyUpdatedMarker = Path.Combine (Config.directoryDownloadsClient, Path.GetFileNameWithoutExtension (Config.PathIndexFile) + ".updated");
				// se esiste viene rimosso
				FileUtils.DeleteFileIfExist (indexZipAlreadyUpdatedMarker);

				if (!Config.directoryDownloadsClient.Equals(Config.URIUpdateSite)) {
					// scarico l'md5 dell'index locale CLIENT
					bool esito = this.DownloadFromSiteOrCopyFromOfflinePath (indexMD5FileToGet, indexMD5, false);
					logger.Debug ("IndexUpdate: scaricato MD5 per controllo");
					// se ho il file md5 => ho localmente il file index
					if (esito) {
						// Ho un MD5 OK
						// verifico se ZIP ha MD5 corretto 
						if (!VerifyFileWithMD5File (indexZip, indexMD5)) {
							// Only a TaskStart or TaskIndexUpdate call downloads the zip. An
							// update call returns false here, which RunAction reports as 7.
							if (calledFromS) {
								// scarico lo zip e aggiorno
								DownloadFromSiteOrCopyFromOfflinePath (indexZipFileToGet, indexZip, true);
								logger.Debug ("IndexUpdate: aggiornato ZIP da sito");
							} else {
								logger.Warn ("Chiamata ad -IU fatta da -U ha rilevato indice non corrispondente a quello online");	
								return false;
							}
						} else {
							logger.Debug ("IndexUpdate: ZIP non richiede aggiornamento");
						}
					} else {
						logger.Error ("IndexUpdate: Errore nel download di " + indexMD5FileToGet);
					} // fine primo if indexMD5 downloaded
				} else {
					logger.Debug ("IndexUpdate: OffLine oppure UrlUpdateSite = directoryDownloads");
				}
				// scompatto per controllare index
				if (FileUtils.Exists (indexZip)) {
					FileUtils.DeleteFileIfExist (indexExtracted);
					ZipUtils.UnzipFile (indexZip, Config.directoryDownloadsClient);
				}
				int checkEsito = this.IU_DeployIndexFileToClient (indexExtracted, this.Config.PathIndexFile, indexZipAlreadyUpdatedMarker);
				returned = (checkEsito == DEPLOY_UPDATED) || (checkEsito == DEPLOY_ALREADY_UPDATED);
				// rimuovo i *.updated se il file e' stato aggiornato e di conseguenza
				// devono essere riaggiornati tutti i moduli
				if (checkEsito == DEPLOY_UPDATED) {
					DeleteAllFilesUpdated (Config.directoryDownloadsClient);
				}

				if ((returned) && (Config.serverMode)) {
					// se l'indice del client e' stato aggiornato
					// si esegue l'aggiornamento su repository
					// check index to copy su server
					if (IU_CopyFileToRepositoryCheckRepoMD5(indexZip, indexMD5FileToGet, Config.directoryDownloadsServer)) {
						IU_CopyFileToRepository (indexMD5, Config.directoryDownloadsServer);
					}
				} else {
					logger.Debug ("IndexUpdate: procedura aggiornamento indexMD5 sul Server NON PREVISTA perche' INDICE CLIENT NON HA AVUTO AGGIORNAMENTI");
				} // fine procedura aggiornamento server
			} catch (Exception e) {
				logger.Error ("IndexUpdate ERRORE:" + e.Message);
				logger.Error (e.ToString ());
			}

			return returned;
		}

		#endregion
	}
}
