/*
 * Turns the application's settings and asset list into a build project on disk and then opens it.
 * Deploy drives the whole run: it checks the location and name, unpacks a zip embedded in the
 * application into the location folder, then calls CopyAssets, CreateMKBFile, CreateAppICF and
 * CreateOptionsFile in that order. It then copies every child asset into the data folder and opens
 * the generated .mkb file through the shell. One TextBox collects the warnings, errors and info
 * lines of all these calls, and the ios, android and windows flags decide which platform parts are
 * copied or written.
 */
using System;
using System.Collections.Generic;
using System.Windows.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace AppEasy
{
    /// <summary>
    /// Static with no fields: each method works only from its arguments and the files already on
    /// disk.
    /// </summary>
    public static class DeployMarm
    {
        // Deployment Function
        public static bool Deploy(ref TextBox output, Settings settings, List<Asset> assets, bool ios, bool android, bool windows)
        {
            // Returns true only when every step below succeeds. A false from any step, or a caught
            // exception, ends the run and leaves the files already written on disk. Null and empty
            // strings are treated the same way.
            if (settings.Location == null || settings.Location == "")
            {
                // Assigning rather than appending replaces whatever text the box held, so a
                // validation failure shows only this message.
                output.Text = "Error: Deployment location empty, please specify a deployment location\r\n";
                return false;
            }

            // AppName is required because it names the .mkb file that is written and later opened,
            // and it also becomes the window title and deployment name.
            if (settings.AppName == null || settings.AppName == "")
            {
                output.Text = "Error: AppName is empty, please specify an application name\r\n";
                return false;
            }

            // Write out the project structure
            string project_path = settings.Location + "/";

            // load default framework to temp space
            StreamResourceInfo iwGameLibZip = App.GetResourceStream(new Uri("/IwGameLib.zip", UriKind.Relative));
            try
            {
                MyTools.ExtractZipFile(iwGameLibZip.Stream, null, project_path);
            }
            catch (Exception ex)
            {
                // From here on every message is appended, so text that was in the box before this
                // call stays visible unless the caller clears it.
                output.Text += "Error: Could not deploy - " + ex.Message + "\r\n";
                return false;
            }
            finally
            {
                // Runs on both the success path and the error path, so the resource stream is
                // released even when the catch returns false.
                iwGameLibZip.Stream.Close();
            }

            // Copy across icons and splash screens
            CopyAssets(ref output, settings, assets, ios, android, windows);

            // Create the mkb file
            if (!CreateMKBFile(ref output, settings, assets, ios, android, windows))
            {
                // CreateMKBFile has already reported its own error, so Deploy just stops. Icons
                // and splash images copied by CopyAssets stay in data.
                return false;
            }

            // Create the app.icf file
            if (!CreateAppICF(ref output, settings, assets, ios, android, windows))
            {
                // The .mkb exists by now, so a failure here can leave a project that has its .mkb
                // but no usable data/app.icf.
                return false;
            }

            // Create the appeasy.xml options file
            if (!CreateOptionsFile(ref output, settings, assets))
            {
                // The options file is the last generated file. A failure here still leaves the
                // .mkb and app.icf in place.
                return false;
            }

            // Copy the assets
            project_path = settings.Location + "/data/";
            // project_path now points at the data folder, and this value is also the one shown in
            // the info message below, not the project root.
            try
            {
                // Only the children of each root asset are copied; the root entries themselves are
                // never copied. The true passed to File.Copy overwrites files left by a previous
                // deployment.
                foreach (Asset root in assets)
                {
                    foreach (Asset child in root.Children)
                    {
                        // child.Location is the source path and child.Name the target file name.
                        // These are the same names CreateMKBFile listed in its files and assets
                        // sections, so the two places must stay in step.
                        System.IO.File.Copy(child.Location, project_path + "/" + child.Name, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // The first copy that throws stops both loops, so later assets are not copied and
                // the .mkb is not opened.
                output.Text += "Error: Could not deploy assets - " + ex.Message + "\r\n";
                return false;
            }

            // Reported before the shell launch, so it appears even if opening the .mkb fails
            // below.
            output.Text += "Info: Project deployed to - " + project_path + "\r\n";

            // Open MKB file
            try
            {
                // UseShellExecute hands the path to the Windows shell, which opens it with the
                // program associated with the .mkb extension. A missing association surfaces as an
                // exception caught below.
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
            // Built from the same Location and AppName as the path CreateMKBFile writes to. The
            // backslash separator and the forward slashes used elsewhere are both accepted on
            // Windows.
            startInfo.FileName = settings.Location + "\\" + settings.AppName + ".mkb";
            startInfo.UseShellExecute = true;

            System.Diagnostics.Process.Start(startInfo);
            }
            catch(Exception ex)
            {
                // The project is fully deployed at this point and only the launch failed, yet
                // Deploy still returns false.
                output.Text += "Error: Could not open MKB file - " + ex.Message + "\r\n";
                return false;
            }

            // True means the project was written and the shell accepted the .mkb. Warnings from
            // CopyAssets do not change the result.
            return true;
        }

        /// <summary>
        /// Copies the icon and splash images named in settings into data, under the fixed file
        /// names that the .mkb and app.icf later refer to. Every image follows the same pattern: an
        /// empty setting or a path that does not exist only appends a warning, so a deployment with
        /// no images still continues. Exceptions thrown by File.Copy itself are caught neither here
        /// nor in Deploy, so they reach Deploy's caller. The method has no return value.
        /// </summary>
        public static void CopyAssets(ref TextBox output, Settings settings, List<Asset> assets, bool ios, bool android, bool windows)
        {
            // Copy across icons and splash screens

            string project_path = settings.Location + "/data/";

            if (ios)
            {
                if (settings.Icon57x57 != null && settings.Icon57x57 != "")
                {
                    // Existence is checked first, so a stale path produces only a warning instead
                    // of an exception. The final true lets a redeploy overwrite the earlier
                    // Icon.png.
                    if (System.IO.File.Exists(settings.Icon57x57))
                    {
                        System.IO.File.Copy(settings.Icon57x57, project_path + "Icon.png", true);
                    }
                    else
                    {
                        output.Text += "Warning: 57x57 iOS icon does not exist - " + settings.Icon57x57 + "\r\n";
                    }
                }
                else
                {
                    output.Text += "Warning: No 57x57 iOS icon supplied\r\n";
                }

                if (settings.Icon72x72 != null && settings.Icon72x72 != "")
                {
                    if (System.IO.File.Exists(settings.Icon72x72))
                    {
                        System.IO.File.Copy(settings.Icon72x72, project_path + "Icon-72.png", true);
                    }
                    else
                    {
                        output.Text += "Warning: 72x72 iOS icon does not exist - " + settings.Icon72x72 + "\r\n";
                    }
                }
                else
                {
                    output.Text += "Warning: No 72x72 iOS  icon supplied\r\n";
                }

                if (settings.Icon144x144 != null && settings.Icon144x144 != "")
                {
                    if (System.IO.File.Exists(settings.Icon144x144))
                    {
                        System.IO.File.Copy(settings.Icon144x144, project_path + "Icon-72@2x.png", true);
                    }
                    else
                    {
                        output.Text += "Warning: 144x144 iOS icon does not exist - " + settings.Icon144x144 + "\r\n";
                    }
                }
                else
                {
                    output.Text += "Warning: No 144x144 iOS icon supplied\r\n";
                }

                if (settings.Icon114x114 != null && settings.Icon114x114 != "")
                {
                    if (System.IO.File.Exists(settings.Icon114x114))
                    {
                        System.IO.File.Copy(settings.Icon114x114, project_path + "Icon@2x.png", true);
                    }
                    else
                    {
                        output.Text += "Warning: 114x114 iOS icon does not exist - " + settings.Icon114x114 + "\r\n";
                    }
                }
                else
                {
                    output.Text += "Warning: No 114x114 iOS icon supplied\r\n";
                }

                if (settings.Icon29x29 != null && settings.Icon29x29 != "")
                {
                    if (System.IO.File.Exists(settings.Icon29x29))
                    {
                        System.IO.File.Copy(settings.Icon29x29, project_path + "Icon-Small.png", true);
                    }
                    else
                    {
                        output.Text += "Warning: 29x29 iOS icon does not exist - " + settings.Icon29x29 + "\r\n";
                    }
                }
                else
                {
                    output.Text += "Warning: No 29x29 iOS icon supplied\r\n";
                }

                if (settings.Icon58x58 != null && settings.Icon58x58 != "")
                {
                    if (System.IO.File.Exists(settings.Icon58x58))
                    {
                        System.IO.File.Copy(settings.Icon58x58, project_path + "Icon-Small@2x.png", true);
                    }
                    else
                    {
                        output.Text += "Warning: 58x58 iOS icon does not exist - " + settings.Icon58x58 + "\r\n";
                    }
                }
                else
                {
                    output.Text += "Warning: No 58x58 iOS icon supplied\r\n";
                }

                if (settings.Icon50x50 != null && settings.Icon50x50 != "")
                {
                    if (System.IO.File.Exists(settings.Icon50x50))
                    {
                        System.IO.File.Copy(settings.Icon50x50, project_path + "Icon-Small-50.png", true);
                    }
                    else
                    {
                        output.Text += "Warning: 50x50 iOS icon does not exist - " + settings.Icon50x50 + "\r\n";
                    }
                }
                else
                {
                    output.Text += "Warning: No 50x50 iOS icon supplied\r\n";
                }

                if (settings.Icon100x100 != null && settings.Icon100x100 != "")
                {
                    if (System.IO.File.Exists(settings.Icon100x100))
                    {
                        System.IO.File.Copy(settings.Icon100x100, project_path + "Icon-Small-50@2x.png", true);
                    }
                    else
                    {
                        output.Text += "Warning: 100x100 iOS icon does not exist - " + settings.Icon100x100 + "\r\n";
                    }
                }
                else
                {
                    output.Text += "Warning: No 100x100 iOS icon supplied\r\n";
                }

                // Splash targets carry the ~iphone and ~ipad suffixes. The iOS assets block of the
                // .mkb lists the same four names whenever the matching setting is non-empty.
                if (settings.SplashiPhone != null && settings.SplashiPhone != "")
                {
                    if (System.IO.File.Exists(settings.SplashiPhone))
                    {
                        System.IO.File.Copy(settings.SplashiPhone, project_path + "Default~iphone.png", true);
                    }
                    else
                    {
                        output.Text += "Warning: iPhone splash screen does not exist - " + settings.SplashiPhone + "\r\n";
                    }
                }
                else
                {
                    output.Text += "Warning: No iPhone splash screen supplied\r\n";
                }

                if (settings.SplashiPhoneRetina != null && settings.SplashiPhoneRetina != "")
                {
                    if (System.IO.File.Exists(settings.SplashiPhoneRetina))
                    {
                        System.IO.File.Copy(settings.SplashiPhoneRetina, project_path + "Default@2x~iphone.png", true);
                    }
                    else
                    {
                        output.Text += "Warning: iPhone retina splash screen does not exist - " + settings.SplashiPhoneRetina + "\r\n";
                    }
                }
                else
                {
                    output.Text += "Warning: No iPhone retina splash screen supplied\r\n";
                }

                if (settings.SplashiPad != null && settings.SplashiPad != "")
                {
                    if (System.IO.File.Exists(settings.SplashiPad))
                    {
                        System.IO.File.Copy(settings.SplashiPad, project_path + "Default~ipad.png", true);
                    }
                    else
                    {
                        output.Text += "Warning: iPad splash screen does not exist - " + settings.SplashiPad + "\r\n";
                    }
                }
                else
                {
                    output.Text += "Warning: No iPad splash screen supplied\r\n";
                }

                if (settings.SplashiPadRetina != null && settings.SplashiPadRetina != "")
                {
                    if (System.IO.File.Exists(settings.SplashiPadRetina))
                    {
                        System.IO.File.Copy(settings.SplashiPadRetina, project_path + "Default@2x~ipad.png", true);
                    }
                    else
                    {
                        output.Text += "Warning: iPad retina splash screen does not exist - " + settings.SplashiPadRetina + "\r\n";
                    }
                }
                else
                {
                    output.Text += "Warning: No iPad retina splash screen supplied\r\n";
                }
            }

            // Android gets three icon sizes and one splash image. The splash is copied byte for
            // byte as Splash.jpg whatever its source format, and that is the name used by the .mkb
            // Android assets block and by SplashScreenFile in app.icf.
            if (android)
            {
                if (settings.AndIcon36x36 != null && settings.AndIcon36x36 != "")
                {
                    if (System.IO.File.Exists(settings.AndIcon36x36))
                    {
                        // The size is part of the target name: AndIcon36x36 becomes
                        // data/AndroidIcon_36x36.png, which the android-icon-ldpi line of the .mkb
                        // points at.
                        System.IO.File.Copy(settings.AndIcon36x36, project_path + "AndroidIcon_36x36.png", true);
                    }
                    else
                    {
                        output.Text += "Warning: 36x36 Android icon does not exist - " + settings.AndIcon36x36 + "\r\n";
                    }
                }
                else
                {
                    output.Text += "Warning: No 36x36 Android icon supplied\r\n";
                }

                if (settings.AndIcon48x48 != null && settings.AndIcon48x48 != "")
                {
                    if (System.IO.File.Exists(settings.AndIcon48x48))
                    {
                        System.IO.File.Copy(settings.AndIcon48x48, project_path + "AndroidIcon_48x48.png", true);
                    }
                    else
                    {
                        output.Text += "Warning: 48x48 Android icon does not exist - " + settings.AndIcon48x48 + "\r\n";
                    }
                }
                else
                {
                    output.Text += "Warning: No 48x48 Android icon supplied\r\n";
                }

                if (settings.AndIcon72x72 != null && settings.AndIcon72x72 != "")
                {
                    if (System.IO.File.Exists(settings.AndIcon72x72))
                    {
                        System.IO.File.Copy(settings.AndIcon72x72, project_path + "AndroidIcon_72x72.png", true);
                    }
                    else
                    {
                        output.Text += "Warning: 72x72 Android icon does not exist - " + settings.AndIcon72x72 + "\r\n";
                    }
                }
                else
                {
                    output.Text += "Warning: No 72x72 Android icon supplied\r\n";
                }

                if (settings.AndSplash != null && settings.AndSplash != "")
                {
                    if (System.IO.File.Exists(settings.AndSplash))
                    {
                        System.IO.File.Copy(settings.AndSplash, project_path + "Splash.jpg", true);
                    }
                    else
                    {
                        output.Text += "Warning: Android splash does not exist - " + settings.AndSplash + "\r\n";
                    }
                }
                else
                {
                    output.Text += "Warning: No Android splash screen supplied\r\n";
                }
            }
        }

        // Create AppEasy.xml
        public static bool CreateOptionsFile(ref TextBox output, Settings settings, List<Asset> assets)
        {
            // The text comes entirely from MyTools.CreateOptions. File.CreateText creates or
            // truncates data\AppEasy.xml, so each deployment replaces the previous options. Any
            // exception, including a missing data folder, is reported and turned into false.
            try
            {
                string file_path = settings.Location + "\\data\\AppEasy.xml";

                // Create the text to write
                String fileText = MyTools.CreateOptions(settings, 0, 10);

                // Write the string
                // The file is written through a StreamWriter, whose default encoding is UTF-8
                // without a BOM.
                System.IO.StreamWriter textFile = System.IO.File.CreateText(file_path);
                textFile.Write(fileText);
                textFile.Flush();
                textFile.Close();
            }
            catch (Exception ex)
            {
                output.Text += "Error: Could not deploy - " + ex.Message + "\r\n";
                return false;
            }
            return true;
        }

        // Create MKB
        public static bool CreateMKBFile(ref TextBox output, Settings settings, List<Asset> assets, bool ios, bool android, bool windows)
        {
            // The whole .mkb text is built in memory and written only at the end. An exception
            // while composing it, such as a null Version, therefore leaves any earlier .mkb
            // untouched.
            try
            {
                // Written to the project root and named after AppName. Deploy later opens the file
                // at this same path.
                string file_path = settings.Location + "\\" + settings.AppName + ".mkb";

                // Create the text to write
                String fileText = "";
                // Every line ends with \r\n and sections are separated by a blank line. Each
                // section's braces are opened and closed in separate appends, so they must be kept
                // paired when editing.
                fileText += "options\r\n";
                fileText += "{\r\n";
                // The module path is a fixed absolute folder, not taken from settings.
                fileText += "\tmodule_path=\"c:\\AppEasy\\Libs\"\r\n";
                fileText += "\tarm-fpu=vfp\r\n";
                fileText += "}\r\n\r\n";

                fileText += "defines\r\n";
                fileText += "{\r\n";
                fileText += "\tIW_GXFONT_TTF\r\n";
                fileText += "\tIW_REMOVE_DUPLICATES\r\n";
                fileText += "}\r\n\r\n";

                // The subprojects list is fixed and ignores the platform flags, so every listed
                // subproject is included even for a single-platform deployment.
                fileText += "subprojects\r\n";
                fileText += "{\r\n";
                fileText += "\tIwGameLib\r\n";
                fileText += "\tlua-vec\r\n";
                fileText += "\tiw2d\r\n";
                fileText += "\tiwgl\r\n";
                fileText += "\tiwgxfont\r\n";
                fileText += "\tiwresmanager\r\n";
                fileText += "\tiwhttp\r\n";
                fileText += "\ts3eWebView\r\n";
                fileText += "\tSoundEngine\r\n";
                fileText += "\tbox2d_library\r\n";
                fileText += "\ts3eFacebook\r\n";
                fileText += "\ts3eIOSAppStoreBilling\r\n";
                fileText += "\ts3eAndroidMarketBilling\r\n";
                fileText += "\tUserAgent\r\n";
                fileText += "}\r\n\r\n";

                fileText += "includepath\r\n";
                fileText += "{\r\n";
                fileText += "\tsource\r\n";
                fileText += "}\r\n\r\n";

                // Source files sit under (source) and every child asset under (data). The loop
                // writes one tab-indented name per child, so two children with the same name
                // produce duplicate lines.
                fileText += "files\r\n";
                fileText += "{\r\n";
                fileText += "\t[Source]\r\n";
                fileText += "\t(source)\r\n";
                fileText += "\t# Game\r\n";
                fileText += "\tGame.cpp\r\n";
                fileText += "\tGame.h\r\n";
                fileText += "\tMain.cpp\r\n";
                fileText += "\tMain.h\r\n\r\n";
                fileText += "\t[Data]\r\n";
                fileText += "\t(data)\r\n";

                // Add different assets
                foreach (Asset root in assets)
                {
                    foreach (Asset child in root.Children)
                    {
                        fileText += ("\t" + child.Name + "\r\n");
                    }
                }

                fileText += "}\r\n\r\n";

                // This block repeats the child names of the files section in the same order, so
                // the two loops must change together.
                fileText += "assets\r\n";
                fileText += "{\r\n";
                fileText += "\t(data)\r\n";

                foreach (Asset root in assets)
                {
                    foreach (Asset child in root.Children)
                    {
                        fileText += ("\t" + child.Name + "\r\n");
                    }
                }

                fileText += "}\r\n\r\n";

                // Write the ios pack
                if (ios)
                {
                    fileText += "assets\r\n";
                    fileText += "{\r\n";
                    fileText += "\t[\"iOS\"]\r\n";
                    fileText += "\t<include \"Default\">\r\n";
                    fileText += "\t(data)\r\n";

                    // A splash line is written whenever its setting is non-empty, whether or not
                    // CopyAssets found the file, so a missing source image still leaves its name
                    // listed here.
                    if (settings.SplashiPhone != null && settings.SplashiPhone != "")
                    {
                        fileText += "\t'Default~iphone.png'\r\n";
                    }

                    if (settings.SplashiPad != null && settings.SplashiPad != "")
                    {
                        fileText += "\t'Default~ipad.png'\r\n";
                    }

                    if (settings.SplashiPhoneRetina != null && settings.SplashiPhoneRetina != "")
                    {
                        fileText += "\t'Default@2x~iphone.png'\r\n";
                    }

                    if (settings.SplashiPadRetina != null && settings.SplashiPadRetina != "")
                    {
                        fileText += "\t'Default@2x~ipad.png'\r\n";
                    }

                    fileText += "}\r\n\r\n";
                }

                if (android)
                {
                    fileText += "assets\r\n";
                    fileText += "{\r\n";
                    fileText += "\t[\"Android\"]\r\n";
                    fileText += "\t<include \"Default\">\r\n";
                    fileText += "\t(data)\r\n";

                    if (settings.AndSplash != null && settings.AndSplash != "")
                    {
                        fileText += "\tSplash.jpg\r\n";
                    }

                    fileText += "}\r\n\r\n";
                }

                // Only the first two dot-separated parts of Version are used. "2.5.1" gives major
                // 2 and minor 5, "3" gives major 3 and minor 0, and "" splits into one empty part
                // and keeps the defaults 1 and 0. A null Version throws and is reported by the
                // catch.
                string[] splitter = settings.Version.Split('.');

                string major = "1"; string minor = "0";

                if (splitter[0] != null && splitter[0] != "") { major = splitter[0]; }
                if (splitter.Length > 1 && splitter[1] != null && splitter[1] != "") { minor = splitter[1]; }

                // The iOS deployment refers to the "iOS" asset group written above. Each icon line
                // is written only when its setting is non-empty, and it names the same data/ file
                // that CopyAssets copies to.
                if (ios)
                {
                    fileText += "deployments\r\n";
                    fileText += "{\r\n";
                    fileText += "\t[\"iOS\"]\r\n";
                    fileText += "\tassets=\"iOS\"\r\n";

                    if (settings.AppName != null && settings.AppName != "")
                    {
                        fileText += ("\tname='" + settings.AppName + "'\r\n");
                        fileText += ("\tcaption='" + settings.AppName + "'\r\n");
                    }

                    if (settings.DeveloperName != null && settings.DeveloperName != "")
                    {
                        fileText += ("\tmanufacturer='" + settings.DeveloperName + "'\r\n");
                        fileText += ("\tprovider='" + settings.DeveloperName + "'\r\n");
                    }

                    // Both version lines are always written, falling back to the defaults computed
                    // above.
                    fileText += ("\tversion-major='" + major + "'\r\n");
                    fileText += ("\tversion-minor='" + minor + "'\r\n");

                    if (settings.AppID_iOS != null && settings.AppID_iOS != "")
                    {
                        fileText += ("\tiphone-appid='" + settings.AppID_iOS + "'\r\n");
                    }

                    if (settings.SplashiPhone != null && settings.SplashiPhone != "")
                    {
                        fileText += ("\tiphone-splash='data/Default~iphone.png'\r\n");
                    }

                    if (settings.Icon57x57 != null && settings.Icon57x57 != "")
                    {
                        fileText += ("\tiphone-icon='data/Icon.png'\r\n");
                    }

                    if (settings.Icon72x72 != null && settings.Icon72x72 != "")
                    {
                        fileText += ("\tiphone-icon-ipad='data/Icon-72.png'\r\n");
                    }

                    if (settings.Icon114x114 != null && settings.Icon114x114 != "")
                    {
                        fileText += ("\tiphone-icon-high-res='data/Icon@2x.png'\r\n");
                    }

                    if (settings.Icon144x144 != null && settings.Icon144x144 != "")
                    {
                        fileText += ("\tiphone-icon-ipad-high-res='data/Icon-72@2x.png'\r\n");
                    }

                    if (settings.Icon29x29 != null && settings.Icon29x29 != "")
                    {
                        fileText += ("\tiphone-icon-settings='data/Icon-Small.png'\r\n");
                    }

                    if (settings.Icon58x58 != null && settings.Icon58x58 != "")
                    {
                        fileText += ("\tiphone-icon-settings-high-res='data/Icon-Small@2x.png'\r\n");
                    }

                    if (settings.Icon50x50 != null && settings.Icon50x50 != "")
                    {
                        fileText += ("\tiphone-icon-ipad-search='data/Icon-Small-50.png'\r\n");
                    }

                    if (settings.Icon100x100 != null && settings.Icon100x100 != "")
                    {
                        fileText += ("\tiphone-icon-ipad-search-high-res='data/Icon-Small-50@2x.png'\r\n");
                    }
                    fileText += "}\r\n\r\n";

                    // Distro profile
                    if (settings.DistroProfile != null && settings.DistroProfile != "")
                    {
                        fileText += "deployments\r\n";
                        fileText += "{\r\n";
                        fileText += "\t[\"iOS App Store\"]\r\n";
                        fileText += "\tassets=\"iOS\"\r\n";

                        if (settings.AppName != null && settings.AppName != "")
                        {
                            fileText += ("\tname='" + settings.AppName + "'\r\n");
                            fileText += ("\tcaption='" + settings.AppName + "'\r\n");
                        }

                        if (settings.DeveloperName != null && settings.DeveloperName != "")
                        {
                            fileText += ("\tmanufacturer='" + settings.DeveloperName + "'\r\n");
                            fileText += ("\tprovider='" + settings.DeveloperName + "'\r\n");
                        }

                        fileText += ("\tversion-major='" + major + "'\r\n");
                        fileText += ("\tversion-minor='" + minor + "'\r\n");

                        if (settings.AppID_iOS != null && settings.AppID_iOS != "")
                        {
                            fileText += ("\tiphone-appid='" + settings.AppID_iOS + "'\r\n");
                        }

                        if (settings.SplashiPhone != null && settings.SplashiPhone != "")
                        {
                            fileText += ("\tiphone-splash='data/Default~iphone.png'\r\n");
                        }

                        if (settings.Icon57x57 != null && settings.Icon57x57 != "")
                        {
                            fileText += ("\tiphone-icon='data/Icon.png'\r\n");
                        }

                        if (settings.Icon72x72 != null && settings.Icon72x72 != "")
                        {
                            fileText += ("\tiphone-icon-ipad='data/Icon-72.png'\r\n");
                        }

                        if (settings.Icon114x114 != null && settings.Icon114x114 != "")
                        {
                            fileText += ("\tiphone-icon-high-res='data/Icon@2x.png'\r\n");
                        }

                        if (settings.Icon144x144 != null && settings.Icon144x144 != "")
                        {
                            fileText += ("\tiphone-icon-ipad-high-res='data/Icon-72@2x.png'\r\n");
                        }

                        if (settings.Icon29x29 != null && settings.Icon29x29 != "")
                        {
                            fileText += ("\tiphone-icon-settings='data/Icon-Small.png'\r\n");
                        }

                        if (settings.Icon58x58 != null && settings.Icon58x58 != "")
                        {
                            fileText += ("\tiphone-icon-settings-high-res='data/Icon-Small@2x.png'\r\n");
                        }

                        if (settings.Icon50x50 != null && settings.Icon50x50 != "")
                        {
                            fileText += ("\tiphone-icon-ipad-search='data/Icon-Small-50.png'\r\n");
                        }

                        if (settings.Icon100x100 != null && settings.Icon100x100 != "")
                        {
                            fileText += ("\tiphone-icon-ipad-search-high-res='data/Icon-Small-50@2x.png'\r\n");
                        }

                        fileText += ("\tiphone-sign-for-distribution='1'\r\n");
                        fileText += ("\tiphone-provisioning-profile='" + settings.DistroProfile + "'\r\n");

                        fileText += "}\r\n\r\n";
                    }
                }

                // The Android block follows the iOS pattern and adds the package name and keystore
                // fields. AndIcon48x48 feeds both android-icon and android-icon-mdpi.
                if (android)
                {
                    fileText += "deployments\r\n";
                    fileText += "{\r\n";
                    fileText += "\t[\"Android\"]\r\n";
                    fileText += "\tassets=\"Android\"\r\n";

                    if (settings.AppName != null && settings.AppName != "")
                    {
                        fileText += ("\tname='" + settings.AppName + "'\r\n");
                        fileText += ("\tcaption='" + settings.AppName + "'\r\n");
                    }

                    if (settings.DeveloperName != null && settings.DeveloperName != "")
                    {
                        fileText += ("\tmanufacturer='" + settings.DeveloperName + "'\r\n");
                        fileText += ("\tprovider='" + settings.DeveloperName + "'\r\n");
                    }

                    // android-pkgname is written only when PackageName is set; other fields do not
                    // depend on it.
                    if (settings.PackageName != null && settings.PackageName != "")
                    {
                        fileText += ("\tandroid-pkgname='" + settings.PackageName + "'\r\n");
                    }


                    fileText += ("\tversion-major='" + major + "'\r\n");
                    fileText += ("\tversion-minor='" + minor + "'\r\n");

                    if (settings.AndIcon48x48 != null && settings.AndIcon48x48 != "")
                    {
                        fileText += ("\tandroid-icon='data/AndroidIcon_48x48.png'\r\n");
                    }

                    if (settings.AndIcon72x72 != null && settings.AndIcon72x72 != "")
                    {
                        fileText += ("\tandroid-icon-hdpi='data/AndroidIcon_72x72.png'\r\n");
                    }

                    if (settings.AndIcon36x36 != null && settings.AndIcon36x36 != "")
                    {
                        fileText += ("\tandroid-icon-ldpi='data/AndroidIcon_36x36.png'\r\n");
                    }

                    if (settings.AndIcon48x48 != null && settings.AndIcon48x48 != "")
                    {
                        fileText += ("\tandroid-icon-mdpi='data/AndroidIcon_48x48.png'\r\n");
                    }

                    // Optional keystore info
                    if (settings.AndKeystoreAlias != null && settings.AndKeystoreAlias != "")
                    {
                        fileText += ("\tandroid-aliasname='" + settings.AndKeystoreAlias + "'\r\n");
                    }

                    // The single AndKeystorePassword value is written as both android-keypass and
                    // android-storepass.
                    if (settings.AndKeystorePassword != null && settings.AndKeystorePassword != "")
                    {
                        fileText += ("\tandroid-keypass='" + settings.AndKeystorePassword + "'\r\n");
                    }

                    if (settings.AndKeystore != null && settings.AndKeystore != "")
                    {
                        fileText += ("\tandroid-keystore='" + settings.AndKeystore + "'\r\n");
                    }

                    if (settings.AndKeystorePassword != null && settings.AndKeystorePassword != "")
                    {
                        fileText += ("\tandroid-storepass='" + settings.AndKeystorePassword + "'\r\n");
                    }

                    fileText += "}\r\n\r\n";
                }

                

                // Write the string
                System.IO.StreamWriter textFile = System.IO.File.CreateText(file_path);
                // File.CreateText, just above, creates or truncates the file, so a redeploy fully
                // replaces the previous .mkb.
                textFile.Write(fileText);
                textFile.Flush();
                textFile.Close();
            }
            catch (Exception ex)
            {
                output.Text += "Error: Could not deploy - " + ex.Message + "\r\n";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes data/app.icf as UTF-8 bytes. It holds an [S3E] section with memory, window,
        /// orientation and per-platform display lines, followed by [SOUND], [GX] and [GXFONT]
        /// sections. Numeric settings arrive as strings and go through long.Parse, so null or text
        /// that is not a whole number throws and is reported as a deployment error.
        /// </summary>
        public static bool CreateAppICF(ref TextBox output, Settings settings, List<Asset> assets, bool ios, bool android, bool windows)
        {
            try
            {
                // Create the text to write
                String fileText = "[S3E]\r\n";

                // MemSize is clamped to at least 1 and then multiplied by 1048576. "8" writes
                // MemSize=8388608, while "0" or "-3" become 1 and write 1048576.
                long memSize = long.Parse(settings.MemSize);
                if (memSize < 1)
                {
                    memSize = 1;
                }

                memSize *= 1048576;
                fileText += ("MemSize=" + memSize.ToString() + "\r\n");

                // Window lines are written only when windows is set, wrapped between {OS=Windows}
                // and the closing {}.
                if (windows)
                {
                    fileText += "{OS=Windows}\r\n";
                    fileText += ("WinTitle=\"" + settings.AppName + "\"\r\n");
                    fileText += "WinResizable=\"1\"\r\n";

                    // WindowSize is split on commas. "800,600" gives WinWidth=800 and
                    // WinHeight=600, a single value such as "640" is used for both, and any parts
                    // after the second are ignored. The parts are copied as text, so spaces around
                    // a comma are kept.
                    string[] dimensions = settings.WindowSize.Split(',');

                    if (dimensions.Length == 0)
                    {
                        fileText += "WinWidth=1024\r\n";
                        fileText += "WinHeight=768\r\n";
                    }
                    else if (dimensions.Length == 1)
                    {
                        fileText += ("WinWidth=" + dimensions[0] + "\r\n");
                        fileText += ("WinHeight=" + dimensions[0] + "\r\n");
                    }
                    else
                    {
                        fileText += ("WinWidth=" + dimensions[0] + "\r\n");
                        fileText += ("WinHeight=" + dimensions[1] + "\r\n");
                    }

                    if (settings.FullScreen)
                    {
                        fileText += "WinFullScreen=\"1\"\r\n";
                    }
                    else
                    {
                        fileText += "WinFullScreen=\"0\"\r\n";
                    }

                    fileText += "{}\r\n";
                }

                // Orientation 1 fixes portrait and 2 fixes landscape. Any other value writes no
                // DispFixRot line.
                if (settings.DeviceOrientation == 1)     // Portrait
                {
                    fileText += "DispFixRot=\"FixedPortrait\"\r\n";
                }
                else if (settings.DeviceOrientation == 2)  // Landscape
                {
                    fileText += "DispFixRot=\"FixedLandscape\"\r\n";
                }

                // The iOS lines set a scale factor of 100 first, then 200 inside a {ID=IPHONE ...}
                // block for each of the two listed device ids.
                if (ios)
                {
                    fileText += "IOSDispScaleFactor=100\r\n";
                    fileText += "{ID=IPHONE \"iPhone4,1\"}\r\n";
                    fileText += "IOSDispScaleFactor=200\r\n";
                    fileText += "{}\r\n";
                    fileText += "{ID=IPHONE \"iPhone3,1\"}\r\n";
                    fileText += "IOSDispScaleFactor=200\r\n";
                    fileText += "{}\r\n";
                }

                // The Android lines always name Splash.jpg with a background of 255 for each of R,
                // G and B, even when no Android splash was supplied. The width and height come
                // straight from settings.
                if (android)
                {
                    fileText += "{OS=ANDROID}\r\n";

                    fileText += "SplashScreenFile=\"Splash.jpg\"\r\n";
                    fileText += "SplashScreenBkR=255\r\n";
                    fileText += "SplashScreenBkG=255\r\n";
                    fileText += "SplashScreenBkB=255\r\n";
                    fileText += ("SplashScreenWidth=" + settings.AndSplashWidth.ToString() + "\r\n");
                    fileText += ("SplashScreenHeight=" + settings.AndSplashHeight.ToString() + "\r\n");
                    fileText += "{ }\r\n";
                }

                // The channel count is fixed at 16 and not taken from settings.
                fileText += "[SOUND]\r\n";
                fileText += "MaxChannels=16\r\n";

                fileText += "[GX]\r\n";
                // Rasterisation and CacheTextureMaxSize are written as given, without parsing or
                // range checks.
                fileText += ("Rasterisation=" + settings.Rasterisation + "\r\n");

                // DataCacheSize and VertCacheSize are each clamped to at least 1 and then
                // multiplied by 1024, so "64" writes 65536.
                long dataCacheSize = long.Parse(settings.DataCacheSize);
                if (dataCacheSize < 1)
                {
                    dataCacheSize = 1;
                }
                dataCacheSize *= 1024;
                fileText += ("DataCacheSize=" + dataCacheSize.ToString() + "\r\n");

                long vertCacheSize = long.Parse(settings.VertCacheSize);
                if (vertCacheSize < 1)
                {
                    vertCacheSize = 1;
                }
                vertCacheSize *= 1024;
                fileText += ("VertCacheSize=" + vertCacheSize.ToString() + "\r\n");

                // UnIndexedStreamMax parses VertCacheSize again without the lower clamp,
                // multiplies it by 512 and caps it at 65535. "100" gives 51200, "200" gives 102400
                // and is capped to 65535, and "0" gives 0.
                vertCacheSize = long.Parse(settings.VertCacheSize);
                vertCacheSize *= 512;
                if(vertCacheSize > 65535) { vertCacheSize = 65535; }
                fileText += ("UnIndexedStreamMax=" + vertCacheSize.ToString() + "\r\n");

                fileText += "[GXFONT]\r\n";
                fileText += ("CacheTextureMaxSize=" + settings.CacheTextureMaxSize + "\r\n");

                // Write the string
                byte[] bytes = new System.Text.UTF8Encoding().GetBytes(fileText);
                // GetBytes returns the text without a byte order mark. File.Create replaces any
                // existing app.icf and throws if the data folder does not exist.
                System.IO.FileStream icf = System.IO.File.Create(settings.Location + "/data/app.icf");
                icf.Write(bytes, 0, bytes.Length);
                icf.Flush();
                icf.Close();

                
            }
            catch (Exception ex)
            {
                output.Text += "Error: Could not deploy - " + ex.Message + "\r\n";
                return false;
            }
            return true;
        }
    }
}
