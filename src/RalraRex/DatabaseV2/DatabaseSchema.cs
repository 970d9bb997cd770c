using System.Collections.Generic;

namespace RalraRex.DatabaseV2
{
    /// <summary>
    /// The tables of each database, applied when a database is first opened.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class DatabaseSchema
    {
        /// <summary>
        /// A value may hold several statements separated by semicolons. IF NOT EXISTS leaves a
        /// database that already has its tables unchanged.
        /// </summary>
        public static readonly Dictionary<DB, string> Tables = new Dictionary<DB, string>
        {
            { DB.settings,
                "CREATE TABLE IF NOT EXISTS settings (key TEXT PRIMARY KEY, value TEXT);" +
                "CREATE TABLE IF NOT EXISTS KeyValueStore (Key TEXT PRIMARY KEY, Value TEXT);" },
            { DB.file_cache,
                "CREATE TABLE IF NOT EXISTS file_journal (resourceId TEXT PRIMARY KEY, path TEXT, fileName TEXT, hash TEXT, size INTEGER, mtime INTEGER, ctime INTEGER, servertime INTEGER);" +
                "CREATE TABLE IF NOT EXISTS deleted_cache (resourceId TEXT PRIMARY KEY, servertime REAL);" },
            { DB.backup_conf,
                "CREATE TABLE IF NOT EXISTS includeFile (id INTEGER PRIMARY KEY, filePath TEXT);" +
                "CREATE TABLE IF NOT EXISTS includeDir (id INTEGER PRIMARY KEY, dirPath TEXT);" +
                "CREATE TABLE IF NOT EXISTS excludeDir (id INTEGER PRIMARY KEY, dirPath TEXT);" +
                "CREATE TABLE IF NOT EXISTS excludeFile (id INTEGER PRIMARY KEY, filePath TEXT);" },
            { DB.queues, "" },
            { DB.sig_cache,
                "CREATE TABLE IF NOT EXISTS signature (resourceId TEXT PRIMARY KEY, hash TEXT, sig BLOB, sigHash TEXT);" }
        };
    }
}
