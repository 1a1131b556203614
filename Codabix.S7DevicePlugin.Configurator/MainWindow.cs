/*
 * Connects the window to MainViewModel. When the data context is set, the window hands itself over
 * as dialog owner. Tree selection updates the channel's current variable and retargets the two
 * buttons. Closing is cancelled unless the view model's save prompt allows it, and a disposable
 * data context is disposed after closing.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Lorvirix;

using Codabix.S7DevicePlugin;
using Microsoft.Win32;

namespace Ui {
    public sealed partial class MainWindow: Window {
        public MainWindow() {
            InitializeComponent();
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            var vm = (MainViewModel)e.NewValue;

            vm.OwnerWindow = this;
        }

        private void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            var vm = DataContext as MainViewModel ?? throw new InvalidOperationException();
            var currentChannel = vm.CurrentChannel;

            if (currentChannel is not null) {
                var item = e.NewValue as Variable;

                switch (item) {
                    case null:
                        break;

                    // A variable without a parent binds the buttons to the channel itself; a
                    // nested one binds them to its parent and becomes that parent's current
                    // variable.
                    case { Parent: null }:
                        PrimaryButton.DataContext = currentChannel;
                        SecondaryButton.DataContext = currentChannel;
                        break;

                    default:
                        item.Parent.CurrentVariable = item;
                        PrimaryButton.DataContext = item.Parent;
                        SecondaryButton.DataContext = item.Parent;
                        break;
                }

                if (currentChannel is not null) {
                    // Set on every selection change, including null when the selected item is not
                    // a Variable.
                    currentChannel.CurrentVariable = item;
                }
            }
        }

        private void VmClosing(object sender, CancelEventArgs e) {
            var vm = DataContext as MainViewModel ?? throw new InvalidOperationException();

            if (!vm.CanClose()) {
                e.Cancel = true;
            }
        }

        private void VmClosed(object sender, EventArgs e) {
            if (DataContext is IDisposable d) d.Dispose();
        }
    }
}
