/*
 * Password prompt window owned by the caller: cancelClosing starts true, the dismiss button sets
 * it true again, and only the confirm button lowers it, just for the duration of its own Close
 * call.
 */
using System.Windows;

namespace BackupDialogs;

/// <summary>
/// Interaction logic for PasswordPromptWindow.xaml
/// </summary>
sealed partial class PasswordPromptWindow : Window
{
    private readonly MainWindow mainWindow;
    private bool cancelClosing;

    /// <inheritdoc />
    public PasswordPromptWindow(Window owner, MainWindow main)
    {
        this.mainWindow = main;

        this.cancelClosing = true;
        this.InitializeComponent();
        this.Owner = owner;
        this.PasswordInput.Focus();
    }

    #region イベント

    private void DismissButton_Click(object sender, RoutedEventArgs e)
    {
        this.cancelClosing = true;
    }

    private void ConfirmButton_Click(object sender, RoutedEventArgs e)
    {
        // The prior value is restored afterwards, so later close attempts see the flag unchanged.
        var previous = this.cancelClosing;
        this.cancelClosing = false;
        this.Close();
        this.cancelClosing = previous;
    }
    #endregion
}
