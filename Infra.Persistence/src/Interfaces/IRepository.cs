/*
 * Declares a generic persistence contract for one entity type with 64-bit ids: save, update,
 * merge, delete, lookups and counts filtered by LINQ expressions, and bulk batches; it is
 * disposable so implementations can release resources.
 */
using System;
using System.Collections.Generic;
using NHibernate;
using System.Linq.Expressions;
using Infra.Domain;

namespace Infra.Persistence.Interfaces
{
	public interface IRepository<TEntity> : IDisposable
	{
		Int64 Save(TEntity entity);
		void Update(TEntity entity, Int64 id);
		void Merge(TEntity entity);
		void Delete(TEntity entity);
		TEntity Get(Int64 id);
		TEntity Get(Expression<Func<TEntity, bool>> restriction);
		IEnumerable<TEntity> List();
		/// <summary>
		/// Returns an NHibernate IQueryOver rather than results, so callers can add restrictions
		/// before the query runs.
		/// </summary>
		IQueryOver<TEntity> ListQuery();
		IEnumerable<TEntity> List(Expression<Func<TEntity, bool>> restriction, Int32 limit = 0, Expression<Func<TEntity, Object>> orderBy = null);
		Int64 Count();
		Int64 Count(Expression<Func<TEntity, bool>> restriction);
		Boolean Batch(IEnumerable<TEntity> list);
	}
}
