/*
 * Maps between a caller-facing TModel and a stored TEntity through the two abstract Convert
 * methods and forwards each operation to the repository. Dispose disposes that repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infra.Domain;
using Infra.Persistence.Interfaces;
using Infra.Persistence.Utils;

namespace Infra.Application
{
    public abstract class PersistentBaseService<TModel, TEntity> : IPersistentBaseService<TModel, TEntity>
        where TEntity : Entity<TEntity>
    {
        protected IRepository<TEntity> _repository;

        public abstract TEntity Convert(TModel modelo);

        public abstract TModel Convert(TEntity model);

        protected PersistentBaseService(IRepository<TEntity> repository)
        {
            _repository = repository;
        }

        public TModel Get(long id)
        {
            return Convert(_repository.Get(id));
        }

        public IEnumerable<TModel> List()
        {
            // ToList converts every entity before returning, so Convert runs for the whole set up
            // front.
            return _repository.List().Select(Convert).ToList();
        }
        [Transactional]
        public void Delete(long id)
        {
            TEntity t = _repository.Get(id);
            if (t == null) return;
            _repository.Delete(t);
        }

        [Transactional]
        public void Update(TModel model, long id)
        {
            TEntity entityOrigem = Convert(model);
            _repository.Update(entityOrigem, id);
        }

        [Transactional]
        public bool Batch(IEnumerable<TModel> list)
        {
            // Select is lazy, so each model is converted only as the repository enumerates the
            // sequence.
            return _repository.Batch(list.Select(x => Convert(x)));
        }

        [Transactional]
        public long Save(TModel model)
        {
            TEntity entityOrigem = Convert(model);
            // Example: a model that converts to Id 7 loads stored entity 7, copies the same-named
            // properties onto it and saves that object. An Id of 0 or below saves the converted
            // entity as new.
            if (entityOrigem.Id > 0)
            {
                TEntity entityDestino = _repository.Get(entityOrigem.Id);
                ConvertService.Copy(entityOrigem, entityDestino);
                return _repository.Save(entityDestino);
            }
            return _repository.Save(entityOrigem);
        }

        public void Dispose()
        {
            if (_repository != null) _repository.Dispose();
        }
    }
}
