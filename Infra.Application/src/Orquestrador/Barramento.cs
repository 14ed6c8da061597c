/*
 * Coordinates work inside one flow identified by a Guid. Callers register Execucao objects against
 * event names, and publishing an event runs each registered service once every event it waits on
 * for that flow has been published. Registre and Publique share the static _lock, and both key
 * their maps by the event name joined to the Guid. A service runs on a pool task: a fresh instance
 * of its type is built and its Execute method is invoked by reflection. Started tasks are tracked
 * per Guid, so EspereTasks can block until they finish.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Infra.Application.Orquestrador
{
    public class Barramento
    {
        private static Barramento barramento;

        public static Barramento Instance
        {
            get
            {
                if (barramento == null)
                {
                    lock (_lock)
                    {
                        if (barramento == null) barramento = new Barramento();
                    }
                }
                return barramento;
            }
        }

        public delegate void ExecucaoEfetuadaEventHandler<TMensagem>(string execucao, TMensagem dado);

        /// <summary>
        /// Raised synchronously inside the lock on every publish, with the combined key and the
        /// message, before any dependent service starts.
        /// </summary>
        public ExecucaoEfetuadaEventHandler<object> Execucao { get; set; }

        protected void DispareExecucao(string execucao, object dado)
        {
            Execucao?.Invoke(execucao, dado);
        }

        /// <summary>
        /// Combined key mapped to the Execucao objects waiting on that event for that flow; an
        /// entry is removed once the event is published.
        /// </summary>
        private ConcurrentDictionary<string, ArrayList> Execucoes = new ConcurrentDictionary<string, ArrayList>();
        /// <summary>
        /// Execucao.Identificador mapped to the keys it still waits on; the Execucao runs when the
        /// last of them is published.
        /// </summary>
        private ConcurrentDictionary<System.Guid, List<string>> Dependencias = new ConcurrentDictionary<System.Guid, List<string>>();
        /// <summary>
        /// Flow Guid mapped to the tasks started for that flow that have not finished yet.
        /// </summary>
        private ConcurrentDictionary<System.Guid, ConcurrentBag<Task>> Tasks = new ConcurrentDictionary<System.Guid, ConcurrentBag<Task>>();

        public Barramento() { }
        public static object _lock = new object();

        /// <summary>
        /// Example: an Execucao registered on A and B for the same Guid holds [A, B]. Publishing A
        /// drops the list to [B] without running anything, and publishing B finds Count 1, runs the
        /// service and empties the list. The order of publication does not matter.
        /// </summary>
        public void Publique<TMensagem>(System.Guid identificadorUnico, string evento, TMensagem message, CancellationToken cancellationToken = default)
        {
            lock (_lock)
            {
                var chave = GereChave(evento, identificadorUnico);
                //Executa evento
                DispareExecucao(chave, message);

                if (Execucoes.ContainsKey(chave))
                {
                    var objExecucoes = Execucoes[chave];

                    foreach (var obj in objExecucoes)
                    {
                        // Every entry under one key must be an Execucao of the published
                        // TMensagem, or this cast throws InvalidCastException while the lock is
                        // held.
                        var objExecucao = (Execucao<TMensagem>)obj;

                        //Somente executa quando não houver dependencias
                        if (Dependencias[objExecucao.Identificador].Count == 1)
                        {
                            //Executa a Task
                            Task task = Task.Factory.StartNew(() =>
                                ExecuteComReflection<TMensagem>(objExecucao.Servico.GetType(), identificadorUnico, message, cancellationToken));

                            //Remove Dependencia
                            Dependencias[objExecucao.Identificador].Remove(chave);

                            //Adiciona Task
                            AdicioneTask(identificadorUnico, task);
                            //Executa Callback
                            if (objExecucao.Callback != null)
                                task.ContinueWith(t => objExecucao.Callback(message), cancellationToken);

                            // This continuation has no token, so it runs whether the task
                            // succeeded, failed or was cancelled, and each finished task lowers
                            // the flow's count.
                            task.ContinueWith(t => RemovaDaListaTask(t, identificadorUnico));
                        }
                        else
                        {
                            Dependencias[objExecucao.Identificador].Remove(chave);
                        }
                    }

                    // With the key removed, a second publish of the same event for the same flow
                    // starts nothing unless new registrations are added.
                    Execucoes.TryRemove(chave, out objExecucoes);
                }
            }
        }

        private void RemovaDaListaTask(Task task, System.Guid identificadorUnico)
        {
            // TryTake removes any one item from the bag, not necessarily this task; EspereTasks
            // relies only on the count.
            Tasks[identificadorUnico].TryTake(out task);
        }

        private void AdicioneTask(System.Guid identificadorUnico, Task task)
        {
            if (!Tasks.ContainsKey(identificadorUnico))
            {
                Tasks.TryAdd(identificadorUnico, new ConcurrentBag<Task>() { task });
            }
            else
            {
                if (!Tasks[identificadorUnico].Contains(task))
                {
                    Tasks[identificadorUnico].Add(task);
                }
            }
        }

        /// <summary>
        /// Waits on snapshots of the flow's bag until it is empty, so tasks added by publishes
        /// during a wait are picked up in the next pass. A cancelled token makes WaitAll throw
        /// OperationCanceledException, and a faulted task surfaces as AggregateException.
        /// </summary>
        public void EspereTasks(System.Guid identificadorUnico, CancellationToken cancellationToken = default)
        {
            if (!Tasks.ContainsKey(identificadorUnico)) return;

            while (Tasks[identificadorUnico].Count > 0 && !cancellationToken.IsCancellationRequested)
            {
                Task.WaitAll(Tasks[identificadorUnico].ToArray(), cancellationToken);
            }
        }

        private string GereChave(string evento, System.Guid identificadorUnico)
        {
            // Example: event "Salvo" gives "Salvo" followed by the Guid's 36-character text, so
            // flows that use the same event name keep separate registrations.
            return evento + identificadorUnico.ToString();
        }

        public void Registre<T>(System.Guid identificadorUnico, string evento, Execucao<T> execucao)
        {
            // Serialized with Publique on the same static _lock.
            lock (_lock)
            {
                string chave = GereChave(evento, identificadorUnico);

                if (!Execucoes.ContainsKey(chave))
                {
                    Execucoes.TryAdd(chave, new ArrayList() { execucao });
                }
                else
                {
                    if (!Execucoes[chave].Contains(execucao))
                    {
                        Execucoes[chave].Add(execucao);
                    }
                }

                // Registering one Execucao on several keys builds its dependency list; a key
                // already in the list is not added again.
                if (!Dependencias.ContainsKey(execucao.Identificador))
                {
                    Dependencias.TryAdd(execucao.Identificador, new List<string>() { chave });
                }
                else
                {
                    if (!Dependencias[execucao.Identificador].Contains(chave))
                    {
                        Dependencias[execucao.Identificador].Add(chave);
                    }
                }
            }
        }

        private void ExecuteComReflection<TMensagem>(System.Type typeInstance, params object[] parameterObject)
        {
            if (typeInstance != null)
            {
                // Execute must be public and take exactly these parameter types; if none matches,
                // methodInfo is null and nothing runs.
                var methodInfo = typeInstance.GetMethod("Execute", new System.Type[] { typeof(System.Guid), typeof(TMensagem), typeof(CancellationToken) });

                // The instance comes from the parameterless constructor, so no state held by the
                // registered Servico object is used; a type without such a constructor throws
                // here, inside the task.
                var entidade = System.Activator.CreateInstance(typeInstance, (object[])null);

                methodInfo?.Invoke(entidade, parameterObject);
            }
        }
    }
}
