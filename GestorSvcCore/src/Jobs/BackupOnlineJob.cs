/*
 * Backs up one MySQL database at most once per schedule and day, and uploads the result. Execute
 * first points the Gestor connection at the named database on localhost and returns early if a
 * Backup row for this schedule and today already exists. It then dumps the database to a temp
 * file, compresses that into a zip with a password, and posts the zip as multipart form data to
 * the backup API. A Backup row is saved only after a successful upload, so a failed upload leaves
 * no record and a later run on the same day is not skipped.
 */
using Gestor;
using Gestor.Classes;
using Gestor.Controllers.Core;
using Gestor.Enums;
using Gestor.Models.Core;
using Gestor.Models.Sistema;
using Hangfire;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using static GestorSvcCore.Servico;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using static Dapper.SqlMapper;
using System.Linq;

namespace GestorSvcCore.Jobs
{
    public class BackupOnlineJob
    {
        public const string API_BACKUP_PATH = "/api/app/backup";

        public async Task Execute(string nomeDB, int agendamentoId, string chaveAcesso)
        {
            // GetCurrentConnectionString below reads the connection set here, so this call must
            // run before the dump connection is built.
            Conexao.Inicializar(new DadosConexao { Servidor = "localhost", BancoDados = nomeDB }, trocarCS: true);

            var gestorController = new CRUDController();

            // DateTime.Today carries no time part, so this check is per calendar day for the given
            // agendamentoId.
            var jaBackupHoje = gestorController.ExisteRegistros<Backup>("agendamento_id = @agendamentoId AND data_backup = @dataAtual", new { agendamentoId, dataAtual = DateTime.Today }, "id");
            if (jaBackupHoje)
            {
                Log.Information("Agendamento já executado na data atual, o serviço será concluido.");
                return;
            }

            Log.Information("Iniciando backup (online) da base de dados " + nomeDB);
            
            // Both temp files are created empty up front; the dump is deleted once zipped (or on a
            // failure), the zip when its stream is closed after the upload.
            string backupSqlPath = Path.GetTempFileName();
            string backupZipPath = Path.GetTempFileName();

            using (var conexao = new MySqlConnection(Conexao.GetCurrentConnectionString()))
            using (var cmd = new MySqlCommand())
            using (var bk = new MySqlBackup(cmd))
            {
                cmd.Connection = conexao;
                // MySqlBackup exports through cmd, which needs this connection open before
                // ExportToFile runs.
                conexao.Open();
                try
                {
                    bk.ExportToFile(backupSqlPath);

                    Util.ComprimirArquivo(backupSqlPath, backupZipPath, "Backup.sql", "<BACKUP_ZIP_PASSWORD>");
                }
                finally
                {
                    File.Delete(backupSqlPath);
                }

                // FileShare.None keeps other processes off the zip while it is read, and
                // DeleteOnClose removes it on disposal even if the upload below throws.
                using (var fStream = new FileStream(backupZipPath, FileMode.Open, FileAccess.Read, FileShare.None, 4096, FileOptions.DeleteOnClose))
                using (var mStream = new MemoryStream())
                {
                    // The whole zip is copied into memory so it can be sent as one byte array;
                    // memory use grows with the size of the backup.
                    fStream.CopyTo(mStream);
                    
                    using (var client = new HttpClient())
                    {
                        var multipartContent = new MultipartFormDataContent();

                        var fileContent = new ByteArrayContent(mStream.ToArray());
                        fileContent.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/zip");

                        // The caller's access key and two fixed product strings go as form fields
                        // next to the file.
                        multipartContent.Add(new StringContent(chaveAcesso), "accessCode");
                        multipartContent.Add(new StringContent("GESTOR2019"), "productReference");
                        multipartContent.Add(new StringContent("BACKUPGESTOR2019"), "productCode");
                        // The uploaded file name is the temp file's own name, not a name built
                        // from the database.
                        multipartContent.Add(fileContent, "file", Path.GetFileName(backupZipPath));

                        var response = await client.PostAsync(Servico.API_URL + API_BACKUP_PATH, multipartContent);
                        // A non-success status throws with the response body as the message, which
                        // skips the Salvar below, so no Backup row is written for this run.
                        if (!response.IsSuccessStatusCode)
                        {
                            throw new Exception(await response.Content.ReadAsStringAsync());
                        }
                    }
                }

                // DhBackup gets today's date and HoraBackup the local time as a short string;
                // Usuario is the fixed service name.
                var backupControl = new Backup()
                {
                    AgendamentoId = agendamentoId,
                    Destino = DestinoBackupEnum.Online,
                    DhBackup = DateTime.Today,
                    HoraBackup = DateTime.Now.ToShortTimeString(),
                    Usuario = "GESTORSVC"
                };

                gestorController.Salvar(backupControl);

                Log.Information("Backup do banco " + nomeDB + " efetuado com sucesso.");
            }
        }
    }
}
