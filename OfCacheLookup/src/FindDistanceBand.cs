/*
 * Classifies a call from its calling and called numbers into a distance band and a charge group,
 * returned as "band,group". SetConnectionString picks the database engine from the connection
 * string. Initialise then replaces the four table caches and the result memo, and loads TblSp,
 * TblBand2, TblSector and TblIntRef through ExecuteQuery. Each lookup checks the memo first; on a
 * miss, GetDistanceBandChargeGroupProcess routes by called-number prefix to sector-to-sector
 * pricing, the international dial-code rules or a TblSp search. Until SetConnectionString runs,
 * either directly or through the one-argument constructor, lookups return only ",".
 */
using ExtensionMethods;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Linq;
using System.Runtime.InteropServices;


namespace OfCacheLookup
{
    [ComVisible(true)]
    public class FindDistanceBand : IFindDistanceBand
    {
        //Constants.
        private static class Constants
        {
            /// <summary>
            /// Distance bands form the first part of each result; the international freephone band
            /// "X" is set inline in IsInternationalFreephone.
            /// </summary>
            public const string DISTBAND_INTERNATIONAL = "I";
            public const string DISTBAND_LOCAL = "L";
            public const string DISTBAND_NATIONAL = "N";
            public const string CHARGEGROUP_LOCAL = "Local";
            public const string CHARGEGROUP_NATIONAL = "National";
            public const string PREFIX_0087 = "0087";
            public const string PREFIX_07 = "07";
            public const string PREFIX_028 = "028";
            public const string PREFIX_00353 = "00353";
            public const string PREFIX_00800 = "00800";
            public const string PREFIX_00 = "00";
            public const string PREFIX_01 = "01";
            public const string PREFIX_02 = "02";
            /// <summary>
            /// These substrings are searched in the connection string in this order, and the first
            /// one found picks the engine and so the provider classes.
            /// </summary>
            public const string JET_ODBC = "Microsoft Access Driver";
            public const string SQLSERVER_ODBC = "{SQL Server}";
            public const string SQL_SERVER_OLEDB = "MSOLEDBSQL";
            public const string SQL_SERVER_OLEDB2 = "SQLOLEDB";

            public static readonly string[] INTERNATIONAL_EXCLUSIONS = { "0087", "00881", "00882", "00883" };
        }

        //Fields.
        private string _connectionString;
        /// <summary>
        /// The four lookup tables are recreated empty by each Initialise and filled only when the
        /// engine is known.
        /// </summary>
        private TblSp _spCache;
        private TblSector _sectorCache;
        private TblIntRef _intRefCache;
        private TblBand2 _band2Cache;
        /// <summary>
        /// With None, no table is read and every lookup answers ",".
        /// </summary>
        private enum DbEngine
        {
           None = 0,
      MsAccess = 1,
      MsSqlServer = 2,
      MsSqlServerOleDb=3,
        }
        /// <summary>
        /// Memo of earlier results, keyed by the calling number followed directly by the called
        /// number; it is never trimmed and is cleared only when SetConnectionString runs again.
        /// </summary>
        private SortedList<string, DistanceBandChargeGroup> DistbandChargeGroupCache;
        DbEngine _thisEngine;
        class DistanceBandChargeGroup
        {
            public string DistanceBand { get; set; }
            public string ChargeGroup { get; set; }
        }
        
        /// <summary>
        /// Leaves _thisEngine at None and the caches null, so until SetConnectionString runs,
        /// FindDistanceBandChargeGroup returns "," without touching them.
        /// </summary>
        public FindDistanceBand()
        {
        }

        /// <summary>
        /// Rebuilds and reloads every cache, discarding earlier memoized results. A null string
        /// throws NullReferenceException from Contains, and load errors such as a failed connection
        /// or a non-integer band propagate to the caller.
        /// </summary>
        public void SetConnectionString(string connectionString)
        {
            _connectionString = connectionString;
            if (connectionString.Contains(Constants.JET_ODBC))
            {
                _thisEngine = DbEngine.MsAccess;
            }
            else if (connectionString.Contains(Constants.SQLSERVER_ODBC))
            {
                _thisEngine = DbEngine.MsSqlServer;
            }
            else if (connectionString.Contains(Constants.SQL_SERVER_OLEDB))
            {
                _thisEngine = DbEngine.MsSqlServerOleDb;
            }
            else if(connectionString.Contains(Constants.SQL_SERVER_OLEDB2))
            {
                _thisEngine = DbEngine.MsSqlServerOleDb;
            }
            else
            {
                // No known driver text was found, so no tables are read.
                _thisEngine = DbEngine.None;
            }

            Initialise();
        }

        private void Initialise()
        {
            _spCache = new TblSp();
            _band2Cache = new TblBand2();
            _sectorCache = new TblSector();
            _intRefCache = new TblIntRef();
            DistbandChargeGroupCache = new SortedList<string, DistanceBandChargeGroup>();
            //Initialise the 4 tables we will need and place them in a cache.
            if(_thisEngine == DbEngine.MsAccess || _thisEngine == DbEngine.MsSqlServer || _thisEngine == DbEngine.MsSqlServerOleDb)
            {
                // With engine None nothing is read, and the new caches stay empty.
                InitialiseTables();
            }
        }

        /// <summary>
        /// Equivalent to the parameterless constructor followed by SetConnectionString.
        /// </summary>
        public FindDistanceBand(string connectionString)
        {
            _connectionString = connectionString;
            SetConnectionString(_connectionString);
        }

        //Method to return the Distance Band & Charge Group prefixed with a comma.
        public string FindDistanceBandChargeGroup(string callingNumber, string calledNumber)
        {
            DistanceBandChargeGroup thisResult;
            //Look for the number in the cache. Otherwise find the distance Band & Charge grp then add to cache.
            string searchKey = callingNumber + calledNumber;

            if (_thisEngine == DbEngine.None)
            {
                // This check comes before the memo because the memo is still null when
                // SetConnectionString was never called.
                return ",";
            }

            //Cache lookup.
            DistbandChargeGroupCache.TryGetValue(searchKey, out thisResult);
            //Not what we want? then derive it and add to cache.
            if (thisResult == null)
            {
                // The derivation always returns an object, and the Add runs only for a key just
                // found absent, so it cannot hit a duplicate.
                thisResult = GetDistanceBandChargeGroupProcess(callingNumber, calledNumber);
                DistbandChargeGroupCache.Add(searchKey, thisResult);
            }


            // A null ChargeGroup prints as empty; for example, a national result with no sector
            // found gives "N,".
            return thisResult.DistanceBand+","+thisResult.ChargeGroup;
        }

        private bool IsCalledNumberLocalNational(string calledNumber)
        {
            // For example, "0123..." and "0207..." are true, while "0800..." and "0033..." are
            // false.
            return calledNumber.StartsWith(Constants.PREFIX_01) || calledNumber.StartsWith(Constants.PREFIX_02);
        }

        private bool IsCalledNumberInternational(string calledNumber)
        {
            //Exclude 0087/833 etc. (Ref. TblSp)
            // Any number starting with one of the listed prefixes is not treated as international,
            // so "00881..." falls through to the TblSp lookup.
            var isNotException = Constants.INTERNATIONAL_EXCLUSIONS.All(x => calledNumber.StartsWith(x) == false);

            if (calledNumber.StartsWith(Constants.PREFIX_00)  && isNotException  )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Starts as national with no charge group. Returns local when both numbers map to the same
        /// sector other than "0", or when the pair's band is 1; otherwise returns national with
        /// sector B's name. When either number has no sector, the result stays "N" with a null
        /// charge group.
        /// </summary>
        private DistanceBandChargeGroup GetDistanceBandChargeGroupSectorToSector(SectorAndName sectorA, string calledNumber)
        {

            DistanceBandChargeGroup thisResult = new DistanceBandChargeGroup();

            thisResult.DistanceBand = Constants.DISTBAND_NATIONAL;
            int band;


            SectorAndName thisSectorB = _sectorCache.FindSector(calledNumber);

            if (sectorA != null && thisSectorB != null)
            {

                // Sector "0" never counts as local by equality alone; a "0" to "0" pair still goes
                // through the band table.
                if (sectorA.Sector == thisSectorB.Sector && sectorA.Sector != "0")
                {
                    thisResult.DistanceBand = Constants.DISTBAND_LOCAL;
                    thisResult.ChargeGroup = thisSectorB.SectorName;

                    return thisResult;
                }

                // Gives 0 when the pair is absent from TblBand2.
                band = _band2Cache.GetSectorToSectorBand(sectorA.Sector, thisSectorB.Sector);

                //Band is local.
                if (band == 1)
                {
                    thisResult.DistanceBand = Constants.DISTBAND_LOCAL;
                    thisResult.ChargeGroup = thisSectorB.SectorName ?? Constants.CHARGEGROUP_LOCAL;

                    return thisResult;
                }
                //Band is national.
                else if (band == 2 || thisResult.DistanceBand == Constants.DISTBAND_NATIONAL)
                {
                    // DistanceBand is still "N" at this point, so every band other than 1,
                    // including 0 for a missing pair, ends in this branch.
                    thisResult.DistanceBand = Constants.DISTBAND_NATIONAL;
                    thisResult.ChargeGroup = thisSectorB.SectorName ?? Constants.CHARGEGROUP_NATIONAL;

                    return thisResult;
                }
            }

            return thisResult;
        }

        /// <summary>
        /// Routes by called-number prefix: 01 and 02 go to the sector comparison, 00 (less the
        /// exclusions) goes to the international rules, and everything else goes to TblSp with
        /// lengths 5, 4, 3 and 2.
        /// </summary>
        private DistanceBandChargeGroup GetDistanceBandChargeGroupProcess(string callingNumber, string calledNumber)
        {
            DistanceBandChargeGroup thisResult = new DistanceBandChargeGroup();
            //Sort out the local/national.
            if (IsCalledNumberLocalNational(calledNumber))
            {
                // The calling number's sector may be null;
                // GetDistanceBandChargeGroupSectorToSector then returns "N" with no charge group.
                return GetDistanceBandChargeGroupSectorToSector(_sectorCache.FindSector(callingNumber), calledNumber);
            }

            //Sort out international.
            if (IsCalledNumberInternational(calledNumber))
            {

                // Numbers starting 00800 get band "X" before any dial-code search.
                if (IsInternationalFreephone(calledNumber, ref thisResult))
                {
                    return thisResult;
                }

                if (IsInmarsat(calledNumber))
                {
                    (thisResult.DistanceBand, thisResult.ChargeGroup) = _spCache.FindDistbandChargeGroupFromSp(calledNumber, new List<int>() { 5, 4, 3 });
                    return thisResult;
                }

                //Strip the 00.
                string thisNumber = calledNumber.Substring(2);
                //Look at the US & Canada Exception.
                if (thisNumber.StartsWith("1"))
                {
                    //Run thru intref 
                    (thisResult.DistanceBand, thisResult.ChargeGroup) = _intRefCache.FindDistbandChargeGroupFromIntRef(thisNumber, new List<int>() { 1 });
                    // After the leading 00 is removed, numbers beginning with 1 try only dial
                    // codes whose first digit is 1, and the band is forced to "I" whatever the
                    // lookup returns.
                    thisResult.DistanceBand = Constants.DISTBAND_INTERNATIONAL;
                }
                else
                {
                    (thisResult.DistanceBand, thisResult.ChargeGroup) = _intRefCache.FindDistbandChargeGroupFromIntRef(thisNumber, new List<int>() { 3, 2, 1 });
                    // Other numbers, such as "0033..." which becomes "33...", try dial codes by
                    // their first 3, then 2, then 1 digits, stopping at the first length that has
                    // a code the number begins with.
                    thisResult.DistanceBand = Constants.DISTBAND_INTERNATIONAL;
                    //Northern Ireland exception
                    if (IsNorthernIrelandCallingNumber(callingNumber) && IsMobCall(callingNumber, thisResult.ChargeGroup) == false && IsRepublicIrelandCalledNumber(calledNumber))
                    {
                        // Calls from 028 numbers to 00353 numbers are priced by sector like
                        // domestic calls, using the full called number with its 00, unless the
                        // found charge group ends in "mbl".
                        return GetDistanceBandChargeGroupSectorToSector(_sectorCache.FindSector(callingNumber), calledNumber);
                    }

                }

                return thisResult;
            }

            //Sort out freephones,ona,txt messages.
            (thisResult.DistanceBand, thisResult.ChargeGroup) = _spCache.FindDistbandChargeGroupFromSp(calledNumber, new List<int>() { 5, 4, 3, 2 });
            // Everything else, such as 0800 or 07 called numbers, goes to TblSp; with no match,
            // band and group are both empty and the result prints as ",".
            return thisResult;
        }

        private bool IsInmarsat(string calledNumber)
        {
            return calledNumber.StartsWith(Constants.PREFIX_0087);
        }

        private bool IsMobCall(string callingNumber,string chargeGroup)
        {

            // chargeGroup comes from the IntRef lookup and is "" rather than null when no country
            // matched.
            return callingNumber.StartsWith(Constants.PREFIX_07) || chargeGroup.EndsWith("mbl");
        }

        private bool IsNorthernIrelandCallingNumber(string callingNumber)
        {
            return callingNumber.StartsWith(Constants.PREFIX_028);
        }

        private bool IsRepublicIrelandCalledNumber(string calledNumber)
        {
            return calledNumber.StartsWith(Constants.PREFIX_00353);
        }

        private bool IsInternationalFreephone(string calledNumber,ref DistanceBandChargeGroup thisResult)
        {

            if (calledNumber.StartsWith(Constants.PREFIX_00800))
            {
                thisResult.DistanceBand = "X";
                thisResult.ChargeGroup = "Intnatl Freephone";

                return true;
            }

            return false;
        }


        /// <summary>
        /// Each query streams its rows straight into a cache Add. TblSp and TblSector are read
        /// longest prefix first because their caches keep load order and their lookups take the
        /// first matching entry, so the longest matching prefix wins.
        /// </summary>
        private void InitialiseTables()
        {
            ExecuteQuery("SELECT Number, [Band], Category FROM TblSp ORDER BY LEN(Number) DESC, Number DESC",
                reader => _spCache.Add(new Sp()
                {
                    Number = reader[0].ToString(),
                    Band = reader[1].ToString(),
                    Category = reader[2].ToString()
                }));

            string band2Sql;
            // Sector numbers are converted to text without padding, because TblBand2 keys are
            // these texts joined by "|".
            if (_thisEngine == DbEngine.MsAccess)
            {
                band2Sql = "SELECT TRIM(STR(SectorA)), TRIM(STR(SectorB)), [Band] FROM TblBand2 ORDER BY SectorA, SectorB";
            }
            else if (_thisEngine == DbEngine.MsSqlServer || _thisEngine == DbEngine.MsSqlServerOleDb)
            {
                band2Sql = "SELECT LTRIM(STR(SectorA,5,0)) as SectorA, LTRIM(STR(SectorB, 5, 0)) as SectorB, [Band] FROM TblBand2 ORDER BY SectorA, SectorB";
            }
            else
            {
                band2Sql = "";
            }

            // int.Parse throws on a band that is not an integer, which stops the load and leaves
            // the caches partly filled.
            ExecuteQuery(band2Sql,
                reader => _band2Cache.Add(new Band2()
                {
                    SectorA = reader[0].ToString(),
                    SectorB = reader[1].ToString(),
                    Band = int.Parse(reader[2].ToString())
                }));

            ExecuteQuery("SELECT TelNo, SectorName, Sector FROM TblSector ORDER BY LEN(TelNo) DESC", 
                reader=>_sectorCache.Add(new Sector()
                {
                    TelNo=reader[0].ToString(),
                    SectorName=reader[1].ToString(),
                    SectorCode=reader[2].ToString()
                }) );

            // TblIntRef.Add writes duplicate dial codes to the console and skips them.
            ExecuteQuery("SELECT DialCode, Country FROM TblIntRef  ORDER BY LEN(DialCode) DESC", 
                reader=> _intRefCache.Add(new IntRef() 
                { 
                    DialCode = reader[0].ToString(), 
                    Country = reader[1].ToString() 
                } ));
        }

        /// <summary>
        /// Opens a new connection for each query and calls processRow once per row. The command and
        /// connection are disposed even when the query or processRow throws, but errors still
        /// propagate.
        /// </summary>
        private void ExecuteQuery(string sql, Action<IDataReader> processRow)
        {
            // Empty SQL reads nothing.
            if (string.IsNullOrWhiteSpace(sql)) return;
            IDbConnection conn = null;
            IDbCommand cmd = null;

            try
            {
                // Both ODBC engines share the Odbc classes; only the OLE DB provider strings use
                // OleDb.
                if (_thisEngine == DbEngine.MsAccess || _thisEngine == DbEngine.MsSqlServer)
                {
                    conn = new OdbcConnection(_connectionString);
                    cmd = new OdbcCommand(sql, (OdbcConnection)conn);
                }
                else if (_thisEngine == DbEngine.MsSqlServerOleDb)
                {
                    conn = new OleDbConnection(_connectionString);
                    cmd = new OleDbCommand(sql, (OleDbConnection)conn);
                }
                else
                {
                    // Unknown engine: there is nothing to open, and the finally block sees only
                    // nulls.
                    return;

                }

                conn.Open();
                using (var reader = cmd.ExecuteReader())
                while (reader.Read())
                    processRow(reader);

                
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
                if (conn != null) conn.Close();
                if (conn != null) conn.Dispose();
            }
        }



        public string ReturnVersion()
        {
            // A fixed text, not read from the assembly.
            return "105";
        }


    }
}
