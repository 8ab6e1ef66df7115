/*
 * Prepares the process and then runs the service. It sets the working directory to the
 * executable's folder, registers code-page encodings, and hooks assembly resolution so that
 * missing DLLs are looked up by file name under "lib" subfolders, in the order
 * Gestor.Consts.GetPathDllCore() lists them. The handler is attached before ServiceBase.Run, so it
 * covers assemblies requested while the service runs.
 */
using Gestor;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;

namespace GestorSvcCore
{
    public class Program
    {
        public static void Main(String[] args)
        {
            var serviceDir = AppDomain.CurrentDomain.BaseDirectory;

            // Ajusta o diretório de trabalho atual(WorkDir)
            Directory.SetCurrentDirectory(serviceDir);

            // O DotNetZip da pasta pode ser a cópia .NET Framework (do daemon), que usa a codificação IBM437
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

            var dllDirectory = System.Windows.Forms.Application.StartupPath;

            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler((sender, e) =>
            {
                // Requests whose name contains "system.io" return null and are left to the
                // runtime's default resolution.
                if (e.Name.ToLower().Contains("system.io"))
                    return null;

                if (Servico.Log != null)
                    Servico.Log.Information("Procurando DLL: " + e.Name);

                var fileName = e.Name.Split(',')[0];
                var fileWithExt = fileName?.Trim() + ".dll";

                var pathKeys = Gestor.Consts.GetPathDllCore();

                // Verifica em cada pasta referenciada em 'pathKeys' se a DLL existe
                foreach (var key in pathKeys)
                {
                    var path = Path.Combine(dllDirectory, "lib", key);

                    if (!Directory.Exists(path))
                        continue;

                    DirectoryInfo di = new DirectoryInfo(path);

                    // Consulta o arquivo na pasta
                    FileInfo file = di.GetFiles().SingleOrDefault(f => f.Name == fileWithExt);

                    if (file != null)
                    {
                        var assembly = Assembly.LoadFrom(file.FullName);

                        if (Servico.Log != null)
                            Servico.Log.Information("Carregando DLL: " + file.FullName);

                        return assembly;
                    }
                }
                // The first listed folder holding the file wins. If no folder has it, null lets
                // the load fail as usual.
                return null;
            });

            ServiceBase.Run(new Servico());
        }
    }
}
