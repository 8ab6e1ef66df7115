/*
 * Items to confirm for an order, with the table number as an int and the order type as a string.
 */
using System.Collections.Generic;

namespace GestorSvcCore.DTO.Venda.Request
{
    public class ConfirmarPedidoRequestDto
    {
        public List<OrcamentoItemDto> Items { get; set; }
        public int NumeroMesa { get; set; }
        public string TipoPedido { get; set; }
    }
}
