/*
 * Serves an authenticated GET endpoint at "grupos" that lists product groups that are active
 * (inativo = 0) and flagged exibir_komanda = 1, with an optional text filter. Each request opens
 * its own connection from the injected configuration, lets Dapper map the rows to GrupoDto, and
 * disposes the connection when the using block ends.
 */
using Dapper;
using GestorSvcCore.DTO;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;

namespace GestorSvcCore.Controllers
{
    [ApiController]
    [Authorize(AuthenticationSchemes = "Bearer")]
    public class GrupoController : ControllerBase
    {
        private IConfiguration _configuration;

        public GrupoController(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        [HttpGet]
        [Route("grupos")]
        public IEnumerable<GrupoDto> Index(string filtro)
        {
            using (var conexao = Extensions.GetConnection(_configuration))
            {
                var sql = "SELECT id, descricao, inativo FROM produto_grupo WHERE inativo = 0 AND exibir_komanda = 1";

                // The LIKE clause is added only for a non-empty filter, though @filtro is always
                // bound: filtro "beb" becomes "%beb%" and matches any description containing it.
                if (!string.IsNullOrEmpty(filtro))
                    sql += " AND descricao LIKE @filtro";

                return conexao.Query<GrupoDto>(sql, new { filtro = $"%{filtro}%" });
            }
        }
    }
}
