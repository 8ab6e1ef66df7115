using System.Collections.Generic;

namespace Gestor
{
    public static class Consts
    {
        /// <summary>
        /// Pastas (dentro de 'lib') onde ficam as DLLs usadas pelo serviço.
        /// </summary>
        public static List<string> GetPathDllCore()
        {
            return new List<string> { "core", "gestor" };
        }
    }
}
