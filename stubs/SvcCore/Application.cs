// STAND-IN: System.Windows.Forms.Application (o WinForms só existe no Windows em .NET 10); só StartupPath.
namespace System.Windows.Forms
{
    public static class Application
    {
        public static string StartupPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
    }
}
