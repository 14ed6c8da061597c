/*
 * Base Fluent NHibernate map for Entity subclasses: optionally sets the table and maps Id to a
 * column, using a sequence generator when a sequence is named.
 */
using System.Linq.Expressions;
using FluentNHibernate.Mapping;
using Infra.Domain;


namespace Infra.Persistence.Mapping
{
    public abstract class BaseClassMap<T> : ClassMap<T> where T : Entity<T>
    {
        /// <summary>
        /// A subclass calling base() with no arguments binds to this overload, so nothing, not even
        /// Id, gets mapped.
        /// </summary>
        public BaseClassMap()
        {
            
        }

        public BaseClassMap(string table = null, string id = "ID", string sequence = null)
        {
            if (!string.IsNullOrEmpty(table))
                Table(table);

            if (string.IsNullOrEmpty(sequence))
                Id(x => x.Id, id);
            else
                Id(x => x.Id, id).GeneratedBy.Sequence(sequence);
        }
    }
}
