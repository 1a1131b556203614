using System;
using System.Windows;
using Codabix.Environment;
using Codabix.Host.Service.Windows;

namespace BackupDialogs
{
    public partial class BackupApp
    {
        /// <summary>
        /// The launcher's start: opens <see cref="MainWindow"/> (the host reads the options --project-directory= and
        /// --instance-name= from the command line). Started with --service-command=COMMAND (the elevated self-relaunch of
        /// <see cref="ProjectSettingsWindow.StartElevatedProcess"/>), it runs the Windows service command and exits with 0,
        /// or 1 when it failed.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            var serviceCommand = CodabixEnvironment.GetPrefixedCommandLineArgumentValue(args, StringTable.aap(-1196263220));
            if (serviceCommand != null)
            {
                try
                {
                    CodabixWindowsServiceControl.Execute(serviceCommand);
                    return 0;
                }
                catch (Exception exception) when (exception.CanCatch())
                {
                    return 1;
                }
            }

            var app = new BackupApp { ShutdownMode = ShutdownMode.OnMainWindowClose };
            return app.Run(new MainWindow());
        }
    }
}
