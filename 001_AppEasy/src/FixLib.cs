using System;
using System.IO;
using System.Text;
using System.Windows.Controls;

namespace AppEasy
{
    // relinks a native library from the engine library's old name to its new one
    public class FixLib
    {
        private static string OldLibName = "libappeasy.so";

        public void Fix(string lib_file, string newLibName, ref TextBox output)
        {
            byte[] data = File.ReadAllBytes(lib_file);
            byte[] old_name = Encoding.UTF8.GetBytes(OldLibName + "\0");

            // a library that does not hold the old name is left as it is
            if (data.AsSpan().IndexOf(old_name) < 0) return;

            byte[] name = Encoding.UTF8.GetBytes(newLibName);
            if (name.Length > OldLibName.Length)
            {
                output.Text += "Error: Android - " + newLibName + " is longer than " + OldLibName + ", could not relink " + lib_file + "\r\n";
                return;
            }

            // the new name is written over each old one, NULs fill the rest
            byte[] new_name = new byte[old_name.Length];
            name.CopyTo(new_name, 0);
            int start = 0;
            int found;
            while ((found = data.AsSpan(start).IndexOf(old_name)) >= 0)
            {
                start += found;
                new_name.CopyTo(data, start);
                start += old_name.Length;
            }
            File.WriteAllBytes(lib_file, data);
            output.Text += "Info: Android - Relinked " + lib_file + " to " + newLibName + "\r\n";
        }
    }
}
