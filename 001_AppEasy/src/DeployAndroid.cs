/*
 * Builds an Android APK for an AppEasy project from templates embedded as application resources,
 * then signs it, aligns it and, for test builds, installs it. Deploy drives the build: it prepares
 * folders under Settings.Location/Android, writes a Main class for the package name, unpacks the
 * APK template, and writes or copies the manifest. It then runs aapt and dx and uses SharpZipLib
 * to add assets, native libraries, classes.dex, icons, a splash image and two generated
 * configuration files to the unsigned APK. Sign must run after Deploy because it reads the
 * _unsigned.apk that Deploy leaves, and Cleanup afterwards removes the unpacked folders and the
 * registered temporary files. IconNameTransform reads the static IconFolder and IconName fields,
 * so those must be set before each Add that uses it. Progress and errors are appended to the
 * caller's TextBox, and the failures the code checks for are reported by returning false.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;

namespace AppEasy
{
    /// <summary>
    /// Holds no instance state; the two static icon fields keep their values between calls, so each
    /// build sets them before it relies on them.
    /// </summary>
    public static class DeployAndroid
    {
        /// <summary>
        /// Read by IconNameTransform as the archive folder prefix; null or empty puts the entry at
        /// the archive root, otherwise it is joined with a slash, e.g. "res/drawable-ldpi" gives
        /// "res/drawable-ldpi/icon.png".
        /// </summary>
        private static string IconFolder;    // used for changing folders while creating APK
        /// <summary>
        /// The entry name IconNameTransform returns in place of the source file's own name, so a
        /// user's icon file of any name is stored as "icon.png", or as "Splash.jpg" for the splash.
        /// </summary>
        private static string IconName;       // icon name for APK

        // class for renaming files when using ICSharpCode
        public class RootNameTransform : ICSharpCode.SharpZipLib.Core.INameTransform
        {
            /// <summary>
            /// Directory names pass through unchanged in all four transforms; only file entries are
            /// renamed.
            /// </summary>
            public string TransformDirectory(string name)
            {
                return name;
            }

            public string TransformFile(string name)
            {
                // Keeps only the last path segment, so "C:/proj/Android/classes.dex" becomes
                // "classes.dex" at the archive root; DirectoryInfo is used only to split off that
                // segment.
                return (new DirectoryInfo(name)).Name;
            }
        }

        // class for renaming files when using ICSharpCode
        public class AssetNameTransform : ICSharpCode.SharpZipLib.Core.INameTransform
        {
            public string TransformDirectory(string name)
            {
                return name;
            }

            public string TransformFile(string name)
            {
                // Flattens any asset path into the archive's Assets folder, e.g.
                // "D:/game/data/music.mp3" becomes "Assets/music.mp3"; two assets with the same
                // file name in different folders would get the same entry name.
                return "Assets/" + (new DirectoryInfo(name)).Name;
            }
        }

        // class for renaming files when using ICSharpCode
        public class LibNameTransform : ICSharpCode.SharpZipLib.Core.INameTransform
        {
            public string TransformDirectory(string name)
            {
                return name;
            }

            public string TransformFile(string name)
            {
                // Places each native library under lib/armeabi/ by its file name, e.g.
                // ".../Android/lib/armeabi/libmygame.so" becomes "lib/armeabi/libmygame.so".
                return "lib/armeabi/" + (new DirectoryInfo(name)).Name;
            }
        }

        // class for renaming files when using ICSharpCode
        public class IconNameTransform : ICSharpCode.SharpZipLib.Core.INameTransform
        {
            public string TransformDirectory(string name)
            {
                return name;
            }

            public string TransformFile(string name)
            {
                // Ignores the incoming name entirely and returns IconName, prefixed with
                // IconFolder when that is set; e.g. IconFolder "assets" with IconName "Splash.jpg"
                // gives "assets/Splash.jpg".
                if ((IconFolder == null) || (IconFolder == ""))  return IconName;
                else return IconFolder + "/" + IconName;
            }
        }

        // creates a custom static data source for use with zip class 
        public class CustomStaticDataSource : ICSharpCode.SharpZipLib.Zip.IStaticDataSource
        {
            /// <summary>
            /// The stream handed to ZipFile and read when the update is committed; the caller keeps
            /// ownership and must keep it open until CommitUpdate has run, which is why Deploy
            /// commits inside the MemoryStream's using block.
            /// </summary>
            private System.IO.Stream _stream;

            // Implement IStaticDataSource.

            public System.IO.Stream GetSource()
            {
                return _stream;
            }

            // This method must be called before calling ZipFile.Update(), 
            // in order to set up a valid stream for reading the data.
            public void SetStream(System.IO.Stream inputStream)
            {
                _stream = inputStream;
                // Rewinds to the start because the caller has just written the bytes into the
                // stream, leaving the position at the end; without this the archive would read no
                // data. A stream that cannot seek would throw here.
                _stream.Position = 0;
            }
        }

        // wraps a command line argument in quotes so it is passed as a single argument
        private static string QuoteArgument(string value)
        {
            // A null value becomes an empty quoted argument, so the argument's position on the
            // command line is still filled.
            if (value == null) value = "";
            // Backslash-escapes embedded quotes before wrapping, e.g. my"pass becomes "my\"pass",
            // so the value reaches the tool as one argument even if it contains spaces.
            return "\"" + value.Replace("\"", "\\\"") + "\"";
        }

        // generate a new main class for this device
        public static bool GenerateNewMainClass(ref TextBox output, Settings settings)
        {
            // Unpacks dex.zip, creates a folder chain under dex/bin/classes that matches the
            // dotted package name, and writes Main.class there by splicing the package path into a
            // template class file. Deploy calls this before dx, which compiles everything under
            // dex/bin/classes.
            string location = settings.Location;
            string android = location + "/Android/";
            string package = settings.PackageName;
            string[] packages;
            System.Windows.Resources.StreamResourceInfo install;

            // "com.foo.app" splits into com, foo and app, which later gives the folder
            // dex/bin/classes/com/foo/app/.
            packages = package.Split(new char[] { '.' });
            if (packages.Length == 0) 
            { 
                output.Text += "Error: Android - No package name has been specified\r\n";
                return false;
            }

            // install files
            install = System.Windows.Application.GetResourceStream(new Uri("/dex.zip", UriKind.Relative));
            // Unpacks the embedded dex.zip into the Android folder; the dex/_Main.class template
            // opened below is read from that location.
            MyTools.ExtractZipFile(install.Stream, null, android);
            install.Stream.Close();

            string path = android + "dex/bin/classes/";
            // Builds the path one segment at a time so each level is created in order; after the
            // loop, path points at the innermost folder, which receives Main.class.
            foreach (string sub_folder in packages)
            {
                path += sub_folder + "/";
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                    // Re-checks after creation and turns a folder that still does not exist into
                    // an error message instead of a later write failure.
                    if (!Directory.Exists(path))
                    {
                        output.Text += "Error: Android - Error creating class folders\r\n";
                        return false;
                    }
                }
            }

            // need to change main class
            string package_path = settings.PackageName;
            package_path = package_path.Replace('.', '/');
            // "com.foo.app" becomes "com/foo/app/Main", 16 bytes; GetBytes does not emit the byte
            // order mark, so the array holds only the path characters.
            byte[] package_array = (new UTF8Encoding(true)).GetBytes(package_path + "/Main");

            // open the orginal one
            using (FileStream fr = File.OpenRead(android + "dex/_Main.class"))
            {
                using (FileStream fw = File.Create(path + "Main.class"))
                {
                    byte[] header = new byte[4];
                    // For the 16-byte example this byte is 18; it is written together with the
                    // fixed second byte ahead of the first copy of the path.
                    header[0] = (byte)(package_array.Length + 2);
                    header[1] = 0x4c;
                    
                    byte[] data = new byte[fr.Length];
                    // Reads the whole template into memory; the fixed offsets below require it to
                    // be at least 179 bytes long.
                    fr.Read(data, 0, (int)fr.Length);

                    // Copies template bytes 0 to 90 unchanged; template bytes 91 to 118 are then
                    // replaced by the two header bytes and the path.
                    fw.Write(data, 0, 91);
                    fw.Write(header, 0, 2);
                    fw.Write(package_array, 0, package_array.Length);
                    // Copies the 33 template bytes at offsets 119 to 151, which sit between the
                    // two inserted paths.
                    fw.Write(data, 119, 33);

                    // Lowers the length by 2 (18 back to 16 in the example) and writes only that
                    // one byte before the second copy of the path, which replaces template bytes
                    // 152 to 178.
                    header[0] = (byte)(header[0] - 2);
                    fw.Write(header, 0, 1);
                    fw.Write(package_array, 0, package_array.Length);
                    // Copies everything from offset 179 to the end, so the output length is the
                    // template length minus 52 plus twice the path length.
                    fw.Write(data, 179, (int)fr.Length - 179);
                }
            }

            // Registers the template, the jar and the patched class with MyTools as temporary
            // files; Cleanup later calls MyTools.DeleteTempFiles.
            MyTools.AddTempFile(android + "dex/_Main.class");
            MyTools.AddTempFile(android + "dex/bin/classes/Classes.jar");
            MyTools.AddTempFile(path + "Main.class");
            return true;
        }

        // check all folders are available, create them if they don't exist
        public static bool CreateBuildFolders(ref TextBox output, Settings settings)
        {
            // Creates each required folder if it is missing, then verifies it, appending an error
            // and returning false at the first folder that still does not exist.
            string location = settings.Location;

            if (!Directory.Exists(location))
            {
                Directory.CreateDirectory(location);
                if (!Directory.Exists(location))
                {
                    output.Text += "Error: Output location could not be created\r\n";
                    return false;
                }
            }

            location = settings.Location+"/Android";
            if (!Directory.Exists(location))
            {
                Directory.CreateDirectory(location);
                if (!Directory.Exists(location))
                {
                    output.Text += "Error: Output Android location could not be created\r\n";
                    return false;
                }
            }

            location = settings.Location + "/Android/";
            if (!Directory.Exists(location))
            {
                Directory.CreateDirectory(location);
                if (!Directory.Exists(location))
                {
                    output.Text += "Error: Output Android Build location could not be created\r\n";
                    return false;
                }
            }

            return true;
        }

        // deploy the device build
        public static bool Deploy(ref TextBox output, Settings settings, List<Asset> assets, bool distro)
        {
            // Returns true once the unsigned APK holds every entry, after which Sign can run. An
            // empty or null location is rejected before anything is written, and this message
            // replaces the output text instead of being appended.
            if ((settings.Location == null) || (settings.Location == ""))
            {
                output.Text = "Error: Deployment location empty, please specify a deployment location\r\n";
                return false;
            }

            string name = settings.AppName;

            output.Text += ("Deploying Android....\r\n");

            // check all build software is available
            MyTools.SetupAndroid(ref output, settings);

            // Spaces are removed, so "My Game" yields MyGame.apk, MyGame_unsigned.apk and
            // MyGame.apk.zip, and later the library name libmygame.so.
            name = name.Replace(" ", "");
            string location = settings.Location;
            string android = location + "/Android/";
            string zip_apk = android + name + ".apk.zip";
            string unsigned_apk = android + name + "_unsigned.apk";

            // remove the last apk file
            if (File.Exists(android+name+".apk"))
            {
                // Removing the previous signed APK first means that after a failed build no
                // <name>.apk from an earlier run is left in the folder.
                File.Delete(android + name + ".apk");
            }

            // Clears the temporary-file list before this build registers its own files.
            MyTools.ResetTempFiles();   // reset temporary files
            CreateBuildFolders(ref output, settings);

            if ((location == null) || (location == ""))
            {
                output.Text += "Error: Deployment location empty, please specify a deployment location\r\n";
                return false;
            }

            // generate the main class for this device
            if (!GenerateNewMainClass(ref output, settings)) return false;
            
            // copy the apk template
            System.Windows.Resources.StreamResourceInfo stream_info = System.Windows.Application.GetResourceStream(new Uri("AppEasy.apk.zip", UriKind.Relative));
            // Copies the embedded template byte for byte to <name>.apk.zip and registers it as
            // temporary; any I/O error aborts the deploy with the exception's message.
            try
            {
                using (FileStream fs = File.Create(zip_apk))
                {
                    int length = (int)stream_info.Stream.Length;
                    byte[] exe = new byte[length];
                    stream_info.Stream.Read(exe, 0, length);
                    fs.Write(exe, 0, length);
                    fs.Flush();
                    fs.Close();
                }
                MyTools.AddTempFile(zip_apk);
            }
            catch (System.Exception ex)
            {
                output.Text += ("Error: Could not deploy Android build - " + ex.Message + "\r\n");
                return false;
            }

           stream_info.Stream.Position = 0;         // reset the stream position
           // The same template stream is also unpacked into the Android folder, where aapt and the
           // library step below expect to find res, assets and lib/armeabi.
           MyTools.ExtractZipFile(stream_info.Stream, null, android);
           stream_info.Stream.Close();

            // copy the saved Android manifest or create a new one
            if ((settings.AndManifest != null) && (settings.AndManifest != ""))
            {
                // A saved manifest path that does not exist is skipped without a message, leaving
                // whatever AndroidManifest.xml the unpacked template provided, if any.
                if (File.Exists(settings.AndManifest))
                {
                    File.Copy(settings.AndManifest, android + "AndroidManifest.xml", true);
                    MyTools.AddTempFile(android + "AndroidManifest.xml");
                }
            }
            else
            {
                // With no saved manifest set, one is generated from the settings and written into
                // the Android folder, replacing any existing copy.
                string manifest = CreateAndroidManifest(ref output, settings);
                using (StreamWriter sw = File.CreateText(android + "AndroidManifest.xml"))
                {
                    sw.Write(manifest);
                }
                MyTools.AddTempFile(android + "AndroidManifest.xml");
            }

            try
            {
                // add any manifest stuff and build class files
                ProcessStartInfo info = new ProcessStartInfo();
                info.CreateNoWindow = true;
                info.FileName = MyTools.AndroidToolsFolder + "aapt.exe";
                // aapt packages the manifest and the res and assets folders against android.jar
                // and writes the result to the unsigned APK path, which every later step reads.
                info.Arguments = "package -f -m -M \"" + android + "AndroidManifest.xml\" -S \"" + android + "res\" -A \"" + android + "assets\"  -0 \"\" -I " + MyTools.AndroidToolsFolder + "android.jar -F \"" + unsigned_apk + "\"";
                info.RedirectStandardError = true;
                info.RedirectStandardOutput = true;
                info.UseShellExecute = false;

                Process process;
                process = Process.Start(info);
                // Both pipes are read while the tool runs, standard error on another thread, so a
                // tool that fills either redirected pipe cannot block before exiting.
                Task<string> error = process.StandardError.ReadToEndAsync();
                string text = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // A non-zero exit code aborts the deploy with the text the tool wrote to standard
                // error.
                if (process.ExitCode != 0)
                {
                    output.Text += "Error: Android - Could not add manifest - " + error.Result+"\r\n";
                    return false;
                }
                output.Text += (text);

                // now generate classes with dx
                info.FileName = MyTools.AndroidToolsFolder + "dx.bat";
                // Reuses the same start settings with dx, which turns the compiled classes under
                // dex/bin/classes, including the patched Main.class, into classes.dex.
                info.Arguments = " --dex --output=\"" + android + "classes.dex\" \"" + android + "dex/bin/classes\"";
                process = Process.Start(info);
                error = process.StandardError.ReadToEndAsync();
                text = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    output.Text += "Error: Android - Could not generate classes - " + error.Result+"\r\n";
                    return false;
                }
                output.Text += (text);
            }
            catch (System.Exception ex)
            {
                output.Text += ("Error: Android could not deploy - " + ex.Message) + "\r\n";
                return false;
            }
            MyTools.AddTempFile(android + "classes.dex");

            // zip up all assets and libraries
            using (ZipFile apkFile = new ZipFile(unsigned_apk))
            {
                apkFile.NameTransform = new AssetNameTransform();
                apkFile.BeginUpdate();
                // Only the direct children of each top-level asset are added, not the top-level
                // entries themselves; paths that do not exist on disk are skipped without a
                // message.
                foreach (Asset root in assets)
                {
                    foreach (Asset asset in root.Children)
                    {
                        if (File.Exists(asset.Location))
                        {
                            output.Text += ("Info: Added Android asset " + asset.Name) + "\r\n";
                            apkFile.Add(asset.Location, CompressionMethod.Stored);          // don't compress movie/audio files. It just wastes processor speed decompressing them
                        }
                    }
                }

                // first of all change armeabi/libappeasy.so to a new name
                string newLibName = "lib" + name.ToLower() + ".so";
                if (File.Exists(android + "lib/armeabi/" + newLibName))
                {
                    File.Delete(android + "lib/armeabi/" + newLibName);
                }
                File.Move(android + "lib/armeabi/libappeasy.so" , android + "lib/armeabi/" + newLibName);
                MyTools.AddTempFile(android + "lib/armeabi/" + newLibName);

                apkFile.NameTransform = new LibNameTransform();
                // After the rename, every file in lib/armeabi is added under lib/armeabi/
                // uncompressed; any file not named libappeasy.so is first passed to FixLib.Fix
                // with the new library name.
                string[] files = Directory.GetFiles(android + "lib/armeabi/");
                string lib_file;
                foreach (string file in files)
                {
                    if ((new DirectoryInfo(file)).Name == "libappeasy.so")
                    {
                        lib_file = android + "lib/armeabi/" + newLibName;
                    }
                    else
                    {
                        lib_file = android + "lib/armeabi/" + (new DirectoryInfo(file)).Name;
                        
                        // the other native libraries are linked to the old library name, this updates the linking to the new name
                        FixLib fixlib = new FixLib();
                        fixlib.Fix(lib_file, newLibName, ref output);
                    }

                    if (File.Exists(lib_file)) apkFile.Add(lib_file, CompressionMethod.Stored);
                }

                // classes.dex is placed at the archive root.
                apkFile.NameTransform = new RootNameTransform();
                string classes = android + "classes.dex";
                if (File.Exists(classes)) apkFile.Add(classes, CompressionMethod.Stored);

                // use ICSharpCode to add files to the archive directly to save having to unpack to disk such as icons, splash, manifest. application code
                apkFile.NameTransform = new IconNameTransform();

                // All three densities share the entry name icon.png and differ only by folder;
                // this is the name the generated manifest refers to as @drawable/icon.
                IconName = "icon.png";
                // Each density is optional: a missing setting or missing file only adds a warning,
                // and the build continues.
                if ((settings.AndIcon36x36 != null) && (settings.AndIcon36x36 != ""))
                {
                    if (File.Exists(settings.AndIcon36x36))
                    {
                        // The ldpi, mdpi and hdpi folders receive the 36x36, 48x48 and 72x72 files
                        // respectively.
                        IconFolder = "res/drawable-ldpi";
                        apkFile.Add(settings.AndIcon36x36, CompressionMethod.Stored);
                        output.Text += ("Info: Added 36x36 Android icon " + settings.AndIcon36x36) + "\r\n";
                    }
                    else output.Text += ("Warning: 36x36 Android icon does not exist - " + settings.AndIcon36x36) + "\r\n";
                }
                else output.Text += "Warning: No 36x36 Android icon supplied\r\n";

                if ((settings.AndIcon48x48 != null) && (settings.AndIcon48x48 != ""))
                {
                    if (File.Exists(settings.AndIcon48x48))
                    {
                        IconFolder = "res/drawable-mdpi";
                        apkFile.Add(settings.AndIcon48x48, CompressionMethod.Stored);
                        output.Text += ("Info: Added 48x48 Android icon " + settings.AndIcon48x48) + "\r\n";
                    }
                    else output.Text += ("Warning: 48x48 Android icon does not exist - " + settings.AndIcon48x48) + "\r\n";
                }
                else output.Text += "Warning: No 48x48 Android icon supplied\r\n";

                if ((settings.AndIcon72x72 != null) && (settings.AndIcon72x72 != ""))
                {
                    if (File.Exists(settings.AndIcon72x72))
                    {
                        IconFolder = "res/drawable-hdpi";
                        apkFile.Add(settings.AndIcon72x72, CompressionMethod.Stored);
                        output.Text += ("Info: Added 72x72 Android icon " + settings.AndIcon72x72) + "\r\n";
                    }
                    else output.Text += ("Warning: 72x72 Android icon does not exist - " + settings.AndIcon72x72) + "\r\n";
                }
                else output.Text += "Warning: No 72x72 Android icon supplied\r\n";

                // add splash screen
                apkFile.NameTransform = new IconNameTransform();
                if ((settings.AndSplash != null) && (settings.AndSplash != ""))
                {
                    if (File.Exists(settings.AndSplash))
                    {
                        // Both fields are changed here, so the splash is stored as
                        // assets/Splash.jpg; IconName keeps that value until the next Deploy
                        // resets it at the icon step.
                        IconFolder = "assets";
                        IconName = "Splash.jpg";
                        apkFile.Add(settings.AndSplash, CompressionMethod.Stored);
                        output.Text += ("Info: Added Android splash screen " + settings.AndSplash) + "\r\n";
                    }
                    else output.Text += ("Warning: Android splash does not exist - " + settings.AndSplash) + "\r\n";
                }
                else output.Text += ("Warning: No Android splash screen supplied") + "\r\n";

                // Writes the queued assets, libraries, classes.dex, icons and splash into the
                // archive in a single update.
                apkFile.CommitUpdate();
                // Clearing the transform keeps IconNameTransform from renaming the two generated
                // entries below to the splash path; IsStreamOwner makes the ZipFile close the APK
                // file when it is disposed.
                apkFile.NameTransform = null;
                apkFile.IsStreamOwner = true;

                // create the config data
                string config = MyTools.CreateAppICF(ref output, settings, assets);
                // A null config aborts the deploy; the entries already committed above remain in
                // the unsigned APK.
                if (config == null) return false;
                // The config text is encoded as UTF-8 in memory and added as Assets/app.icf
                // without touching the disk; CommitUpdate runs inside this using block because the
                // data source reads from ms during the commit.
                using (MemoryStream ms = new MemoryStream())
                {
                    byte[] byteArray = (new UTF8Encoding()).GetBytes(config);
                    apkFile.BeginUpdate();
                    ms.Write(byteArray, 0, byteArray.Length);
                    CustomStaticDataSource csds = new CustomStaticDataSource();
                    csds.SetStream(ms);
                    apkFile.Add(csds, "Assets/app.icf", CompressionMethod.Stored);
                    output.Text += ("Info: Added application configuration\r\n");
                    ms.Flush();
                    apkFile.CommitUpdate();
                }

                // create the options data
                using (MemoryStream ms = new MemoryStream())
                {
                    string optionstring;
                    // Distribution builds pass 0 as CreateOptions' third argument and test builds
                    // pass 10; the result is stored as Assets/AppEasy.xml the same way as the
                    // config.
                    if (distro) optionstring = MyTools.CreateOptions(settings, 0, 0);
                    else optionstring = MyTools.CreateOptions(settings, 0, 10);      // only 10 seconds for testing
                    byte[] byteArray = (new UTF8Encoding()).GetBytes(optionstring);
                    apkFile.BeginUpdate();
                    ms.Write(byteArray, 0, byteArray.Length);
                    CustomStaticDataSource csds = new CustomStaticDataSource();
                    csds.SetStream(ms);
                    apkFile.Add(csds, "Assets/AppEasy.xml", CompressionMethod.Stored);
                    output.Text += ("Info: Added AppEasy config\r\n");
                    ms.Flush();
                    apkFile.CommitUpdate();
                }
            }

            return true;
        }

        // clean up after build
        public static void Cleanup(ref TextBox output, Settings settings)
        {
            // Deletes the registered temporary files through MyTools, then recursively removes the
            // assets, dex, lib and res folders; each folder is deleted only if it exists, so a
            // second call finds nothing to remove.
            string location = settings.Location;
            string android = location + "/Android/";

            MyTools.DeleteTempFiles(ref output, settings);

            // remove all android folders
            if (Directory.Exists(android + "assets"))
            {
                Directory.Delete(android + "assets", true);
            }
            if (Directory.Exists(android + "dex"))
            {
                Directory.Delete(android + "dex", true);
            }
            if (Directory.Exists(android + "lib"))
            {
                Directory.Delete(android + "lib", true);
            }
            if (Directory.Exists(android + "res"))
            {
                Directory.Delete(android + "res", true);
            }
        }

        // create Android Manifest data file
        public static string CreateAndroidManifest(ref TextBox output, Settings settings)
        {
            string manifest;

            string version = settings.Version;
            // An unset version falls back to "1.0", which is also written out as versionName.
            if ((version == null) || (version == "")) version = "1.0";
            // Builds the numeric versionCode from "major.minor.patch": zeros go before the digits,
            // major to 3, minor to 3, patch to 2; for example "1.2.3" gives "001" + "002" + "03" =
            // "00100203", so 1.10 comes after 1.2, and the default "1.0" gives "00100000".
            string[] code = version.Split(new char[] { '.' });

            string versionCode = "";
            // A segment longer than its width is kept whole and lengthens the code.
            for (int i = 0; i < 3 - code[0].Length; i++)
            {
                versionCode += "0";
            }
            // Characters are copied unchanged, so a segment such as "2b" carries its letter into
            // versionCode.
            foreach (char ascii in code[0])
            {
                versionCode += ascii;
            }
            if (code.Length > 1)
            {
                if (code[1].Length < 3)
                {
                    for (int i = 0; i < 3 - code[1].Length; i++)
                    {
                        versionCode += "0";
                    }
                }
                foreach (char ascii in code[1])
                {
                    versionCode += ascii;
                }
            }
            else versionCode += "000";
            if (code.Length > 2)
            {
                if (code[2].Length < 2)
                {
                    for (int i = 0; i < 2 - code[2].Length; i++)
                    {
                        versionCode += "0";
                    }
                }
                foreach (char ascii in code[2])
                {
                    versionCode += ascii;
                }
            }
            else versionCode += "00";

            try
            {
                // generate file
                manifest = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n";
                manifest += "<manifest xmlns:android=\"http://schemas.android.com/apk/res/android\"";
                // The computed versionCode and the raw version string fill the manifest
                // attributes; the package name is also used as the provider authority below.
                manifest += " package=\"" + settings.PackageName + "\" android:versionCode=\"" + versionCode + "\" android:versionName=\"" + version + "\" android:installLocation=\"auto\">\r\n";
                // Escaping the app name keeps characters such as & and < from breaking the XML,
                // e.g. "Cats & Dogs" becomes "Cats &amp; Dogs".
                manifest += "<application android:icon=\"@drawable/icon\" android:label=\"" + System.Security.SecurityElement.Escape(settings.AppName) + "\" android:theme=\"@android:style/Theme.NoTitleBar.Fullscreen\">\r\n";

                // The activity name .Main resolves against the package attribute, which matches
                // the Main.class that GenerateNewMainClass writes under the package folders.
                manifest += "    <activity android:name=\".Main\" android:label=\"" + System.Security.SecurityElement.Escape(settings.AppName) + "\" android:configChanges=\"locale|keyboardHidden|orientation\" android:launchMode=\"singleTask\">\r\n";
                manifest += "        <intent-filter>\r\n";
                manifest += "            <action android:name=\"android.intent.action.MAIN\"/>\r\n";
                manifest += "            <category android:name=\"android.intent.category.LAUNCHER\"/>\r\n";
                manifest += "        </intent-filter>\r\n";
                manifest += "    </activity>\r\n";

                manifest += "    <provider android:name=\"com.ideaworks3d.marmalade.VFSProvider\" android:authorities=\"" + settings.PackageName + "\" android:exported=\"false\" android:multiprocess=\"true\">\r\n";
                manifest += "    </provider>\r\n";

                manifest += "    <service android:name=\"com.ideaworks3d.marmalade.s3eAndroidMarketBilling.s3eAndroidMarketBilling\" />\r\n";
                manifest += "    <receiver android:name=\"com.ideaworks3d.marmalade.s3eAndroidMarketBilling.s3eAndroidMarketBillingReceiver\">\r\n";
                manifest += "        <intent-filter>\r\n";
                manifest += "            <action android:name=\"com.android.vending.billing.IN_APP_NOTIFY\" />\r\n";
                manifest += "            <action android:name=\"com.android.vending.billing.RESPONSE_CODE\" />\r\n";
                manifest += "            <action android:name=\"com.android.vending.billing.PURCHASE_STATE_CHANGED\" />\r\n";
                manifest += "        </intent-filter>\r\n";
                manifest += "    </receiver>\r\n";
                manifest += "</application>\r\n";

                // The minimum and target SDK levels and the permission list are fixed and do not
                // depend on any setting.
                manifest += "<uses-sdk android:minSdkVersion=\"3\" android:targetSdkVersion=\"8\"/>\r\n";
                manifest += "<uses-permission android:name=\"android.permission.WAKE_LOCK\"/>\r\n";
                manifest += "<uses-permission android:name=\"android.permission.READ_PHONE_STATE\"/>\r\n";
                manifest += "<uses-permission android:name=\"android.permission.BATTERY_STATS\"/>\r\n";
                manifest += "<uses-permission android:name=\"android.permission.MODIFY_AUDIO_SETTINGS\"/>\r\n";
                manifest += "<uses-permission android:name=\"android.permission.SET_ORIENTATION\"/>\r\n";
                manifest += "<uses-permission android:name=\"android.permission.DEVICE_POWER\"/>\r\n";
                manifest += "<uses-permission android:name=\"android.permission.INTERNET\"/>\r\n";
                manifest += "<uses-permission android:name=\"android.permission.ACCESS_NETWORK_STATE\"/>\r\n";
                manifest += "<uses-permission android:name=\"android.permission.VIBRATE\"/>\r\n";
                manifest += "<uses-permission android:name=\"com.android.vending.BILLING\" />\r\n";

                manifest += "</manifest>\r\n";
                return manifest;
            }
            catch (System.Exception ex)
            {
                // After reporting the exception the method falls through and returns null.
                output.Text += "Error: Could not generate manifest - " + ex.Message + "\r\n";
            }

            return null;
        }

        // sign and align the Android apk, then install it to a device when testing
        public static bool Sign(ref TextBox output, Settings settings, bool force_test)
        {
            // Signs the unsigned APK left by Deploy with jarsigner into <name>_unsigned.apk.sig,
            // aligns that into <name>.apk with zipalign, and for test builds installs the result
            // with adb; each tool failure appends standard error or the exception message and
            // returns false.
            output.Text += ("Signing Android....\r\n");

            string keystore = settings.AndKeystore;
            string password = settings.AndKeystorePassword;
            string alias = settings.AndKeystoreAlias;

            string name = settings.AppName;
            name = name.Replace(" ", "");
            string location = settings.Location;
            string android = location + "/Android/";
            string unsigned_apk = android + name + "_unsigned.apk";
            string signed_apk = android + name + ".apk";

            // when testing without full keystore info, sign with the test key store
            if (force_test && ((keystore == "") || (keystore == null) || (password == "") || (password == null) || (alias == "") || (alias == null)))
            {
                keystore = MyTools.ToolsFolder + "test.keystore";
                password = "testtest";
                alias = "test";
                output.Text += ("Info: Android - Key store information not fully provided, signing with test key store (for device test, cannot be submitted to app store)\r\n");
            }
            else        // you must provide the keystore info if you distribute the game
            {
                // Distribution builds require all three values and stop here if any one is
                // missing.
                if ((keystore == "") || (keystore == null) || (password == "") || (password == null) || (alias == "") || (alias == null))
                {
                    output.Text += ("Error: Android - Key store information not fully provided, cannot sign for app store. Ensure that you include your keystore name, password and alias in the AppEasy project manager settings.\r\n");
                    return false;
                }
                output.Text += ("Info: Android - Key store information provided, signing for app store\r\n");
            }

            try
            {
                // sign the file using the jarsigner
                ProcessStartInfo info = new ProcessStartInfo();
                info.CreateNoWindow = true;
                // No folder prefix is given, so jarsigner.exe is found through the system search
                // path rather than in the Android tools folder.
                info.FileName = "jarsigner.exe";
                // The user-supplied keystore, password and alias go through QuoteArgument so that
                // spaces or quotes stay within one argument; the signed output is written next to
                // the input with a .sig suffix.
                info.Arguments = "-keystore " + QuoteArgument(keystore) + " -storepass " + QuoteArgument(password) + " -signedjar \"" + unsigned_apk + ".sig\" \"" + unsigned_apk + "\" " + QuoteArgument(alias);
                info.RedirectStandardError = true;
                info.RedirectStandardOutput = true;
                info.UseShellExecute = false;

                Process process;
                process = Process.Start(info);
                // Standard error is read on another task while standard output is read here, as in
                // Deploy, so neither pipe can stall the tool.
                Task<string> error = process.StandardError.ReadToEndAsync();
                string text = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    output.Text += "Error: Android - Could not sign apk file - " + error.Result+"\r\n";
                    return false;
                }
                output.Text += (text);
            }
            catch (System.Exception ex)
            {
                output.Text += ("Error: Android could not sign apk - " + ex.Message + "\r\n");
                return false;
            }

            // now align it with zipalign
            try
            {
                ProcessStartInfo info = new ProcessStartInfo();
                info.CreateNoWindow = true;
                info.FileName = MyTools.AndroidToolsFolder + "zipalign.exe";
                // zipalign -v 4 reads the .sig file produced by jarsigner, aligns it to 4-byte
                // boundaries and writes the final <name>.apk.
                info.Arguments = "-v 4 \"" + unsigned_apk + ".sig\" \"" + signed_apk + "\"";
                info.RedirectStandardError = true;
                info.RedirectStandardOutput = true;
                info.UseShellExecute = false;

                Process process;
                process = Process.Start(info);
                Task<string> error = process.StandardError.ReadToEndAsync();
                string text = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    output.Text += "Error: Android - Could not sign apk file - " + error.Result+"\r\n";
                    return false;
                }
                output.Text += (text);
            }
            catch (System.Exception ex)
            {
                output.Text += ("Error: Android could not align apk - " + ex.Message + "\r\n");
                return false;
            }

            output.Text += ("Info: Signed Android\r\n");
            output.Text += ("Info: Android build deployed to - " + signed_apk + "\r\n");

            // try to install to device
            if (force_test)
            {
                output.Text += ("Info: Deploying to Android device\r\n");
                try
                {
                    ProcessStartInfo info = new ProcessStartInfo();
                    info.FileName = MyTools.AndroidToolsFolder + "adb.exe";
                    info.Arguments = "install \"" + signed_apk + "\"";
                    info.RedirectStandardError = true;
                    info.RedirectStandardOutput = true;
                    info.UseShellExecute = false;

                    Process process = Process.Start(info);
                    // Waits until adb has finished the install, however long the package or the
                    // device takes, reading both pipes meanwhile.
                    Task<string> error = process.StandardError.ReadToEndAsync();
                    string text = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    // A failed install returns false after the signed APK has already been
                    // written, and before the two files below are registered as temporary.
                    if (process.ExitCode != 0)
                    {
                        output.Text += "Warning: Android - Could not install app to the device, you will need to manually install the app - " + error.Result + "\r\n";
                        return false;
                    }
                    output.Text += (text);
                    output.Text += ("Info: Installed app to the Android device\r\n");
                }
                catch (System.Exception ex)
                {
                    output.Text += "Warning: Android  - Could not install app to the device, you will need to manually install the app - " + ex.Message + "\r\n";
                    return false;
                }
            }

            // Registering the signature output and the unsigned APK lets MyTools.DeleteTempFiles,
            // called from Cleanup, include them; the signed <name>.apk is not registered here.
            MyTools.AddTempFile(unsigned_apk + ".sig");
            MyTools.AddTempFile(unsigned_apk);
            return true;
        }
    }
 }
