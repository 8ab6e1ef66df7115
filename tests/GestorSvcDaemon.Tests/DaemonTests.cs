/*
 * Tests the configuration daemon by running this test assembly under mono in a child process with
 * a script name and reading what it prints. PrepararDeskserver recreates the deskserver database
 * with one connection and writes or removes the INI. Executar puts the sc command folder first on
 * PATH, points GESTOR_SCM_DIR at a folder for service state, waits for the process and returns its
 * output. Output lines that start with MENSAGEM, JANELA, GRADE, DADOS, APPSETTINGS and SITUACAO
 * are compared with the expected dialogs, grids, settings and service states.
 */
using Dapper;
using Gestor;
using Gestor.Controllers.Core;
using GestorSvcDaemon.Modelos;
using MySql.Data.MySqlClient;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

namespace GestorSvcDaemon.Tests
{
    /// <summary>
    /// Cada teste inicia o daemon em outro processo, na sua pasta, sob o X (Xvfb), com um roteiro.
    /// </summary>
    public class DaemonTests
    {
        /// <summary>
        /// The folder of the test assembly, where the daemon, the service and the settings files
        /// are kept together.
        /// </summary>
        private static readonly string Pasta = Path.GetDirectoryName(new Uri(typeof(DaemonTests).Assembly.CodeBase).LocalPath);
        private static readonly string Ini = Path.Combine(Pasta, "GestorSvcCore.ini");
        private static readonly string AppSettings = Path.Combine(Pasta, "appsettings.json");
        private static readonly DadosConexao DESKSERVER = new DadosConexao { Servidor = "127.0.0.1", Porta = 3306, BancoDados = "deskserver" };

        private static string Executar(string roteiro, string pastaScm = null)
        {
            var inicio = new ProcessStartInfo("mono", "GestorSvcDaemon.Tests.exe " + roteiro) { WorkingDirectory = Pasta, UseShellExecute = false, RedirectStandardOutput = true };
            // The sc folder one level up goes first on PATH, so the daemon's service commands
            // reach it before any other sc.
            inicio.EnvironmentVariables["PATH"] = Path.GetFullPath(Path.Combine(Pasta, "..", "stubs", "sc")) + ":" + inicio.EnvironmentVariables["PATH"];
            // When no folder is given, runs share the "scm" folder next to the assembly.
            inicio.EnvironmentVariables["GESTOR_SCM_DIR"] = pastaScm ?? Path.Combine(Pasta, "scm");

            // A saída termina no fim do roteiro (o serviço iniciado pelo daemon herda a saída e não a fecha).
            var saida = new StringBuilder();
            var fim = new ManualResetEventSlim();
            using (var processo = new Process { StartInfo = inicio })
            {
                // Lines arrive on another thread, hence the lock. A null line marks the end of the
                // stream, and the script prints FIM when it finishes.
                processo.OutputDataReceived += (s, e) => { lock (saida) saida.AppendLine(e.Data); if (e.Data == null || e.Data == "FIM") fim.Set(); };
                processo.Start();
                processo.BeginOutputReadLine();

                // Allows up to 180 seconds for the process and then up to 5 seconds for the
                // output. A timeout on fim does not fail the test, because a service started by
                // the daemon can keep the stream open.
                Assert.True(processo.WaitForExit(180000));
                fim.Wait(5000);
                lock (saida)
                {
                    // A non-zero exit code fails with the whole output as the message. Carriage
                    // returns are removed so expectations can use \n.
                    Assert.True(processo.ExitCode == 0, saida.ToString());
                    return saida.ToString().Replace("\r", "");
                }
            }
        }

        /// <summary>
        /// By default an INI with port 3306 is written, so the daemon starts already configured;
        /// passing null leaves no INI, which is a first start.
        /// </summary>
        private static void PrepararDeskserver(string ini = "[ConfigDaemonINI]\nPorta=3306\n")
        {
            using (var conn = new MySqlConnection(Conexao.GetConnectionString("127.0.0.1", null, 3306)))
                conn.Execute("DROP DATABASE IF EXISTS deskserver");

            Conexao.Inicializar(DESKSERVER);
            // Tables come from the daemon assembly's models; then one connection, Matriz to
            // gestor, is saved.
            Conexao.AdaptarDB(typeof(frmPrincipal).Assembly, DESKSERVER);
            new CRUDController().Salvar(new ConexaoDTO { Descricao = "Matriz", NomeDB = "gestor" });

            File.Delete(Ini);
            if (ini != null)
                File.WriteAllText(Ini, ini);
        }

        [Fact]
        public void PrimeiroInicio_Cancelado_AvisaEEncerraSemGravarOIni()
        {
            PrepararDeskserver(null);

            Assert.Contains("MENSAGEM: O sistema não foi configurado e será finalizado.", Executar("Cancelar"));
            // Cancelling must not leave an INI behind.
            Assert.False(File.Exists(Ini));
        }

        [Fact]
        public void PrimeiroInicio_Confirmado_GravaOIniEAbreAJanelaPrincipal()
        {
            PrepararDeskserver(null);

            Assert.Contains("JANELA: Configuração do serviço - Gestor", Executar("Configurar"));
            // Confirming must write the INI with port 3306.
            Assert.Equal(3306, Gestor.Classes.Util.LerRegistroINI<Gestor.Classes.ConfigDaemonINI>(Ini).Porta);
        }

        [Fact]
        public void Conexoes_ListadasIncluidasEditadasERemovidas()
        {
            PrepararDeskserver();

            var saida = Executar("Conexoes");

            Assert.Contains("GRADE: Matriz|gestor", saida);
            Assert.Contains("DADOS: Filial 1|filial1", saida);
            // After the script's edits, the last grid lists Matriz and the renamed Filial Um right
            // before FIM, and the database rows by id match that.
            Assert.Contains("GRADE: Matriz|gestor\nGRADE: Filial Um|filial1\nFIM", saida);
            using (var conn = new MySqlConnection(Conexao.GetConnectionString("127.0.0.1", "deskserver", 3306)))
                Assert.Equal(new[] { "Matriz", "Filial Um" }, conn.Query<string>("SELECT descricao FROM conexao ORDER BY id"));
        }

        [Fact]
        public void HabilitarAPI_GravaOAppSettings_EDesabilitarMantemConexaoESegredo()
        {
            PrepararDeskserver();
            // With no appsettings, the daemon has to write a new one when the API is enabled.
            File.Delete(AppSettings);

            var saida = Executar("Api");

            // The content written on enabling must start with the flag, the connection string for
            // gestor and the Secret key.
            Assert.Contains("APPSETTINGS: {\"HabilitarAPI\":true,\"ConnectionStrings\":{\"Default\":\"server=127.0.0.1;port=3306;user id=gestorsvc;password=Gestor#Svc2019;sslmode=Disabled;characterset=utf8mb4;database=gestor\"},\"Secret\":\"", saida);
            var configuracao = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(AppSettings));
            // After the script disables the API, the file keeps the connection string and a
            // 36-character secret.
            Assert.False((bool)configuracao["HabilitarAPI"]);
            Assert.Contains("database=gestor", (string)configuracao["ConnectionStrings"]["Default"]);
            Assert.Equal(36, ((string)configuracao["Secret"]).Length);
        }

        [Fact]
        public void BotaoDoServico_InstalaEIniciaOServicoDaPasta_ParaEReinicia()
        {
            PrepararDeskserver();
            using (var conn = new MySqlConnection(Conexao.GetConnectionString("127.0.0.1", null, 3306)))
            {
                // A fresh gestor database with one user lets the service started by the daemon
                // answer the login.
                conn.Execute("DROP DATABASE IF EXISTS gestor; CREATE DATABASE gestor; USE gestor;");
                conn.Execute(File.ReadAllText(Path.Combine(Pasta, "Sql", "gestor.sql")));
                conn.Execute("INSERT INTO empresa (razao_social) VALUES ('Restaurante'); INSERT INTO pessoa (razao_social, usuario, senha_venda) VALUES ('João', 'joao', @senha);",
                    new { senha = CryptoExt.Encrypt("1234") });
            }
            File.WriteAllText(AppSettings, "{\"HabilitarAPI\":true,\"APIDefaultPort\":\"4282\",\"Secret\":\"segredo-do-teste-do-daemon-com-32-bytes\",\"ConnectionStrings\":{\"Default\":\""
                + Conexao.GetConnectionString("127.0.0.1", "gestor", 3306) + "\"}}");
            if (Directory.Exists(Path.Combine(Pasta, "Log")))
                Directory.Delete(Path.Combine(Pasta, "Log"), true);

            // A fresh state folder for each run, so the pid and binpath files found here belong to
            // this test.
            var scm = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                var saida = Executar("Servico", scm);
                // The states printed as the script goes through: not installed, running after
                // install, stopped, running again. Substring(20) cuts off the 20-character prefix
                // "SITUACAO: O serviço ".
                Assert.Equal(new[] { "não está instalado", "está em execução", "está parado", "está em execução" },
                    saida.Split('\n').Where(l => l.StartsWith("SITUACAO: O serviço ")).Select(l => l.Substring(20)));
                // O caminho do serviço é registrado entre aspas (a pasta pode ter espaços).
                Assert.Equal($"\"{Path.Combine(Pasta, "GestorSvcCore.exe")}\"", File.ReadAllText(Path.Combine(scm, "GestorSvcCore.binpath")));

                // The day's log shows that the service both started and stopped.
                var log = File.ReadAllText(Path.Combine(Pasta, "Log", DateTime.Today.ToString("dd-MM-yyyy") + ".txt"));
                Assert.Contains("Serviço inicializado!", log);
                Assert.Contains("Serviço parado!", log);

                // O serviço informa 'em execução' ao fim do OnStart; a API termina de subir logo depois.
                for (var tentativa = 1; ; tentativa++, Thread.Sleep(300))
                {
                    try
                    {
                        using (var cliente = new WebClient())
                        {
                            cliente.Headers[HttpRequestHeader.ContentType] = "application/json";
                            Assert.Contains("accessToken", cliente.UploadString("http://127.0.0.1:4282/Token", "{\"Usuario\":\"joao\",\"Senha\":\"1234\"}"));
                            break;
                        }
                    }
                    catch (WebException) when (tentativa < 50)
                    {
                    }
                }
            }
            finally
            {
                // The service started by the daemon outlives the script, so it is stopped here
                // using the pid from the state folder.
                if (File.Exists(Path.Combine(scm, "GestorSvcCore.pid")))
                    Process.Start("kill", "-TERM " + File.ReadAllText(Path.Combine(scm, "GestorSvcCore.pid"))).WaitForExit();
            }
        }

        [Fact]
        public void BotaoDoServico_ServicoQueParaAoIniciar_AvisaSemTravar()
        {
            PrepararDeskserver();
            // Sem a API habilitada o serviço termina logo ao iniciar.
            File.WriteAllText(AppSettings, "{\"HabilitarAPI\":false}");

            var saida = Executar("ServicoEncerrado", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));

            // The daemon must report the unexpected exit as an error message and then show the
            // service as stopped, without waiting on it.
            Assert.Contains("MENSAGEM: Erro ao iniciar serviço.\nMensagem:\nO serviço foi encerrado de forma inesperada.\nSITUACAO: O serviço está parado", saida);
        }
    }
}
