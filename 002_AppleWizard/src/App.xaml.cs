using System.Windows;

namespace AppleWizard {
    /// <summary>
    /// Interaction logic for App.xaml; the main window is opened through StartupUri in the XAML.
    /// </summary>
    public partial class App : Application {
    }
}
