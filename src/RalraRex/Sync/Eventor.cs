using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using RalraRex.Database;
using RalraRex.DatabaseV2;
using RalraRex.RemoteData.FileManagement;
using RalraRex.Utilities;
using EvveLio.Request.RequestObjects;
using EvveLio.Support;
using MellaTix;
using MellaTix.Utilities;

namespace RalraRex.Sync
{
    [ComVisible(false)]
    public class Eventor
    {
        protected Thread _listenerThread;
        
        protected QueueMarshall _queueMarshall;

        protected FileManagement _fileManagement;

        protected string _syncPath;

        protected FileSystemWatcher _fileWatcher;

        protected FileSystemWatcher _folderWatcher;

        public Eventor()
        {
            this._queueMarshall = new QueueMarshall(Initiator.EVENTOR);
        }

        public bool isRunning()
        {
            if (this._listenerThread != null && this._listenerThread.IsAlive)
            {
                return true;
            }
            return false;
        }

        public void startListening(string syncPath)
        {
            // A second call while the thread is alive is ignored, so the path of a running watcher
            // never changes.
            if (!this.isRunning())
            {
                this._syncPath = syncPath;
                this._listenerThread = new Thread(new ThreadStart(this.listen));
                this._listenerThread.IsBackground = true;
                this._listenerThread.Priority = ThreadPriority.Lowest;
                this._listenerThread.Name = "Eventor Thread";
                this._listenerThread.Start();
            }
        }

        /// <summary>
        /// The watchers are kept in fields so they stay alive and keep raising events after the
        /// thread ends, as soon as this method returns.
        /// </summary>
        private void listen()
        {
            // Create a new FileSystemWatcher and set its properties.
            FileSystemWatcher fileWatcher = new FileSystemWatcher();
            // 64 KB event buffer (4096 * 16); bursts that exceed it raise Error, and that handler
            // logs the lost changes.
            fileWatcher.InternalBufferSize = (4096*16);
            fileWatcher.IncludeSubdirectories = true;
            fileWatcher.Path = this._syncPath;
            // Only name and last-write changes are watched, so attribute or security changes alone
            // queue nothing.
            fileWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
            
            // Add event handlers.
            fileWatcher.Changed += new FileSystemEventHandler(this.fileWatcher_Changed);
            fileWatcher.Created += new FileSystemEventHandler(this.fileWatcher_Created);
            fileWatcher.Deleted += new FileSystemEventHandler(this.fileWatcher_Deleted);
            fileWatcher.Renamed += new RenamedEventHandler(this.fileWatcher_Renamed);

            // Begin watching.
            fileWatcher.EnableRaisingEvents = true;
            
            //Subscribe to the buffer overflow problems warn
            fileWatcher.Error += new ErrorEventHandler(fileWatcher_Error);

            //We need a filewatcher for the folders too because FILE watcher doesn't look for folders with files inside them!

            FileSystemWatcher folderWatcher = new FileSystemWatcher(_syncPath);
            folderWatcher.InternalBufferSize = (4096 * 16);
            // Directory-name changes need their own watcher because the file watcher does not
            // report folder creation, deletion or renames.
            folderWatcher.NotifyFilter = NotifyFilters.DirectoryName;
            folderWatcher.IncludeSubdirectories = true;

            //Add event handlers.
            folderWatcher.Created += new FileSystemEventHandler(folderWatcher_Created);
            folderWatcher.Deleted += new FileSystemEventHandler(folderWatcher_Deleted);
            folderWatcher.Renamed += new RenamedEventHandler(folderWatcher_Renamed);

            // Begin watching.
            folderWatcher.EnableRaisingEvents = true;

            //Subscribe to the buffer overflow problems warn
            folderWatcher.Error += new ErrorEventHandler(fileWatcher_Error);

            this._fileWatcher = fileWatcher;
            this._folderWatcher = folderWatcher;
        }

        private void fileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            //Quickly filter for obvious junk
            if (!e.FullPath.ToLower().EndsWith("tmp") && !e.FullPath.ToLower().EndsWith("conflict"))
            {
                this._queueMarshall.addToUploadQueue(e.FullPath);
            }
        }

        private void fileWatcher_Created(object sender, FileSystemEventArgs e)
        {
            if (!e.FullPath.ToLower().EndsWith("tmp") && !e.FullPath.ToLower().EndsWith("conflict")) //Don't add tmp or conflict files.
            {
                 this._queueMarshall.addToUploadQueue(e.FullPath);
            }
        }

        private void fileWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            // Deletion is queued only if the file is really gone when the event is handled, which
            // ignores a delete followed by a quick re-create.
            if (!File.Exists(e.FullPath))
            {
                this._queueMarshall.addOutgoingAction(ResourceType.file, ActionType.DELETE, e.FullPath, e.FullPath);
            }
        }

        private void fileWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            //Filter out files that are not allowed.
            if (FileFilter.fileIsAllowed(e.FullPath, new SyncFilterConfiguration(), new FileInfo(e.FullPath).Attributes))
                this._queueMarshall.addOutgoingAction(ResourceType.file, ActionType.RENAME, e.FullPath, e.OldFullPath);
        }

        private void folderWatcher_Renamed(object sender, RenamedEventArgs e)
        {
                this._queueMarshall.addOutgoingAction(ResourceType.folder, ActionType.RENAME, e.FullPath, e.OldFullPath);
        }

        private void folderWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            this._queueMarshall.addOutgoingAction(ResourceType.folder, ActionType.DELETE, e.FullPath, e.FullPath);
        }

        private void folderWatcher_Created(object sender, FileSystemEventArgs e)
        {
            this._queueMarshall.addOutgoingAction(ResourceType.folder, ActionType.MAKE_DIR, e.FullPath, e.FullPath);
        }

        private void fileWatcher_Error(object sender, ErrorEventArgs e)
        {
            Utilities.Logger.logException(e.GetException(), Utilities.Logger.LogFile.SYNC);
        }

    }
}
