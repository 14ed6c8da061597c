/*
 * Sets up NHibernate for PostgreSQL through FluentNHibernate, using the Npgsql driver, a default
 * schema, batches of 500 and read-committed isolation. Mappings come from this assembly and the
 * one the caller passes. While the factory is built, the configuration gets the SQL-tracing
 * interceptor and a DDL script is written. CreateDatabase uses only the mappings in T's assembly
 * and applies the schema to the database.
 */
using System.IO;
using System.Reflection;
using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Driver;
using NHibernate.Tool.hbm2ddl;

namespace Infra.Persistence.Config.Databases
{
    public class PostgreSQLConfig : DatabaseConfig
    {
        public PostgreSQLConfig()
        {
        }

        public override ISessionFactory BuildSessionFactory(string connectionString, string scheme, Assembly assembly)
        {
            return Fluently.Configure()
                .Database(PostgreSQLConfiguration.PostgreSQL82
                    .ConnectionString(connectionString)
                    .Driver<NpgsqlDriver>()
                    .Provider<NHibernate.Connection.DriverConnectionProvider>()
                    .Dialect<NHibernate.Dialect.PostgreSQL82Dialect>()
                    .QuerySubstitutions("true 1, false 0")
                    .DefaultSchema(scheme)
                    .ShowSql()
                    .FormatSql()
                    .AdoNetBatchSize(500)
                    .IsolationLevel(System.Data.IsolationLevel.ReadCommitted)
                )
                .Mappings(m =>
                {
                    m.FluentMappings.AddFromAssemblyOf<PostgreSQLConfig>();
                    m.FluentMappings.AddFromAssembly(assembly);
                })
                .ExposeConfiguration(config =>
                {
                    // With keyword handling off, identifiers are not auto-quoted and the factory
                    // build does not query the database for reserved words.
                    config.Properties.Add("hbm2ddl.keywords", "none");
                    config.SetInterceptor(new NHibernateInterceptor());
                    BuildSchema(config, scheme);
                })
                .BuildSessionFactory();
        }

        private static void BuildSchema(Configuration config, string scheme)
        {
            // The create script goes to C:\Dev only when that folder exists and this scheme has no
            // script there yet, so it is written once per scheme.
            if (Directory.Exists(@"C:\Dev") && !File.Exists(@"C:\Dev\" + scheme + ".sql"))
            {
                using (var streamWriter = File.CreateText(@"C:\Dev\" + scheme + ".sql"))
                    new SchemaExport(config).Execute(true, false, false, null, streamWriter);
            }
        }

        public override void CreateDatabase<T>(string connectionString)
        {
            var c = Fluently.Configure()
                .Database(PostgreSQLConfiguration.PostgreSQL82
                    .ConnectionString(connectionString)
                    .ShowSql
                )
                .Mappings(m => m.FluentMappings.AddFromAssemblyOf<T>())
                .BuildConfiguration();

            var schemaExport = new SchemaExport(c);

            // The three flags echo the script to standard output, execute it against the database,
            // and run the create statements after the drops.
            schemaExport.Execute(true, true, false);
        }
    }
}
