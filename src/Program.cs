using System;
using System.Threading;
using System.Windows.Forms;
using RalraRex.DatabaseV2;

namespace RalraRex
{
    /// <summary>
    /// The program's starts: "--service" runs the backup service, file paths open Instant Backup,
    /// no argument opens the main window.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "--service")
            {
                foreach (DB database in Enum.GetValues(typeof(DB)))
                {
                    StandardQueries.getControllerFromType(database).Dispose();
                }
                new RalraRex.InterApp.BackupService();
                Thread.Sleep(Timeout.Infinite);
                return 0;
            }

            Settings.settingsConsumer = Settings.SettingsConsumer.APP;
            Application.EnableVisualStyles();

            if (args.Length > 0)
            {
                // Instant Backup of the given paths.
                Settings.ImportThread(Settings.ImportFlags.DEVICE_LICENCE | Settings.ImportFlags.DEVICE_USAGE);
                new RalraRex.DragDropV2.DragDropContextForm().ShowDialog(args);
                return 0;
            }

            // The main window.
            Application.Run(new MainWindow());
            return 0;
        }
    }
}
