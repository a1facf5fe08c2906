using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace AppleWizard
{
    /// <summary>
    /// Shared static state: the temp-file list and the tool folder paths used across the wizard.
    /// </summary>
    public static class MyTools
    {
        /// Thread wait.
        /// This function is called to wait for a certain period.
        public static void Pause(int ms)
        {
            Thread.Sleep(ms);
        }

        /// Delete temp files.
        /// This function is called to delete every file in the temp file list that exists, then clear the list.
        public static void DeleteTempFiles()
        {
            // Entries whose files are already gone are skipped. If a delete throws, Clear is never
            // reached and the list keeps every entry.
            foreach (string file in RemoveFiles)
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
            RemoveFiles.Clear();
        }
        
        /// Add temp file to delete.
        /// This function is called to add a temp file to the list to remove on shutdown.
        public static void AddTempFile(string file)
        {
            // Duplicates are kept. DeleteTempFiles tolerates them because a second pass finds the
            // file already gone.
            RemoveFiles.Add(file);
        }

        /// Reset temp files.
        /// This function is called to clear the list of temp files without deleting them.
        public static void ResetTempFiles()
        {
            RemoveFiles.Clear();
        }

        // file system
        public static string ToolsDrive = "c:";
        /// <summary>
        /// These paths are built once, when the type is initialised, so assigning ToolsDrive later
        /// does not update them. Each path ends in a backslash so callers can append file names
        /// directly, e.g. "c:\AppEasy\android\".
        /// </summary>
        public static string ToolsFolder = ToolsDrive + "\\AppEasy\\";
        public static string AndroidToolsFolder = ToolsFolder + "android\\";
        public static string MarmaladeToolsFolder = ToolsFolder + "marmalade\\";
        public static string PythonToolsFolder = MarmaladeToolsFolder + "python\\";
        // list of files to remove on terminate
        public static List<string> RemoveFiles = new List<string>();

    }
}
