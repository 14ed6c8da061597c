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
            Banco.Execute("DROP TABLE IF EXISTS FAB_ITEM; CREATE TABLE FAB_ITEM (ID bigint, NOME varchar(50))");
        }

        [Fact]
        public void ExecuteGravaELerValorDeVolta()
        {
            _fabrica.Execute("INSERT INTO FAB_ITEM (ID, NOME) VALUES (:id, :nome)", new Parametro(":id", 1L), new Parametro(":nome", "um"));
            _fabrica.Execute("INSERT INTO FAB_ITEM (ID, NOME) VALUES (:id, :nome)", new Parametro(":id", 2L), new Parametro(":nome", "dois"));

            Assert.Equal("dois", _fabrica.ObtenhaValor<string>("SELECT NOME FROM FAB_ITEM WHERE ID = :id", new Parametro(":id", 2L)));
        }
    }
}
