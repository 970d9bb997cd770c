using System;
using RalraRex.Database;

namespace RalraRex.DatabaseV2
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class StandardQueries
    {
        /// <summary>
        /// A new controller on the database's file every call; the caller disposes it.
        /// </summary>
        public static DataController getControllerFromType(DB database)
        {
            switch (database)
            {
                case DB.settings: return new DataController(DBUtils.getSettingsDBPath(), database);
                case DB.file_cache: return new DataController(DBUtils.getFileCacheDBPath(), database);
                case DB.backup_conf: return new DataController(DBUtils.getBackupConfDBPath(), database);
                case DB.queues: return new DataController(DBUtils.getQueuesDBPath(), database);
                default: return new DataController(DBUtils.getSigCacheDBPath(), database);
            }
        }

        /// <summary>
        /// The first column of the first row as a long; no row or NULL (a SUM over no row) gives 0.
        /// </summary>
        public static long executeScalarLong(string sql, DB database)
        {
            using (DataController dc = getControllerFromType(database))
            {
                try
                {
                    object value = dc.GetOne(sql);
                    return value == null || value == DBNull.Value ? 0 : Convert.ToInt64(value);
                }
                catch (Exception e)
                {
                    Utilities.Logger.logException(e, Utilities.Logger.LogFile.STANDARD_QUERIES);
                    return 0;
                }
            }
        }
    }
}
