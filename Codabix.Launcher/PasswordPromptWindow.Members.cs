using System;
using System.ComponentModel;
using Codabix.Engine;

namespace BackupDialogs;

sealed partial class PasswordPromptWindow
{
    /// <summary>
    /// OK sets the password of the project's administrator (the engine is stopped: the project settings of the chosen
    /// directory are applied first); when that fails the error shows and the window stays open.
    /// </summary>
    private void Window_Closing(object? sender, CancelEventArgs e)
    {
        if (this.cancelClosing)
            return;

        try
        {
            this.mainWindow.ApplyProjectSettings();
            CodabixEngine.ResetAdminPassword(this.PasswordInput.Password);
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            e.Cancel = true;
            MessageDialog.ShowMessage(this, ex.Message, null, this.Title, DialogImage.Ok, DialogIcon.Error);
        }
    }
}
