using System;
using Infra.Domain;
using Infra.Persistence.Config.Databases;
using Infra.Persistence.Mapping;
using NHibernate;
using Npgsql;

namespace Infra.Tests
{
    /// <summary>
    /// O PostgreSQL dos testes: a string de conexão vem de INFRA_POSTGRES (por padrão, esta máquina).
    /// </summary>
    public static class Banco
    {
        public static readonly string Conexao = Environment.GetEnvironmentVariable("INFRA_POSTGRES")
            ?? "Host=localhost;Username=infra;Password=infra;Database=infra";

        /// <summary>
        /// Executa SQL direto no PostgreSQL: cada classe de teste cria assim as suas tabelas.
        /// </summary>
        public static void Execute(string sql)
        {
            using (var conexao = new NpgsqlConnection(Conexao))
            using (var comando = new NpgsqlCommand(sql, conexao))
            {
                conexao.Open();
                comando.ExecuteNonQuery();
            }
        }

        private static readonly Lazy<ISessionFactory> _fabrica = new Lazy<ISessionFactory>(() =>
        {
            new PostgreSQLConfig().CreateDatabase<Pessoa>(Conexao);
            return new PostgreSQLConfig().BuildSessionFactory(Conexao, "public", typeof(Banco).Assembly);
        });

        /// <summary>
        /// Cria uma vez, por execução, as tabelas mapeadas neste assembly e a fábrica de sessões.
        /// </summary>
        public static ISessionFactory Fabrica => _fabrica.Value;

        /// <summary>
        /// Conta, numa sessão nova, as pessoas gravadas com o nome dado.
        /// </summary>
        public static long Conte(string nome)
        {
            using (var sessao = Fabrica.OpenSession())
                return sessao.QueryOver<Pessoa>().Where(p => p.Nome == nome).RowCountInt64();
        }
    }

    public class Pessoa : Entity<Pessoa>
    {
        public virtual string Nome { get; set; }
    }

    public class PessoaMap : BaseClassMap<Pessoa>
    {
        public PessoaMap() : base("PESSOA", "ID", "SEQ_PESSOA")
        {
            Map(x => x.Nome).Not.Nullable();
        }
    }
}
