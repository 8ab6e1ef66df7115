/*
 * Builds the shared test environment. Ambiente drops and recreates the databases from the schema
 * script and seeds a fixed set of rows. ServicoFixture rebuilds that state, clears old logs and
 * spool output, writes an appsettings.json that enables the API, starts the service as a separate
 * dotnet process and waits until it answers HTTP. It then logs in as the seeded waiter and keeps
 * the bearer token on its HttpClient, so every test in the "Servico" collection reuses one process
 * and one database. Parallel runs are turned off for the whole assembly because all tests share
 * these databases, folders and the port.
 */
using Dapper;
using Gestor;
using MySql.Data.MySqlClient;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GestorSvcCore.Tests
{
    /// <summary>
    /// Bancos 'deskserver' e 'gestor' recriados do esquema do Gestor, com os cadastros dos testes.
    /// </summary>
    public static class Ambiente
    {
        /// <summary>
        /// Plain-text password of the seeded user. The row stores it only after CryptoExt.Encrypt,
        /// and tests log in with this plain value.
        /// </summary>
        public const string SENHA = "1234";
        public static string Pasta => AppContext.BaseDirectory;
        public static string Spool => Path.Combine(Pasta, "Spool");

        /// <summary>
        /// A null database gives a server-level connection, which is what dropping and creating
        /// databases needs.
        /// </summary>
        public static MySqlConnection Conectar(string banco = "gestor") =>
            new MySqlConnection(Conexao.GetConnectionString("127.0.0.1", banco, 3306));

        public static void RecriarBancos()
        {
            using (var conn = Conectar(null))
            {
                // Dropping deskserver as well means the service's own start has to create it again
                // with its default connection, which ServicoTests checks.
                conn.Execute("DROP DATABASE IF EXISTS deskserver; DROP DATABASE IF EXISTS gestor; CREATE DATABASE gestor; USE gestor;");
                conn.Execute(File.ReadAllText(Path.Combine(Pasta, "Sql", "gestor.sql")));
                // Ids follow insertion order in the fresh database. Product 1 Pizza has no group,
                // 2 is in the visible group Bebidas and 3 is in the hidden group. Title 2 is made
                // inactive and the second plan has two installments, so the listing tests expect
                // one title and one plan.
                conn.Execute(@"INSERT INTO empresa (razao_social) VALUES ('Restaurante');
                    INSERT INTO configuracao (empresa_id, chave, valor) VALUES (1, 'pedido.taxa_servico', '10.5'), (1, 'pedido.habilitar_controle', '1');
                    INSERT INTO pessoa (razao_social, usuario, senha_venda) VALUES ('Garçom João', 'joao', @senha);
                    INSERT INTO unidade (sigla) VALUES ('UN');
                    INSERT INTO produto_grupo (descricao, exibir_komanda) VALUES ('Bebidas', 1), ('Oculto', 0);
                    INSERT INTO produto (descricao, valor_venda, grupo_id, unidade_id) VALUES ('Pizza', 40.50, NULL, 1), ('Suco de laranja', 7.25, 1, 1), ('Salada', 20, 2, 1);
                    INSERT INTO produto_perfil_impressao (produto_id, perfil_impressao_id) VALUES (1, 1), (3, 2);
                    INSERT INTO titulo (descricao, tipo_titulo) VALUES ('Dinheiro', 'Dinheiro'), ('Cheque', 'Cheque');
                    UPDATE titulo SET inativo = 1 WHERE id = 2;
                    INSERT INTO plano_pagamento (descricao, quantidade_parcelas, intervalo_dias) VALUES ('À vista', 1, 0), ('30/60', 2, 30);",
                    new { senha = CryptoExt.Encrypt(SENHA) });
            }
        }
    }

    /// <summary>
    /// O serviço iniciado como no README ('dotnet GestorSvcCore.dll' na sua pasta), com a API habilitada.
    /// </summary>
    public class ServicoFixture : IDisposable
    {
        /// <summary>
        /// The same port is written into appsettings and used as the HttpClient base address.
        /// </summary>
        public const int PORTA = 4281;
        public Process Processo;
        public HttpClient Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{PORTA}/") };
        /// <summary>
        /// The file the service logs to for the current day, named day-month-year under the Log
        /// folder.
        /// </summary>
        public string ArquivoLog => Path.Combine(Ambiente.Pasta, "Log", DateTime.Today.ToString("dd-MM-yyyy") + ".txt");

        public ServicoFixture()
        {
            Ambiente.RecriarBancos();

            foreach (var pasta in new[] { "Log", "Spool" })
                if (Directory.Exists(Path.Combine(Ambiente.Pasta, pasta)))
                    Directory.Delete(Path.Combine(Ambiente.Pasta, pasta), true);

            // Deleting the INI makes the first start run without it; ServicoTests writes one
            // later, before a restart.
            File.Delete(Path.Combine(Ambiente.Pasta, "GestorSvcCore.ini"));
            // These settings are what the service reads at start: the API on, a connection to the
            // seeded gestor database, a signing secret and the fixture's port.
            File.WriteAllText(Path.Combine(Ambiente.Pasta, "appsettings.json"), JsonConvert.SerializeObject(new
            {
                HabilitarAPI = true,
                ConnectionStrings = new { Default = Conexao.GetConnectionString("127.0.0.1", "gestor", 3306) },
                Secret = "segredo-dos-testes-com-mais-de-32-bytes",
                APIDefaultPort = PORTA.ToString(),
                Logging = new { LogLevel = new { Default = "Warning" } }
            }));

            Iniciar();
            // The token is fetched only after Iniciar returns, because the Token route answers
            // only once the API is up.
            Http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token("joao", Ambiente.SENHA));
        }

        public void Iniciar()
        {
            var inicio = new ProcessStartInfo("dotnet", "GestorSvcCore.dll") { WorkingDirectory = Ambiente.Pasta, UseShellExecute = false };
            Processo = Process.Start(inicio);

            // Polls the Swagger document up to 120 times with 500 ms pauses, giving the service
            // about 60 seconds. The sleep sits in the loop's increment, so it runs after each
            // failed try.
            for (var i = 0; i < 120; i++, Thread.Sleep(500))
            {
                try
                {
                    // A new HttpClient carries no Authorization header. A refused connection
                    // surfaces from .Result as AggregateException and is swallowed until the next
                    // try.
                    if (new HttpClient().GetAsync(Http.BaseAddress + "swagger/v1/swagger.json").Result.IsSuccessStatusCode)
                        return;
                }
                catch (AggregateException)
                {
                }
            }
            throw new Exception("O serviço não iniciou.");
        }

        public void Parar()
        {
            // Sends SIGTERM through the kill command; ServiceBase.Run turns it into Stop and then
            // OnStop. The assertion allows 30 seconds for the process to exit.
            Process.Start("kill", "-TERM " + Processo.Id).WaitForExit();
            Assert.True(Processo.WaitForExit(30000));
        }

        public string Token(string usuario, string senha)
        {
            var resposta = new HttpClient().PostAsync(Http.BaseAddress + "Token", Json(new { Usuario = usuario, Senha = senha })).Result;
            // Returns null instead of throwing when the login is refused, so tests can assert on
            // the result.
            return resposta.IsSuccessStatusCode ? (string)Ler(resposta)["accessToken"] : null;
        }

        public static StringContent Json(object corpo) =>
            new StringContent(JsonConvert.SerializeObject(corpo), Encoding.UTF8, "application/json");

        public static JToken Ler(HttpResponseMessage resposta) => JToken.Parse(resposta.Content.ReadAsStringAsync().Result);

        public HttpResponseMessage Get(string rota) => Http.GetAsync(rota).Result;

        public HttpResponseMessage Post(string rota, object corpo) => Http.PostAsync(rota, Json(corpo)).Result;

        /// <summary>
        /// Only a process that is still running is stopped. Iniciar replaces Processo, so the most
        /// recently started process is the one checked.
        /// </summary>
        public void Dispose()
        {
            if (!Processo.HasExited)
                Parar();
        }
    }

    /// <summary>
    /// xUnit creates one ServicoFixture for all test classes marked with this collection and
    /// disposes it after the last of them.
    /// </summary>
    [CollectionDefinition("Servico")]
    public class ServicoCollection : ICollectionFixture<ServicoFixture>
    {
    }
}
