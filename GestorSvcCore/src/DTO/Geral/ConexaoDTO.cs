/*
 * Maps rows of the conexao table, adding the descricao and nomedb columns to whatever ModeloBase
 * supplies.
 */
using Gestor.Models.Core;
using System.ComponentModel.DataAnnotations.Schema;

namespace GestorSvcCore.DTO.Geral
{
    [Table("conexao")]
    public class ConexaoDTO : ModeloBase
    {
        [Column("descricao")]
        public string Descricao { get; set; }
        [Column("nomedb")]
        public string NomeDB { get; set; }
    }
}
