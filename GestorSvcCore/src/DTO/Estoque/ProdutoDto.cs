/*
 * Flat product record with barcode, decimal stock and sale value, plus the id and description of
 * its group.
 */
namespace GestorSvcCore.DTO.Estoque
{
    public class ProdutoDto
    {
        public int Id { get; set; }
        public string CodigoBarra { get; set; }
        public string Descricao { get; set; }
        public decimal Estoque { get; set; }
        public decimal ValorVenda { get; set; }
        public int GrupoId { get; set; }
        public string GrupoDesc { get; set; }
    }
}
