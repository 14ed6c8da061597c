/*
 * Declares a Produto entity, its mapping and a service over it; Main then wires them together. A
 * single session feeds both the Repository and the UnitOfWork, and the service is reached only
 * through a Castle DynamicProxy interface proxy carrying TransactionalInterceptor. CreateDatabase
 * runs before the session factory is built, so the Produto schema is in place before the first
 * Save.
 */
using System;
using Castle.DynamicProxy;
using Infra.Application;
using Infra.Domain;
using Infra.Persistence.Config.Databases;
using Infra.Persistence.Interfaces;
using Infra.Persistence.Mapping;
using Infra.Persistence.Repositories;
using Infra.Persistence.Session;
using Infra.Persistence.Utils;

namespace Infra.Example
{
    public class Produto : Entity<Produto>
    {
        public virtual string Nome { get; set; }
    }

    public class ProdutoMap : BaseClassMap<Produto>
    {
        public ProdutoMap() : base("PRODUTO", "ID", "SEQ_PRODUTO")
        {
            Map(x => x.Nome);
        }
    }

    public class ServicoDeProduto : BaseService<Produto>
    {
        public ServicoDeProduto(IRepository<Produto> repositorio) : base(repositorio)
        {
        }
    }

    /// <summary>
    /// Cria o esquema de Produto no PostgreSQL, salva dois produtos por um serviço transacional e os
    /// lista em ordem de nome.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var conexao = Environment.GetEnvironmentVariable("INFRA_POSTGRES")
                ?? "Host=localhost;Username=infra;Password=infra;Database=infra";
            var configuracao = new PostgreSQLConfig();
            configuracao.CreateDatabase<Produto>(conexao);

            // typeof(Program).Assembly is the assembly that declares ProdutoMap. The session is
            // disposed when the using block ends, after the listing.
            using (var sessao = configuracao.BuildSessionFactory(conexao, "public", typeof(Program).Assembly).OpenSession())
            {
                // Castle routes a call through the interceptor only when it is made on the
                // returned IBaseService<Produto> proxy. Calling the ServicoDeProduto directly
                // would skip the interceptor.
                var servico = new ProxyGenerator().CreateInterfaceProxyWithTarget<IBaseService<Produto>>(
                    new ServicoDeProduto(new Repository<Produto>(sessao)), new TransactionalInterceptor(new UnitOfWork(sessao)));

                servico.Save(new Produto { Nome = "Teclado" });
                servico.Save(new Produto { Nome = "Monitor" });

                // Sorted by Nome, "Monitor" prints before "Teclado", even though it was saved
                // second.
                foreach (var produto in servico.List(p => p.Id > 0, 0, p => p.Nome))
                    Console.WriteLine("Produto {0}: {1}", produto.Id, produto.Nome);
            }
        }
    }
}
