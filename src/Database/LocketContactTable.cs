/*
 * Creating an instance builds the Contact table, with the text columns UID, Name and PK, in the
 * temporary cache database. It opens a connection, hands the command to SQLiteHelper to create the
 * table and then closes the connection.
 */
using System.Data.SQLite;

namespace LOCKet.Database
{
    /// <summary>
    /// the contact table will only exist on temp db
    /// </summary>
    public class LocketContactTable
    {
        public LocketContactTable()
        {
            // The using blocks dispose the command and the connection even if CreateTable throws.
            using (SQLiteConnection conn = new SQLiteConnection(
                        "data source=" + LocketCacheManager.GetLktTempDatabasePath()))
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    cmd.Connection = conn;
                    conn.Open();

                    SQLiteHelper sh = new SQLiteHelper(cmd);

                    // Create Table
                    SQLiteTable tb = new SQLiteTable("Contact");
                    tb.Columns.Add(new SQLiteColumn("UID", ColType.Text, true, false, true, string.Empty));
                    tb.Columns.Add(new SQLiteColumn("Name", ColType.Text));
                    tb.Columns.Add(new SQLiteColumn("PK", ColType.Text));
                    sh.CreateTable(tb);
                    
                    // Close Database
                    conn.Close();
                }
            }
        }
    }
}
