/*
 * Exercises the NHibernate persistence layer against the shared test database that Banco holds.
 * Most tests write through Repository or UnitOfWork on a session from Banco.Fabrica, then check
 * the stored rows with Banco.Conte or a fresh session. The tests cover configuration and schema
 * creation, repository CRUD, ordering and counting, batch saves, manual transactions, and the
 * Transactional attribute applied through a Castle interface proxy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Castle.DynamicProxy;
using Infra.Lists.Enums;
using Infra.Persistence.Config.Databases;
using Infra.Persistence.Factories;
using Infra.Persistence.Repositories;
using Infra.Persistence.Session;
using Infra.Persistence.Utils;
using NHibernate;
using NHibernate.Criterion;
using Xunit;

namespace Infra.Tests
{
    /// <summary>
    /// xUnit runs tests in the same collection one at a time, so tests that share the PESSOA table,
    /// the global Trace listeners and Banco.Fabrica do not run in parallel with each other.
    /// </summary>
    [Collection("NHibernate")]
    public class PersistenciaTests
    {
        /// <summary>
        /// Each call opens a new session, so a read in a later using block comes from the database
        /// and not from the earlier session's first-level cache.
        /// </summary>
        private static Repository<Pessoa> Repositorio() => new Repository<Pessoa>(Banco.Fabrica.OpenSession());

        [Fact]
        public void PostgreSQLConfigMapeiaOAssemblyDoChamadorERastreiaOSql()
        {
            var escrita = new StringWriter();
            // Captures everything written to Trace while the count runs, which is where the test
            // expects the generated SQL to appear.
            var ouvinte = new TextWriterTraceListener(escrita);
            Trace.Listeners.Add(ouvinte);
            try
            {
                Banco.Conte("rastreio");
            }
            finally
            {
                // The listener is removed in finally so later code does not keep writing into this
                // writer, even if the count throws.
                Trace.Listeners.Remove(ouvinte);
            }
            // Flushes the listener before reading, since it may still hold buffered text.
            ouvinte.Flush();
            // Passes only if the query names the table qualified with the public schema.
            Assert.Contains("FROM public.PESSOA", escrita.ToString());
        }

        [Fact]
        public void FabricasOracleLeemDoBancoPeloSubstituto()
        {
            long id;
            using (var repositorio = Repositorio())
                id = repositorio.Save(new Pessoa { Nome = "oracle" });

            var assembly = GetType().Assembly;
            // The factories use three forms: an Oracle-specific method, the generic Create with an
            // Assembly, and Create with the assembly's name string. All three get the same
            // connection string and the public schema.
            var fabricas = new[]
            {
                DatabaseConfigFactory.CreateOracle(Banco.Conexao, "public", assembly),
                DatabaseConfigFactory.Create(DatabaseType.ORACLE, Banco.Conexao, "public", assembly),
                DatabaseConfigFactory.Create(DatabaseType.ORACLE, Banco.Conexao, "public", assembly.GetName().Name)
            };
            foreach (var fabrica in fabricas)
                using (var repositorio = new Repository<Pessoa>(fabrica.OpenSession()))
                {
                    // Each factory must find the row that the default repository saved above, both
                    // by id and through a filtered Count.
                    Assert.Equal("oracle", repositorio.Get(id).Nome);
                    Assert.Equal(1, repositorio.Count(p => p.Id == id));
                }
        }

        [Fact]
        public void CreateDatabaseCriaAsTabelasESequenciasMapeadas()
        {
            // Dropping and recreating the criacao schema means CreateDatabase starts from an empty
            // schema on every run.
            Banco.Execute("DROP SCHEMA IF EXISTS criacao CASCADE; CREATE SCHEMA criacao");
            new PostgreSQLConfig().CreateDatabase<Pessoa>(Banco.Conexao + ";Search Path=criacao");

            var fabrica = new FabricaDeConexao(Banco.Conexao, DatabaseType.ORACLE);
            // The names are matched in lower case because PostgreSQL stores unquoted identifiers
            // that way.
            Assert.True(fabrica.RegistrosExiste("SELECT 1 FROM information_schema.tables WHERE table_schema = 'criacao' AND table_name = 'pessoa'"));
            Assert.True(fabrica.RegistrosExiste("SELECT 1 FROM information_schema.sequences WHERE sequence_schema = 'criacao' AND sequence_name = 'seq_pessoa'"));
        }

        [Fact]
        public void RepositorySalvaLeAtualizaMesclaEExclui()
        {
            long id;
            using (var repositorio = Repositorio())
                id = repositorio.Save(new Pessoa { Nome = "ana" });
            using (var repositorio = Repositorio())
                repositorio.Update(new Pessoa { Nome = "bia" }, id);
            using (var repositorio = Repositorio())
            {
                Assert.Equal("bia", repositorio.Get(id).Nome);
                Assert.Equal(id, repositorio.Get(p => p.Nome == "bia").Id);
                repositorio.Merge(new Pessoa { Id = id, Nome = "cida" });
            }
            using (var repositorio = Repositorio())
            {
                Assert.Equal("cida", repositorio.Get(id).Nome);
                // Deletes an entity loaded in this same session, and the last block then expects
                // Get to return null for the removed id.
                repositorio.Delete(repositorio.Get(id));
            }
            using (var repositorio = Repositorio())
                Assert.Null(repositorio.Get(id));
        }

        [Fact]
        public void RepositoryListaEmOrdemComLimiteEConta()
        {
            // Names are saved out of alphabetical order so that the ordered query below has
            // something to sort.
            using (var repositorio = Repositorio())
                foreach (var nome in new[] { "lista-c", "lista-a", "lista-b" })
                    repositorio.Save(new Pessoa { Nome = nome });

            using (var repositorio = Repositorio())
            {
                // The filter, a limit of 2 and an order by Nome turn c, a, b into a and b. The
                // count of 3 assumes no other stored row starts with "lista-".
                var nomes = repositorio.List(p => p.Nome.IsLike("lista-", MatchMode.Start), 2, p => p.Nome).Select(p => p.Nome);
                Assert.Equal(new[] { "lista-a", "lista-b" }, nomes);
                Assert.Equal(3, repositorio.Count(p => p.Nome.IsLike("lista-", MatchMode.Start)));
                Assert.Equal(repositorio.List().Count(), repositorio.Count());
                Assert.Equal(repositorio.Count(), repositorio.ListQuery().RowCountInt64());
            }
        }

        [Fact]
        public void RepositoryBatchSalvaEMesclaOuDevolveFalse()
        {
            long id;
            using (var repositorio = Repositorio())
                id = repositorio.Save(new Pessoa { Nome = "lote" });
            using (var repositorio = Repositorio())
            {
                Assert.True(repositorio.Batch(new[] { new Pessoa { Id = id, Nome = "lote-mesclado" }, new Pessoa { Nome = "lote-novo" } }));
                // A null element makes the whole batch fail. The assertions below expect zero rows
                // for lote-parcial, so the valid item in a failing batch is not kept either.
                Assert.False(repositorio.Batch(new[] { new Pessoa { Nome = "lote-parcial" }, null }));
                // A Pessoa with no Nome also makes the batch return false, and lote-invalido is
                // likewise expected to have no stored row.
                Assert.False(repositorio.Batch(new[] { new Pessoa { Nome = "lote-invalido" }, new Pessoa() }));
            }
            Assert.Equal(1, Banco.Conte("lote-mesclado"));
            Assert.Equal(1, Banco.Conte("lote-novo"));
            Assert.Equal(0, Banco.Conte("lote-parcial"));
            Assert.Equal(0, Banco.Conte("lote-invalido"));
        }

        [Fact]
        public void UnitOfWorkDesfazOuConfirma()
        {
            using (var sessao = Banco.Fabrica.OpenSession())
            {
                var unitOfWork = new UnitOfWork(sessao);
                unitOfWork.BeginTransaction();
                var desfeita = new Pessoa { Nome = "uow-desfeita" };
                sessao.Save(desfeita);
                // Flushing sends the INSERT inside the open transaction, so the rollback has a
                // written row to undo.
                unitOfWork.Flush();
                unitOfWork.RollbackTransaction();
                // Clearing detaches the rolled-back entity, which the Contains check below
                // confirms.
                unitOfWork.Clear();
                Assert.False(sessao.Contains(desfeita));

                unitOfWork.BeginTransaction();
                sessao.Save(new Pessoa { Nome = "uow-confirmada" });
                unitOfWork.CommitTransaction();
            }
            Assert.Equal(0, Banco.Conte("uow-desfeita"));
            Assert.Equal(1, Banco.Conte("uow-confirmada"));
        }

        /// <summary>
        /// Castle's interface proxy intercepts only calls made through this interface. The
        /// one-argument Grave forwards to the two-argument overload on the target itself, so that
        /// inner call does not pass through the interceptor.
        /// </summary>
        public interface IGravacao
        {
            void Grave(string nome);
            void Grave(string nome, bool falhe);
            bool EmTransacao();
        }

        public class Gravacao : IGravacao
        {
            private readonly ISession _sessao;

            public Gravacao(ISession sessao)
            {
                _sessao = sessao;
            }

            public void Grave(string nome) => Grave(nome, false);

            [Transactional]
            public void Grave(string nome, bool falhe)
            {
                // The flush writes the row before the optional throw, so a rolled-back call has
                // actually reached the database.
                _sessao.Save(new Pessoa { Nome = nome });
                _sessao.Flush();
                if (falhe) throw new InvalidOperationException(nome);
            }

            /// <summary>
            /// Reports whether the session still has an active transaction. The test calls this
            /// after a failed call to check that the interceptor did not leave the transaction
            /// open.
            /// </summary>
            bool IGravacao.EmTransacao() => _sessao.GetCurrentTransaction()?.IsActive == true;
        }

        [Fact]
        public void TransactionalConfirmaNoRetornoEDesfazNaExcecao()
        {
            using (var sessao = Banco.Fabrica.OpenSession())
            {
                // The interceptor's UnitOfWork wraps the same session as the target, so it
                // controls the transaction in which Grave saves.
                var gravacao = new ProxyGenerator().CreateInterfaceProxyWithTarget<IGravacao>(
                    new Gravacao(sessao), new TransactionalInterceptor(new UnitOfWork(sessao)));

                gravacao.Grave("transacional-confirmada", false);
                Assert.Throws<InvalidOperationException>(() => gravacao.Grave("transacional-desfeita", true));
                Assert.False(gravacao.EmTransacao());
            }
            Assert.Equal(1, Banco.Conte("transacional-confirmada"));
            Assert.Equal(0, Banco.Conte("transacional-desfeita"));
        }
    }
}
