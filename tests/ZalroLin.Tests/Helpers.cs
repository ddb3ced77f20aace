/*
 * Shared fixtures for the tests. They provide a sample index of two modules over three components
 * and temporary work folders filled with the files it names. They run the builder in-process while
 * closing any modal dialog it opens, run the executable under mono with captured output and exit
 * code, and compute MD5 hashes in the hex form the index uses. Tests run one at a time; several
 * bind fixed loopback ports, and one resets a static field of Configuration.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using Xunit;
using ZalroLin.Builder;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalroLin.Tests
{
    static class Helpers
    {
        /// <summary>
        /// Base uses Core and Config, and Extra uses Tools. Resources without Mode, with
        /// neveroverwrite and with newerdate cover the modes the update tests check. The old
        /// BuildDate lets a test detect the rewrite.
        /// </summary>
        public const string Index = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Index BuildDate=""2020-01-01T00:00:00"">
  <Modules>
    <Module Name=""Base"">
      <UsedComponents>
        <ComponentItem Name=""Core"" />
        <ComponentItem Name=""Config"" />
      </UsedComponents>
    </Module>
    <Module Name=""Extra"">
      <UsedComponents>
        <ComponentItem Name=""Tools"" />
      </UsedComponents>
    </Module>
  </Modules>
  <Components>
    <Component Name=""Core"">
      <Resources>
        <Resource Dest=""\bin\a.dll"" />
        <Resource Dest=""\readme.txt"" />
      </Resources>
    </Component>
    <Component Name=""Config"">
      <Resources>
        <Resource Dest=""\conf\settings.ini"" Mode=""neveroverwrite"" />
      </Resources>
    </Component>
    <Component Name=""Tools"">
      <Resources>
        <Resource Dest=""\tools\t1.txt"" Mode=""newerdate"" />
        <Resource Dest=""\tools\t2.txt"" Mode=""newerdate"" />
      </Resources>
    </Component>
  </Components>
</Index>";

        public static string Exe
        {
            // CodeBase, not Location: the runner may shadow-copy the exe without its libraries
            get { return new Uri(typeof(BuilderManager).Assembly.CodeBase).LocalPath; }
        }

        public static string NewDir()
        {
            // The "N" format gives 32 hex digits without dashes, so each call yields a fresh
            // folder. These folders are never deleted.
            string dir = Path.Combine(Path.GetTempPath(), "zalrolin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static void Write(string file, string text)
        {
            // Creates the parent folders first so nested names such as "conf/settings.ini" can be
            // written.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        /// <summary>A work folder holding the index and the files it names.</summary>
        public static string WorkFolder(string index = Index)
        {
            string work = NewDir();
            Write(Path.Combine(work, "app.esx"), index);
            // Each file holds "new " plus its relative path, and the update tests look for exactly
            // that text after a deploy.
            foreach (string file in new[] { "bin/a.dll", "readme.txt", "conf/settings.ini", "tools/t1.txt", "tools/t2.txt" })
                Write(Path.Combine(work, file), "new " + file);
            return work;
        }

        /// <summary>Runs the action in this process, closing the MessageBox it leaves open.</summary>
        public static void CloseBoxes(Action action)
        {
            // This is a Windows Forms timer, so its ticks run on this thread's message loop. A
            // modal dialog pumps that loop, so a tick can fire while the action is blocked in the
            // dialog, and it closes every modal form in Application.OpenForms every 200 ms.
            using (var closer = new Timer { Interval = 200 })
            {
                closer.Tick += (s, e) =>
                {
                    // The forms are copied into a list before any is closed, because closing a
                    // form changes Application.OpenForms.
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                        f.Close();
                };
                closer.Start();
                action();
            }
        }

        public static void Build(string work, string build, bool force = false)
        {
            // The explicit PathBuild is passed together with a fixed DirectoryBuild of "Build".
            CloseBoxes(() => new BuilderManager { PathWork = work, PathBuild = build, DirectoryBuild = "Build" }.CreatePackages(force));
        }

        /// <summary>An update site folder built from the test index.</summary>
        public static string Site(string index = Index)
        {
            // The builder's output folder becomes the update site; tests pass it to -url as a
            // plain folder or serve it over HTTP.
            string build = Path.Combine(NewDir(), "site");
            Build(WorkFolder(index), build);
            return build;
        }

        public static int Run(out string output, params string[] args)
        {
            return RunExe(Exe, out output, args);
        }

        public static int RunExe(string exe, out string output, params string[] args)
        {
            // Each argument is wrapped in double quotes so paths with spaces reach Main as single
            // arguments.
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process p = Process.Start(psi))
            {
                // Stderr is read asynchronously while stdout is read to its end, so a full pipe
                // cannot stall the child. The wait is capped at 120000 ms, two minutes, after
                // which the child is killed.
                var err = p.StandardError.ReadToEndAsync();
                output = p.StandardOutput.ReadToEnd();
                if (!p.WaitForExit(120000))
                {
                    p.Kill();
                    throw new TimeoutException(string.Join(" ", args));
                }
                // The output is all of stdout followed by all of stderr, not interleaved.
                output += err.Result;
                if (p.ExitCode != 0)
                    Console.WriteLine("ZalroLin " + string.Join(" ", args) + " -> " + p.ExitCode + Environment.NewLine + output);
                return p.ExitCode;
            }
        }

        public static int Run(params string[] args)
        {
            string output;
            return Run(out output, args);
        }

        public static string Md5(string file)
        {
            using (var md5 = MD5.Create())
            using (var fs = File.OpenRead(file))
                return string.Concat(md5.ComputeHash(fs).Select(b => b.ToString("x2")));
        }
    }
}
