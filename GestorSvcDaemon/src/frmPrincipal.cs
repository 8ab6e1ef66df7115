/*
 * A Windows service control panel: it lists database connections in a grid, installs, starts and
 * stops the service process that sits beside this executable, and turns the service's API on or
 * off in its settings file. On load it reads the connections and queries the service state. That
 * state is cached in _status, which decides what btnAcao does on the next click. Service actions
 * and settings writes run through Util overlays, and each returns a delegate that refreshes the
 * screen or shows a message afterwards. Connection edits and API changes only affect a running
 * service after it restarts.
 */
using DevExpress.XtraEditors;
using Gestor;
using Gestor.Classes;
using Gestor.Controllers.Core;
using Gestor.Models.Core;
using GestorSvcDaemon.Modelos;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Windows.Forms;

namespace GestorSvcDaemon
{
    public partial class frmPrincipal : XtraForm
    {
        /// <summary>
        /// One name serves as both the service name given to the service controller and the
        /// executable file name, so PATH_PROCESSO becomes the startup folder plus
        /// GestorSvcCore.exe.
        /// </summary>
        private static string NOME_PROCESSO = "GestorSvcCore";
        private static string PATH_PROCESSO = Path.Combine(Application.StartupPath, $"{NOME_PROCESSO}.exe");
        private static string APIConfigPath = Path.Combine(Application.StartupPath, "appsettings.json");

        /// <summary>
        /// Null means the service was not found when the status was last read. Only
        /// AlterarSituacaoServico sets this field, and btnAcao_Click branches on its value.
        /// </summary>
        private ServiceControllerStatus? _status;


        public frmPrincipal()
        {
            InitializeComponent();

            // Setting Checked here raises CheckedChanged, but the ContainsFocus check in that
            // handler stops this from rewriting the settings file.
            var cfg = CarregarConfig();
            this.chkHabilitarAPI.Checked = cfg.HabilitarAPI;
        }

        private ServiceControllerStatus GetStatusServico()
        {
            // The ServiceController constructor does not check that the service exists. Reading
            // Status does, and throws InvalidOperationException when the service is missing, which
            // AtualizarStatusServico relies on.
            using var sc = new ServiceController(NOME_PROCESSO);
            return sc.Status;
        }

        /// <summary>
        /// Sets the label and button caption together, so the button text always names the action
        /// btnAcao_Click will take for the cached status.
        /// </summary>
        private void AlterarSituacaoServico(ServiceControllerStatus? status)
        {
            _status = status;

            if (!status.HasValue)
            {
                this.lblSituacao.Text = "O serviço não está instalado";
                this.btnAcao.Text = "Instalar serviço";
                return;
            }

            // Pending states such as StartPending or StopPending fall to the default case; the
            // button then only refreshes the status.
            switch (status.Value)
            {
                case ServiceControllerStatus.Stopped:
                    this.lblSituacao.Text = "O serviço está parado";
                    this.btnAcao.Text = "Iniciar serviço";
                    break;
                case ServiceControllerStatus.Running:
                    this.lblSituacao.Text = "O serviço está em execução";
                    this.btnAcao.Text = "Parar serviço";
                    break;
                case ServiceControllerStatus.Paused:
                    this.lblSituacao.Text = "O serviço está pausado";
                    this.btnAcao.Text = "Iniciar serviço";
                    break;
                default:
                    this.lblSituacao.Text = "O serviço está mudando de situação, aguarde";
                    this.btnAcao.Text = "Atualizar situação";
                    break;
            }
        }

        /// <summary>
        /// Reads the service status and shows it. Any InvalidOperationException becomes a null
        /// status, which the screen shows as "not installed" and which makes the next button click
        /// install the service.
        /// </summary>
        private void AtualizarStatusServico()
        {
            ServiceControllerStatus? status = null;
            try
            {
                status = GetStatusServico();
            }
            catch (InvalidOperationException)
            {
                // serviço não instalado
            }
            AlterarSituacaoServico(status);
        }

        private void frmPrincipal_Load(object sender, EventArgs e)
        {
            Util.ExecutarComOverlay(this, () =>
            {
                // Connections are loaded before the status, and both happen inside a single
                // overlay.
                AtualizarConexoes();

                AtualizarStatusServico();
            });
        }

        /// <summary>
        /// The same controller both lists connections for the grid and removes them.
        /// </summary>
        CRUDController crudController = new CRUDController();
        private void AtualizarConexoes()
        {
            this.gridConexao.DataSource = crudController.GetAll<ConexaoDTO>();
        }

        /// <summary>
        /// A null conexao opens the dialog for a new connection. The restart notice and the grid
        /// reload run however the dialog was closed, including on cancel.
        /// </summary>
        private void EditarConexao(ConexaoDTO conexao = null)
        {
            using (var frm = new frmDadosConexao())
            {
                frm.Conexao = conexao;
                frm.ShowDialog();

                XtraMessageBox.Show($"As alterações só serão aplicadas após reiniciar o serviço (se estiver em execução)", "Gestor",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                AtualizarConexoes();
            }
        }

        private void btnAdicionarConexao_Click(object sender, EventArgs e)
        {
            this.EditarConexao();
        }

        private void gvConexao_DoubleClick(object sender, EventArgs e)
        {
            // GetFocusedRow gives null when no row has focus, so a double-click on an empty grid
            // does nothing.
            var conexao = gvConexao.GetFocusedRow() as ConexaoDTO;
            if (conexao != null)
            {
                this.EditarConexao(conexao);
            }
        }

        /// <summary>
        /// Only Yes removes anything; No and Cancel do nothing. Only the focused row is removed,
        /// even when several rows are selected.
        /// </summary>
        private void RemoverSelecionado()
        {
            var result = XtraMessageBox.Show("Confirma remoção da conexão selecionada?", "Gestor",
                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

            if (result == DialogResult.Yes)
            {
                var conexao = gvConexao.GetFocusedRow() as ConexaoDTO;
                if (conexao != null)
                {
                    this.crudController.Remover(conexao);

                    XtraMessageBox.Show($"As alterações só serão aplicadas após reiniciar o serviço (se estiver em execução)", "Gestor",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                    AtualizarConexoes();
                }
            }
        }

        private void gvConexao_KeyDown(object sender, KeyEventArgs e)
        {
            // The selection check avoids asking for confirmation when nothing is selected.
            if (e.KeyCode == Keys.Delete && this.gvConexao.SelectedRowsCount > 0)
            {
                this.RemoverSelecionado();
            }
        }

        private void btnRemoverConexao_Click(object sender, EventArgs e)
        {
            this.RemoverSelecionado();
        }

        private void Instalar()
        {
            try
            {
                using Process proc = new Process();
                // sc.exe needs the space after each "binPath=", "DisplayName=" and "start=". The
                // executable path is wrapped in escaped inner quotes so that a path with spaces
                // stays a single argument.
                proc.StartInfo = new ProcessStartInfo
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    FileName = "sc.exe",
                    Arguments = $"create {NOME_PROCESSO} binPath= \"\\\"{PATH_PROCESSO}\\\"\" DisplayName= \"Gestor - serviço em segundo plano\" start= delayed-auto"
                };
                proc.Start();
                proc.WaitForExit();

                var exitCode = proc.ExitCode;
                // sc.exe gives a non-zero exit code on failure, such as when the program lacks
                // administrator rights. That exit code is thrown here and shown by the catch
                // below.
                if (exitCode != 0)
                {
                    throw new Exception($"Erro ao instalar serviço, o sistema operacional retornou o código '{exitCode}'");
                }

                // After a successful install the service is started right away, so one click both
                // installs and runs it.
                this.Iniciar();
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show($"Erro ao instalar serviço, verifique se o aplicativo foi executado em modo Administrador e tente novamente.\nErro:\n{ex.Message}", "Gestor",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void Iniciar()
        {
            try
            {
                // The runtime config file must exist before the service process starts, because
                // the process needs it to find the DLLs under lib.
                this.VerificarRuntimeConfig();

                using var serv = new ServiceController(NOME_PROCESSO);
                serv.Start();
                try
                {
                    // Como o SCM, espera até 30 segundos; um serviço que para logo ao iniciar nunca
                    // chega a 'Running' e cai na verificação abaixo.
                    serv.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                }
                catch (System.ServiceProcess.TimeoutException)
                {
                }
                // After a timeout the service may still be StartPending. That case is not treated
                // as an error, and the status refresh that follows shows it as changing state.
                if (serv.Status == ServiceControllerStatus.Stopped)
                {
                    throw new Exception("O serviço foi encerrado de forma inesperada.");
                }
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show($"Erro ao iniciar serviço.\nMensagem:\n{ex.Message}", "Gestor",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void Parar()
        {
            try
            {
                using var sc = new ServiceController(NOME_PROCESSO);
                sc.Stop();
                // With no timeout given, this waits until the service reports Stopped, however
                // long that takes.
                sc.WaitForStatus(ServiceControllerStatus.Stopped);
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show($"Erro ao parar serviço.\nMensagem:\n{ex.Message}", "Gestor",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// verifica a exitência do arquivo "runtimeconfig.json"
        /// esse arquivo habilita o binario do executável a ler os componentes contidos nas dlls
        /// do gestor
        /// </summary>
        private void VerificarRuntimeConfig()
        {
            // The file is only written when it is missing. An existing file is never rewritten, so
            // later changes to the DLL list will not reach it unless the file is deleted.
            var pathRuntime = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"{NOME_PROCESSO}.runtimeconfig.json");
            if (!File.Exists(pathRuntime))
            {
                dynamic json = new JObject();
                // Each name returned by Consts.GetPathDllCore becomes an absolute path under the
                // lib folder, for example name X becomes BaseDirectory\lib\X. The runtime searches
                // these folders for assemblies.
                var pathsDlls = Consts.GetPathDllCore()
                    .Select(x => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lib", x))
                    .ToArray();

                json.runtimeOptions = new JObject();
                json.runtimeOptions.additionalProbingPaths = new JArray(pathsDlls);

                dynamic frameworkCore = new JObject();
                frameworkCore.name = "Microsoft.NETCore.App";
                frameworkCore.version = "5.0.2";

                dynamic frameworkDesktop = new JObject();
                frameworkDesktop.name = "Microsoft.WindowsDesktop.App";
                frameworkDesktop.version = "5.0.2";

                dynamic frameworkAspNet = new JObject();
                frameworkAspNet.name = "Microsoft.AspNetCore.App";
                frameworkAspNet.version = "5.0.2";

                json.runtimeOptions.includedFrameworks = new JArray(frameworkCore, frameworkDesktop, frameworkAspNet);
                json.runtimeOptions.tfm = "net5.0";

                var conteudoJson = (string)JsonConvert.SerializeObject(json);
                File.WriteAllText(pathRuntime, conteudoJson);
            }
        }

        private void btnAcao_Click(object sender, EventArgs e)
        {
            // The lambda returns a delegate that refreshes both the status and the grid. On an
            // exception it returns null instead, so no refresh delegate is handed back.
            Util.ExecutarComOverlayNovaThread(this, () =>
            {
                try
                {
                    // Instalar, Iniciar and Parar catch and show their own errors. The outer catch
                    // therefore mostly sees failures from the branching and the message boxes, and
                    // even after a failed action the refresh delegate is still returned.
                    if (!this._status.HasValue)
                    {
                        this.Instalar();
                    }
                    else if (this._status == ServiceControllerStatus.Paused ||
                        this._status == ServiceControllerStatus.Stopped)
                    {
                        this.Iniciar();
                    }
                    else if (this._status == ServiceControllerStatus.Running)
                    {
                        this.Parar();
                    }
                    else
                    {
                        XtraMessageBox.Show($"O serviço está mudando de situação ({this._status.Value}), a situação será atualizada.");
                    }
                    return () =>
                    {
                        this.AtualizarStatusServico();
                        this.AtualizarConexoes();
                    };
                }
                catch (Exception ex)
                {
                    XtraMessageBox.Show(ex.Message, "Gestor",
                         MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                    return null;
                }
            });
        }

        /// <summary>
        /// When the file is missing, a default AppSettingsJson is returned and nothing is written
        /// to disk.
        /// </summary>
        public AppSettingsJson CarregarConfig()
        {
            AppSettingsJson settings = null;
            if (File.Exists(APIConfigPath))
            {
                settings = JsonConvert.DeserializeObject<AppSettingsJson>(File.ReadAllText(APIConfigPath));
            }
            else
            {
                settings = new AppSettingsJson();
            }

            return settings;
        }

        /// <summary>
        /// Reads the whole settings file, changes it, and writes it back in full. Enabling the API
        /// fills in a Default connection string only when none exists, and a new GUID secret only
        /// when the secret is empty. Disabling just clears the flag and keeps both values.
        /// </summary>
        private void HabilitarAPI(bool habilitar)
        {
            Util.ExecutarComOverlayNovaThread(this, () =>
            {
                var settings = this.CarregarConfig();
                settings.HabilitarAPI = habilitar;

                if (habilitar)
                {
                    if (settings.ConnectionStrings.Count == 0)
                    {
                        settings.ConnectionStrings.Add("Default", Conexao.GetConnectionString(Conexao.DadosConexao.Servidor, "gestor", Conexao.DadosConexao.Porta));
                    }
                    if (string.IsNullOrEmpty(settings.Secret))
                    {
                        settings.Secret = Guid.NewGuid().ToString();
                    }
                }

                var conteudoJson = JsonConvert.SerializeObject(settings);
                File.WriteAllText(APIConfigPath, conteudoJson);

                return () => XtraMessageBox.Show($"Dados atualizados com sucesso, será necessário reiniciar o serviço para aplicar as novas configurações.", "Gestor",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            });
        }

        private void chkHabilitarAPI_CheckedChanged(object sender, EventArgs e)
        {
            // Only a change made by the user while the checkbox has focus writes the settings.
            // Changes made in code, such as in the constructor, do not.
            if (this.chkHabilitarAPI.ContainsFocus)
            {
                this.HabilitarAPI(this.chkHabilitarAPI.Checked);
            }
        }

        private void btnAcaoInicioAutomatico_Click(object sender, EventArgs e)
        {

        }
    }
}
