using System;
using System.IO;
using System.Net.Http;
using System.Windows;
using CefSharp;

namespace BackupDialogs;

/// <summary>
/// Downloads of the web configurator (e.g. a backup): the user chooses the file on the UI thread, then the file is
/// downloaded; <c>completed</c> is told the file (or <see langword="null"/> when the download failed or was cancelled).
/// </summary>
sealed class BrowserDownloadHandler : IDownloadHandler
{
    static readonly HttpClient httpClient = new();

    readonly Action<Action> dispatch;
    readonly Action<string?>? completed;

    public BrowserDownloadHandler(Action<Action> dispatch, Action<string?>? completed)
    {
        this.dispatch = dispatch;
        this.completed = completed;
    }

    public bool OnBeforeDownload(Uri url)
    {
        if (!url.AbsolutePath.EndsWith(".cbx", StringComparison.OrdinalIgnoreCase))
            return false;

        this.dispatch(() =>
        {
            using var dialog = new System.Windows.Forms.SaveFileDialog { FileName = Path.GetFileName(url.LocalPath) };
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                this.completed?.Invoke(null);
                return;
            }

            this.Download(url, dialog.FileName);
        });
        return true;
    }

    async void Download(Uri url, string fileName)
    {
        try
        {
            await using (var source = await httpClient.GetStreamAsync(url))
            await using (var target = File.Create(fileName))
                await source.CopyToAsync(target);
            this.completed?.Invoke(fileName);
        }
        catch (Exception exception) when (exception.CanCatch())
        {
            this.completed?.Invoke(null);
        }
    }
}

/// <summary>The web configurator has no browser context menu.</summary>
sealed class NoContextMenuHandler : IContextMenuHandler
{
    public bool OnShowContextMenu() => false;
}

/// <summary>Files dragged onto the web configurator are not opened by the browser.</summary>
sealed class FileDropDragHandler : IDragHandler
{
    public bool OnDragEnter(IDataObject data) => data.GetDataPresent(DataFormats.FileDrop);
}

/// <summary>Tells the window that a frame has loaded.</summary>
sealed class FrameLoadHandler : ILoadHandler
{
    readonly Action<string?, IFrame> frameLoadEnd;

    public FrameLoadHandler(Action<string?, IFrame> frameLoadEnd) => this.frameLoadEnd = frameLoadEnd;

    public void OnFrameLoadEnd(string url, IFrame frame) => this.frameLoadEnd(url, frame);
}

/// <summary>The page's script dialogs as message boxes.</summary>
sealed class MessageBoxJsDialogHandler : IJsDialogHandler
{
    public bool OnJsDialog(string message, bool isConfirm, out bool result)
    {
        result = MessageBox.Show(message, string.Empty, isConfirm ? MessageBoxButton.OKCancel : MessageBoxButton.OK) == MessageBoxResult.OK;
        return true;
    }
}
