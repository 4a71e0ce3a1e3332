/*
 * Holds one column's schema in public fields: its name, data type and the primary key,
 * autoincrement, not-null and default-value options that SQLiteHelper.CreateTable writes out.
 */
using System;

namespace System.Data.SQLite
{
    /// <summary>
    /// Column schema information
    /// </summary>
    public class SQLiteColumn
    {
        public string ColumnName = "";
        public bool PrimaryKey = false;
        public ColType ColDataType = ColType.Text;
        public bool AutoIncrement = false;
        public bool NotNull = false;
        public string DefaultValue = "";

        /// <summary>
        /// Initializes a column with no key, not-null or default option
        /// </summary>
        public SQLiteColumn(string colName, ColType colDataType)
        {
            ColumnName = colName;
            ColDataType = colDataType;
        }

        /// <summary>
        /// Initializes a column with all its options
        /// </summary>
        public SQLiteColumn(string colName, ColType colDataType, bool primaryKey, bool autoIncrement, bool notNull, string defaultValue)
        {
            ColumnName = colName;
            ColDataType = colDataType;
            PrimaryKey = primaryKey;
            AutoIncrement = autoIncrement;
            NotNull = notNull;
            DefaultValue = defaultValue;
        }
    }
}
