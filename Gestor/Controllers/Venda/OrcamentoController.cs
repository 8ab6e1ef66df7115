/*
 * Keeps a sale order's stored totals in step with its items, records its payments and prints
 * kitchen slips. InserirItem and ImprimirItensProducao use the connection they are given, or the
 * per-flow one from Conexao.GetConexao() when given null. RegistrarPagamento goes through
 * Executar. Item totals are recomputed from the database after each insert, not added up in
 * memory.
 */
using Dapper;
using Gestor.Controllers.Core;
using Gestor.Models.Financeiro;
using Gestor.Models.Venda;
using Impressao;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Gestor.Controllers.Venda
{
    public class OrcamentoController : CRUDController
    {
        /// <summary>
        /// Grava o item no orçamento (gravando antes o orçamento ainda sem Id) e atualiza os totais do
        /// orçamento com a soma dos itens não cancelados. Sem conexão usa Conexao.GetConexao().
        /// </summary>
        public void InserirItem(Orcamento orcamento, OrcamentoItem item, IDbTransaction trans, IDbConnection conn)
        {
            conn = conn ?? Conexao.GetConexao();

            // A new order is saved first so that its Id exists before the item refers to it.
            if (orcamento.Id == 0)
                conn.Salvar(orcamento, true, trans, true);

            item.OrcamentoId = orcamento.Id;
            // For example, unit price 10, quantity 3 and discount 5 give gross 30 and net 25.
            item.ValorBruto = item.ValorUnitario * item.Quantidade;
            item.ValorLiquido = item.ValorBruto - item.ValorDesconto;

            conn.Salvar(item, true, trans, true);

            // The sum is read inside the same transaction, so it includes the item just saved and
            // leaves out cancelled items.
            var totais = conn.QueryFirst<(decimal Bruto, decimal Liquido)>(
                "SELECT COALESCE(SUM(valor_bruto), 0), COALESCE(SUM(valor_liquido), 0) FROM orcamento_item WHERE orcamento_id = @Id AND cancelado = 0",
                new { orcamento.Id }, trans);

            orcamento.ValorBruto = totais.Bruto;
            // For example, item net 25, order discount 2 and surcharge 1 give 24.
            orcamento.ValorLiquido = totais.Liquido - orcamento.ValorDesconto + orcamento.ValorAcrescimo;

            conn.Salvar(orcamento, true, trans, false);
        }

        /// <summary>
        /// Registra o pagamento no orçamento, com a descrição do título.
        /// </summary>
        public void RegistrarPagamento(Orcamento orcamento, OrcamentoPagamento pagamento, IDbTransaction trans)
        {
            Executar(c =>
            {
                pagamento.OrcamentoId = orcamento.Id;
                // If no title is found for the id, the description stays null and the payment is
                // still saved.
                pagamento.TituloDesc = c.Get<Titulo>(pagamento.TituloId, trans)?.Descricao;

                c.Salvar(pagamento, true, trans, true);
                return pagamento;
            }, trans);
        }

        /// <summary>
        /// Imprime uma via de produção por perfil de impressão dos itens e marca os itens impressos.
        /// </summary>
        public void ImprimirItensProducao(Orcamento orcamento, List<OrcamentoItem> itens, IDbConnection conn)
        {
            conn = conn ?? Conexao.GetConexao();

            // An item with several profiles is printed on each of their slips.
            foreach (var perfil in itens.SelectMany(i => i.ListaPerfilImpressaoId).Distinct())
            {
                var via = new StringBuilder().AppendLine($"{orcamento.TipoPedido} {orcamento.NumeroMesa}");

                foreach (var item in itens.Where(i => i.ListaPerfilImpressaoId.Contains(perfil)))
                {
                    via.AppendLine($"{item.Quantidade:0.###} x {item.Descricao}");

                    if (!string.IsNullOrEmpty(item.Observacao))
                        via.AppendLine($"   Obs.: {item.Observacao}");
                }

                Impressora.Imprimir($"Producao_{perfil}", via.ToString());
            }

            // Items with no profile are never printed or marked.
            var impressos = itens.Where(i => i.ListaPerfilImpressaoId.Count > 0).ToList();

            if (impressos.Count == 0)
                return;

            impressos.ForEach(i => i.Impresso = true);
            // This runs only after every slip has printed without throwing, and it is outside any
            // transaction.
            conn.Execute("UPDATE orcamento_item SET impresso = 1 WHERE id IN @ids", new { ids = impressos.Select(i => i.Id).ToList() });
        }
    }
}
