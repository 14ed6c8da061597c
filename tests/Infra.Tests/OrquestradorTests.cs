/*
 * Covers three parts. Orquestrador finds TarefaAbstrata types through
 * OrquestradorServices.AssemblyTypes, repeats them and stops them. Barramento runs a handler
 * registered for a Guid once every key it was registered under has been published.
 * ProcessadorFilaThread processes queued items in order on a worker thread. The classes at the top
 * are fixtures: two tasks, two handlers, and a processor whose Portao gate holds the worker inside
 * Processe until a test opens it. That gate lets a test act while an item is mid-flight.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Infra.Application.Orquestrador;
using Infra.Application.ProcessadorFila;
using Xunit;

namespace Infra.Tests
{
    /// <summary>
    /// Each run raises OnStatus with "contou", which the orchestrator test expects as "status
    /// TarefaQueConta contou". That test also expects this task to finish at least twice.
    /// </summary>
    public class TarefaQueConta : TarefaAbstrata
    {
        public override Action Executar => () => OnStatus?.Invoke("contou");
        public override event Action<string> OnStatus;
        public override event Action<Exception> OnErro;
        public override int Ordem => 1;
        public override int TempoWait => 1000;
        public override bool PodeIniciar => true;
    }

    /// <summary>
    /// Each run waits 50 ms and then throws. The orchestrator test expects that exception to
    /// surface as an "erro TarefaQueFalha" event.
    /// </summary>
    public class TarefaQueFalha : TarefaAbstrata
    {
        public override Action Executar => () =>
        {
            Thread.Sleep(50);
            throw new InvalidOperationException("falhou");
        };
        public override event Action<string> OnStatus;
        public override event Action<Exception> OnErro;
        public override int Ordem => 2;
        public override int TempoWait => 1000;
        public override bool PodeIniciar => false;
    }

    public class ManipuladorDeTeste : IBarramento<string>
    {
        /// <summary>
        /// This queue is static, so it collects from every instance. Only the test of a two-key
        /// registration uses this handler, which is why that test can expect it empty at first.
        /// </summary>
        public static readonly ConcurrentQueue<string> Recebidos = new ConcurrentQueue<string>();

        public void Execute(Guid identificadorUnico, string dado, CancellationToken cancellationToken = default) => Recebidos.Enqueue(dado);
    }

    public class ManipuladorQueConta : IBarramento<StrongBox<int>>
    {
        /// <summary>
        /// Interlocked.Increment lets handlers running on several threads share one box without
        /// losing counts.
        /// </summary>
        public void Execute(Guid identificadorUnico, StrongBox<int> dado, CancellationToken cancellationToken = default) => Interlocked.Increment(ref dado.Value);
    }

    public class ProcessadorDeTeste : ProcessadorFilaThread<string>
    {
        public readonly ManualResetEventSlim Portao = new ManualResetEventSlim(false);
        public readonly List<string> Processados = new List<string>();
        /// <summary>
        /// This field is volatile so the test thread sees each assignment made by the worker.
        /// Processe sets it before waiting at the gate, so a non-null value means the worker is
        /// inside Processe.
        /// </summary>
        public volatile Thread Trabalhador;

        protected override void Processe(string item, int quantidadeItemRestante)
        {
            Trabalhador = Thread.CurrentThread;
            // Blocks the worker until a test sets Portao. A ManualResetEventSlim stays set once
            // set, so later items pass straight through.
            Portao.Wait();
            // The item "falha" throws. The processor reports it through ItemErro and then goes on
            // to the next item.
            if (item == "falha") throw new InvalidOperationException(item);
            Processados.Add(item);
        }
    }

    public class OrquestradorTests
    {
        [Fact]
        public void OrquestradorIniciaRepeteEParaAsTarefas()
        {
            // Points the orchestrator at this assembly's types, where TarefaQueConta and
            // TarefaQueFalha are the two TarefaAbstrata subclasses declared in this file.
            OrquestradorServices.AssemblyTypes = GetType().Assembly.GetTypes();
            Assert.False(Orquestrador.PodeIniciar());
            Assert.True(Orquestrador.PodeIniciar(nameof(TarefaQueFalha)));

            var eventos = new ConcurrentQueue<string>();
            var orquestrador = Orquestrador.Instance;
            orquestrador.OnInitTask += nome => eventos.Enqueue("init " + nome);
            orquestrador.OnStartTask += nome => eventos.Enqueue("start " + nome);
            orquestrador.OnStatusTask += (nome, texto) => eventos.Enqueue("status " + nome + " " + texto);
            orquestrador.OnErroTask += (nome, erro) => eventos.Enqueue("erro " + nome);
            orquestrador.OnDoneTask += nome => eventos.Enqueue("done " + nome);
            orquestrador.ProcessoIniciado += o => eventos.Enqueue("iniciado");
            orquestrador.ProcessoConcluido += o => eventos.Enqueue("concluido");

            Orquestrador.Start();
            // Waits up to 15 seconds for two completions of TarefaQueConta, which shows that it is
            // repeated, and for the error from TarefaQueFalha.
            Assert.True(SpinWait.SpinUntil(() => eventos.Count(e => e == "done TarefaQueConta") >= 2 && eventos.Contains("erro TarefaQueFalha"), 15000));
            Orquestrador.Stop();
            var inicios = eventos.Count(e => e.StartsWith("start"));
            // The number of start events counted right after Stop must not grow over the next 1.2
            // seconds, which is longer than the 1000 that both tasks give as TempoWait. This shows
            // that no task is started again once stopped.
            Thread.Sleep(1200);

            Assert.Equal(inicios, eventos.Count(e => e.StartsWith("start")));
            foreach (var evento in new[] { "init TarefaQueConta", "init TarefaQueFalha", "status TarefaQueConta contou", "iniciado", "concluido" })
                Assert.Contains(evento, eventos);
        }

        [Fact]
        public void BarramentoExecutaOManipuladorQuandoTodosOsSeusEventosSaoPublicados()
        {
            var barramento = new Barramento();
            var id = Guid.NewGuid();
            var publicados = new List<string>();
            // Execucao receives each published key joined with the Guid, "A" + id and then "B" +
            // id, as the last assertion checks.
            barramento.Execucao = (chave, dado) => publicados.Add(chave);
            var retorno = new TaskCompletionSource<string>();
            // The callback receives the published data; here it completes retorno with "segundo".
            var execucao = new Execucao<string>(new ManipuladorDeTeste(), dado => retorno.TrySetResult((string) dado));
            barramento.Registre(id, "A", execucao);
            // Registering the same Execucao under both A and B makes it wait for both
            // publications.
            barramento.Registre(id, "B", execucao);

            barramento.Publique(id, "A", "primeiro");
            barramento.EspereTasks(id);
            // With only A published, waiting on the id's tasks still leaves the handler unrun.
            Assert.Empty(ManipuladorDeTeste.Recebidos);

            barramento.Publique(id, "B", "segundo");
            barramento.EspereTasks(id);
            // Publishing B completes the set. The handler gets the data of this last publication,
            // not that of the first.
            Assert.Equal(new[] { "segundo" }, ManipuladorDeTeste.Recebidos);
            Assert.True(retorno.Task.Wait(5000));
            Assert.Equal("segundo", retorno.Task.Result);
            Assert.Equal(new[] { "A" + id, "B" + id }, publicados);
        }

        [Fact]
        public void BarramentoEsperaATarefaPublicadaComTokenCancelado()
        {
            var barramento = new Barramento();
            var id = Guid.NewGuid();
            var contador = new StrongBox<int>();
            barramento.Registre(id, "C", new Execucao<StrongBox<int>>(new ManipuladorQueConta()));

            // The token is already cancelled, yet the handler still runs once and EspereTasks
            // returns. Task.Run with a 5-second wait turns a hang into a failed assertion.
            barramento.Publique(id, "C", contador, new CancellationToken(true));
            Assert.True(Task.Run(() => barramento.EspereTasks(id)).Wait(5000));
            Assert.Equal(1, contador.Value);
        }

        [Fact]
        public void BarramentoExecutaCadaRegistroFeitoEnquantoPublica()
        {
            var barramento = new Barramento();
            var id = Guid.NewGuid();
            var contador = new StrongBox<int>();
            // A second thread registers 20000 handlers under D while this thread keeps publishing
            // D. After one final publication, the count of exactly 20000 shows that no
            // registration was lost or run twice.
            var registros = Task.Run(() =>
            {
                for (var i = 0; i < 20000; i++)
                    barramento.Registre(id, "D", new Execucao<StrongBox<int>>(new ManipuladorQueConta()));
            });
            while (!registros.IsCompleted)
                barramento.Publique(id, "D", contador);
            registros.Wait();

            barramento.Publique(id, "D", contador);
            barramento.EspereTasks(id);
            Assert.Equal(20000, contador.Value);
        }

        [Fact]
        public void ProcessadorFilaProcessaEmOrdemNaThreadDeTrabalho()
        {
            var processador = new ProcessadorDeTeste();
            var eventos = new ConcurrentQueue<string>();
            processador.ItemAdicionado += (s, e) => eventos.Enqueue("+" + e.ItemProcessar);
            processador.ItemProcessado += (s, e) => eventos.Enqueue("ok " + e.ItemProcessar);
            // ItemErro passes the exception as its sender, hence the cast of s.
            processador.ItemErro += (s, e) => eventos.Enqueue("erro " + ((Exception) s).Message);

            foreach (var item in new[] { "a", "falha", "b" })
                processador.Adicione(item);
            // All three items are queued while the worker is held at the gate. Every "+" event
            // therefore comes before any result, and the results keep the order in which the items
            // were added.
            processador.Portao.Set();

            Assert.True(SpinWait.SpinUntil(() => eventos.Count == 6, 5000));
            Assert.Equal(new[] { "+a", "+falha", "+b", "ok a", "erro falha", "ok b" }, eventos);
            // Processe ran on a worker thread, not on the test's thread.
            Assert.NotEqual(Thread.CurrentThread, processador.Trabalhador);
        }

        /// <summary>
        /// Queues a, b and c, waits until the worker is inside Processe for "a", held at the gate,
        /// and then applies the interruption. Finally it opens the gate and expects the worker
        /// thread to end within 5 seconds.
        /// </summary>
        private static ProcessadorDeTeste Interrompa(Action<ProcessadorDeTeste> interrupcao)
        {
            var processador = new ProcessadorDeTeste();
            foreach (var item in new[] { "a", "b", "c" })
                processador.Adicione(item);
            Assert.True(SpinWait.SpinUntil(() => processador.Trabalhador != null, 5000));

            interrupcao(processador);
            processador.Portao.Set();
            Assert.True(processador.Trabalhador.Join(5000));
            return processador;
        }

        [Fact]
        public void ProcessadorFilaParaDepoisDoItemAtual()
        {
            // FinalizeProcessamento lets the current item "a" finish and keeps b and c queued, so
            // 2 remain.
            var finalizado = Interrompa(p => p.FinalizeProcessamento());
            Assert.Equal(new[] { "a" }, finalizado.Processados);
            Assert.Equal(2, finalizado.QuantidadeDeItensRestantes);

            var fonte = new CancellationTokenSource();
            // Cancelling the token also stops after "a", but the remaining count drops to 0, so b
            // and c are no longer held.
            var cancelado = Interrompa(p =>
            {
                p.CancellationToken = fonte.Token;
                fonte.Cancel();
            });
            Assert.Equal(new[] { "a" }, cancelado.Processados);
            Assert.Equal(0, cancelado.QuantidadeDeItensRestantes);
        }

        [Fact]
        public void ProcessadorFilaRetomaDepoisDeFinalizado()
        {
            var finalizado = Interrompa(p => p.FinalizeProcessamento());
            // Adding after a finalize starts processing again, and the kept b and c run before d.
            finalizado.Adicione("d");
            Assert.True(SpinWait.SpinUntil(() => finalizado.Processados.Count == 4, 5000));
            Assert.Equal(new[] { "a", "b", "c", "d" }, finalizado.Processados);

            var ativo = new ProcessadorDeTeste();
            foreach (var item in new[] { "a", "b" })
                ativo.Adicione(item);
            Assert.True(SpinWait.SpinUntil(() => ativo.Trabalhador != null, 5000));
            var trabalhador = ativo.Trabalhador;
            // Finalizing while "a" is still held at the gate, and then adding "c", does not change
            // the worker. The same thread is recorded 200 ms later and goes on to process a, b and
            // c in order.
            ativo.FinalizeProcessamento();
            ativo.Adicione("c");
            Thread.Sleep(200);
            Assert.Equal(trabalhador, ativo.Trabalhador);
            ativo.Portao.Set();
            Assert.True(SpinWait.SpinUntil(() => ativo.Processados.Count == 3, 5000));
            Assert.Equal(new[] { "a", "b", "c" }, ativo.Processados);
        }

        [Fact]
        public void ProcessadorFilaProcessaCadaItemAdicionadoQuandoOTrabalhadorTermina()
        {
            var processador = new ProcessadorDeTeste();
            processador.Portao.Set();
            var processado = new SemaphoreSlim(0);
            processador.ItemProcessado += (s, e) => processado.Release();
            var aleatorio = new Random();
            // With the gate open, each item is added and awaited one at a time, with a random spin
            // between them. This makes additions land at varied moments around the worker
            // finishing its previous item. Each of the 20000 items must be processed within 3
            // seconds and in order.
            for (var i = 0; i < 20000; i++)
            {
                processador.Adicione("x" + i);
                Assert.True(processado.Wait(3000), "x" + i);
                Thread.SpinWait(aleatorio.Next(2000));
            }
            Assert.Equal(Enumerable.Range(0, 20000).Select(i => "x" + i), processador.Processados);
        }
    }
}
