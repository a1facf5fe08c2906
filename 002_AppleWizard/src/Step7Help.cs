/*
 * A window that loads its XAML layout and hooks Closing to a handler with an empty body, which
 * leaves the close uncancelled.
 */
using System.Windows;

namespace AppleWizard
{
    public partial class Step7Help : Window
    {
        public Step7Help()
        {
            InitializeComponent();
            Closing += new System.ComponentModel.CancelEventHandler(Step7Help_Closing);
        }

        private void Step7Help_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}
