using System.Windows;
using WIN_911_Account_Editor.Helpers;
using WIN_911_Account_Editor.Resources;
using WIN_911_Account_Editor.Validators;

namespace WIN_911_Account_Editor
{
    /// <summary>
    /// Checks a service account: the user name's syntax, its membership of Administrators and its
    /// rights in SQL Server, in that order. Nothing is saved.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stops at the first check that fails. The character check shows its own message.
        /// </summary>
        private void ValidateButton_Click(object sender, RoutedEventArgs e)
        {
            var userName = UserNameTextBox.Text;

            if (!ValidateCharacters.Validate(userName, userName.Length))
            {
                return;
            }

            if (!ValidateUserAdmin.ValidateAdmin(userName, PasswordBox.Password))
            {
                RadDialog.Show(this, StringResources.NotAdministrator, App.Name, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (!ValidateSQL.ValidateDatabase(userName, SqlInstanceTextBox.Text, out var errMsg))
            {
                RadDialog.Show(this, errMsg, App.Name, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            RadDialog.Show(this, StringResources.ValidationSucceeded, App.Name, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
