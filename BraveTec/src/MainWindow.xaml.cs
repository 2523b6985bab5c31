/*
 * Code-behind for a window whose only logic loads its XAML and closes it from the close button.
 */
using System.Windows;
using System.Windows.Controls;

namespace BraveTec
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close(); // 点击关闭按钮时关闭窗口
        }

    }
}
