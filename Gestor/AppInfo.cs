using Dapper;
using Gestor.Controllers.Core;
using Gestor.Models.Pessoas;
using Gestor.Models.Sistema;
using Serilog;
using System.Threading;

namespace Gestor
{
    /// <summary>
    /// Configurações da empresa lidas da tabela 'configuracao'.
    /// </summary>
    public class Configuracao
    {
        public bool HabilitarControlePedido { get; set; }
    }

    /// <summary>
    /// Estado da aplicação: log, empresa e usuário atuais e configurações.
    /// </summary>
    public static class AppInfo
    {
        public const string CHAVE_CONTROLE_PEDIDO = "pedido.habilitar_controle";

        public static ILogger Log { get; set; }
        public static Empresa Empresa { get; set; }
        // Um por fluxo: cada requisição da API define e limpa o seu, sem ver o de outra requisição.
        private static readonly AsyncLocal<Pessoa> _usuario = new AsyncLocal<Pessoa>();

        public static Pessoa Usuario { get => _usuario.Value; set => _usuario.Value = value; }
        public static Configuracao Configuracao { get; private set; } = new Configuracao();

        public static string VersaoApp => typeof(AppInfo).Assembly.GetName().Version.ToString(3);

        public static Configuracao GetConfig(int empresaId)
        {
            var valor = new CRUDController().Executar(c => c.QueryFirstOrDefault<string>(
                "SELECT valor FROM configuracao WHERE empresa_id = @empresaId AND chave = @chave",
                new { empresaId, chave = CHAVE_CONTROLE_PEDIDO }));

            Configuracao = new Configuracao
            {
                HabilitarControlePedido = (bool)ConvertExt.CheckAndConvert(valor, typeof(bool))
            };

            return Configuracao;
        }
    }
}
