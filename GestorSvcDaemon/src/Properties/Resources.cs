/*
 * Gives the daemon's SVG icons as byte arrays, each property calling Ler to copy its embedded
 * resource out of the assembly again on every access.
 */
using System.IO;

namespace GestorSvcDaemon.Properties
{
    /// <summary>
    /// Ícones do daemon (SVG); marcadores em branco.
    /// </summary>
    internal static class Resources
    {
        internal static byte[] actions_addcircled => Ler("actions_addcircled.svg");

        internal static byte[] actions_removecircled => Ler("actions_removecircled.svg");

        private static byte[] Ler(string nome)
        {
            // A name with no matching embedded resource gives a null stream, and CopyTo then
            // throws.
            using (var recurso = typeof(Resources).Assembly.GetManifestResourceStream("GestorSvcDaemon.src.Properties." + nome))
            using (var memoria = new MemoryStream())
            {
                recurso.CopyTo(memoria);
                return memoria.ToArray();
            }
        }
    }
}
