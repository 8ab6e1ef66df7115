/*
 * Id and description pair for one Titulo record.
 */
namespace GestorSvcCore.DTO.Financeiro
{
    public class TituloDto
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
    }
}
