// Stand-in for the maker's Lorvirix WPF dialog kit, which no package registry serves.
// Only the members the Codabix launcher (Codabix.Launcher) uses.

using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Shell;

namespace Lorvirix
{
    /// <summary>The standard icons of a <see cref="MessageDialog"/>.</summary>
    public enum DialogIcon
    {
        None,
        Information,
        Warning,
        Error,
        Question,
        Refresh,
        ShieldSuccessGreenBar,
        ShieldWarningYellowBar,
        ShieldErrorRedBar,
    }

    /// <summary>The common buttons of a <see cref="MessageDialog"/>.</summary>
    [Flags]
    public enum DialogImage
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
        Close = 16,
        YesNo = Yes | No,
        YesConfirmNo = YesNo,
    }

    /// <summary>The common button a dialog was closed with.</summary>
    public enum DialogAnswer
    {
        None,
        Ok,
        Yes,
        No,
        Cancel,
        Close,
    }

    /// <summary>A custom (command link) button of a <see cref="MessageDialog"/>.</summary>
    public sealed class DangerLevel
    {
        internal DangerLevel(System.Windows.Forms.TaskDialogButton button) => this.Button = button;

        internal System.Windows.Forms.TaskDialogButton Button { get; }

        public event EventHandler<ButtonClickEventArgs>? ButtonClicked;

        internal bool RaiseClicked()
        {
            var e = new ButtonClickEventArgs();
            this.ButtonClicked?.Invoke(this, e);
            return e.Cancel;
        }
    }

    public sealed class ButtonClickEventArgs : EventArgs
    {
        /// <summary>Keeps the dialog open.</summary>
        public bool Cancel { get; set; }
    }

    public sealed class CommonButtonEventArgs : EventArgs
    {
        public CommonButtonEventArgs(DialogAnswer button) => this.Button = button;

        public DialogAnswer Button { get; }

        /// <summary>Keeps the dialog open.</summary>
        public bool Cancel { get; set; }
    }

    /// <summary>A WPF window as the owner of a WinForms dialog.</summary>
    public sealed class WindowHandleWrapper : System.Windows.Forms.IWin32Window
    {
        public WindowHandleWrapper(Window window) => this.Handle = new WindowInteropHelper(window).Handle;

        public IntPtr Handle { get; }
    }

    /// <summary>The states of a window's taskbar progress.</summary>
    public enum TaskbarState
    {
        NoProgress,
        Indeterminate,
        Normal,
        Error,
        Paused,
    }

    /// <summary>A taskbar progress state with its value (completed, total).</summary>
    public readonly struct ProgressState
    {
        public ProgressState(TaskbarState state, (long Completed, long Total)? value)
        {
            this.State = state;
            this.Value = value;
        }

        public TaskbarState State { get; }

        public (long Completed, long Total)? Value { get; }
    }

    /// <summary>The taskbar button of a window: shows its progress (the window's <see cref="TaskbarItemInfo"/>).</summary>
    public sealed class DialogHandle : IDisposable
    {
        private readonly Window? window;

        public DialogHandle(IntPtr handle) => this.window = HwndSource.FromHwnd(handle)?.RootVisual as Window;

        /// <summary>Attaches the taskbar item to the window.</summary>
        public void AttachTaskbarItem()
        {
            if (this.window is not null)
                this.window.TaskbarItemInfo ??= new TaskbarItemInfo();
        }

        public void SetProgress(ProgressState state) => this.SetProgress(state.State, state.Value);

        /// <summary>Sets the taskbar progress.</summary>
        public void SetProgress(TaskbarState state, (long Completed, long Total)? value)
        {
            var info = this.window?.TaskbarItemInfo;
            if (info is null)
                return;
            info.ProgressState = state switch
            {
                TaskbarState.Indeterminate => TaskbarItemProgressState.Indeterminate,
                TaskbarState.Normal => TaskbarItemProgressState.Normal,
                TaskbarState.Error => TaskbarItemProgressState.Error,
                TaskbarState.Paused => TaskbarItemProgressState.Paused,
                _ => TaskbarItemProgressState.None,
            };
            if (value is { Total: > 0 } v)
                info.ProgressValue = (double)v.Completed / v.Total;
        }

        public void Dispose()
        {
            if (this.window is not null)
                this.window.TaskbarItemInfo = null;
        }
    }

    /// <summary>Shows a text as a label's content without access keys.</summary>
    public static class ContentWrapper
    {
        public static object Create(string text) => new TextBlock { Text = text };
    }

    /// <summary>An indeterminate progress bar.</summary>
    public sealed class ProgressIndicator
    {
        private readonly ProgressBar bar = new() { Width = 200, Height = 8, Margin = new Thickness(8) };

        /// <summary>Returns the element to show.</summary>
        public UIElement GetElement() => this.bar;

        /// <summary>Starts the animation.</summary>
        public void Start() => this.bar.IsIndeterminate = true;

        /// <summary>Stops the animation.</summary>
        public void Stop() => this.bar.IsIndeterminate = false;
    }
}
