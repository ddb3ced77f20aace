/*
 * Tests the command-line entry point. A bad argument list prints the usage and gives 1. -B is run
 * in-process through the assembly's entry point. An encrypted ProxyPassword, written into a copied
 * executable's own config file, is decrypted and sent as Basic credentials to a fake proxy on
 * loopback port 18378.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace ZalroLin.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void AnUnknownOptionOrNoTaskPrintsTheOptions()
        {
            string output;
            // "-X" is an unknown switch, returned as a leftover that starts with "-".
            Assert.Equal(1, Helpers.Run(out output, "-X"));
            Assert.Contains("-IU", output);
            // "-offline" is valid but sets no task, so the usage is printed as well.
            Assert.Equal(1, Helpers.Run(out output, "-offline"));
            Assert.Contains("-encrypt=", output);
        }

        [Fact]
        public void BuildOptionRunsTheBuilderOnTheGivenFolders()
        {
            string work = Helpers.WorkFolder();
            string build = Path.Combine(Helpers.NewDir(), "out");
            // A first build rewrites the work index, so without -f the next build would write no
            // .esc; the three files in "out" therefore prove the force flag arrived.
            Helpers.Build(work, Path.Combine(Helpers.NewDir(), "first"));
            object code = null;

            // Invoking EntryPoint runs Main inside this process, with its int result boxed into
            // code. CloseBoxes dismisses the modal dialog the builder leaves open.
            Helpers.CloseBoxes(() => code = typeof(ZalroLin.Builder.BuilderManager).Assembly.EntryPoint
                .Invoke(null, new object[] { new[] { "-B", "-work=" + work, "-build=" + build, "-f" } }));

            Assert.Equal(0, code);
            Assert.Equal(3, Directory.GetFiles(build, "*.esc").Length);
        }

        /// <summary>A proxy that asks for Basic credentials, then records them and answers 404.</summary>
        static List<string> StartProxy(TcpListener listener)
        {
            var seen = new List<string>();
            new Thread(() =>
            {
                try
                {
                    // Connections are served one at a time. For each, the request line and then
                    // the headers are read, up to the blank line that ends them.
                    while (true)
                    {
                        using (TcpClient client = listener.AcceptTcpClient())
                        {
                            NetworkStream stream = client.GetStream();
                            var reader = new StreamReader(stream, Encoding.ASCII);
                            string requestLine = reader.ReadLine(), line, auth = null;
                            while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                            {
                                if (line.StartsWith("Proxy-Authorization: Basic "))
                                    auth = Encoding.UTF8.GetString(Convert.FromBase64String(line.Substring(27)));
                            }
                            // Every request is recorded as its request line, a space and the
                            // decoded credentials, which are null when none were sent.
                            lock (seen) seen.Add(requestLine + " " + auth);
                            // A request without credentials gets a 407 with a Basic challenge, so
                            // the client retries with credentials, and that retry gets a 404.
                            string answer = auth == null
                                ? "HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"zalrolin\"\r\n"
                                : "HTTP/1.1 404 Not Found\r\n";
                            byte[] data = Encoding.ASCII.GetBytes(answer + "Content-Length: 0\r\nConnection: close\r\n\r\n");
                            stream.Write(data, 0, data.Length);
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return seen;
        }

        [Fact]
        public void TheProxySettingsWithAnEncryptedPasswordReachTheDownload()
        {
            string output;
            Assert.Equal(0, Helpers.Run(out output, "-encrypt=segreto"));
            // The cipher text is taken from the last line of the captured output, trimmed.
            string password = output.Trim().Split('\n').Last().Trim();
            Assert.NotEqual("segreto", password);

            string app = Helpers.NewDir();
            string exeDir = Path.GetDirectoryName(Helpers.Exe);
            // The executable and its libraries are copied to a fresh folder so a config file can
            // sit beside this copy without touching the build output.
            foreach (string file in Directory.GetFiles(exeDir, "*.dll").Concat(new[] { Helpers.Exe }))
                File.Copy(file, Path.Combine(app, Path.GetFileName(file)));
            var settings = new Dictionary<string, string> {
                { "ProxyEnabled", "True" }, { "ProxyServer", "127.0.0.1" }, { "ProxyPort", "18378" },
                { "ProxyAuthentication", "True" }, { "ProxyUsername", "utente" }, { "ProxyPassword", password } };
            // The config file is named after the copied executable, and its applicationSettings
            // section gives Settings.Default the proxy values, with the encrypted password from
            // above.
            File.WriteAllText(Path.Combine(app, "ZalroLin.exe.config"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><configSections>" +
                "<sectionGroup name=\"applicationSettings\" type=\"System.Configuration.ApplicationSettingsGroup, System\">" +
                "<section name=\"ZalroLin.Properties.Settings\" type=\"System.Configuration.ClientSettingsSection, System\" />" +
                "</sectionGroup></configSections><applicationSettings><ZalroLin.Properties.Settings>" +
                string.Concat(settings.Select(s => "<setting name=\"" + s.Key + "\" serializeAs=\"String\"><value>" + s.Value + "</value></setting>")) +
                "</ZalroLin.Properties.Settings></applicationSettings></configuration>");

            var listener = new TcpListener(IPAddress.Loopback, 18378);
            listener.Start();
            List<string> seen = StartProxy(listener);
            try
            {
                // The host name is never resolved directly; the request is routed through the
                // proxy. The exit code is ignored, because the test only needs the proxy's record
                // of the first download.
                Helpers.RunExe(Path.Combine(app, "ZalroLin.exe"), out output, "-IU", "-path1=" + Helpers.NewDir(), "-url=http://aggiornamenti.zalrolin/");
            }
            finally
            {
                listener.Stop();
            }

            lock (seen)
                Assert.Contains("GET http://aggiornamenti.zalrolin/app.esk HTTP/1.1 utente:segreto", seen);
        }
    }
}
