/*
 * Copies public property values between objects of different types by matching property names
 * exactly, converting each value to the target property's type when it can. Convert<T> builds a
 * new T from any object, and Copy writes onto an existing destination.
 */
using System;
using System.Linq;
using Infra.Domain;
using System.ComponentModel;
namespace Infra.Application
{
    public static class ConvertService
    {
        public static T Convert<T>(this object entidade) where T : new()
        {

            var propsDestino = TypeDescriptor.GetProperties(typeof(T)).Cast<PropertyDescriptor>();
            var propsOrigem = TypeDescriptor.GetProperties(entidade).Cast<PropertyDescriptor>();
            var destino = new T();

            foreach (var p in propsOrigem)
            {
                // Source properties with no same-named counterpart in T are skipped.
                var prop = propsDestino.FirstOrDefault(pr => pr.Name == p.Name);
                if (prop == null) continue;
                try
                {
                    // ChangeType handles plain conversions such as int 5 into string "5". When it
                    // throws, as it does when the target is int?, the raw value is assigned
                    // instead, and any exception from that assignment escapes.
                    prop.SetValue(destino, System.Convert.ChangeType(p.GetValue(entidade), prop.PropertyType));
                }
                catch
                {
                    prop.SetValue(destino, p.GetValue(entidade));
                }

            }

            return destino;
        }


        /// <summary>
        /// Uses the same matching and fallback as Convert&lt;T&gt;, but reads property lists from
        /// the runtime types, so both arguments must be non-null.
        /// </summary>
        public static void Copy(object origem, object destino)
        {
            var propsOrigem = TypeDescriptor.GetProperties(origem.GetType()).Cast<PropertyDescriptor>();
            var propsDestino = TypeDescriptor.GetProperties(destino.GetType()).Cast<PropertyDescriptor>();

            foreach (var propriedade in propsOrigem)
            {
                var propriedadeDestino = propsDestino.FirstOrDefault(prop => prop.Name == propriedade.Name);
                if (propriedadeDestino == null) continue;
                try
                {
                    propriedadeDestino.SetValue(destino,
                                                System.Convert.ChangeType(propriedade.GetValue(origem),
                                                                   propriedadeDestino.PropertyType));
                }
                catch
                {
                    propriedadeDestino.SetValue(destino, propriedade.GetValue(origem));
                }
            }
        }
    }
}
