using System.ComponentModel.DataAnnotations.Schema;

namespace Gestor.Models.Core
{
    /// <summary>
    /// Base dos modelos do Gestor: a chave 'id' de cada tabela.
    /// </summary>
    public abstract class ModeloBase
    {
        [Column("id")]
        public int Id { get; set; }
    }
}
