using Gestor;
using Gestor.Models.Pessoas;
using MySql.Data.MySqlClient;
using System.Data;
using Microsoft.AspNetCore.Mvc;

namespace GestorSvcCore.Controllers
{
    /// <summary>
    /// Base for controllers that need the signed-in user.
    /// </summary>
    public class APIController : ControllerBase
    {
        internal MySqlConnection GetConnection(Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            return configuration.GetConnection();
        }

        internal string GetNomeUsuario()
        {
            // Uses the standard name-identifier claim; returns null when it is absent, e.g. for an
            // anonymous request.
            var claim = User.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier");
            return claim?.Value;
        }

        internal Pessoa GetUsuario(IDbConnection conexao)
        {
            // Looks up the user row whose usuario column equals the claim value.
            return conexao.Get<Pessoa>("usuario = @usuario", new { usuario = GetNomeUsuario() });
        }

        internal void SetUsuarioGestor(IDbConnection conexao)
        {
            // AppInfo keeps the user per request flow, so it applies to the Gestor calls of this
            // request only; the caller clears it when the request ends.
            AppInfo.Usuario = GetUsuario(conexao);
        }
    }
}
