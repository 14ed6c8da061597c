/*
 * Forwards each create, read, update, delete, count and batch call for an entity straight to the
 * repository given to the constructor, returning whatever it returns. The only logic of its own is
 * in Delete, which reads the entity before removing it.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Infra.Persistence;
using Infra.Persistence.Interfaces;
using Infra.Persistence.Utils;
using Infra.Domain;

namespace Infra.Application
{
    public class BaseService<TEntity> : IBaseService<TEntity>
        where TEntity : Entity<TEntity>
    {
        protected readonly IRepository<TEntity> Repository;

        protected BaseService(IRepository<TEntity> repository)
        {
            Repository = repository;
        }

        /// <summary>
        /// Save is the only method here marked Transactional.
        /// </summary>
        [Transactional]
        public long Save(TEntity model)
        {
            return Repository.Save(model);
        }

        public bool Batch(IEnumerable<TEntity> list)
        {
            return Repository.Batch(list);
        }

        public void Update(TEntity model, long id)
        {
            Repository.Update(model, id);
        }

        public void Delete(long id)
        {
            // The repository deletes by entity rather than by id, so the entity is loaded first
            // and whatever Get returns, null included, is passed on unchecked.
            var e = Repository.Get(id);
            Repository.Delete(e);
        }

        public TEntity Get(long id)
        {
            return Repository.Get(id);
        }

        public TEntity Get(Expression<Func<TEntity, bool>> restriction)
        {
            return Repository.Get(restriction);
        }

        public IEnumerable<TEntity> List()
        {
            return Repository.List();
        }

        public IEnumerable<TEntity> List(
            Expression<Func<TEntity, bool>> restriction,
            int limit = 0,
            Expression<Func<TEntity, object>> orderBy = null)
        {
            return Repository.List(restriction, limit, orderBy);
        }

        public long Count()
        {
            return Repository.Count();
        }

        public long Count(Expression<Func<TEntity, bool>> restriction)
        {
            return Repository.Count(restriction);
        }
    }
}
