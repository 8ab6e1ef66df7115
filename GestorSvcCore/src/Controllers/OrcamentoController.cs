/*
 * Exposes HTTP endpoints, behind bearer-token authorization, for open orders of type Mesa (table)
 * and Comanda (tab). The endpoints list and read orders with their items and payments, create and
 * name tabs, add items, set or clear the closing lock, and register a paid tab in one call. Each
 * action opens its own MySqlConnection from the injected configuration. Some actions query that
 * connection directly with Dapper-style extensions; others hand it to the Gestor legacy
 * controllers, which read process-wide state held in Gestor.Conexao and Gestor.AppInfo.Usuario,
 * and those actions reset that state to null in finally blocks. Table numbers are stored
 * zero-padded to three digits and tab numbers unpadded, so the lookups build the number in the
 * matching form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using MySql.Data.MySqlClient;
using Gestor;
using Dapper;
using GestorSvcCore.DTO.Venda;

namespace GestorSvcCore.Controllers
{
    /// <summary>
    /// Every action carries its own absolute route, such as "pedidos" or "comandas/{nMesa}", and
    /// every call needs a Bearer token. GetConnection and SetUsuarioGestor are reached through this
    /// rather than defined in this class.
    /// </summary>
    [ApiController]
    [Authorize(AuthenticationSchemes = "Bearer")]
    public class OrcamentoController : APIController
    {
        /// <summary>
        /// The configuration is read by GetConnection on every request and is the only per-instance
        /// state. The Gestor types used further down keep static state that all requests share.
        /// </summary>
        private Microsoft.Extensions.Configuration.IConfiguration _configuration;
        public OrcamentoController(Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Lists every open table order (tipo_pedido 'Mesa', situacao 'Aberto') with its totals and
        /// lock state. The column aliases map the snake_case columns onto OrcamentoDto properties.
        /// The query takes no parameters, so nothing in the bound input changes the result.
        /// </summary>
        [HttpGet("pedidos")]
        public IEnumerable<OrcamentoDto> Index([FromQuery] DTO.Venda.Request.ListarOrcamentoRequestDto input)
        {
            using (MySqlConnection conn = this.GetConnection(_configuration))
            {
                string sql = @"SELECT orc.id, orc.valor_bruto AS ValorBruto, orc.valor_liquido AS ValorLiquido,
                                orc.valor_desconto AS ValorDesconto, orc.valor_acrescimo AS ValorAcrescimo,
                                orc.numero_mesa AS NumeroMesa, orc.situacao, orc.tipo_pedido AS TipoPedido,
                                orc.situacao_bloqueio AS SituacaoBloqueio
                                FROM orcamento orc
                                WHERE orc.tipo_pedido IN('Mesa')
                                AND orc.situacao = 'Aberto'";

                // Dapper opens a closed connection for the call and closes it again. Query buffers
                // its rows by default, so the list is complete before the using block disposes the
                // connection.
                return conn.Query<OrcamentoDto>(sql);
            }
        }

        /// <summary>
        /// Works like Index, but lists open tabs. It also returns the customer name and the notes
        /// that ConfirmarNovaComanda writes.
        /// </summary>
        [HttpGet("comandas")]
        public IEnumerable<OrcamentoDto> ListaComandas([FromQuery] DTO.Venda.Request.ListarOrcamentoRequestDto input)
        {
            using (MySqlConnection conn = this.GetConnection(_configuration))
            {
                string sql = @"SELECT orc.id, orc.valor_bruto AS ValorBruto, orc.valor_liquido AS ValorLiquido,
                                orc.valor_desconto AS ValorDesconto, orc.valor_acrescimo AS ValorAcrescimo,
                                orc.numero_mesa AS NumeroMesa, orc.situacao, orc.tipo_pedido AS TipoPedido,
                                orc.situacao_bloqueio AS SituacaoBloqueio, orc.cliente_nome AS ClienteNome, orc.observacoes
                                FROM orcamento orc
                                WHERE orc.tipo_pedido IN('Comanda')
                                AND orc.situacao = 'Aberto'";

                return conn.Query<OrcamentoDto>(sql);
            }
        }

        [HttpPost("pedidos/ConfirmarNovaComanda")]
        public IActionResult ConfirmarNovaComanda(DTO.Venda.Request.ConfirmarNovaComandaRequest input)
        {
            using (MySqlConnection conn = this.GetConnection(_configuration))
            {
                conn.Open();
                // The transaction covers only the single save. Any exception, including a missing
                // tab, rolls it back, and the message comes back as a 400 response.
                MySqlTransaction trans = conn.BeginTransaction();
                try
                {
                    // Only an open tab matches, so a closed or invoiced tab with the same number
                    // is left alone. The number is not padded, which matches the way Comanda rows
                    // are stored.
                    var entidade = conn.Get<Gestor.Models.Venda.Orcamento>("tipo_pedido = 'Comanda' AND numero_mesa = @Numero AND situacao = 'Aberto'", input);
                    if (entidade == null)
                    {
                        throw new Exception("Comanda (" + input.Numero + ") não encontrada!");
                    }
                    entidade.ClienteNome = input.Cliente;
                    entidade.Observacoes = input.Observacao;
                    // Only the name and the note change on the loaded entity; the other header
                    // fields are written back with the values just read.
                    conn.Salvar(entidade, true, trans, true);

                    trans.Commit();

                    return new JsonResult(new { Id = entidade.Id });
                }
                catch (Exception e)
                {
                    trans.Rollback();
                    return BadRequest(new { error = e.Message });
                }
            }
        }

        /// <summary>
        /// Creates an empty tab for the authenticated user and returns its Id and number. The
        /// header is saved twice inside one transaction: the first save produces the generated Id,
        /// and the second stores that Id as the tab number.
        /// </summary>
        [HttpGet("pedidos/NovaComanda")]
        public IActionResult NovaComanda()
        {
            using (MySqlConnection conn = this.GetConnection(_configuration))
            {
                conn.Open();
                MySqlTransaction trans = conn.BeginTransaction();
                try
                {
                    // The seller is the Pessoa row whose usuario matches the NameIdentifier claim
                    // of the bearer token. If no such row exists, the request fails before
                    // anything is written.
                    var usuarioId = User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value;
                    var vendedor = conn.Get<Gestor.Models.Pessoas.Pessoa>("usuario = @usuario", new { usuario = usuarioId });
                    if (vendedor == null)
                    {
                        throw new Exception("Usuário não encontrado");
                    }

                    // The header is built first as Balcao with an empty number. The Id that
                    // becomes the tab number exists only after the first insert.
                    Gestor.Models.Venda.Orcamento entPedido = new Gestor.Models.Venda.Orcamento();
                    entPedido.EmpresaId = Gestor.AppInfo.Empresa.Id;
                    entPedido.TipoPedido = Gestor.Enums.TipoPedidoOrcamentoEnum.Balcao;
                    entPedido.NumeroMesa = string.Empty;
                    entPedido.Situacao = Gestor.Enums.Situacao.SituacaoOrcamentoEnum.Aberto;
                    entPedido.VendedorId = vendedor.Id;
                    conn.Salvar(entPedido, true, trans, true);

                    // Example: if the insert yields Id 57, the header becomes Comanda "57". That
                    // unpadded form is what DadosComanda and ConfirmarNovaComanda search for.
                    entPedido.NumeroMesa = entPedido.Id.ToString();
                    entPedido.TipoPedido = Gestor.Enums.TipoPedidoOrcamentoEnum.Comanda;
                    conn.Salvar(entPedido, false, trans, true);

                    // Both saves commit together. An exception in either one reaches the catch
                    // below, which rolls back both, so no Balcao placeholder row stays behind.
                    trans.Commit();

                    return new JsonResult(new { Id = entPedido.Id, Numero = entPedido.NumeroMesa });
                }
                catch (Exception e)
                {
                    trans.Rollback();
                    return BadRequest(new { error = e.Message });
                }
            }
        }

        /// <summary>
        /// Returns one open table order by its number, with its items that are not cancelled and
        /// all its payments. Zero or negative numbers are rejected before a connection is opened.
        /// </summary>
        [HttpGet("pedidos/{nMesa}")]
        public IActionResult DadosPedido(Int32 nMesa)
        {
            try
            {
                if (nMesa <= 0)
                {
                    throw new Exception("Informe o número da mesa/comanda.");
                }
                using (MySqlConnection conn = this.GetConnection(_configuration))
                {
                    // Tables are stored with at least three digits. For example, 7 becomes "007",
                    // while 1234 stays "1234" because PadLeft never truncates.
                    string numeroMesa = nMesa.ToString().PadLeft(3, '0');

                    var entPedido = conn.Get<Gestor.Models.Venda.Orcamento>("numero_mesa = @numeroMesa AND situacao = 'Aberto' AND tipo_pedido = 'Mesa'", new { numeroMesa = numeroMesa });

                    if (entPedido == null)
                    {
                        throw new Exception("Mesa/comanda '" + numeroMesa + "' não encontrada.");
                    }

                    // The loaded order supplies the @Id parameter. Rows with cancelado set are
                    // left out, and only the fields a client needs are copied into
                    // OrcamentoItemDto.
                    var items = conn.GetAll<Gestor.Models.Venda.OrcamentoItem>("orcamento_id = @Id AND cancelado = 0", entPedido).Select(x => new OrcamentoItemDto
                    {
                        Id = x.Id,
                        ProdutoId = x.ProdutoId,
                        Quantidade = x.Quantidade,
                        Observacao = x.Observacao,
                        Descricao = x.Descricao,
                        ValorLiquido = x.ValorLiquido
                    });

                    // Payments are not filtered, so every payment recorded on the order is
                    // returned with its title and amount.
                    var pagamentos = conn.GetAll<Gestor.Models.Venda.OrcamentoPagamento>("orcamento_id = @Id", entPedido)
                                            .Select(x => new OrcamentoPag
                                            {
                                                TituloId = x.TituloId,
                                                TituloDesc = x.TituloDesc,
                                                ValorPago = x.ValorPago
                                            });

                    // The response holds the order totals, the projected items and payments, and
                    // Situacao and SituacaoBloqueio as enum names produced by ToString.
                    return new JsonResult(new
                    {
                        Id = entPedido.Id,
                        NumeroMesa = entPedido.NumeroMesa,
                        ValorBruto = entPedido.ValorBruto,
                        ValorLiquido = entPedido.ValorLiquido,
                        Items = items,
                        Pagamentos = pagamentos,
                        Situacao = entPedido.Situacao.ToString(),
                        SituacaoBloqueio = entPedido.SituacaoBloqueio.ToString()
                    });
                }
            }
            catch (Exception e)
            {
                return BadRequest(new { error = e.Message });
            }
        }

        /// <summary>
        /// Returns the same response as DadosPedido, but for an open tab. The number is bound as
        /// the integer itself, with no padding, which matches tabs numbered from their Id.
        /// </summary>
        [HttpGet("comandas/{nMesa}")]
        public IActionResult DadosComanda(Int32 nMesa)
        {
            try
            {
                if (nMesa <= 0)
                {
                    throw new Exception("Informe o número da mesa/comanda.");
                }
                using (MySqlConnection conn = this.GetConnection(_configuration))
                {
                    // Unlike DadosPedido, this query does not build a padded string, because tab
                    // numbers are stored without leading zeros.
                    var entPedido = conn.Get<Gestor.Models.Venda.Orcamento>("numero_mesa = @numeroMesa AND situacao = 'Aberto' AND tipo_pedido = 'Comanda'", new { numeroMesa = nMesa });

                    if (entPedido == null)
                    {
                        throw new Exception(string.Format("Mesa/comanda '{0}' não encontrada.", nMesa));
                    }

                    var items = conn.GetAll<Gestor.Models.Venda.OrcamentoItem>("orcamento_id = @Id AND cancelado = 0", entPedido).Select(x => new OrcamentoItemDto
                    {
                        Id = x.Id,
                        ProdutoId = x.ProdutoId,
                        Quantidade = x.Quantidade,
                        Observacao = x.Observacao,
                        Descricao = x.Descricao,
                        ValorLiquido = x.ValorLiquido
                    });

                    var pagamentos = conn.GetAll<Gestor.Models.Venda.OrcamentoPagamento>("orcamento_id = @Id", entPedido)
                                            .Select(x => new OrcamentoPag
                                            {
                                                TituloId = x.TituloId,
                                                TituloDesc = x.TituloDesc,
                                                ValorPago = x.ValorPago
                                            });

                    return new JsonResult(new
                    {
                        Id = entPedido.Id,
                        NumeroMesa = entPedido.NumeroMesa,
                        ValorBruto = entPedido.ValorBruto,
                        ValorLiquido = entPedido.ValorLiquido,
                        Items = items,
                        Pagamentos = pagamentos,
                        Situacao = entPedido.Situacao.ToString(),
                        SituacaoBloqueio = entPedido.SituacaoBloqueio.ToString()
                    });
                }
            }
            catch (Exception e)
            {
                return BadRequest(new { error = e.Message });
            }
        }

        /// <summary>
        /// Marks an open table or tab as waiting for closing, records the closing user and
        /// generates the FechamentoMesa report. This path goes through the Gestor legacy
        /// controller, so the static connection and the request user are set first and cleared in
        /// the finally block. No explicit transaction is opened here.
        /// </summary>
        [HttpPost("pedidos/{nMesa}/fechar")]
        public IActionResult SolicitarFechamento(Int32 nMesa, DTO.Venda.Request.SolicitarFechamentoRequestDto dadosFechamento)
        {
            try
            {
                if (nMesa <= 0)
                {
                    throw new Exception("Informe o número da mesa/comanda.");
                }
                using (MySqlConnection conn = this.GetConnection(_configuration))
                {
                    try
                    {
                        string numeroMesa = nMesa.ToString();

                        // An empty type defaults to Mesa before the number is built, so table 5
                        // is searched as "005".
                        if (string.IsNullOrEmpty(dadosFechamento.TipoPedido))
                        {
                            dadosFechamento.TipoPedido = "Mesa";
                        }

                        // Only Mesa is padded. Comanda keeps the plain number, so table 5 is
                        // searched as "005" and tab 5 as "5".
                        if (dadosFechamento?.TipoPedido == "Mesa")
                        {
                            numeroMesa = nMesa.ToString().PadLeft(3, '0');
                        }

                        // Gestor.Conexao is static and shared by every request in the process. It
                        // holds this request's connection only until the finally block resets it.
                        Gestor.Conexao.SetConexao(conn);
                        SetUsuarioGestor(conn);

                        Gestor.Controllers.Venda.OrcamentoController orcamentoController = new Gestor.Controllers.Venda.OrcamentoController();
                        // The type is bound as a parameter, so a value other than 'Mesa' or
                        // 'Comanda' finds no row and ends in the not-found error.
                        Gestor.Models.Venda.Orcamento entPedido = orcamentoController.Get<Gestor.Models.Venda.Orcamento>("numero_mesa = @numeroMesa AND situacao = 'Aberto' AND tipo_pedido = @tipoPedido", new { numeroMesa = numeroMesa, tipoPedido = dadosFechamento.TipoPedido });
                        if (entPedido == null)
                        {
                            throw new Exception("Mesa/comanda '" + numeroMesa + "' não encontrada.");
                        }

                        // The lock is set on the in-memory entity first. Nothing is written until
                        // Salvar below, so the checks before it can still abort the change.
                        entPedido.SituacaoBloqueio = Gestor.Enums.Situacao.SituacaoBloqueioMesaEnum.Fechamento;

                        // The closing user comes from Gestor.AppInfo.Usuario, read after
                        // SetUsuarioGestor has run. If that value is null, the request throws
                        // before Salvar, so the lock is not stored.
                        if (Gestor.AppInfo.Usuario == null)
                        {
                            throw new Exception("Usuário não encontrado.");
                        }

                        entPedido.UsuarioFechamentoId = Gestor.AppInfo.Usuario.Id;

                        // The lock is saved before the report runs, so a report failure leaves the
                        // lock in place.
                        orcamentoController.Salvar(entPedido, null, true);

                        // Report errors are only logged. The request still returns success,
                        // because the lock is already stored.
                        try
                        {
                            //Imprimir fechamento
                            Gestor.Classes.ParamRel paramOrcamentoId = new Gestor.Classes.ParamRel()
                            {
                                Nome = "id",
                                Valor = entPedido.Id
                            };

                            List<Gestor.Classes.ParamRel> param = new List<Gestor.Classes.ParamRel>();
                            // The report receives two parameters: the order id, and an
                            // exibir_taxa_servico flag taken from the HabilitarControlePedido
                            // setting.
                            param.Add(new Gestor.Classes.ParamRel("exibir_taxa_servico", Gestor.AppInfo.Configuracao.HabilitarControlePedido));
                            param.Add(paramOrcamentoId);

                            Gestor.Controllers.Sistema.RelatorioController relatorioController = new Gestor.Controllers.Sistema.RelatorioController();
                            relatorioController.GerarRelatorioModulo("FechamentoMesa", new Gestor.Classes.GerarRelatorioArgs { Parametros = param });
                        }
                        catch (Exception e)
                        {
                            Servico.Log.Error(string.Format("Erro na impressão do pedido.\n{0}", e.Message));
                        }

                        // The response holds the stored totals and the new lock state. Unlike
                        // DadosPedido, it sends the enum value itself rather than its ToString
                        // name.
                        return new JsonResult(new
                        {
                            Id = entPedido.Id,
                            NumeroMesa = entPedido.NumeroMesa,
                            ValorBruto = entPedido.ValorBruto,
                            ValorLiquido = entPedido.ValorLiquido,
                            SituacaoBloqueio = Gestor.Enums.Situacao.SituacaoBloqueioMesaEnum.Fechamento
                        });
                    }
                    finally
                    {
                        // Both statics are reset even when the request fails, so the next request
                        // starts with no connection and no user left over from this one.
                        Gestor.Conexao.SetConexao(null);
                        Gestor.AppInfo.Usuario = null;
                    }
                }
            }
            catch (Exception e)
            {
                return BadRequest(new { error = e.Message });
            }
        }

        /// <summary>
        /// Reverses SolicitarFechamento: on the matching open order it sets the lock back to Nenhum
        /// and clears the closing user. TipoPedido gets no default here, so it must match the
        /// stored type exactly, and only "Mesa" pads the number.
        /// </summary>
        [HttpPost("pedidos/{nMesa}/reabrir")]
        public IActionResult SolicitarReabertura(Int32 nMesa, DTO.Venda.Request.ReabrirPedidoRequestDto input)
        {
            try
            {
                if (nMesa <= 0)
                {
                    throw new Exception("Informe o número da mesa/comanda.");
                }
                using (MySqlConnection conn = this.GetConnection(_configuration))
                {
                    try
                    {
                        string numeroMesa = nMesa.ToString();

                        if (input.TipoPedido == "Mesa")
                        {
                            numeroMesa = nMesa.ToString().PadLeft(3, '0');
                        }

                        // This path installs only the connection and neither sets nor clears
                        // Gestor.AppInfo.Usuario.
                        Gestor.Conexao.SetConexao(conn);

                        var orcamentoController = new Gestor.Controllers.Venda.OrcamentoController();
                        var entPedido = orcamentoController.Get<Gestor.Models.Venda.Orcamento>("numero_mesa = @numeroMesa AND situacao = 'Aberto' AND tipo_pedido = @tipoPedido", new { numeroMesa = numeroMesa, tipoPedido = input.TipoPedido });
                        if (entPedido == null)
                        {
                            throw new Exception("Mesa/comanda '" + numeroMesa + "' não encontrada.");
                        }

                        entPedido.SituacaoBloqueio = Gestor.Enums.Situacao.SituacaoBloqueioMesaEnum.Nenhum;
                        // default(int?) is null, so the closing user is removed rather than set to
                        // zero.
                        entPedido.UsuarioFechamentoId = default(int?);

                        // The change is saved through the legacy controller with no explicit
                        // transaction.
                        orcamentoController.Salvar(entPedido, null, true);

                        return new JsonResult(new
                        {
                            Id = entPedido.Id,
                            NumeroMesa = entPedido.NumeroMesa,
                            ValorBruto = entPedido.ValorBruto,
                            ValorLiquido = entPedido.ValorLiquido,
                            SituacaoBloqueio = Gestor.Enums.Situacao.SituacaoBloqueioMesaEnum.Nenhum
                        });
                    }
                    finally
                    {
                        Gestor.Conexao.SetConexao(null);
                    }
                }
            }
            catch (Exception e)
            {
                return BadRequest(new { error = e.Message });
            }
        }

        /// <summary>
        /// Adds items to an open table or tab, and starts a new order when none is open. It then
        /// sends the items to production printing. All item inserts share one transaction, and
        /// printing runs only after commit. The response returns the order totals and the request
        /// items, which now carry their new Ids.
        /// </summary>
        [HttpPost("pedidos/confirmar")]
        public IActionResult Confirmar(DTO.Venda.Request.ConfirmarPedidoRequestDto input)
        {
            try
            {
                // Both checks run before any connection is opened. A zero table number is rejected
                // here.
                if (input.Items == null || input.Items.Count == 0)
                {
                    throw new Exception("Nenhum item informado para confirmação do pedido.");
                }

                if (input.NumeroMesa == 0)
                {
                    throw new Exception("Número da mesa não informado.");
                }

                using (MySqlConnection conn = this.GetConnection(_configuration))
                {
                    conn.Open();
                    MySqlTransaction trans = conn.BeginTransaction();

                    try
                    {
                        // The seller comes from the NameIdentifier claim of the token and is
                        // stamped on a new order and on each item.
                        var usuarioId = User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value;
                        SetUsuarioGestor(conn);

                        var orcamentoController = new Gestor.Controllers.Venda.OrcamentoController();

                        var vendedor = conn.Get<Gestor.Models.Pessoas.Pessoa>("usuario = @usuario", new { usuario = usuarioId });
                        if (vendedor == null)
                        {
                            throw new Exception("Erro ao carregar funcionário com o usuário '" + usuarioId + "'.");
                        }

                        string numeroMesa = string.Empty;

                        // An empty type means Mesa. Table 5 is then searched and stored as "005",
                        // while tab 5 stays "5".
                        if (string.IsNullOrEmpty(input.TipoPedido))
                        {
                            input.TipoPedido = "Mesa";
                        }

                        if (input.TipoPedido == "Mesa")
                        {
                            numeroMesa = input.NumeroMesa.ToString().PadLeft(3, '0');
                        }
                        else
                        {
                            numeroMesa = input.NumeroMesa.ToString();
                        }

                        var entPedido = conn.Get<Gestor.Models.Venda.Orcamento>("numero_mesa = @numeroMesa AND situacao = 'Aberto' AND tipo_pedido = @tipoPedido", new { numeroMesa = numeroMesa, tipoPedido = input.TipoPedido });
                        // When no open order matches, a new header is built in memory with the
                        // number in its stored form. It is not saved here; it goes to InserirItem
                        // together with the first item and the transaction.
                        if (entPedido == null)
                        {
                            entPedido = new Gestor.Models.Venda.Orcamento();
                            entPedido.EmpresaId = Gestor.AppInfo.Empresa.Id;
                            entPedido.TipoPedido = Gestor.Enums.TipoPedidoOrcamentoEnum.Mesa;
                            entPedido.NumeroMesa = numeroMesa;
                            entPedido.Situacao = Gestor.Enums.Situacao.SituacaoOrcamentoEnum.Aberto;
                            entPedido.VendedorId = vendedor.Id;

                            // This overwrites the Mesa value set a few lines above. "Comanda"
                            // gives a tab, and any other type gives a table.
                            entPedido.TipoPedido = (input.TipoPedido == "Comanda" ? Gestor.Enums.TipoPedidoOrcamentoEnum.Comanda : Gestor.Enums.TipoPedidoOrcamentoEnum.Mesa);
                        }

                        if (entPedido.Situacao == Gestor.Enums.Situacao.SituacaoOrcamentoEnum.Faturado)
                        {
                            throw new Exception("A mesa já está faturada.");
                        }

                        // These caches are keyed by Id and live only for this request. Lines that
                        // repeat a product or unit reuse the record already loaded.
                        Dictionary<int, Gestor.Models.Estoque.Produto> cacheProdutos = new Dictionary<int, Gestor.Models.Estoque.Produto>();
                        Dictionary<int, Gestor.Models.Estoque.Unidade> cacheUnidade = new Dictionary<int, Gestor.Models.Estoque.Unidade>();

                        List<Gestor.Models.Venda.OrcamentoItem> listItensConfirmados = new List<Gestor.Models.Venda.OrcamentoItem>();
                        foreach (DTO.Venda.OrcamentoItemDto oItem in input.Items)
                        {
                            Gestor.Models.Estoque.Produto entProduto = null;
                            // A product that is missing, or that has UnidadeId 0, stops the whole
                            // request. The outer catch then rolls back every item already
                            // inserted.
                            if (cacheProdutos.ContainsKey(oItem.ProdutoId))
                            {
                                entProduto = cacheProdutos[oItem.ProdutoId];
                            }
                            else
                            {
                                entProduto = conn.Get<Gestor.Models.Estoque.Produto>(oItem.ProdutoId);
                                if (entProduto == null)
                                {
                                    throw new Exception(string.Format("O produto '{0}' não está cadastrado.", oItem.ProdutoId));
                                }
                                else if (entProduto.UnidadeId == 0)
                                {
                                    throw new Exception("O produto informado não tem unidade de venda definido.");
                                }
                                cacheProdutos.Add(entProduto.Id, entProduto);
                            }

                            // The unit is loaded only to check that it exists. The item takes its
                            // UnidadeId from the product.
                            Gestor.Models.Estoque.Unidade entUnidade = null;
                            if (cacheUnidade.ContainsKey(entProduto.UnidadeId))
                            {
                                entUnidade = cacheUnidade[entProduto.UnidadeId];
                            }
                            else
                            {
                                entUnidade = conn.Get<Gestor.Models.Estoque.Unidade>(entProduto.UnidadeId);
                                if (entUnidade == null)
                                {
                                    throw new Exception("A unidade informada no produto não está cadastrada no banco de dados.");
                                }
                                cacheUnidade.Add(entUnidade.Id, entUnidade);
                            }

                            var entOrcamentoItem = new Gestor.Models.Venda.OrcamentoItem();
                            entOrcamentoItem.ProdutoId = oItem.ProdutoId;
                            entOrcamentoItem.UnidadeId = entProduto.UnidadeId;

                            // Description and unit price come from the product record, not from
                            // the request. The request supplies only the product, quantity and
                            // note, and the discount starts at zero.
                            entOrcamentoItem.Descricao = entProduto.Descricao;
                            entOrcamentoItem.ValorUnitario = entProduto.ValorVenda;
                            entOrcamentoItem.ValorDesconto = 0;
                            entOrcamentoItem.Quantidade = oItem.Quantidade;
                            // Date and time come from the server clock. Hora is the short time
                            // string of the current culture.
                            entOrcamentoItem.Data = DateTime.Today;
                            entOrcamentoItem.Hora = DateTime.Now.ToShortTimeString();
                            entOrcamentoItem.FuncionarioId = vendedor.Id;
                            entOrcamentoItem.FuncionarioNome = vendedor.RazaoSocial;
                            entOrcamentoItem.Impresso = false;
                            entOrcamentoItem.Observacao = oItem.Observacao;

                            // Copies onto the item the ids of every print profile linked to the
                            // product. This query runs for each line, even when the product came
                            // from the cache.
                            foreach (Gestor.Models.Estoque.ProdutoPerfilImpressao iPerfilImpressao in conn.GetAll<Gestor.Models.Estoque.ProdutoPerfilImpressao>("produto_id = @produtoid", new { produtoid = oItem.ProdutoId }).ToList())
                            {
                                entOrcamentoItem.ListaPerfilImpressaoId.Add(iPerfilImpressao.PerfilImpressaoId);
                            }

                            // Sets the price type: "P" for a promotion product, "A" when the
                            // quantity reaches a positive wholesale threshold, and "V" otherwise.
                            // Example: with AtacadoQuantidade 10, a quantity of 12 gives "A",
                            // while a quantity of 9, or a threshold of 0, gives "V".
                            if (entProduto.IsPromocao)
                            {
                                entOrcamentoItem.TipoPreco = "P";
                            }
                            else
                            {
                                if (oItem.Quantidade >= entProduto.AtacadoQuantidade && entProduto.AtacadoQuantidade > 0)
                                {
                                    entOrcamentoItem.TipoPreco = "A";
                                }
                                else
                                {
                                    entOrcamentoItem.TipoPreco = "V";
                                }
                            }

                            // The item is inserted through the transaction. After the call its Id
                            // is written back into the request line, so the response returns it.
                            orcamentoController.InserirItem(entPedido, entOrcamentoItem, trans, conn);
                            listItensConfirmados.Add(entOrcamentoItem);

                            oItem.Id = entOrcamentoItem.Id;
                        }

                        // The commit comes before printing, so the items stay saved even if
                        // printing fails.
                        trans.Commit();

                        //Imprimir itens
                        try
                        {
                            orcamentoController.ImprimirItensProducao(entPedido, listItensConfirmados, conn);
                        }
                        catch (Exception eImpressao)
                        {
                            // A print failure is only logged, and the request still reports
                            // success.
                            Servico.Log.Error(string.Format("Erro na impressão do pedido.\n{0}", eImpressao.Message));
                        }

                        return new JsonResult(new
                        {
                            Id = entPedido.Id,
                            NumeroMesa = entPedido.NumeroMesa,
                            ValorBruto = entPedido.ValorBruto,
                            ValorLiquido = entPedido.ValorLiquido,
                            Items = input.Items
                        });
                    }
                    catch (Exception e)
                    {
                        // Rolls back every insert and rethrows with the same message. The outer
                        // catch then returns that message as a 400 response.
                        trans.Rollback();
                        throw new Exception(e.Message, e);
                    }
                    finally
                    {
                        // This action never sets Gestor.Conexao itself, but the finally block
                        // still resets it and the user to null.
                        Gestor.Conexao.SetConexao(null);
                        Gestor.AppInfo.Usuario = null;
                    }
                }
            }
            catch (Exception e)
            {
                return BadRequest(new { error = e.Message });
            }
        }

        /// <summary>
        /// Creates a tab in one call, with its payments and items, and can store it already as
        /// Faturado. Reads and saves go through the legacy controller inside one transaction,
        /// payments before items, and production printing follows the commit. At least one item and
        /// one payment are required.
        /// </summary>
        [HttpPost("pedidos/registrar")]
        public IActionResult RegistrarComanda(DTO.Venda.ComandaDto input)
        {
            try
            {
                if (input.Items == null || input.Items.Count == 0)
                {
                    throw new Exception("Nenhum item informado para confirmação do pedido.");
                }

                using (MySqlConnection conn = this.GetConnection(_configuration))
                {
                    conn.Open();
                    MySqlTransaction trans = conn.BeginTransaction();

                    try
                    {
                        var usuarioId = User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value;
                        // The static connection serves the legacy controller's lookups and the
                        // GetConexao call in the print-profile query below.
                        Gestor.Conexao.SetConexao(conn);
                        SetUsuarioGestor(conn);

                        var orcamentoController = new Gestor.Controllers.Venda.OrcamentoController();

                        var vendedor = orcamentoController.Get<Gestor.Models.Pessoas.Pessoa>("usuario = @usuario", new { usuario = usuarioId });
                        if (vendedor == null)
                        {
                            throw new Exception("Erro ao carregar funcionário com o usuário '" + usuarioId + "'.");
                        }

                        Gestor.Models.Venda.Orcamento entPedido = new Gestor.Models.Venda.Orcamento();
                        entPedido.EmpresaId = Gestor.AppInfo.Empresa.Id;
                        entPedido.TipoPedido = Gestor.Enums.TipoPedidoOrcamentoEnum.Comanda;
                        entPedido.Situacao = Gestor.Enums.Situacao.SituacaoOrcamentoEnum.Aberto;
                        entPedido.VendedorId = vendedor.Id;
                        // The tab number is the generated Id, as in NovaComanda, so two tabs never
                        // share it. It is set right after the header is saved below.
                        entPedido.NumeroMesa = string.Empty;
                        // When Faturar is set, the tab is stored directly as Faturado. The
                        // open-order lists and lookups in this controller then never show it,
                        // because they filter on 'Aberto'.
                        if (input.Faturar)
                        {
                            entPedido.Situacao = Gestor.Enums.Situacao.SituacaoOrcamentoEnum.Faturado;
                        }

                        orcamentoController.Salvar(entPedido, trans, false);
                        entPedido.NumeroMesa = entPedido.Id.ToString();
                        // The second save reuses the same transaction, so the number and the
                        // header are committed together with the payments and items.
                        orcamentoController.Salvar(entPedido, trans, false);

                        Dictionary<int, Gestor.Models.Estoque.Produto> cacheProdutos = new Dictionary<int, Gestor.Models.Estoque.Produto>();
                        Dictionary<int, Gestor.Models.Estoque.Unidade> cacheUnidade = new Dictionary<int, Gestor.Models.Estoque.Unidade>();
                        Dictionary<int, Gestor.Models.Financeiro.Titulo> cachePagamento = new Dictionary<int, Gestor.Models.Financeiro.Titulo>();
                        List<Gestor.Models.Venda.OrcamentoItem> listItensConfirmados = new List<Gestor.Models.Venda.OrcamentoItem>();

                        // The payment check runs only after the header has been saved inside the
                        // transaction.
                        if (input.Pagamentos == null || input.Pagamentos.Count == 0)
                        {
                            throw new Exception("Nenhum pagamento registrado.");
                        }
                        else
                        {
                            foreach (var pag in input.Pagamentos)
                            {
                                Gestor.Models.Financeiro.Titulo titulo = null;
                                // Titles are cached by Id, so payment lines that share a title
                                // load it only once.
                                if (cachePagamento.ContainsKey(pag.TituloId))
                                {
                                    titulo = cachePagamento[pag.TituloId];
                                }
                                else
                                {
                                    titulo = orcamentoController.Get<Gestor.Models.Financeiro.Titulo>(pag.TituloId);
                                    if (titulo == null)
                                    {
                                        throw new Exception("O título informado não está cadastrado.");
                                    }
                                    cachePagamento.Add(titulo.Id, titulo);
                                }

                                // ValorInformado and ValorPago both take the amount sent. The
                                // title supplies only its type, and OrcamentoId uses the Id
                                // produced by the saves above.
                                var pagamento = new Gestor.Models.Venda.OrcamentoPagamento
                                {
                                    TituloId = pag.TituloId,
                                    FuncionarioId = vendedor.Id,
                                    TituloTipo = titulo.TipoTitulo,
                                    ValorInformado = pag.ValorPago,
                                    ValorPago = pag.ValorPago,
                                    OrcamentoId = entPedido.Id
                                };
                                // Each payment is registered against the order inside the same
                                // transaction as the header.
                                orcamentoController.RegistrarPagamento(entPedido, pagamento, trans);
                            }
                        }

                        // Builds the items the same way as Confirmar, but the product and unit
                        // lookups go through the legacy controller.
                        foreach (DTO.Venda.OrcamentoItemDto oItem in input.Items)
                        {
                            Gestor.Models.Estoque.Produto entProduto = null;
                            if (cacheProdutos.ContainsKey(oItem.ProdutoId))
                            {
                                entProduto = cacheProdutos[oItem.ProdutoId];
                            }
                            else
                            {
                                entProduto = orcamentoController.Get<Gestor.Models.Estoque.Produto>(oItem.ProdutoId);
                                if (entProduto == null)
                                {
                                    throw new Exception(string.Format("O produto '{0}' não está cadastrado.", oItem.ProdutoId));
                                }
                                else if (entProduto.UnidadeId == 0)
                                {
                                    throw new Exception("O produto informado não tem unidade de venda definido.");
                                }
                                cacheProdutos.Add(entProduto.Id, entProduto);
                            }

                            Gestor.Models.Estoque.Unidade entUnidade = null;
                            if (cacheUnidade.ContainsKey(entProduto.UnidadeId))
                            {
                                entUnidade = cacheUnidade[entProduto.UnidadeId];
                            }
                            else
                            {
                                entUnidade = orcamentoController.Get<Gestor.Models.Estoque.Unidade>(entProduto.UnidadeId);
                                if (entUnidade == null)
                                {
                                    throw new Exception("A unidade informada no produto não está cadastrada no banco de dados.");
                                }
                                cacheUnidade.Add(entUnidade.Id, entUnidade);
                            }

                            var entOrcamentoItem = new Gestor.Models.Venda.OrcamentoItem();
                            entOrcamentoItem.ProdutoId = oItem.ProdutoId;
                            entOrcamentoItem.UnidadeId = entProduto.UnidadeId;

                            entOrcamentoItem.Descricao = entProduto.Descricao;
                            entOrcamentoItem.ValorUnitario = entProduto.ValorVenda;
                            entOrcamentoItem.ValorDesconto = 0;
                            entOrcamentoItem.Quantidade = oItem.Quantidade;
                            entOrcamentoItem.Data = DateTime.Today;
                            entOrcamentoItem.Hora = DateTime.Now.ToShortTimeString();
                            entOrcamentoItem.FuncionarioId = vendedor.Id;
                            entOrcamentoItem.FuncionarioNome = vendedor.RazaoSocial;
                            entOrcamentoItem.Impresso = false;
                            entOrcamentoItem.Observacao = oItem.Observacao;

                            // This query reads the connection back through
                            // Gestor.Conexao.GetConexao, which returns the one installed at the
                            // start of this action.
                            foreach (Gestor.Models.Estoque.ProdutoPerfilImpressao iPerfilImpressao in Gestor.Conexao.GetConexao().GetAll<Gestor.Models.Estoque.ProdutoPerfilImpressao>("produto_id = @produtoid", new { produtoid = oItem.ProdutoId }).ToList())
                            {
                                entOrcamentoItem.ListaPerfilImpressaoId.Add(iPerfilImpressao.PerfilImpressaoId);
                            }

                            // Applies the same price-type rule as Confirmar. For example, 3 units
                            // of a product with AtacadoQuantidade 3 get "A" unless the product is
                            // on promotion.
                            if (entProduto.IsPromocao)
                            {
                                entOrcamentoItem.TipoPreco = "P";
                            }
                            else
                            {
                                if (oItem.Quantidade >= entProduto.AtacadoQuantidade && entProduto.AtacadoQuantidade > 0)
                                {
                                    entOrcamentoItem.TipoPreco = "A";
                                }
                                else
                                {
                                    entOrcamentoItem.TipoPreco = "V";
                                }
                            }

                            // Unlike Confirmar, which passes conn, this call passes null as the
                            // connection and supplies only the transaction.
                            orcamentoController.InserirItem(entPedido, entOrcamentoItem, trans, null);

                            oItem.Id = entOrcamentoItem.Id;
                            listItensConfirmados.Add(entOrcamentoItem);
                        }

                        // Commits the header, the payments and the items in one step, before any
                        // printing.
                        trans.Commit();

                        //Imprimir itens
                        try
                        {
                            // Printing errors are logged and do not fail a request that has
                            // already committed.
                            orcamentoController.ImprimirItensProducao(entPedido, listItensConfirmados, conn);
                        }
                        catch (Exception eImpressao)
                        {
                            Servico.Log.Error(string.Format("Erro na impressão do pedido.\n{0}", eImpressao.Message));
                        }

                        return new JsonResult(new
                        {
                            Id = entPedido.Id,
                            NumeroMesa = entPedido.NumeroMesa,
                            ValorBruto = entPedido.ValorBruto,
                            ValorLiquido = entPedido.ValorLiquido,
                            Items = input.Items
                        });
                    }
                    finally
                    {
                        // Resets the static connection and user even when the request fails, so a
                        // later request cannot pick them up.
                        Gestor.Conexao.SetConexao(null);
                        Gestor.AppInfo.Usuario = null;
                    }
                }
            }
            catch (Exception e)
            {
                return BadRequest(new { error = e.Message });
            }
        }
    }
}
