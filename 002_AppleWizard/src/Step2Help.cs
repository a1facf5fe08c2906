/*
 * A window that loads its XAML layout and hooks Closing to a handler with an empty body, which
 * leaves the close uncancelled.
 */
using System.Windows;

namespace AppleWizard
{
    public partial class Step2Help : Window
    {
        public Step2Help()
        {
            InitializeComponent();
            Closing += new System.ComponentModel.CancelEventHandler(Step2Help_Closing);
        }

        private void Step2Help_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}
