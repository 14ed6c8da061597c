// Stand-in for Oracle.ManagedDataAccess (ODP.NET), which can't be had here: every call is handed on
// to PostgreSQL through Npgsql, so the connection string it takes is a PostgreSQL one.
using System.Data;
using System.Data.Common;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleConnection : DbConnection
    {
        internal readonly NpgsqlConnection Conexao = new NpgsqlConnection();

        public OracleConnection()
        {
        }

        public OracleConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get => Conexao.ConnectionString;
            set => Conexao.ConnectionString = value;
        }

        public override string Database => Conexao.Database;

        public override string DataSource => Conexao.DataSource;

        public override string ServerVersion => Conexao.ServerVersion;

        public override ConnectionState State => Conexao.State;

        public override void ChangeDatabase(string databaseName) => Conexao.ChangeDatabase(databaseName);

        public override void Open() => Conexao.Open();

        public override void Close() => Conexao.Close();

        public new OracleCommand CreateCommand() => new OracleCommand { Connection = this };

        protected override DbCommand CreateDbCommand() => CreateCommand();

        /// <summary>
        /// This gives Npgsql's transaction, where ODP.NET gives an OracleTransaction. OracleCommand
        /// casts whatever transaction it is handed to NpgsqlTransaction.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => Conexao.BeginTransaction(isolationLevel);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Conexao.Dispose();
            base.Dispose(disposing);
        }
    }
}
