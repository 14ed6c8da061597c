/*
 * Builds NHibernate session factories by handing a connection string, a schema and the assembly
 * that holds the mappings to OracleConfig. The overload that takes a string first resolves that
 * name to an assembly already loaded in the current AppDomain.
 */
using Infra.Lists.Enums;
using Infra.Persistence.Config;
using Infra.Persistence.Config.Databases;
using NHibernate;
using System;
using System.Linq;
using System.Reflection;
using System.Web.Compilation;

namespace Infra.Persistence.Factories
{
    public class DatabaseConfigFactory
    {
        public static ISessionFactory CreateOracle(string stringDeConexao, string esquema, Assembly assembly)
        {
            return new OracleConfig().BuildSessionFactory(stringDeConexao, esquema, assembly);
        }

        public static ISessionFactory Create(DatabaseType databaseType, string connectionString, string scheme, Assembly assembly)
        {
            // ORACLE falls through to default, so every DatabaseType value yields an Oracle
            // factory.
            switch (databaseType)
            {
                case DatabaseType.ORACLE:
                default:
                    return new OracleConfig().BuildSessionFactory(connectionString, scheme, assembly);
            }
        }

        public static ISessionFactory Create(DatabaseType databaseType, string connectionString, string scheme, string assembly)
        {
            switch (databaseType)
            {
                case DatabaseType.ORACLE:
                default:
                    return new OracleConfig().BuildSessionFactory(connectionString, scheme, GetAssembly(assembly));
            }
        }

        private static Assembly GetAssembly(string name)
        {
            // Names are compared case-insensitively. It returns null when no loaded assembly
            // matches, and SingleOrDefault throws InvalidOperationException when more than one
            // does.
            return AppDomain.CurrentDomain.GetAssemblies().SingleOrDefault(assembly => assembly.GetName().Name.ToUpper() == name.ToUpper());
        }

        private static Assembly ObtenhaAssemblyDominio(string assembly)
        {
            // Searches the assemblies BuildManager lists as referenced and returns the first whose
            // full name contains the given text, ignoring case, or null if none does.
            var assemblys = BuildManager.GetReferencedAssemblies().Cast<Assembly>();
            foreach (var item in assemblys)
                if (item.FullName.ToUpper().Contains(assembly.ToUpper())) return item;

            return null;
        }
    }
}
