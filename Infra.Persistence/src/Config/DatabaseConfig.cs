/*
 * Contract for database backends: build an NHibernate session factory for a schema, or export
 * mapped tables into a database.
 */
using System.Reflection;
using NHibernate;

namespace Infra.Persistence.Config
{
    public abstract class DatabaseConfig
    {
        public abstract ISessionFactory BuildSessionFactory(string connectionString, string scheme, Assembly assembly);

        public abstract void CreateDatabase<T>(string connectionString);
    }
}
