/*
 * Runs BuilderManager.CreatePackages in-process on temporary work folders made from the sample
 * index. The tests check that each component becomes a <Name>.esc zip, that the index is zipped
 * into app.zip with its MD5 in app.esk, and that the work index is rewritten while the old version
 * is kept as app.esx.bak. They also check that only changed components are rebuilt unless forced,
 * that a Source path supplies a resource's content, and that a missing resource leaves no output
 * and an untouched index.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace ZalroLin.Tests
{
    public class BuilderTests
    {
        /// <summary>
        /// The entry names are sorted so the assertions do not depend on the order in which the
        /// builder added them.
        /// </summary>
        static string[] Entries(string zip)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zip))
                return archive.Entries.Select(e => e.FullName).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void CreatePackagesBuildsEachComponentAndTheIndex()
        {
            string work = Helpers.WorkFolder();
            string build = Path.Combine(Helpers.NewDir(), "out");

            Helpers.Build(work, build);

            // Dest "\bin\a.dll" becomes entry "bin/a.dll": the leading backslash is dropped and
            // forward slashes separate the folders.
            Assert.Equal(new[] { "bin/a.dll", "readme.txt" }, Entries(Path.Combine(build, "Core.esc")));
            Assert.Equal(new[] { "conf/settings.ini" }, Entries(Path.Combine(build, "Config.esc")));
            Assert.Equal(new[] { "app.esx" }, Entries(Path.Combine(build, "app.zip")));
            Assert.Equal(Helpers.Md5(Path.Combine(build, "app.zip")), File.ReadAllText(Path.Combine(build, "app.esk")));
            Assert.Equal(File.ReadAllText(Path.Combine(work, "app.esx")), File.ReadAllText(Path.Combine(build, "app.esx")));
            // The .bak keeps the index exactly as it was before the build.
            Assert.Equal(Helpers.Index, File.ReadAllText(Path.Combine(work, "app.esx.bak")));

            XElement index = XElement.Load(Path.Combine(work, "app.esx"));
            // The sample index carries BuildDate 2020-01-01, so a later year proves the builder
            // rewrote it.
            Assert.True(DateTime.Parse(index.Attribute("BuildDate").Value).Year > 2020);
            foreach (XElement comp in index.Descendants("Component"))
            {
                string name = comp.Attribute("Name").Value;
                Assert.Equal(Helpers.Md5(Path.Combine(build, name + ".esc")), comp.Attribute("MD5").Value);
                foreach (XElement res in comp.Descendants("Resource"))
                    Assert.Equal(Helpers.Md5(Path.Combine(work, res.Attribute("Dest").Value.Substring(1))), res.Attribute("MD5").Value);
            }
        }

        [Fact]
        public void OnlyChangedComponentsAreRebuiltUnlessForced()
        {
            string work = Helpers.WorkFolder();
            string root = Helpers.NewDir();
            Helpers.Build(work, Path.Combine(root, "1"));

            Helpers.Build(work, Path.Combine(root, "2"));
            // The first build rewrote the index, and with nothing changed since then the second
            // build writes no component package.
            Assert.Empty(Directory.GetFiles(Path.Combine(root, "2"), "*.esc"));

            // readme.txt belongs only to Core, so Core is the only package rebuilt in the third
            // build.
            File.AppendAllText(Path.Combine(work, "readme.txt"), "changed");
            Helpers.Build(work, Path.Combine(root, "3"));
            Assert.Equal(new[] { "Core.esc" }, Directory.GetFiles(Path.Combine(root, "3"), "*.esc").Select(Path.GetFileName));

            Helpers.Build(work, Path.Combine(root, "4"), true);
            // Forcing rebuilds all three components, Core, Config and Tools, even though none has
            // changed.
            Assert.Equal(3, Directory.GetFiles(Path.Combine(root, "4"), "*.esc").Length);
        }

        [Fact]
        public void ASourceGivenFromTheRootIsZippedWithItsContent()
        {
            string source = Path.Combine(Helpers.NewDir(), "other.txt");
            File.WriteAllText(source, "other");
            // The Source attribute points at a file outside the work folder, written with
            // backslashes like the rest of the index; its content is packaged under the Dest name
            // readme.txt.
            string work = Helpers.WorkFolder(Helpers.Index.Replace(@"<Resource Dest=""\readme.txt""", @"<Resource Source=""" + source.Replace('/', '\\') + @""" Dest=""\readme.txt"""));
            string build = Path.Combine(Helpers.NewDir(), "out");

            Helpers.Build(work, build);

            using (ZipArchive archive = ZipFile.OpenRead(Path.Combine(build, "Core.esc")))
            using (var reader = new StreamReader(archive.GetEntry("readme.txt").Open()))
                Assert.Equal("other", reader.ReadToEnd());
        }

        [Fact]
        public void AMissingResourceAbortsTheBuild()
        {
            string work = Helpers.WorkFolder(Helpers.Index.Replace(@"\tools\t2.txt", @"\tools\missing.txt"));
            string before = File.ReadAllText(Path.Combine(work, "app.esx"));
            string build = Path.Combine(Helpers.NewDir(), "out");

            Helpers.Build(work, build);

            // The build folder exists but holds no files, and the work index has not been
            // rewritten.
            Assert.Empty(Directory.GetFiles(build));
            Assert.Equal(before, File.ReadAllText(Path.Combine(work, "app.esx")));
        }
    }
}
