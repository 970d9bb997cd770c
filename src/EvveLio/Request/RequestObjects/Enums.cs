using System;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public enum DataSet { backup, sync }

    [ComVisible(false)]
    public enum OperationResult { success, fail, nochange }

    [ComVisible(false)]
    public enum BackupType { Deletion, DragDrop }

    [ComVisible(false)]
    public enum BackupStatus { initiated, completed }

    /// <summary>
    /// Flags, so a mask can filter several states at once (0 keeps everything).
    /// </summary>
    [Flags]
    [ComVisible(false)]
    public enum ResourceStatus { initiated = 1, uploading = 2, unknown = 4, active = 8, deleted = 16 }

    [ComVisible(false)]
    public enum ResourceType { file, folder }

    [ComVisible(false)]
    public enum SyncEvent { create, update, rename, remove }

    [ComVisible(false)]
    public enum DeviceType { desktop, laptop }
}
