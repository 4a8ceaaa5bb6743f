using System.Windows;

namespace WIN_911_Account_Editor.Helpers
{
    /// <summary>
    /// The application's message dialog: a WPF MessageBox, with or without an owner window.
    /// </summary>
    public static class RadDialog
    {
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton buttons, MessageBoxImage image)
        {
            return MessageBox.Show(text, caption, buttons, image);
        }

        /// <summary>
        /// The owner may still be null while the main window is being built; the dialog then has
        /// none.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton buttons, MessageBoxImage image)
        {
            return owner == null
                ? MessageBox.Show(text, caption, buttons, image)
                : MessageBox.Show(owner, text, caption, buttons, image);
        }
    }
}
