/*
 * Takes files and folders dropped on the panel and feeds them to a shared backup controller,
 * showing its progress. Each drop starts a short-lived thread that creates or reuses the
 * controller, resumes it, puts the dropped path array on the dropHolder queue and makes sure one
 * grabber thread is running. The grabber drains that queue, walks folders recursively and adds
 * each eligible file to the controller as a queue item. When the queue is empty it marks queueing
 * done on both the controller and the progress object. The controller's running, paused and
 * stopped events drive the title, pause button, spinner and view, and dropHolder doubles as the
 * lock for all of this shared state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Security;
using System.Threading;
using System.IO;

using RalraRex.Controls;
using RalraRex.Controls.SkinV2;
using RalraRex.Utilities;

using CyteRix.RemoteData.Backup;
using CyteRix.InterApp.Remoting;

using RalraRex.RemoteData.Backup;
using RalraRex.ResourceLimits;

namespace RalraRex.Panels
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class DragDropPanel: FastDrawPictureBox, IBackupProgressReceiver
    {
        /// <summary>
        /// Raised on every stop while fromContextMenu is true. Unlike the other two events, it has
        /// no guard against repeats.
        /// </summary>
        public event EventHandler SingleHitDone;
        /// <summary>
        /// Raised from the stopped handler for ordinary drag-drop runs, at most once until the next
        /// drop clears blockCompleteEvent.
        /// </summary>
        public event EventHandler DragDropOperationComplete;
        public event EventHandler DragDropReachedTrialLimit;

        /// <summary>
        /// Besides the flag, the setter picks the prefix used in titles, e.g. true gives "Instant
        /// Backup in Progress". It also decides whether a stop returns to the initial view or keeps
        /// the progress view.
        /// </summary>
        public bool fromContextMenu
        {
            get
            {
                return _fromContextMenu;
            }
            set
            {
                _fromContextMenu = value;

                if (value)
                {
                    backupType = "Instant";
                }
                else
                {
                    backupType = "Drag Drop";
                }
            }
        }

        /// <summary>
        /// 5 × 1024³ = 5,368,709,120 bytes (5 GiB); larger files are skipped without notice. The
        /// long suffixes keep the product from overflowing int.
        /// </summary>
        const long MAX_FILE_SIZE = 5L * 1024L * 1024L * 1024L;

        /// <summary>
        /// Foreground of the initial drop area: the plain colour normally, the highlight colour
        /// while a drag hovers over the panel.
        /// </summary>
        Color defaultInitTextColor = Color.FromArgb(180, 191, 197);
        Color defaultInitTextHighlightColor = Color.FromArgb(78, 102, 127);

        /// <summary>
        /// The single grabber draining dropHolder, or null when none runs; read and written only
        /// under the dropHolder lock.
        /// </summary>
        Thread grabberThread;
        ManualResetEvent dropGrabberIdleDone;

        Views currentView;

        string backupType = "Drag Drop";
        /// <summary>
        /// Lower-cased so the prefix test in the file walk ignores case; files under the
        /// application's own folder are never queued.
        /// </summary>
        string appPath = SystemInfo.getAppPath().ToLower();
        /// <summary>
        /// Once set it is never cleared here, so the trial size warning text is applied only once
        /// per panel.
        /// </summary>
        bool trialSizeLimitShown = false;
        /// <summary>
        /// Read by the grabber thread inside the file walk; volatile so that thread sees writes
        /// made on other threads.
        /// </summary>
        volatile bool stopButtonAbort = false;

        /// <summary>
        /// The queue must exist before any drop arrives, since it is also the lock object used by
        /// every drop thread.
        /// </summary>
        public DragDropPanel()
        {
            InitializeComponent();

            pauseResumeButton.MouseClick += new MouseEventHandler(pauseResumeButton_MouseClick);
            stopButton.MouseClick += new MouseEventHandler(stopButton_MouseClick);

            dropHolder = new Queue<string[]>();
            dropGrabberIdleDone = new ManualResetEvent(false);

            setView(Views.INITIAL);
        }

        /// <summary>
        /// Does nothing before the first drop, because the controller is created lazily.
        /// </summary>
        void stopButton_MouseClick(object sender, MouseEventArgs e)
        {
            _backupController?.stopBackup();
        }

        /// <summary>
        /// Only asks the controller to change state; the button text, icon and title change later
        /// in the BackupPaused and BackupRunning handlers.
        /// </summary>
        void pauseResumeButton_MouseClick(object sender, MouseEventArgs e)
        {
            if (_backupController == null)
            {
                return;
            }
            if (_backupController.isPaused)
            {
                _backupController.resumeBackup();
            }
            else
            {
                _backupController.pauseBackup();
            }
        }

        /// <summary>
        /// Stops the controller and signals the idle event, but returns at once without waiting for
        /// the drop or grabber threads.
        /// </summary>
        public void cancelAsync()
        {
            if (_backupController != null)
            {
                _backupController.stopBackup();
            }

            if (dropGrabberIdleDone != null)
            {
                dropGrabberIdleDone.Set();
            }
        }

        BackupAsync _backupController;
        bool blockCompleteEvent;
        bool blockLimitEvent;
        LocalBackupProgress _progress;
        bool _fromContextMenu = false;

        void prepareBackupController()
        {
            // The controller and the progress object are created once and reused for later drops,
            // so the event handlers are attached only once. Drops run on threads of their own, so
            // the check and the creation are made under the queue's lock.
            lock (dropHolder)
            {
                if (_backupController == null)
                {
                    _progress = new LocalBackupProgress();
                    _backupController = new BackupAsync(new LocalBackupProgressReporter(this), _progress);
                    _backupController.BackupStopped += _backupController_BackupStopped;
                    _backupController.BackupPaused += _backupController_BackupPaused;
                    _backupController.BackupRunning += _backupController_BackupRunning;
                }
            }

            // On a licence error, earlier drops still waiting are discarded. The drop being
            // handled is enqueued only after this method returns, so it is not among them.
            if (_backupController.runBackup(true) == RunBackupReturnCode.LICENCE_ERROR)
            {
                lock (dropHolder)
                {
                    dropHolder.Clear();
                }
            }

            // Cleared so the controller does not treat the queue as finished before the grabber
            // has added this drop.
            _backupController._queueingDone = false;
            _progress.queueingComplete = false;
            progressPanel1.setProgressObject(_progress);
        }

        /// <summary>
        /// With autoConvert true, the data is returned as a string array of paths. If the cast
        /// fails, null is queued and the grabber skips it.
        /// </summary>
        public void DragDropPanel_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] formats = e.Data.GetData(DataFormats.FileDrop, true) as string[];
                addToDropHolderAsync(formats);
            }

            initialTablePanel.ForeColor = defaultInitTextColor;
        }

        /// <summary>
        /// Restores the "Pause" state of the button and the spinning image, e.g. title "Drag Drop
        /// Backup in Progress".
        /// </summary>
        void _backupController_BackupRunning(object sender, EventArgs e)
        {
            setView(Views.DROPPED);

            pauseResumeButton.icon = CyteRix.Properties.Resources.pauseIcon;
            pauseResumeButton.text = "Pause";
            titleLabel.text = backupType + " Backup in Progress";

            spinnerBox.Image = CyteRix.Properties.Resources.arrowSpinner;
        }

        /// <summary>
        /// Swaps the button to offer Resume and replaces the spinner with a pause icon.
        /// </summary>
        void _backupController_BackupPaused(object sender, EventArgs e)
        {
            titleLabel.text = backupType + " Backup Paused";
            pauseResumeButton.text = "Resume";
            pauseResumeButton.icon = CyteRix.Properties.Resources.playIcon;

            spinnerBox.Image = CyteRix.Properties.Resources.pauseIcon;
        }

        /// <summary>
        /// A context-menu run keeps the progress view, showing e.g. "Instant Backup Stopped", and
        /// raises SingleHitDone. Otherwise the panel returns to the drop prompt and raises the
        /// completion event.
        /// </summary>
        void _backupController_BackupStopped(object sender, EventArgs e)
        {
            if (_fromContextMenu)
            {
                titleLabel.text = backupType + " Backup Stopped";
                OnSingleHitDone();
                return;
            }

            setView(Views.INITIAL);
            OnDragDropOperationComplete();
        }

        public void DragDropPanel_DragLeave(object sender, EventArgs e)
        {
            initialTablePanel.ForeColor = defaultInitTextColor;
        }

        /// <summary>
        /// Copy is allowed only for file drops, but the highlight colour is applied for any drag
        /// entering.
        /// </summary>
        public void DragDropPanel_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            initialTablePanel.ForeColor = defaultInitTextHighlightColor;
        }

        /// <summary>
        /// Fires at most once until addToDropHolder clears blockLimitEvent on the next drop.
        /// </summary>
        protected void OnDragDropReachedTrialLimit()
        {
            if (!blockLimitEvent)
            {
                blockLimitEvent = true;

                if (DragDropReachedTrialLimit != null)
                {
                    DragDropReachedTrialLimit(this, new EventArgs());
                }
            }

        }

        protected void OnDragDropOperationComplete()
        {
            if (!blockCompleteEvent)
            {
                blockCompleteEvent = true;

                if (DragDropOperationComplete != null)
                {
                    DragDropOperationComplete(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// FIFO of dropped path arrays, one entry per drop. Its lock also guards controller
        /// creation, grabberThread and the queueing flags.
        /// </summary>
        Queue<string[]> dropHolder;

        /// <summary>
        /// A new background thread per drop lets the UI thread leave the drop handler at once; a
        /// failure to start the thread is swallowed.
        /// </summary>
        public void addToDropHolderAsync(string[] items)
        {
            try
            {
                new Thread(addToDropHolder) { Name = "addToDropHolderThread", Priority = ThreadPriority.BelowNormal, IsBackground = true }.Start(items);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The order matters. The controller is prepared and resumed first, so a drop also
        /// un-pauses a paused backup. The paths are queued next, the guard flags reset, and only
        /// then is a grabber started to pick them up.
        /// </summary>
        void addToDropHolder(object param)
        {
            try
            {
                prepareBackupController();
                _backupController.resumeBackup();

                string[] origin = (string[])param;

                lock (dropHolder)
                {
                    dropHolder.Enqueue(origin);
                }

                dropGrabberIdleDone.Set();

                blockCompleteEvent = false;
                blockLimitEvent = false;
                startDropGrabbing();
                stopButtonAbort = false;
            }
            catch (Exception)
            {
            }
        }


        void startDropGrabbing()
        {
            try
            {
                // Only one grabber runs at a time. If one is still set, it will pick up the
                // newly enqueued drop itself: a grabber that finds the queue empty clears the
                // field under the same lock before it exits.
                lock (dropHolder)
                {
                    if (grabberThread != null && grabberThread.IsAlive)
                    {
                        return;
                    }

                    // A grabber that found the queue empty has marked queueing done; the new one
                    // has the drop just enqueued to add.
                    _backupController._queueingDone = false;
                    _progress.queueingComplete = false;
                    grabberThread = new Thread(addItemsToQueue);
                    grabberThread.IsBackground = true;
                    grabberThread.Name = "dragDropGrabberThread";
                    grabberThread.Priority = ThreadPriority.Lowest;
                    grabberThread.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loops until the controller reports _threadStop, handling one dropped array per pass.
        /// </summary>
        void addItemsToQueue()
        {
            try
            {
                while (!_backupController._threadStop)
                {
                    lock (dropHolder)
                    {
                        if (dropHolder.Count == 0)
                        {
                            _backupController._queueingDone = true;
                            _progress.queueingComplete = true;
                            grabberThread = null;
                            return;
                        }
                    }

                    string[] files = null;

                    // The lock was released after the emptiness check, so the queue is checked
                    // again before dequeuing.
                    lock (dropHolder)
                    {
                        if (dropHolder.Count == 0)
                        {
                            return;
                        }

                        files = dropHolder.Dequeue();
                    }

                    // A failure inside one drop is logged to the drag-drop log, and the loop moves
                    // on to the next queued drop.
                    try
                    {
                        if (files != null)
                        {
                            addItemsToQueue(files);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.logException(ex, Logger.LogFile.DRAG_DROP);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Walks paths recursively: folders list their files first, then their subfolders. For
        /// trial users the whole array is skipped once the trial limit is reached or the backed-up
        /// total reaches the configured byte limit, and this is checked again at every folder
        /// level.
        /// </summary>
        void addItemsToQueue(string[] files)
        {
            if (Settings.isTrial)
            {
                if (ResourceLimits.ResourceLimits.trialLimitationReached())
                {
                    return;
                }

                if (ResourceLimits.ResourceLimits.getBackupStats().totalSize >= Settings.cachedSettings.ResourceLimitAsBytes)
                {
                    return;
                }
            }

            foreach (string path in files)
            {
                // Blocks until the controller's _pausingDone handle is signalled, before each
                // path.
                _backupController._pausingDone.WaitOne();

                // A break here ends only this recursion level; each outer level meets the same
                // checks on its next path and breaks too.
                if (stopButtonAbort)
                {
                    break;
                }

                if (_backupController._threadStop)
                {
                    break;
                }

                if (Settings.isTrial && ResourceLimits.ResourceLimits.trialLimitationReached())
                {
                    break;
                }

                if (File.Exists(path))
                {
                    try
                    {
                        // Prefix test on lower-cased strings, e.g. a file under the application's
                        // own folder is never backed up.
                        if (path.ToLower().StartsWith(appPath) == true)
                        {
                            continue;
                        }

                        FileInfo fi = new FileInfo(path);
                        long nBytes = fi.Length;

                        // Trial limit is 2 × 1024 × 1024 = 2,097,152 bytes. A 3 MB file shows the
                        // warning once and is skipped.
                        if (Settings.isTrial && nBytes > (1024 * 1024 * 2))
                        {
                            showTrialSizeLimitWarning();
                            continue;
                        }

                        if (nBytes <= MAX_FILE_SIZE)
                        {
                            // Size and last-write time are captured now; ToBinary packs the
                            // DateTime into a long. The first file added switches the panel from
                            // the drop prompt to the progress view.
                            _backupController.addQueueItem(new BackupQueueItem(path, nBytes, fi.LastWriteTime.ToBinary(), "", ""));
                            if (currentView == Views.INITIAL || currentView == Views.INITIAL_HOVER)
                            {
                                setView(Views.DROPPED);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
                else if (Directory.Exists(path))
                {
                    try
                    {
                        // A folder that cannot be listed is skipped without notice. Paths that are
                        // neither files nor folders are ignored.
                        addItemsToQueue(Directory.GetFiles(path));
                    }
                    catch (Exception)
                    {

                    }

                    try
                    {
                        addItemsToQueue(Directory.GetDirectories(path));
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Called from the grabber thread, so the label change goes through Invoke onto the UI
        /// thread. The flag is set even if Invoke throws, so the attempt is made only once.
        /// </summary>
        void showTrialSizeLimitWarning()
        {
            MethodInvoker del = null;

            if (trialSizeLimitShown == false)
            {
                try
                {
                    if (del == null)
                    {
                        del = delegate()
                        {
                            instructionLabel.text = "Simply drag and drop files here to backup\n\rTrial users are limited to 2MB files";
                        };
                    }

                    this.Invoke(del);
                }
                catch (Exception)
                {

                }

                trialSizeLimitShown = true;
            }
        }

        /// <summary>
        /// Calls from other threads re-enter through Invoke on the UI thread and return.
        /// initialTablePanel fills the panel and was added first, so it sits above the title,
        /// buttons and progress panel. Hiding it for DROPPED uncovers them, and both initial views
        /// show it.
        /// </summary>
        public void setView(Views view)
        {
            MethodInvoker del = null;

            if (this.InvokeRequired)
            {
                try
                {
                    if (del == null)
                    {
                        del = delegate()
                        {
                            setView(view);
                        };
                    }

                    this.Invoke(del);
                }
                catch (Exception)
                {
                }
                return;
            }

            switch (view)
            {
                case Views.INITIAL:
                    initialTablePanel.Visible = true;
                    break;

                case Views.INITIAL_HOVER:
                    initialTablePanel.Visible = true;
                    break;

                case Views.DROPPED:
                    initialTablePanel.Visible = false;
                    break;
            }

            currentView = view;
            // true also repaints the child controls.
            Invalidate(true);
        }

        protected void OnSingleHitDone()
        {
            if (SingleHitDone != null)
            {
                SingleHitDone(this, new EventArgs());
            }
        }

        /// <summary>
        /// Progress callback from the receiver interface; it hands the shared progress object to
        /// the progress panel for display.
        /// </summary>
        public void progressUpdate()
        {
            progressPanel1.updateDisplay(_progress);
        }

    }
}
