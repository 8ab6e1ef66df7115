/*
 * Keeps report layouts in the relatorio table, one row per module: SistemaController copies the
 * layouts embedded in the assembly into the table, and RelatorioController reads one back by
 * module and hands it to Impressora with the report parameters.
 */
using Gestor.Classes;
using Gestor.Controllers.Core;
using Gestor.Models.Sistema;
using Impressao;
using System;
using System.IO;
using System.Linq;

namespace Gestor.Controllers.Sistema
{
    public class SistemaController : CRUDController
    {
        private const string PREFIXO_RELATORIOS = "Gestor.Relatorios.";

        /// <summary>
        /// Grava no banco de dados os relatórios que acompanham o Gestor (um por módulo).
        /// </summary>
        public void RegistrarRelatorios()
        {
            var assembly = typeof(SistemaController).Assembly;

            foreach (var recurso in assembly.GetManifestResourceNames().Where(r => r.StartsWith(PREFIXO_RELATORIOS)))
            {
                // Module is the resource name without the prefix and its last extension:
                // "Gestor.Relatorios.Venda.xml" gives "Venda".
                var modulo = Path.GetFileNameWithoutExtension(recurso.Substring(PREFIXO_RELATORIOS.Length));

                // Reusing the stored row keeps its Id, so Salvar updates it; a module seen for the
                // first time has Id 0 and is inserted.
                var relatorio = Get<Relatorio>("modulo = @modulo", new { modulo }) ?? new Relatorio { Modulo = modulo };

                using (var leitor = new StreamReader(assembly.GetManifestResourceStream(recurso)))
                    relatorio.Layout = leitor.ReadToEnd();

                Salvar(relatorio, null, false);
            }
        }
    }

    public class RelatorioController : CRUDController
    {
        /// <summary>
        /// Envia o relatório registrado para o módulo, com os seus parâmetros, para a impressora.
        /// </summary>
        public void GerarRelatorioModulo(string modulo, GerarRelatorioArgs args)
        {
            var relatorio = Get<Relatorio>("modulo = @modulo", new { modulo });

            if (relatorio == null)
                throw new Exception($"Nenhum relatório registrado para o módulo '{modulo}'.");

            // Parameters become a dictionary keyed by Nome, so a repeated or null Nome makes
            // ToDictionary throw before anything is printed.
            Impressora.ImprimirRelatorio(modulo, relatorio.Layout, args.Parametros.ToDictionary(p => p.Nome, p => p.Valor));
        }
    }
}
