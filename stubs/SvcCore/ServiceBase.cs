// STAND-IN: ServiceBase do Windows para o serviço em .NET 10. Run executa OnStart e fica em execução até
// SIGTERM/SIGINT ou Stop(), então chama OnStop; um erro em OnStart encerra o processo, como o SCM faria.
// Informa 'em execução' ao ServiceController de stubs/ServiceProcess no arquivo de GESTOR_SCM_STATUS.
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace System.ServiceProcess
{
    public class ServiceBase : Component
    {
        private readonly ManualResetEventSlim _parar = new ManualResetEventSlim();

        public string ServiceName { get; set; }

        protected virtual void OnStart(string[] args)
        {
        }

        protected virtual void OnStop()
        {
        }

        public void Stop()
        {
            _parar.Set();
        }

        public static void Run(ServiceBase servico)
        {
            Action<PosixSignalContext> parar = contexto => { contexto.Cancel = true; servico.Stop(); };

            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, parar))
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, parar))
            {
                var arquivoStatus = Environment.GetEnvironmentVariable("GESTOR_SCM_STATUS");

                if (!servico._parar.IsSet)
                {
                    try
                    {
                        servico.OnStart(Environment.GetCommandLineArgs().Skip(1).ToArray());
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine($"O serviço '{servico.ServiceName}' foi encerrado: {ex}");
                        Environment.Exit(1);
                    }

                    if (arquivoStatus != null)
                        File.WriteAllText(arquivoStatus, "Running");
                }

                servico._parar.Wait();
                servico.OnStop();

                if (arquivoStatus != null)
                    File.Delete(arquivoStatus);
            }
        }
    }
}
