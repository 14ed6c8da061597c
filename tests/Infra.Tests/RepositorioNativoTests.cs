/*
 * Tests a hand-written SQL repository built on RepositorioNativo for a Cliente row in NAT_CLIENTE,
 * and the ServicoDeRepositorioNativo service that wraps it. The subclass supplies the table, the
 * id column, the reader-to-object mapping, the parameter list and the INSERT and UPDATE text, and
 * the tests drive save, query and delete through the base class's methods.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using Infra.Application;
using Infra.Lists.Enums;
using Infra.Persistence.Repositories;
using Xunit;

namespace Infra.Tests
{
    public class Cliente
    {
        public long Id { get; set; }
        public string Nome { get; set; }
        public int? Idade { get; set; }
    }

    public class RepositorioDeCliente : RepositorioNativo<Cliente>
    {
        public RepositorioDeCliente() : base(Banco.Conexao, DatabaseType.ORACLE)
        {
        }

        protected override string ColunaId => "ID";

        protected override string Tabela => "NAT_CLIENTE";

        public override void Salve(Cliente cliente)
        {
            // Upsert: an id that already exists is updated, and any other id is inserted. The test
            // relies on this by saving id 1 twice.
            if (RegistroExiste(cliente.Id))
                Atualize(cliente);
            else
                Cadastre(cliente);
        }

        /// <summary>
        /// IDADE is read as int? so that a NULL column becomes null, as the test checks for a
        /// client saved without an age.
        /// </summary>
        protected override Func<IDataReader, Cliente> ObtenhaMapeamentoDoBanco() => r => new Cliente
        {
            Id = Converta<long>(r["ID"]), Nome = Converta<string>(r["NOME"]), Idade = Converta<int?>(r["IDADE"])
        };

        /// <summary>
        /// The names ":ID", ":NOME" and ":IDADE" must match the placeholders used in both the
        /// UPDATE and INSERT statements below. A null Idade is bound as the parameter value.
        /// </summary>
        protected override Parametro[] ObtenhaParametrosParaSalvar(Cliente cliente) => new[]
        {
            new Parametro(":ID", cliente.Id), new Parametro(":NOME", cliente.Nome), new Parametro { Nome = ":IDADE", Valor = cliente.Idade }
        };

        /// <summary>
        /// The statement text is fixed and does not depend on the client passed in. The values come
        /// only from the parameters.
        /// </summary>
        protected override StringBuilder ObtenhaSqlAtualize(Cliente cliente) =>
            new StringBuilder("UPDATE NAT_CLIENTE SET NOME = :NOME, IDADE = :IDADE WHERE ID = :ID");

        protected override StringBuilder ObtenhaSqlInsira() =>
            new StringBuilder("INSERT INTO NAT_CLIENTE (ID, NOME, IDADE) VALUES (:ID, :NOME, :IDADE)");
    }

    public class ServicoDeCliente : ServicoDeRepositorioNativo<Cliente>
    {
        protected override RepositorioNativo<Cliente> Repositorio { get; } = new RepositorioDeCliente();
    }

    public class RepositorioNativoTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so the table is dropped and recreated before
        /// every test.
        /// </summary>
        public RepositorioNativoTests()
        {
            Banco.Execute("DROP TABLE IF EXISTS NAT_CLIENTE; CREATE TABLE NAT_CLIENTE (ID bigint PRIMARY KEY, NOME varchar(50), IDADE numeric(3))");
        }

        [Fact]
        public void RepositorioNativoSalvaConsultaEExclui()
        {
            var repositorio = new RepositorioDeCliente();
            repositorio.Salve(new Cliente { Id = 1, Nome = "ana", Idade = 30 });
            repositorio.Salve(new Cliente { Id = 2, Nome = "bia" });
            // Id 1 already exists here, so this call takes the update path. The assertions below
            // expect the new name and the age 31.
            repositorio.Salve(new Cliente { Id = 1, Nome = "ana maria", Idade = 31 });

            Assert.Equal("ana maria", repositorio.Consulte(1L).Nome);
            Assert.Equal(31, repositorio.Consulte(1L).Idade);
            Assert.Null(repositorio.Consulte(2L).Idade);
            Assert.Equal(2, repositorio.Consulte("NOME = :NOME", new Parametro(":NOME", "bia")).Id);
            Assert.Equal(1, repositorio.ConsulteListaComFiltro("IDADE > :IDADE", new Parametro(":IDADE", 30)).Single().Id);
            // Id 3 was never saved, so only two rows come back. They are sorted here because the
            // test does not assume a return order.
            Assert.Equal(new long[] { 1, 2 }, repositorio.ConsultePorIds(new[] { 1L, 2L, 3L }).Select(c => c.Id).OrderBy(id => id));
            Assert.Equal(2, repositorio.ConsulteTodos().Count());

            repositorio.Exclua(1L);
            // Deletes by a filter with a bound parameter rather than by id, which leaves the table
            // empty.
            repositorio.Exclua("NOME = :NOME", new Parametro(":NOME", "bia"));
            Assert.False(repositorio.RegistroExiste(2L));
            Assert.Empty(repositorio.ConsulteTodos());
        }

        [Fact]
        public void ServicoDeRepositorioNativoRepassaAoRepositorio()
        {
            var servico = new ServicoDeCliente();
            servico.Salve(new Cliente { Id = 5, Nome = "eva" });

            Assert.True(servico.RegistroExiste(5L));
            Assert.Equal("eva", servico.Consulte(5L).Nome);
            Assert.Equal(5, servico.ConsulteTodos().Single().Id);
            servico.Exclua(5L);
            Assert.False(servico.RegistroExiste(5L));
        }
    }
}
