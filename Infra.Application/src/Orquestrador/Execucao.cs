/*
 * One service waiting on the bus. Identificador is a new Guid per instance and keys its dependency
 * list in Barramento, Servico's type is what gets run, and Callback, if set, receives the
 * published message afterwards.
 */
using System;

namespace Infra.Application.Orquestrador
{
    public class Execucao<TTipo>
    {
        public Execucao(IBarramento<TTipo> servico)
        {
            Identificador = System.Guid.NewGuid();
            Servico = servico;
            TaskPai = typeof(TTipo).Name;
        }

        public Execucao(IBarramento<TTipo> servico, Action<object> callback)
        {
            Servico = servico;
            Identificador = System.Guid.NewGuid();
            TaskPai = typeof(TTipo).Name;
            Callback = callback;
        }

        public string TaskPai { get; set; }
        public IBarramento<TTipo> Servico { get; set; }
        public System.Guid Identificador { get; set; }
        public Action<object> Callback { get; set; }
    }
}
