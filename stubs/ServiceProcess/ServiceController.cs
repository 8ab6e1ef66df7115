// STAND-IN: gerenciador de serviços do Windows (não existe aqui; o ServiceController do Mono lança
// NotImplementedException). O registro de cada serviço fica em GESTOR_SCM_DIR (ou <temp>/gestor-scm):
// '<nome>.binpath' (gravado pelo stubs/sc/sc.exe), '<nome>.pid' e '<nome>.status' (gravado pelo ServiceBase).
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    /// <summary>
    /// Lançada por WaitForStatus quando o prazo termina antes da situação esperada.
    /// </summary>
    public class TimeoutException : SystemException
    {
        public TimeoutException(string mensagem) : base(mensagem)
        {
        }
    }

    public class ServiceController : Component
    {
        public const string VARIAVEL_STATUS = "GESTOR_SCM_STATUS";

        private readonly string _nome;

        public ServiceController(string nome)
        {
            _nome = nome;
        }

        internal static string Pasta =>
            Environment.GetEnvironmentVariable("GESTOR_SCM_DIR") ?? Path.Combine(Path.GetTempPath(), "gestor-scm");

        private string Arquivo(string extensao) => Path.Combine(Pasta, _nome + extensao);

        private string BinPath
        {
            get
            {
                if (!File.Exists(Arquivo(".binpath")))
                    throw new InvalidOperationException($"O serviço '{_nome}' não está instalado.");

                // Como o SCM, o caminho entre aspas vale sem elas.
                return File.ReadAllText(Arquivo(".binpath")).Trim().Trim('"');
            }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                _ = BinPath;

                if (!ProcessoAtivo())
                    return ServiceControllerStatus.Stopped;

                return File.Exists(Arquivo(".status")) ? ServiceControllerStatus.Running : ServiceControllerStatus.StartPending;
            }
        }

        private bool ProcessoAtivo()
        {
            if (!File.Exists(Arquivo(".pid")))
                return false;

            // Um processo que terminou (ou ficou zumbi) conta como parado.
            var stat = $"/proc/{File.ReadAllText(Arquivo(".pid")).Trim()}/stat";
            return File.Exists(stat) && !File.ReadAllText(stat).Contains(") Z ");
        }

        /// <summary>
        /// Executa o binário registrado (o .dll de mesmo nome com 'dotnet', quando existir) na sua pasta.
        /// </summary>
        public void Start()
        {
            if (Status != ServiceControllerStatus.Stopped)
                throw new InvalidOperationException($"O serviço '{_nome}' já está em execução.");

            var binPath = BinPath;
            var dll = Path.ChangeExtension(binPath, ".dll");
            var inicio = File.Exists(dll) ? new ProcessStartInfo("dotnet", $"\"{dll}\"") : new ProcessStartInfo(binPath);

            inicio.UseShellExecute = false;
            inicio.WorkingDirectory = Path.GetDirectoryName(binPath);
            inicio.EnvironmentVariables[VARIAVEL_STATUS] = Arquivo(".status");

            File.Delete(Arquivo(".status"));
            File.WriteAllText(Arquivo(".pid"), Process.Start(inicio).Id.ToString());
        }

        /// <summary>
        /// Pede o encerramento do serviço (SIGTERM).
        /// </summary>
        public void Stop()
        {
            if (Status == ServiceControllerStatus.Stopped)
                throw new InvalidOperationException($"O serviço '{_nome}' não está em execução.");

            Process.Start(new ProcessStartInfo("kill", "-TERM " + File.ReadAllText(Arquivo(".pid")).Trim()) { UseShellExecute = false }).WaitForExit();
        }

        /// <summary>
        /// Aguarda a situação informada, sem prazo.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus situacao)
        {
            WaitForStatus(situacao, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Aguarda a situação informada; terminado o prazo, lança TimeoutException.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus situacao, TimeSpan prazo)
        {
            var relogio = Stopwatch.StartNew();
            while (Status != situacao)
            {
                if (prazo != Timeout.InfiniteTimeSpan && relogio.Elapsed > prazo)
                    throw new TimeoutException($"O serviço '{_nome}' não chegou à situação '{situacao}' no prazo.");
                Thread.Sleep(200);
            }
        }
    }
}
