// Stand-in for the maker's Lorvirix WPF dialog kit, which no package registry serves.
// Only the members the Codabix launcher (Codabix.Launcher) uses: the licence and the support dialog of a product.

using System.Windows;
using System.Windows.Controls;
using Lorvirix.Licensing;
using Lorvirix.ProductModel;

namespace Lorvirix
{
    /// <summary>The licence dialog: shows the product's licence and takes a new licence code.</summary>
    public static class MessageBoxHelper
    {
        /// <summary>
        /// Shows the licence of <paramref name="product"/>; a licence code entered there is given to the licence's code
        /// (<see cref="LicenseCode.Change(string, bool, bool)"/>, saved to its store) and the licence is refreshed. The
        /// licence checks decide whether the code is valid.
        /// </summary>
        public static void np(ProductInfo product, System.Windows.Forms.IWin32Window owner)
        {
            var licenseCode = product.License?.DataSources.OfType<LicenseCode>().FirstOrDefault();
            var status = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };
            var codeBox = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Height = 80, Text = licenseCode?.Value ?? string.Empty };
            var ok = new Button { Content = "OK", MinWidth = 80, IsDefault = true, Margin = new Thickness(0, 8, 4, 0) };
            var cancel = new Button { Content = "Cancel", MinWidth = 80, IsCancel = true, Margin = new Thickness(0, 8, 0, 0) };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Children = { ok, cancel } };
            var window = new Window
            {
                Title = product.Name + " - License",
                Width = 480,
                SizeToContent = SizeToContent.Height,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false,
                Content = new StackPanel { Margin = new Thickness(10), Children = { status, new Label { Content = "License code:" }, codeBox, buttons } },
            };
            new System.Windows.Interop.WindowInteropHelper(window).Owner = owner.Handle;

            void ShowStatus()
            {
                var error = product.License?.Validate();
                status.Text = error is null ? "The license is valid: " + product.License!.Description : error.Message;
            }

            ok.Click += (sender, e) =>
            {
                if (licenseCode is null)
                    return;
                try
                {
                    licenseCode.Change(codeBox.Text.Trim(), true, true);
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                    MessageDialog.ShowMessage(window, ex.Message, null, window.Title, DialogImage.Ok, DialogIcon.Error);
                    return;
                }

                product.License!.Refresh();
                ShowStatus();
                if (product.License.IsValid)
                    window.DialogResult = true;
            };
            ShowStatus();
            window.ShowDialog();
        }
    }

    /// <summary>The support dialog: the product, its version and where to get support.</summary>
    public static class SupportDialog
    {
        public static void Show(ProductInfo product, System.Windows.Forms.IWin32Window owner)
        {
            var page = new System.Windows.Forms.TaskDialogPage
            {
                Caption = product.Name,
                Heading = product.Name + (product.Version is null ? string.Empty : " " + product.Version),
                Text = (product.License?.Description ?? string.Empty) + (product.Uri is null ? string.Empty : Environment.NewLine + product.Uri),
                Icon = System.Windows.Forms.TaskDialogIcon.Information,
            };
            System.Windows.Forms.TaskDialog.ShowDialog(owner.Handle, page, System.Windows.Forms.TaskDialogStartupLocation.CenterOwner);
        }
    }
}
