/*
 * Checks a user name and password against the pessoa table through Dapper. The plain password is
 * passed through CryptoExt.Encrypt, and the result is matched against senha_venda.
 */
using Dapper;
using Gestor;
using GestorSvcCore.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using MySql.Data.MySqlClient;
using System.Linq;

namespace GestorSvcCore.Services
{
    public class UsuarioService : IUsuarioService
    {
        private readonly IConfiguration _configuration;

        public UsuarioService(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public Pessoa ValidarLogin(string usuario, string senha)
        {
            using (var conn = _configuration.GetConnection())
            {
                var sql = @"SELECT id, usuario, senha_venda FROM pessoa
                               WHERE usuario = @usuario AND senha_venda = @senha";

                // Returns null when nothing matches; if several rows match, the first one returned
                // wins.
                return conn.Query<Pessoa>(sql, new { usuario, senha = CryptoExt.Encrypt(senha) }).FirstOrDefault();
            }
        }

    }
}
