/*
 * Wraps one free-text note kept in an ImpressaoItem's Observacoes list.
 */
namespace Advanced.Domain.Entities.Impressoes.Itens;

public class ItemObservacao
{
  public string? Observacao { get; set; }
}
