/*
 * Carries one decimal setting, TaxaServico, as a single-field object.
 */
namespace GestorSvcCore.DTO.Config
{
    public class ParametroDto
    {
        public decimal TaxaServico { get; set; }
    }
}
