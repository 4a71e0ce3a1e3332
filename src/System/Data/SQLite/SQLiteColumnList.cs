/*
 * The ordered column list of a SQLiteTable; CREATE TABLE lists the columns in this order.
 */
using System.Collections.Generic;

namespace System.Data.SQLite
{
    /// <summary>
    /// The columns of a table, in order
    /// </summary>
    public class SQLiteColumnList : List<SQLiteColumn>
    {
    }
}
