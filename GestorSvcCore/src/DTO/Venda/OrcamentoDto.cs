/*
 * Summary of one order: gross, net, discount and surcharge amounts, table number, status and block
 * strings, order type, customer name and notes. UsuarioFechamentoId is nullable, so it can stay
 * null while no closing user is set.
 */
namespace GestorSvcCore.DTO.Venda
{
    public class OrcamentoDto
    {
        public int Id { get; set; }
        public decimal ValorBruto { get; set; }
        public decimal ValorLiquido { get; set; }
        public decimal ValorDesconto { get; set; }
        public decimal ValorAcrescimo { get; set; }
        public string NumeroMesa { get; set; }
        public string Situacao { get; set; }
        public string SituacaoBloqueio { get; set; }
        public string TipoPedido { get; set; }
        public string ClienteNome { get; set; }
        public string Observacoes { get; set; }
        public int? UsuarioFechamentoId { get; set; }
    }
}
