/*
 * Runs one safe client command at a time on a background thread and drops any request made while
 * an earlier command is still running. Failures to start the thread and failures inside the
 * command are both logged to the remoting log rather than thrown.
 */
using System;
using System.Threading;
using MellaTix.Utilities;
using System.Runtime.InteropServices;

namespace RalraRex.InterApp.Remoting.ClientServer
{
    [ComVisible(false)]
    public class SingleCommanderClient
    {

        private Thread _commandThread = null;
        public void runCommandAsync(SafeClientCommands.COMMAND command)
        {
            //check if there is an ongoing command. if so, ignore the new one
            if (this._commandThread != null && this._commandThread.IsAlive)
            {
                return;
            }
            try
            {
                this._commandThread = new Thread(runCommand);
                // Background, so a command still running doesn't keep the process alive when the
                // application exits.
                this._commandThread.IsBackground = true;
                this._commandThread.Name = "runCommandThread";
                this._commandThread.Start(command);
            }
            catch (Exception ex)
            {
                LoggerM.logException(ex, LoggerM.LogFile.REMOTING);
            }
        }

        private void runCommand(object startParam)
        {
            try
            {
                // The enum arrives boxed through Thread.Start's object parameter and is unboxed
                // here.
                SafeClientCommands.COMMAND command = (SafeClientCommands.COMMAND)startParam;
                SafeClientCommands.runSafeCommand(command);
            }
            catch (Exception ex)
            {
                LoggerM.logException(ex, LoggerM.LogFile.REMOTING);
            }
        }
    }
}
