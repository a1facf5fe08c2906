/*
 * A window that loads its XAML layout and hooks Closing to a handler with an empty body, which
 * leaves the close uncancelled.
 */
using System.Windows;

namespace AppleWizard
{
    public partial class Step4Help : Window
    {
        public Step4Help()
        {
            InitializeComponent();
            Closing += new System.ComponentModel.CancelEventHandler(Step4Help_Closing);
        }

        private void Step4Help_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}
