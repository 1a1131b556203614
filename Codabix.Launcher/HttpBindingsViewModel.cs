/*
 * Supplies the data objects the bindings window displays: a fixed list of HSTS choices with
 * readable labels, a holder for the binding list, the chosen HSTS item and the local-port flag,
 * and a per-binding wrapper whose Protocol, Hostname and Port feed the list columns. Only the
 * per-binding wrapper raises change notifications; the holder's properties are plain fields, so
 * the window fills it before using it as DataContext.
 */
using Codabix;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace BackupDialogs
{
    internal sealed partial class HttpBindingsWindow
    {
        /// <summary>
        /// Wraps an enum value so a selection list can show the ToString text while code reads back
        /// the enum value.
        /// </summary>
        private sealed class HstsSettingItem
        {
            private readonly CodabixHttpHstsSetting httpHstsSetting;

            public HstsSettingItem(CodabixHttpHstsSetting httpHstsSetting)
            {
                this.httpHstsSetting = httpHstsSetting;
            }

            public CodabixHttpHstsSetting GetHttpHstsSetting() => httpHstsSetting;

            /// <summary>
            /// Values without their own arm fall back to the enum's own name.
            /// </summary>
            [SuppressMessage("Style", "IDE0072:Add missing cases", Justification = "Default case ok")]
            public override string ToString() => httpHstsSetting switch
            {
                CodabixHttpHstsSetting.None => "None",
                CodabixHttpHstsSetting.MaximumAgeSevenDays => "Maximum age: seven days",
                CodabixHttpHstsSetting.MaximumAgeSevenDaysAndIncludeSubdomains => "Maximum age: seven days + IncludeSubdomains",
                CodabixHttpHstsSetting.MaximumAgeSevenDaysAndIncludeSubdomainsAndPreloading => "Maximum age: two years + IncludeSubdomains + PreLoading",
                CodabixHttpHstsSetting.MaximumAgeTwoYearsAndIncludeSubdomainsAndPreloading => "Maximum age: two years + IncludeSubdomains + PreLoading",
                _ => httpHstsSetting.ToString(),
            };
        }

        private sealed class HttpBindingsViewModel
        {
            private ObservableCollection<BindingViewModel> httpBindings;
            private HstsSettingItem httpHstsSetting;
            private bool useLocalPort;
            /// <summary>
            /// Five choices in a fixed order; the window's constructor picks the selected item from
            /// this list by matching enum value, so the initial selection is one of these
            /// instances.
            /// </summary>
            private readonly List<HstsSettingItem> httpHstsSettings = new List<HstsSettingItem>
            {
                new HstsSettingItem(CodabixHttpHstsSetting.None),
                new HstsSettingItem(CodabixHttpHstsSetting.MaximumAgeSevenDays),
                new HstsSettingItem(CodabixHttpHstsSetting.MaximumAgeSevenDaysAndIncludeSubdomains),
                new HstsSettingItem(CodabixHttpHstsSetting.MaximumAgeSevenDaysAndIncludeSubdomainsAndPreloading),
                new HstsSettingItem(CodabixHttpHstsSetting.MaximumAgeTwoYearsAndIncludeSubdomainsAndPreloading),
            };

            public HttpBindingsViewModel()
            {
            }

            public ObservableCollection<BindingViewModel> HttpBindings { get => httpBindings; set => httpBindings = value; }
            public List<HstsSettingItem> HttpHstsSettings => httpHstsSettings;
            public HstsSettingItem HttpHstsSetting { get => httpHstsSetting; set => httpHstsSetting = value; }
            public bool UseLocalPort { get => useLocalPort; set => useLocalPort = value; }
        }

        private sealed class BindingViewModel : INotifyPropertyChanged
        {
            private CodabixHttpBinding httpBindingSettings;

            public BindingViewModel(CodabixHttpBinding httpBindingSettings)
            {
                this.httpBindingSettings = httpBindingSettings;
            }

            public event PropertyChangedEventHandler? PropertyChanged;

            /// <summary>
            /// Derived from IsHttps: a binding with IsHttps false shows HTTP, otherwise HTTPS.
            /// </summary>
            public string Protocol => httpBindingSettings.IsHttps ? "HTTPS" : "HTTP";
            public string Hostname => httpBindingSettings.Hostname;
            public int Port => httpBindingSettings.Port;

            public CodabixHttpBinding GetHttpBinding() => httpBindingSettings;

            public void UpdateHttpBinding(CodabixHttpBinding httpBindingSettings)
            {
                this.httpBindingSettings = httpBindingSettings;
                // A null property name tells WPF that all properties changed, so Protocol,
                // Hostname and Port are all reread after the binding is swapped.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
            }
        }
    }
}
