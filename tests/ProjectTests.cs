/*
 * Checks the project file through Utility.SaveProject and Utility.LoadProject. It covers a full
 * round trip of Settings and a nested asset tree, the values that an empty Deployment element
 * loads, and the exact-name matching of Asset.isPresent and Asset.RemoveChild. Settings properties
 * are walked by reflection, so every public property is covered without being named in the tests.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using AppEasy;
using Xunit;

namespace Tests
{
    // the project file: Settings and the asset groups, saved and loaded as the window does
    public class ProjectTests
    {
        // name(location)[children], so two trees compare as one string
        private static string Describe(Asset asset)
        {
            return asset.Name + "(" + asset.Location + ")[" + string.Join(",", asset.Children.Select(Describe)) + "]";
        }

        [Fact]
        public void SavedProjectLoadsBackTheSameSettingsAndAssetTree()
        {
            Settings settings = new Settings();
            foreach (PropertyInfo property in typeof(Settings).GetProperties())
            {
                // Each string property gets a value built from its own name, such as "SaveFileName
                // value", so a value loaded into the wrong property fails the compare.
                if (property.PropertyType == typeof(string)) property.SetValue(settings, property.Name + " value");
            }
            // The non-string properties are set by hand; the compare below still walks every
            // property, set here or not.
            settings.Distribution = true;
            settings.DeviceOrientation = 2;
            settings.AndSplashWidth = 480;
            settings.AndSplashHeight = 800;
            settings.FullScreen = true;
            settings.DebugInfo = 7;

            Asset sounds = new Asset("Sounds", "");
            sounds.Children.Add(new Asset("beep.wav", "c:\\media\\beep.wav"));
            sounds.Children.Add(new Asset("music.mp3", "c:\\media\\music.mp3"));
            Asset images = new Asset("Images", "");
            images.Children.Add(new Asset("logo.png", "c:\\art\\logo.png"));
            // A child under a file asset checks that nesting below the group level is saved and
            // loaded too.
            images.Children[0].Children.Add(new Asset("logo@2x.png", "c:\\art\\logo@2x.png"));
            List<Asset> groups = new List<Asset> { sounds, images };

            // The file is deleted before any assert runs, so a failing assert leaves no temp file
            // behind.
            string file = Path.GetTempFileName();
            Utility.SaveProject(file, settings, groups);
            List<Asset> loadedGroups = new List<Asset>();
            Settings loaded = Utility.LoadProject(file, loadedGroups);
            File.Delete(file);

            foreach (PropertyInfo property in typeof(Settings).GetProperties())
            {
                // SaveFileName names the file itself and is not written into it
                if (property.Name == "SaveFileName") continue;
                Assert.Equal(property.GetValue(settings), property.GetValue(loaded));
            }
            // Comparing Describe strings checks the names, locations, order and nesting of both
            // groups at once.
            Assert.Equal(groups.Select(Describe), loadedGroups.Select(Describe));
        }

        [Fact]
        public void DeploymentWithoutAttributesLoadsTheValuesOfANewSettings()
        {
            Settings fresh = new Settings();
            Settings loaded = new Settings();
            loaded.Load(new XElement("Deployment"));

            foreach (PropertyInfo property in typeof(Settings).GetProperties())
            {
                object expected = property.GetValue(fresh);
                // Changed is skipped, and so is any property that is null on a new Settings,
                // because expected.Equals would throw on null.
                if (property.Name == "Changed" || expected == null) continue;
                // Equals on the boxed value compares by value, so a loaded int 0 matches a new 0;
                // the message names the failing property.
                Assert.True(expected.Equals(property.GetValue(loaded)), property.Name + " loads " + property.GetValue(loaded) + ", a new Settings has " + expected);
            }
        }

        [Fact]
        public void AssetNamesMatchExactlyAndOnlyTheFirstMatchIsRemoved()
        {
            Asset group = new Asset("Sounds", "");
            group.Children.Add(new Asset("beep.wav", "first"));
            // Beep.wav differs only in case and sits between two children with the same name,
            // beep.wav.
            group.Children.Add(new Asset("Beep.wav", "other case"));
            group.Children.Add(new Asset("beep.wav", "second"));

            Assert.True(group.isPresent("beep.wav"));
            Assert.False(group.isPresent("beep"));
            // Matching needs the whole name in the same case: a prefix and an upper-case spelling
            // both miss.
            Assert.False(group.isPresent("BEEP.WAV"));

            // Only the first beep.wav goes; the one located at "second" stays, and the order of
            // the rest is kept.
            Assert.True(group.RemoveChild("beep.wav"));
            Assert.Equal(new[] { "other case", "second" }, group.Children.Select(child => child.Location));
            // A name that is not present returns false and leaves both remaining children in
            // place.
            Assert.False(group.RemoveChild("missing.wav"));
            Assert.Equal(2, group.Children.Count);
        }
    }
}
