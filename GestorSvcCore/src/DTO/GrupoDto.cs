/*
 * Product group row; GrupoController selects exactly these three columns into it.
 */
namespace GestorSvcCore.DTO
{
    public class GrupoDto
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        public bool Inativo { get; set; }
    }
}
