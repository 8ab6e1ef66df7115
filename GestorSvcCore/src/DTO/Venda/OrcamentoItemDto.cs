/*
 * One order line with a product id, a decimal quantity that allows fractions, a note, a
 * description and a net value.
 */
namespace GestorSvcCore.DTO.Venda
{
    public class OrcamentoItemDto
    {
        public int Id { get; set; }
        public int ProdutoId { get; set; }
        public decimal Quantidade { get; set; }
        public string Observacao { get; set; }
        public string Descricao { get; set; }
        public decimal ValorLiquido { get; set; }
    }
}
