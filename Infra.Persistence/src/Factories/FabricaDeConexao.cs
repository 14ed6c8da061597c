/*
 * Runs raw SQL against SQL Server or Oracle through ADO.NET, with the connection string and
 * database type fixed at construction. Each public method gets a fresh connection from
 * GetConnection and opens it. It builds one command, binds each Parametro whose name appears in
 * the SQL text, executes, and disposes both before returning, so no connection or transaction
 * outlives a call. ObtenhaPrimeiro and the public ObtenhaRegistros share one private reader loop
 * with a row cap. ExecuteArray and OraBulkInsert use Oracle array binding to send many rows in one
 * execution, and OraBulkInsert first reads column types from ALL_TAB_COLUMNS.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Infra.Lists.Enums;
using Infra.Persistence.Repositories;
using Oracle.ManagedDataAccess.Client;
using OracleDbType = Oracle.ManagedDataAccess.Client.OracleDbType;

namespace Infra.Persistence.Factories
{
    public class FabricaDeConexao
    {
        /// <summary>
        /// Set by the constructor; GetConnection and both bulk methods build their connections from
        /// it.
        /// </summary>
        private string StringConexao { get; set; }
        /// <summary>
        /// Chooses the connection class in GetConnection and whether commands get Oracle name
        /// binding; a value other than SQLSERVER or ORACLE makes GetConnection return null.
        /// </summary>
        private DatabaseType TipoDeBanco { get; set; }

        /// <summary>
        /// Being private, it leaves the two-argument constructor as the only way to create an
        /// instance, so both properties get assigned.
        /// </summary>
        private FabricaDeConexao()
        {
        }

        /// <summary>
        /// Instancia a fábrica de conexões
        /// </summary>
        /// <param name="conexao">String de conexão com o banco</param>
        public FabricaDeConexao(string conexao, DatabaseType tipoDeBanco)
        {
            StringConexao = conexao;
            TipoDeBanco = tipoDeBanco;
        }

        /// <summary>
        /// Executa comando passado como parametro
        /// </summary>
        /// <param name="comandoSql">Comando SQL/PL/SQL para ser executada na consulta</param>
        /// <param name="parametros">Lista de parametros utilizados no comando sql</param>
        /// <returns></returns>
        public long Execute(string comandoSql, params Parametro[] parametros)
        {
            using (IDbConnection connection = GetConnection())
            {
                using (IDbCommand command = connection.CreateCommand())
                {
                    connection.Open();
                    command.CommandText = comandoSql;

                    // Oracle binds parameters by position unless BindByName is set; with it each
                    // value is matched to its :name placeholder, so the order of parametros and
                    // any skipped entries do not shift the binding.
                    if (TipoDeBanco == DatabaseType.ORACLE)
                        ((OracleCommand) command).BindByName = true;

                    if (parametros != null)
                    {
                        foreach (Parametro item in parametros)
                        {
                            IDbDataParameter parametro = command.CreateParameter();
                            parametro.ParameterName = item.Nome;
                            parametro.Value = item.Valor;
                            parametro.DbType = item.Tipo;

                            // A parameter is added only when its name occurs in the command text,
                            // by a plain case-sensitive substring test, so one shared parameter
                            // set can serve statements that use only part of it.
                            if (command.CommandText.Contains(item.Nome))
                                command.Parameters.Add(parametro);
                        }
                    }

                    // ExecuteNonQuery gives the affected-row count, widened to long; ADO.NET
                    // providers report -1 for statements such as DDL.
                    return command.ExecuteNonQuery();
                }
            }
        }

        public bool ExecuteBatch(List<string> comandos, params Parametro[] parametros)
        {
            // Runs the listed commands on one connection and one transaction. Either all of them
            // commit and true is returned, or the first exception rolls back everything run so far
            // and false is returned. The exception is printed to the console, not thrown. An empty
            // list commits nothing and returns true.
            using (IDbConnection connection = GetConnection())
            {
                using (IDbCommand command = connection.CreateCommand())
                {
                    connection.Open();
                    IDbTransaction transaction = connection.BeginTransaction();
                    // The command must be enlisted in the open transaction; SqlClient refuses to
                    // execute a command on a connection with a pending local transaction when
                    // Transaction is unset.
                    command.Transaction = transaction;

                    try
                    {
                        foreach (string comando in comandos)
                        {
                            command.CommandText = comando;

                            if (TipoDeBanco == DatabaseType.ORACLE)
                                ((OracleCommand) command).BindByName = true;

                            // Each command runs whether or not parameters were given; when they
                            // were, those whose names occur in this command are bound first.
                            if (parametros != null)
                            {
                                foreach (Parametro item in parametros)
                                {
                                    IDbDataParameter parametro = command.CreateParameter();
                                    parametro.ParameterName = item.Nome;
                                    parametro.Value = item.Valor;
                                    parametro.DbType = item.Tipo;

                                    if (command.CommandText.Contains(item.Nome))
                                        command.Parameters.Add(parametro);
                                }
                            }

                            command.ExecuteNonQuery();
                            // The command object is reused, so the parameters bound for this
                            // statement are dropped here; otherwise they would stay attached to
                            // the next statement.
                            command.Parameters.Clear();
                        }

                        transaction.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                        transaction.Rollback();
                        return false;
                    }
                }
            }
        }
        
        public bool ExecuteArray(string commandText, params Parametro[] parametros)
        {
            // With no parameters there is nothing to array-bind, so false is returned without
            // connecting.
            if (parametros.Count() == 0)
                return false;

            // Opens an Oracle connection whatever TipoDeBanco holds, because array binding is an
            // ODP.NET feature.
            using (var connection = new OracleConnection(StringConexao))
            {
                using (OracleCommand cmd = connection.CreateCommand())
                {
                    connection.Open();
                    cmd.Parameters.Clear();
                    cmd.BindByName = true;
                    // Each Parametro.Valor must be an IEnumerable of per-row values, or the cast
                    // throws InvalidCastException. The execution count comes from the first
                    // parameter only: parameters holding 200 ids and 200 names run the statement
                    // 200 times in one round trip.
                    cmd.ArrayBindCount = parametros.Select(s => ((IEnumerable) s.Valor).Cast<object>().Count()).First();
                    cmd.CommandText = commandText;

                    if (parametros != null)
                    {
                        foreach (Parametro item in parametros)
                        {
                            OracleParameter parametro = cmd.CreateParameter();
                            parametro.ParameterName = item.Nome;
                            // Every element is bound as it is, so dates and decimals reach the
                            // database without culture-formatted text.
                            parametro.Value = ((IEnumerable) item.Valor).Cast<object>().ToArray();
                            
                            parametro.DbType = item.Tipo;
                            parametro.Direction = ParameterDirection.Input;

                            // Same substring filter as the scalar methods: arrays whose name is
                            // absent from the text are not bound.
                            if (cmd.CommandText.Contains(item.Nome))
                                cmd.Parameters.Add(parametro);
                        }
                    }

                    long registrosAfetados = cmd.ExecuteNonQuery();
                    connection.Close();
                    
                    // True when the execution reports at least one affected row; zero gives false
                    // rather than an exception.
                    return registrosAfetados > 0;
                }
            }
        }

        /// <summary>
        /// Obtem a primeira Linha de uma consulta
        /// </summary>
        /// <typeparam name="T"> Linha com retorno de valor</typeparam>
        /// <param name="comandoSql">Comando SQL/PL/SQL para ser executada na consulta</param>
        /// <param name="mapRetorno">Delegate para retorno de valor</param>
        /// <param name="parametros">Lista de parametros utilizados no comando sql</param>
        /// <returns></returns>
        public T ObtenhaPrimeiro<T>(string comandoSql, Func<IDataReader, T> mapRetorno, params Parametro[] parametros)
        {
            // Caps the shared reader loop at one row, so only the first row is mapped; a query
            // with no rows gives default(T), such as null for a class.
            return ObtenhaRegistros<T>(comandoSql, 1, mapRetorno, parametros).FirstOrDefault();
        }

        /// <summary>
        /// Executa comando passado como parametro
        /// </summary>
        /// <param name="comandoSql">Comando SQL/PL/SQL para ser executada na consulta</param>
        /// <returns></returns>
        public TTipo ObtenhaValor<TTipo>(string comandoSql)
        {
            // The null reaches the overload below as a null parametros array, which binds nothing.
            return ObtenhaValor<TTipo>(comandoSql, null);
        }

        /// <summary>
        /// Executa comando passado como parametro
        /// </summary>
        /// <param name="comandoSql">Comando SQL/PL/SQL para ser executada na consulta</param>
        /// <param name="parametros">Lista de parametros utilizados no comando sql</param>
        /// <returns></returns>
        public TTipo ObtenhaValor<TTipo>(string comandoSql, params Parametro[] parametros)
        {
            using (IDbConnection connection = GetConnection())
            {
                using (IDbCommand command = connection.CreateCommand())
                {
                    if (TipoDeBanco == DatabaseType.ORACLE)
                        ((OracleCommand) command).BindByName = true;

                    connection.Open();
                    command.CommandText = comandoSql;

                    if (parametros != null)
                    {
                        foreach (Parametro item in parametros)
                        {
                            IDbDataParameter parametro = command.CreateParameter();
                            parametro.ParameterName = item.Nome;
                            parametro.Value = item.Valor;
                            parametro.DbType = item.Tipo;

                            if (command.CommandText.Contains(item.Nome))
                                command.Parameters.Add(parametro);
                        }
                    }

                    using (IDataReader reader = command.ExecuteReader())
                    {
                        // Only the first column of the first row is read. Convert.ChangeType
                        // converts the provider value, so an Oracle COUNT(*) read as decimal 42
                        // comes back as int 42 for TTipo int. A DBNull there makes ChangeType
                        // throw for value types.
                        while (reader.Read())
                            return (TTipo) Convert.ChangeType(reader[0], typeof (TTipo));
                    }
                }
            }

            // Reached only when the query returns no rows.
            return default(TTipo);
        }

        public List<T> ObtenhaRegistros<T>(string comandoSql, Func<IDataReader, T> mapRetorno,
            params Parametro[] parametros)
        {
            // int.MaxValue as the cap means every row is mapped.
            return ObtenhaRegistros<T>(comandoSql, int.MaxValue, mapRetorno, parametros);
        }

        private List<T> ObtenhaRegistros<T>(string comandoSql, int numRegistros,
            Func<IDataReader, T> mapRetorno, params Parametro[] parametros)
        {
            // Counts mapped rows against numRegistros. mapRetorno is called once per row with the
            // reader positioned on it. It must copy what it needs, since the reader is disposed
            // before this method returns.
            int linha = 0;

            List<T> retorno = new List<T>();

            using (IDbConnection connection = GetConnection())
            {
                using (IDbCommand command = connection.CreateCommand())
                {
                    if (TipoDeBanco == DatabaseType.ORACLE)
                        ((OracleCommand) command).BindByName = true;

                    connection.Open();
                    command.CommandText = comandoSql;

                    if (parametros != null)
                    {
                        foreach (Parametro item in parametros)
                        {
                            IDbDataParameter parametro = command.CreateParameter();
                            parametro.ParameterName = item.Nome;
                            parametro.Value = item.Valor;
                            parametro.DbType = item.Tipo;

                            if (command.CommandText.Contains(item.Nome))
                                command.Parameters.Add(parametro);
                        }
                    }

                    using (IDataReader reader = command.ExecuteReader())
                    {
                        // Read is tested before the cap, so with a cap of 1 the reader advances
                        // once more before the loop stops; that extra row is not mapped.
                        while (reader.Read() && linha < numRegistros)
                        {
                            retorno.Add(mapRetorno(reader));
                            linha++;
                        }
                    }
                }
            }

            return retorno;
        }

        /// <summary>
        /// Obtem um datatable a partir de uma consulta SQL
        /// </summary>
        /// <param name="comandoSql">Comando SQL/PL/SQL para ser executada na consulta</param>
        /// <param name="parametros">Lista de parametros utilizados no comando sql</param>
        /// <returns></returns>
        public DataTable ObtenhaTabela(string comandoSql, params Parametro[] parametros)
        {
            // Every cell is stored as its ToString text, so all columns are string-typed: DBNull
            // becomes an empty string, and dates or decimals take the current culture's format.
            DataTable resultado = new DataTable {TableName = "Tabela SQL"};

            using (IDbConnection connection = GetConnection())
            {
                using (IDbCommand command = connection.CreateCommand())
                {
                    if (TipoDeBanco == DatabaseType.ORACLE)
                        ((OracleCommand) command).BindByName = true;

                    connection.Open();
                    command.CommandText = comandoSql;

                    if (parametros != null)
                    {
                        foreach (Parametro item in parametros)
                        {
                            IDbDataParameter parametro = command.CreateParameter();
                            parametro.ParameterName = item.Nome;
                            parametro.Value = item.Valor;
                            parametro.DbType = item.Tipo;

                            if (command.CommandText.Contains(item.Nome))
                                command.Parameters.Add(parametro);
                        }
                    }

                    using (IDataReader reader = command.ExecuteReader())
                    {
                        if (resultado.Columns.Count == 0)
                        {
                            // A result column with no name gets a positional one, so the third
                            // unnamed column becomes Column3; two result columns with the same
                            // name make Columns.Add throw.
                            for (int i = 0; i < reader.FieldCount; i++)
                                resultado.Columns.Add(reader.GetName(i) == ""
                                    ? "Column" + Convert.ToString(i + 1)
                                    : reader.GetName(i));
                        }

                        while (reader.Read())
                        {
                            List<string> values = new List<string>();

                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                values.Add(reader[i].ToString());
                            }

                            resultado.Rows.Add(values.ToArray());
                        }
                    }
                }
            }

            return resultado;
        }

        /// <summary>
        /// Verifica se um comando SQL possui registros com base nos parametros passados
        /// </summary>
        /// <param name="comandoSql">Comando SQL/PL/SQL para ser executada na consulta</param>
        /// <param name="parametros">Lista de parametros utilizados no comando sql</param>
        /// <returns></returns>
        public bool RegistrosExiste(string comandoSql, params Parametro[] parametros)
        {
            using (IDbConnection connection = GetConnection())
            {
                using (IDbCommand command = connection.CreateCommand())
                {
                    if (TipoDeBanco == DatabaseType.ORACLE)
                        ((OracleCommand) command).BindByName = true;

                    connection.Open();
                    command.CommandText = comandoSql;

                    if (parametros != null)
                    {
                        foreach (Parametro item in parametros)
                        {
                            IDbDataParameter parametro = command.CreateParameter();
                            parametro.ParameterName = item.Nome;
                            parametro.Value = item.Valor;
                            parametro.DbType = item.Tipo;

                            if (command.CommandText.Contains(item.Nome))
                                command.Parameters.Add(parametro);
                        }
                    }

                    using (IDataReader reader = command.ExecuteReader())
                    {
                        // One successful Read is enough; the rest of the result set is never
                        // fetched.
                        if (reader.Read())
                            return true;

                        return false;
                    }
                }
            }
        }

        public bool SqlBulkInsert(string tabledestiny, DataTable dt)
        {
            try
            {
                // Bulk-copies into a SQL Server table using StringConexao, whatever TipoDeBanco
                // holds; with no column mappings set, SqlBulkCopy matches DataTable columns to
                // table columns by ordinal.
                using (SqlBulkCopy sbc = new SqlBulkCopy(StringConexao))
                {
                    // Zero removes the time limit, so a large copy is not cut off at the default
                    // 30 seconds.
                    sbc.BulkCopyTimeout = 0;
                    sbc.DestinationTableName = tabledestiny;
                    sbc.WriteToServer(dt);
                    sbc.Close();
                    return true;
                }
            }
            catch (Exception)
            {
                // Any failure, from connecting to constraint errors, is swallowed and reported
                // only as false.
                return false;
            }
        }

        public bool OraBulkInsert(string tableDestiny, DataTable dt)
        {
            // Numbers the placeholders: column 0 binds :DataParam0, column 1 :DataParam1, and so
            // on.
            int i = 0;
            DataRow dr = dt.AsEnumerable().FirstOrDefault();

            using (IDbConnection connection = GetConnection())
            {
                using (OracleCommand cmd = (OracleCommand) connection.CreateCommand())
                {
                    connection.Open();
                    // The column types are read with this same command before it carries the
                    // insert; a DataTable column missing from the table later makes the
                    // tipoColunas lookup throw KeyNotFoundException.
                    Dictionary<string, OracleDbType> tipoColunas = ObtenhaTipoColunas(cmd, tableDestiny);
                    
                    // Removes the :tabela parameter left by the lookup so it is not sent with the
                    // INSERT.
                    cmd.Parameters.Clear();

                    cmd.BindByName = true;
                    // One array element per DataTable row: a 3-row table with columns A and B
                    // builds INSERT INTO T(A,B) VALUES (:DataParam0,:DataParam1) with two
                    // 3-element arrays and inserts every row in one execution.
                    cmd.ArrayBindCount = dt.Rows.Count;

                    string sql = "INSERT INTO " + tableDestiny + "(";
                    sql = sql + string.Join(",", dr.Table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)) + ") VALUES (";

                    foreach (DataColumn cabecalho in dr.Table.Columns)
                    {
                        sql = sql + ":DataParam" + i.ToString() + ",";

                        OracleParameter parametro = cmd.CreateParameter();
                        parametro.ParameterName = ":DataParam" + i.ToString();

                        // The dictionary ignores case, so a DataTable column named nome finds
                        // Oracle's NOME.
                        parametro.OracleDbType = tipoColunas[cabecalho.ColumnName];

                        Func<DataRow, object> fn = registro =>
                        {
                            object valor = registro[cabecalho.ColumnName];
                            // A TimeSpan headed for a TIMESTAMP column becomes a DateTime with the
                            // same ticks, so 08:30 becomes 0001-01-01 08:30.
                            if (tipoColunas[cabecalho.ColumnName] == OracleDbType.TimeStamp && valor is TimeSpan)
                                valor = new DateTime(((TimeSpan) valor).Ticks);
                            return valor;
                        };

                        // Values are collected in row order, so element n of every parameter array
                        // belongs to row n.
                        parametro.Value = dt.AsEnumerable().Select(fn).ToArray();

                        parametro.Direction = ParameterDirection.Input;

                        cmd.Parameters.Add(parametro);

                        i++;
                    }

                    // Drops the comma after the last placeholder before closing the VALUES list.
                    sql = sql.Remove(sql.Length - 1) + ")";

                    cmd.CommandText = sql;

                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// Obtem o DBConnection da string Conexão
        /// </summary>
        /// <returns>Connection(Oracle/SQL)</returns>
        private IDbConnection GetConnection()
        {
            // Returns a new, unopened connection on each call; the caller opens it and disposes it
            // in its using block.
            if (TipoDeBanco == DatabaseType.SQLSERVER)
            {
                return new SqlConnection { ConnectionString = StringConexao };
            }
            if (TipoDeBanco == DatabaseType.ORACLE)
            {
                return new OracleConnection { ConnectionString = StringConexao };
            }
            // Any other DatabaseType yields null.
            return null;
        }

        private Dictionary<string, OracleDbType> ObtenhaTipoColunas(OracleCommand comando, string destTable)
        {
            // Keys ignore case, so DataTable column names need not match the uppercase names the
            // data dictionary usually holds.
            Dictionary<string, OracleDbType> retorno = new Dictionary<string, OracleDbType>(StringComparer.CurrentCultureIgnoreCase);
            
            // Get the column data types

            comando.CommandText = "SELECT column_name, data_type FROM ALL_TAB_COLUMNS WHERE TABLE_NAME = :tabela";
            // TABLE_NAME is compared exactly, so the table must be named as the data dictionary
            // stores it, usually uppercase for unquoted names, such as CLIENTE rather than
            // cliente.
            comando.Parameters.Add(new OracleParameter("tabela", destTable));
            using (OracleDataReader reader = comando.ExecuteReader())
            {
                while (reader.Read())
                {
                    OracleDbType tipo;
                    
                    // DATA_TYPE text can carry precision and qualifiers, such as TIMESTAMP(6) WITH
                    // TIME ZONE, so the checks below use substring tests; LONG RAW and RAW both
                    // map to LongRaw.
                    string oracleDbType = reader.GetString(1);
                    
                    // Every NUMBER column maps to Decimal; types not listed here fall through to
                    // Varchar2.
                    if (oracleDbType == "DATE")
                        tipo = OracleDbType.Date;
                    
                    else if (oracleDbType == "NUMBER")
                        tipo = OracleDbType.Decimal;

                    else if (oracleDbType == "FLOAT")
                        tipo = OracleDbType.Double;

                    else if (oracleDbType.Contains("TIMESTAMP"))
                        tipo = OracleDbType.TimeStamp;

                    else if (oracleDbType.Contains("RAW"))
                        tipo = OracleDbType.LongRaw;

                    else
                        tipo = OracleDbType.Varchar2;
                
                    // ALL_TAB_COLUMNS covers every schema the user can see, so when two schemas
                    // share the table name the later row's type overwrites the earlier one instead
                    // of throwing.
                    retorno[reader.GetString(0)] = tipo;
                }
            }

            return retorno;
        }
    }
}
