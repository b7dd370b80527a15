using static Advanced.Domain.Entities.Atributos;
using Advanced.Domain.Entities.Impressoes.Itens;
using Advanced.Domain.Entities.Utils;

namespace Advanced.Domain.Entities.Impressoes.Conferencia;

  public class ConferenciaComanda : ImpressaoConferencia
  {
    /// <summary>
    /// Valor do Couvert Artístico no pedido
    /// </summary>
    public decimal? CouvertArtistico
    {
      get;
      set;
    }
    
    /// <summary>
    /// Percentual da taxa de garçom
    /// </summary>
    public decimal? PercentualServico
    {
      get;
      set;
    }

    /// <summary>
    /// Valor da Taxa Do Garçom no Pedido da Comanda.
    /// </summary>
    public decimal? TaxaServico { get; private set; }

    /// <summary>
    /// Propriedade que informa se a taxa de servico é opcional
    /// </summary>
    public bool IsTaxaOpcional
    {
      get;
      set;
    }

    /// <summary>
    /// Propriedade que indica se o pedido foi realizado no PDV
    /// </summary>
    public bool IsPDV
    {
      get;
      set;
    }

    /// <summary>
    /// Metodo que faz o calculo do valor total da comanda.
    /// </summary>
    public override void CalcularTotal()
    {
      // Example: one item at 10 × 2 plus 1 surcharge = 21, tax 2.10, couvert 5, discount 3, giving
      // a Total of 25.10.
      decimal total = 0;
      decimal desconto = 0;

      if (AgruparProduto)
      {
        var totalProdutos = this.ItensProdutos.Sum(x => x.PrecoUnitario * x.Quantidade + x.Acrescimo);
        var totalBebidas = this.ItensBebidas.Sum(x => x.PrecoUnitario * x.Quantidade + x.Acrescimo);
        // Uses TaxaServico as it currently stands. CalcularTaxaGarcom must run first, otherwise a
        // null tax counts as 0.
        total = totalProdutos + totalBebidas + (TaxaServico ?? 0) + (CouvertArtistico ?? 0);
      }
      else total = Itens.Sum(x => x.Quantidade * x.PrecoUnitario + x.Acrescimo) + (TaxaServico ?? 0) + (CouvertArtistico ?? 0);

      // Discount plus the sum of Abatimentos. Null Abatimentos counts as 0, and Total can go
      // negative when discounts exceed the sum.
      desconto = Desconto + (Abatimentos?.Sum(a => a.Valor) ?? 0);

      Total = total - desconto;
    }

    /// <summary>
    /// Metodo que faz o calculo da Taxa do Garcom Comanda
    /// </summary>
    public void CalcularTaxaGarcom()
    {
      // A null or zero percentage sets the tax to 0 rather than null. IsTaxaOpcional is not
      // consulted here.
      if ((PercentualServico != null) && PercentualServico != 0)
      {
        if (AgruparProduto)
        {
          var totalProdutos = ItensProdutos.Sum(x => x.PrecoUnitario * x.Quantidade + x.Acrescimo);
          var totalBebidas = ItensBebidas?.Sum(x => x.PrecoUnitario * x.Quantidade + x.Acrescimo);
          var subtotal = totalProdutos + totalBebidas;

          // Example: 10 percent over a subtotal of 200 gives a tax of 20. Couvert and discounts
          // are left out of the base.
          TaxaServico = subtotal * PercentualServico / 100;

          return;
        }

        var subTotal2 = Itens.Sum(x => x.Quantidade * x.PrecoUnitario + x.Acrescimo);
        TaxaServico = subTotal2 * PercentualServico / 100;
      }
      else
      {
        TaxaServico = new decimal();
      }
    }

  }
