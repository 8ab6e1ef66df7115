using Gestor;
using Gestor.Classes;
using Gestor.Controllers.Core;
using Gestor.Enums;
using Gestor.Models.Core;
using Gestor.Models.Sistema;
using Hangfire;
using MySql.Data.MySqlClient;
using static GestorSvcCore.Servico;
using System;
using System.IO;

namespace GestorSvcCore.Jobs
{
    public class BackupServidorJob
    {
        public void Execute(string nomeDB, int agendamentoId, string diretorio)
        {
            Conexao.Inicializar(new DadosConexao { Servidor = "127.0.0.1", BancoDados = nomeDB }, trocarCS: true);

            var gestorController = new CRUDController();

            // DateTime.Today has no time part, so a second run on the same day for this
            // agendamentoId stops here.
            var jaBackupHoje = gestorController.ExisteRegistros<Backup>("agendamento_id = @agendamentoId AND data_backup = @dataAtual", new { agendamentoId, dataAtual = DateTime.Today }, "id");
            if (jaBackupHoje)
            {
                Log.Information("Agendamento já executado na data atual, o serviço será concluido.");
                return;
            }

            Log.Information("Iniciando backup da base de dados " + nomeDB);
            
            if (!Directory.Exists(diretorio))
            {
                Directory.CreateDirectory(diretorio);
            }
            if (!Directory.Exists(diretorio))
            {
                Log.Information("O diretório de backup '" + diretorio + "' não existe no servidor.");
                return;
            }

            string backupSqlPath = Path.GetTempFileName();
            // For nomeDB "loja" at 14:05, the name reads Backup_loja_dd_MM_yyyy_14_05_ followed by
            // an unpadded number from 0 to 998, since Next excludes 999; the suffix makes clashes
            // between runs in the same minute less likely.
            string nomeArquivo = "Backup_" + nomeDB + "_" + DateTime.Now.ToString("dd_MM_yyyy_HH_mm_") + new Random().Next(0, 999).ToString();

            using (var conexao = new MySqlConnection(Conexao.GetCurrentConnectionString()))
            using (var cmd = new MySqlCommand())
            using (var bk = new MySqlBackup(cmd))
            {
                cmd.Connection = conexao;
                // The connection must be open before the MySqlBackup export runs through cmd.
                conexao.Open();

                // ".zip" is appended after Combine, so the folder path and file name are joined
                // first.
                var backupCompletoPath = Path.Combine(diretorio, nomeArquivo) + ".zip";

                try
                {
                    bk.ExportToFile(backupSqlPath);

                    Util.ComprimirArquivo(backupSqlPath, backupCompletoPath, "Backup.sql", "<BACKUP_ZIP_PASSWORD>");
                }
                finally
                {
                    // The plain dump is removed once zipped (or on a failure); only the zip stays in the folder.
                    File.Delete(backupSqlPath);
                }

                // Caminho records where the zip was written. Unlike the online job, this row is
                // saved right after compression succeeds.
                var backupControl = new Backup()
                {
                    AgendamentoId = agendamentoId,
                    Caminho = backupCompletoPath,
                    Destino = DestinoBackupEnum.Servidor,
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
