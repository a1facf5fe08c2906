/*
 * A window that loads its XAML layout and hooks Closing to a handler with an empty body, which
 * leaves the close uncancelled.
 */
using System.Windows;

namespace AppleWizard
{
    public partial class Step8Help : Window
    {
        public Step8Help()
        {
            InitializeComponent();
            Closing += new System.ComponentModel.CancelEventHandler(Step8Help_Closing);
        }

        private void Step8Help_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}
