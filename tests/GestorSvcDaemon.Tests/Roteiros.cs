/*
 * Runs one named script against the daemon's own windows. The script runs on a background thread
 * while the daemon's entry point runs the UI on the main STA thread. Each script uses Robo to wait
 * for forms, fill controls, click buttons and answer message boxes, printing tagged lines such as
 * GRADE, DADOS and SITUACAO. A successful script prints FIM; any exception prints ERRO and ends
 * the process with exit code 1.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using GestorSvcDaemon.Modelos;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace GestorSvcDaemon.Tests
{
    /// <summary>
    /// 'GestorSvcDaemon.Tests.exe ROTEIRO' inicia o daemon (o seu Program.Main, na pasta do daemon) e o
    /// roteiro age sobre as suas janelas, escrevendo na saída o que vê.
    /// </summary>
    public static class Roteiros
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // The first argument must name a public static method here; an unknown name yields
            // null, so the later Invoke throws inside the try and ends with ERRO.
            var roteiro = typeof(Roteiros).GetMethod(args[0]);

            // The script thread starts before the entry point so it can already be waiting for
            // windows; being a background thread, it does not keep the process alive by itself.
            new Thread(() =>
            {
                try
                {
                    // Scripts must take no parameters; exceptions they throw arrive wrapped in a
                    // TargetInvocationException, whose text is what ERRO prints.
                    roteiro.Invoke(null, null);
                    Console.WriteLine("FIM");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("ERRO: " + ex);
                    // Exiting explicitly is needed because the UI thread would otherwise keep
                    // running after the script failed.
                    Environment.Exit(1);
                }
            }) { IsBackground = true }.Start();

            // The daemon's forms are created on this thread, which is why every script reads and
            // writes controls through Invoke; passing null arguments fits only a parameterless
            // entry point.
            typeof(frmPrincipal).Assembly.EntryPoint.Invoke(null, null);
        }

        private static frmPrincipal Principal()
        {
            var principal = Robo.Esperar<frmPrincipal>();
            Console.WriteLine("JANELA: " + principal.Invoke(new Func<string>(() => principal.Text)));
            return principal;
        }

        /// <summary>
        /// Closing is queued asynchronously, so the script does not wait for the window to close.
        /// </summary>
        private static void Fechar(Form janela) => janela.BeginInvoke(new Action(janela.Close));

        private static void Grade(frmPrincipal principal) =>
            Robo.NaInterface(principal, () =>
            {
                foreach (DataGridViewRow linha in Robo.Controle<GridControl>(principal, "gridConexao").Rows)
                    Console.WriteLine($"GRADE: {linha.Cells[0].Value}|{linha.Cells[1].Value}");
            });

        public static void Cancelar()
        {
            var configuracao = Robo.Esperar<frmConfigurarConexao>();
            Robo.Clicar(configuracao, "Cancelar");
            Robo.Responder("OK");
        }

        public static void Configurar()
        {
            var configuracao = Robo.Esperar<frmConfigurarConexao>();
            Robo.NaInterface(configuracao, () => Robo.Controle<NumericUpDown>(configuracao, "nudPorta").Value = 3306);
            Robo.Clicar(configuracao, "OK");

            Fechar(Principal());
        }

        /// <summary>
        /// The abrir action decides how the data form is opened (button or simulated double click).
        /// The values the form already shows are printed before being overwritten, and the save
        /// confirmation is acknowledged before waiting for the main window.
        /// </summary>
        private static void Cadastrar(frmPrincipal principal, Action abrir, string descricao, string banco)
        {
            abrir();
            var dados = Robo.Esperar<frmDadosConexao>();
            Robo.NaInterface(dados, () =>
            {
                Console.WriteLine($"DADOS: {Robo.Controle<TextBox>(dados, "txtDescricao").Text}|{Robo.Controle<TextBox>(dados, "txtNomeDB").Text}");
                Robo.Controle<TextBox>(dados, "txtDescricao").Text = descricao;
                Robo.Controle<TextBox>(dados, "txtNomeDB").Text = banco;
            });
            Robo.Clicar(dados, "Salvar");
            Robo.Responder("OK");
            Robo.Esperar(f => f == principal);
        }

        private static void Selecionar(frmPrincipal principal, string descricao) =>
            Robo.NaInterface(principal, () =>
            {
                var grade = Robo.Controle<GridControl>(principal, "gridConexao");
                // Single throws if no row, or more than one row, has this description; the chosen
                // cell becomes current so the next action applies to that row.
                grade.CurrentCell = grade.Rows.Cast<DataGridViewRow>().Single(l => ((ConexaoDTO)l.DataBoundItem).Descricao == descricao).Cells[0];
            });

        public static void Conexoes()
        {
            var principal = Principal();
            Grade(principal);

            Cadastrar(principal, () => Robo.Clicar(principal, "Adicionar conexão"), "Filial 1", "filial1");
            Cadastrar(principal, () => Robo.Clicar(principal, "Adicionar conexão"), "Filial 2", "filial2");

            var grade = Robo.Controle<GridControl>(principal, "gridConexao");
            Selecionar(principal, "Filial 1");
            // The simulated event points at column 0, row 1.
            Cadastrar(principal, () => Robo.Simular(grade, "OnCellDoubleClick", new DataGridViewCellEventArgs(0, 1)), "Filial Um", "filial1");

            Selecionar(principal, "Filial 2");
            Robo.Clicar(principal, "Remover conexão");
            // The first removal is declined, so the second, via the Delete key, must still find
            // the row; Yes confirms it and OK acknowledges the result.
            Robo.Responder("No");
            Robo.Simular(grade, "OnKeyDown", new KeyEventArgs(Keys.Delete));
            Robo.Responder("Yes");
            Robo.Responder("OK");

            Thread.Sleep(500);
            Grade(principal);
            Fechar(principal);
        }

        public static void Api()
        {
            var principal = Principal();
            var opcao = Robo.Controle<CheckEdit>(principal, "chkHabilitarAPI");

            // API access is switched on and then off, and each change must raise a message box
            // before appsettings.json is printed.
            foreach (var habilitar in new[] { true, false })
            {
                Robo.NaInterface(principal, () => { opcao.Focus(); opcao.Checked = habilitar; });
                Robo.Responder("OK");
                Console.WriteLine("APPSETTINGS: " + File.ReadAllText(Path.Combine(Application.StartupPath, "appsettings.json")));
            }
            Fechar(principal);
        }

        private static void Situacao(frmPrincipal principal, string situacao)
        {
            var rotulo = Robo.Controle<Label>(principal, "lblSituacao");
            // The condition runs on the UI thread inside Esperar, polling every 100 ms for up to
            // 90 seconds before a TimeoutException ends the script with ERRO.
            Robo.Esperar(f => f == principal && rotulo.Text == situacao);
            Console.WriteLine("SITUACAO: " + situacao);
        }

        public static void Servico()
        {
            var principal = Principal();

            Situacao(principal, "O serviço não está instalado");
            Robo.Clicar(principal, "Instalar serviço");
            Situacao(principal, "O serviço está em execução");
            Robo.Clicar(principal, "Parar serviço");
            Situacao(principal, "O serviço está parado");
            Robo.Clicar(principal, "Iniciar serviço");
            Situacao(principal, "O serviço está em execução");

            Fechar(principal);
        }

        public static void ServicoEncerrado()
        {
            var principal = Principal();

            Situacao(principal, "O serviço não está instalado");
            Robo.Clicar(principal, "Instalar serviço");
            Robo.Responder("OK");
            // In this scenario, the installation shows a message and leaves the service stopped
            // rather than running.
            Situacao(principal, "O serviço está parado");

            Fechar(principal);
        }
    }
}
