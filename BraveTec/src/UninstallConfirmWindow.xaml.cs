using BraveTec.Utilities;
using System;
using System.Windows;

namespace BraveTec
{
    /// <summary>
    /// Says that this PC is not supported: Uninstall gives DialogResult true, OK false.
    /// </summary>
    public partial class UninstallConfirmWindow : Window
    {
        public UninstallConfirmWindow()
        {
            InitializeComponent();
        }

        private void UninstallButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// The "do not show again" choice is kept however the window closes.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            AppSettingsHelper.SetUCWDoNotShow(DoNotShowCheckBox.IsChecked == true ? 1 : 0);
            base.OnClosed(e);
        }
    }
}
