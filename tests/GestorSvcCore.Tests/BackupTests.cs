/*
 * Runs the backup jobs in-process against the test database instead of through the running
 * service. The constructor sets Servico.Log and Servico.Conexoes, the static values the jobs read.
 * Agendar inserts a backup schedule row and returns its id, and Backups counts today's backup rows
 * for one schedule and destination. The tests check the Hangfire recurring jobs made per database
 * and schedule, the zip written to a temporary folder that restores the database, and the upload
 * to a separate BackupApi process. Each test instance gets its own temporary folder from a new
 * GUID.
 */
using Dapper;
using Gestor;
using Hangfire;
using Hangfire.MySql.Core;
using Hangfire.Storage;
using GestorSvcCore.DTO.Geral;
using GestorSvcCore.Jobs;
using Ionic.Zip;
using MySql.Data.MySqlClient;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Xunit;

namespace GestorSvcCore.Tests
{
    [Collection("Servico")]
    public class BackupTests
    {
        private readonly string _pasta = Path.Combine(Path.GetTempPath(), "gestor-backup-" + Guid.NewGuid().ToString("N"));

        public BackupTests()
        {
            // A logger with no sinks; the scheduling test replaces it when it needs to read the
            // output.
            Servico.Log = new LoggerConfiguration().CreateLogger();
            // One connection to gestor; the scheduling test adds a branch database to this same
            // list.
            Servico.Conexoes = new List<ConexaoDTO> { new ConexaoDTO { Descricao = "SERVIDOR LOCAL", NomeDB = "gestor" } };
        }

        private static int Agendar(string destino, string horario, string diaSemana = null, string caminho = null, string chave = null)
        {
            using (var conn = Ambiente.Conectar())
                return conn.ExecuteScalar<int>("INSERT INTO configuracao_backup (destino, caminho, chave_acesso, dia_semana, horario) VALUES (@destino, @caminho, @chave, @diaSemana, @horario); SELECT LAST_INSERT_ID();",
                    new { destino, caminho, chave, diaSemana, horario });
        }

        private static int Backups(int agendamento, string destino)
        {
            using (var conn = Ambiente.Conectar())
                return conn.ExecuteScalar<int>("SELECT COUNT(*) FROM backup WHERE agendamento_id = @agendamento AND destino = @destino AND data_backup = CURDATE()", new { agendamento, destino });
        }

        [Fact]
        public void Agendamento_CriaUmJobPorConfiguracaoDeCadaBanco_ComACronDoDiaEHorario()
        {
            // Clears earlier schedules so that only the rows inserted below produce jobs.
            using (var conn = Ambiente.Conectar())
                conn.Execute("DELETE FROM configuracao_backup");
            var servidor = Agendar("Servidor", "23:15", "1,3", _pasta);
            var online = Agendar("Online", "08:05", chave: "CHAVE");
            // Uma filial com os mesmos agendamentos (os mesmos códigos) no seu banco.
            using (var conn = Ambiente.Conectar(null))
                conn.Execute("DROP DATABASE IF EXISTS gestor_filial; CREATE DATABASE gestor_filial; CREATE TABLE gestor_filial.configuracao_backup AS SELECT * FROM gestor.configuracao_backup;");
            // The branch database holds a copy of the schedule table, so its ids match the main
            // ones and only the database name tells the jobs apart.
            Servico.Conexoes.Add(new ConexaoDTO { Descricao = "FILIAL", NomeDB = "gestor_filial" });
            JobStorage.Current = new MySqlStorage(null);

            new AgendamentoBackupJob().Execute();

            using (var conn = JobStorage.Current.GetConnection())
            {
                // Job ids take the form backup-{destination}-job-{database}-{id}. The cron is
                // minute, hour, then week days, so "23:15" on days "1,3" gives "15 23 * * 1,3",
                // and a schedule with no day gets 0-7.
                var jobs = conn.GetRecurringJobs().ToDictionary(j => j.Id, j => j.Cron);
                foreach (var banco in new[] { "gestor", "gestor_filial" })
                {
                    Assert.Equal("15 23 * * 1,3", jobs[$"backup-servidor-job-{banco}-{servidor}"]);
                    Assert.Equal("05 08 * * 0-7", jobs[$"backup-online-job-{banco}-{online}"]);
                }
            }

            var log = Path.Combine(_pasta, "log.txt");
            // A file sink replaces the silent logger so the parse error can be read back.
            Servico.Log = new LoggerConfiguration().WriteTo.File(log).CreateLogger();
            // A time without the colon is logged as a cron parse error instead of being thrown out
            // of Execute.
            Agendar("Servidor", "2315", null, _pasta);

            new AgendamentoBackupJob().Execute();

            ((IDisposable)Servico.Log).Dispose();
            // The logger was disposed just before this, which closes the file so its contents can
            // be read.
            Assert.Contains("Erro ao efetuar parse do horário CRON: 2315", File.ReadAllText(log));
            // O horário inválido do primeiro banco não deixa a filial sem os seus backups.
            using (var conn = JobStorage.Current.GetConnection())
                Assert.Contains($"backup-online-job-gestor_filial-{online}", conn.GetRecurringJobs().Select(j => j.Id));
        }

        [Fact]
        public void BackupServidor_GravaOZipComSenhaQueRestauraOBanco_EUmaVezPorDia()
        {
            var agendamento = Agendar("Servidor", "10:00", null, _pasta);

            // Running the job twice on the same day must leave one zip and one backup row.
            new BackupServidorJob().Execute("gestor", agendamento, _pasta);
            new BackupServidorJob().Execute("gestor", agendamento, _pasta);

            var zip = Assert.Single(Directory.GetFiles(_pasta, "Backup_gestor_*.zip"));
            Assert.Equal(1, Backups(agendamento, "Servidor"));

            var dump = new MemoryStream();
            using (var arquivo = ZipFile.Read(zip))
                arquivo["Backup.sql"].ExtractWithPassword(dump, "<BACKUP_ZIP_PASSWORD>");

            // The extracted dump is replayed into a fresh database. Matching product descriptions
            // and table counts show that it restores both schema and data.
            using (var conn = new MySqlConnection(Conexao.GetConnectionString("127.0.0.1", null, 3306)))
            {
                conn.Execute("DROP DATABASE IF EXISTS gestor_restaurado; CREATE DATABASE gestor_restaurado; USE gestor_restaurado;");
                conn.Execute(System.Text.Encoding.UTF8.GetString(dump.ToArray()));

                Assert.Equal(conn.ExecuteScalar<string>("SELECT GROUP_CONCAT(descricao ORDER BY id) FROM gestor.produto"),
                    conn.ExecuteScalar<string>("SELECT GROUP_CONCAT(descricao ORDER BY id) FROM gestor_restaurado.produto"));
                Assert.Equal(conn.ExecuteScalar<int>("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = 'gestor'"),
                    conn.ExecuteScalar<int>("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = 'gestor_restaurado'"));
            }
        }

        [Fact]
        public void BackupOnline_EnviaOZipAApiComAChave_EComAApiForaDoArNadaRegistra()
        {
            var agendamento = Agendar("Online", "10:00", chave: "CHAVE123");
            // Nothing listens on this address yet, so the first run throws HttpRequestException
            // and must record nothing.
            Servico.API_URL = "http://127.0.0.1:4290";

            Assert.ThrowsAny<HttpRequestException>(() => new BackupOnlineJob().Execute("gestor", agendamento, "CHAVE123").GetAwaiter().GetResult());
            Assert.Equal(0, Backups(agendamento, "Online"));

            // BackupApi is started on that same address and stores uploads under the test folder.
            var api = Process.Start(new ProcessStartInfo("dotnet", $"BackupApi.dll --urls {Servico.API_URL} --Pasta {_pasta}") { WorkingDirectory = Ambiente.Pasta, UseShellExecute = false });
            try
            {
                // Retries up to 100 times, 300 ms apart, while the API starts; Enviar turns a
                // connection failure into false.
                for (var i = 0; i < 100 && !Enviar(agendamento); i++)
                    Thread.Sleep(300);

                // Uploads are stored in a subfolder named after the access key.
                var recebido = Assert.Single(Directory.GetFiles(Path.Combine(_pasta, "CHAVE123")));
                Assert.True(ZipFile.IsZipFile(recebido));
                // The zip built in the temp folder for the upload must be gone afterwards.
                Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), Path.GetFileName(recebido))));
                Assert.Equal(1, Backups(agendamento, "Online"));
            }
            finally
            {
                // Killed in finally so that a failed assertion does not leave the API running.
                api.Kill();
            }
        }

        private static bool Enviar(int agendamento)
        {
            try
            {
                new BackupOnlineJob().Execute("gestor", agendamento, "CHAVE123").GetAwaiter().GetResult();
                return true;
            }
            catch (HttpRequestException)
            {
                return false;
            }
        }
    }
}
