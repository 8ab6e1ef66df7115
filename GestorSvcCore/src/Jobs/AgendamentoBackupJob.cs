using Gestor;
using Gestor.Controllers.Core;
using Gestor.Enums;
using Gestor.Models.Sistema;
using GestorSvcCore.DTO.Geral;
using Hangfire;
using Hangfire.Storage;
using System;
using System.Linq;

namespace GestorSvcCore.Jobs
{
    public class AgendamentoBackupJob
    {
        /// <summary>
        /// Builds "minute hour * * days": days "1, 3,5" with time "08:30" gives "30 08 * * 1,3,5",
        /// while an empty list or exactly seven entries gives "0-7"; seconds such as "08:30:00" are
        /// ignored.
        /// </summary>
        private string GetExpressaoCRON(string diaSemana, string horario)
        {
            if (string.IsNullOrEmpty(diaSemana))
                diaSemana = "1,2,3,4,5,6,7";

            var diasTrabalho = diaSemana.Split(',');

            var todosDias = diasTrabalho.Length == 7;

            var diasSemana = string.Empty;

            // Verifica se o Backup é executado em todos os dias da semana
            if (todosDias)
                diasSemana = "0-7";
            else
                diasSemana = diaSemana.Replace(" ", "");

            var partesHorario = horario.Split(':');

            // A time without a colon, such as "0830", splits into one part and ends scheduling for
            // the rest of this database's rows.
            if (partesHorario.Length <= 1)
                throw new Exception("Erro ao efetuar parse do horário CRON: " + horario);

            var hora = partesHorario[0];

            var minuto = partesHorario[1];

            return $"{minuto} {hora} * * {diasSemana}";
        }

        public void Execute()
        {
            try
            {
                // Remove anteriores
                using (var conn = Hangfire.JobStorage.Current.GetConnection())
                {
                    // Substring matching catches every id built below, so schedules of deleted
                    // rows or removed databases do not linger; "agendamento-backup-job" itself
                    // never matches.
                    var recurringJobs = conn.GetRecurringJobs()
                        .Where(x => x.Id.Contains("backup-servidor") || x.Id.Contains("backup-online")).ToList();

                    foreach (var item in recurringJobs)
                        RecurringJob.RemoveIfExists(item.Id);
                }

                // Old schedules are already gone here, so an empty list leaves no backup scheduled
                // at all.
                if (Servico.Conexoes.Count == 0)
                {
                    Servico.Log.Information("Nenhuma conexão informada, a tarefa será encerrada.");
                    return;
                }

                // Percorre cada conexão cadastrada
                foreach (var dadosConexao in Servico.Conexoes)
                {
                    // Um erro (horário inválido, banco inacessível) deixa sem agendamento só este
                    // banco de dados; os seguintes são agendados.
                    try
                    {
                        Conexao.Inicializar(new DadosConexao()
                        {
                            Servidor = "127.0.0.1",
                            BancoDados = dadosConexao.NomeDB
                        }, true);

                        // Busca os agendamentos de backup do banco de dados
                        var controller = new CRUDController();
                        var agendamentos = controller.GetAll<ConfiguracaoBackup>().ToList();

                        if (agendamentos.Count == 0)
                        {
                            Servico.Log.Information($"Nenhum agendamento de backup para o banco de dados {dadosConexao.NomeDB}.");
                            continue;
                        }

                        foreach (var agendamento in agendamentos.Where(x => x.Destino == DestinoBackupEnum.Servidor))
                        {
                            // The id joins database name and row id, so a rerun replaces each
                            // row's schedule instead of duplicating it.
                            var jobName = $"backup-servidor-job-{dadosConexao.NomeDB}-{agendamento.Id}";

                            // Hangfire stores the call's arguments at registration, so a changed
                            // path takes effect only after this job runs again.
                            RecurringJob.AddOrUpdate<BackupServidorJob>(jobName, x => x.Execute(dadosConexao.NomeDB, agendamento.Id, agendamento.Caminho), GetExpressaoCRON(agendamento.DiaSemana, agendamento.Horario), TimeZoneInfo.Local, "default");

                            Servico.Log.Information($"Backup no servidor (Cód.: {agendamento.Id}) para o banco de dados {dadosConexao.NomeDB})");
                        }

                        foreach (var agendamento in agendamentos.Where(x => x.Destino == DestinoBackupEnum.Online))
                        {
                            var jobName = $"backup-online-job-{dadosConexao.NomeDB}-{agendamento.Id}";

                            RecurringJob.AddOrUpdate<BackupOnlineJob>(jobName, x => x.Execute(dadosConexao.NomeDB, agendamento.Id, agendamento.ChaveAcesso), GetExpressaoCRON(agendamento.DiaSemana, agendamento.Horario), TimeZoneInfo.Local, "default");

                            Servico.Log.Information($"Backup no servidor (Cód.: {agendamento.Id}) para o banco de dados {dadosConexao.NomeDB})");
                        }
                    }
                    catch (Exception ex)
                    {
                        Servico.Log.Error($"Erro ao agendar os backups do banco de dados {dadosConexao.NomeDB}: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                // Only failures outside the per-database loop, such as reading Hangfire storage,
                // reach here, and they end the whole run.
                Servico.Log.Error(ex.Message);
            }
        }
    }
}
