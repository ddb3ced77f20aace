/*
 * End-to-end tests of the update tasks, each running the executable out of process against a site
 * built from the sample index. The site is used as a plain folder or served over HTTP by an
 * HttpListener on port 18377. The tests check the files deployed into the client folder and what
 * its Downloads folder holds: app.esk, each component's .esk and .esc.done, and each module's
 * .updated marker. They also check server mode and the resource modes, and that a failed deploy
 * restores the backups. Exit codes are checked as well: 0 on success, 1 on errors, 7 for -U before
 * the index is fetched and 5 when the client lock is held.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using Xunit;
using ZalroLin.Model;

namespace ZalroLin.Tests
{
    public class UpdaterTests
    {
        /// <summary>
        /// These three files make up the Base module, its Core and Config components, with the
        /// content WorkFolder gave them.
        /// </summary>
        static void AssertBaseDeployed(string client)
        {
            Assert.Equal("new bin/a.dll", File.ReadAllText(Path.Combine(client, "bin/a.dll")));
            Assert.Equal("new readme.txt", File.ReadAllText(Path.Combine(client, "readme.txt")));
            Assert.Equal("new conf/settings.ini", File.ReadAllText(Path.Combine(client, "conf/settings.ini")));
        }

        [Fact]
        public void StartDownloadsAndDeploysAModuleFromAnHttpSite()
        {
            string site = Helpers.Site();
            string client = Helpers.NewDir();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:18377/");
            listener.Start();
            var server = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext ctx = listener.GetContext();
                        // The URL path is mapped onto a file in the site folder; any name the site
                        // lacks gets a 404.
                        string file = Path.Combine(site, ctx.Request.Url.AbsolutePath.TrimStart('/'));
                        if (File.Exists(file))
                        {
                            byte[] data = File.ReadAllBytes(file);
                            ctx.Response.ContentLength64 = data.Length;
                            ctx.Response.OutputStream.Write(data, 0, data.Length);
                        }
                        else
                        {
                            ctx.Response.StatusCode = 404;
                        }
                        ctx.Response.Close();
                    }
                }
                catch (Exception) { }
            });
            server.Start();
            try
            {
                // -S fetches the index, checks it, then downloads and deploys only the modules
                // named, here Base.
                Assert.Equal(0, Helpers.Run("-S", "Base", "-path1=" + client, "-url=http://127.0.0.1:18377"));
            }
            finally
            {
                listener.Close();
            }

            AssertBaseDeployed(client);
            string downloads = Path.Combine(client, "Downloads");
            Assert.True(File.Exists(Path.Combine(downloads, "Base.updated")));
            // Extra was not requested, so it gets no marker and its Tools files are not deployed.
            Assert.False(File.Exists(Path.Combine(downloads, "Extra.updated")));
            Assert.False(File.Exists(Path.Combine(client, "tools/t1.txt")));
            foreach (string comp in new[] { "Core", "Config" })
            {
                Assert.True(File.Exists(Path.Combine(downloads, comp + ".esc.done")));
                // Each component of Base leaves a .esc.done and a .esk holding the MD5 of the
                // site's package.
                Assert.Equal(Helpers.Md5(Path.Combine(site, comp + ".esc")), File.ReadAllText(Path.Combine(downloads, comp + ".esk")));
            }
        }

        [Fact]
        public void IndexUpdateFetchesTheIndex()
        {
            string site = Helpers.Site();
            string client = Helpers.NewDir();

            // Here -url is a folder path instead of an HTTP address.
            Assert.Equal(0, Helpers.Run("-IU", "-path1=" + client, "-url=" + site));

            Assert.Equal(File.ReadAllText(Path.Combine(site, "app.esx")), File.ReadAllText(Path.Combine(client, "app.esx")));
            Assert.Equal(File.ReadAllText(Path.Combine(site, "app.esk")), File.ReadAllText(Path.Combine(client, "Downloads", "app.esk")));
            // -IU places the index in the client folder and its checksum in Downloads, but deploys
            // nothing.
            Assert.False(File.Exists(Path.Combine(client, "bin", "a.dll")));
        }

        [Fact]
        public void IndexCheckMarksTheModulesWhoseComponentsAreDone()
        {
            string site = Helpers.Site();
            string client = Helpers.NewDir();
            Assert.Equal(0, Helpers.Run("-S", "Base", "-path1=" + client, "-url=" + site));
            string updated = Path.Combine(client, "Downloads", "Base.updated");
            // Only the marker is removed, so the .esc.done files from the -S run are still in
            // place for -IC to find.
            File.Delete(updated);

            Assert.Equal(0, Helpers.Run("-IC", "-path1=" + client, "-url=" + site));

            Assert.True(File.Exists(updated));
            // Extra's component Tools was never downloaded, so Extra stays unmarked.
            Assert.False(File.Exists(Path.Combine(client, "Downloads", "Extra.updated")));
        }

        [Fact]
        public void UpdateModuleNeedsACurrentIndexThenDeploysTheModule()
        {
            string site = Helpers.Site();
            string client = Helpers.NewDir();

            // Without a fetched index -U gives 7; after -IU the same call deploys Base and gives
            // 0.
            Assert.Equal(7, Helpers.Run("-U", "Base", "-path1=" + client, "-url=" + site));
            Assert.Equal(0, Helpers.Run("-IU", "-path1=" + client, "-url=" + site));
            Assert.Equal(0, Helpers.Run("-U", "Base", "-path1=" + client, "-url=" + site));

            AssertBaseDeployed(client);
            Assert.True(File.Exists(Path.Combine(client, "Downloads", "Base.updated")));
        }

        [Fact]
        public void UpdateAllDeploysThePackagesAlreadyDownloaded()
        {
            string site = Helpers.Site();
            string client = Helpers.NewDir();
            Assert.Equal(0, Helpers.Run("-IU", "-path1=" + client, "-url=" + site));
            // Only Core's package is placed in Downloads by hand.
            File.Copy(Path.Combine(site, "Core.esc"), Path.Combine(client, "Downloads", "Core.esc"));

            // -U with no modules sets DownloadAll and installs whatever packages are already in
            // Downloads.
            Assert.Equal(0, Helpers.Run("-U", "-path1=" + client, "-url=" + site));

            Assert.Equal("new bin/a.dll", File.ReadAllText(Path.Combine(client, "bin/a.dll")));
            // Config's package was never downloaded, so its file is not deployed.
            Assert.False(File.Exists(Path.Combine(client, "conf/settings.ini")));
            Assert.True(File.Exists(Path.Combine(client, "Downloads", "Core.esc.done")));
        }

        [Fact]
        public void ServerModeSharesThePackagesWithAnOfflineClient()
        {
            string site = Helpers.Site();
            string server = Helpers.NewDir();
            string first = Helpers.NewDir();
            string second = Helpers.NewDir();

            // path2 differs from path1, so this runs in server mode, and the packages are
            // downloaded into the server's Downloads folder.
            Assert.Equal(0, Helpers.Run("-S", "Base", "-path1=" + first, "-path2=" + server, "-url=" + site));
            foreach (string file in new[] { "app.zip", "app.esk", "Core.esc", "Config.esc" })
                Assert.True(File.Exists(Path.Combine(server, "Downloads", file)), file);

            // The second client passes no -url; -offline makes it take the packages from the
            // server's Downloads folder.
            Assert.Equal(0, Helpers.Run("-S", "Base", "-path1=" + second, "-path2=" + server, "-offline"));

            AssertBaseDeployed(second);
        }

        [Fact]
        public void ServerModeDeploysAPackageTheServerHoldsButNeverInstalled()
        {
            // The Core component carries Download="{PATH2}", and the server folder already holds
            // Core.esc without any .done marker.
            string site = Helpers.Site(Helpers.Index.Replace(@"<Component Name=""Core"">", @"<Component Name=""Core"" Download=""{PATH2}"">"));
            string server = Helpers.NewDir();
            Directory.CreateDirectory(Path.Combine(server, "Downloads"));
            File.Copy(Path.Combine(site, "Core.esc"), Path.Combine(server, "Downloads", "Core.esc"));
            string client = Helpers.NewDir();

            Assert.Equal(0, Helpers.Run("-S", "Base", "-path1=" + client, "-path2=" + server, "-url=" + site));

            AssertBaseDeployed(client);
        }

        [Fact]
        public void DebugSendsDebugLinesToTheLog()
        {
            string output;
            // -debug lowers the log level, so Debug lines show up in the captured output.
            Assert.Equal(0, Helpers.Run(out output, "-debug", "-S", "Base", "-path1=" + Helpers.NewDir(), "-url=" + Helpers.Site()));
            Assert.Contains(" DEBUG ", output);
            // one lap a deployed component: Core, then Config
            Assert.Contains("aggiornamento lap1: ", output);
            Assert.Contains("aggiornamento lap2: ", output);

            // Each run is a new process, so without -debug no Debug lines appear.
            Helpers.Run(out output, "-IU", "-path1=" + Helpers.NewDir(), "-url=" + Helpers.Site());
            Assert.DoesNotContain(" DEBUG ", output);
        }

        [Fact]
        public void ResourceModesDecideWhatIsOverwritten()
        {
            string site = Helpers.Site();
            string client = Helpers.NewDir();
            // The client already holds these files: readme.txt has no Mode and settings.ini is
            // neveroverwrite. t1.txt is newerdate and dated 2001, older than the package, while
            // t2.txt is newerdate and dated tomorrow.
            Helpers.Write(Path.Combine(client, "readme.txt"), "old");
            Helpers.Write(Path.Combine(client, "conf/settings.ini"), "mine");
            Helpers.Write(Path.Combine(client, "tools/t1.txt"), "older");
            Helpers.Write(Path.Combine(client, "tools/t2.txt"), "newer");
            File.SetLastWriteTime(Path.Combine(client, "tools/t1.txt"), new DateTime(2001, 1, 1));
            File.SetLastWriteTime(Path.Combine(client, "tools/t2.txt"), DateTime.Now.AddDays(1));

            Assert.Equal(0, Helpers.Run("-S", "Base", "Extra", "-path1=" + client, "-url=" + site));

            // Afterwards only readme.txt and the older t1.txt are replaced, and no .bak file is
            // left behind after a successful deploy.
            Assert.Equal("new readme.txt", File.ReadAllText(Path.Combine(client, "readme.txt")));
            Assert.Equal("mine", File.ReadAllText(Path.Combine(client, "conf/settings.ini")));
            Assert.Equal("new tools/t1.txt", File.ReadAllText(Path.Combine(client, "tools/t1.txt")));
            Assert.Equal("newer", File.ReadAllText(Path.Combine(client, "tools/t2.txt")));
            Assert.False(File.Exists(Path.Combine(client, "readme.txt.bak")));
        }

        [Fact]
        public void ADestOutsideTheClientFailsTheDeployAndRestoresTheBackups()
        {
            // Config's resource is redirected to Dest "\..\escaped.ini", one level above the
            // client folder, with Source keeping settings.ini as its content.
            string index = Helpers.Index.Replace(@"<Resource Dest=""\conf\settings.ini""", @"<Resource Source=""conf\settings.ini"" Dest=""\..\escaped.ini""");
            string site = Helpers.Site(index);
            string parent = Helpers.NewDir();
            string client = Path.Combine(parent, "client");
            Helpers.Write(Path.Combine(client, "readme.txt"), "old");

            // The deploy fails with 1. Nothing lands outside the client, readme.txt gets back its
            // old text, a.dll from Core is not kept and Base is not marked.
            Assert.Equal(1, Helpers.Run("-S", "Base", "-path1=" + client, "-url=" + site));

            Assert.False(File.Exists(Path.Combine(parent, "escaped.ini")));
            Assert.Equal("old", File.ReadAllText(Path.Combine(client, "readme.txt")));
            Assert.False(File.Exists(Path.Combine(client, "readme.txt.bak")));
            Assert.False(File.Exists(Path.Combine(client, "bin/a.dll")));
            Assert.False(File.Exists(Path.Combine(client, "Downloads", "Base.updated")));
        }

        [Fact]
        public void APackageWhoseMd5DiffersFromTheIndexIsRefused()
        {
            string site = Helpers.Site();
            // Appending to the package changes its MD5, so it no longer matches the index.
            File.AppendAllText(Path.Combine(site, "Core.esc"), "tampered");
            string client = Helpers.NewDir();

            Assert.Equal(1, Helpers.Run("-S", "Base", "-path1=" + client, "-url=" + site));

            Assert.False(File.Exists(Path.Combine(client, "bin/a.dll")));
            Assert.False(File.Exists(Path.Combine(client, "Downloads", "Base.updated")));
        }

        [Fact]
        public void AnUnknownModuleGivesOne()
        {
            // A module that the index does not list gives exit code 1.
            Assert.Equal(1, Helpers.Run("-S", "Nessuno", "-path1=" + Helpers.NewDir(), "-url=" + Helpers.Site()));
        }

        [Fact]
        public void AClientLockAlreadyHeldGivesFive()
        {
            string client = Helpers.NewDir();
            // Main runs inside this test process, so the private static field singletonInizialized
            // of Configuration is set to null before the call.
            typeof(Configuration).GetField("singletonInizialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Opening INDEX_UPDATE.blk with FileShare.None holds the client lock file exclusively
            // while -IU runs, and that run must give 5.
            using (File.Open(Path.Combine(client, "INDEX_UPDATE.blk"), FileMode.OpenOrCreate, FileAccess.Read, FileShare.None))
            {
                object code = typeof(ZalroLin.Builder.BuilderManager).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "-IU", "-offline", "-path1=" + client } });
                Assert.Equal(5, code);
            }
        }
    }
}
