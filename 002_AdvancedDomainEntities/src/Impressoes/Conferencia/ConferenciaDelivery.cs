using static Advanced.Domain.Entities.Atributos;
using Advanced.Domain.Entities.Impressoes.Itens;
using Advanced.Domain.Entities.Utils;

namespace Advanced.Domain.Entities.Impressoes.Conferencia;

public class ConferenciaDelivery : ImpressaoConferencia
{
  /// <summary>
  /// IsDelivery has only a protected setter, so this constructor is where every delivery conference
  /// gets flagged.
  /// </summary>
  public ConferenciaDelivery() =>
    IsDelivery = true;

  /// <summary>
  /// Endereco do cliente
  /// </summary>
  public string? Logradouro
  {
    get;
    set;
  }

  /// <summary>
  /// Bairro do cliente.
  /// </summary>
  public string? Bairro
  {
    get;
    set;
  }

  /// <summary>
  /// Complemento do endereco.
  /// </summary>
  public string? Complemento
  {
    get;
    set;
  }

  /// <summary>
  /// Celular de contato do cliente.
  /// </summary>
  public string? Celular
  {
    get; 
    set;
  }

  /// <summary>
  /// Data e hor de entrega do pedido
  /// </summary>
  public DateTime? DataHoraEntrega
  {
    get;
    set;
  }

  /// <summary>
  /// Valor da taxa de entrega.
  /// </summary>
  public decimal? TaxaEntrega
  {
    get;
    set;
  }

  /// <summary>
  /// Valor a receber do cliente.
  /// </summary>
  public decimal? ValorReceber
  {
    get;
    set;
  }

  /// <summary>
  /// Propriedade que indica se o pedido é para entregar no estabelecimento
  /// </summary>
  public bool IsRetiradaEstabelecimento
  {
    get;
    set;
  }


  /// <summary>
  /// Metodo que faz o calculo do valor total da comanda.
  /// </summary>
  public override void CalcularTotal()
  {
    // DefinirAgrupamento empties Itens when it splits them, so the grouped path must sum the two
    // split lists instead.
    if (AgruparProduto)
    {
      var totalProdutos = ItensProdutos.Sum(x => x.PrecoUnitario * x.Quantidade + x.Acrescimo);
      var totalBebidas = ItensBebidas.Sum(x => x.PrecoUnitario * x.Quantidade + x.Acrescimo);
      var subTotal = totalProdutos + totalBebidas;

      decimal? value = subTotal + (TaxaEntrega ?? decimal.Zero);
      Total = (value ?? decimal.Zero) - Desconto;

      return;
    }

    var subTotal2 = Itens.Sum(x => x.Quantidade * x.PrecoUnitario + x.Acrescimo);
    // A null delivery fee counts as zero. Example: 2 x 10.00 with 1.50 acrescimo gives 21.50, plus
    // a fee of 5.00, minus a discount of 3.00, gives 23.50.
    Total = subTotal2 + (TaxaEntrega ?? decimal.Zero) - Desconto;
  }
}
