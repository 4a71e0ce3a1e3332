/*
 * Holds one table's schema as a name and a column list in public fields. Both constructors leave
 * the column list non-null, so callers can add columns right away.
 */
using System;

namespace System.Data.SQLite
{
    /// <summary>
    /// Table schema information
    /// </summary>
    public class SQLiteTable
    {
        /// <summary>
        /// The table's name
        /// </summary>
        public String TableName;

        /// <summary>
        /// The list of columns associated with the table
        /// </summary>
        public SQLiteColumnList Columns;

        /// <summary>
        /// Initializes the table class
        /// </summary>
        public SQLiteTable()
        {
            TableName = "";
            Columns = new SQLiteColumnList();
        }

        /// <summary>
        /// Initializes the table class
        /// </summary>
        /// <param name="name">The name of the table</param>
        public SQLiteTable(string name)
        {
            TableName = "";
            Columns = new SQLiteColumnList();
            // TableName is first set to empty and then replaced by the argument, so a null name
            // leaves TableName null.
            TableName = name;
        }
    }
}
