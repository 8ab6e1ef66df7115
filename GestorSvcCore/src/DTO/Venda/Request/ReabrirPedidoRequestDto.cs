/*
 * Gives the order type for a request to reopen an order.
 */
namespace GestorSvcCore.DTO.Venda.Request
{
    public class ReabrirPedidoRequestDto
    {
        public string TipoPedido { get; set; }
    }
}
