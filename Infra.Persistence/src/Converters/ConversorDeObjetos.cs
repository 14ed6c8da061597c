using System;

namespace Infra.Converters
{
    public static class ConversorDeObjetos
    {
        /// <summary>
        /// Converte um valor lido do banco para T: null ou DBNull dão default(T); um Nullable&lt;X&gt;
        /// recebe o valor convertido para X.
        /// </summary>
        public static T ConvertaPara<T>(object valor)
        {
            if (valor == null || valor is DBNull)
                return default(T);

            var tipo = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T) Convert.ChangeType(valor, tipo);
        }
    }
}
