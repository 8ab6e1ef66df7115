using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraSplashScreen;

using Gestor;
using Gestor.Classes;
using Gestor.Properties;


namespace GestorSvcDaemon
{
    static class Program
    {
        /// <summary>
        /// WinForms dialogs and COM components require a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            //Inicializa as configurações da aplicação.
            Application.EnableVisualStyles();
            // Must run before any window or message box is created; otherwise WinForms throws
            // InvalidOperationException.
            Application.SetCompatibleTextRenderingDefault(false);

            // Tenta carregar as configurações de conexão do Banco de Dados.
            DadosConexao configuracoesConexao = CarregarConfigDaemon();

            // Null covers both an unreadable INI file and a setup form closed without confirming.
            if (configuracoesConexao == null)
            {
                XtraMessageBox.Show("O sistema não foi configurado e será finalizado.",
                                     "Gestor",
                                     MessageBoxButtons.OK,
                                     MessageBoxIcon.Asterisk);
                Environment.Exit(0);
                return;
            }

            FluentSplashScreenOptions opcoesSplashScreen = new FluentSplashScreenOptions
            {
                Title = "Gestor ERP",
                Subtitle = "Inicializando aplicação...",
                RightFooter = "Versão " + AppInfo.VersaoApp,
                LeftFooter = "Feito com ♥ por Cybevia Tecnologia" + Environment.NewLine +
                              "www.cybevia.example" + Environment.NewLine +
                              "0800 000 0000",
                Opacity = 130,
                OpacityColor = Color.DarkSlateBlue,
                LoadingIndicatorType = FluentLoadingIndicatorType.Ring,
            };

            // Define o logotipo da tela de boas-vindas.
            opcoesSplashScreen.LogoImageOptions.SvgImage = Resources.Logo_Cybevia_01;

            // Exibe o Splash-Screen
            SplashScreenManager.ShowFluentSplashScreen(opcoesSplashScreen);

            // Runs while the splash is visible; the splash closes only after this returns.
            Conexao.Inicializar(configuracoesConexao, fazerLogon: false);

            // Fecha o Splash-Screen
            SplashScreenManager.CloseForm();

            // Adapta o banco de dados (eventualmente ocorrerão mudanças entre uma
            // versão e outra, nas tabelas).
            Conexao.AdaptarDB(Assembly.GetExecutingAssembly(), configuracoesConexao);

            // Exibe o menu principal.
            Application.Run(new frmPrincipal());
        }

        /// <summary>
        /// Gerencia e retorna os dados de conexão que estiverem registrados no arquivo
        /// 'GestorSvcCore.ini'. Caso este arquivo não exista , exibe a tela para configuração
        /// dos dados de conexão com a base de dados e caso o usuário confirme gravar o arquivo,
        /// retorna os dados de conexão.
        /// </summary>
        private static DadosConexao CarregarConfigDaemon()
        {
            // Only Porta is ever read from the INI file or the setup form. Server, database and
            // description always keep these defaults.
            DadosConexao configuracoesConexao = new DadosConexao
            {
                Servidor = "127.0.0.1",
                Porta = 3306,
                BancoDados = "deskserver",
                Descricao = "Banco de dados padrão DESKSERVER",
            };

            // Verifica qual é o caminho do EXE, para que seja possível saber qual diretório está sendo
            // trabalhado.
            string arquivoConfiguracao = Path.Combine(Application.StartupPath, "GestorSvcCore.ini");

            // Caso já seja identificado o arquivo de configuração.
            if (File.Exists(arquivoConfiguracao))
            {
                // A null result means the file exists but could not be read. Startup ends without
                // showing the setup form, so the file is left as it is.
                ConfigDaemonINI dadosINI = Util.LerRegistroINI<ConfigDaemonINI>(arquivoConfiguracao);

                if (dadosINI == null)
                {
                    return null;
                }

                // Ajustes para que seja possível trabalhar com os dados de configuração que estão no arquivo .INI
                configuracoesConexao.Porta = dadosINI.Porta;

                return configuracoesConexao;
            }
            else
            {
                using (frmConfigurarConexao formConfiguracoes = new frmConfigurarConexao())
                {
                    // Caso o usuário confirme à gravação no formulário de configuração das conexões.
                    if (formConfiguracoes.ShowDialog() == DialogResult.OK)
                    {
                        // Constrói o arquivo de configuração para o daemon.
                        Util.GravarRegistroINI(new ConfigDaemonINI
                        {
                            Porta = formConfiguracoes.Porta,
                        },
                        arquivoConfiguracao,
                        true);

                        // The port used now is the same one just saved, so this run and later runs
                        // agree.
                        configuracoesConexao.Porta = formConfiguracoes.Porta;

                        // Devolve as configurações carregadas.
                        return configuracoesConexao;
                    }
                    // On cancel nothing is written, so the setup form appears again on the next
                    // run.
                    return null;
                }
            }
        }
    }
}
