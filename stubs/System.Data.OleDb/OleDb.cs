// Stand-in for System.Data.OleDb, which works on Windows only. It holds just the members that
// OfCacheLookup calls and hands each call on to System.Data.Odbc: the SQL Server OLE DB providers
// (Provider=MSOLEDBSQL, Provider=SQLOLEDB) become the ODBC driver {SQL Server}.
using System.Data.Odbc;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection : IDbConnection
    {
        internal readonly OdbcConnection Odbc;

        public OleDbConnection(string connectionString)
        {
            Odbc = new OdbcConnection(ToOdbc(connectionString));
        }

        private static string ToOdbc(string connectionString)
        {
            return Regex.Replace(connectionString, @"Provider\s*=\s*(MSOLEDBSQL|SQLOLEDB)[^;]*", "Driver={SQL Server}", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The getter returns the rewritten Driver= string, while OleDbConnection returns the
        /// Provider= string as it was set.
        /// </summary>
        public string ConnectionString { get => Odbc.ConnectionString; set => Odbc.ConnectionString = ToOdbc(value); }
        public int ConnectionTimeout => Odbc.ConnectionTimeout;
        public string Database => Odbc.Database;
        public ConnectionState State => Odbc.State;
        public IDbTransaction BeginTransaction() => Odbc.BeginTransaction();
        public IDbTransaction BeginTransaction(IsolationLevel il) => Odbc.BeginTransaction(il);
        public void ChangeDatabase(string databaseName) => Odbc.ChangeDatabase(databaseName);
        public IDbCommand CreateCommand() => new OleDbCommand(null, this);
        public void Open() => Odbc.Open();
        public void Close() => Odbc.Close();
        public void Dispose() => Odbc.Dispose();
    }

    public sealed class OleDbCommand : IDbCommand
    {
        private readonly OdbcCommand _odbc;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            _odbc = new OdbcCommand(cmdText, connection.Odbc);
        }

        public OleDbDataReader ExecuteReader() => new OleDbDataReader(_odbc.ExecuteReader());

        IDataReader IDbCommand.ExecuteReader() => _odbc.ExecuteReader();
        IDataReader IDbCommand.ExecuteReader(CommandBehavior behavior) => _odbc.ExecuteReader(behavior);
        /// <summary>
        /// Setting the connection through IDbCommand throws here, whereas OleDbCommand accepts a
        /// new connection.
        /// </summary>
        IDbConnection IDbCommand.Connection { get => _odbc.Connection; set => throw new NotSupportedException(); }
        IDbTransaction IDbCommand.Transaction { get => _odbc.Transaction; set => _odbc.Transaction = (OdbcTransaction)value; }
        IDataParameterCollection IDbCommand.Parameters => _odbc.Parameters;
        IDbDataParameter IDbCommand.CreateParameter() => _odbc.CreateParameter();
        public string CommandText { get => _odbc.CommandText; set => _odbc.CommandText = value; }
        public int CommandTimeout { get => _odbc.CommandTimeout; set => _odbc.CommandTimeout = value; }
        public CommandType CommandType { get => _odbc.CommandType; set => _odbc.CommandType = value; }
        public UpdateRowSource UpdatedRowSource { get => _odbc.UpdatedRowSource; set => _odbc.UpdatedRowSource = value; }
        public void Cancel() => _odbc.Cancel();
        public int ExecuteNonQuery() => _odbc.ExecuteNonQuery();
        public object ExecuteScalar() => _odbc.ExecuteScalar();
        public void Prepare() => _odbc.Prepare();
        public void Dispose() => _odbc.Dispose();
    }

    public sealed class OleDbDataReader : IDisposable
    {
        private readonly OdbcDataReader _odbc;

        internal OleDbDataReader(OdbcDataReader odbc)
        {
            _odbc = odbc;
        }

        public object this[string name] => _odbc[name];
        public bool Read() => _odbc.Read();
        public void Dispose() => _odbc.Dispose();
    }
}
