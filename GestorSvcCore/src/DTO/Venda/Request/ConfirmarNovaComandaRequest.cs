/*
 * String fields for opening a new comanda: its number, the customer and a note.
 */
namespace GestorSvcCore.DTO.Venda.Request
{
    public class ConfirmarNovaComandaRequest
    {
        public string Numero { get; set; }
        public string Cliente { get; set; }
        public string Observacao { get; set; }
    }
}
