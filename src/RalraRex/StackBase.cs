/*
 * Saves and loads subclasses in SQLite by reflection. The runtime class name is the table, and
 * each public field is a column, except fields whose names start with SB_. SB_Where holds the row
 * condition as @fieldName placeholders. Every field is bound as a parameter, so that condition can
 * use any of them. Save counts matching rows, then delegates to Update or Create. Each method gets
 * a fresh command from DataController.GetEmptyCommand and reports failure by returning 0 or false,
 * not by throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace RalraRex {
    [ComVisible(false)]
    public abstract class StackBase {
        /// <summary>
        /// Gets the properteries of this class
        /// </summary>
        /// <returns></returns>
        public FieldInfo[] GetProperteries() {
            Type t = this.GetType();
            FieldInfo[] fields = t.GetFields();
            List<FieldInfo> rFields = new List<FieldInfo>();
            foreach (var v in fields) {
                // The SB_ prefix keeps bookkeeping fields such as SB_Where out of the column and
                // parameter lists.
                if (!v.Name.StartsWith("SB_")) {
                    rFields.Add(v);
                }
            }
            return rFields.ToArray();
        }

        /// <summary>
        /// Creates a record in the database based on the current working class
        /// </summary>
        /// <param name="dc">Controller</param>
        /// <returns>Int</returns>
        public int Create(DataController dc) {
            System.Data.SQLite.SQLiteCommand cmd;
            try {
                // When no command can be obtained, the error is logged and 0 is returned, the same
                // result as an insert that affected no rows.
                cmd = dc.GetEmptyCommand();
            }
            catch (Exception e) {
                RalraRex.Utilities.Logger.logException(e, Utilities.Logger.LogFile.STACK_BASE);
                return 0;
            }

            Type t = this.GetType();
            FieldInfo[] fields = this.GetProperteries();

            string parameters = "";
            string values = "";

            // For a down object this builds INSERT INTO down (...) VALUES(...), with one column
            // and one @-parameter per field.
            string cmdStr = "INSERT INTO " + t.Name + " ";
            foreach (var v in fields) {
                parameters += v.Name + ",";
                values += "@" + v.Name + ",";

                // This compares the declared type with System.Enum itself. A field of a concrete
                // enum type therefore takes the else branch and is bound as its enum value.
                if (t.GetField(v.Name).FieldType == typeof(Enum)) {
                    cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@" + v.Name, (int)t.GetField(v.Name).GetValue(this)));
                }
                else {
                    cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@" + v.Name, t.GetField(v.Name).GetValue(this)));
                }
            }
            // Each loop pass adds a trailing comma, so the last one is removed to keep the SQL
            // valid.
            values = values.TrimEnd(',');
            parameters = parameters.TrimEnd(',');

            cmd.CommandText = cmdStr + "(" + parameters + ") VALUES(" + values + ")";
            int rx = 0;
            try {
                // ExecuteNonQuery returns the rows affected. On an exception the error is logged
                // and 0 is returned.
                rx = cmd.ExecuteNonQuery();
            }
            catch (Exception e) {
                Utilities.Logger.logException(e, Utilities.Logger.LogFile.STACK_BASE);
            }
            cmd.Dispose();
            return rx;
        }

        /// <summary>
        /// Updates the current database record based on the current working class (where condition must exist in child)
        /// </summary>
        /// <param name="dc">Controller</param>
        /// <returns>Int</returns>
        public int Update(DataController dc) {
            System.Data.SQLite.SQLiteCommand cmd;
            try {
                cmd = dc.GetEmptyCommand();
            }
            catch (Exception e) {
                RalraRex.Utilities.Logger.logException(e, Utilities.Logger.LogFile.STACK_BASE);
                return 0;
            }

            Type t = this.GetType();
            FieldInfo[] fields = this.GetProperteries();

            // Update sets every field and then appends SB_Where. With the default empty SB_Where
            // the statement ends in a bare WHERE, the exception is logged, and 0 is returned.
            string cmdStr = "UPDATE " + t.Name + " SET ";
            foreach (var v in fields) {
                cmdStr = (cmdStr += v.Name + " = @" + v.Name + ",");
                if (t.GetField(v.Name).FieldType == typeof(Enum)) {
                    cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@" + v.Name, (int)t.GetField(v.Name).GetValue(this)));
                }
                else {
                    cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@" + v.Name, t.GetField(v.Name).GetValue(this)));
                }
            }
            cmdStr = cmdStr.TrimEnd(',');
            cmd.CommandText = cmdStr + " WHERE " + SB_Where;
            int rx = 0;
            try {
                rx = cmd.ExecuteNonQuery();
            }
            catch (Exception e) {
                Utilities.Logger.logException(e, Utilities.Logger.LogFile.STACK_BASE);
            }
            cmd.Dispose();
            return rx;
        }

        /// <summary>
        /// Deals with the creation or updating of the data object
        /// </summary>
        /// <param name="dc"></param>
        /// <returns></returns>
        public int Save(DataController dc) {
            System.Data.SQLite.SQLiteCommand cmd;
            try {
                cmd = dc.GetEmptyCommand();
            }
            catch (Exception e) {
                RalraRex.Utilities.Logger.logException(e, Utilities.Logger.LogFile.STACK_BASE);
                return 0;
            }
            Type t = this.GetType();
            FieldInfo[] fields = this.GetProperteries();
            // Save opens a closed connection before the count. The later Create or Update then
            // runs on that open connection.
            if (dc.db.State == System.Data.ConnectionState.Closed) {
                dc.OpenDB();
            }


            // All fields are bound, but only those named in SB_Where matter. For down, that is
            // just @resourceId.
            cmd.CommandText = "SELECT COUNT(*) FROM " + t.Name + " WHERE " + SB_Where;
            foreach (var v in fields) {
                if (t.GetField(v.Name).FieldType == typeof(Enum)) {
                    cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@" + v.Name, (int)t.GetField(v.Name).GetValue(this)));
                }
                else {
                    cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@" + v.Name, t.GetField(v.Name).GetValue(this)));
                }
            }


            int res = 0;
            try {
                // A count that is not numeric leaves res at 0 and leads to Create. A query failure
                // returns 0 instead.
                Int32.TryParse(cmd.ExecuteScalar().ToString(), out res);
            }
            catch (Exception e) {
                // An unknown count must not turn an update into a second row.
                Utilities.Logger.logException(e, Utilities.Logger.LogFile.STACK_BASE);
                cmd.Dispose();
                return 0;
            }
            cmd.Dispose();


            // A count above zero means a matching row exists, so Update runs. Otherwise Create
            // inserts the row. Each uses its own new command.
            if (res > 0) { //exists update
                return this.Update(dc);
            }
            return this.Create(dc);
        }

        /// <summary>
        /// Loads the current data object based on the conditionals provided.
        /// </summary>
        /// <param name="dc">DataController to use for loading</param>
        /// <returns>bool</returns>
        public bool Load(DataController dc) {
            System.Data.SQLite.SQLiteCommand cmd;
            try {
                cmd = dc.GetEmptyCommand();
            }
            catch (Exception e) {
                RalraRex.Utilities.Logger.logException(e, Utilities.Logger.LogFile.CORE);
                return false;
            }

            Type t = this.GetType();
            FieldInfo[] fields = this.GetProperteries();

            if (dc.db.State == System.Data.ConnectionState.Closed) {
                dc.OpenDB();
            }
            cmd.CommandText = "SELECT ";

            foreach (var v in fields) {
                cmd.CommandText += v.Name + ", ";
                // Binding every field lets SB_Where use the object's current values as the lookup
                // key.
                cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@" + v.Name, t.GetField(v.Name).GetValue(this)));
            }

            // TrimEnd removes the trailing ", " so that "SELECT a, b, " becomes "SELECT a, b".
            cmd.CommandText = cmd.CommandText.TrimEnd(new char[] { ',', ' ' });

            cmd.CommandText += " FROM " + t.Name + " WHERE " + SB_Where;

            System.Data.SQLite.SQLiteDataReader reader;
            try {
                reader = cmd.ExecuteReader();
            }
            catch (Exception) {
                cmd.Dispose();
                return false;
            }
            // HasRows is read before the loop, so the result says whether any row matched.
            bool ret = reader.HasRows;
            // When several rows match, each one overwrites the fields in turn, so the last row's
            // values remain.
            while (reader.Read()) {
                int i = 0;
                // Column index i follows the same fields array that built the SELECT, which keeps
                // columns and fields aligned.
                foreach (var v in fields) {
                    // NULL columns are skipped and the field keeps its current value, such as the
                    // empty default of down.name.
                    if (reader.GetValue(i) != System.DBNull.Value && reader.GetValue(i) != null) {
                        Type fieldType = t.GetField(v.Name).FieldType;
                        // Concrete enum fields are parsed from the stored text or number with
                        // Enum.Parse.
                        if (fieldType.BaseType == typeof(Enum)) {
                            t.GetField(v.Name).SetValue(this, Enum.Parse(fieldType, reader.GetValue(i).ToString()));
                        }
                        else {
                            // Other values are assigned as the reader returns them, so a column's
                            // stored type must suit the field's type.
                            t.GetField(v.Name).SetValue(this, reader.GetValue(i));
                        }
                    }
                    ++i;
                }
            }
            reader.Close();
            cmd.Dispose();
            return ret;
        }
        /// <summary>
        /// Where field for selects / updates / deletes
        /// </summary>
        public string SB_Where = "";
    }
}
