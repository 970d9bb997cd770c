/*
 * Keeps the program's settings in a local settings database and mirrors them into an in-memory
 * CachedSettings object. Reads and writes go through GetSetting and SetValue, which key rows by
 * the SettingKey name; SetValue also copies the new value into a same-named cache property by
 * reflection. The cachedSettings getter loads the cache on first use and, about every ten minutes,
 * starts a background Import that pulls licence, usage, account and external-drive data from the
 * server through ALTANIXClient and stores each value with SetValue. Changes are then announced
 * through static events when running as the APP consumer, or through
 * SingleInstanceServers.commands when running as the SERVICE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using Newtonsoft.Json;
using RalraRex;
using RalraRex.Database;
using RemoteData = CyteRix.RemoteData;
using RalraRex.DatabaseV2;
using RalraRex.Utilities;
using System.Runtime.InteropServices;
using CyteRix.Models;
using System.Reflection;
using RalraRex.InterApp;
using RalraRex.InterApp.Remoting.ClientServer;
using RalraRex.InterApp.Remoting;
using RalraRex.InterApp.Remoting.RemotedObjects;

namespace RalraRex
{
    [ComVisibleAttribute(false)]
    public class Settings
    {
        /// <summary>
        /// Time of the last successful import for each ImportFlags section; only written after that
        /// section's import completes without throwing, so a failed section is retried on the next
        /// sync.
        /// </summary>
        private static Dictionary<ImportFlags, DateTime> _settingsTimes = new Dictionary<ImportFlags,DateTime>();
        public static event EventHandler SettingsChaged;
        public static event EventHandler<SpaceIncreasedEventArgs> SpaceIncreased;
        public static event EventHandler UpgradedFromTrial;
        public static event EventHandler ExternalDriveLicencesUpdated;
        public static event EventHandler MaxFileSizeUpgraded;
        public static event EventHandler AutoVideoUpgraded;
        public static event EventHandler NetworkBackupUpgraded;
        public static event EventHandler HourlyBackupUpgraded;
        
        /// <summary>
        /// Created lazily the first time TriggerSettingsChangedEvent runs in the APP consumer, then
        /// reused for later commands.
        /// </summary>
        private static SingleCommanderClient commands = null;

        static string _appVersion = "";
        public static string appVersion
        {
            get { return _appVersion; }
            set { _appVersion = value; }
        }

        /// <summary>
        /// Chooses how changes are announced: APP raises the static events in this process, SERVICE
        /// signals through SingleInstanceServers.commands.
        /// </summary>
        public static SettingsConsumer settingsConsumer
        {
            get;
            set;
        }
        /// <summary>
        /// Environment.TickCount value in milliseconds at the last sync; zero means no sync has run
        /// yet in this process.
        /// </summary>
        static long lastSettingsUpdate = 0;
        private static CachedSettings _cachedSettings;
        /// <summary>
        /// Returns the current cache straight away; any import it starts runs on a background
        /// thread, and its results arrive later through SetValue. Any exception in the getter makes
        /// it return null.
        /// </summary>
        public static CachedSettings cachedSettings
        {
            get
            {
                try
                {
                    // First access builds the cache from the database and starts the timer.
                    if (_cachedSettings == null)
                    {
                        populateCacheFromDB();

                        settingsTimer = new System.Timers.Timer(10 * 60 * 1000);      //10 minutes
                        settingsTimer.Elapsed += new System.Timers.ElapsedEventHandler(settingsTimer_Elapsed);
                        settingsTimer.Start();
                    }

                    //Sync settings.
                    if (lastSettingsUpdate == 0 || (Environment.TickCount - lastSettingsUpdate) > (10 * 60 * 1000))
                    {
                        // Usage and account details are always requested: 0x01 | 0x04 | 0x10 gives
                        // 0x15.
                        ImportFlags importFlags = ImportFlags.DEVICE_USAGE |
                                                  ImportFlags.ACCOUNT_USAGE |
                                                  ImportFlags.ACCOUNT_DETAILS;

                        // The licence and drive sections are added only if they have never
                        // succeeded or last succeeded over 60 minutes ago; when all three are due
                        // the flags become 0x15 | 0x08 | 0x02 | 0x20 = 0x3F.
                        if (!_settingsTimes.ContainsKey(ImportFlags.ACCOUNT_LICENCE) || (DateTime.Now - _settingsTimes[ImportFlags.ACCOUNT_LICENCE]).TotalMinutes > 60)
                            importFlags |= ImportFlags.ACCOUNT_LICENCE;
                        if (!_settingsTimes.ContainsKey(ImportFlags.DEVICE_LICENCE) || (DateTime.Now - _settingsTimes[ImportFlags.DEVICE_LICENCE]).TotalMinutes > 60)
                            importFlags |= ImportFlags.DEVICE_LICENCE;
                        if (!_settingsTimes.ContainsKey(ImportFlags.EXTERNAL_DRIVES) || (DateTime.Now - _settingsTimes[ImportFlags.EXTERNAL_DRIVES]).TotalMinutes > 60)
                            importFlags |= ImportFlags.EXTERNAL_DRIVES;

                        // Import returns at once, and it does nothing if an import thread is still
                        // running.
                        Import(importFlags);

                        lastSettingsUpdate = Environment.TickCount;
                    }

                    return _cachedSettings;
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            set { _cachedSettings = value; }
        }

        static System.Timers.Timer settingsTimer;
        static void settingsTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (isTrial) ;
        }

        /// <summary>
        /// Case-insensitive substring test, so a subscription type such as "Premium Trial" counts
        /// as a trial.
        /// </summary>
        public static bool isTrial
        {
            get { return cachedSettings.SubscriptionType.ToLower().Contains("trial"); }
        }

        public static bool IsFreeAccount
        {
            get { return cachedSettings.SubscriptionType.ToLower().Contains("free"); }
        }

        /// <summary>
        /// True only when the account is not a trial, has a positive LicenceID, and LicenceExpiry
        /// parses as an int whose StackCommon.Timestamp conversion is earlier than now; an
        /// unparsable value gives false.
        /// </summary>
        public static bool isNotTrialAndLicenseIsExpired
        {
            get
            {
                if (!isTrial && cachedSettings.LicenceID > 0)
                {
                    int license_expiry;
                    if (int.TryParse(cachedSettings.LicenceExpiry, out license_expiry))
                    {
                        DateTime expiry = StackCommon.Timestamp(license_expiry);
                        if (expiry < DateTime.Now)
                            return true;
                    }
                }
                return false;
            }
        }

        private static NetworkShareACL _networkShareACL = null;
        /// <summary>
        /// Built once on first use from the NAL setting and the computer identity;
        /// refreshNetworkACL rebuilds it after NAL changes.
        /// </summary>
        public static NetworkShareACL networkShareACL
        {
            get
            {
                if (_networkShareACL == null)
                {
                    _networkShareACL = new NetworkShareACL(GetSetting(SettingKey.NAL).value, cachedSettings.ComputerIdentity);
                }
                return _networkShareACL;
            }
        }

        public static void refreshNetworkACL()
        {
            _networkShareACL = new NetworkShareACL(GetSetting(SettingKey.NAL).value, cachedSettings.ComputerIdentity);
        }

        /// <summary>
        /// The setting holds drive names separated by '|', so "C:|D:" gives ["C:", "D:"], and an
        /// empty value gives a list holding one empty string.
        /// </summary>
        public static List<string> EnabledVSSDrives
        {
            get
            {
                string[] driveArray = GetSetting(SettingKey.EnabledVSSDrives).value.Split('|');
                List<string> result = new List<string>();
                result.AddRange(driveArray);

                return result;
            }
        }

        /// <summary>
        /// The setting holds a JSON array of serial numbers. A JSON null or any deserialisation
        /// error yields an empty list, so callers never get null from this method.
        /// </summary>
        public static List<string> getLicencedExternalDeviceSerialNumbers()
        {
            List<string> result = new List<string>();

            try
            {
                result = JsonConvert.DeserializeObject<List<string>>(GetSetting(SettingKey.ExternalLicences).value);
                if (result == null)
                {
                    result = new List<string>();
                }
            }
            catch (Exception ex)
            {
            }

            return result;
        }

        /// <summary>
        /// Same JSON-array handling as the licensed list, but for drives the server already knows
        /// about.
        /// </summary>
        public static List<string> getRemoteKnownExternalDrives()
        {
            List<string> result = new List<string>();

            try
            {
                result = JsonConvert.DeserializeObject<List<string>>(GetSetting(SettingKey.RemoteKnownDrives).value);
                if (result == null)
                {
                    result = new List<string>();
                }
            }
            catch (Exception ex)
            {
            }

            return result;

        }

        /// <summary>
        /// Runs the upload on a thread-pool thread; nothing waits for it or sees its failures.
        /// </summary>
        public static void sendExternalDriveListToServerAsync()
        {
            try
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(sendExternalDriveListToServer));
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Registers with the server every connected removable drive whose serial is not yet in the
        /// known list, then saves the updated known list.
        /// </summary>
        private static void sendExternalDriveListToServer(object o = null)
        {
            List<string> remoteKnownExternalDrives = getRemoteKnownExternalDrives();
            List<EvveLio.Request.RequestObjects.Drive.ExternalDriveCreateRequest> driveCreateRequests = new List<EvveLio.Request.RequestObjects.Drive.ExternalDriveCreateRequest>();

            List<RemovableDeviceInfo> currentConnectedExternalDrives = RemovableDeviceInfo.list();
            foreach (var extDrive in currentConnectedExternalDrives)
            {
                // Drives already in the known list are skipped, so each serial is sent once until
                // the server confirms it.
                if (!remoteKnownExternalDrives.Contains(extDrive.Serial))
                {
                    // The model is used as the name as well.
                    driveCreateRequests.Add(new EvveLio.Request.RequestObjects.Drive.ExternalDriveCreateRequest
                    {
                        capacity = extDrive.Capacity,
                        model = extDrive.Model,
                        name = extDrive.Model,
                        partitions = extDrive.Partitions,
                        unique_id = extDrive.Serial
                    });
                }
            }

            using (ALTANIXClient client = new ALTANIXClient())
            {
                foreach (var driveInfo in driveCreateRequests)
                {
                    try
                    {
                        var result = client.sendExternalDeviceDetails(driveInfo);
                        // Only a positive drive_id marks the drive as known; a failed or rejected
                        // request leaves it out so the next run sends it again.
                        if (result.drive_id > 0)
                        {
                            remoteKnownExternalDrives.Add(driveInfo.unique_id);
                        }
                    }
                    catch(Exception ex)
                    {
                        Logger.logException(ex, Logger.LogFile.SETTINGS);
                    }
                }
            }

            // Saved even if every request failed, in which case it writes back the list it read.
            SetValue(SettingKey.RemoteKnownDrives, JsonConvert.SerializeObject(remoteKnownExternalDrives));
        }

        /// <summary>
        /// Resolved once, when the class is first used.
        /// </summary>
        static string dbPath = RalraRex.Database.DBUtils.getSettingsDBPath();
        /// <summary>
        /// Opens a new DataController for each call and loads the row whose key is the enum
        /// member's name. Exceptions from Load reach the caller, but the controller is still
        /// disposed.
        /// </summary>
        public static RalraRex.DatabaseV2.settings GetSetting(SettingKey key)
        {
            var dc = new DataController(dbPath, RalraRex.DatabaseV2.DB.settings);

            var searchParam = new RalraRex.DatabaseV2.settings()
            {
                key = key.ToString()
            };

            var setting = searchParam;
            try
            {
                setting.Load(dc);
            }
            finally
            {
                dc.Dispose();
            }

            return setting;
        }

        /// <summary>
        /// Writes the value to the database, then updates the matching cache property if there is
        /// one. Returns the result of Save, or 0 if opening or saving throws; failures while
        /// updating the cache are swallowed and do not change the return value.
        /// </summary>
        public static int SetValue(SettingKey key, string value)
        {
            try
            {
                var dc = new DataController(DBUtils.getSettingsDBPath(), RalraRex.DatabaseV2.DB.settings);
                var saveParam = new RalraRex.DatabaseV2.settings();
                saveParam.Populate(key.ToString(), value);

                int ret = saveParam.Save(dc);
                dc.Dispose();

                try
                {
                    //Update _cachedSettings
                    if (_cachedSettings != null)
                    {
                        // The cache property is found by the exact key name, so only keys with a
                        // same-named CachedSettings property are mirrored.
                        PropertyInfo propInfo = _cachedSettings.GetType().GetProperty(key.ToString());
                        if (propInfo != null)
                        {
                            // Enum properties are parsed by name, ignoring case; other types go
                            // through their TypeConverter, for example "True" to bool or "5120" to
                            // a number.
                            if (propInfo.PropertyType.BaseType == typeof(Enum))
                            {
                                propInfo.SetValue(_cachedSettings, Enum.Parse(propInfo.PropertyType, value, true), null);
                            }
                            else
                            {
                                System.ComponentModel.TypeConverter tc = System.ComponentModel.TypeDescriptor.GetConverter(propInfo.PropertyType);
                                propInfo.SetValue(_cachedSettings, tc.ConvertFrom(value), null);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }

                return ret;
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Raises SettingsChaged with a null sender, refreshes the performance monitor's
        /// preferences, and in the APP consumer also sends CLIENT_CHANGED_PERFORMANCE_SETTING
        /// through the shared command client.
        /// </summary>
        public static void TriggerSettingsChangedEvent()
        {
            if (SettingsChaged != null)
                SettingsChaged(null, new EventArgs());

            // let everyone know that the setting has been changed
            try
            {
                CyteRix.RemoteData.Backup.PerformanceMonitor.refreshPreferences();

                if (settingsConsumer == Settings.SettingsConsumer.APP)
                {
                    if (commands == null) commands = new SingleCommanderClient();
                    commands.runCommandAsync(SafeClientCommands.COMMAND.CLIENT_CHANGED_PERFORMANCE_SETTING);
                }
            }
            catch(Exception ex)
            {
                Logger.logException(ex, Logger.LogFile.SETTINGS);
            }
        }

        static Thread sendSettingsThread = null;
        /// <summary>
        /// At most one send thread runs at a time; a call made while one is alive is ignored rather
        /// than queued.
        /// </summary>
        public static void sendDeviceSettingsToSiteAsync()
        {
            try
            {
                if (sendSettingsThread != null && sendSettingsThread.IsAlive) return;
                sendSettingsThread = new Thread(new ThreadStart(sendDeviceSettingsToSite));
                sendSettingsThread.IsBackground = true;
                sendSettingsThread.Start();
            }
            catch(Exception ex)
            {
            }
        }

        /// <summary>
        /// Sends the cached device name and computer type; every failure is swallowed.
        /// </summary>
        private static void sendDeviceSettingsToSite()
        {
            try
            {
                using (ALTANIXClient client = new ALTANIXClient())
                {
                    client.setDeviceSettings(cachedSettings.DeviceName, cachedSettings.ComputerType);
                }
            }
            catch (Exception ex)
            {
            }
        }

        //load from server and save in local db
        public enum ImportFlags
        {
            DEVICE_USAGE = 0x01,
            DEVICE_LICENCE = 0x02,
            ACCOUNT_USAGE = 0x04,
            ACCOUNT_LICENCE = 0x08,
            ACCOUNT_DETAILS = 0x10,
            EXTERNAL_DRIVES = 0x20,
        }

        static Thread importThread = null;
        /// <summary>
        /// Starts ImportThread on a background thread. If an earlier import is still running, the
        /// call returns and its flags are not merged or queued.
        /// </summary>
        public static void Import(ImportFlags importFlags)
        {
            try
            {
                if (importThread != null && importThread.IsAlive) return;
                var tsp = new ParameterizedThreadStart(ImportThread);
                importThread = new Thread(tsp);
                importThread.IsBackground = true;
                importThread.Start(importFlags);
            }
            catch (Exception ex)
            {
                Logger.logException(ex, Logger.LogFile.CORE);
            }
        }

        /// <summary>
        /// Imports the sections chosen by the flags in a fixed order: account licence, external
        /// drives, device licence, device usage, account details. Each section has its own try, so
        /// one failure does not stop the rest. The settings-changed event is raised once at the
        /// end, even after failures.
        /// </summary>
        public static void ImportThread(object param)
        {
            // Default used when the parameter cannot be unboxed as ImportFlags (for example null);
            // it covers the two usage and two licence sections but not account details or external
            // drives.
            ImportFlags importFlag = ImportFlags.DEVICE_USAGE | ImportFlags.DEVICE_LICENCE | ImportFlags.ACCOUNT_USAGE | ImportFlags.ACCOUNT_LICENCE;
            try
            {
                using (ALTANIXClient client = new ALTANIXClient())
                {
                    try
                    {
                        importFlag = (ImportFlags)param;
                    }
                    catch (Exception ex) { }

                    //Account Licence
                    if ((importFlag & ImportFlags.ACCOUNT_LICENCE) > 0)
                        try
                        {
                            // Account licence goes first, which sets the file-size and upgrade
                            // flags before the device licence is read.
                            importAccountLicenseSettings(false, client);
                            _settingsTimes[ImportFlags.ACCOUNT_LICENCE] = DateTime.Now;
                        }
                        catch (Exception ex) { }
                                        
                    //External Drive Licenses
                    if ((importFlag & ImportFlags.EXTERNAL_DRIVES) > 0)
                        try
                        {
                            importExternalDriveLicences(client);
                            _settingsTimes[ImportFlags.EXTERNAL_DRIVES] = DateTime.Now;
                        }
                        catch (Exception ex) { }

                    //Device Licence
                    if ((importFlag & ImportFlags.DEVICE_LICENCE) > 0)
                        try
                        {
                            importDeviceLicenseSettings(false, client);
                            _settingsTimes[ImportFlags.DEVICE_LICENCE] = DateTime.Now;
                        }
                        catch (Exception ex) { }

                    //Device Usage
                    if ((importFlag & ImportFlags.DEVICE_USAGE) > 0)
                        try
                        {
                            importDeviceUsageStats(false, client);
                            _settingsTimes[ImportFlags.DEVICE_USAGE] = DateTime.Now;
                        }
                        catch (Exception ex) { }

                    if ((importFlag & ImportFlags.ACCOUNT_DETAILS) > 0)
                        try
                        {
                            importAccountDetails(false, client);
                            _settingsTimes[ImportFlags.ACCOUNT_DETAILS] = DateTime.Now;
                        }
                        catch (Exception ex) { }
                }
            }
            catch (Exception ex)
            {
                Logger.logException(ex, Logger.LogFile.SETTINGS);
            }

            TriggerSettingsChangedEvent();
        }

        /// <summary>
        /// Stores the device licence and compares it with the values captured before the write, to
        /// detect an upgrade from trial or a larger space limit. The previous values must be read
        /// before the SetValue calls, because SetValue updates the same cache.
        /// </summary>
        static void importDeviceLicenseSettings(bool triggerSettingsChanged, ALTANIXClient client)
        {
            var settings = client.getDeviceLicence();

            bool previouslyTrial = isTrial;
            bool previousUnlimited = cachedSettings.UnlimitedPlan;
            long previousLimit = cachedSettings.ResourceLimit;
            long previousSyncLimit = cachedSettings.SyncFolderResourceLimit;

            // LicenceExpiry holds the StackCommon.Timestamp value as text, and
            // isNotTrialAndLicenseIsExpired reads it back; LicenceExpiryDate holds the date's own
            // text form.
            SetValue(SettingKey.LicenceExpiry, ((long)RalraRex.StackCommon.Timestamp(settings.expiry_date)).ToString());
            SetValue(SettingKey.LicenceExpiryDate, settings.expiry_date.ToString());
            SetValue(SettingKey.LicenceID, settings.licence_id.ToString());
            SetValue(SettingKey.SubscriptionType, settings.licence_type);
            // Bytes are shifted down to megabytes: 5368709120 >> 20 = 5120.
            SetValue(SettingKey.ResourceLimit, (settings.space_allocated >> 20).ToString());
            SetValue(SettingKey.UnlimitedPlan, settings.unlimited.ToString());
            SetValue(SettingKey.PlanDescription, settings.licence_display);
            SetValue(SettingKey.PrimaryComputer, settings.primary_device.ToString());
            SetValue(SettingKey.PoweredBy, settings.powered_by);

            // Whole days are kept by truncation: an expiry 3.7 days away stores 3.
            if (isTrial) SetValue(SettingKey.TrialDaysLeft, ((long)(settings.expiry_date - DateTime.Now).TotalDays).ToString());

            //Upgrade
            if (previouslyTrial && !isTrial)
            {
                try
                {
                    //If upgraded then set max file size to 500 MB, so user is able to upload large files

                    try
                    {
                        SetValue(SettingKey.BackupUserMaxFileSize, "500");    //500 MB
                    }
                    catch (Exception ex) { }

                    // The APP consumer raises UpgradedFromTrial, starts the service and queues a
                    // backup; the service instead signals the same through
                    // SingleInstanceServers.commands.
                    if (settingsConsumer == SettingsConsumer.APP)
                    {
                        if (UpgradedFromTrial != null)
                            UpgradedFromTrial(null, new EventArgs());

                        ServiceStarter.startService(true);
                        SafeClientCommands.runSafeCommandAsync(SafeClientCommands.COMMAND.START_BACKUP);
                    }
                    else
                    {
                        SingleInstanceServers.commands.signalUpgradedFromTrial();
                        SingleInstanceServers.commands.signalStartBackup();
                    }                    
                }
                catch (Exception ex)
                {
                    Logger.logException(ex, Logger.LogFile.SETTINGS);
                }
            }

            //Space Increased            
            if (!previouslyTrial && !previousUnlimited) 
            {
                if (previousLimit < cachedSettings.ResourceLimit)
                {
                    try
                    {
                        if (settingsConsumer == SettingsConsumer.APP)
                        {
                            if (SpaceIncreased != null)
                                SpaceIncreased(null, new SpaceIncreasedEventArgs(RemoteCommands.SpaceType.BACKUP, cachedSettings.ResourceLimitAsBytes));
                        }
                        else if (settingsConsumer == SettingsConsumer.SERVICE)
                        {
                            SingleInstanceServers.commands.signalSpaceIncreased(RemoteCommands.SpaceType.BACKUP, cachedSettings.ResourceLimitAsBytes);
                        }
                    }
                    catch (Exception ex)
                    {                        
                    }
                }
                else if (previousSyncLimit < cachedSettings.SyncFolderResourceLimit)
                {
                    try
                    {
                        if (settingsConsumer == SettingsConsumer.APP)
                        {
                            SpaceIncreased(null, new SpaceIncreasedEventArgs(RemoteCommands.SpaceType.SYNC, cachedSettings.SyncFolderResourceLimitAsBytes));
                        }
                        else if (settingsConsumer == SettingsConsumer.SERVICE)
                        {
                            SingleInstanceServers.commands.signalSpaceIncreased(RemoteCommands.SpaceType.SYNC, cachedSettings.SyncFolderResourceLimitAsBytes);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

            if (triggerSettingsChanged) TriggerSettingsChangedEvent();
        }

        /// <summary>
        /// Stores the byte and file counts reported for this device.
        /// </summary>
        static void importDeviceUsageStats(bool triggerSettingsChanged, ALTANIXClient client)
        {
            var settings = client.getDeviceUsage();

            SetValue(SettingKey.BackupSpaceUsed, settings.backup_bytes_stored.ToString());
            SetValue(SettingKey.BackupFileCount, settings.backup_files_stored.ToString());
            SetValue(SettingKey.SyncSpaceUsed, settings.sync_bytes_stored.ToString());

            if (triggerSettingsChanged) TriggerSettingsChangedEvent();
        }

        /// <summary>
        /// True until the first account-licence import in this process has run, so that run records
        /// a baseline without raising upgrade events.
        /// </summary>
        static bool _skipUpsellEvents = true;

        /// <summary>
        /// Stores the account licence, then works out the upgradable features from the upgrade
        /// list. The previous feature flags are captured first so that later runs can raise an
        /// event for each feature that has just become enabled.
        /// </summary>
        static void importAccountLicenseSettings(bool triggerSettingsChanged, ALTANIXClient client)
        {
            bool previousAutoVideoBackup = cachedSettings.AutoVideoBackup;
            bool previousHasMaxFileSizeUpgrade = cachedSettings.HasMaxFileSizeUpgrade;
            bool previousAllowNetworkDrives = cachedSettings.AllowNetworkDrives;
            bool previousAllowAllExternalDrives = cachedSettings.AllowAllExternalDrives;
            bool previousHourlyBackup = cachedSettings.HourlyBackup;

            var settings = client.getAccountLicence();
            RalraRex.Utilities.Logger.logMessage(JsonConvert.SerializeObject(settings), Logger.LogFile.SETTINGS);

            // Sync space is converted from bytes to megabytes with >> 20, as the device resource
            // limit is.
            SetValue(SettingKey.SyncFolderResourceLimit, (settings.sync_space >> 20).ToString());
            SetValue(SettingKey.AllowNetworkDrives, settings.allow_network_drives.ToString());
            SetValue(SettingKey.AllowAllExternalDrives, settings.allow_external_drives.ToString());
            SetValue(SettingKey.BusinessAccount, settings.business_account.ToString());
            SetValue(SettingKey.RestrictedFileSizeLimit, settings.restricted_size_limit.ToString());
            SetValue(SettingKey.HasActiveSubscription, settings.active_subscription.ToString());
            // Provisional value from the base licence only; it is overwritten below once upgrades
            // have been applied.
            SetValue(SettingKey.FileSizeLimit, (!settings.restricted_upload_size ? settings.upload_size_limit : settings.restricted_size_limit).ToString());
            SetValue(SettingKey.AccountDeleted, settings.account_deleted.ToString());
            SetValue(SettingKey.AllowBackupCompleteReport, settings.show_complete_report.ToString());

            //Resolve upgradable licences
            long fileSizeLimit = !settings.restricted_upload_size ? settings.upload_size_limit : settings.restricted_size_limit;
            bool hasMaxFileSizeUpgrade = !settings.restricted_upload_size;
            bool autoVideoBackup = settings.auto_video_backup;

            // Each hourly entry overwrites HourlyBackup, so with several hourly entries the last
            // one in the list decides.
            foreach (var upgrades in settings.upgrades)
            {
                //handle hourly upgrade
                if (upgrades.licence_type.ToLower().Contains("hourly"))
                {
                    if (upgrades.expiry_date < DateTime.Now)
                    {
                        SetValue(SettingKey.HourlyBackup, false.ToString());
                        // When hourly backup has expired, an "Hourly" schedule falls back to
                        // "Daily".
                        if (cachedSettings.ScheduleType == "Hourly")
                        {
                            SetValue(SettingKey.ScheduleType, "Daily");
                        }
                    }
                    else
                        SetValue(SettingKey.HourlyBackup, true.ToString());
                }

                //handle video upgrade
                if (!autoVideoBackup && upgrades.licence_type.ToLower().Contains("vid"))
                {
                    autoVideoBackup = upgrades.expiry_date > DateTime.Now;
                }

                //handle max file size upgrade
                if (!hasMaxFileSizeUpgrade && upgrades.licence_type.ToLower().Contains("filemax5"))
                {
                    bool expired = upgrades.expiry_date < DateTime.Now;
                    hasMaxFileSizeUpgrade = !expired;
                    fileSizeLimit = expired ? settings.restricted_size_limit : settings.upload_size_limit;
                }
            }

            SetValue(SettingKey.AutoVideoBackup, autoVideoBackup.ToString());
            SetValue(SettingKey.FileSizeLimit, fileSizeLimit.ToString());
            SetValue(SettingKey.HasMaxFileSizeUpgrade, hasMaxFileSizeUpgrade.ToString());
            SetValue(SettingKey.FileSizeLimitUpgradeableTo, settings.upload_size_limit.ToString());

            // Keeps the user's chosen maximum (MB) within the licence limit (bytes): 500 × 1024 ×
            // 1024 = 524288000 against a 104857600 limit resets the user maximum to 100.
            if(cachedSettings.BackupUserMaxFileSize * 1024 * 1024 > cachedSettings.FileSizeLimit)
            {
                SetValue(SettingKey.BackupUserMaxFileSize, (cachedSettings.FileSizeLimit / 1024 / 1024).ToString());
            }

            if (triggerSettingsChanged) TriggerSettingsChangedEvent();
            
            // Upsell events are raised only in the APP consumer, for non-trial accounts, after the
            // baseline run, and only for features that went from off to on.
            if(!_skipUpsellEvents && settingsConsumer == SettingsConsumer.APP && !isTrial)
            {
                if (!previousHasMaxFileSizeUpgrade && cachedSettings.HasMaxFileSizeUpgrade)
                {
                    if (MaxFileSizeUpgraded != null)
                        MaxFileSizeUpgraded(null, EventArgs.Empty);
                }
                if (!previousAllowAllExternalDrives && cachedSettings.AllowAllExternalDrives)
                {
                    if (ExternalDriveLicencesUpdated != null)
                        ExternalDriveLicencesUpdated(null, EventArgs.Empty);
                }
                if (!previousAllowNetworkDrives && cachedSettings.AllowNetworkDrives)
                {
                    if (NetworkBackupUpgraded != null)
                        NetworkBackupUpgraded(null, EventArgs.Empty);
                }
                if (!previousAutoVideoBackup && cachedSettings.AutoVideoBackup)
                {
                    if (AutoVideoUpgraded != null)
                        AutoVideoUpgraded(null, EventArgs.Empty);
                }
                if (!previousHourlyBackup && cachedSettings.HourlyBackup)
                {
                    if (HourlyBackupUpgraded != null)
                        HourlyBackupUpgraded(null, EventArgs.Empty);
                }
            }
            // Cleared only when the method reaches this point; if an earlier step throws, the next
            // run is still treated as the baseline.
            _skipUpsellEvents = false;
        }

        /// <summary>
        /// Same baseline rule as _skipUpsellEvents, applied to external-drive licence events.
        /// </summary>
        static bool _skipExternalUprageEvents = true;

        /// <summary>
        /// Stores the currency and discount flags from the account details.
        /// </summary>
        static void importAccountDetails(bool triggerSettingsChanged, ALTANIXClient client)
        {
            var settings = client.getAccountDetails();

            SetValue(SettingKey.Currency, settings.currency);
            SetValue(SettingKey.DiscountEligibility, settings.discount.ToString());
            SetValue(SettingKey.RenewalDiscountEligibilty, settings.renewal_dicount.ToString());

            if (triggerSettingsChanged) TriggerSettingsChangedEvent();
        }

        /// <summary>
        /// Replaces the licensed-drive list with the server's current one and adds any new server
        /// drives to the known list. licencesUpgraded is set when a licensed drive was not licensed
        /// before. It then registers local drives the server does not know.
        /// </summary>
        static void importExternalDriveLicences(ALTANIXClient client)
        {
            bool licencesUpgraded = false;

            List<string> licenced = getLicencedExternalDeviceSerialNumbers();
            List<string> known = getRemoteKnownExternalDrives();

            var newLicenced = new List<string>();

            var driveList = client.getExternalDriveList();

            SetValue(SettingKey.MaxPenDriveSize, driveList.max_external.ToString());

            foreach(var item in driveList.drives)
            {
                if (!known.Contains(item.unique_id)) known.Add(item.unique_id);
                if (item.licenced)
                {
                    newLicenced.Add(item.unique_id);

                    if (!licenced.Contains(item.unique_id))
                    {
                        licencesUpgraded = true;
                    }
                }
            }

            // The licensed list is replaced outright, so drives the server no longer licenses drop
            // out; the known list only grows.
            SetValue(SettingKey.ExternalLicences, JsonConvert.SerializeObject(newLicenced));
            SetValue(SettingKey.RemoteKnownDrives, JsonConvert.SerializeObject(known));

            if(!_skipExternalUprageEvents && settingsConsumer == SettingsConsumer.APP)
            {
                if(licencesUpgraded)
                {
                    if (ExternalDriveLicencesUpdated != null)
                        ExternalDriveLicencesUpdated(null, EventArgs.Empty);
                }
            }
            _skipExternalUprageEvents = false;

            try
            {
                // Runs synchronously after the known list has been saved, so it only sends drives
                // the server has not yet reported.
                sendExternalDriveListToServer();
            }
            catch (Exception ex)
            {
                Logger.logException(ex, Logger.LogFile.SETTINGS);
            }
        }      

        /// <summary>
        /// Builds a fresh CachedSettings from the database and then swaps it in, so readers see
        /// either the old object or the fully built one. Properties whose names are not SettingKey
        /// members, or whose values fail to convert, keep their default values.
        /// </summary>
        public static void populateCacheFromDB()
        {
            try
            {
                CachedSettings settings = new CachedSettings();

                foreach (PropertyInfo propInfo in settings.GetType().GetProperties())
                {
                    try
                    {
                        // Enum.IsDefined is case-sensitive, so a property matches a key only when
                        // the names are spelled and cased the same.
                        if (Enum.IsDefined(typeof(SettingKey), propInfo.Name))
                        {
                            SettingKey key = (SettingKey)Enum.Parse(typeof(SettingKey), propInfo.Name, true);

                            if (propInfo.PropertyType.BaseType == typeof(Enum))
                            {
                                propInfo.SetValue(settings, Enum.Parse(propInfo.PropertyType, GetSetting(key).value, true), null);
                            }
                            else
                            {
                                string value = GetSetting(key).value;
                                System.ComponentModel.TypeConverter tc = System.ComponentModel.TypeDescriptor.GetConverter(propInfo.PropertyType);
                                object newValue = tc.ConvertFrom(value);
                                propInfo.SetValue(settings, newValue, null);
                            }
                        }
                    }
                    catch (Exception ex2) { }
                }

                if (_cachedSettings != null)
                {
                    lock (_cachedSettings)
                    {
                        _cachedSettings = settings;
                    }
                }
                else
                {
                    _cachedSettings = settings;
                }
            }
            catch (Exception ex)
            {
                //Prepare empty settings
                if (_cachedSettings == null)
                    cachedSettings = new CachedSettings();
                Logger.logException(ex, RalraRex.Utilities.Logger.LogFile.SETTINGS);
            }
        }

        /// <summary>
        /// Keys are stored by their names and matched by name to CachedSettings properties, so
        /// renaming a member detaches it from existing rows and from the cache.
        /// </summary>
        public enum SettingKey
        {
            AccountCreation,
            AdvancedFileSecurity,
            ApiToken,
            BackupOutOfSpace,
            
            BackupSelectionType,
            BandwidthDownload,
            BandwidthUpload,
            ComputerIdentity,
            DeviceName,

            ComputerSourceID,
            ComputerType,
            Currency,
            DoubleStorage,
            Email,
            
            FirstName,
            HourlyBackup,
            LastBackupTime,
            LastSoftwareUpdate,
            LastSyncSuccessTime,            
            
            LicenceExpiry,
            LicenceID,
            NowPrice,
            PauseSync,
            PaymentType,
            
            PopupFrequency,
            PreviousVersions,
            PrioritySupport,
            ResourceLimit,
            ScheduleType,
            
            SubscriptionType,
            SyncFolder,
            SyncFolderPath,
            SyncFolderResourceLimit,
            SyncFolderOutOfSpace,
            
            SyncRetryDelay,
            TimeDiff,
            TrialDaysLeft,
            UserID,
            Username,
            
            WasPrice,
            BackupFilesTotal,
            BackupFilesRemaining,
            PrimaryComputer,
            BackupSpaceUsed,
            
            SyncSpaceUsed,
            UseHTTPS,
            BackupUserMaxFileSize,
            BackupFileSizePopupShown,
            DiscountEligibility,
            
            BackupFileCount,
            FirstLaunchComplete,
            RenewalDiscountEligibilty,
            UserFileExclusions,
            DragDropFirstHideDone,

            WeekDaySelectionState,
            MonthDaySelectionState,
            BackupStartTime,
            BackupStartTimeRandomized,
            BackupAutoPauseSelection,
            
            PauseBackupOnBattery,
            OnlyBackupWhenScreenSaverActive,
            LastAutoLogTime,
            UnlimitedPlan,
            PlanDescription,
            
            FirstBackupRun,
            LastRepairTimeStamp,
            NAL,
            SuppressShowAutoDetectedRedirectPrompt,
            LastRemoteStartMessageTimeStamp,
            
            ReducedRedundancy,
            LastLowSpacePopupShown,
            LastLowSpaceTrayPopupShown,
            EnableVSS,
            EnabledVSSDrives,

            BackupRootResourceId,
            SyncRootResourceId,
            LicenceExpiryDate,
            PerformanceSelector,
            AppVersion,
            
            TrackedFirstLaunch,
            TokenHash,
            PoweredBy,
            ExternalLicences,
            RemoteKnownDrives,

            MaxPenDriveSize,
            AllowAllExternalDrives,
            AllowNetworkDrives,
            BusinessAccount,
            FileSizeLimit,

            AutoVideoBackup,
            HasMaxFileSizeUpgrade,
            FileSizeLimitUpgradeableTo,
            InitialExternalDrivePopDone,
            RestrictedFileSizeLimit,
            
            UserShowBackupReport,
            HasActiveSubscription,
            LastInvitationPopup,
            AccountDeleted,
            AllowBackupCompleteReport,
            BackupCurrentState
        }

        /// <summary>
        /// Chosen by the host process; decides whether upgrade and space notices become local
        /// events or signals sent through SingleInstanceServers.commands.
        /// </summary>
        public enum SettingsConsumer
        {
            APP,
            SERVICE,
        }
    }
}
