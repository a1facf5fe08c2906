/*
 * Static helpers for a build tool. They unpack the bundled tools archive into a fixed folder on
 * drive C and create a test Android keystore with keytool. They also extract zip archives and
 * build the ICF configuration text and debug options XML. The RemoveFiles list is the shared
 * state: ExtractZipFile and AddTempFile add to it, and DeleteTempFiles or ResetTempFiles empty it.
 * Setup treats an existing EULA.txt in ToolsFolder as proof that the tools were already unpacked
 * and then skips extraction.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Windows;
using System.Windows.Controls;

// SharpZipLib - available from here: http://www.icsharpcode.net/OpenSource/SharpZipLib/
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

namespace AppEasy
{
	public static class MyTools
	{
		//Constants
		static public string ToolsDrive = "c:";
		/// <summary>
		/// These paths are built once, when the static fields are first initialised, so assigning
		/// ToolsDrive later does not change them.
		/// </summary>
		static public string ToolsFolder = ToolsDrive + "\\AppEasy\\";
		static public string AndroidToolsFolder = ToolsFolder + "android\\";
		static public string MarmaladeToolsFolder = ToolsFolder + "marmalade\\";
		static public string PythonToolsFolder = MarmaladeToolsFolder + "python\\";
		/// <summary>
		/// Both ExtractZipFile overloads append every file they write here, including the files
		/// Setup unpacks. A later DeleteTempFiles deletes whatever is listed.
		/// </summary>
		static public List<string> RemoveFiles = new List<string>();

		static public void Pause(int ms)
		{
			System.Threading.Thread.Sleep(ms);
		}
		
		/// <summary>
		/// Duplicate or already deleted entries are harmless because each path is checked before
		/// deletion. If a delete throws, Clear is never reached and the list keeps all its entries.
		/// </summary>
		static public void DeleteTempFiles(ref TextBox output, Settings settings)
		{
			foreach(String file in RemoveFiles)
			{
				if(File.Exists(file))
				{
					File.Delete(file);
				}
			}
			RemoveFiles.Clear();
		}
		
		
		static public void AddTempFile(String file)
		{
			RemoveFiles.Add(file);
		}
		static public void ResetTempFiles()
		{
			RemoveFiles.Clear();
		}
		
		static public bool Setup(ref TextBox output)
		{
			if(File.Exists(ToolsFolder + "EULA.txt"))
			{
				output.Text += "Info: AppEasy tools already exist\r\n";
				return true;
			}
			
			Directory.CreateDirectory(ToolsFolder);
			
			// Entries are written relative to the drive root, so an archive entry such as
			// AppEasy/EULA.txt lands on the marker path that the check above looks for.
			System.Windows.Resources.StreamResourceInfo sr = System.Windows.Application.GetResourceStream(new Uri("AppEasy.zip", UriKind.Relative));
			ExtractZipFile(sr.Stream, null, ToolsDrive+"\\");
			sr.Stream.Close();
			
			output.Text += "Info: AppEasy folder created at " + ToolsFolder + ". Please check this folder for examples and documentation\r\n";
			
			return true;
		}

		/// <summary>
		/// The keystore is generated only when none exists, so an existing keystore is never
		/// regenerated.
		/// </summary>
		static public bool SetupAndroid(ref TextBox output, Settings settings)
		{
			//Generate temporary test signing keystore. This will later be overwritten by the users keystore.
			if(!File.Exists(ToolsFolder+"test.keystore"))
			{
				try
				{
					ProcessStartInfo startInfo = new ProcessStartInfo();
					startInfo.FileName = "keytool.exe";
					// Only the file name is given and shell execution is off, so keytool.exe must
					// be found through the system search path. If it is not found, Process.Start
					// throws and the catch below reports the error.
					startInfo.Arguments = "-genkey -alias test -keyalg RSA -keysize 2048 -dname \"CN=www.test.com, O=Default, C=US\" -keypass testtest -validity 10000 -keystore " + ToolsFolder + "test.keystore -storepass testtest -v";
					startInfo.RedirectStandardError = true;
					startInfo.RedirectStandardOutput = true;
					startInfo.UseShellExecute = false;

					Process process = Process.Start(startInfo);
					// Both pipes are read while keytool runs, standard error on another thread, so
					// neither fills and blocks it before exiting.
					Task<string> error = process.StandardError.ReadToEndAsync();
					string text = process.StandardOutput.ReadToEnd();
					process.WaitForExit();
					// A non-zero exit reports keytool's standard error text. On success, its
					// standard output is appended to the log.
					if(process.ExitCode != 0)
					{
						output.Text += "Error: Android - Could not generate temporary keystore - " + error.Result + "\r\n";
						return false;
					}
					output.Text += text;
				}
				catch(Exception exception)
				{
					output.Text += "Error: Android  - Could not generate temporary keystore - " + exception.Message + "\r\n";
					return false;
				}
			}

			return true;
		}

		static public bool SetupiOS(ref TextBox output, Settings settings)
		{
			return true;
		}

		/// <summary>
		/// The base folder gets a trailing separator so that a sibling such as c:\outer does not
		/// pass as inside c:\out. For example, outFolder c:\out\ with entry ../x.txt resolves to
		/// c:\x.txt, which fails the prefix test. An empty or null outFolder means the current
		/// directory.
		/// </summary>
		private static bool IsInsideFolder(string outFolder, string path)
		{
			string baseFull = Path.GetFullPath(String.IsNullOrEmpty(outFolder) ? "." : outFolder);
			if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				baseFull += Path.DirectorySeparatorChar;
			}
			return Path.GetFullPath(path).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
		}
		
		/// <summary>
		/// The file is opened here, and ownership passes to the ZipFile once it is constructed.
		/// Directory entries and entries that would escape outFolder are skipped. Every other entry
		/// is written to outFolder plus its stored name, so outFolder should end with a separator.
		/// </summary>
		static public void ExtractZipFile(string archiveFilenameIn, string password, string outFolder)
		{

			ZipFile zf = null;
			FileStream fs = null;
			try 
			{
			fs = File.OpenRead(archiveFilenameIn);
			zf = new ZipFile(fs);
            if (!String.IsNullOrEmpty(password)) 
			{
                zf.Password = password;
                // AES encrypted entries are handled automatically
            }
            foreach (ZipEntry zipEntry in zf) 
			{

                if (!zipEntry.IsFile) 
				{
                    continue;           // Ignore directories
                }
                String entryFileName = zipEntry.Name;
				byte[] buffer = new byte[4096];     // 4K is optimum
                Stream zipStream = zf.GetInputStream(zipEntry);

                // Manipulate the output filename here as desired.
                String fullZipToPath = outFolder + entryFileName;
                // Rooted entry names would ignore outFolder entirely, so they are rejected before
                // the containment check runs.
                if (Path.IsPathRooted(entryFileName) || !IsInsideFolder(outFolder, fullZipToPath))
                {
                    continue;           // Skip entries that resolve outside the output folder
                }
                string directoryName = Path.GetDirectoryName(fullZipToPath);


				if (!String.IsNullOrEmpty(directoryName))
				{
					Directory.CreateDirectory(directoryName);
				}
				// The path is recorded before the file is created, so a file whose write fails
				// partway is still listed for deletion.
				RemoveFiles.Add(fullZipToPath);
				using (FileStream streamWriter = File.Create(fullZipToPath)) 
				{
				StreamUtils.Copy(zipStream, streamWriter, buffer);
				}
			}
			}
            finally 
			{
            if (zf != null) 
			{
				// Setting IsStreamOwner makes Close also close the underlying FileStream.
				zf.IsStreamOwner = true;
				zf.Close();
			}
			// the file is not an archive that ZipFile could open, so its stream is closed here
			else if (fs != null) fs.Close();
			}
		}


		/// <summary>
		/// This overload closes the caller's stream when it finishes, because IsStreamOwner is set
		/// before Close. Apart from that, it behaves like the file path overload.
		/// </summary>
		static public void ExtractZipFile(Stream file_stream, string password, string outFolder)
		{
			ZipFile zf = null;
			try 
			{
			zf = new ZipFile(file_stream);
            if (!String.IsNullOrEmpty(password)) 
			{
                zf.Password = password;
                // AES encrypted entries are handled automatically
            }
            foreach (ZipEntry zipEntry in zf) 
			{

                if (!zipEntry.IsFile) 
				{
                    continue;           // Ignore directories
                }
                String entryFileName = zipEntry.Name;
				byte[] buffer = new byte[4096];     // 4K is optimum
                Stream zipStream = zf.GetInputStream(zipEntry);

                // Manipulate the output filename here as desired.
                String fullZipToPath = outFolder + entryFileName;
                if (Path.IsPathRooted(entryFileName) || !IsInsideFolder(outFolder, fullZipToPath))
                {
                    continue;           // Skip entries that resolve outside the output folder
                }
	            string directoryName = Path.GetDirectoryName(fullZipToPath);
				if (directoryName.Length > 0)
				{
					Directory.CreateDirectory(directoryName);
				}
				RemoveFiles.Add(fullZipToPath);
				using (FileStream streamWriter = File.Create(fullZipToPath)) 
				{
				StreamUtils.Copy(zipStream, streamWriter, buffer);
				}
			}
			}
            finally 
			{
            if (zf != null) 
			{
				zf.IsStreamOwner = true;
				zf.Close();
			}
			}
		}

		
		/// <summary>
		/// Files in a folder are added before its subfolders are recursed into. SharpZipLib's
		/// ZipFile.Add needs the caller to have called BeginUpdate, and the additions only reach
		/// the archive after CommitUpdate.
		/// </summary>
		static public void CompressFolder(ZipFile zf, string path)
		{
		IEnumerable<string> dirs = Directory.EnumerateDirectories(path);
	
		IEnumerable<string> files = Directory.EnumerateFiles(path);
	
		foreach (string file in files)
		{
			zf.Add(file);
        }
	
    foreach (string dir in dirs) 
	{	
        CompressFolder(zf, dir);
    }
}
		
		
		

		/// <summary>
		/// Any parse or format failure is caught. The error is logged to output and the method
		/// returns null instead of partial text.
		/// </summary>
		static public string CreateAppICF(ref TextBox output, Settings settings, List<Asset> assets)
		{
			string icf;
			try
			{
				icf = "[S3E]\r\n";

				// MemSize is in megabytes. For example, "16" becomes 16777216 bytes, and values
				// below 1 are raised to 1 MB. Non-numeric text throws a FormatException, which
				// leads to the null return.
				long size = long.Parse(settings.MemSize);
				if(size < 1) size = 1;
				size *= 1024 * 1024;
				icf += "MemSize=" + size.ToString() + "\r\n";

				//Kludge to allow portrait/landscape config in icf
				if(settings.DeviceOrientation == 1)
				{
					icf += "DispFixRot=\"FixedPortrait\"\r\n";
				}
				else if (settings.DeviceOrientation == 2)
				{
					icf += "DispFixRot=\"FixedLandscape\"\r\n";
				}

				//Android settings
				icf += "{OS=ANDROID}\r\n";
				icf += "SplashScreenFile=\"Splash.jpg\"\r\n";
				icf += "SplashScreenBkR=255\r\n";
				icf += "SplashScreenBkG=255\r\n";
				icf += "SplashScreenBkB=255\r\n";
				icf += "SplashScreenWidth=" + settings.AndSplashWidth.ToString() + "\r\n";
				icf += "SplashScreenHeight=" + settings.AndSplashHeight.ToString() + "\r\n";

				icf += "{ }\r\n";

				//SOUND section
				icf += "[SOUND]\r\n";
				icf += "MaxChannels=16\r\n";

				//GX section
				icf += "[GX]\r\n";
				icf += "Rasterisation=" + settings.Rasterisation + "\r\n";

				// DataCacheSize is in kilobytes, so "64" becomes 65536.
				size = long.Parse(settings.DataCacheSize);
				if(size < 1) size = 1;
				size *= 1024;
				icf += "DataCacheSize=" + size.ToString() + "\r\n";
				
				long vertcachesize = long.Parse(settings.VertCacheSize);
				if(vertcachesize < 1) vertcachesize = 1;
				vertcachesize *= 1024;
				icf += "VertCacheSize=" + vertcachesize.ToString() + "\r\n";
				
				// VertCacheSize is re-parsed without the minimum of 1. For example, "200" gives
				// 102400, which is capped at 65535, while "0" gives 0.
				vertcachesize = long.Parse(settings.VertCacheSize);
				vertcachesize *= 512;
				if(vertcachesize > 65535)vertcachesize = 65535;
				icf += "UnIndexedStreamMax=" + vertcachesize.ToString() + "\r\n";

				
				//GXFONT section
				icf += "[GXFONT]\r\n";
				icf += "CacheTextureMaxSize=" + settings.CacheTextureMaxSize + "\r\n";


				//Run scale settings
				icf += "[S3E]\r\n";
				icf += "IOSDispScaleFactor=100\r\n";
				icf += "{ID=IPHONE \"iPhone4,1\"}\r\n";
				icf += "[S3E]\r\n";
				icf += "IOSDispScaleFactor=200\r\n";
				icf += "{ID=IPHONE \"iPhone3,1\"}\r\n";
				icf += "[S3E]\r\n";
				icf += "IOSDispScaleFactor=200\r\n";
				icf += "{}\r\n";
			}
			catch (Exception exception)
			{
				output.Text += "Error: Could not deploy - " + exception.Message + "\r\n";
				return null;
			}
			return icf;
		}
		

		/// <summary>
		/// The setting is clamped to the given range. For example, DebugInfo 5 with range 0 to 3
		/// gives 3. If min_debug exceeds max_debug, max_debug wins because it is applied second.
		/// </summary>
		static public string CreateOptions(Settings settings, int min_debug, int max_debug)
		{
			int debuglevel = settings.DebugInfo;

			if(debuglevel < min_debug) debuglevel = min_debug;
			if(debuglevel > max_debug) debuglevel = max_debug;

			string options = "<xml><Debug Level=\"" + debuglevel.ToString() + "\" />\n";
			options += "</xml>";
			return options;
		}
	}
}
