using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace RalraRex.DatabaseV2
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class CollectionQueries
    {
        /// <summary>
        /// One column of a table as strings; where and orderBy are optional SQL parts.
        /// </summary>
        public static List<string> getStringListFromTable(DB database, string table, string column, string where, string orderBy)
        {
            // The parts are joined into the SQL text as given, so each must already be valid SQL
            // for the table.
            string sql = "SELECT " + column + " FROM " + table;
            if (!string.IsNullOrEmpty(where)) sql += " WHERE " + where;
            if (!string.IsNullOrEmpty(orderBy)) sql += " ORDER BY " + orderBy;

            List<string> list = new List<string>();
            // With a null type, query returns the first column as strings, with NULL read as an
            // empty string, so the cast below cannot fail.
            foreach (object row in query(sql, database, null))
            {
                list.Add((string)row);
            }
            return list;
        }

        /// <summary>
        /// Each row as a new object of the given type, its public fields filled by column name;
        /// NULL columns leave the field as it was.
        /// </summary>
        public static List<object> GetQueryResult(string sql, DB database, Type type)
        {
            return query(sql, database, type);
        }

        private static List<object> query(string sql, DB database, Type type)
        {
            List<object> rows = new List<object>();
            // A new controller per call, disposed once the rows are read.
            using (DataController dc = StandardQueries.getControllerFromType(database))
            {
                try
                {
                    using (SQLiteCommand cmd = dc.GetEmptyCommand())
                    {
                        cmd.CommandText = sql;
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                if (type == null)
                                {
                                    // Only column 0 is read in this mode.
                                    rows.Add(reader.IsDBNull(0) ? "" : reader.GetValue(0).ToString());
                                    continue;
                                }
                                // true allows a non-public parameterless constructor. A type
                                // without one throws; the error is logged and the rows read so far
                                // are returned.
                                object row = Activator.CreateInstance(type, true);
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    // A column fills a field only when the field is public and its
                                    // name equals the column name exactly. Properties and
                                    // unmatched columns are skipped.
                                    var field = type.GetField(reader.GetName(i));
                                    if (field != null && !reader.IsDBNull(i))
                                    {
                                        // SQLite INTEGER arrives as long, so it is converted to
                                        // the field's own type, such as int.
                                        field.SetValue(row, Convert.ChangeType(reader.GetValue(i), field.FieldType));
                                    }
                                }
                                rows.Add(row);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure is logged and the rows read so far are returned, so callers
                    // cannot tell an error from a short result.
                    Utilities.Logger.logException(e, Utilities.Logger.LogFile.COLLECTION_QUERIES);
                }
            }
            return rows;
        }
    }
}
