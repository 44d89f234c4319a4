/*
 * Modal password prompt: AskForPassword shows it and returns the entered text only when OK closes
 * it with a non-empty password; Cancel or closing the window returns null, which callers treat as
 * cancel. The password box gets focus once the window has loaded.
 */
using System.Windows;

namespace Morph.Server.Monitor.Controls
{
    public partial class PasswordInputDialog : Window
    {
        public string Prompt { get; set; }
        
        public PasswordInputDialog()
        {
            InitializeComponent();
            Loaded += (sender, e) => PasswordBox.Focus();
        }
        
        public static string AskForPassword(string prompt)
        {
            var dialog = new PasswordInputDialog
            {
                Prompt = prompt
            };
            
            if (dialog.ShowDialog() == true)
            {
                return dialog.PasswordBox.Password;
            }
            
            return null;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty password keeps the dialog open instead of closing it.
            if (string.IsNullOrEmpty(PasswordBox.Password))
            {
                MessageBox.Show("Password cannot be empty", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
} 
