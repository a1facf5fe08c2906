/*
 * Reads the zip archives embedded in the program's compiled WPF resources and checks that each
 * holds the entries the code opens, including the byte layout of the Java class template that gets
 * patched.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Resources;
using AppEasy;
using Xunit;

namespace Tests
{
    // the archives that Application.GetResourceStream opens, read from the program's WPF resources
    public class ResourceTests
    {
        /// <summary>
        /// Each .zip resource is copied into its own MemoryStream, so the archive does not depend
        /// on the reader's stream, which is disposed at the end of the using block; keys are the
        /// resource names.
        /// </summary>
        private static Dictionary<string, ZipArchive> ReadArchives()
        {
            Dictionary<string, ZipArchive> archives = new Dictionary<string, ZipArchive>();
            // AppEasy.g.resources is the resource set that the WPF build embeds for the AppEasy
            // assembly.
            using (Stream resources = typeof(Settings).Assembly.GetManifestResourceStream("AppEasy.g.resources"))
            using (ResourceReader reader = new ResourceReader(resources))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    if (!((string)entry.Key).EndsWith(".zip")) continue;
                    MemoryStream copy = new MemoryStream();
                    ((Stream)entry.Value).CopyTo(copy);
                    archives[(string)entry.Key] = new ZipArchive(copy);
                }
            }
            return archives;
        }

        [Fact]
        public void ProgramHoldsTheFourArchivesWithTheEntriesTheCodeOpens()
        {
            Dictionary<string, ZipArchive> archives = ReadArchives();

            Assert.NotNull(archives["appeasy.zip"].GetEntry("AppEasy/EULA.txt"));
            Assert.NotNull(archives["appeasy.apk.zip"].GetEntry("lib/armeabi/libappeasy.so"));
            Assert.Contains(archives["iwgamelib.zip"].Entries, entry => entry.FullName.StartsWith("data/"));

            // GenerateNewMainClass writes the package path over these two constants of the template
            MemoryStream template = new MemoryStream();
            using (Stream stream = archives["dex.zip"].GetEntry("dex/_Main.class").Open()) stream.CopyTo(template);
            byte[] data = template.ToArray();
            // CA FE BA BE is the Java class file magic number.
            Assert.Equal(new byte[] { 0xCA, 0xFE, 0xBA, 0xBE }, data.Take(4));
            // At offset 89 is a CONSTANT_Utf8 entry: tag 1, a two-byte length of 28, then text
            // starting with L, so the text runs from 92 to 119 and byte 119 must be the closing
            // semicolon.
            Assert.Equal(new byte[] { 1, 0, 28, (byte)'L' }, data.Skip(89).Take(4));
            Assert.Equal((byte)';', data[119]);
            // A second CONSTANT_Utf8 entry, of length 26, starts at 150, with its text at 153.
            Assert.Equal(new byte[] { 1, 0, 26 }, data.Skip(150).Take(3));
            // The 26 bytes between L and the semicolon, 93 to 118, must equal the second
            // constant's text, so both constants hold the same path.
            Assert.Equal(data.Skip(93).Take(26), data.Skip(153).Take(26));
        }
    }
}
