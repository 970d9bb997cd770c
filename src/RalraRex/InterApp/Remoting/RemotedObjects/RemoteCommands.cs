/*
 * Defines a serializable remoted object that carries backup commands and status notifications as
 * named events, along with the argument types those events carry. Each signal method fires one
 * handler field if it is non-null, building fresh arguments from its parameters. Setting
 * backupState stores the value and then fires BackupStateChanged. Handlers of the pause, resume,
 * stop and performance-settings events get a null sender. All the other signals pass this object
 * as the sender.
 */
using System;
using RalraRex.InterApp.Remoting.Eventing;
using System.Runtime.Remoting;
using System.Runtime.InteropServices;

namespace RalraRex.InterApp.Remoting.RemotedObjects 
{
    [Serializable]
    [ComVisible(false)]
    public class RemoteCommands : RemotedObject
    {
        /// <summary>
        /// The run state reported through backupState, which starts as STOPPED.
        /// </summary>
        public enum BackupState
        {
            RUNNING,
            STOPPED,
            PAUSED
        }
        /// <summary>
        /// Every set fires BackupStateChanged, even when the value is unchanged, so assigning
        /// RUNNING twice notifies handlers twice.
        /// </summary>
        public BackupState backupState
        {
            get
            {
                return _backupState;
            }
            set
            {
                // The value is stored before signalling, so handlers that read backupState during
                // the event see the new value.
                _backupState = value;
                signalBackupStateChanged();
            }
        }
        private BackupState _backupState = BackupState.STOPPED;
        /// <summary>
        /// Tells SpaceIncreased handlers which quota grew; it has the same names as
        /// FileTooLargeEventArgs.Dataset but is a separate type.
        /// </summary>
        public enum SpaceType
        {
            BACKUP,
            SYNC
        }
        #region EVENT_HANDLERS
        /// <summary>
        /// Each field gets its own handler instance at construction. Because the fields are public,
        /// a caller could replace one with null, which is the case the signal methods' null checks
        /// skip.
        /// </summary>
        public SelfCleansingEventHandler<EventArgs> StartBackup = new SelfCleansingEventHandler<EventArgs>();
        public SelfCleansingEventHandler<EventArgs> StopBackup = new SelfCleansingEventHandler<EventArgs>();
        public SelfCleansingEventHandler<EventArgs> PauseBackup = new SelfCleansingEventHandler<EventArgs>();
        public SelfCleansingEventHandler<EventArgs> ResumeBackup = new SelfCleansingEventHandler<EventArgs>();
        public SelfCleansingEventHandler<EventArgs> ClientChangedPerformanceSettings = new SelfCleansingEventHandler<EventArgs>();
        public SelfCleansingEventHandler<FileTooLargeEventArgs> FileTooLarge = new SelfCleansingEventHandler<FileTooLargeEventArgs>();
        public SelfCleansingEventHandler<EventArgs> BackupStateChanged = new SelfCleansingEventHandler<EventArgs>();
        public SelfCleansingEventHandler<EventArgs> LicenseError = new SelfCleansingEventHandler<EventArgs>();
        public SelfCleansingEventHandler<EventArgs> AuthException = new SelfCleansingEventHandler<EventArgs>();
        public SelfCleansingEventHandler<SpaceIncreasedEventArgs> SpaceIncreased = new SelfCleansingEventHandler<SpaceIncreasedEventArgs>();
        public SelfCleansingEventHandler<EventArgs> UpgradedFromTrial = new SelfCleansingEventHandler<EventArgs>();
        public SelfCleansingEventHandler<EventArgs> ApplicationUpdated = new SelfCleansingEventHandler<EventArgs>();
        public SelfCleansingEventHandler<BackupCompleteArgs> BackupComplete = new SelfCleansingEventHandler<BackupCompleteArgs>();
        #endregion

        public RemoteCommands()
        {
        }

        #region EVENT_FIRERS

        public void signalStartBackup()
        {
            if (StartBackup != null)
            {
                StartBackup.fireEvent(this, new EventArgs());
            }
        }

        public void signalPauseBackup()
        {
            if (PauseBackup != null)
            {
                PauseBackup.fireEvent(null, new EventArgs());
            }
        }
        public void signalResumeBackup()
        {
            if (ResumeBackup != null)
            {
                ResumeBackup.fireEvent(null, new EventArgs());
            }
        }

        public void signalStopBackup()
        {
            if (StopBackup != null)
            {
                StopBackup.fireEvent(null, new EventArgs());
            }
        }

        public void signalClientChangedPerformanceSettings()
        {
            if (ClientChangedPerformanceSettings != null)
            {
                ClientChangedPerformanceSettings.fireEvent(null, new EventArgs());
            }
        }

        public void signalBackupStateChanged()
        {
            if (BackupStateChanged != null)
            {
                BackupStateChanged.fireEvent(this, new EventArgs());
            }
        }

        /// <summary>
        /// Wraps the path and dataset in a new FileTooLargeEventArgs; file is passed on without any
        /// null or format check.
        /// </summary>
        public void signalFileTooLarge(string file, FileTooLargeEventArgs.Dataset dataset)
        {
            if (FileTooLarge != null)
            {
                FileTooLarge.fireEvent(this, new FileTooLargeEventArgs(file, dataset));
            }
        }

        public void signalLicenseError()
        {
            if (LicenseError != null)
            {
                LicenseError.fireEvent(this, new EventArgs());
            }
        }

        public void signalAuthException()
        {
            if (AuthException != null)
            {
                AuthException.fireEvent(this, new EventArgs());
            }
        }

        /// <summary>
        /// newSpace goes to handlers unchanged, with no unit or range check.
        /// </summary>
        public void signalSpaceIncreased(SpaceType spaceType, long newSpace)
        {
            if (SpaceIncreased != null)
            {
                SpaceIncreased.fireEvent(this, new SpaceIncreasedEventArgs(spaceType, newSpace));
            }
        }

        public void signalUpgradedFromTrial()
        {
            if (UpgradedFromTrial != null)
            {
                UpgradedFromTrial.fireEvent(this, new EventArgs());
            }
        }

        public void signalApplicationUpdated()
        {
            if (ApplicationUpdated != null)
            {
                ApplicationUpdated.fireEvent(this, new EventArgs());
            }
        }
        
        /// <summary>
        /// Unlike the other signals, the caller supplies the argument object, and handlers receive
        /// it as given, null included.
        /// </summary>
        public void signalBackupComplete(BackupCompleteArgs e)
        {
            if (BackupComplete != null)
            {
                BackupComplete.fireEvent(this, e);
            }
        }

        #endregion

    }

    /// <summary>
    /// Names a file and the dataset it belongs to. Both properties have public setters, so they can
    /// be changed after construction.
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public class FileTooLargeEventArgs : EventArgs
    {
        public string file
        {
            get;
            set;
        }

        public enum Dataset
        {
            BACKUP,
            SYNC
        }

        public Dataset dataset
        {
            get;
            set;
        }

        public FileTooLargeEventArgs(string file, Dataset dataset)
        {
            this.file = file;
            this.dataset = dataset;
        }
    }

    /// <summary>
    /// Pairs a space type with its new amount; for example, signalSpaceIncreased(SYNC, 5000) yields
    /// spaceType SYNC and newSpace 5000.
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public class SpaceIncreasedEventArgs : EventArgs
    {
        public RemoteCommands.SpaceType spaceType
        {
            get;
            set;
        }

        public long newSpace
        {
            get;
            set;
        }

        public SpaceIncreasedEventArgs(RemoteCommands.SpaceType spaceType, long newSpace)
        {
            this.spaceType = spaceType;
            this.newSpace = newSpace;
        }
    }

    /// <summary>
    /// Holds counts from a finished backup; for example, new BackupCompleteArgs(3, 7) gives
    /// filesAdded 3 and filesUpdated 7, with no total or check kept.
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public class BackupCompleteArgs : EventArgs
    {
        public long filesAdded
        {
            get;
            set;
        }

        public long filesUpdated
        {
            get;
            set;
        }

        public BackupCompleteArgs(long added, long updated)
        {
            this.filesAdded = added;
            this.filesUpdated = updated;
        }
    }
}
