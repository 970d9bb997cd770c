/*
 * Holds the exclusion lists that backup filtering reads: file extensions, file name prefixes,
 * disallowed folders and file hashes. The dictionaries are static, so every instance exposes and
 * changes the same lists. The constructor fills the system folders and the "~" prefix.
 * LoadUserSettings replaces the extension list from the UserFileExclusions setting.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace RalraRex.RemoteData.FileManagement
{
    [ComVisible(false)]
    public class BackupFilterConfiguration : IFilterConfiguration
    {
        /// <summary>
        /// Static: a LoadUserSettings call on any instance changes what all instances return.
        /// </summary>
        private static Dictionary<string, bool> _invalidExtensions = new Dictionary<string, bool>();

        private static Dictionary<string, bool> _disallowedFolders = new Dictionary<string, bool>();

        private static Dictionary<string, bool> _invalidPrefixes = new Dictionary<string, bool>();

        private static Dictionary<string, string> _invalidFileHashes = new Dictionary<string, string>();

        public Dictionary<string, bool> invalidFileExtensions
        {
            get { return _invalidExtensions; }
        }

        public Dictionary<string, bool> invalidFilePrefixes
        {
            get { return _invalidPrefixes; }
        }
        
        public Dictionary<string, bool> disallowedFolders
        {
            get { return _disallowedFolders; }
        }

        public Dictionary<string, string> invalidFileHashes
        {
            get { return _invalidFileHashes; }
        }

        public BackupFilterConfiguration()
        {
            // Get the system-supplied folder path for various folder types.
            _disallowedFolders[System.Environment.GetFolderPath(System.Environment.SpecialFolder.Cookies).ToUpper()] = true;	
            // Folder keys are stored in upper case. Writing them through the indexer means
            // building another instance overwrites the same keys instead of throwing on
            // duplicates.
            _disallowedFolders[System.Environment.GetFolderPath(System.Environment.SpecialFolder.InternetCache).ToUpper()] = true;
            _disallowedFolders[System.Environment.GetFolderPath(System.Environment.SpecialFolder.Recent).ToUpper()] = true;
            _disallowedFolders[System.Environment.GetFolderPath(System.Environment.SpecialFolder.SendTo).ToUpper()] = true;
            _disallowedFolders[System.Environment.GetFolderPath(System.Environment.SpecialFolder.StartMenu).ToUpper()] = true;
            _disallowedFolders[System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup).ToUpper()] = true;
            _disallowedFolders[System.Environment.GetFolderPath(System.Environment.SpecialFolder.System).ToUpper()] = true;
            _disallowedFolders[System.Environment.GetFolderPath(System.Environment.SpecialFolder.Templates).ToUpper()] = true;

            // The Windows folder.
            _disallowedFolders[System.Environment.ExpandEnvironmentVariables("%WINDIR%").ToUpper()] = true;

            // "~" is the only prefix set here.
            _invalidPrefixes["~"] = true;
        }

        public void LoadUserSettings()
        {
            // Earlier extensions are dropped first, so removing one from the setting takes effect
            // on the next load.
            _invalidExtensions.Clear();

            var invalidExtensions = Settings.GetSetting(Settings.SettingKey.UserFileExclusions).value;

            // Every space and dot is removed before splitting on commas. For example, ".JPG,
            // tmp,,.bak" gives JPG, TMP and BAK. The empty entry is skipped, and a value such as
            // "tar.gz" becomes TARGZ.
            invalidExtensions = invalidExtensions.Replace(" ", "").Replace(".", "");

            var extensions = invalidExtensions.Split(',');

            foreach (string extension in extensions)
            {
                if (!String.IsNullOrEmpty(extension))
                {
                    _invalidExtensions[extension.ToUpper()] = true;
                }
            }
        }
    }
}
