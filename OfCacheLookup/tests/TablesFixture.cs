/*
 * Resets the test data once for the FindDistanceBand test class, which declares it through
 * IClassFixture. For the SQL Server and Access databases, both opened through ODBC, it deletes
 * every row of TblSector, TblBand2, TblIntRef and TblSp and then inserts the rows listed in
 * Tables. The OLE DB string names the same SQL Server database, so it needs no load of its own.
 */
using System.Data.Odbc;
using System.Linq;

namespace OfCacheLookup.Tests
{
    /// <summary>
    /// Replaces the rows of the four tables in both databases of stubs/db with the rows below.
    /// </summary>
    public class TablesFixture
    {
        const string Rest = "Server=127.0.0.1;Uid=ofcache;Pwd=ofcache;Database=";
        public const string SqlServerOdbc = "Driver={SQL Server};" + Rest + "ofcache_sqlserver";
        public const string AccessOdbc = "Driver={Microsoft Access Driver (*.mdb, *.accdb)};" + Rest + "ofcache_access";
        /// <summary>
        /// This uses the same server and database as SqlServerOdbc, reached through an OLE DB
        /// provider name.
        /// </summary>
        public const string SqlServerOleDb = "Provider=MSOLEDBSQL;" + Rest + "ofcache_sqlserver";

        /// <summary>
        /// Values follow each table's column order, since the INSERT names no columns. Both 028907
        /// and 02890 begin 02890711111, which lets the tests see that the longer prefix wins;
        /// likewise 3538 and 353 for Irish mobiles, and 0800123 and 08 in TblSp.
        /// </summary>
        static readonly (string Table, object[][] Rows)[] Tables =
        {
            ("TblSector", new[]
            {
                new object[] { "028907", "Belfast East", 7 }, new object[] { "02890", "Belfast", 1 },
                new object[] { "02891", "Bangor", 2 }, new object[] { "01232", "Armagh", 3 },
                new object[] { "01514", "Liverpool", 4 }, new object[] { "003531", "Dublin", 5 },
                new object[] { "01000", "Unassigned", 0 }, new object[] { "011329", "Leeds West", 9 },
                new object[] { "0113", "Leeds", 8 },
            }),
            ("TblBand2", new[] { new object[] { 1, 2, 1 }, new object[] { 1, 3, 2 }, new object[] { 1, 5, 2 } }),
            ("TblIntRef", new[]
            {
                new object[] { "44", "United Kingdom" }, new object[] { "353", "Ireland" },
                new object[] { "3538", "Ireland mbl" }, new object[] { "1", "USA" }, new object[] { "1876", "Jamaica" },
                new object[] { "7", "Russia" }, new object[] { "7840", "Abkhazia" },
            }),
            ("TblSp", new[]
            {
                new object[] { "0800123", "F", "Freephone" }, new object[] { "0845", "N", "Lo-call" },
                new object[] { "00870", "S", "Inmarsat" }, new object[] { "00881", "S", "Iridium" },
                new object[] { "08", "N", "Non-geographic" },
            }),
        };

        public TablesFixture()
        {
            foreach (string connectionString in new[] { SqlServerOdbc, AccessOdbc })
            {
                using (var connection = new OdbcConnection(connectionString))
                {
                    connection.Open();
                    foreach (var (table, rows) in Tables)
                    {
                        // Deleting first keeps exactly these rows on every run instead of adding
                        // duplicates.
                        new OdbcCommand("DELETE FROM " + table, connection).ExecuteNonQuery();
                        foreach (object[] row in rows)
                        {
                            // One positional ? per value; ODBC binds parameters by order, which is
                            // why the names added below are empty.
                            var insert = new OdbcCommand("INSERT INTO " + table + " VALUES (" + string.Join(",", row.Select(_ => "?")) + ")", connection);
                            foreach (object value in row)
                            {
                                insert.Parameters.AddWithValue("", value);
                            }
                            insert.ExecuteNonQuery();
                        }
                    }
                }
            }
        }
    }
}
