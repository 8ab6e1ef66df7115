/*
 * Sale order models: Orcamento is the header with table or counter data, totals and status, and
 * OrcamentoItem and OrcamentoPagamento point to it through orcamento_id. Items and payments also
 * keep descriptive text next to their keys. ListaPerfilImpressaoId on the item has no [Column], so
 * ConexaoExt neither reads nor writes it.
 */
using Gestor.Enums;
using Gestor.Enums.Situacao;
using Gestor.Models.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Gestor.Models.Venda
{
    [Table("orcamento")]
    public class Orcamento : ModeloBase
    {
        [Column("empresa_id")]
        public int EmpresaId { get; set; }
        /// <summary>
        /// Stored as the member name: "Balcao", "Mesa" or "Comanda".
        /// </summary>
        [Column("tipo_pedido")]
        public TipoPedidoOrcamentoEnum TipoPedido { get; set; }
        [Column("numero_mesa")]
        public string NumeroMesa { get; set; }
        /// <summary>
        /// Situacao and SituacaoBloqueio are saved as text too, so "Aberto"/"Faturado" and
        /// "Nenhum"/"Fechamento" are the stored values.
        /// </summary>
        [Column("situacao")]
        public SituacaoOrcamentoEnum Situacao { get; set; }
        [Column("situacao_bloqueio")]
        public SituacaoBloqueioMesaEnum SituacaoBloqueio { get; set; }
        [Column("vendedor_id")]
        public int VendedorId { get; set; }
        /// <summary>
        /// Nullable, so an order without a closing user can carry SQL NULL here, while the plain
        /// int VendedorId is written as 0 when unset.
        /// </summary>
        [Column("usuario_fechamento_id")]
        public int? UsuarioFechamentoId { get; set; }
        [Column("cliente_nome")]
        public string ClienteNome { get; set; }
        [Column("observacoes")]
        public string Observacoes { get; set; }
        [Column("valor_bruto")]
        public decimal ValorBruto { get; set; }
        [Column("valor_desconto")]
        public decimal ValorDesconto { get; set; }
        [Column("valor_acrescimo")]
        public decimal ValorAcrescimo { get; set; }
        [Column("valor_liquido")]
        public decimal ValorLiquido { get; set; }
    }

    [Table("orcamento_item")]
    public class OrcamentoItem : ModeloBase
    {
        /// <summary>
        /// Key of the parent orcamento row.
        /// </summary>
        [Column("orcamento_id")]
        public int OrcamentoId { get; set; }
        [Column("produto_id")]
        public int ProdutoId { get; set; }
        [Column("unidade_id")]
        public int UnidadeId { get; set; }
        [Column("descricao")]
        public string Descricao { get; set; }
        [Column("tipo_preco")]
        public string TipoPreco { get; set; }
        /// <summary>
        /// AdaptarDB creates decimal columns as DECIMAL(15,4), so quantities and values keep up to
        /// four decimal places.
        /// </summary>
        [Column("quantidade")]
        public decimal Quantidade { get; set; }
        [Column("valor_unitario")]
        public decimal ValorUnitario { get; set; }
        [Column("valor_bruto")]
        public decimal ValorBruto { get; set; }
        [Column("valor_desconto")]
        public decimal ValorDesconto { get; set; }
        [Column("valor_liquido")]
        public decimal ValorLiquido { get; set; }
        [Column("data")]
        public DateTime Data { get; set; }
        [Column("hora")]
        public string Hora { get; set; }
        [Column("funcionario_id")]
        public int FuncionarioId { get; set; }
        [Column("funcionario_nome")]
        public string FuncionarioNome { get; set; }
        [Column("observacao")]
        public string Observacao { get; set; }
        /// <summary>
        /// Created as TINYINT(1) NOT NULL DEFAULT 0, so a row inserted without these columns starts
        /// as not printed and not canceled.
        /// </summary>
        [Column("impresso")]
        public bool Impresso { get; set; }
        [Column("cancelado")]
        public bool Cancelado { get; set; }

        /// <summary>
        /// Perfis de impressão (produção) do produto; não é gravado.
        /// </summary>
        public List<int> ListaPerfilImpressaoId { get; set; } = new List<int>();
    }

    [Table("orcamento_pagamento")]
    public class OrcamentoPagamento : ModeloBase
    {
        [Column("orcamento_id")]
        public int OrcamentoId { get; set; }
        [Column("titulo_id")]
        public int TituloId { get; set; }
        /// <summary>
        /// Kept in the payment row next to TituloId, alongside the descricao and tipo_titulo
        /// columns of Titulo.
        /// </summary>
        [Column("titulo_descricao")]
        public string TituloDesc { get; set; }
        [Column("titulo_tipo")]
        public string TituloTipo { get; set; }
        [Column("funcionario_id")]
        public int FuncionarioId { get; set; }
        [Column("valor_informado")]
        public decimal ValorInformado { get; set; }
        [Column("valor_pago")]
        public decimal ValorPago { get; set; }
    }
}
