/*
 * ILostIt runs an hourly timer against the backup data set with its own ALTANIXClient. The client
 * is built from the ComputerSourceID and ReducedRedundancy settings. Each tick starts startLostIt
 * on a new lowest-priority thread, unless the previous thread is still alive. enabled starts and
 * stops that timer.
 */
using System;
using System.Runtime.InteropServices;
using RalraRex.Database;
using RalraRex.RemoteData.FileManagement;
using RalraRex.Utilities;
using MellaTix;
using EvveLio.Request.RequestObjects;

namespace RalraRex.RemoteData.Oops
{
    [ComVisible(false)]
    public class ILostIt
    {
        private ALTANIXClient _client;
        private System.Timers.Timer _lostItTimer;
        private string _computerSourceId;
        private System.Threading.Thread _reUploadThread;
        public ILostIt()
        {
            _computerSourceId = Settings.GetSetting(Settings.SettingKey.ComputerSourceID).value;
            _lostItTimer = new System.Timers.Timer();
            _client = new ALTANIXClient(SystemInfo.getResourceDir(), DataSet.backup, Settings.GetSetting(Settings.SettingKey.ReducedRedundancy).value.Contains("true"));
            _client.deviceId = _computerSourceId;
        }

        public bool isRunning()
        {
            // Running means a worker thread exists and has not yet ended.
            if (_reUploadThread != null && _reUploadThread.IsAlive)
            {
                return true;
            }
            return false;
        }

        public void abort()
        {
        }

        #region Timer Functions
        public void enabled(bool enabled)
        {
            if (enabled) // i.e. start!
            {
                // Starting replaces the timer with a fresh one that carries a single Elapsed
                // handler, so repeated starts do not stack handlers on one timer.
                _lostItTimer.Stop();
                _lostItTimer = new System.Timers.Timer();
                // 3600000 ms is one hour between runs.
                _lostItTimer.Interval = 3600000; //One hour.
                _lostItTimer.Elapsed += new System.Timers.ElapsedEventHandler(_lostItTimer_Elapsed);
                _lostItTimer.Enabled = true;
                _lostItTimer.Start();              
              
            }
            else // i.e. stop!
            {
                _lostItTimer.Stop();
                _lostItTimer.Enabled = false;
            }
        }

        private void _lostItTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // A tick that finds the previous run still alive is skipped, so at most one worker
            // runs at a time.
            if (isRunning()) { return; }
            _reUploadThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.startLostIt));
            _reUploadThread.Priority = System.Threading.ThreadPriority.Lowest;
            // The backup client is passed as the thread's start argument.
            _reUploadThread.Start(_client);
        }
        #endregion

        private void startLostIt(object o)
        {
            var fileManager = new FileManagement.FileManagement(DataSet.backup);
        }
    }
}
