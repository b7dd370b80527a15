/*
 * Fiscal document kinds NFe and CTe, with implicit values 0 and 1.
 */
namespace Advanced.Domain.Entities.Estoque
{
    public enum TipoNF { NFe, CTe }
}
