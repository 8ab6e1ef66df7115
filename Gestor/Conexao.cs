using MySql.Data.MySqlClient;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using Dapper;

namespace Gestor
{
    /// <summary>
    /// Dados de acesso a um banco de dados MariaDB/MySQL.
    /// </summary>
    public class DadosConexao
    {
        public string Servidor { get; set; }
        public int Porta { get; set; }
        public string BancoDados { get; set; }
        public string Descricao { get; set; }
    }

    /// <summary>
    /// Conexão atual do Gestor. Todas as strings de conexão usam a conta fixa do sistema.
    /// </summary>
    public static class Conexao
    {
        public const string USUARIO_DB = "gestorsvc";
        public const string SENHA_DB = "Gestor#Svc2019";
        public const int PORTA_PADRAO = 3306;

        private static readonly AsyncLocal<IDbConnection> _conexao = new AsyncLocal<IDbConnection>();

        // O banco trocado com 'trocarCS' vale só para o fluxo que o trocou (cada job de backup o seu).
        private static readonly AsyncLocal<DadosConexao> _dadosTrocados = new AsyncLocal<DadosConexao>();
        private static DadosConexao _dadosConexao;

        public static DadosConexao DadosConexao => _dadosTrocados.Value ?? _dadosConexao;

        /// <summary>
        /// Define os dados de conexão atuais. Com 'trocarCS' apenas o servidor e o banco de dados são
        /// trocados, mantendo a porta atual, só para o fluxo atual. Com 'fazerLogon' a conexão é aberta
        /// para validar o acesso.
        /// </summary>
        public static void Inicializar(DadosConexao dados, bool trocarCS = false, bool fazerLogon = false)
        {
            if (trocarCS && DadosConexao != null)
            {
                dados = new DadosConexao
                {
                    Servidor = dados.Servidor ?? DadosConexao.Servidor,
                    Porta = DadosConexao.Porta,
                    BancoDados = dados.BancoDados,
                    Descricao = dados.Descricao ?? DadosConexao.Descricao
                };
            }

            if (dados.Porta == 0)
                dados.Porta = PORTA_PADRAO;

            if (trocarCS)
                _dadosTrocados.Value = dados;
            else
                _dadosConexao = dados;

            if (fazerLogon)
            {
                using (var conn = new MySqlConnection(GetCurrentConnectionString()))
                    conn.Open();
            }
        }

        public static string GetConnectionString(string servidor, string banco, int porta)
        {
            var builder = new MySqlConnectionStringBuilder
            {
                Server = servidor,
                Port = (uint)(porta == 0 ? PORTA_PADRAO : porta),
                UserID = USUARIO_DB,
                Password = SENHA_DB,
                SslMode = MySqlSslMode.None,
                CharacterSet = "utf8mb4"
            };

            if (!string.IsNullOrEmpty(banco))
                builder.Database = banco;

            return builder.ConnectionString;
        }

        public static string GetCurrentConnectionString()
        {
            if (DadosConexao == null)
                throw new Exception("A conexão com o banco de dados não foi inicializada.");

            return GetConnectionString(DadosConexao.Servidor, DadosConexao.BancoDados, DadosConexao.Porta);
        }

        /// <summary>
        /// Conexão entregue pela API para as chamadas do Gestor de uma requisição (null para usar
        /// a string de conexão atual). Vale só para o fluxo que a definiu, o da requisição.
        /// </summary>
        public static void SetConexao(IDbConnection conexao)
        {
            _conexao.Value = conexao;
        }

        public static IDbConnection GetConexao()
        {
            return _conexao.Value;
        }

        /// <summary>
        /// Cria o banco de dados quando não existir, cada classe [Table] do assembly como tabela e as
        /// colunas que faltarem nas tabelas existentes.
        /// </summary>
        public static void AdaptarDB(Assembly assembly, DadosConexao dados)
        {
            using (var conn = new MySqlConnection(GetConnectionString(dados.Servidor, null, dados.Porta)))
            {
                conn.Open();
                conn.Execute($"CREATE DATABASE IF NOT EXISTS `{dados.BancoDados}`");
                conn.ChangeDatabase(dados.BancoDados);

                foreach (var tipo in assembly.GetTypes().Where(t => t.GetCustomAttribute<TableAttribute>() != null))
                {
                    var tabela = Mapeamento.Tabela(tipo);
                    var colunas = Mapeamento.Colunas(tipo).Where(p => p.Name != nameof(Models.Core.ModeloBase.Id)).ToList();

                    var definicoes = new[] { "`id` INT NOT NULL AUTO_INCREMENT PRIMARY KEY" }
                        .Concat(colunas.Select(p => $"`{Mapeamento.NomeColuna(p)}` {TipoColuna(p.PropertyType)}"));

                    conn.Execute($"CREATE TABLE IF NOT EXISTS `{tabela}` ({string.Join(", ", definicoes)})");

                    var existentes = conn.Query<string>("SELECT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = @banco AND TABLE_NAME = @tabela",
                        new { banco = dados.BancoDados, tabela }).ToList();

                    foreach (var coluna in colunas.Where(p => !existentes.Contains(Mapeamento.NomeColuna(p), StringComparer.OrdinalIgnoreCase)))
                        conn.Execute($"ALTER TABLE `{tabela}` ADD COLUMN `{Mapeamento.NomeColuna(coluna)}` {TipoColuna(coluna.PropertyType)}");
                }
            }
        }

        private static string TipoColuna(Type tipo)
        {
            var t = Nullable.GetUnderlyingType(tipo) ?? tipo;

            if (t.IsEnum) return "VARCHAR(30) NULL";
            if (t == typeof(int)) return "INT NULL";
            if (t == typeof(long)) return "BIGINT NULL";
            if (t == typeof(decimal) || t == typeof(double)) return "DECIMAL(15,4) NULL";
            if (t == typeof(bool)) return "TINYINT(1) NOT NULL DEFAULT 0";
            if (t == typeof(DateTime)) return "DATETIME NULL";
            return "VARCHAR(255) NULL";
        }
    }
}
