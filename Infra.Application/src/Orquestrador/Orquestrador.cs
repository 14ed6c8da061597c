/*
 * Runs every discovered TarefaAbstrata in a loop on its own pool task, repeating the task's
 * Executar with a pause of TempoWait between runs until stopped. Start creates a fresh
 * cancellation source and task list, subscribes each task's status and error events once, and
 * launches one monitor per task in Ordem order. Stop cancels the source, waits for all monitors
 * and raises ProcessoConcluido. All state lives in the single Instance, and the task objects come
 * from OrquestradorServices, so repeated Start calls reuse the same objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Infra.Application.Orquestrador
{
    public class Orquestrador : OrquestradorAbstrato
    {
        private static Orquestrador _instance;
        private bool _running;
        private IList<Task> _tasks;
        private readonly HashSet<TarefaAbstrata> _tarefasAssinadas = new HashSet<TarefaAbstrata>();
        private CancellationTokenSource _cancellationTokenSource;

        private static readonly object _lock = new object();

        public virtual event Action<string> OnInitTask;
        public virtual event Action<string> OnStartTask;
        public virtual event Action<string, string> OnStatusTask;
        public virtual event Action<string, string> OnErroTask;
        public virtual event Action<string> OnDoneTask;

        private Orquestrador()
        {
            _cancellationTokenSource = new CancellationTokenSource();
        }

        public static Orquestrador Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new Orquestrador();
                            _instance._running = true;
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Returns true only if every task that is not ignored reports PodeIniciar. A task is
        /// ignored when its type name contains any of the given strings, and with no tasks the
        /// result is true. Also makes sure _tasks is non-null.
        /// </summary>
        public static bool PodeIniciar(params string[] tasksIgnore)
        {
            var flag = true;
            Instance._tasks = Instance._tasks ?? new List<Task>();
            foreach (var task in OrquestradorServices.GetTasks())
            {
                if (!tasksIgnore.Any(x => task.GetType().Name.Contains(x)))
                    flag = flag &&  task.PodeIniciar;
            }

            return flag;
        }

        public static void Start()
        {
            try
            {
                if (Instance == null) return;
                Instance._running = true;
                Instance._cancellationTokenSource = new CancellationTokenSource();
                Instance._tasks = new List<Task>();
                // iniciando threads
                foreach (var task in OrquestradorServices.GetTasks())
                {
                    if (!Instance._running)
                    {
                        break;
                    }

                    Instance.OnInitTask?.Invoke(task.GetType().Name);
                    // The task instances are shared by every Start, so each is subscribed only once.
                    if (Instance._tarefasAssinadas.Add(task))
                    {
                        task.OnStatus += texto =>
                        {
                            Instance.OnStatusTask?.Invoke(task.GetType().Name, texto);
                        };
                        task.OnErro += ex =>
                        {
                            Instance.OnErroTask?.Invoke(task.GetType().Name, ex.Message);
                        };
                    }

                    var t = Task.Factory.StartNew(() => Instance.TaskMonitor(task, Instance._cancellationTokenSource.Token), Instance._cancellationTokenSource.Token);
                    Instance._tasks.Add(t);
                    // Launches are staggered, so starting N tasks takes about N times 200 ms.
                    Thread.Sleep(200);
                }
                Instance.QuandoProcessoIniciado(Instance);
            }
            catch (Exception ex)
            {
                // A failure during discovery or launch raises OcorreuErro and then stops whatever
                // monitors have already started.
                Instance.QuandoOcorrerErro(Instance, ex);
                Stop();
            }
        }

        /// <summary>
        /// Each pass hands the current token to the task, runs Executar on a new Task, waits for it
        /// and then pauses. After cancellation the pause breaks early and the next pass returns at
        /// the token check, so the loop ends even while _running is still true.
        /// </summary>
        private void TaskMonitor(TarefaAbstrata tarefa, CancellationToken cancellationToken)
        {
            while (_running)
            {
                tarefa.CancellationToken = cancellationToken;
                var t = new Task(tarefa.Executar, cancellationToken);
                if (cancellationToken.IsCancellationRequested) return;
                OnStartTask?.Invoke(tarefa.GetType().Name);
                try
                {
                    t.Start();
                    t.Wait();
                    OnDoneTask?.Invoke(tarefa.GetType().Name);
                    // The pause counts whole seconds only: TempoWait 2500 gives two one-second
                    // sleeps, and any value under 1000 gives no pause.
                    for (var i = 0; i < (tarefa.TempoWait / 1000); i++)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }
                        Thread.Sleep(1000);
                    }
                }
                catch (Exception ex)
                {
                    // Wait wraps an exception from Executar in AggregateException, so the
                    // aggregate's message is reported, and the next pass begins without any pause.
                    OnErroTask?.Invoke(tarefa.GetType().Name, ex.Message);
                }
                finally
                {
                    t.Dispose();
                }
            }
        }

        private static void ParaThreads()
        {
            // Monitors end at their next token check, so this wait can last as long as a running
            // Executar.
            Instance._cancellationTokenSource.Cancel();
            if (Instance._tasks != null)
                Task.WaitAll(Instance._tasks.ToArray());
        }

        /// <summary>
        /// Returns early when not running, but the finally block still runs, so ProcessoConcluido
        /// is raised on every call; exceptions from cancelling or waiting are swallowed.
        /// </summary>
        public static void Stop()
        {
            try
            {
                if (!Instance._running) return;
                ParaThreads();
            }
            catch
            {
            }
            finally
            {
                Instance._running = false;
                Instance.QuandoProcessoConcluido(Instance);
            }
        }
    }
}
