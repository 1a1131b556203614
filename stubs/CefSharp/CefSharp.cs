// Stand-in for CefSharp (the embedded Chromium browser), which no package registry serves here.
// Only the members the Codabix launcher (Codabix.Launcher) uses: a browser element on WPF's WebBrowser control, with the handlers the
// launcher sets for downloads, context menus, drag and drop, page loads and script dialogs.

using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace CefSharp
{
    /// <summary>The browser's engine.</summary>
    public static class Cef
    {
        /// <summary>The version of the browser engine: here the version of the WPF browser control's assembly.</summary>
        public static string ChromiumVersion => typeof(WebBrowser).Assembly.GetName().Version?.ToString() ?? string.Empty;
    }

    /// <summary>A frame of a loaded page.</summary>
    public interface IFrame
    {
        string Url { get; }

        void ExecuteJavaScriptAsync(string code, string scriptUrl, int startLine);
    }

    /// <summary>Handles a download the page starts; returns whether it handled it.</summary>
    public interface IDownloadHandler
    {
        bool OnBeforeDownload(Uri url);
    }

    /// <summary>Decides whether the page's context menu shows.</summary>
    public interface IContextMenuHandler
    {
        bool OnShowContextMenu();
    }

    /// <summary>Decides whether something dragged onto the page is taken (returns <see langword="true"/> to refuse it).</summary>
    public interface IDragHandler
    {
        bool OnDragEnter(IDataObject data);
    }

    /// <summary>Told when a frame has loaded.</summary>
    public interface ILoadHandler
    {
        void OnFrameLoadEnd(string url, IFrame frame);
    }

    /// <summary>Shows the page's script dialogs (alert, confirm); returns whether it handled the dialog.</summary>
    public interface IJsDialogHandler
    {
        bool OnJsDialog(string message, bool isConfirm, out bool result);
    }
}

namespace CefSharp.Wpf.HwndHost
{
    /// <summary>The browser element.</summary>
    public class ChromiumWebBrowser : ContentControl
    {
        private readonly WebBrowser browser = new();
        private readonly string initialAddress;
        private bool isBrowserInitialized;

        public ChromiumWebBrowser(string initialAddress)
        {
            this.initialAddress = initialAddress;
            this.Content = this.browser;
            this.browser.Navigating += this.OnNavigating;
            this.browser.LoadCompleted += this.OnLoadCompleted;
            this.AllowDrop = true;
            this.PreviewDragEnter += (sender, e) => e.Handled = this.DragHandler?.OnDragEnter(e.Data) == true;
            this.PreviewMouseRightButtonUp += (sender, e) => e.Handled = this.MenuHandler?.OnShowContextMenu() == false;
            this.Loaded += (sender, e) =>
            {
                if (this.isBrowserInitialized)
                    return;
                this.isBrowserInitialized = true;
                this.browser.Navigate(this.initialAddress);
                this.IsBrowserInitializedChanged?.Invoke(this, new DependencyPropertyChangedEventArgs());
            };
        }

        public IDownloadHandler? DownloadHandler { get; set; }

        public IContextMenuHandler? MenuHandler { get; set; }

        public IDragHandler? DragHandler { get; set; }

        public ILoadHandler? LoadHandler { get; set; }

        public IJsDialogHandler? JsDialogHandler { get; set; }

        public bool IsBrowserInitialized => this.isBrowserInitialized;

        public event DependencyPropertyChangedEventHandler? IsBrowserInitializedChanged;

        public void Load(string url) => this.browser.Navigate(url);

        private void OnNavigating(object sender, NavigatingCancelEventArgs e)
        {
            if (e.Uri is not null && this.DownloadHandler?.OnBeforeDownload(e.Uri) == true)
                e.Cancel = true;
        }

        private void OnLoadCompleted(object sender, NavigationEventArgs e) =>
            this.LoadHandler?.OnFrameLoadEnd(e.Uri?.ToString() ?? string.Empty, new Frame(this.browser, e.Uri?.ToString() ?? string.Empty));

        private sealed class Frame : IFrame
        {
            private readonly WebBrowser browser;

            public Frame(WebBrowser browser, string url) => (this.browser, this.Url) = (browser, url);

            public string Url { get; }

            public void ExecuteJavaScriptAsync(string code, string scriptUrl, int startLine) =>
                this.browser.Dispatcher.InvokeAsync(() => this.browser.InvokeScript("eval", code));
        }
    }
}
