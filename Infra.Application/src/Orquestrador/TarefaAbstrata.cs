/*
 * Contract for a repeating task run by Orquestrador: Executar is one run, Ordem sets launch order,
 * TempoWait is the pause in milliseconds, and PodeIniciar gates startup.
 */
using System;
using System.Threading;

namespace Infra.Application.Orquestrador
{
    public abstract class TarefaAbstrata
    {
        public abstract Action Executar { get; }

        public CancellationToken CancellationToken { get; set; } = CancellationToken.None;

        public abstract event Action<string> OnStatus;

        public abstract event Action<Exception> OnErro;

        public abstract int Ordem { get; }

        public abstract int TempoWait { get; }

        public abstract bool PodeIniciar { get; }
    }
}
