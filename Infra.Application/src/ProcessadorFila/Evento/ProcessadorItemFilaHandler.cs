/*
 * Delegate for queue-item events, receiving the sender and the item with its event kind.
 */
namespace Infra.Application.ProcessadorFila.Evento
{
    public delegate void ProcessadorItemFilaHandler<T>(object sender, ProcessadorItemFilaEventArgs<T> e);
}
