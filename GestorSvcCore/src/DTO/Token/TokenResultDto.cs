/*
 * Holds a single access token string as the token result.
 */
namespace GestorSvcCore.DTO.Token
{
    public class TokenResultDto
    {
        public string AccessToken { get; set; }
    }
}
