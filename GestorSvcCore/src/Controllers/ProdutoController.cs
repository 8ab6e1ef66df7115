/*
 * Lists active products for authenticated clients, each joined with its group description. The
 * query string can narrow the list by group id and by a description substring. The SQL is built by
 * appending AND clauses to a base query, and filter values always travel as Dapper parameters
 * rather than as SQL text.
 */
using Dapper;
using GestorSvcCore.DTO.Estoque;
using GestorSvcCore.DTO.Estoque.Request;
using GestorSvcCore.DTO.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using MySql.Data.MySqlClient;
using System;
using static GestorSvcCore.Configurations.Constants;

namespace GestorSvcCore.Controllers
{
    [Authorize(AuthenticationSchemes = "Bearer")]
    public class ProdutoController : ControllerBase
    {
        private IConfiguration _configuration;
        public ProdutoController(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        [HttpGet("produtos")]
        public IActionResult Index([FromQuery] ListarProdutosRequestDto request)
        {
            using (var conn = Extensions.GetConnection(_configuration))
            {
                // The LEFT JOIN keeps products that have no group, and their GrupoDesc comes back
                // null. The AS aliases match the DTO property names that Dapper maps onto.
                string query = @"SELECT produto.id, produto.codigo_barra AS CodigoBarra, produto.descricao, produto.estoque, produto.valor_venda AS ValorVenda,
                               produto.grupo_id AS GrupoId, grupo.descricao AS GrupoDesc
                               FROM produto
                               LEFT JOIN produto_grupo grupo ON grupo.id = produto.grupo_id
                               WHERE produto.inativo = 0";

                if (request.GrupoId != null)
                {
                    query += " AND grupo_id = @codigoGrupo";
                }

                // A null or empty Filtro adds no clause, so every active product, within the
                // chosen group if one was given, is returned.
                if (!string.IsNullOrEmpty(request.Filtro))
                {
                    query += " AND produto.descricao LIKE @filtro";
                }

                return new JsonResult(conn.Query<ProdutoDto>(query, new
                {
                    filtro = $"%{request.Filtro}%",
                    codigoGrupo = request.GrupoId
                }));
            }
        }
    }
}
