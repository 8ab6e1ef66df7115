/*
 * Issues signed JWT bearer tokens. Auth checks the posted user name and password through
 * IUsuarioService. On success it returns a token that carries the user name as its NameIdentifier
 * claim and is signed with HMAC-SHA256 using the Secret configuration value. Failures come back as
 * an ErrorDto, with 401 for rejected credentials and 400 for exceptions.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using GestorSvcCore.DTO.Shared;
using GestorSvcCore.DTO.Token;
using GestorSvcCore.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using static GestorSvcCore.Configurations.Constants;

namespace GestorSvcCore.Controllers
{
    [ApiController]
    [Route("[controller]")]
    public class TokenController : ControllerBase
    {
        private IConfiguration _configuration { get; set; }

        private readonly IUsuarioService _usuarioService;

        public TokenController(IConfiguration configuration, IUsuarioService usuarioService)
        {
            _configuration = configuration;
            _usuarioService = usuarioService;
        }

        [HttpPost]
        public IActionResult Auth(TokenRequestDto request)
        {
            try
            {
                // A null Pessoa from ValidarLogin means the credentials were rejected, which is
                // answered with 401 and a fixed message.
                if (_usuarioService.ValidarLogin(request.Usuario, request.Senha) == null)
                {
                    return StatusCode(StatusCodes.Status401Unauthorized, new ErrorDto<string>("Usuário e/ou senha inválidos."));
                }
                else
                {
                    var tokenHandler = new JwtSecurityTokenHandler();
                    // The ASCII bytes of the secret form the symmetric key. A missing Secret makes
                    // GetBytes throw, and the catch turns that into a 400.
                    var key = Encoding.ASCII.GetBytes(_configuration.GetValue<string>("Secret"));
                    // The token expires seven days after issue, measured in UTC.
                    var tokenDescriptor = new SecurityTokenDescriptor
                    {
                        Subject = new ClaimsIdentity(new Claim[]
                        {
                            new Claim(ClaimTypes.NameIdentifier, request.Usuario),
                        }),
                        Expires = DateTime.UtcNow.AddDays(7),
                        SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(key),
                        SecurityAlgorithms.HmacSha256Signature)
                    };
                    var token = tokenHandler.CreateToken(tokenDescriptor);

                    return new JsonResult(new TokenResultDto()
                    {
                        AccessToken = tokenHandler.WriteToken(token)
                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one raised by ValidarLogin, returns 400 with the
                // exception message.
                return BadRequest(new ErrorDto<String>(ex.Message));
            }
        }
    }
}
