/*
 * Groups an order's commission, total, item list, payment list, payment plan id and Faturar flag;
 * both lists stay null unless they are assigned.
 */
using System.Collections.Generic;

namespace GestorSvcCore.DTO.Venda
{
    public class ComandaDto
    {
        public int PedidoId { get; set; }

        public decimal Comissao { get; set; }

        public decimal ValorTotal { get; set; }

        public List<OrcamentoItemDto> Items { get; set; }

        public List<OrcamentoPag> Pagamentos { get; set; }

        public int PlanoPagamentoId { get; set; }

        public bool Faturar { get; set; }
    }
}
