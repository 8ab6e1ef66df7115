// STAND-IN: MySqlBackup.NET para o MySql.Data (não servido). ExportToFile grava um dump que recria as
// tabelas (SHOW CREATE TABLE) e as suas linhas (INSERT) do banco de dados da conexão do comando.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace MySql.Data.MySqlClient
{
    public class MySqlBackup : IDisposable
    {
        private readonly MySqlCommand _comando;

        public MySqlBackup(MySqlCommand comando)
        {
            _comando = comando;
        }

        public void ExportToFile(string arquivo)
        {
            using (var saida = new StreamWriter(arquivo, false, new UTF8Encoding(false)))
            {
                saida.WriteLine("SET FOREIGN_KEY_CHECKS=0;");

                // Only base tables are dumped; views, routines, triggers and events are left out,
                // whereas MySqlBackup.NET exports them by default.
                foreach (var tabela in Ler("SHOW FULL TABLES WHERE Table_type = 'BASE TABLE'").Select(l => (string)l[0]).ToList())
                {
                    saida.WriteLine($"DROP TABLE IF EXISTS `{tabela}`;");
                    saida.WriteLine((string)Ler($"SHOW CREATE TABLE `{tabela}`").First()[1] + ";");

                    foreach (var linha in Ler($"SELECT * FROM `{tabela}`"))
                        saida.WriteLine($"INSERT INTO `{tabela}` VALUES ({string.Join(", ", linha.Select(Valor))});");
                }

                saida.WriteLine("SET FOREIGN_KEY_CHECKS=1;");
            }
        }

        private IEnumerable<object[]> Ler(string sql)
        {
            _comando.CommandText = sql;

            using (var leitor = _comando.ExecuteReader())
            {
                while (leitor.Read())
                {
                    var valores = new object[leitor.FieldCount];
                    leitor.GetValues(valores);
                    yield return valores;
                }
            }
        }

        private static string Valor(object valor)
        {
            switch (valor)
            {
                case DBNull _: return "NULL";
                case bool b: return b ? "1" : "0";
                case DateTime d: return $"'{d:yyyy-MM-dd HH:mm:ss}'";
                case byte[] bytes: return bytes.Length == 0 ? "''" : "0x" + BitConverter.ToString(bytes).Replace("-", "");
                case string _: case TimeSpan _: case Guid _: break;
                case IFormattable numero: return numero.ToString(null, CultureInfo.InvariantCulture);
            }

            return "'" + MySqlHelper.EscapeString(Convert.ToString(valor, CultureInfo.InvariantCulture)) + "'";
        }

        public void Dispose()
        {
        }
    }
}
