using System.Collections.Generic;

namespace Gestor.Classes
{
    /// <summary>
    /// Conteúdo do arquivo 'GestorSvcCore.ini'.
    /// </summary>
    public class ConfigDaemonINI
    {
        public int Porta { get; set; }
    }

    /// <summary>
    /// Conteúdo do arquivo 'appsettings.json' do serviço.
    /// </summary>
    public class AppSettingsJson
    {
        public bool HabilitarAPI { get; set; }
        public Dictionary<string, string> ConnectionStrings { get; set; } = new Dictionary<string, string>();
        public string Secret { get; set; }
        public string APIBaseURL { get; set; }
        public string APIDefaultPort { get; set; }
        /// <summary>
        /// Endereço da API de backup online (vazio para o padrão do serviço).
        /// </summary>
        public string API_URL { get; set; }
    }

    /// <summary>
    /// Parâmetro de um relatório.
    /// </summary>
    public class ParamRel
    {
        public ParamRel()
        {
        }

        public ParamRel(string nome, object valor)
        {
            Nome = nome;
            Valor = valor;
        }

        public string Nome { get; set; }
        public object Valor { get; set; }
    }

    public class GerarRelatorioArgs
    {
        public List<ParamRel> Parametros { get; set; } = new List<ParamRel>();
    }
}
