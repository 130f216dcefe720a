/*
 * Prompts for a password, focusing the box on load, and closes with DialogResult true as soon as
 * the typed text equals a fixed string.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIROLOR.Windows
{
    /// <summary>
    /// PasswordWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PasswordWindow : Window
    {
        public PasswordWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PwdBox.Focus();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;
            string psw = passwordBox.Password;
            // The check runs on every change, so no confirm button is needed; any other text
            // leaves the window open with no result set.
            if ("PASSWORD_PLACEHOLDER" == psw)
            {
                DialogResult = true;
                Close();
            }
        }
    }
}
