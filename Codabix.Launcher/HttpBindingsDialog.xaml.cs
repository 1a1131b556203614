/*
 * Edits a set of HTTP/HTTPS bindings, an HSTS choice, a local-port flag and an optional
 * HTTP-to-HTTPS redirect target in a modal window. The constructor copies the incoming settings
 * into a view model and into the redirect text boxes. The add, edit and remove buttons change the
 * view model's binding list, and add and edit open HttpBindingDialog with a duplicate-URL check.
 * Only the OK handler builds a new CodabixHttpBindingSettings from the view model and text boxes,
 * stores it for GetSettings and closes with DialogResult true; an error while building it is shown
 * and leaves the window open.
 */
using Codabix;
using Codabix.Collections.Specialized;
using Codabix.Configuration;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lorvirix;

namespace BackupDialogs
{
    internal sealed partial class HttpBindingsWindow : Window
    {
        private readonly CodabixWebServerMode webServerMode;
        private readonly HttpBindingsViewModel viewModel;
        /// <summary>
        /// Stays null until the OK handler succeeds, because the constructor's parameter of the
        /// same name is never stored here, so GetSettings is meaningful only after a true dialog
        /// result.
        /// </summary>
        private CodabixHttpBindingSettings httpBindingSettings;

        public HttpBindingsWindow(Window owner, CodabixWebServerMode webServerMode, CodabixHttpBindingSettings httpBindingSettings)
        {
            // The view model is filled before it becomes DataContext because its properties raise
            // no change notifications, so later assignments would not be announced to bindings.
            viewModel = new HttpBindingsViewModel();

            viewModel.HttpBindings = new ObservableCollection<BindingViewModel>(httpBindingSettings.HttpBindings.Select(x => new BindingViewModel(x)));
            // First throws InvalidOperationException if the stored HSTS value has no matching
            // entry in the fixed list, so every value the settings can hold must appear there.
            viewModel.HttpHstsSetting = viewModel.HttpHstsSettings.Where(x => x.GetHttpHstsSetting() == httpBindingSettings.HttpHstsSetting).First();
            viewModel.UseLocalPort = httpBindingSettings.UseLocalPort;

            DataContext = viewModel;
            Owner = owner;
            this.webServerMode = webServerMode;

            // The named controls used below exist only after InitializeComponent.
            InitializeComponent();

            // A non-null redirect hostname is what marks redirection as on; the port box is filled
            // only in that case and otherwise starts empty.
            redirectCheckBox.IsChecked = httpBindingSettings.RedirectHttpToHttpsHostname != null;
            if (httpBindingSettings.RedirectHttpToHttpsHostname != null)
            {
                hostnameTextBox.Text = httpBindingSettings.RedirectHttpToHttpsHostname;
                portTextBox.Text = httpBindingSettings.RedirectHttpToHttpsPort.ToString();
            }
        }

        public CodabixHttpBindingSettings GetSettings() => httpBindingSettings;

        private void SetSettings(CodabixHttpBindingSettings httpBindingSettings) => this.httpBindingSettings = httpBindingSettings;

        /// <summary>
        /// Throws when another binding in the list already has the new binding's URL.
        /// oldHttpBinding is the binding being edited and is skipped, so saving an edit with an
        /// unchanged URL does not collide with itself; a null old binding means an add, where every
        /// entry is compared.
        /// </summary>
        void CheckAlreadyExists(CodabixHttpBinding? oldHttpBinding, CodabixHttpBinding newHttpBinding)
        {
            if (viewModel.HttpBindings.Where(x => (oldHttpBinding == null || x.GetHttpBinding() != oldHttpBinding) && x.GetHttpBinding().BindingURL == newHttpBinding.BindingURL).Any())
                throw new InvalidOperationException($"Binding '{newHttpBinding.BindingURL}' already exists.");
        }

        void CheckAlreadyExists(CodabixHttpBinding newHttpBinding) => CheckAlreadyExists(null, newHttpBinding);

        private void AddHttpsButton_Click(object _, RoutedEventArgs __)
        {
            // A null binding means a new entry; the one-argument overload is passed as the
            // duplicate check, so every existing URL counts.
            var dialog = new HttpBindingDialog(this, webServerMode, null, CheckAlreadyExists);
            dialog.ShowDialog();

            if (dialog.DialogResult == true)
            {
                var httpBindingViewModel = new BindingViewModel(dialog.GetBinding());

                viewModel.HttpBindings.Add(httpBindingViewModel);

                bindingsListView.SelectedItem = httpBindingViewModel;
            }
        }

        private void EditHttpsButton_Click(object _, RoutedEventArgs __)
        {
            var httpBindingViewModel = bindingsListView.SelectedItem as BindingViewModel;
            if (httpBindingViewModel == null)
                return;
            var httpBinding = httpBindingViewModel.GetHttpBinding();

            // The lambda captures the binding being edited so the duplicate check ignores its own
            // entry.
            var dialog = new HttpBindingDialog(this, webServerMode, httpBinding, (CodabixHttpBinding newHttpBinding) => CheckAlreadyExists(httpBinding, newHttpBinding));
            dialog.ShowDialog();

            if (dialog.DialogResult == true)
            {
                var newHttpBindingSettings = dialog.GetBinding();

                // The list entry object is kept and only its binding replaced, so its position and
                // selection stay as they were while UpdateHttpBinding refreshes the displayed
                // columns.
                httpBindingViewModel.UpdateHttpBinding(newHttpBindingSettings);
            }
        }

        private void RemoveHttpsButton_Click(object _, RoutedEventArgs __)
        {
            var httpBindingViewModel = bindingsListView.SelectedItem as BindingViewModel;
            if (httpBindingViewModel == null)
                return;
            var httpBinding = httpBindingViewModel.GetHttpBinding();

            var dialog = new MessageDialog
            {
                WindowTitle = Title,
                MainIcon = DialogIcon.Question,
                MainInstruction = "Delete?",
                Content = $"Do you really want to delete '{httpBinding.BindingURL}'?",
                CommandButtons = DialogImage.YesNo,
                ShowAsDialog = true,
                Owner = this
            };
            // Nothing is removed unless the user answers Yes.
            if (dialog.ShowDialog() == DialogAnswer.Yes)
            {
                viewModel.HttpBindings.Remove(httpBindingViewModel);
            }
        }

        private void OkButtonButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The port stays null when redirection is off or the port box is blank. For
                // example, checked with text " 8443 " trims and parses to 8443, while checked with
                // empty text leaves null.
                int? redirectHttpToHttpsPort = null;
                var redirectHttpToHttpsPortText = portTextBox.Text.Trim();
                if ((redirectCheckBox.IsChecked ?? false) == true && redirectHttpToHttpsPortText.Length > 0)
                {
                    // Non-numeric input throws so the catch below reports it and the window stays
                    // open.
                    if (Int32.TryParse(redirectHttpToHttpsPortText, out var portIntValue))
                        redirectHttpToHttpsPort = portIntValue;
                    else
                        throw new ArgumentException("The 'Redirect Http To Https Port' must be a number.");
                }

                // With no parsed port, 443 is passed; when the redirect box is unchecked the
                // hostname is null and the port is 443 as well.
                if(redirectHttpToHttpsPort == null)
                {
                    var httpBindingSettings = new CodabixHttpBindingSettings(viewModel.HttpBindings.SelectList(x => x.GetHttpBinding()), viewModel.HttpHstsSetting.GetHttpHstsSetting(), viewModel.UseLocalPort, (redirectCheckBox.IsChecked ?? false) == true ? hostnameTextBox.Text.Trim() : null, 443);
                    SetSettings(httpBindingSettings);
                }
                else
                {
                    var httpBindingSettings = new CodabixHttpBindingSettings(viewModel.HttpBindings.SelectList(x => x.GetHttpBinding()), viewModel.HttpHstsSetting.GetHttpHstsSetting(), viewModel.UseLocalPort, (redirectCheckBox.IsChecked ?? false) == true ? hostnameTextBox.Text.Trim() : null, redirectHttpToHttpsPort.Value);
                    SetSettings(httpBindingSettings);
                }
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                // Errors that ex.CanCatch() accepts, such as the port parse error or any thrown
                // while building the settings, are shown here; returning skips DialogResult so the
                // window does not close.
                var dialog = new MessageDialog
                {
                    WindowTitle = Title,
                    MainIcon = DialogIcon.Error,
                    MainInstruction = "Error",
                    Content = ex.Message,
                    ShowAsDialog = true,
                    Owner = this
                };

                dialog.ShowDialog();
                return;
            }

            // Reached only after SetSettings ran, so a true result always comes with stored
            // settings.
            DialogResult = true;
            Close();
        }

        private void HttpBindingsListView_SelectionChanged(object _, SelectionChangedEventArgs __)
        {
            // Edit and Remove act on the selected entry, so they are enabled only while one is
            // selected.
            var enabled = bindingsListView.SelectedItem != null;
            editButton.IsEnabled = enabled;
            removeButton.IsEnabled = enabled;
        }

        private void RedirectHttpToHttpsCheckBoxCheckbox_CheckedOrUnchecked(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) check state counts as unchecked, as in the OK handler.
            var redirectHttpToHttps = redirectCheckBox.IsChecked ?? false;
            hostnameTextBox.IsEnabled = redirectHttpToHttps;
            portTextBox.IsEnabled = redirectHttpToHttps;
            hostnameLabel.IsEnabled = redirectHttpToHttps;
            portLabel.IsEnabled = redirectHttpToHttps;
        }
    }
}
