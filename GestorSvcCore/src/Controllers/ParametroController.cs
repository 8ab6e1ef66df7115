/*
 * Returns configuration parameters to authenticated clients. Index reads key/value rows from the
 * configuracao table with Dapper, and GetParametro picks one key from those rows and converts its
 * text value to the requested type. Only the service fee key is queried, and it is exposed as the
 * TaxaServico field of a ParametroDto.
 */
using Dapper;
using GestorSvcCore.DTO.Config;
using GestorSvcCore.DTO.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using static GestorSvcCore.Configurations.Constants;

namespace GestorSvcCore.Controllers
{
    [ApiController]
    [Authorize(AuthenticationSchemes = "Bearer")]
    public class ParametroController : ControllerBase
    {
        private IConfiguration _configuration;

        public ParametroController(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Takes the first row whose Chave equals nomeParametro. A missing key yields default(T),
        /// so an absent fee reads as 0 when T is decimal; otherwise Valor goes through
        /// Gestor.ConvertExt.CheckAndConvert and is cast to T.
        /// </summary>
        private T GetParametro<T>(IEnumerable<ConfigDataDto> parametros, string nomeParametro)
        {
            var parametro = parametros.FirstOrDefault(x => x.Chave == nomeParametro);
            if (parametro == null)
                return default(T);

            return (T)Gestor.ConvertExt.CheckAndConvert(parametro.Valor, typeof(T));
        }

        [HttpGet("parametros")]
        public JsonResult Index()
        {
            using (var conn = Extensions.GetConnection(_configuration))
            {
                string query = @"SELECT chave, valor FROM configuracao WHERE chave = 'pedido.taxa_servico'";

                var parametros = conn.Query<ConfigDataDto>(query);

                return new JsonResult(new ParametroDto
                {
                    TaxaServico = GetParametro<decimal>(parametros, "pedido.taxa_servico")
                });
            }
        }
    }
}
