/*
 * Runs the Windows service that drives backup scheduling and, optionally, the web API. The
 * constructor reads appsettings.json and GestorSvcCore.ini beside the executable and opens a log
 * file. It then connects to the deskserver database and fills the static Conexoes list, which
 * AgendamentoBackupJob reads later. OnStart starts the ASP.NET Core host when HabilitarAPI is set,
 * then registers the recurring job that refreshes backup schedules. The static fields are shared
 * process-wide.
 */
using Gestor;
using Gestor.Classes;
using Gestor.Controllers.Core;
using Gestor.Models.Sistema;
using GestorSvcCore.DTO.Geral;
using GestorSvcCore.Jobs;
using Hangfire;
using Hangfire.MySql.Core;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;

namespace GestorSvcCore
{
    public class Servico : ServiceBase
    {
        public static string API_URL = "https://api.exemplo.example";
        public static ILogger Log;
        /// <summary>
        /// Starts empty, so a failed load leaves an empty list rather than null.
        /// </summary>
        public static List<ConexaoDTO> Conexoes = new List<ConexaoDTO>();
        public static DadosConexao ConexaoDeskServer = null;

        CRUDController _controller = new CRUDController();
        AppSettingsJson apiConfig;
        private IContainer components;

        public Servico()
        {
            InitializeComponent();

            var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");

            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            // The name uses the start date only, so a service running for several days keeps
            // writing to its first day's file.
            var logPath = Path.Combine(dir, DateTime.Today.ToString("dd-MM-yyyy") + ".txt");

            var dirSettings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "appsettings.json");

            if (File.Exists(dirSettings))
            {
                string readText = File.ReadAllText(dirSettings);

                apiConfig = JsonConvert.DeserializeObject<AppSettingsJson>(readText);
            }
            else
                apiConfig = new AppSettingsJson();

            if (!string.IsNullOrEmpty(apiConfig?.API_URL))
                API_URL = apiConfig.API_URL;

            Log = new LoggerConfiguration()
            .WriteTo.File(logPath)
            .CreateLogger();

            try
            {
                // Must run after Log is created because it logs; if the INI cannot be parsed, the
                // null result is passed on to Conexao.Inicializar as is.
                ConexaoDeskServer = CarregarConfigDaemon();

                // Inicializa a conexão com o banco de dados deskserver (onde existe as conexões cadastradas) 
                Conexao.Inicializar(ConexaoDeskServer, false);

                Conexao.AdaptarDB(Assembly.GetExecutingAssembly(), ConexaoDeskServer);

                // Busca as conexões cadastradas
                Conexoes = _controller.GetAll<ConexaoDTO>().ToList();

                // With no registered connections but an existing database named gestor, a default
                // entry is saved and added, giving the backup job one database.
                if (Conexoes.Count == 0)
                {
                    Log.Information("Nenhuma conexão encontrada.");

                    // Caso não existir o banco de conexões, faz um cadastro inicial
                    if (Util.ExisteDB("gestor", null))
                    {
                        Log.Information("Inicializando conexão com o banco padrão.");

                        var con = new ConexaoDTO();

                        con.Descricao = "SERVIDOR LOCAL";
                        con.NomeDB = "gestor";

                        _controller.Salvar(con);

                        Conexoes.Add(con);
                    }
                }
                else
                    Log.Information($"{Conexoes.Count} conexões inicializadas");
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                // Only the message is logged, then the service asks to stop.
                Stop();
            }
        }

        private DadosConexao CarregarConfigDaemon()
        {
            Log.Information("Carregando configurações de porta");

            var dadosConexao = new DadosConexao()
            {
                Servidor = "127.0.0.1",
                Porta = 3306,
                BancoDados = "deskserver",
                Descricao = "Banco de dados padrão DESKSERVER"
            };

            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GestorSvcCore.ini");

            // Caso exista, efetua a leitura da configuração de porta
            if (File.Exists(path))
            {
                var config = Util.LerRegistroINI<ConfigDaemonINI>(path);

                if (config == null)
                    return null;

                dadosConexao.Porta = config.Porta;

                return dadosConexao;
            }

            Log.Error("O arquivo de configurações não existe, assumindo a porta padrão");
            return dadosConexao;
        }

        protected override void OnStart(string[] args)
        {
            Inicializar(args);
        }

        public void Inicializar(string[] args)
        {
            Log.Information("Serviço inicializado!");

            try
            {
                if (apiConfig != null && apiConfig.HabilitarAPI)
                {
                    var host = CreateHostBuilder(args).Build();

                    // Not awaited: the host runs in the background, and errors raised after
                    // startup are not caught here.
                    host.RunAsync();

                    Log.Information($"Servidor inicializado, endereço: {GetURL()}");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);

                if (ex.InnerException != null)
                    Log.Error(ex.InnerException.Message);
            }

            // Runs even when the API is disabled or failed to start.
            InicializarBackup();
        }

        private void InicializarBackup()
        {
            var jobName = "agendamento-backup-job";

            // Fires every three hours at minute 0; Trigger queues an immediate run so schedules
            // exist before the first tick.
            RecurringJob.AddOrUpdate<AgendamentoBackupJob>(jobName, x => x.Execute(), "0 */3 * * *");

            RecurringJob.Trigger(jobName);
        }
        private string GetURL()
        {
            string url = apiConfig.APIBaseURL;

            if (string.IsNullOrEmpty(url))
            {
                var port = apiConfig.APIDefaultPort;

                if (string.IsNullOrEmpty(port))
                    port = "4200";

                return $"http://0.0.0.0:{port}";
            }

            return url;
        }

        public IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseStartup<Startup>().UseUrls(GetURL());
                });

        protected override void OnStop()
        {
            Log.Information("Serviço parado!");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ServiceName = "GestorSvc";
        }
    }
}
