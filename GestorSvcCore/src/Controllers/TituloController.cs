/*
 * Lists active titles for authenticated clients, optionally narrowed to those whose description
 * contains the filtro text.
 */
using Dapper;
using GestorSvcCore.DTO.Financeiro;
using GestorSvcCore.DTO.Shared;
using GestorSvcCore.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using static GestorSvcCore.Configurations.Constants;

namespace GestorSvcCore.Controllers
{
    [ApiController]
    [Authorize(AuthenticationSchemes = "Bearer")]
    public class TituloController : ControllerBase
    {
        private IConfiguration _configuration;
        public TituloController(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        [HttpGet("titulos")]
        public IEnumerable<TituloDto> Index(string? filtro)
        {
            using (var conn = Extensions.GetConnection(_configuration))
            {
                // The inativo = 0 condition keeps inactive titles out, so the selected inativo
                // column is 0 on every returned row.
                string query = @"SELECT id, descricao, inativo FROM titulo WHERE inativo = 0";

                if (!string.IsNullOrEmpty(filtro))
                {
                    query += " AND descricao LIKE @filtro";
                }

                // filtro becomes %filtro% for a contains-match. When no filter was given, the
                // parameter is bound but unused. The rows are buffered before the connection
                // closes.
                return conn.Query<TituloDto>(query, new { filtro = $"%{filtro}%" });
            }
        }
    }
}
