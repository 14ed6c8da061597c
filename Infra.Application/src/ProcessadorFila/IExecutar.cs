/*
 * Contract for a worker whose processing can be told to finish.
 */
namespace Infra.Application.ProcessadorFila
{
    public interface IExecutar
    {
        void FinalizeProcessamento();
    }
}
