/*
 * Company, backup and report models: ConfiguracaoBackup holds a backup schedule and destination,
 * Backup holds one backup record, and Relatorio holds one report layout per module.
 */
using Gestor.Enums;
using Gestor.Models.Core;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Gestor.Models.Sistema
{
    /// <summary>
    /// Only the inherited Id is mapped; the current company lives in AppInfo.Empresa.
    /// </summary>
    [Table("empresa")]
    public class Empresa : ModeloBase
    {
    }

    [Table("configuracao_backup")]
    public class ConfiguracaoBackup : ModeloBase
    {
        /// <summary>
        /// Saved as the member name, "Servidor" or "Online", in a VARCHAR column.
        /// </summary>
        [Column("destino")]
        public DestinoBackupEnum Destino { get; set; }
        [Column("caminho")]
        public string Caminho { get; set; }
        [Column("chave_acesso")]
        public string ChaveAcesso { get; set; }
        /// <summary>
        /// Dias da semana separados por vírgula (vazio para todos).
        /// </summary>
        [Column("dia_semana")]
        public string DiaSemana { get; set; }
        /// <summary>
        /// Horário no formato HH:mm.
        /// </summary>
        [Column("horario")]
        public string Horario { get; set; }
    }

    [Table("backup")]
    public class Backup : ModeloBase
    {
        [Column("agendamento_id")]
        public int AgendamentoId { get; set; }
        [Column("destino")]
        public DestinoBackupEnum Destino { get; set; }
        [Column("caminho")]
        public string Caminho { get; set; }
        /// <summary>
        /// Date and hour are kept apart: the hour as text next to the DATETIME date.
        /// </summary>
        [Column("data_backup")]
        public DateTime DhBackup { get; set; }
        [Column("hora_backup")]
        public string HoraBackup { get; set; }
        [Column("usuario")]
        public string Usuario { get; set; }
    }

    /// <summary>
    /// Relatório do Gestor registrado no banco de dados para um módulo.
    /// </summary>
    [Table("relatorio")]
    public class Relatorio : ModeloBase
    {
        /// <summary>
        /// Lookup key used by SistemaController and RelatorioController.
        /// </summary>
        [Column("modulo")]
        public string Modulo { get; set; }
        [Column("layout")]
        public string Layout { get; set; }
    }
}
