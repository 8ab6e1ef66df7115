/*
 * Maps each row of the "conexao" table to an object carrying a description and database name, plus
 * whatever ModeloBase adds.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Gestor.Models.Core;


namespace GestorSvcDaemon.Modelos
{
    [Table("conexao")]
    public class ConexaoDTO : ModeloBase
    {
        [Column("descricao")]
        public string Descricao { get; set; }

        /// <summary>
        /// The property name differs from the column, so the attribute pins it to "nomedb".
        /// </summary>
        [Column("nomedb")]
        public string NomeDB { get; set; }
    }
}
