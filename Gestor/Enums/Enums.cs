/*
 * Enumerations that ConexaoExt.Salvar writes as member names, so renaming a member changes the
 * value stored.
 */
namespace Gestor.Enums
{
    public enum DestinoBackupEnum
    {
        Servidor,
        Online
    }

    public enum TipoPedidoOrcamentoEnum
    {
        Balcao,
        Mesa,
        Comanda
    }
}

namespace Gestor.Enums.Situacao
{
    public enum SituacaoOrcamentoEnum
    {
        Aberto,
        Faturado
    }

    public enum SituacaoBloqueioMesaEnum
    {
        Nenhum,
        Fechamento
    }
}
