/*
 * Minimal person record holding a numeric id and a Usuario string.
 */
namespace GestorSvcCore.DTO.Pessoa
{
    public class Pessoa
    {
        public int Id { get; set; }

        public string Usuario { get; set; }
    }
}
