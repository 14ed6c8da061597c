// Stand-in for Oracle.ManagedDataAccess (ODP.NET), which can't be had here: the command runs on
// PostgreSQL through Npgsql, with named binding and Oracle's array binding.
using System;
using System.Data;
using System.Data.Common;
using Npgsql;
using NpgsqlTypes;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleCommand : DbCommand
    {
        private readonly NpgsqlCommand _comando = new NpgsqlCommand();
        private readonly OracleParameterCollection _parametros = new OracleParameterCollection();
        private OracleConnection _conexao;

        /// <summary>
        /// Npgsql binds every parameter by its name, with or without the ':' prefix, so both
        /// settings bind by name.
        /// </summary>
        public bool BindByName { get; set; }

        /// <summary>
        /// Above zero, each parameter holds that many values and the command runs once per row.
        /// </summary>
        public int ArrayBindCount { get; set; }

        public override string CommandText
        {
            get => _comando.CommandText;
            set => _comando.CommandText = value;
        }

        public override int CommandTimeout
        {
            get => _comando.CommandTimeout;
            set => _comando.CommandTimeout = value;
        }

        public override CommandType CommandType
        {
            get => _comando.CommandType;
            set => _comando.CommandType = value;
        }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get => _conexao;
            set
            {
                _conexao = (OracleConnection) value;
                _comando.Connection = _conexao?.Conexao;
            }
        }

        protected override DbParameterCollection DbParameterCollection => _parametros;

        protected override DbTransaction DbTransaction
        {
            get => _comando.Transaction;
            set => _comando.Transaction = (NpgsqlTransaction) value;
        }

        public new OracleParameter CreateParameter() => new OracleParameter();

        protected override DbParameter CreateDbParameter() => CreateParameter();

        public override void Cancel() => _comando.Cancel();

        public override void Prepare() => throw new NotSupportedException();

        public override int ExecuteNonQuery()
        {
            if (ArrayBindCount == 0)
            {
                Vincule(-1);
                return _comando.ExecuteNonQuery();
            }

            var linhasAfetadas = 0;
            for (var linha = 0; linha < ArrayBindCount; linha++)
            {
                Vincule(linha);
                linhasAfetadas += _comando.ExecuteNonQuery();
            }
            return linhasAfetadas;
        }

        public override object ExecuteScalar()
        {
            Vincule(-1);
            return _comando.ExecuteScalar();
        }

        public new OracleDataReader ExecuteReader() => (OracleDataReader) ExecuteDbDataReader(CommandBehavior.Default);

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            Vincule(-1);
            return new OracleDataReader(_comando.ExecuteReader(behavior));
        }

        /// <summary>
        /// Hands the parameters to Npgsql by name, the values of row 'linha' under array binding.
        /// Their types are left for PostgreSQL to infer, as Oracle converts bound values: a string
        /// goes as an untyped literal, any other value by its own type.
        /// </summary>
        private void Vincule(int linha)
        {
            _comando.Parameters.Clear();
            foreach (OracleParameter parametro in _parametros)
            {
                var valor = linha < 0 ? parametro.Value : ((Array) parametro.Value).GetValue(linha);
                _comando.Parameters.Add(valor is string
                    ? new NpgsqlParameter(parametro.ParameterName, NpgsqlDbType.Unknown) { Value = valor }
                    : new NpgsqlParameter(parametro.ParameterName, valor ?? DBNull.Value));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _comando.Dispose();
            base.Dispose(disposing);
        }
    }
}
