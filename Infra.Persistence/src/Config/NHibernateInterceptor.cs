/*
 * NHibernate calls this before preparing each statement; the SQL goes to Trace listeners and
 * passes through unchanged.
 */
using System.Diagnostics;
using NHibernate;
using NHibernate.SqlCommand;

namespace Infra.Persistence.Config
{
    public class NHibernateInterceptor : EmptyInterceptor
    {
        public override SqlString OnPrepareStatement(SqlString sql)
        {
            Trace.WriteLine(sql.ToString());
            return sql;
        }
    }
}
