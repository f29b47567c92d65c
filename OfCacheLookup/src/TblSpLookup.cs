/*
 * Caches TblSp as a map from Number to Band, read over OLE DB, and answers GetBand by exact key.
 * The cache is filled once, either by the one-argument constructor or on the first GetBand; a
 * failed load nulls the cache and rethrows the error.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using ExtensionMethods;

namespace OfCacheLookup
{
    [ComVisible(true)]
    public class TblSpLookup : ITblSpLookup
    {

        private SortedList<string, string> _thisCache;

        public string ConnectionString { get; set; }

        public TblSpLookup() { }

        /// <summary>
        /// Fills the cache at once; after the parameterless one, as COM clients create it, the first
        /// GetBand fills it from ConnectionString.
        /// </summary>
        public TblSpLookup(string connectionString)
        {
            ConnectionString = connectionString;

            _thisCache = new SortedList<string, string>();

            DetermineIsAccess(ConnectionString);

            InitAndReadTblSp();
        }

        public string GetBand(string key)
        {

            var thisResult = "";
            if (_thisCache == null)
            {
                // Created before loading because InitAndReadTblSp adds to _thisCache directly.
                _thisCache = new SortedList<string, string>();
                InitAndReadTblSp();
            }
            // TryGetValue sets thisResult to null when the key is absent, overwriting the ""
            // default; a null key throws ArgumentNullException.
            _thisCache.TryGetValue(key, out thisResult);

            return thisResult;
        }

        private bool DetermineIsAccess(string connectionString)
        {
            if (connectionString.Contains("MS Access"))
            {
                return true;
            }

            return false;
        }

        private void InitAndReadTblSp()
        {
            // Reads the shortest numbers first; a repeated Number makes SortedList.Add throw
            // ArgumentException, which the catch below turns into an unloaded cache.
            string sql = "SELECT Number, [Band] FROM TblSp ORDER BY LEN(Number) ASC;";


            // The connection is disposed even when the load fails and the error is rethrown.
            using (OleDbConnection connection = new OleDbConnection(ConnectionString))
            {
                OleDbCommand command = new OleDbCommand(sql, connection);

                try
                {
                    connection.Open();

                    using (OleDbDataReader reader = command.ExecuteReader())
                    {

                        while (reader.Read())
                        {

                            _thisCache.Add(reader["Number"].ToString(), reader["Band"].ToString());

                        }
                    }

                    return;
                }
                catch (Exception ex)
                {
                    // Leaves the cache unloaded, so the next GetBand tries again.
                    _thisCache = null;
                    throw ex;
                }
            }
        }


    }
}
