/*
 * Sends backup control signals and reads the backup state through the remoted RemoteCommands
 * object held by SingleInstanceClients.commands. Each call first fetches that object on a helper
 * thread and waits up to 100 ms for it, so a stalled remoting lookup does not hold the caller
 * indefinitely. A timeout or a failed lookup yields null. Exceptions are swallowed or logged to
 * the REMOTING log instead of reaching the caller. runSafeCommandAsync runs the same work on the
 * thread pool.
 */
using System;
using System.Linq;
using MellaTix.Utilities;
using RalraRex.InterApp.Remoting.RemotedObjects;
using System.Threading;
using System.Runtime.InteropServices;

namespace RalraRex.InterApp.Remoting.ClientServer
{
    [ComVisible(false)]
    public static class SafeClientCommands
    {
        static RemoteCommands getRemoteCommands()
        {
            try
            {
                Thread t = new Thread(new ParameterizedThreadStart(getRemoteCommands));
                CHolder holder = new CHolder();
                t.Start(holder);
                // Join returns false if the helper has not finished within 100 ms. The thread is
                // then aborted, and holder.obj is returned as it stands, which is null if it was
                // never set.
                bool result = t.Join(100);
                if (!result)
                    t.Abort();
                return (RemoteCommands)holder.obj;
            }
            catch (Exception) { ;}
            return null;
        }

        class CHolder
        {
            public object obj;
        }

        static void getRemoteCommands(object param)
        {
            CHolder h = (CHolder)param;
            try
            {
                // Runs on the helper thread. If commands is null or the remoted object is not a
                // RemoteCommands, the exception is swallowed and h.obj stays null.
                h.obj = (RemoteCommands)SingleInstanceClients.commands.remoteObject.remotedObject;
            }
            catch (Exception) { }
        }

        public enum COMMAND
        {
            START_BACKUP,
            STOP_BACKUP,
            PAUSE_BACKUP,
            RESUME_BACKUP,
            CLIENT_CHANGED_PERFORMANCE_SETTING
        }


        /// <summary>
        /// Fire-and-forget: the command is boxed onto the thread pool. Failures while queueing or
        /// running are discarded here, so the only error record is runSafeCommand's own logging.
        /// </summary>
        public static void runSafeCommandAsync(COMMAND commandToRun)
        {
            try
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(runSafeCommandDelegate), commandToRun);
            }
            catch (Exception) { }
        }

        static void runSafeCommandDelegate(object command)
        {
            try
            {
                runSafeCommand((COMMAND) command);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns true in every case, even when the lookup gives null. The resulting
        /// NullReferenceException, or any exception the signal throws, is caught and logged.
        /// </summary>
        public static bool runSafeCommand(COMMAND commandToRun)
        {
            try
            {
                switch (commandToRun)
                {
                    case COMMAND.START_BACKUP:
                        getRemoteCommands().signalStartBackup();
                        break;
                    case COMMAND.STOP_BACKUP:
                        getRemoteCommands().signalStopBackup();
                        break;
                    case COMMAND.PAUSE_BACKUP:
                        getRemoteCommands().signalPauseBackup();
                        break;
                    case COMMAND.RESUME_BACKUP:
                        getRemoteCommands().signalResumeBackup();
                        break;
                    case COMMAND.CLIENT_CHANGED_PERFORMANCE_SETTING:
                        getRemoteCommands().signalClientChangedPerformanceSettings();
                        break;
                }
            }
            catch (Exception e)
            {
                LoggerM.logException(e, LoggerM.LogFile.REMOTING);
            }
            return true;
        }

        public static RemoteCommands.BackupState getBackupState()
        {
            // STOPPED is the fallback returned whenever reading the state throws, including when
            // the lookup returned null.
            RemoteCommands.BackupState state = RemoteCommands.BackupState.STOPPED;
            try
            {
                state = getRemoteCommands().backupState;
            }
            catch (Exception e)
            {
                LoggerM.logException(e, LoggerM.LogFile.REMOTING);
            }
            return state;
        }
    }
}
