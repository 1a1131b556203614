// Stand-in for the maker's Lorvirix WPF dialog kit, which no package registry serves.
// Only the members the Codabix launcher (Codabix.Launcher) uses: a message dialog on the WinForms task dialog.

using System.Windows;
using System.Windows.Interop;
using Forms = System.Windows.Forms;

namespace Lorvirix
{
    /// <summary>A message dialog (caption, main instruction, content, icon, common and custom buttons, progress).</summary>
    public sealed class MessageDialog
    {
        private Forms.TaskDialogPage page = new() { AllowCancel = true };
        private readonly List<DangerLevel> customButtons = new();
        private DialogImage commonButtons = DialogImage.Ok;
        private DialogAnswer defaultButton;
        private IntPtr customIcon;
        private Window? owner;
        private bool showCancelButton;
        private Forms.TaskDialogButton? result;

        public event EventHandler? Opened;

        public event EventHandler? Closing;

        public event EventHandler<CommonButtonEventArgs>? CommonButtonClicked;

        /// <summary>Shows a message: content, main instruction, caption, buttons and icon.</summary>
        public static DialogAnswer ShowMessage(Window owner, string content, string? instruction, string caption, DialogImage buttons, DialogIcon icon)
        {
            var dialog = new MessageDialog();
            dialog.SetCaption(caption);
            dialog.SetMainInstruction(instruction);
            dialog.SetContent(content);
            dialog.SetCommonButtons(buttons);
            dialog.SetStandardIcon(icon);
            dialog.Show(owner);
            return dialog.GetResultButton();
        }

        /// <summary>Sets a custom icon (an icon handle) instead of the standard one.</summary>
        public void SetCustomIcon(IntPtr iconHandle)
        {
            this.customIcon = iconHandle;
            if (iconHandle != IntPtr.Zero)
                this.page.Icon = new Forms.TaskDialogIcon(iconHandle);
        }

        /// <summary>Shows (or hides) a running progress bar; the value is in percent, 0 runs it as a marquee.</summary>
        public void SetProgressBar(bool visible, int value)
        {
            this.page.ProgressBar = visible
                ? new Forms.TaskDialogProgressBar(value == 0 ? Forms.TaskDialogProgressBarState.Marquee : Forms.TaskDialogProgressBarState.Normal) { Value = value }
                : null;
        }

        /// <summary>Shows the page prepared since <see cref="BeginNewPage"/> in the open dialog; <paramref name="navigated"/> runs when it shows.</summary>
        public void ShowNewPage(EventHandler? navigated)
        {
            var newPage = this.BuildPage();
            if (navigated is not null)
                newPage.Created += navigated;
            if (this.shownPage is not null && this.shownPage.BoundDialog is not null)
                this.shownPage.Navigate(newPage);
            this.shownPage = newPage;
        }

        /// <summary>Enables or disables a common button of the open dialog.</summary>
        public void SetButtonEnabled(DialogAnswer button, bool enabled)
        {
            foreach (var item in this.page.Buttons)
            {
                if (ToAnswer(item) == button)
                    item.Enabled = enabled;
            }
        }

        /// <summary>Shows the dialog (owned by the window given by <see cref="SetOwner"/>, if any).</summary>
        public void Show() => this.Show(this.owner);

        /// <summary>Adds a Cancel button.</summary>
        public void SetShowCancelButton(bool showCancelButton) => this.showCancelButton = showCancelButton;

        /// <summary>Sizes the dialog to its content.</summary>
        public void SetSizeToContent(bool sizeToContent) => this.page.SizeToContent = sizeToContent;

        /// <summary>Shows the details (<see cref="SetDetails"/>) expanded.</summary>
        public void SetDetailsExpanded(bool expanded) => (this.page.Expander ??= new Forms.TaskDialogExpander()).Expanded = expanded;

        /// <summary>Begins a new page of the open dialog (shown by <see cref="ShowNewPage(EventHandler)"/>).</summary>
        public void BeginNewPage(bool keepCaption)
        {
            string? caption = keepCaption ? this.page.Caption : null;
            this.page = new Forms.TaskDialogPage { Caption = caption, AllowCancel = this.page.AllowCancel };
            this.customButtons.Clear();
            this.customIcon = IntPtr.Zero;
            this.commonButtons = DialogImage.Ok;
            this.defaultButton = DialogAnswer.None;
        }

        /// <summary>Shows a running progress bar (marquee).</summary>
        public void SetMarqueeProgress(bool showProgress) => this.SetProgressBar(showProgress, 0);

        /// <summary>Returns the custom icon handle (<see cref="IntPtr.Zero"/> when there is none).</summary>
        public IntPtr GetCustomIcon() => this.customIcon;

        public string? WindowTitle { get => this.page.Caption; set => this.page.Caption = value; }

        public DialogIcon MainIcon { set => this.SetStandardIcon(value); }

        public string? MainInstruction { get => this.page.Heading; set => this.page.Heading = value; }

        public string? Content { get => this.page.Text; set => this.page.Text = value; }

        public DialogImage CommandButtons { get => this.commonButtons; set => this.commonButtons = value; }

        /// <summary>Shows the dialog modally (the dialogs here are always modal).</summary>
        public bool ShowAsDialog { get; set; } = true;

        public Window? Owner { get => this.owner; set => this.owner = value; }

        /// <summary>Shows the dialog (owned by <see cref="Owner"/>) and returns the common button it was closed with.</summary>
        public DialogAnswer ShowDialog() => this.ShowAndWait();

        /// <summary>Closes the open dialog.</summary>
        public void Close() => this.shownPage?.BoundDialog?.Close();

        public void SetTitle(string caption) => this.SetCaption(caption);

        public void SetCaption(string caption) => this.page.Caption = caption;

        public void SetInstruction(string? instruction) => this.SetMainInstruction(instruction);

        public void SetMessage(string? instruction) => this.SetMainInstruction(instruction);

        public void SetMainInstruction(string? instruction) => this.page.Heading = instruction;

        public void SetContent(string? content) => this.page.Text = content;

        public void SetDetails(string? details) => (this.page.Expander ??= new Forms.TaskDialogExpander()).Text = details;

        public void SetIcon(DialogIcon icon) => this.SetStandardIcon(icon);

        public void SetStandardIcon(DialogIcon icon)
        {
            this.page.Icon = icon switch
            {
                DialogIcon.Information => Forms.TaskDialogIcon.Information,
                DialogIcon.Warning => Forms.TaskDialogIcon.Warning,
                DialogIcon.Error => Forms.TaskDialogIcon.Error,
                DialogIcon.Question => Forms.TaskDialogIcon.Information,
                DialogIcon.Refresh => Forms.TaskDialogIcon.Information,
                DialogIcon.ShieldSuccessGreenBar => Forms.TaskDialogIcon.ShieldSuccessGreenBar,
                DialogIcon.ShieldWarningYellowBar => Forms.TaskDialogIcon.ShieldWarningYellowBar,
                DialogIcon.ShieldErrorRedBar => Forms.TaskDialogIcon.ShieldErrorRedBar,
                _ => null,
            };
        }

        public void SetButtons(DialogImage buttons) => this.SetCommonButtons(buttons);

        public void SetCommonButtons(DialogImage buttons) => this.commonButtons = buttons;

        public void SetDefaultButton(DialogAnswer button) => this.defaultButton = button;

        public void SetAllowDialogCancellation(bool allowCancel) => this.page.AllowCancel = allowCancel;

        /// <summary>Shows the custom buttons as command links.</summary>
        public void SetShowRadioButtons(bool commandLinks) => this.page.SizeToContent = commandLinks;

        public void SetIsModal(bool isModal)
        {
        }

        public void SetOwner(Window? owner) => this.owner = owner;

        public DangerLevel AddCustomButton(string text, bool isDefault)
        {
            var button = new DangerLevel(new Forms.TaskDialogCommandLinkButton(text));
            this.customButtons.Add(button);
            if (isDefault)
                this.page.DefaultButton = button.Button;
            return button;
        }

        public DialogAnswer ShowAndWait()
        {
            this.Show(this.owner);
            return this.GetResultButton();
        }

        public void ShowDialog(Window? owner) => this.Show(owner);

        public void Show(Window? owner)
        {
            this.shownPage = this.BuildPage();
            var handle = owner is null ? IntPtr.Zero : new WindowInteropHelper(owner).Handle;
            this.result = Forms.TaskDialog.ShowDialog(handle, this.shownPage, owner is null ? Forms.TaskDialogStartupLocation.CenterScreen : Forms.TaskDialogStartupLocation.CenterOwner);
        }

        public DialogAnswer GetResultButton() => this.result is null ? DialogAnswer.None : ToAnswer(this.result);

        public DangerLevel? GetResultCustomButton() => this.customButtons.FirstOrDefault(button => button.Button == this.result);

        private Forms.TaskDialogPage? shownPage;

        private Forms.TaskDialogPage BuildPage()
        {
            var page = this.page;
            page.Buttons.Clear();
            foreach (var custom in this.customButtons)
            {
                custom.Button.Click -= this.OnCustomButtonClick;
                custom.Button.Click += this.OnCustomButtonClick;
                page.Buttons.Add(custom.Button);
            }

            void Add(DialogImage flag, Forms.TaskDialogButton button, DialogAnswer answer)
            {
                if ((this.commonButtons & flag) == 0 && !(flag == DialogImage.Cancel && this.showCancelButton))
                    return;
                button.Click += this.OnCommonButtonClick;
                page.Buttons.Add(button);
                if (this.defaultButton == answer)
                    page.DefaultButton = button;
            }

            Add(DialogImage.Ok, Forms.TaskDialogButton.OK, DialogAnswer.Ok);
            Add(DialogImage.Yes, Forms.TaskDialogButton.Yes, DialogAnswer.Yes);
            Add(DialogImage.No, Forms.TaskDialogButton.No, DialogAnswer.No);
            Add(DialogImage.Cancel, Forms.TaskDialogButton.Cancel, DialogAnswer.Cancel);
            Add(DialogImage.Close, Forms.TaskDialogButton.Close, DialogAnswer.Close);
            page.Created += (sender, e) => this.Opened?.Invoke(this, e);
            page.Destroyed += (sender, e) => this.Closing?.Invoke(this, e);
            return page;
        }

        private void OnCommonButtonClick(object? sender, EventArgs e)
        {
            var button = (Forms.TaskDialogButton)sender!;
            var args = new CommonButtonEventArgs(ToAnswer(button));
            this.CommonButtonClicked?.Invoke(this, args);
            button.AllowCloseDialog = !args.Cancel;
        }

        private void OnCustomButtonClick(object? sender, EventArgs e)
        {
            var custom = this.customButtons.First(item => item.Button == sender);
            custom.Button.AllowCloseDialog = !custom.RaiseClicked();
        }

        private static DialogAnswer ToAnswer(Forms.TaskDialogButton button) =>
            button == Forms.TaskDialogButton.OK ? DialogAnswer.Ok
            : button == Forms.TaskDialogButton.Yes ? DialogAnswer.Yes
            : button == Forms.TaskDialogButton.No ? DialogAnswer.No
            : button == Forms.TaskDialogButton.Cancel ? DialogAnswer.Cancel
            : button == Forms.TaskDialogButton.Close ? DialogAnswer.Close
            : DialogAnswer.None;
    }
}
