/*
 * Works out license and storage limits from settings and from sums over the file_journal table in
 * the file cache database. Space checks turn megabyte limits into bytes and subtract usage. Trial
 * checks combine remaining space with the backup file count. userLicenseStatus derives backup and
 * sync license states from the licence id, trial days, expiry date and primary-computer settings.
 * syncLicenseCheck and backupLicenseCheck log that state and signal the other process when it is
 * not OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using RalraRex.DatabaseV2;
using RalraRex.InterApp.Remoting.ClientServer;
using RalraRex.Utilities;

namespace RalraRex.ResourceLimits
{
    /// <summary>
    /// Limit file count if on trial at 30 files.
    /// Restrict if user on trial reaches the file count or runs out of space.
    /// </summary>
    [ComVisible(false)]
    public static class ResourceLimits
    {
        public const long TRIAL_FILE_LIMIT = 30;

        public const long TRIAL_EFFECTIVE_OUTOFSPACE = 102400;

        public static long syncSpaceRemaining()
        {
            // Usage counts only journal rows whose path begins with the {syncfolder} prefix and a
            // backslash.
            long usedSpace = StandardQueries.executeScalarLong("SELECT SUM(size) as sumSize FROM file_journal WHERE path like'{syncfolder}\\%'", DB.file_cache);

            var syncFolderLimit = 0L;
            long.TryParse(Settings.GetSetting(Settings.SettingKey.SyncFolderResourceLimit).value, out syncFolderLimit);

            // Shifting left by 20 turns megabytes into bytes, so 500 becomes 524288000. An
            // unparsable setting gives 0, and the result is then minus the used bytes.
            syncFolderLimit = syncFolderLimit << 20; //MB. 1024 * 1024 bytes
            return syncFolderLimit - usedSpace; 
        }

        public static long backupSpaceRemaining()
        {
            var accountLimit = 0L;

            var bytesUsed = StandardQueries.executeScalarLong("SELECT SUM(size) FROM file_journal WHERE path like '{source:%'", DB.file_cache);
            var storedBytesUsed = 0L;
            long.TryParse(Settings.GetSetting(Settings.SettingKey.BackupSpaceUsed).value, out storedBytesUsed);
            // The larger of the journal sum and the stored BackupSpaceUsed setting is taken as
            // usage.
            if (storedBytesUsed > bytesUsed)
            {
                bytesUsed = storedBytesUsed;
            }

            long.TryParse(Settings.GetSetting(Settings.SettingKey.ResourceLimit).value, out accountLimit);
            accountLimit = accountLimit << 20; //MB. 1024 * 1024 bytes

            return accountLimit - bytesUsed;
        }

        public static bool trialLimitationReached()
        {
            long space = backupSpaceRemaining();
            var stats = getBackupStats();
            long fileCount = stats.fileCount;

            // The trial limit is reached at 30 or more backed-up files, or when no more than
            // 102400 bytes (100 KB) remain.
            if (fileCount >= TRIAL_FILE_LIMIT || space <= TRIAL_EFFECTIVE_OUTOFSPACE)
            {
                return true;
            }

            return false;
  
        }

        public static LicenseStatus userLicenseStatus()
        {
            LicenseStatus state = new LicenseStatus();
            state.backupLicenseState = LicenseState.OK;
            state.syncLicenseState = LicenseState.OK;

            var daysLeft = 0;
            // TryParse sets the value to 0 when the setting is unparsable, so trial days and
            // licence id then read as 0.
            Int32.TryParse(Settings.GetSetting(Settings.SettingKey.TrialDaysLeft).value, out daysLeft);

            var licenceId = 0;
            Int32.TryParse(Settings.GetSetting(Settings.SettingKey.LicenceID).value, out licenceId);

            // A licence id of 0 means no licence. With no days left, backup is marked
            // TRIAL_EXPIRED.
            if (licenceId == 0)
            {
                if (daysLeft <= 0)
                {
                    state.backupLicenseState = LicenseState.TRIAL_EXPIRED;
                }
            }

            var dt = DateTime.MinValue;
            DateTime.TryParse(Settings.GetSetting(Settings.SettingKey.LicenceExpiryDate).value, out dt);

            // When LicenceExpiryDate does not parse, the older LicenceExpiry integer setting is
            // converted through StackCommon.Timestamp, but only if it is nonzero.
            if (dt == DateTime.MinValue)
            {
                //Check for legacy format. UNIX time date as decimal
                var unixtimeString = 0;
                Int32.TryParse(Settings.GetSetting(Settings.SettingKey.LicenceExpiry).value, out unixtimeString);
                if (unixtimeString != 0)
                {
                    dt = StackCommon.Timestamp(unixtimeString);
                }
            }

            var primaryComputer = true;
            // bool.TryParse sets the value to false on a missing or unparsable value, so the
            // initial true does not survive a bad setting.
            bool.TryParse(Settings.GetSetting(Settings.SettingKey.PrimaryComputer).value, out primaryComputer);

            // A licensed user whose expiry has passed gets LICENSE_EXPIRED; an expiry that never
            // parsed stays at DateTime.MinValue and counts as passed. Without a licence, a
            // non-primary computer gets OVER_COMPUTER_LIMIT, which replaces any TRIAL_EXPIRED set
            // above.
            if (dt < DateTime.Now && licenceId > 0)
            {
                state.backupLicenseState = LicenseState.LICENSE_EXPIRED;
            }
            else if (!primaryComputer && licenceId == 0)
            {
                state.backupLicenseState = LicenseState.OVER_COMPUTER_LIMIT;
            }

            if (state.backupLicenseState == LicenseState.OK || Settings.GetSetting(Settings.SettingKey.SyncFolder).value.ToLower().Contains("true"))
            {
                state.syncLicenseState = LicenseState.OK;
            }

            return state;
        }


        public static bool syncLicenseCheck()
        {
            var licenseStatus = ResourceLimits.userLicenseStatus();
            Logger.logMessage(String.Format("License: sync={0}", licenseStatus.syncLicenseState.ToString()), Logger.LogFile.SYNC);
            if (licenseStatus.syncLicenseState != LicenseState.OK)
            {
                try
                {
                    // Failures while signalling are ignored; the caller still gets false.
                    SingleInstanceServers.commands.signalLicenseError();
                }
                catch (Exception e) { }

                return false;
            }
            return true;
        }

        public static bool backupLicenseCheck()
        {
            var licenseStatus = ResourceLimits.userLicenseStatus();
            Logger.logMessage(String.Format("License: backup={0}", licenseStatus.backupLicenseState.ToString()), Logger.LogFile.BACKUP);
            if (licenseStatus.backupLicenseState != LicenseState.OK)
            {
                try
                {
                    SingleInstanceServers.commands.signalLicenseError();
                }
                catch (Exception e) { }

                return false;
            }
            return true;
        }

        public static BackupQuickStat getBackupStats()
        {
            long fileCount = 0L;
            long totalSize = 0L;

            // Only journal rows under a {source: path whose hash is longer than 7 characters are
            // counted. Anything other than exactly one result row leaves both totals at 0.
            List<object> files = CollectionQueries.GetQueryResult("SELECT Count(*) as fileCount, Sum(size) as totalSize FROM file_journal WHERE path like '{source:%' AND length(hash)>7", DB.file_cache, typeof(FileStat));

            if (files.Count == 1)
            {
                var result = files[0] as FileStat;
                fileCount = result.fileCount;
                totalSize = result.totalSize;
            }

            var confirmedFileCount = 0L;
            long.TryParse(Settings.GetSetting(Settings.SettingKey.BackupFileCount).value, out confirmedFileCount);
            // The larger of the counted rows and the BackupFileCount setting is used as the file
            // count. totalSize always comes from the query.
            if (confirmedFileCount > fileCount)
            {
                fileCount = confirmedFileCount;
            }

            return new BackupQuickStat(fileCount, totalSize);
        }

        /// <summary>
        /// Returns milliseconds to wait after upload, before stopping DatabaseUpload process.
        /// </summary>
        /// <returns></returns>
        public static int getPostUploadDelay()
        {
            var state = ResourceLimits.getBackupStats();
            long size = state.totalSize;
            // Below 10 GiB of backed-up data there is no delay.
            if (size < 10L * 1024 * 1024 * 1024)
            {
                return 0;
            }

            long delay = 30 * 1000; //30 seconds + an additional 5 seconds for each 1GB over.
            // The delay is 5 seconds for each whole GiB above 10 GiB, using integer division. For
            // 12.5 GiB the excess is 2.5 GiB, which counts as 2, giving 30000 + 10000 = 40000 ms.
            delay += (size - (10L * 1024 * 1024 * 1024)) / (1024 * 1024 * 1024) * (5 * 1000);

            return (int)delay;
        }
    }

    internal class FileStat
    {
        public long fileCount;
        public long totalSize;
    }

    [ComVisible(false)]
    public class BackupQuickStat
    {
        public long fileCount
        {
            get;
            set;
        }

        public long totalSize
        {
            get;
            set;
        }

        public BackupQuickStat(long files, long size)
        {
            fileCount = files;
            totalSize = size;
        }
    }
    /// <summary>
    /// Containing for flags indicating license limitations. 
    /// </summary>
    [ComVisible(false)]
    public class LicenseStatus
    {
        public LicenseState backupLicenseState;
        public LicenseState syncLicenseState;

        public LicenseStatus()
        {
        }

        public LicenseStatus(LicenseState backupLicenseState, LicenseState syncLicenseState)
        {
            this.backupLicenseState = backupLicenseState;
            this.syncLicenseState = syncLicenseState;
        }
    }

}
