/*
 * Loads and saves the backup file-browser selection: four lists of included and excluded file and
 * folder paths, held in the backup configuration database. getStatePersistence reads each of the
 * four tables into the matching path set. setStatePersistence replaces the contents of all four
 * tables with the sets of a given object. It can be run on its own thread through
 * setStatePersistenceAsync. Both directions use the same table-to-set pairing, so a saved state
 * reads back into the same sets.
 */
using System;
using System.Collections.Generic;

using RalraRex.Models;
using System.Threading;
using RalraRex.Database;
using System.Data.SQLite;
using System.Data;

namespace RalraRex.DatabaseV2
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class StatePersistence
    {
        public static FileBrowserStatePersistence getStatePersistence()
        {
            FileBrowserStatePersistence statePersistence = new FileBrowserStatePersistence();

            // Each loop assigns through the indexer rather than adding, so a path that appears
            // twice just sets the same key again. The true value only marks membership; only the
            // keys are written back on save.
            List<string> includeFiles = CollectionQueries.getStringListFromTable(DB.backup_conf, "includeFile", "filePath", "", "length(filePath)");
            foreach (string j in includeFiles)
            {
                statePersistence.includeFiles[j] = true;
            }

            List<string> includeFolders = CollectionQueries.getStringListFromTable(DB.backup_conf, "includeDir", "dirPath", "", "length(dirPath)");
            foreach (string j in includeFolders)
            {
                statePersistence.includeFolders[j] = true;
            }

            List<string> excludeFolders = CollectionQueries.getStringListFromTable(DB.backup_conf, "excludeDir", "dirPath", "", "length(dirPath)");
            foreach (string j in excludeFolders)
            {
                statePersistence.excludeFolders[j] = true;
            }

            List<string> excludeFiles = CollectionQueries.getStringListFromTable(DB.backup_conf, "excludeFile", "filePath", "", "length(filePath)");
            foreach (string j in excludeFiles)
            {
                statePersistence.excludeFiles[j] = true;
            }

            return statePersistence;
        }

        /// <summary>
        /// Returns as soon as the thread is started; the write happens later on that thread, and
        /// this caller never sees its outcome.
        /// </summary>
        public static void setStatePersistenceAsync(FileBrowserStatePersistence statePersistence)
        {
            try
            {
                Thread t = new Thread(setStatePersistence);
                t.Start(statePersistence);
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Takes object so it matches a parameterized thread start; the argument must be a
        /// FileBrowserStatePersistence.
        /// </summary>
        public static void setStatePersistence(object param)
        {
            try
            {
                FileBrowserStatePersistence statePersistence = (FileBrowserStatePersistence)param;

                // The using block disposes the connection taken from the controller once the write
                // ends.
                using (SQLiteConnection sqliteCon = StandardQueries.getControllerFromType(DB.backup_conf).db)
                {
                    if (sqliteCon.State != ConnectionState.Open)
                    {
                        sqliteCon.Open();
                    }

                    // The deletes and inserts share one transaction. If any statement throws,
                    // Commit is skipped and disposing the transaction rolls it back, so the old
                    // lists stay in place. The exception is then logged by the catch below.
                    using (SQLiteTransaction sqliteTran = sqliteCon.BeginTransaction())
                    {
                        using (SQLiteCommand sqliteCmd = sqliteCon.CreateCommand())
                        {
                            // Every row is cleared first, so a path removed from the in-memory
                            // sets also disappears from the database.
                            string[] tables = { "includeFile", "includeDir", "excludeDir", "excludeFile" };
                            foreach (string table in tables)
                            {
                                sqliteCmd.CommandText = "DELETE FROM " + table;
                                sqliteCmd.ExecuteNonQuery();
                            }
                        }

                        using (SQLiteCommand sqliteCmd = sqliteCon.CreateCommand()) 
                        {
                            foreach (string path in statePersistence.includeFiles.Keys)
                            {
                                // Each path is passed through sqliteEscapeString before being
                                // placed inside the single-quoted literal.
                                sqliteCmd.CommandText = string.Format("INSERT INTO includeFile (filePath) VALUES ('{0}')", DBUtils.sqliteEscapeString(path));
                                sqliteCmd.ExecuteNonQuery();
                            }

                            foreach (string path in statePersistence.includeFolders.Keys)
                            {
                                sqliteCmd.CommandText = string.Format("INSERT INTO includeDir (dirPath) VALUES ('{0}')", DBUtils.sqliteEscapeString(path));
                                sqliteCmd.ExecuteNonQuery();
                            }

                            foreach (string path in statePersistence.excludeFiles.Keys)
                            {
                                sqliteCmd.CommandText = string.Format("INSERT INTO excludeFile (filePath) VALUES ('{0}')", DBUtils.sqliteEscapeString(path));
                                sqliteCmd.ExecuteNonQuery();
                            }

                            foreach (string path in statePersistence.excludeFolders.Keys)
                            {
                                sqliteCmd.CommandText = string.Format("INSERT INTO excludeDir (dirPath) VALUES ('{0}')", DBUtils.sqliteEscapeString(path));
                                sqliteCmd.ExecuteNonQuery();
                            }
                        }
                        sqliteTran.Commit();
                    }
                }
            }
            catch (Exception e)
            {
                Utilities.Logger.logException(e, Utilities.Logger.LogFile.APPLICATION);
            }
        }
    }
}
