/*
 * A window that loads its XAML layout and hooks Closing to a handler with an empty body, which
 * leaves the close uncancelled.
 */
using System.Windows;

namespace AppleWizard
{
    public partial class Step5Help : Window
    {
        public Step5Help()
        {
            InitializeComponent();
            Closing += new System.ComponentModel.CancelEventHandler(Step5Help_Closing);
        }

        private void Step5Help_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}
