/*
 * Creates the WPF application object and subscribes handlers to its Startup and Exit events; both
 * handlers have empty bodies.
 */
using System.Windows;

namespace AppEasy {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {
        private App() {
            Startup += new StartupEventHandler(App_Startup);
            Exit += new ExitEventHandler(App_Exit);
        }

        private void App_Exit(object sender, ExitEventArgs e) {

        }

        private void App_Startup(object sender, StartupEventArgs e) {

        }
    }
}
