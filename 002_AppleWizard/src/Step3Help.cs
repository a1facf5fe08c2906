/*
 * A window that loads its XAML layout and hooks Closing to a handler with an empty body, which
 * leaves the close uncancelled.
 */
using System.Windows;

namespace AppleWizard
{
    public partial class Step3Help : Window
    {
        public Step3Help()
        {
            InitializeComponent();
            Closing += new System.ComponentModel.CancelEventHandler(Step3Help_Closing);
        }

        private void Step3Help_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}
