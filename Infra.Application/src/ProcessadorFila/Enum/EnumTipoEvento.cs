/*
 * Kinds of queue-item events carried by ProcessadorItemFilaEventArgs.
 */
using System;

namespace Infra.Application.ProcessadorFila.Enum
{
    public enum EnumTipoEvento
    {
        ItemAdicionado,
        ItemProcessado,
        ItemErro,
    }
}
