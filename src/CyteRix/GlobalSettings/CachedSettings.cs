using EvveLio.Request.RequestObjects;

namespace RalraRex
{
    /// <summary>
    /// The settings read most, loaded from the settings database; each property bears the name
    /// of its SettingKey.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CachedSettings
    {
        public string SubscriptionType { get; set; } = "";
        public string LicenceExpiry { get; set; } = "";
        public string ComputerIdentity { get; set; } = "";
        public string DeviceName { get; set; } = "";
        public string ScheduleType { get; set; } = "";
        public long LicenceID { get; set; }
        public long ResourceLimit { get; set; }
        public long SyncFolderResourceLimit { get; set; }
        public long BackupUserMaxFileSize { get; set; }
        public long FileSizeLimit { get; set; }
        public bool UnlimitedPlan { get; set; }
        public bool AutoVideoBackup { get; set; }
        public bool HasMaxFileSizeUpgrade { get; set; }
        public bool AllowNetworkDrives { get; set; }
        public bool AllowAllExternalDrives { get; set; }
        public bool HourlyBackup { get; set; }
        public bool SuppressShowAutoDetectedRedirectPrompt { get; set; }
        public DeviceType ComputerType { get; set; }

        public long ResourceLimitAsBytes
        {
            get { return ResourceLimit << 20; }
        }

        public long SyncFolderResourceLimitAsBytes
        {
            get { return SyncFolderResourceLimit << 20; }
        }
    }
}
