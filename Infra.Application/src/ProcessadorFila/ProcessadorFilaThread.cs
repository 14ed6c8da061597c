using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Threading;
using Infra.Application.ProcessadorFila.Evento;

namespace Infra.Application.ProcessadorFila
{
    /// <summary>
    /// Processes queued items one at a time on a dedicated thread that starts when the first item
    /// arrives and exits when the queue empties.
    /// </summary>
    public abstract class ProcessadorFilaThread<TEntrada> : IExecutar
    {

        /// <summary>
        /// The queue is synchronized, but compound steps still lock SyncRoot so the count and the
        /// enqueue or dequeue stay consistent.
        /// </summary>
        private readonly Queue _fila;
        private volatile bool _emExecucao;
        private Thread _thread;
        /// <summary>
        /// Items still queued after the latest enqueue or dequeue; e.g. three queued and one taken
        /// leaves 2.
        /// </summary>
        public int QuantidadeDeItensRestantes { get; private set; }
        /// <summary>
        /// Checked only between items; Processe has to read it itself to stop in the middle of an
        /// item.
        /// </summary>
        public CancellationToken CancellationToken { get; set; } = CancellationToken.None;

        public ProcessadorFilaThread()
        {
            _fila = Queue.Synchronized(new Queue());
        }

        /// <summary>
        /// Método que o processador da fila deve implementar.
        /// </summary>
        /// <param name="itemFila"></param>
        protected abstract void Processe(TEntrada itemFila, int quantidadeItemRestante);

        public event ProcessadorItemFilaHandler<TEntrada> ItemProcessado;
        public event ProcessadorItemFilaHandler<TEntrada> ItemErro;
        public event ProcessadorItemFilaHandler<TEntrada> ItemAdicionado;

        /// <summary>
        /// Adiciona um item a fila
        /// </summary>
        /// <param name="filaItem"></param>
        public void Adicione(TEntrada filaItem)
        {
            // ItemAdicionado handlers run inside this lock, so a slow handler delays the worker's
            // next dequeue.
            lock (_fila.SyncRoot)
            {
                _fila.Enqueue(filaItem);
                QuantidadeDeItensRestantes = _fila.Count;
                OnItemAdicionado(filaItem);
                Monitor.PulseAll(_fila.SyncRoot);
                // The worker may have exited or been stopped by FinalizeProcessamento; Inicie
                // ignores the call while it is running and lets a stopped worker still alive go on.
                Inicie();
            }
        }
        /// <summary>
        /// Finaliza o processamento dos itens da fila. Caso tenha chamado 
        /// o método 'Adicione' depois disso, o processamento retorna a andar normalmente.
        /// </summary>
        public void FinalizeProcessamento()
        {
            lock (_fila.SyncRoot)
            {
                // The worker finishes its current item and stops; items still queued stay in the
                // queue.
                if (_emExecucao)
                {
                    _emExecucao = false;
                    Monitor.PulseAll(_fila.SyncRoot);
                }
            }
        }

        private void OnItemProcessado(TEntrada itemFila)
        {
            if (ItemProcessado == null) return;
            // Handler exceptions are swallowed so a failing subscriber cannot stop the worker.
            try
            {
                ItemProcessado(this, new ProcessadorItemFilaEventArgs<TEntrada>(itemFila, Enum.EnumTipoEvento.ItemProcessado));
            }
            catch
            {
            }

        }

        private void OnItemAdicionado(TEntrada itemFila)
        {
            if (ItemAdicionado == null) return;
            try
            {
                ItemAdicionado(this, new ProcessadorItemFilaEventArgs<TEntrada>(itemFila, Enum.EnumTipoEvento.ItemAdicionado));
            }
            catch
            {
            }

        }

        private void OnItemErro(TEntrada itemFila, Exception ex)
        {
            if (ItemErro == null) return;
            try
            {
                // Here the sender is the exception thrown by Processe, not the processor.
                ItemErro(ex, new ProcessadorItemFilaEventArgs<TEntrada>(itemFila, Enum.EnumTipoEvento.ItemErro));
            }
            catch
            {
            }

        }

        //Inicia a execução
        private void Inicie()
        {
            lock (_fila.SyncRoot)
            {
                if (_emExecucao)
                {
                    return;
                }
                _emExecucao = true;
                if (_thread != null && _thread.IsAlive)
                {
                    return;
                }
                // A new Thread is a foreground thread, so the process stays alive until this loop
                // ends.
                _thread = new Thread(Processe); 
                _thread.Start();
            }
        }

        private void Processe()
        {
            QuantidadeDeItensRestantes = 0;
            while (true)
            {
                var filaItem = default(TEntrada);
                lock (_fila.SyncRoot)
                {
                    // The stop is decided under the lock, so an Adicione either finds this worker
                    // still going on or finds no thread and starts a new one.
                    if (_fila.Count == 0 || !_emExecucao || CancellationToken.IsCancellationRequested)
                    {
                        // On cancellation the counter reads zero even if items remain queued.
                        if (CancellationToken.IsCancellationRequested)
                            this.QuantidadeDeItensRestantes = 0;
                        _emExecucao = false;
                        _thread = null;
                        return;
                    }
                    filaItem = (TEntrada)_fila.Dequeue();
                    QuantidadeDeItensRestantes = _fila.Count;
                }
                if (filaItem != null)
                {
                    try
                    {
                        // An exception from one item raises ItemErro and the loop moves on to the
                        // next item.
                        Processe(filaItem, QuantidadeDeItensRestantes);
                        OnItemProcessado(filaItem);
                    }
                    catch (Exception ex)
                    {
                        OnItemErro(filaItem, ex);
                    }
                }
            }
        }
    }
}
