/*
 * Turns raw values, such as INI text or configuration rows, into a type known only at run time.
 */
using System;
using System.Globalization;

namespace Gestor
{
    public static class ConvertExt
    {
        /// <summary>
        /// Converte o valor para o tipo informado; nulo ou vazio resulta no valor padrão do tipo.
        /// </summary>
        public static object CheckAndConvert(object valor, Type tipo)
        {
            var destino = Nullable.GetUnderlyingType(tipo) ?? tipo;
            // Nullable and reference types default to null, other value types to zero: an empty
            // string for bool gives false.
            var padrao = destino != tipo || !tipo.IsValueType ? null : Activator.CreateInstance(tipo);

            if (valor == null || valor is DBNull || (valor is string s && string.IsNullOrWhiteSpace(s)))
                return padrao;

            if (destino.IsInstanceOfType(valor))
                return valor;

            var texto = Convert.ToString(valor, CultureInfo.InvariantCulture).Trim();

            if (destino.IsEnum)
                return Enum.Parse(destino, texto, true);

            // Numeric text works for bool: "0" is false, "5" true; "true" falls through to
            // ChangeType.
            if (destino == typeof(bool) && int.TryParse(texto, out var numero))
                return numero != 0;

            if (destino == typeof(decimal) || destino == typeof(double) || destino == typeof(float))
                texto = texto.Replace(',', '.');

            return Convert.ChangeType(texto, destino, CultureInfo.InvariantCulture);
        }
    }
}
