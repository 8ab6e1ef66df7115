namespace GestorSvcCore.Configurations
{
    /// <summary>
    /// Constantes da API.
    /// </summary>
    public static class Constants
    {
    }
}
