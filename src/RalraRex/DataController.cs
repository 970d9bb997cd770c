/*
 * Wraps one SQLite connection to a database file and creates that database's folder and tables
 * once per path per process. The constructor builds the connection and runs applySchema, which
 * uses a static set of already-prepared paths. GetEmptyCommand and GetOne open the connection when
 * it is closed, and they leave it open afterwards. OpenDB logs its failures and CloseDB reports
 * them as false, so neither throws. Dispose closes the connection and then disposes it.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.Runtime.InteropServices;
using RalraRex.DatabaseV2;

namespace RalraRex
{
    [ComVisibleAttribute(false)]
    public class DataController : IDisposable
    {
        /// <summary>
        /// Every command from this object shares this connection, which only CloseDB or Dispose
        /// closes.
        /// </summary>
        public SQLiteConnection db;

        /// <summary>
        /// Selects which schema text from DatabaseSchema.Tables is executed.
        /// </summary>
        private DB _database;

        public DataController(string databaseLocation, DB database)
        {
            _database = database;

            try
            {
                // The connection string holds only the path, and the file is not opened here.
                db = new SQLiteConnection("Data Source=" + databaseLocation);
                applySchema(databaseLocation);
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// The set is static, so it is shared by all instances and keyed by the path string exactly
        /// as passed.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<string> schemaApplied = new System.Collections.Generic.HashSet<string>();

        /// <summary>
        /// Creates the database's folder and tables the first time this process opens it.
        /// </summary>
        private void applySchema(string databaseLocation)
        {
            // Two controllers built at once for the same path cannot both run the schema.
            lock (schemaApplied)
            {
                if (schemaApplied.Contains(databaseLocation)) return;
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(databaseLocation));
                OpenDB();
                using (var command = GetEmptyCommand())
                {
                    command.CommandText = DatabaseSchema.Tables[_database];
                    // Empty schema text is skipped, but the path is still marked as applied.
                    if (command.CommandText.Length > 0) command.ExecuteNonQuery();
                }
                // Closing leaves the new connection in the closed state it started in.
                CloseDB();
                // Marked only after success, so an exception above leaves the path unmarked and a
                // later construction tries again.
                schemaApplied.Add(databaseLocation);
            }
        }

        #region database operations

        public SQLiteCommand GetEmptyCommand()
        {
            if (db.State == System.Data.ConnectionState.Closed)
            {
                OpenDB();
            }
            try
            {
                var command = this.db.CreateCommand();
                // ADO.NET timeouts are in seconds, so this allows 1000 seconds.
                command.CommandTimeout = 1000;
                return command;
            }
            catch (Exception e)
            {
                MellaTix.Utilities.LoggerM.logException(e, MellaTix.Utilities.LoggerM.LogFile.CORE);
                // This fallback command has no connection attached.
                return new SQLiteCommand();
            }
        }

        public object GetOne(string Sql)
        {
            if (db.State == System.Data.ConnectionState.Closed)
            {
                OpenDB();
            }
            var cmd = GetEmptyCommand();
            cmd.CommandText = Sql;
            // Returns the first column of the first row, or null when there are no rows.
            var t = cmd.ExecuteScalar();
            cmd.Dispose();
            return t;
        }

        #endregion


        #region database opening and closing

        public void OpenDB()
        {
            try
            {
                // Opening an already open connection throws, and that exception is logged here.
                db.Open();
            }
            catch (Exception e)
            {
                MellaTix.Utilities.LoggerM.logException(e, MellaTix.Utilities.LoggerM.LogFile.CORE);
            }
        }

        public bool CloseDB()
        {
            try
            {
                db.Close();
                // True only if the connection actually reached the closed state.
                return db.State == System.Data.ConnectionState.Closed;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        public void Dispose()
        {
            CloseDB();
            if (db != null)
                try { db.Dispose(); }
                catch (Exception e) { }
        }

    }

}
