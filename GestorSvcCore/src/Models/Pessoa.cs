/*
 * Carries the id, user name and password of a person record.
 */
namespace GestorSvcCore.Models
{
    public class Pessoa
    {
        public int Id { get; set; }
        public string Usuario { get; set; }
        public string Senha { get; set; }

    }
}
