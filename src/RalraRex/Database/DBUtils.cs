/*
 * Supplies SQLite helpers: paths of the database files under a Database folder next to the
 * executing assembly, and commands built on a new connection for each call. executeCommand opens,
 * runs and disposes everything, and returns the affected row count, or 0 on any failure.
 * executeReader leaves the connection open and hands it to the returned reader. The class keeps no
 * state between calls.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Runtime.InteropServices;

namespace RalraRex.Database
{
    [ComVisible(false)]
    public class DBUtils
    {
        #region Public Methods

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal: it's becomes
        /// it''s. Null and empty both give "".
        /// </summary>
        public static string sqliteEscapeString(string input)
        {
            if (string.IsNullOrEmpty(input)) return "";
            string output = input.Replace("'", "''");
            return output;
        }

        public SQLiteConnection getConnection(string dbPath)
        {
            // The connection is returned unopened; callers open it.
            string constring = string.Format("data source={0}", dbPath);
            SQLiteConnection con = new SQLiteConnection(constring);
            return con;
        }

        public SQLiteCommand getCommand(string dbPath)
        {
            SQLiteConnection con = getConnection(dbPath);
            // The command is the only handle back to this connection, so it must be disposed
            // through command.Connection.
            SQLiteCommand comm = con.CreateCommand();
            comm.CommandType = CommandType.Text;
            return comm;
        }

        public int executeCommand(string dbPath, string commandText)
        {
            int affected = 0;
            SQLiteCommand command = getCommand(dbPath);
            command.CommandText = commandText;
            // A new connection is always closed, so this branch runs on every call.
            if (command.Connection.State == ConnectionState.Closed)
            {
                try
                {
                    command.Connection.Open();
                }
                catch (Exception ex)
                {
                    MellaTix.Utilities.LoggerM.logException(ex, MellaTix.Utilities.LoggerM.LogFile.CORE);
                    // An open failure is logged and returns 0, the same value as a command that
                    // changed no rows.
                    return 0;
                }

            }

            try
            {
                // A failed query is swallowed, so affected stays 0.
                affected = command.ExecuteNonQuery();
                command.Connection.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                // The connection and command are disposed on success and failure alike.
                command.Connection.Dispose();
                command.Dispose();
            }

            return affected;
        }

        /// <summary>
        /// A failure to open the connection is not caught and reaches the caller, while a failed
        /// query returns null and closes the connection. The caller must dispose the reader to close
        /// the connection.
        /// </summary>
        public SQLiteDataReader executeReader(string dbPath, string commandText)
        {
            SQLiteCommand command = getCommand(dbPath);
            SQLiteDataReader reader = null;

            command.CommandText = commandText;

            // Open the connection
            if (command.Connection.State == ConnectionState.Closed)
            {
                command.Connection.Open();
            }
            try
            {
                // Execute the command and return the data reader; the connection closes with the reader
                reader = command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception)
            {
                command.Connection.Dispose();
                command.Dispose();
            }
            return reader;
        }

        public static string getSettingsDBPath()
        {
            // Example: with the assembly in C:\App this gives
            // C:\App\Database\valvibex_settings.db; the sibling getters differ only in file name.
            return Path.Combine(getDBDir(), "valvibex_settings.db");
        }

        public static string getFileCacheDBPath()
        {
            return Path.Combine(getDBDir(), "valvibex_file_cache.db");
        }

        public static string getBackupConfDBPath()
        {
            return Path.Combine(getDBDir(), "valvibex_backup_conf.db");
        }

        public static string getQueuesDBPath()
        {
            return Path.Combine(getDBDir(), "valvibex_queues.db");
        }

        public static string getSigCacheDBPath()
        {
            return Path.Combine(getDBDir(), "valvibex_sig_cache.db");
        }


        public static string getDBDir()
        {
            return Path.Combine(getAssemblyPath(), "Database");
        }



        private static string getAssemblyPath()
        {
            // Uses the folder of the assembly holding this class, not the working directory.
            return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }
        #endregion
    }
}
