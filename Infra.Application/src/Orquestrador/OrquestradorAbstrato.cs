/*
 * Holds an orchestrator's three lifecycle events and the internal methods that raise them.
 * Orquestrador calls QuandoProcessoIniciado after launching tasks, QuandoOcorrerErro when Start
 * fails and QuandoProcessoConcluido from Stop.
 */
using System;

namespace Infra.Application.Orquestrador
{
    public class OrquestradorAbstrato
    {
        public virtual event Action<object> ProcessoIniciado;

        public virtual event Action<object> ProcessoConcluido;

        public virtual event Action<object, Exception> OcorreuErro;

        internal virtual void QuandoProcessoIniciado(object sender)
        {
            ProcessoIniciado?.Invoke(sender);
        }

        internal virtual void QuandoProcessoConcluido(object sender)
        {
            ProcessoConcluido?.Invoke(sender);
        }

        internal virtual void QuandoOcorrerErro(object sender, Exception ex)
        {
            OcorreuErro?.Invoke(sender, ex);
        }
    }
}
