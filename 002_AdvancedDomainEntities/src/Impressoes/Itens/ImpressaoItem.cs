namespace Advanced.Domain.Entities.Impressoes.Itens;

/// <summary>
/// One printed order line. Call DefinirAcrescimo, then DefinirSubtotal, then DefinirTotal, since
/// each one reads what the previous one set.
/// </summary>
public class ImpressaoItem
{
  /// <summary>
  /// Código de identificação do item no estabelecimento.
  /// </summary>
  public int CodigoItem 
  {
    get;
    set;
  }

  /// <summary>
  /// Código de identificação do item no registro de pedidos
  /// </summary>
  public int RegistroPedido 
  {
    get;
    set;
  }

  /// <summary>
  /// Codigo de identificação da mercadoria se houver.
  /// </summary>
  public int CodigoMercadoria
  {
    get;
    set;
  }

  /// <summary>
  /// Nome do produto.
  /// </summary>
  public string Descricao 
  {
    get;
    set;
  }

  /// <summary>
  /// O tamanho da mercadoria.
  /// </summary>
  public string? TamanhoItem 
  { 
    get;
    set;
  }

  public string? NomeCliente { get; set; }

  /// <summary>
  /// Informações adicionais do item.
  /// </summary>
  public string? InformacaoAdicional
  {
    get;
    set;
  }

  /// <summary>
  /// Quantidade de item no pedido.
  /// </summary>
  public decimal Quantidade 
  { 
    get;
    set; 
  }

  /// <summary>
  /// Preço do produto sem complementos ou insumos.
  /// </summary>
  public decimal PrecoUnitario 
  {
    get; 
    set; 
  }

  /// <summary>
  /// Acrescimo referente aos tipos de complementos do item.
  /// </summary>
  public decimal Acrescimo 
  {
    // Only DefinirAcrescimo sets this, and it stays 0 until that is called.
    get;
    private set;
  }

  /// <summary>
  /// Tipos de complementos do item.
  /// </summary>
  public IEnumerable<ItemTipoComplemento>? TiposComplementos 
  {
    get; 
    set;
  }

  /// <summary>
  /// Observações relacionadas ao item.
  /// </summary>
  public IEnumerable<ItemObservacao>? Observacoes 
  { 
    get; 
    set;
  }

  /// <summary>
  /// Subtotal do item.
  /// </summary>
  public decimal Subtotal 
  {
    get;
    private set;
  }

  /// <summary>
  /// Total do item.
  /// </summary>
  public decimal Total 
  { 
    get;
    private set;
  }

  /// <summary>
  /// Data e hora da impressão
  /// </summary>
  public DateTime DataHoraImpressao
  {
    get;
    set;
  }

  public bool IsUsaLabelTamanho 
  {
    get;
    set;
  }

  public bool IsBebida
  {
    get;
    set;
  }

  public bool ImprimirInsumos
  {
    get; 
    set;
  }

  /// <summary>
  /// Método para definir a propriedade Acrescimo.
  /// </summary>
  public void DefinirAcrescimo()
  {
    // Sums quantity times unit price over every complement of every type, and a null
    // TiposComplementos gives 0. Example: 2 x 1.50 and 1 x 3.00 give 6.00.
    Acrescimo = TiposComplementos?.SelectMany(t => t.Complementos)
      .Sum(c => c.Quantidade * c.PrecoUnitario) ?? 0;
  }

  /// <summary>
  /// Método para definir a propriedade Subtotal.
  /// </summary>
  public void DefinirSubtotal()
  {
    // Example: 2 x 10.00 plus 6.00 of acrescimo gives 26.00.
    Subtotal = (PrecoUnitario * Quantidade) + Acrescimo;
  }

  /// <summary>
  /// Método para definir a propriedade Total.
  /// </summary>
  public void DefinirTotal()
  {
    Total = Subtotal;
  }

  private string FormatarQuantidade()
  {
    // Only a positive fractional part counts. Negative fractions give a non-positive difference
    // and take the N0 path. Example: 1.25 prints with five decimals, and 2 prints with none.
    var isFloat = Quantidade - (int)Quantidade > 0;
    if (isFloat) return Quantidade.ToString("N5");

    return Quantidade.ToString("N0");
  }
}
