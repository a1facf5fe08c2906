/*
 * Runs a step-by-step wizard for setting up iOS code signing. Most buttons open a developer portal
 * page in the default browser through OpenURL, and two buttons do local file work.
 * CreateCertificateRequest_Click writes an OpenSSL config into the tools folder and runs
 * openssl.exe to produce a CSR and a private key, then copies that key as the distribution key.
 * CopyCertificates_Click later copies the two .cer files, downloaded into the tools folder, into
 * the certificates folder of the install that S3E_DIR points to. Each help icon opens its own
 * modal help window, and unloading the main window closes every open window.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AppleWizard
{
    public partial class MainWindow : Window
    {
        Step1Help  Help1 = new Step1Help();

        public MainWindow()
        {
            InitializeComponent();
            // close any popup windows if the main app is closed
            Unloaded += new RoutedEventHandler(MainWindow_Unloaded);
        }

        /// <summary>
        /// Closes every window the application has registered, including this one and any help
        /// dialogs that are still open.
        /// </summary>
        void MainWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // this will cause us to close if any popup windows are open
            foreach (Window win in Application.Current.Windows)
            {
                win.Close();
            }
        }

        /// <summary>
        /// Open a URL in the default viewer.
        /// </summary>
        private void OpenURL(string url)
        {
            // UseShellExecute lets the shell pick the default handler for the URL. Any failure to
            // launch is swallowed, so the click does nothing and shows no message.
            try
            {
                ProcessStartInfo sInfo = new ProcessStartInfo();
                sInfo.FileName = url;
                sInfo.UseShellExecute = true;
                Process.Start(sInfo);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Open the Apple developer registration page.
        /// </summary>
        private void CreateDeveloperAccount_Click(object sender, RoutedEventArgs e)
        {
            OpenURL("https://developer.apple.com/programs/register/");
        }

        /// <summary>
        /// Generate a Certificate signing request.
        /// </summary>
        private void CreateCertificateRequest_Click(object sender, RoutedEventArgs e)
        {
            // The name is checked before the email, so when both are empty only the name error
            // shows. Text made only of spaces passes both checks.
            if (DeveloperName.Text == null || DeveloperName.Text == "")
            {
                SigningRequestProgress.Text = "Error: Please specify a name";
                return;
            }
            if (DeveloperEmail.Text == null || DeveloperEmail.Text == "")
            {
                SigningRequestProgress.Text = "Error: Please specify an email address";
                return;
            }

            // The key is written under the fixed tools folder from MyTools, not under the S3E_DIR
            // location that CopyCertificates_Click resolves.
            string deploytools_directory = MyTools.MarmaladeToolsFolder + "deploy\\plugins\\iphone\\certificates\\";

            SigningRequestProgress.Text = "Creating certificate signing request, please wait....";

            string request_file = "[ req ]\n";
            request_file += "default_bits = 2048\n";
            request_file += "default_keyfile = developer_identity.key\n";
            request_file += "distinguished_name = req_distinguished_name\n";
            request_file += "prompt=no\n";
            request_file += "[ req_distinguished_name ]\n";
            request_file += "commonName = " + DeveloperName.Text + "\n";
            request_file += "emailAddress = " + DeveloperEmail.Text + "\n";

            try
            {
                // create the request file required by openssl
                FileStream fs = File.Create(MyTools.ToolsFolder + "request.cfg");
                // GetBytes returns only the encoded text, without the preamble that the true flag
                // enables, so request.cfg starts with no byte order mark.
                byte[] info = new UTF8Encoding(true).GetBytes(request_file);
                fs.Write(info, 0, info.Length);
                fs.Flush();
                fs.Close();
            }
            catch (Exception ex)
            {
                SigningRequestProgress.Text = "Error: Could not create certificate signing request - " + ex.Message;
                return;
            }

            // Execute the openssl process
            try
            {
                // No folder is given for openssl.exe, so it has to be found through the normal
                // process search path; otherwise Process.Start throws and the catch below reports
                // it.
                ProcessStartInfo ssi = new ProcessStartInfo();
                ssi.CreateNoWindow = true;
                ssi.FileName = "openssl.exe";
                // -newkey rsa:2048 creates a fresh key and -nodes leaves it unencrypted. -out
                // writes the CSR into the tools folder, and -keyout writes the key into the deploy
                // certificates folder, replacing any earlier key there.
                ssi.Arguments = "req -new -nodes -newkey rsa:2048 -out \"" + MyTools.ToolsFolder + "signingrequest.csr\" -keyout \"" + deploytools_directory + "developer_identity.key\" -config \"" + MyTools.ToolsFolder + "request.cfg\"";
                // Redirecting the streams requires UseShellExecute to be false, and CreateNoWindow
                // keeps a console from flashing up.
                ssi.RedirectStandardError = true;
                ssi.RedirectStandardOutput = true;
                ssi.UseShellExecute = false;
                using (Process proc = Process.Start(ssi))
                {
                    // Both pipes are read while openssl runs, so neither fills and blocks it.
                    Task<string> error = proc.StandardError.ReadToEndAsync();
                    // Standard output is read to the end and discarded. This call returns only
                    // once openssl closes the pipe.
                    proc.StandardOutput.ReadToEnd();
                    // WaitForExit comes after both reads, so the exit code is final and the stderr
                    // task has its full text.
                    proc.WaitForExit();
                    // a failed run writes no new key, so an older one must not be copied below
                    if (proc.ExitCode != 0)
                    {
                        // error.Result is the full stderr text, which openssl uses for its
                        // diagnostics, so the message shows why the run failed.
                        SigningRequestProgress.Text = "Error: Could not create certificate signing request - " + error.Result;
                        return;
                    }
                }

                // copy the private key for the distro as well
                File.Copy(deploytools_directory + "developer_identity.key", deploytools_directory + "distribution_identity.key", true);
            }
            catch (Exception ex)
            {
                SigningRequestProgress.Text = "Error: Could not create certificate signing request - " + ex.Message;
                return;
            }

            // The message gives the CSR path so the user can find the file to upload in the next
            // step.
            SigningRequestProgress.Text = "Apple iOS certificate signing request file created at - " + MyTools.ToolsFolder + "signingrequest.csr";
        }

        /// <summary>
        /// Submit the developer certificate request.
        /// </summary>
        private void SubmitDeveloperRequest_Click(object sender, RoutedEventArgs e)
        {
            OpenURL("https://developer.apple.com/ios/manage/certificates/team/index.action");
        }

        /// <summary>
        /// Submit the distribution certificate request.
        /// </summary>
        private void SubmitDistributionRequest_Click(object sender, RoutedEventArgs e)
        {
            OpenURL("https://developer.apple.com/ios/manage/certificates/team/distribute.action");
        }

        /// <summary>
        /// Copy the certificates to the marmalade development folder.
        /// </summary>
        private void CopyCertificates_Click(object sender, RoutedEventArgs e)
        {
            // GetEnvironmentVariable returns null when S3E_DIR is unset, and an empty value is
            // treated the same way.
            string marmalade_path = Environment.GetEnvironmentVariable("S3E_DIR");
            if (marmalade_path == null || marmalade_path == "")
            {
                CertCopyProgress.Text = "Error: Marmalade installation not found, cannot copy certificates";
                return;
            }
            // The trailing separator lets the target file names be appended directly.
            string deploytool_path = marmalade_path + "\\deploy\\plugins\\iphone\\certificates\\";

            // make sure we have both the dev and distro certs
            string dev_cert_path = MyTools.ToolsFolder + "ios_development.cer";
            string distro_cert_path = MyTools.ToolsFolder + "ios_distribution.cer";
            // Both certificates are checked before either one is copied, so if the distribution
            // cert is missing the deploy folder stays untouched.
            if (!File.Exists(dev_cert_path))
            {
                CertCopyProgress.Text = "Error: " + dev_cert_path + " missing, go back to step 3.";
                return;
            }
            if (!File.Exists(distro_cert_path))
            {
                CertCopyProgress.Text = "Error: " + distro_cert_path + " missing, go back to step 3.";
                return;
            }

            try
            {
                // Overwrite is on, so certificates from an earlier run are replaced. If the first
                // copy succeeds and the second throws, only the development certificate has been
                // updated when the error is shown.
                File.Copy(dev_cert_path, deploytool_path + "developer_identity.cer", true);
                File.Copy(distro_cert_path, deploytool_path + "distribution_identity.cer", true);
            }
            catch (Exception ex)
            {
                CertCopyProgress.Text = "Error: Could not copy certificates - " + ex.Message;
                return;
            }

            CertCopyProgress.Text = "Certificates have been copied.";
        }

        /// <summary>
        /// Add devices to the development identity.
        /// </summary>
        private void AddDevices_Click(object sender, RoutedEventArgs e)
        {
            OpenURL("https://developer.apple.com/ios/manage/devices/add.action");
        }

        /// <summary>
        /// Create an App ID for Development and Distribution.
        /// </summary>
        private void CreateAppID_Click(object sender, RoutedEventArgs e)
        {
            OpenURL("https://developer.apple.com/ios/manage/bundles/index.action");
        }

        /// <summary>
        /// Create the development provisioning profile.
        /// </summary>
        private void CreateProvisioningProfile_Click(object sender, RoutedEventArgs e)
        {
            OpenURL("https://developer.apple.com/ios/manage/provisioningprofiles/index.action");
        }
        /// <summary>
        /// Create the distribution provisioning profile.
        /// </summary>
        private void CreateProvisioningProfileDistro_Click(object sender, RoutedEventArgs e)
        {
            OpenURL("https://developer.apple.com/ios/manage/provisioningprofiles/viewDistributionProfiles.action");
        }

        // help
        private void Step1Help_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A new window is built on every click because a closed WPF Window cannot be shown
            // again. ShowDialog blocks this handler until the user closes the help.
            Step1Help help = new Step1Help();
            help.ShowDialog();
        }
        /// <summary>
        /// The handlers for steps 2 to 9 follow the same pattern, each with its own help window
        /// type.
        /// </summary>
        private void Step2Help_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Step2Help help = new Step2Help();
            help.ShowDialog();
        }
        private void Step3Help_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Step3Help help = new Step3Help();
            help.ShowDialog();
        }
        private void Step4Help_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Step4Help help = new Step4Help();
            help.ShowDialog();
        }
        private void Step5Help_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Step5Help help = new Step5Help();
            help.ShowDialog();
        }
        private void Step6Help_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Step6Help help = new Step6Help();
            help.ShowDialog();
        }
        private void Step7Help_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Step7Help help = new Step7Help();
            help.ShowDialog();
        }
        private void Step8Help_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Step8Help help = new Step8Help();
            help.ShowDialog();
        }
        private void Step9Help_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Step9Help help = new Step9Help();
            help.ShowDialog();
        }
    }
}
