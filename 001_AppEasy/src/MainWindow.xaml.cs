using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace AppEasy
{
    public partial class MainWindow : Window
    {
        private const string ProjectFilter = "AppEasy project (*.xml)|*.xml|All files (*.*)|*.*";

        Settings settings;
        List<Asset> assets;

        public MainWindow()
        {
            InitializeComponent();
            ShowProject(new Settings(), new List<Asset>());
            Loaded += new RoutedEventHandler(MainWindow_Loaded);
            Closing += new CancelEventHandler(MainWindow_Closing);
        }

        // bind the window to a project's settings and asset groups
        private void ShowProject(Settings project, List<Asset> groups)
        {
            settings = project;
            assets = groups;
            DataContext = settings;
            AssetTree.ItemsSource = assets;
        }

        /// <summary>
        /// Unpack the tools folder once the window is up, so its messages are shown.
        /// </summary>
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            MyTools.Setup(ref Output);
        }

        /// <summary>
        /// Ask whether to save a changed project before the window closes.
        /// </summary>
        void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (!settings.Changed) return;

            MessageBoxResult answer = MessageBox.Show("The project has changed. Save it first?", "AppEasy", MessageBoxButton.YesNoCancel);
            if (answer == MessageBoxResult.Yes)
            {
                Save_Click(sender, null);
                // a save that failed or was cancelled keeps the window open
                e.Cancel = settings.Changed;
            }
            else if (answer == MessageBoxResult.Cancel)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Start a new, empty project.
        /// </summary>
        private void New_Click(object sender, RoutedEventArgs e)
        {
            ShowProject(new Settings(), new List<Asset>());
        }

        /// <summary>
        /// Open a project file: its Deployment element and one Asset element per group.
        /// </summary>
        private void Open_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = ProjectFilter;
            if (dialog.ShowDialog() != true) return;

            try
            {
                List<Asset> groups = new List<Asset>();
                Settings project = Utility.LoadProject(dialog.FileName, groups);
                project.SaveFileName = dialog.FileName;
                project.Changed = false;
                ShowProject(project, groups);
                Output.Text += "Info: Project loaded from " + dialog.FileName + "\r\n";
            }
            catch (Exception ex)
            {
                Output.Text += "Error: Could not open project - " + ex.Message + "\r\n";
            }
        }

        /// <summary>
        /// Save the project to its file, asking for one when it has none.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (settings.SaveFileName != null && settings.SaveFileName != "")
            {
                SaveProject(settings.SaveFileName);
            }
            else
            {
                SaveAs_Click(sender, e);
            }
        }

        /// <summary>
        /// Save the project to a file that the user picks.
        /// </summary>
        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = ProjectFilter;
            if (dialog.ShowDialog() == true)
            {
                SaveProject(dialog.FileName);
            }
        }

        // write the project file and note its name
        private void SaveProject(string file)
        {
            try
            {
                Utility.SaveProject(file, settings, assets);
                settings.SaveFileName = file;
                settings.Changed = false;
                Output.Text += "Info: Project saved to " + file + "\r\n";
            }
            catch (Exception ex)
            {
                Output.Text += "Error: Could not save project - " + ex.Message + "\r\n";
            }
        }

        /// <summary>
        /// Add an asset group with the name in the group name field.
        /// </summary>
        private void AddGroup_Click(object sender, RoutedEventArgs e)
        {
            if (GroupName.Text == null || GroupName.Text == "")
            {
                Output.Text += "Error: Please specify a group name\r\n";
                return;
            }
            assets.Add(new Asset(GroupName.Text, ""));
            AssetTree.Items.Refresh();
            settings.Changed = true;
        }

        /// <summary>
        /// Add files to the selected asset group.
        /// </summary>
        private void AddFiles_Click(object sender, RoutedEventArgs e)
        {
            Asset group = AssetTree.SelectedItem as Asset;
            if (group == null || !assets.Contains(group))
            {
                Output.Text += "Error: Please select the asset group to add files to\r\n";
                return;
            }

            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;
            if (dialog.ShowDialog() != true) return;

            foreach (string file in dialog.FileNames)
            {
                string name = Path.GetFileName(file);
                if (group.isPresent(name))
                {
                    Output.Text += "Warning: " + name + " is already in group " + group.Name + "\r\n";
                    continue;
                }
                group.Children.Add(new Asset(name, file));
                settings.Changed = true;
            }
        }

        /// <summary>
        /// Remove the selected file from its group, or the selected group from the project.
        /// </summary>
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            Asset selected = AssetTree.SelectedItem as Asset;
            if (selected == null)
            {
                Output.Text += "Error: Please select the group or file to remove\r\n";
                return;
            }

            if (assets.Remove(selected))
            {
                AssetTree.Items.Refresh();
            }
            else
            {
                foreach (Asset group in assets)
                {
                    if (group.Children.Contains(selected))
                    {
                        group.RemoveChild(selected.Name);
                        break;
                    }
                }
            }
            settings.Changed = true;
        }

        /// <summary>
        /// Build the Android package, then sign it; a test build is signed with the test key store
        /// and installed on the device.
        /// </summary>
        private void DeployAndroid_Click(object sender, RoutedEventArgs e)
        {
            bool distro = settings.Distribution;
            if (DeployAndroid.Deploy(ref Output, settings, assets, distro))
            {
                DeployAndroid.Sign(ref Output, settings, !distro);
            }
            DeployAndroid.Cleanup(ref Output, settings);
        }

        /// <summary>
        /// Write the Marmalade project for the checked platforms.
        /// </summary>
        private void DeployMarm_Click(object sender, RoutedEventArgs e)
        {
            DeployMarm.Deploy(ref Output, settings, assets, MarmiOS.IsChecked == true, MarmAndroid.IsChecked == true, MarmWindows.IsChecked == true);
        }
    }
}
