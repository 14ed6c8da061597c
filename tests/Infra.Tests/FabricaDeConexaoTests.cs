/*
 * Runs FabricaDeConexao in ORACLE mode against Banco.Conexao, which is a PostgreSQL connection
 * string, with ':name' parameters. It covers single statements, batches that commit or roll back
 * together, array binding, bulk insert, and readers that return a value, the first row, a
 * DataTable or existence. Every test reads its results back through the same FabricaDeConexao.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Infra.Lists.Enums;
using Infra.Persistence.Factories;
using Infra.Persistence.Repositories;
using Xunit;

namespace Infra.Tests
{
    public class FabricaDeConexaoTests
    {
        private readonly FabricaDeConexao _fabrica = new FabricaDeConexao(Banco.Conexao, DatabaseType.ORACLE);

        public FabricaDeConexaoTests()
        {
            // xUnit builds a new instance for each test, so every test starts with an empty
            // FAB_ITEM. DURACAO and VALOR stay NULL unless a test writes them.
            Banco.Execute("DROP TABLE IF EXISTS FAB_ITEM; CREATE TABLE FAB_ITEM (ID bigint, NOME varchar(50), DURACAO timestamp, VALOR numeric)");
        }

        /// <summary>
        /// Formats each row as ID, a space, then NOME, in ID order (for example "1 a"). The
        /// assertions compare the whole list.
        /// </summary>
        private List<string> Itens() => _fabrica.ObtenhaRegistros("SELECT ID, NOME FROM FAB_ITEM ORDER BY ID", r => r["ID"] + " " + r["NOME"]);

        [Fact]
        public void ExecuteGravaELerValorDeVolta()
        {
            // Execute returns the number of affected rows, which is 1 for a single-row INSERT.
            Assert.Equal(1, _fabrica.Execute("INSERT INTO FAB_ITEM (ID, NOME) VALUES (:id, :nome)", new Parametro(":id", 1L), new Parametro(":nome", "um")));
            _fabrica.Execute("INSERT INTO FAB_ITEM (ID, NOME) VALUES (:id, :nome)", new Parametro(":id", 2L), new Parametro(":nome", "dois"));

            Assert.Equal("dois", _fabrica.ObtenhaValor<string>("SELECT NOME FROM FAB_ITEM WHERE ID = :id", new Parametro(":id", 2L)));
            Assert.Null(_fabrica.ObtenhaValor<string>("SELECT NOME FROM FAB_ITEM WHERE ID = :id", new Parametro(":id", 3L)));
        }

        [Fact]
        public void ExecuteBatchConfirmaTudoOuDesfazTudo()
        {
            const string insira = "INSERT INTO FAB_ITEM (ID, NOME) VALUES (:id, 'lote')";
            // Both statements share the one :id parameter. The batch returns true, and the UPDATE
            // renames row 1 to 'alterado'.
            Assert.True(_fabrica.ExecuteBatch(new List<string> { insira, "UPDATE FAB_ITEM SET NOME = 'alterado' WHERE ID = :id" }, new Parametro(":id", 1L)));
            // The second statement names a table that does not exist. The batch returns false
            // instead of throwing, and its first INSERT is undone, which is why the final listing
            // has no ID 2.
            Assert.False(_fabrica.ExecuteBatch(new List<string> { insira, "INSERT INTO FAB_INEXISTENTE VALUES (1)" }, new Parametro(":id", 2L)));
            // A null parameter list is accepted for statements without placeholders.
            Assert.True(_fabrica.ExecuteBatch(new List<string> { "INSERT INTO FAB_ITEM (ID, NOME) VALUES (3, 'sem parametros')" }, null));

            Assert.Equal(new[] { "1 alterado", "3 sem parametros" }, Itens());
        }

        [Fact]
        public void ExecuteArrayEOraBulkInsertGravamUmaLinhaPorValor()
        {
            // Each Parametro holds two values, so the INSERT runs once per index, writing (1, 'a')
            // and then (2, 'b').
            Assert.True(_fabrica.ExecuteArray("INSERT INTO FAB_ITEM (ID, NOME) VALUES (:id, :nome)",
                new Parametro { Nome = ":id", Valor = new[] { 1L, 2L }, Tipo = DbType.Int64 },
                new Parametro { Nome = ":nome", Valor = new[] { "a", "b" } }));

            var tabela = new DataTable();
            tabela.Columns.Add("ID", typeof(long));
            // This column is named in lowercase, unlike ID and DURACAO. Its values still reach
            // NOME, as the listing below checks.
            tabela.Columns.Add("nome");
            // A TimeSpan written into the timestamp column DURACAO reads back as a time on
            // 0001-01-01. For example, 2 hours becomes "0001-01-01 02:00".
            tabela.Columns.Add("DURACAO", typeof(TimeSpan));
            tabela.Rows.Add(3L, "c", TimeSpan.FromHours(2));
            tabela.Rows.Add(4L, "d", TimeSpan.FromMinutes(5));
            Assert.True(_fabrica.OraBulkInsert("FAB_ITEM", tabela));

            Assert.Equal(new[] { "1 a", "2 b", "3 c", "4 d" }, Itens());
            Assert.Equal("0001-01-01 02:00", _fabrica.ObtenhaValor<string>("SELECT to_char(DURACAO, 'YYYY-MM-DD HH24:MI') FROM FAB_ITEM WHERE ID = 3"));

            var cultura = CultureInfo.CurrentCulture;
            // Under pt-BR the decimal separator is a comma, yet 1.5 and 2.25 must still be stored
            // as they are. SUM skips the NULL VALOR of rows 3 and 4, so the total is 3.75.
            CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
            try
            {
                Assert.True(_fabrica.ExecuteArray("UPDATE FAB_ITEM SET VALOR = :valor WHERE ID = :id",
                    new Parametro { Nome = ":valor", Valor = new[] { 1.5m, 2.25m }, Tipo = DbType.Decimal },
                    new Parametro { Nome = ":id", Valor = new[] { 1L, 2L }, Tipo = DbType.Int64 }));
            }
            finally
            {
                CultureInfo.CurrentCulture = cultura;
            }
            Assert.Equal(3.75m, _fabrica.ObtenhaValor<decimal>("SELECT sum(VALOR) FROM FAB_ITEM"));
        }

        [Fact]
        public void ConsultasLeemPrimeiroTabelaEExistencia()
        {
            _fabrica.Execute("INSERT INTO FAB_ITEM (ID, NOME) VALUES (1, 'um'), (2, NULL)");

            // ObtenhaPrimeiro maps only the first row, which is "um" under ORDER BY ID.
            Assert.Equal("um", _fabrica.ObtenhaPrimeiro("SELECT NOME FROM FAB_ITEM ORDER BY ID", r => r.GetString(0)));
            var tabela = _fabrica.ObtenhaTabela("SELECT ID, NOME FROM FAB_ITEM WHERE ID > :id ORDER BY ID", new Parametro(":id", 0L));
            // The column names come back lowercase, as PostgreSQL reports unquoted identifiers.
            Assert.Equal(new[] { "id", "nome" }, tabela.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // In the DataTable, values come back as strings, and a NULL NOME comes back as an
            // empty string.
            Assert.Equal(new object[] { "2", "" }, tabela.Rows[1].ItemArray);
            Assert.True(_fabrica.RegistrosExiste("SELECT 1 FROM FAB_ITEM WHERE ID = :id", new Parametro(":id", 2L)));
            Assert.False(_fabrica.RegistrosExiste("SELECT 1 FROM FAB_ITEM WHERE ID = :id", new Parametro(":id", 3L)));
        }

        [Fact]
        public void SqlBulkInsertDevolveFalseSemSqlServer()
        {
            // Port 1 with a one-second connect timeout makes the connection fail quickly.
            // SqlBulkInsert reports that failure as false rather than throwing.
            var fabrica = new FabricaDeConexao("Server=localhost,1;User ID=sa;Password=x;Connect Timeout=1", DatabaseType.SQLSERVER);
            Assert.False(fabrica.SqlBulkInsert("FAB_ITEM", new DataTable()));
        }
    }
}
