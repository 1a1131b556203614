using System;
using System.Windows;

namespace Ui {
    /// <summary>The configurator's start: the main window with its view model.</summary>
    internal static class App {
        [STAThread]
        public static void Main() {
            new Application().Run(new MainWindow { DataContext = new MainViewModel() });
        }
    }
}
