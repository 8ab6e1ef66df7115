/*
 * Options for a closing request: whether to include the service charge, and the order type.
 */
namespace GestorSvcCore.DTO.Venda.Request
{
    public class SolicitarFechamentoRequestDto
    {
        public bool IncluirTaxaServico { get; set; }
        public string TipoPedido { get; set; }
    }
}
