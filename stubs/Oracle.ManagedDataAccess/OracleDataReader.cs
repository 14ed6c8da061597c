// Stand-in for Oracle.ManagedDataAccess (ODP.NET), which can't be had here: reads the rows that
// PostgreSQL returned through Npgsql.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleDataReader : DbDataReader
    {
        private readonly DbDataReader _leitor;

        internal OracleDataReader(DbDataReader leitor)
        {
            _leitor = leitor;
        }

        public override int Depth => _leitor.Depth;

        public override int FieldCount => _leitor.FieldCount;

        public override bool HasRows => _leitor.HasRows;

        public override bool IsClosed => _leitor.IsClosed;

        public override int RecordsAffected => _leitor.RecordsAffected;

        public override object this[int ordinal] => _leitor[ordinal];

        public override object this[string name] => _leitor[name];

        public override bool GetBoolean(int ordinal) => _leitor.GetBoolean(ordinal);

        public override byte GetByte(int ordinal) => _leitor.GetByte(ordinal);

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => _leitor.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);

        public override char GetChar(int ordinal) => _leitor.GetChar(ordinal);

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => _leitor.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);

        public override string GetDataTypeName(int ordinal) => _leitor.GetDataTypeName(ordinal);

        public override DateTime GetDateTime(int ordinal) => _leitor.GetDateTime(ordinal);

        public override decimal GetDecimal(int ordinal) => _leitor.GetDecimal(ordinal);

        public override double GetDouble(int ordinal) => _leitor.GetDouble(ordinal);

        public override IEnumerator GetEnumerator() => _leitor.GetEnumerator();

        public override Type GetFieldType(int ordinal) => _leitor.GetFieldType(ordinal);

        public override float GetFloat(int ordinal) => _leitor.GetFloat(ordinal);

        public override Guid GetGuid(int ordinal) => _leitor.GetGuid(ordinal);

        public override short GetInt16(int ordinal) => _leitor.GetInt16(ordinal);

        public override int GetInt32(int ordinal) => _leitor.GetInt32(ordinal);

        public override long GetInt64(int ordinal) => _leitor.GetInt64(ordinal);

        /// <summary>
        /// This gives the name PostgreSQL reports, which is lowercase for an unquoted identifier.
        /// ODP.NET gives Oracle's uppercase name instead, and the column names seen through
        /// ObtenhaTabela in the tests follow the same rule.
        /// </summary>
        public override string GetName(int ordinal) => _leitor.GetName(ordinal);

        public override int GetOrdinal(string name) => _leitor.GetOrdinal(name);

        public override DataTable GetSchemaTable() => _leitor.GetSchemaTable();

        public override string GetString(int ordinal) => _leitor.GetString(ordinal);

        public override object GetValue(int ordinal) => _leitor.GetValue(ordinal);

        public override int GetValues(object[] values) => _leitor.GetValues(values);

        public override bool IsDBNull(int ordinal) => _leitor.IsDBNull(ordinal);

        public override bool NextResult() => _leitor.NextResult();

        public override bool Read() => _leitor.Read();

        public override void Close() => _leitor.Close();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _leitor.Dispose();
            base.Dispose(disposing);
        }
    }
}
