/*
 * Reads and writes string settings in the settings database, keyed by the name of a KVKey value.
 * Every call creates its own DataController and disposes it before returning, so no connection is
 * kept between calls.
 */
using System;

using RalraRex.Database;
using System.Data.SQLite;
using RalraRex.DatabaseV2;

namespace RalraRex
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class KVStore
    {
        public enum KVKey
        {
            TrayStatus,
            LastBackupComplete,
            BackedUpFiles,
            BackedUpFileSize,
            RemainingFiles,
            RemainingFileSize,
            SplashCaption,
            SplashDescription,
            NickBFiles,
            ResumeRequired,
            RiskFilesSent,
            WaitingForConnection,
            ManualPauseState,
            ScreenSaverActive,
            DefaultHTTP,
            TokenType,
            ManualBackupState
        }

        /// <summary>
        /// Computed once, when the class is first used; later calls reuse this path.
        /// </summary>
        private static String dbPath = DBUtils.getSettingsDBPath();

        public static KeyValueStore GetValue(KVKey key)
        {
            DataController dataCon = new DataController(dbPath, RalraRex.DatabaseV2.DB.settings);
            KeyValueStore kvp = new KeyValueStore();
            // The enum member name is the stored key, so renaming a member changes which row it
            // refers to.
            kvp.Key = key.ToString();
            try
            {
                // If Load throws, the finally block still disposes the controller and the
                // exception reaches the caller.
                kvp.Load(dataCon);
            }
            finally
            {
                dataCon.Dispose();
            }
            return kvp;
        }

        /// <summary>
        /// Returns what Save returns. Any exception is caught instead, the controller is disposed,
        /// and 0 is returned.
        /// </summary>
        public static Int32 SetValue(KVKey key, String value)
        {
            DataController dataCon = null;
            try
            {
                dataCon = new DataController(dbPath, RalraRex.DatabaseV2.DB.settings);
                KeyValueStore kvp = new KeyValueStore();
                kvp.Populate(key.ToString(), value);
                Int32 Res = kvp.Save(dataCon);
                dataCon.Dispose();

                return Res;
            }
            catch (Exception e)
            {
                if (dataCon != null)
                    dataCon.Dispose();
                return 0;
            }

        }
    }
}
