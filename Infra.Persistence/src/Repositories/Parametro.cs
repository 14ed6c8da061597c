/*
 * Named query parameter with its value and DbType. Each typed constructor sets Tipo to match its
 * value's CLR type, for example long gives Int64.
 */
using System;
using System.Data;

namespace Infra.Persistence.Repositories
{
    public class Parametro
    {
        public string Nome { get; set; }
        public Object Valor { get; set; }
        public DbType Tipo { get; set; }
        
        private Parametro(string nome, object valor)
        {
            Nome = nome;
            Valor = valor;
        }

        public Parametro(string nome, int valor)
        {
            Nome = nome;
            Valor = valor;
            Tipo = DbType.Int32;
        }

        public Parametro(string nome, string valor)
        {
            Nome = nome;
            Valor = valor;
            Tipo = DbType.String;
        }

        public Parametro(string nome, long valor)
        {
            Nome = nome;
            Valor = valor;
            Tipo = DbType.Int64;
        }

        public Parametro(string nome, DateTime valor)
        {
            Nome = nome;
            Valor = valor;
            Tipo = DbType.DateTime;
        }

        /// <summary>
        /// Used with object initializers. Tipo then keeps default(DbType), which is
        /// DbType.AnsiString.
        /// </summary>
        public Parametro()
        {

        }
    }
}
