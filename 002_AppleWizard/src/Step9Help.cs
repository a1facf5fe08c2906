/*
 * A window that loads its XAML layout and hooks Closing to a handler with an empty body, which
 * leaves the close uncancelled.
 */
using System.Windows;

namespace AppleWizard
{
    public partial class Step9Help : Window
    {
        public Step9Help()
        {
            InitializeComponent();
            Closing += new System.ComponentModel.CancelEventHandler(Step9Help_Closing);
        }

        private void Step9Help_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}
