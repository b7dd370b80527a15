/*
 * A single item complement. ImpressaoItem.DefinirAcrescimo adds up Quantidade times PrecoUnitario
 * across all complements.
 */
namespace Advanced.Domain.Entities.Impressoes.Itens;

public class ItemComplemento
{
  public string? NomeComplemento { get; set; }
  public decimal Quantidade { get; set; }
  public decimal PrecoUnitario { get; set; }
  public char ComplementSymbol => '\u2713';
  public decimal Subtotal => Quantidade * PrecoUnitario;
}
