/*
 * Id and description pair for one payment plan.
 */
namespace GestorSvcCore.DTO.Financeiro
{
    public class PlanoPagamentoDto
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
    }
}
