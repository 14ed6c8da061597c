/*
 * Barramento finds Execute by reflection using exactly these parameter types.
 */
using System.Threading;

namespace Infra.Application.Orquestrador
{
    public interface IBarramento<TEntrada>
    {
        void Execute(System.Guid identificadorUnico, TEntrada dado, CancellationToken cancellationToken = default);
    }
}
