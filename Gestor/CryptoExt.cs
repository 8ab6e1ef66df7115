using System;
using System.Security.Cryptography;
using System.Text;

namespace Gestor
{
    public static class CryptoExt
    {
        private static readonly byte[] CHAVE = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("Gestor.CryptoExt"));

        /// <summary>
        /// Criptografa o texto (AES, chave fixa) e devolve em Base64; o mesmo texto sempre gera o
        /// mesmo resultado, que é o gravado em 'pessoa.senha_venda'.
        /// </summary>
        public static string Encrypt(string texto)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = CHAVE;
                aes.IV = new byte[16];

                var dados = Encoding.UTF8.GetBytes(texto ?? string.Empty);

                using (var cripto = aes.CreateEncryptor())
                    return Convert.ToBase64String(cripto.TransformFinalBlock(dados, 0, dados.Length));
            }
        }
    }
}
