/*
 * Carries a single text filter for listing orders.
 */
namespace GestorSvcCore.DTO.Venda.Request
{
    public class ListarOrcamentoRequestDto
    {
        public string Filtro { get; set; }
    }
}
