using System.IO;

namespace Gestor.Properties
{
    /// <summary>
    /// Imagens do Gestor (SVG); o logotipo é um marcador em branco.
    /// </summary>
    public static class Resources
    {
        public static byte[] Logo_Cybevia_01 => Ler("Logo_Cybevia_01.svg");

        private static byte[] Ler(string nome)
        {
            using (var recurso = typeof(Resources).Assembly.GetManifestResourceStream("Gestor.Properties." + nome))
            using (var memoria = new MemoryStream())
            {
                recurso.CopyTo(memoria);
                return memoria.ToArray();
            }
        }
    }
}
