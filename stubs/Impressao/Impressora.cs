// STAND-IN: impressora e gerador de relatórios (um dispositivo, não disponível aqui).
// Cada impressão vira um arquivo de texto na pasta de spool (GESTOR_SPOOL ou <pasta do programa>/Spool).
using System;
using System.Collections.Generic;
using System.IO;

namespace Impressao
{
    public static class Impressora
    {
        public static string PastaSpool =>
            Environment.GetEnvironmentVariable("GESTOR_SPOOL") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Spool");

        public static string Imprimir(string documento, string conteudo)
        {
            Directory.CreateDirectory(PastaSpool);

            var arquivo = Path.Combine(PastaSpool, $"{DateTime.Now:yyyyMMdd_HHmmss_fff}_{documento}_{Guid.NewGuid():N}.txt");
            File.WriteAllText(arquivo, conteudo);

            return arquivo;
        }

        /// <summary>
        /// Preenche os campos {nome} do layout com os parâmetros e imprime.
        /// </summary>
        public static string ImprimirRelatorio(string nome, string layout, IDictionary<string, object> parametros)
        {
            foreach (var parametro in parametros)
                layout = layout.Replace("{" + parametro.Key + "}", Convert.ToString(parametro.Value));

            return Imprimir(nome, layout);
        }
    }
}
