/*
 * Emission modes with explicit values 1, 2 and 9; nothing is defined for 3 to 8.
 */
namespace Advanced.Domain.Entities.Fiscal
{
    public enum TipoEmissao { teNormal = 1, ContigenciaDuasPortas = 2, OffLine = 9 }
}
