/*
 * Runs table statements on a command whose connection the caller has opened. CreateTable writes
 * CREATE TABLE IF NOT EXISTS from a SQLiteTable; Insert and Update pass every value as a command
 * parameter. Errors from SQLite are not caught, so they reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace System.Data.SQLite
{
    /// <summary>
    /// Helper for table statements on an open SQLiteCommand
    /// </summary>
    public class SQLiteHelper
    {
        private SQLiteCommand cmd = null;

        public SQLiteHelper(SQLiteCommand command)
        {
            cmd = command;
        }

        /// <summary>
        /// Creates the table if it does not exist yet. An autoincrement column becomes
        /// "integer primary key autoincrement"; otherwise a primary key wins over not null, and not
        /// null over a default value.
        /// </summary>
        public void CreateTable(SQLiteTable table)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("create table if not exists `" + table.TableName + "`(");
            for (int i = 0; i < table.Columns.Count; i++)
            {
                SQLiteColumn col = table.Columns[i];
                if (i > 0)
                    sb.Append(", ");
                sb.Append("`" + col.ColumnName + "` ");
                if (col.AutoIncrement)
                {
                    sb.Append("integer primary key autoincrement");
                    continue;
                }
                sb.Append(col.ColDataType.ToString().ToLower());
                if (col.PrimaryKey)
                    sb.Append(" primary key");
                else if (col.NotNull)
                    sb.Append(" not null");
                else if (!string.IsNullOrEmpty(col.DefaultValue))
                {
                    // Text and date defaults are written as quoted literals.
                    if (col.ColDataType == ColType.Text || col.ColDataType == ColType.DateTime)
                        sb.Append(" default '" + col.DefaultValue.Replace("'", "''") + "'");
                    else
                        sb.Append(" default " + col.DefaultValue);
                }
            }
            sb.Append(");");
            Execute(sb.ToString());
        }

        /// <summary>
        /// Runs a statement; a SQL error throws.
        /// </summary>
        public void Execute(string sql)
        {
            cmd.CommandText = sql;
            cmd.Parameters.Clear();
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Inserts one row; each value is bound as the parameter @v&lt;column&gt;.
        /// </summary>
        public void Insert(string tableName, Dictionary<string, object> dic)
        {
            StringBuilder cols = new StringBuilder();
            StringBuilder values = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in dic)
            {
                if (cols.Length > 0)
                {
                    cols.Append(",");
                    values.Append(",");
                }
                cols.Append("`" + kv.Key + "`");
                values.Append("@v" + kv.Key);
            }
            cmd.CommandText = "insert into `" + tableName + "`(" + cols + ") values(" + values + ");";
            cmd.Parameters.Clear();
            foreach (KeyValuePair<string, object> kv in dic)
                cmd.Parameters.AddWithValue("@v" + kv.Key, kv.Value);
            cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
        }

        /// <summary>
        /// Updates the rows whose columns equal every value in dicCond; new values are bound as
        /// @v&lt;column&gt; and condition values as @c&lt;column&gt;.
        /// </summary>
        public void Update(string tableName, Dictionary<string, object> dicData, Dictionary<string, object> dicCond)
        {
            StringBuilder sets = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in dicData)
            {
                if (sets.Length > 0)
                    sets.Append(",");
                sets.Append("`" + kv.Key + "`=@v" + kv.Key);
            }
            StringBuilder conds = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in dicCond)
            {
                if (conds.Length > 0)
                    conds.Append(" and ");
                conds.Append("`" + kv.Key + "`=@c" + kv.Key);
            }
            cmd.CommandText = "update `" + tableName + "` set " + sets + " where " + conds + ";";
            cmd.Parameters.Clear();
            foreach (KeyValuePair<string, object> kv in dicData)
                cmd.Parameters.AddWithValue("@v" + kv.Key, kv.Value);
            foreach (KeyValuePair<string, object> kv in dicCond)
                cmd.Parameters.AddWithValue("@c" + kv.Key, kv.Value);
            cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
        }
    }
}
