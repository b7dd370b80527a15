/*
 * Declares an internal class with no members, visible only within this assembly.
 */
namespace Advanced.Domain.Entities.Impressoes.Itens;

internal class ImpressaoInsumo
{
}
