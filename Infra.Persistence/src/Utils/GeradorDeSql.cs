using NHibernate.Criterion;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Infra.Persistence.Utils
{
    public static class GeradorDeSql
    {
        /// <summary>
        /// Oracle IN lists accept at most 1000 expressions, so each chunk of 999 stays under that
        /// limit.
        /// </summary>
        private static int LIMITE_PARAMETROS = 999;

        /// <summary>
        /// Builds the right-hand side of a WHERE condition. An array or JArray becomes " IN (...)",
        /// a string is quoted with its single quotes doubled, an empty ToString() gives " IS NULL",
        /// and anything else gives " = value". Example: {1, 2} gives " IN (1,2)", and "a'b" gives "
        /// = 'a''b'". A null value throws NullReferenceException.
        /// </summary>
        public static string CrieCondicaoClausulaWhere(object valores)
        {
            var tipoDoParametro = valores.GetType();
            if (tipoDoParametro.IsArray || valores is JArray)
            {
                var stringBuilder = new StringBuilder();

                foreach (var item in (IEnumerable)valores)
                {
                    var valor = item is JValue ? ((JValue)item).Value : item;
                    stringBuilder.Append(",");
                    stringBuilder.Append(valor is string ? "'" + ((string)valor).Replace("'", "''") + "'" : valor);
                }

                // Drops the leading comma. An empty array makes Remove throw
                // ArgumentOutOfRangeException.
                stringBuilder.Remove(0, 1);

                return String.Format(" IN ({0})", stringBuilder);
            }

            if (string.IsNullOrEmpty(valores.ToString()))
                return " IS NULL";

            return valores is string ? String.Format(" = '{0}'", ((string)valores).Replace("'", "''")) : String.Format(" = {0}", valores);
        }

        /// <summary>
        /// Cria uma condição IN.
        /// </summary>
        /// <typeparam name="T">Tipo genérico do campo e remove da lista os valores utilizados.</typeparam>
        /// <param name="nomeColuna">Nome da coluna que será filtrada.</param>
        /// <param name="valores">Valores que serão filtrados.</param>
        public static string CrieCriterioIn<T>(string nomeColuna, List<T> valores)
        {
            StringBuilder stringBuilder = null;

            for (int i = valores.Count, quantidadeProcessada = 0; quantidadeProcessada < i; quantidadeProcessada += LIMITE_PARAMETROS)
            {
                var valoresFiltrados = new List<T>();

                if (i > quantidadeProcessada + LIMITE_PARAMETROS) // caso seja maior do que o possível filtrar por OUTROS vai separando.
                {
                    valoresFiltrados = valores.GetRange(0, LIMITE_PARAMETROS);
                    valores.RemoveRange(0, LIMITE_PARAMETROS);
                }
                else
                {
                    valoresFiltrados = valores;
                }

                var listaDeValores = string.Join(",", valoresFiltrados.ConvertAll(valor => FormateValorLiteral(valor)));

                if (stringBuilder != null)
                {
                    stringBuilder.AppendLine($" OR {nomeColuna} IN ({listaDeValores}) ");
                }
                else
                {
                    stringBuilder = new StringBuilder();
                    stringBuilder.AppendLine($" {nomeColuna} IN ({listaDeValores}) ");
                }
            }

            // An empty list never creates the builder, so this throws NullReferenceException.
            return stringBuilder.ToString();
        }

        private static string FormateValorLiteral(object valor)
        {
            return valor is string ? "'" + ((string)valor).Replace("'", "''") + "'" : Convert.ToString(valor);
        }

        /// <summary>
        /// Cria uma condição IN hibernate.
        /// </summary>
        /// <typeparam name="T">Tipo genérico do campo e remove da lista os valores utilizados.</typeparam>
        /// <param name="nomePropriedade">Nome da propriedade que será filtrada.</param>
        /// <param name="valores">Valores que serão filtrados.</param>
        public static AbstractCriterion CrieCriterioInHibernate<T>(string nomePropriedade, List<T> valores)
        {
            AbstractCriterion abstractCriterion = null;

            for (int i = valores.Count, quantidadeProcessada = 0; quantidadeProcessada < i; quantidadeProcessada += LIMITE_PARAMETROS)
            {
                var valoresFiltrados = new List<T>();

                if (i > quantidadeProcessada + LIMITE_PARAMETROS) // caso seja maior do que o possível filtrar por OUTROS vai separando.
                {
                    valoresFiltrados = valores.GetRange(0, LIMITE_PARAMETROS);
                    valores.RemoveRange(0, LIMITE_PARAMETROS);
                }
                else
                {
                    valoresFiltrados = valores;
                }

                if (abstractCriterion != null)
                {
                    abstractCriterion = Restrictions.Or(abstractCriterion, Restrictions.In(nomePropriedade, valoresFiltrados));
                }
                else
                {
                    abstractCriterion = Restrictions.In(nomePropriedade, valoresFiltrados);
                }
            }

            return abstractCriterion;
        }
    }
}
