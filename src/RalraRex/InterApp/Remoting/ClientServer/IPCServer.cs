/*
 * Keeps two process-wide IPC servers, one publishing a backup-progress object and one publishing a
 * command object. Both are created lazily by startAllServers. The getters return the remoted
 * object, or null after logging any failure to the REMOTING log. SafeServerCommands throttles
 * progress signals sent through the backup-progress object.
 */
using System;
using System.Security.Permissions;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace RalraRex.InterApp.Remoting.ClientServer
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class SingleInstanceServers
    {
        /// <summary>
        /// Null until startAllServers runs; stopAllServers disconnects without clearing these
        /// fields, so later getters do not create new servers.
        /// </summary>
        private static IPCServer _backupProgress;
        private static IPCServer _commands;

        public static RemotedObjects.RemoteBackupProgress backupProgress
        {
            get
            {
                // Unlike commands, this getter starts the servers whatever the settings consumer
                // is.
                if (_backupProgress == null)
                {
                    startAllServers();
                }

                try
                {
                    return (RemotedObjects.RemoteBackupProgress)_backupProgress.remoteObject.remotedObject;
                }
                catch (Exception e)
                {
                    Utilities.Logger.logException(e, Utilities.Logger.LogFile.REMOTING);
                }
                return null;
            }
        }
        public static RemotedObjects.RemoteCommands commands
        {
            get
            {
                // Only the service publishes the objects; in the GUI a signal finds no server.
                if (_commands == null && Settings.settingsConsumer == Settings.SettingsConsumer.SERVICE)
                {
                    startAllServers();
                }
                if (_commands == null) return null;

                // Up to four attempts. After failures i = 0..3 it sleeps 100*i+200 ms, that is
                // 200, 300, 400 and 500 ms, or 1.4 s at most. A null object is turned into an
                // exception so it is logged and retried too.
                for (int i = 0; i < 4; i++)
                {
                    try
                    {
                        return (RemotedObjects.RemoteCommands)_commands.remoteObject.remotedObject ?? throw new NullReferenceException("server-side command object is null");
                    }
                    catch (Exception e)
                    {
                        Utilities.Logger.logException(e, Utilities.Logger.LogFile.REMOTING);
                        Utilities.Logger.logMessage("error getting server-side command object: instance=" + i, Utilities.Logger.LogFile.REMOTING);
                        System.Threading.Thread.Sleep(100*i+200);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Creates only the servers that are still null, so repeated calls leave existing ones
        /// alone.
        /// </summary>
        public static void startAllServers()
        {
            if (_backupProgress == null)
            {
                _backupProgress = new IPCServer(typeof(RemotedObjects.RemoteBackupProgress));
            }

            if (_commands == null)
            {
                _commands = new IPCServer(typeof(RemotedObjects.RemoteCommands));
            }
        }

        /// <summary>
        /// Each Disconnect is guarded separately, so a failure or null on one still lets the other
        /// stop.
        /// </summary>
        public static void stopAllServers()
        {
            try
            {
                _backupProgress.Disconnect();
            }
            catch (Exception) { }

            try
            {
                _commands.Disconnect();
            }
            catch (Exception) { }
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public static class SafeServerCommands
    {
        private static long lastProgressUpdate = 0;

        public static void signalProgressUpdate(bool forceUpdate)
        {
            // Sends at most one update per 100 ms unless forced. The difference is taken as
            // unsigned so it stays right when TickCount wraps.
            if ((uint)(Environment.TickCount - lastProgressUpdate) > 100 || forceUpdate)
            {
                // The null-conditional call skips the signal when the getter returned null; the
                // timestamp is updated either way.
                SingleInstanceServers.backupProgress?.signalUpdateAllPoperties();
                lastProgressUpdate = Environment.TickCount;
            }
        }
    }
}
