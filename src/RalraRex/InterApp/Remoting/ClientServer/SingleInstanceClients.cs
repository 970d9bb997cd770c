/*
 * Holds two process-wide IPC clients in static fields shared by every caller: one for
 * RemoteBackupProgress and one for RemoteCommands. initAllClients must run before connectClients,
 * which calls beginConnect on both without null checks. initAllClients creates only the clients
 * that are still null, so repeated calls keep the existing instances. stopAllClients stops polling
 * on each client separately and ignores failures, such as a client that was never created.
 */
using System;
using RalraRex.InterApp.Remoting.RemotedObjects;
using MellaTix.Utilities;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.InteropServices;

namespace RalraRex.InterApp.Remoting.ClientServer
{
    [ComVisible(false)]
    public static class SingleInstanceClients
    {
        static IPCClient _backupProgress;
        static IPCClient _commands;

        public static IPCClient backupProgress
        {
            get
            {
                return _backupProgress == null?null:_backupProgress;
            }
        }

        public static IPCClient commands 
        {
            get
            {
                // Every read made before initialization is logged and returns null.
                // SafeClientCommands then fails its lookup and gets null.
                if (_commands == null)
                {
                    LoggerM.logMessage("remoting commands were null", LoggerM.LogFile.REMOTING);
                    return null;
                }
                else
                    return _commands;
            }
        }

        public static void initAllClients()
        {
            if (_backupProgress == null)
            {
                _backupProgress = new IPCClient(typeof(RemoteBackupProgress));
            }
            if (_commands == null)
            {
                _commands = new IPCClient(typeof(RemoteCommands));
            }
        }

        public static void connectClients()
        {
            _backupProgress.beginConnect();
            _commands.beginConnect();
        }

        public static void stopAllClients()
        {
            try
            {
                _backupProgress.StopPolling();
            }
            catch (Exception) { }

            try
            {
                _commands.StopPolling();
            }
            catch (Exception) { }
        }
    }
}
