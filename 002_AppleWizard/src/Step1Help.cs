/*
 * Help dialog for the first wizard step, built from its markup and shown modally from the main
 * window's Step1 help handler.
 */
using System.Windows;

namespace AppleWizard
{
    public partial class Step1Help : Window
    {
        public Step1Help()
        {
            InitializeComponent();
            Closing += new System.ComponentModel.CancelEventHandler(Step1Help_Closing);
        }

        private void Step1Help_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}
