/*
 * Exposes query, list, delete, existence-check and save operations by forwarding each call to the
 * Repositorio the subclass supplies. Every method is virtual, so a subclass can override them one
 * at a time, and the generic TId passes any key type through unchanged.
 */
using System.Collections.Generic;
using Infra.Persistence.Repositories;
using Infra.Persistence.Utils;

namespace Infra.Application
{
    public abstract class ServicoDeRepositorioNativo<T>
    {
        protected abstract RepositorioNativo<T> Repositorio { get; }

        public virtual T Consulte<TId>(TId id)
        {
            return Repositorio.Consulte(id);
        }

        public virtual IEnumerable<T> ConsulteTodos()
        {
            return Repositorio.ConsulteTodos();
        }

        public virtual void Exclua<TId>(TId id)
        {
            Repositorio.Exclua(id);
        }

        public virtual bool RegistroExiste<TId>(TId id)
        {
            return Repositorio.RegistroExiste(id);
        }

        public virtual void Salve(T conceito)
        {
            Repositorio.Salve(conceito);
        }
    }
}
