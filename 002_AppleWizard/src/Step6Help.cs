/*
 * A window that loads its XAML layout and hooks Closing to a handler with an empty body, which
 * leaves the close uncancelled.
 */
using System.Windows;

namespace AppleWizard
{
    public partial class Step6Help : Window
    {
        public Step6Help()
        {
            InitializeComponent();
            Closing += new System.ComponentModel.CancelEventHandler(Step6Help_Closing);
        }

        private void Step6Help_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}
