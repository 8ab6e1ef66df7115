/*
 * Lists payment plans for authenticated clients: only plans with one instalment and a zero-day
 * interval, optionally narrowed by a description substring.
 */
using Dapper;
using GestorSvcCore.DTO.Financeiro;
using GestorSvcCore.DTO.Shared;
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
    public class PlanoPagamentoController : ControllerBase
    {
        private IConfiguration _configuration;
        public PlanoPagamentoController(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        [HttpGet("planopagamentos")]
        public IEnumerable<PlanoPagamentoDto> Index(string? filtro)
        {
            using (var conn = Extensions.GetConnection(_configuration))
            {
                string query = @"SELECT id, descricao FROM plano_pagamento WHERE quantidade_parcelas = 1 AND intervalo_dias = 0";

                // A null or empty filtro adds no clause. The filtro parameter is still bound, but
                // the SQL never references it.
                if (!string.IsNullOrEmpty(filtro))
                {
                    query += " AND descricao LIKE @filtro";
                }

                // Wrapping filtro in % makes a contains-match, so "vista" matches any description
                // containing it. Dapper buffers the rows by default, so they are read before the
                // connection is disposed.
                return conn.Query<PlanoPagamentoDto>(query, new { filtro = $"%{filtro}%" });
            }
        }
    }
}
