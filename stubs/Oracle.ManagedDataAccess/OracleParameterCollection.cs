// Stand-in for Oracle.ManagedDataAccess (ODP.NET), which can't be had here: the parameters of an
// OracleCommand, in the order they were added.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleParameterCollection : DbParameterCollection
    {
        private readonly List<OracleParameter> _parametros = new List<OracleParameter>();

        public override int Count => _parametros.Count;

        public override object SyncRoot => _parametros;

        public override int Add(object value)
        {
            _parametros.Add((OracleParameter) value);
            return _parametros.Count - 1;
        }

        public override void Clear() => _parametros.Clear();

        public override IEnumerator GetEnumerator() => _parametros.GetEnumerator();

        protected override DbParameter GetParameter(int index) => _parametros[index];

        public override void Insert(int index, object value) => _parametros.Insert(index, (OracleParameter) value);

        public override void AddRange(Array values) => throw new NotSupportedException();

        public override bool Contains(object value) => throw new NotSupportedException();

        public override bool Contains(string value) => throw new NotSupportedException();

        public override void CopyTo(Array array, int index) => throw new NotSupportedException();

        /// <summary>
        /// Lookup by name throws here, so the string indexer of Parameters fails as well. ODP.NET
        /// finds the parameter by its name, and it also supports the other members here that throw.
        /// </summary>
        protected override DbParameter GetParameter(string parameterName) => throw new NotSupportedException();

        public override int IndexOf(object value) => throw new NotSupportedException();

        public override int IndexOf(string parameterName) => throw new NotSupportedException();

        public override void Remove(object value) => throw new NotSupportedException();

        public override void RemoveAt(int index) => throw new NotSupportedException();

        public override void RemoveAt(string parameterName) => throw new NotSupportedException();

        protected override void SetParameter(int index, DbParameter value) => throw new NotSupportedException();

        protected override void SetParameter(string parameterName, DbParameter value) => throw new NotSupportedException();
    }
}
