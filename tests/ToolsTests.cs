/*
 * Tests two MyTools helpers: the debug level that CreateOptions writes into its XML, checked
 * against the minimum and maximum bounds, and ExtractZipFile, run on a zip built in memory with a
 * top-level entry, a nested entry and one whose path climbs above the target folder.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml.Linq;
using AppEasy;
using Xunit;

namespace Tests
{
    public class ToolsTests
    {
        // the debug level that CreateOptions writes
        private static string DebugLevel(Settings settings, int min_debug, int max_debug)
        {
            // CreateOptions returns XML text with a Debug element whose Level attribute holds the
            // level as a string.
            return XElement.Parse(MyTools.CreateOptions(settings, min_debug, max_debug)).Element("Debug").Attribute("Level").Value;
        }

        [Fact]
        public void CreateOptionsClampsTheDebugLevelIntoItsRange()
        {
            Settings settings = new Settings();
            settings.DebugInfo = 7;
            // 7 lies inside 0 to 10 and stays 7; with bounds 0 and 0 it becomes 0, and -3 under a
            // minimum of 1 becomes 1.
            Assert.Equal("7", DebugLevel(settings, 0, 10));
            // a distribution build allows no debug time
            Assert.Equal("0", DebugLevel(settings, 0, 0));
            settings.DebugInfo = -3;
            Assert.Equal("1", DebugLevel(settings, 1, 10));
        }

        [Fact]
        public void ExtractZipFileWritesEntriesUnderTheFolderAndSkipsOnesThatClimbOut()
        {
            string temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // The folder ends in a separator because the asserts, and the paths expected in
            // RemoveFiles, join it to entry names by plain concatenation.
            string folder = Path.Combine(temp, "out") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);

            MemoryStream zip = new MemoryStream();
            // leaveOpen true keeps the MemoryStream usable after the archive is disposed, which is
            // when its central directory gets written.
            using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                foreach (string name in new[] { "top.txt", "data/inner.txt", "../escape.txt" })
                {
                    using (StreamWriter writer = new StreamWriter(archive.CreateEntry(name).Open(), Encoding.UTF8))
                    {
                        writer.Write("entry " + name);
                    }
                }
            }
            // Rewinding lets ExtractZipFile read the archive from its start.
            zip.Position = 0;

            // ResetTempFiles runs first so that RemoveFiles holds only the files of this
            // extraction.
            MyTools.ResetTempFiles();
            MyTools.ExtractZipFile(zip, null, folder);

            Assert.Equal("entry top.txt", File.ReadAllText(folder + "top.txt"));
            Assert.Equal("entry data/inner.txt", File.ReadAllText(folder + "data/inner.txt"));
            // ../escape.txt would resolve to the temp folder itself, beside out, so its absence
            // shows that the entry was skipped.
            Assert.False(File.Exists(Path.Combine(temp, "escape.txt")));
            // RemoveFiles lists the two written files in entry order and has nothing for the
            // skipped entry.
            Assert.Equal(new[] { folder + "top.txt", folder + "data/inner.txt" }, MyTools.RemoveFiles);
            Directory.Delete(temp, true);
        }
    }
}
