/*
 * Tests shared library code in-process: schema creation with AdaptarDB, the generic CRUD
 * controller, per-flow connection state, INI files and report lookup. The schema and CRUD tests
 * point the static Conexao at a scratch database, gestor_teste, so the seeded gestor data the
 * running service uses is left alone. The flow and report tests initialize Conexao against gestor.
 */
using Dapper;
using Gestor;
using Gestor.Classes;
using Gestor.Controllers.Core;
using Gestor.Controllers.Sistema;
using GestorSvcCore.DTO.Geral;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace GestorSvcCore.Tests
{
    [Collection("Servico")]
    public class GestorTests
    {
        /// <summary>
        /// Connection data for the scratch database, which AdaptarDB creates from the service
        /// assembly's models.
        /// </summary>
        private static readonly DadosConexao DADOS = new DadosConexao { Servidor = "127.0.0.1", Porta = 3306, BancoDados = "gestor_teste" };

        [Fact]
        public void AdaptarDB_CriaOBancoEAsTabelas_EAcrescentaAsColunasQueFaltam()
        {
            using (var conn = Ambiente.Conectar(null))
                conn.Execute("DROP DATABASE IF EXISTS gestor_teste");

            // The first call creates the database and tables; after a column is dropped, the
            // second call adds it back.
            Conexao.AdaptarDB(typeof(Servico).Assembly, DADOS);

            using (var conn = Ambiente.Conectar("gestor_teste"))
            {
                conn.Execute("ALTER TABLE conexao DROP COLUMN nomedb");
                Conexao.AdaptarDB(typeof(Servico).Assembly, DADOS);

                // Column names are sorted alphabetically, so the dropped nomedb must appear again
                // after id.
                Assert.Equal(new[] { "descricao", "id", "nomedb" }, conn.Query<string>(
                    "SELECT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = 'gestor_teste' AND TABLE_NAME = 'conexao' ORDER BY COLUMN_NAME"));
            }
        }

        [Fact]
        public void Salvar_InsereComIdZero_AtualizaComId_ERemove()
        {
            Conexao.AdaptarDB(typeof(Servico).Assembly, DADOS);
            Conexao.Inicializar(DADOS);
            var controller = new CRUDController();

            var conexao = new ConexaoDTO { Descricao = "Filial", NomeDB = "filial" };
            // An id of 0 means insert, and Salvar writes the new id back into the object.
            controller.Salvar(conexao);
            Assert.True(conexao.Id > 0);

            conexao.Descricao = "Filial centro";
            // A non-zero id means an update of the same row.
            controller.Salvar(conexao);
            Assert.Equal("Filial centro", controller.GetAll<ConexaoDTO>().Single(c => c.Id == conexao.Id).Descricao);
            Assert.Equal("filial", controller.Get<ConexaoDTO>(conexao.Id).NomeDB);

            controller.Remover(conexao);
            // The filtered Get, which takes its parameters from the object, returns null once the
            // row is removed.
            Assert.Null(controller.Get<ConexaoDTO>("id = @Id", conexao));
        }

        [Fact]
        public void ConexaoUsuarioEBancoDefinidosNumFluxo_NaoValemParaOutro()
        {
            Conexao.Inicializar(new DadosConexao { Servidor = "127.0.0.1", BancoDados = "gestor" });

            using (var conn = Ambiente.Conectar())
                Task.Run(() =>
                {
                    // The connection, user and switched database set inside the task belong to
                    // that flow only. Back on the test thread none of them is visible and the
                    // database is still gestor.
                    Conexao.SetConexao(conn);
                    AppInfo.Usuario = new Gestor.Models.Pessoas.Pessoa();
                    Conexao.Inicializar(new DadosConexao { BancoDados = "deskserver" }, trocarCS: true);
                }).Wait();

            Assert.Null(Conexao.GetConexao());
            Assert.Null(AppInfo.Usuario);
            Assert.Equal("gestor", Conexao.DadosConexao.BancoDados);
        }

        [Fact]
        public void RegistroINI_GravadoELido_EIlegivel_DevolveNull()
        {
            var arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");

            // Porta is written and read back; a non-numeric value, written next, makes the reader
            // return null instead of throwing.
            Util.GravarRegistroINI(new ConfigDaemonINI { Porta = 3307 }, arquivo, true);
            Assert.Equal(3307, Util.LerRegistroINI<ConfigDaemonINI>(arquivo).Porta);

            File.WriteAllText(arquivo, "[ConfigDaemonINI]\nPorta=abc\n");
            Assert.Null(Util.LerRegistroINI<ConfigDaemonINI>(arquivo));
        }

        [Fact]
        public void RelatorioDeModuloNaoRegistrado_Falha()
        {
            Conexao.Inicializar(new DadosConexao { Servidor = "127.0.0.1", BancoDados = "gestor" });

            // An unknown module name throws a plain Exception that names the module.
            var erro = Assert.Throws<Exception>(() => new RelatorioController().GerarRelatorioModulo("Inexistente", new GerarRelatorioArgs()));
            Assert.Equal("Nenhum relatório registrado para o módulo 'Inexistente'.", erro.Message);
        }
    }
}
