/*
 * Criteria for listing products: a nullable group id and a text filter.
 */
namespace GestorSvcCore.DTO.Estoque.Request
{
    public class ListarProdutosRequestDto
    {
        public int? GrupoId { get; set; }

        public string Filtro { get; set; }
    }
}
