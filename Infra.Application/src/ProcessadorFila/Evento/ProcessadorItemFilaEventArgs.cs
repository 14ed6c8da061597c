/*
 * Event payload that pairs a queue item with the kind of event raised for it; both properties can
 * still be set after construction.
 */
using Infra.Application.ProcessadorFila.Enum;
using System;

namespace Infra.Application.ProcessadorFila.Evento
{
    public class ProcessadorItemFilaEventArgs<T> : EventArgs
    {
        public T ItemProcessar { get; set; }
        public EnumTipoEvento TipoEvento { get; set; }
        public ProcessadorItemFilaEventArgs(T processItem, EnumTipoEvento tipoEvento)
            : base()
        {
            ItemProcessar = processItem;
            TipoEvento = tipoEvento;
        }
    }
}
