/*
 * Generic NHibernate repository over a single ISession, which it takes in and disposes at the end.
 * The single-entity writes carry [Transactional], which TransactionalInterceptor honours when the
 * repository is proxied. Batch opens its own transaction on the session, and reads go through
 * QueryOver.
 */
using System;
using System.Collections;
using System.Linq.Expressions;
using NHibernate;
using NHibernate.Linq;
using System.Collections.Generic;
using System.Linq;
using Infra.Domain;
using Infra.Persistence.Interfaces;
using Infra.Persistence.Utils;


namespace Infra.Persistence.Repositories
{
    public class Repository<TEntity> : IRepository<TEntity>, IDisposable
        where TEntity : Entity<TEntity>
    {
        protected ISession Session { get; private set; }

        public Repository(ISession session)
        {
            Session = session;
        }

        [Transactional]
        public long Save(TEntity entity)
        {
            // The cast assumes the mapped identifier is a long; any other id type throws
            // InvalidCastException.
            return (long)Session.Save(entity);
        }

        [Transactional]
        public void Update(TEntity entity, long id)
        {
            Session.Update(entity, id);
        }

        [Transactional]
        public void Merge(TEntity entity)
        {
            Session.Merge(entity);
        }

        [Transactional]
        public void Delete(TEntity entity)
        {
            Session.Delete(entity);
        }

        public bool Batch(IEnumerable<TEntity> list)
        {
            using (var transaction = Session.BeginTransaction())
            {
                try
                {
                    foreach (var entity in list)
                    {
                        // A positive Id is merged as an existing row; zero or negative is saved as
                        // new.
                        if (entity.Id > 0)
                            Session.Merge(entity);
                        else
                            Session.Save(entity);
                    }

                    transaction.Commit();
                    return true;
                }
                catch
                {
                    // Any exception rolls back the whole batch and clears the session's pending
                    // state. The caller sees only false.
                    transaction.Rollback();
                    Session.Clear();
                    return false;
                }
                finally
                {
                    // Runs after both commit and rollback.
                    Session.Flush();
                }
            }
        }

        public TEntity Get(long id)
        {
            var queryOver = Session.QueryOver<TEntity>();
            queryOver?.Where(x => x.Id == id);

            var list = queryOver?.List();
            // Returns the first matching row, or null when none matches.
            if (list != null && list.Count > 0) return list[0];

            return null;
        }

        public TEntity Get(Expression<Func<TEntity, bool>> restriction)
        {
            var queryOver = Session.QueryOver<TEntity>().Where(restriction);
            // Take(1) limits the query to one row, so SingleOrDefault never sees several.
            return queryOver.Take(1).SingleOrDefault();
        }
        public IEnumerable<TEntity> List()
        {
            var queryOver = Session.QueryOver<TEntity>();
            return queryOver?.List();
        }

        public IQueryOver<TEntity> ListQuery()
        {
            return Session.QueryOver<TEntity>();
        }

        public IEnumerable<TEntity> List(Expression<Func<TEntity, bool>> restriction, int limit = 0,
            Expression<Func<TEntity, object>> orderBy = null)
        {
            var queryOver = Session?.QueryOver<TEntity>()?.Where(restriction);

            // A limit of 0 means no row limit. orderBy, when given, sorts ascending.
            if (limit != 0)
            {
                queryOver?.Take(limit);
            }

            if (orderBy != null)
            {
                queryOver = queryOver?.OrderBy(orderBy).Asc;
            }

            return queryOver?.List();
        }

        public long Count()
        {
            // Asks the database for a 64-bit row count instead of loading entities.
            return Session.QueryOver<TEntity>().RowCountInt64();
        }

        public long Count(Expression<Func<TEntity, bool>> restriction)
        {
            return Session.QueryOver<TEntity>().Where(restriction).RowCountInt64();
        }

        public void Dispose()
        {
            // Pending changes are flushed only while the session is open. The session is disposed
            // either way, so nothing may use it after the repository.
            if (Session.IsOpen)
            {
                Session.Flush();
                Session.Clear();
            }

            Session.Dispose();
        }
    }
}
