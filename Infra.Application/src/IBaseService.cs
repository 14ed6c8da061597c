/*
 * Contract for entity services keyed by long ids, implemented by BaseService, which passes every
 * call unchanged to the repository, including the limit and orderBy defaults of List.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Infra.Persistence.Utils;
using Infra.Domain;
namespace Infra.Application
{
    public interface IBaseService<TEntity>
        where TEntity : Entity<TEntity>
    {
        long Save(TEntity model);

        void Update(TEntity model, long id);

        void Delete(long id);

        TEntity Get(long id);

        TEntity Get(Expression<Func<TEntity, bool>> restriction);

        IEnumerable<TEntity> List();

        IEnumerable<TEntity> List(Expression<Func<TEntity, bool>> restriction, int limit = 0,
            Expression<Func<TEntity, object>> orderBy = null);

        long Count();

        long Count(Expression<Func<TEntity, bool>> restriction);
        bool Batch(IEnumerable<TEntity> list);
    }
}
