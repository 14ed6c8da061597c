/*
 * Model-facing service contract that converts between TModel and TEntity around the repository
 * operations and is disposable; PersistentBaseService implements it.
 */
using System;
using System.Collections.Generic;
using Infra.Persistence.Interfaces;
using Infra.Domain;
namespace Infra.Application
{
    public interface IPersistentBaseService<TModel, TEntity> : IDisposable where TEntity : Entity<TEntity>
    {
        TEntity Convert(TModel model);

        TModel Convert(TEntity entity);

        void Update(TModel model, long id);

        long Save(TModel model);

        bool Batch(IEnumerable<TModel> list);

        void Delete(long id);

        TModel Get(long id);

        IEnumerable<TModel> List();
    }
}
