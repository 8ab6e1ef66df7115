/*
 * Checks the running service process itself: what its first start created and logged, that Swagger
 * and the recurring backup schedule are served, and that SIGTERM stops it so that a restart reads
 * the INI file.
 */
using Dapper;
using System.IO;
using System.Linq;
using Xunit;

namespace GestorSvcCore.Tests
{
    [Collection("Servico")]
    public class ServicoTests
    {
        private readonly ServicoFixture _servico;

        public ServicoTests(ServicoFixture servico)
        {
            _servico = servico;
        }

        [Fact]
        public void Inicio_CriaDeskserverComConexaoPadrao_EscreveLog_EAtendeSwagger()
        {
            using (var conn = Ambiente.Conectar("deskserver"))
            {
                // The fixture dropped deskserver, so this row comes from the service's own start,
                // with the default connection to gestor.
                var conexoes = conn.Query<(string Descricao, string NomeDB)>("SELECT descricao, nomedb FROM conexao").ToList();
                Assert.Equal(new[] { ("SERVIDOR LOCAL", "gestor") }, conexoes);
            }

            Assert.Contains("Serviço inicializado!", Ler(_servico.ArquivoLog));
            Assert.True(_servico.Get("swagger/index.html").IsSuccessStatusCode);

            // O agendamento dos backups roda uma vez a cada três horas (no minuto 0).
            Assert.Contains("0 */3 * * *", _servico.Get("hangfire/recurring").Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void Sigterm_ParaOServico_EONovoInicioUsaOIniECarregaAsConexoes()
        {
            // Stops the shared process; Iniciar below starts a new one so that later tests still
            // have a service.
            _servico.Parar();
            Assert.Contains("Serviço parado!", Ler(_servico.ArquivoLog));

            File.WriteAllText(Path.Combine(Ambiente.Pasta, "GestorSvcCore.ini"), "[ConfigDaemonINI]\nPorta=3306\n");
            _servico.Iniciar();

            var log = Ler(_servico.ArquivoLog);
            // The day's log holds both starts. Exactly one line about assuming the default port
            // means only the first start, which ran without the INI, logged it.
            Assert.Contains("1 conexões inicializadas", log);
            Assert.Single(log.Split('\n'), l => l.Contains("assumindo a porta padrão"));
        }

        private static string Ler(string arquivo)
        {
            // FileShare.ReadWrite allows the file to be read while the service still holds it open
            // for writing.
            using (var leitor = new StreamReader(new FileStream(arquivo, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return leitor.ReadToEnd();
        }
    }
}
