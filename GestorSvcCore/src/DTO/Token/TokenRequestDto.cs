/*
 * User and password pair sent when asking for an access token.
 */
namespace GestorSvcCore.DTO.Token
{
    public class TokenRequestDto
    {
        public string Usuario { get; set; }
        public string Senha { get; set; }
    }
}
