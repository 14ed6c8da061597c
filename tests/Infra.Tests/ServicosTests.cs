/*
 * Tests the service layer on top of the repository. BaseService is driven through a transactional
 * Castle proxy, PersistentBaseService maps PessoaModelo objects to Pessoa entities, and
 * ConvertService copies properties by name.
 */
using System.Linq;
using Castle.DynamicProxy;
using Infra.Application;
using Infra.Persistence.Interfaces;
using Infra.Persistence.Repositories;
using Infra.Persistence.Session;
using Infra.Persistence.Utils;
using NHibernate.Criterion;
using Xunit;

namespace Infra.Tests
{
    public class ServicoDePessoa : BaseService<Pessoa>
    {
        public ServicoDePessoa(IRepository<Pessoa> repositorio) : base(repositorio)
        {
        }
    }

    public class PessoaModelo
    {
        public long Id { get; set; }
        public string Nome { get; set; }
    }

    public class ServicoPersistenteDePessoa : PersistentBaseService<PessoaModelo, Pessoa>
    {
        public ServicoPersistenteDePessoa() : base(new Repository<Pessoa>(Banco.Fabrica.OpenSession()))
        {
        }

        /// <summary>
        /// Converts a model to an entity by copying properties that share a name, as the last test
        /// shows.
        /// </summary>
        public override Pessoa Convert(PessoaModelo modelo) => modelo.Convert<Pessoa>();

        /// <summary>
        /// A null entity gives a null model rather than an error.
        /// </summary>
        public override PessoaModelo Convert(Pessoa entidade) => entidade?.Convert<PessoaModelo>();
    }

    [Collection("NHibernate")]
    public class ServicosTests
    {
        [Fact]
        public void BaseServiceSalvaEmTransacaoEOperaPeloRepositorio()
        {
            using (var sessao = Banco.Fabrica.OpenSession())
            {
                // The service is proxied through IBaseService, so its calls pass through
                // TransactionalInterceptor on this session's UnitOfWork.
                var servico = new ProxyGenerator().CreateInterfaceProxyWithTarget<IBaseService<Pessoa>>(
                    new ServicoDePessoa(new Repository<Pessoa>(sessao)), new TransactionalInterceptor(new UnitOfWork(sessao)));

                var id = servico.Save(new Pessoa { Nome = "servico-a" });
                // The count is taken straight after Save, so the row must already be visible to
                // Banco.Conte while this session is still open.
                Assert.Equal(1, Banco.Conte("servico-a"));

                var pessoa = servico.Get(id);
                pessoa.Nome = "servico-b";
                servico.Update(pessoa, id);
                Assert.True(servico.Batch(new[] { new Pessoa { Nome = "servico-c" } }));
                Assert.Equal(id, servico.Get(p => p.Nome == "servico-b").Id);
                // Passing 0 as the limit still returns both names, so this call treats 0 as no
                // limit.
                var nomes = servico.List(p => p.Nome.IsLike("servico-", MatchMode.Start), 0, p => p.Nome).Select(p => p.Nome);
                Assert.Equal(new[] { "servico-b", "servico-c" }, nomes);
                // The count is 2 because servico-a was renamed to servico-b, and the batch added
                // servico-c.
                Assert.Equal(2, servico.Count(p => p.Nome.IsLike("servico-", MatchMode.Start)));
                Assert.Equal(servico.List().Count(), servico.Count());

                servico.Delete(id);
                // Flushes the delete explicitly before the session closes, and the count
                // afterwards expects servico-b to be gone.
                sessao.Flush();
            }
            Assert.Equal(0, Banco.Conte("servico-b"));
        }

        [Fact]
        public void PersistentBaseServiceConverteEPersisteModelos()
        {
            long id;
            using (var servico = new ServicoPersistenteDePessoa())
            {
                id = servico.Save(new PessoaModelo { Nome = "modelo-a" });
                Assert.True(servico.Batch(new[] { new PessoaModelo { Nome = "modelo-lote" } }));
            }
            using (var servico = new ServicoPersistenteDePessoa())
            {
                // A model that carries an existing Id is updated in place, so Save returns that
                // same id and no second row appears.
                Assert.Equal(id, servico.Save(new PessoaModelo { Id = id, Nome = "modelo-b" }));
                Assert.Equal("modelo-b", servico.Get(id).Nome);
                Assert.Contains(servico.List(), m => m.Nome == "modelo-lote");
                // Deleting an id that was never saved is expected to complete without throwing.
                servico.Delete(-1);
            }
            Assert.Equal(1, Banco.Conte("modelo-b"));

            using (var servico = new ServicoPersistenteDePessoa())
                servico.Update(new PessoaModelo { Id = id, Nome = "modelo-c" }, id);
            Assert.Equal(1, Banco.Conte("modelo-c"));
            using (var servico = new ServicoPersistenteDePessoa())
                servico.Delete(id);
            Assert.Equal(0, Banco.Conte("modelo-c"));
        }

        [Fact]
        public void ConvertServiceCopiaAsPropriedadesDeMesmoNome()
        {
            // Id is given as the string "42" and comes out as the long 42. Idade is dropped
            // because PessoaModelo has no property of that name.
            var convertido = new { Id = "42", Nome = "ana", Idade = 30 }.Convert<PessoaModelo>();
            Assert.Equal(42, convertido.Id);
            Assert.Equal("ana", convertido.Nome);

            var destino = new PessoaModelo { Id = 7 };
            // Only Nome exists on the source, so Copy overwrites Nome and leaves Id at 7.
            ConvertService.Copy(new { Nome = "bia" }, destino);
            Assert.Equal(7, destino.Id);
            Assert.Equal("bia", destino.Nome);
        }
    }
}
