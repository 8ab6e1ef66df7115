/*
 * Pairs a string key with a value that may be of any type.
 */
namespace GestorSvcCore.DTO.Config
{
    public class ConfigDataDto
    {
        public string Chave { get; set; }
        public object Valor { get; set; }
    }
}
