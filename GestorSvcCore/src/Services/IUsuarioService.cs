/*
 * Declares credential validation; a null Pessoa result means login failure.
 */
using GestorSvcCore.Models;

namespace GestorSvcCore.Services
{
    public interface IUsuarioService
    {
        Pessoa ValidarLogin(string usuario, string senha);
    }
}
