using System.Windows;

namespace BraveTec
{
    /// <summary>
    /// Says that the new mode takes effect after a restart: Restart now gives DialogResult true,
    /// Later false.
    /// </summary>
    public partial class RebootConfirmWindow : Window
    {
        public RebootConfirmWindow()
        {
            InitializeComponent();
        }

        private void RestartNowButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
