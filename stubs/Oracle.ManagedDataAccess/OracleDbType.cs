// Stand-in for Oracle.ManagedDataAccess (ODP.NET), which can't be had here: the type names that
// FabricaDeConexao and NHibernate's OracleManagedDataClientDriver use.
namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType
    {
        BinaryDouble,
        BinaryFloat,
        Blob,
        Date,
        Decimal,
        Double,
        Long,
        LongRaw,
        NChar,
        NVarchar2,
        RefCursor,
        TimeStamp,
        Varchar2,
        XmlType
    }
}
