/*
 * A named group of complements. Complementos starts empty for the SelectMany in DefinirAcrescimo.
 */
namespace Advanced.Domain.Entities.Impressoes.Itens;

public class ItemTipoComplemento
{
    public string? NomeTipoComplemento { get; set; }

    public IEnumerable<ItemComplemento> Complementos { get; set; } =
      Array.Empty<ItemComplemento>();
}
