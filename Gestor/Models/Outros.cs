/*
 * Models for people, products, units, print profiles and payment titles, each bound to its table
 * by [Table] and to its columns by [Column], which ConexaoExt uses to build reads and writes.
 */
using Gestor.Models.Core;
using System.ComponentModel.DataAnnotations.Schema;

namespace Gestor.Models.Pessoas
{
    [Table("pessoa")]
    public class Pessoa : ModeloBase
    {
        [Column("razao_social")]
        public string RazaoSocial { get; set; }
        /// <summary>
        /// Login name; AppInfo.Usuario holds one Pessoa per request flow.
        /// </summary>
        [Column("usuario")]
        public string Usuario { get; set; }
    }
}

namespace Gestor.Models.Estoque
{
    [Table("produto")]
    public class Produto : ModeloBase
    {
        [Column("descricao")]
        public string Descricao { get; set; }
        [Column("unidade_id")]
        public int UnidadeId { get; set; }
        [Column("valor_venda")]
        public decimal ValorVenda { get; set; }
        /// <summary>
        /// AdaptarDB creates bool columns as TINYINT(1) NOT NULL DEFAULT 0.
        /// </summary>
        [Column("promocao")]
        public bool IsPromocao { get; set; }
        [Column("atacado_quantidade")]
        public decimal AtacadoQuantidade { get; set; }
    }

    /// <summary>
    /// Only the inherited Id is mapped, so reads and saves of this type touch just the id column.
    /// </summary>
    [Table("unidade")]
    public class Unidade : ModeloBase
    {
    }

    [Table("produto_perfil_impressao")]
    public class ProdutoPerfilImpressao : ModeloBase
    {
        [Column("produto_id")]
        public int ProdutoId { get; set; }
        [Column("perfil_impressao_id")]
        public int PerfilImpressaoId { get; set; }
    }
}

namespace Gestor.Models.Financeiro
{
    [Table("titulo")]
    public class Titulo : ModeloBase
    {
        [Column("descricao")]
        public string Descricao { get; set; }
        [Column("tipo_titulo")]
        public string TipoTitulo { get; set; }
    }
}
