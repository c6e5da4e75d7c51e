/*
 * Modal password prompt for one account; after a true DialogResult the caller reads Password and
 * Remember, and can call Clear to empty the box.
 */
using System.Windows;

namespace FenriNor.App;

/// <summary>Stateless launch-password prompt.</summary>
public partial class GamePasswordWindow : Window
{
    public GamePasswordWindow(string account, bool remember)
    {
        InitializeComponent();
        AccountLabel.Text = "Tài khoản '" + account + "' cần mật khẩu để tiếp tục.";
        RememberCheckBox.IsChecked = remember;
        Loaded += (_, _) => PasswordInput.Focus();
    }

    public string Password => PasswordInput.Password;
    public bool Remember => RememberCheckBox.IsChecked == true;
    void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        // An empty password leaves the dialog open.
        if (PasswordInput.Password.Length > 0)
            DialogResult = true;
    }

    public void Clear() => PasswordInput.Clear();
}
