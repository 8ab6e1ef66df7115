using Dapper;
using Ionic.Zip;
using MySql.Data.MySqlClient;
using System;
using System.IO;
using System.Linq;
using System.Text;
#if NETFRAMEWORK
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
#endif

namespace Gestor.Classes
{
    public static class Util
    {
        /// <summary>
        /// Lê um arquivo INI (linhas 'Chave=Valor') para as propriedades de T; devolve null quando o
        /// arquivo não pode ser lido ou nenhuma chave corresponde a uma propriedade.
        /// </summary>
        public static T LerRegistroINI<T>(string caminho) where T : class, new()
        {
            try
            {
                var registro = new T();
                var lidos = 0;

                foreach (var linha in File.ReadAllLines(caminho).Select(l => l.Trim()))
                {
                    var pos = linha.IndexOf('=');

                    if (pos <= 0 || linha.StartsWith(";") || linha.StartsWith("["))
                        continue;

                    var propriedade = typeof(T).GetProperties()
                        .FirstOrDefault(p => string.Equals(p.Name, linha.Substring(0, pos).Trim(), StringComparison.OrdinalIgnoreCase));

                    if (propriedade == null)
                        continue;

                    propriedade.SetValue(registro, ConvertExt.CheckAndConvert(linha.Substring(pos + 1).Trim(), propriedade.PropertyType));
                    lidos++;
                }

                return lidos > 0 ? registro : null;
            }
            catch (Exception ex)
            {
                AppInfo.Log?.Error($"Erro ao ler o arquivo '{caminho}': {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Grava as propriedades do objeto em um arquivo INI; sem 'sobrescrever' um arquivo existente
        /// é mantido.
        /// </summary>
        public static void GravarRegistroINI(object registro, string caminho, bool sobrescrever)
        {
            if (File.Exists(caminho) && !sobrescrever)
                return;

            var conteudo = new StringBuilder().AppendLine($"[{registro.GetType().Name}]");

            foreach (var propriedade in registro.GetType().GetProperties())
                conteudo.AppendLine($"{propriedade.Name}={Convert.ToString(propriedade.GetValue(registro), System.Globalization.CultureInfo.InvariantCulture)}");

            File.WriteAllText(caminho, conteudo.ToString());
        }

        /// <summary>
        /// Verifica se o banco de dados existe no servidor dos dados informados (ou da conexão atual).
        /// </summary>
        public static bool ExisteDB(string nome, DadosConexao dados)
        {
            dados = dados ?? Conexao.DadosConexao;

            using (var conn = new MySqlConnection(Conexao.GetConnectionString(dados.Servidor, null, dados.Porta)))
            {
                return conn.ExecuteScalar<int>("SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = @nome", new { nome }) > 0;
            }
        }

        /// <summary>
        /// Compacta o arquivo de origem em um zip protegido por senha, com o nome de entrada informado.
        /// </summary>
        public static void ComprimirArquivo(string origem, string destino, string nomeEntrada, string senha)
        {
            using (var zip = new ZipFile())
            {
                zip.Password = senha;
                zip.AddFile(origem, string.Empty).FileName = nomeEntrada;
                zip.Save(destino);
            }
        }
#if NETFRAMEWORK

        /// <summary>
        /// Executa a ação no thread da interface com um aviso de espera sobre o formulário.
        /// </summary>
        public static void ExecutarComOverlay(Form form, Action acao)
        {
            var overlay = MostrarOverlay(form);
            try
            {
                acao();
            }
            finally
            {
                overlay.Dispose();
            }
        }

        /// <summary>
        /// Executa a função em outro thread com o aviso de espera; a ação que ela devolver (quando não
        /// for null) é executada no thread da interface.
        /// </summary>
        public static void ExecutarComOverlayNovaThread(Form form, Func<Action> funcao)
        {
            var overlay = MostrarOverlay(form);

            Task.Run(funcao).ContinueWith(t => form.BeginInvoke(new Action(() =>
            {
                overlay.Dispose();

                if (t.IsFaulted)
                    AppInfo.Log?.Error(t.Exception.GetBaseException().Message);
                else
                    t.Result?.Invoke();
            })));
        }

        private static Control MostrarOverlay(Form form)
        {
            var overlay = new Label
            {
                Text = "Aguarde...",
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                BackColor = Color.WhiteSmoke
            };

            form.Controls.Add(overlay);
            overlay.BringToFront();
            overlay.Refresh();

            return overlay;
        }
#endif
    }
}
