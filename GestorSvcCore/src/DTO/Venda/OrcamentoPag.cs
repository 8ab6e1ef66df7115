/*
 * One payment entry: the titulo id, its description and the amount paid.
 */
namespace GestorSvcCore.DTO.Venda
{
    public class OrcamentoPag
    {
        public string TituloDesc { get; set; }
        public int TituloId { get; set; }
        public decimal ValorPago { get; set; }
    }
}
