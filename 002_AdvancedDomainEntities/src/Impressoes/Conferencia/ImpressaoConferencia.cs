/*
 * Holds the data for a printed order check and derives its amounts. Each line is worth
 * PrecoUnitario times Quantidade plus the item's Acrescimo, and lines are summed over Itens or,
 * once split, over ItensProdutos and ItensBebidas. DefinirAgrupamento moves the items from Itens
 * into those two lists, so it must run before CalcularSubtotal and the derived CalcularTotal if
 * their AgruparProduto branches are to see the items. Derived classes supply CalcularTotal and
 * write Total and IsDelivery through the protected setters, while only CalcularSubtotal writes
 * Subtotal. Documento and NomeEmpresa are read again from Parametros.Configuracao on every access
 * instead of being stored.
 */
using System.Collections.ObjectModel;
using static Advanced.Domain.Entities.Atributos;
using Advanced.Domain.Entities.Impressoes.Itens;
using Advanced.Domain.Entities.Utils;

namespace Advanced.Domain.Entities.Impressoes.Conferencia;

public abstract class ImpressaoConferencia
{
  /// <summary>
  /// Codigo do pedido.
  /// </summary>
  public int CodigoPedido { get; set; }

  /// <summary>
  /// CNPJ do cliente.
  /// </summary>
  public string Documento => 
    Formatacao.FormatarCpfCnpj(Parametros.Configuracao.CpfCnpjCliente);
  
  /// <summary>
  /// Nome do cliente.
  /// </summary>
  public string NomeEmpresa => 
    Parametros.Configuracao.NomeCliente;

  /// <summary>
  /// Comanda do pedido.
  /// </summary>
  public string Label { get; set; }

  /// <summary>
  /// Forma de pagamento do pedido.
  /// </summary>
  public string? FormaPagamento 
  {
    get;
    set;
  }
  public string? Operadora 
  {
    get;
    set;
  }

  /// <summary>
  /// Itens do pedido.
  /// </summary>
  public IEnumerable<ImpressaoItem> Itens 
  {
    // Starts as an empty array, so Sum, All and Any have a sequence to work on until a caller
    // assigns another one. DefinirAgrupamento sets it back to an empty array after copying the
    // items into the grouped lists.
    get;
    set;
  } = Array.Empty<ImpressaoItem>();

  /// <summary>
  /// Pagamentos do pedido.
  /// </summary>
  public IEnumerable<ImpressaoPagamento> Pagamentos
  {
    // Also starts empty. No method of this class reads it.
    get;
    set;
  } = Array.Empty<ImpressaoPagamento>();

  /// <summary>
  /// Nome do cliente no estabelecimento.
  /// </summary>
  public string NomeCliente
  {
    get;
    set;
  }

  /// <summary>
  /// Nome do garcom.
  /// </summary>
  public string? NomeUsuario
  {
    get; 
    set;
  }
  
  /// <summary>
  /// Timestamp da conferencia.
  /// </summary>
  public DateTime DataHoraImpressao
  {
    get;
    set;
  }
    
  /// <summary>
  /// Desconto do pedido.
  /// </summary>
  public decimal Desconto
  {
    get; 
    set;
  }
    
  /// <summary>
  /// Troco do pedido.
  /// </summary>
  public decimal ValorTroco
  {
    get;
    set;
  }

  /// <summary>
  /// Valor dos abatimentos da conta.
  /// </summary>
  public decimal ValorAbatido =>
    Abatimentos?.Sum(a => a.Valor) ?? decimal.Zero;


  /// <summary>
  /// Total dos itens do pedido.
  /// </summary>
  public decimal Subtotal 
  {
    get;
    // Stays zero until CalcularSubtotal runs, because that is the only member that writes it.
    private set;
  }

  /// <summary>
  /// Total a ser pago.
  /// </summary>
  public decimal Total 
  {
    get;
    // Each derived CalcularTotal writes this value. It reads zero before that call.
    protected set;
  }

  /// <summary>
  /// Indica se é um pedido de delivery.
  /// </summary>
  public bool IsDelivery 
  {
    get;
    // ConferenciaDelivery sets this to true in its constructor, and every other instance keeps the
    // default false.
    protected set;
  }

  /// <summary>
  /// Nome da impressora
  /// </summary>
  public string NomeImpressora 
  {
    get;
    set;
  }

  /// <summary>
  /// Tipo de agrupamento dos itens
  /// </summary>
  public int TipoAgrupamento 
  {
    get;
    set;
  }

  /// <summary>
  /// Produtos e bebidas agrupados
  /// </summary>
  public IEnumerable<ImpressaoItem> ItensProdutos { get; private set; } = Array.Empty<ImpressaoItem>();
  /// <summary>
  /// Both grouped lists start empty, and only DefinirAgrupamento fills them through the private
  /// setters.
  /// </summary>
  public IEnumerable<ImpressaoItem> ItensBebidas { get; private set; } = Array.Empty<ImpressaoItem>();

  /// <summary>
  /// Chooses whether the sums read Itens or the two grouped lists. DefinirAgrupamento sets it to
  /// false when the order is all drinks, has no drinks or is empty. In a mixed order it keeps
  /// whatever value was assigned.
  /// </summary>
  public bool AgruparProduto { get; set; }

  /// <summary>
  /// Has no initializer, so it can be null. ValorAbatido and ConferenciaComanda.CalcularTotal count
  /// a null list as zero by using ?. and ??.
  /// </summary>
  public IEnumerable<ImpressaoAbatimento> Abatimentos
  {
    get;
    set;
  }

  /// <summary>
  /// Each read decodes the fixed Base64 text again and returns a new byte array. The two icons
  /// below work the same way.
  /// </summary>
  public static byte[] IconeAlimento => Convert.FromBase64String(
      "iVBORw0KGgoAAAANSUhEUgAAAGQAAABkCAYAAABw4pVUAAAACXBIWXMAAAsTAAALEwEAmpwYAAAGj0lEQVR4nO2da4ycUxjHf2ZrXbqWTQl1qWy3fCBl00rxoRpqJbS2ikhp6y6NRBSJWyQr7luXCJVIiEubfqmgSCNIJEWsVuuSiLJVl0aXYqvYRXe33ZEjz27HcWbec2bemXln5vkl58vsnvOe83/Oey7Pec4MKIqiKIqiKIqiKIqiKEptMx64GHgceBPYBPwKDALpCkuDUvdu4A3gMWCetDHRHAwsBj5MgIjpEqV1wPXAOBLEkdJr/kyAQOkypX7gUeDwchqiHrhNKlNuQdIJSX3ALcDepTbGscDHOSq2C3gXuBuYAxwHNAFjqDzGSN2PB84D7gHekzZma/96YFKpKtguPcFVkc3ADcChVD+HATcCX2fR4g9gVrErcU2WnrEVuAxI5Tn0LQF+AHqATvmsUqgDrpC627oMAVcV68HmocOOhz4NHFBAuZ2OMjupPBqBZxxtGZbOGiuzHW/G38D8GHq+q2f1ULksFG3sN+XsuB7QAuxwrCZOi6nnV5tBEG3seXY70EwM46O90TPWn+6R11dol+EeoPKZAey02vVBnvPsKIsdYi3wzOtrkHoxSk+FTuq5uNShwXX5FjZOlm6ZhT0bkL9ae34oyywNfpN9TTD3WwX9KCsJX6q554dwILDN0tJsLoNoAH63CrmaeKj0fUc+LHK8JfuHFHClVcCWGN0e1bLvCMH4tr632hy0N1ljZb6Z+KjGZa4Pt1ttftsrl8wTmQdJu4EjKK5BjOul2jnK8nQM+s7Jcyyx1sZcsVpefa232n2uT6a7rEwPxlypWl59PWJpe6dPppetTBcVv541wzxL25d8MtkHT1OKX8+aYaqlrRnCItniGOM1URQNvosyRrPDIaaJomlgVlqTsxnDbPzeVwNQ6g74bbYwIuNf0beBsmjwlhx1jDLdcSL4OrCXz6SjBPOUwyijDscmx0TeI5GIPqTkiHeWbeUCaJWQG+MpLQYnS/TM2BjDohYGBMrtIxvuTM2HZVPO844/zPQs+EQJpxzJ+xnQln+7MPFbqzPKM0fHHYFu/1yYunVZHe/yAk7xDgGezBhd+uVQr84z4tN2yxsP+//c7CZ9ClwLHO0oaKxYcpX4uVxjohH1hICGjZeGDWUpz5xH31FAdMtMCW7LNoZ/FNiRzPHEreJGd5VnYrVuAiY68u4rz1qWZUX7nx7pSr3AJ8AGeVCuiL3MZIy1Uh7uct2b+Wka8ATwl2eZvRK+6jOcpuTZ7wRMrmvEM7FfjqHJuJZ+CShzu2y2N8gtgIEc/2v+xkHA8gJXCX0RVw36ZUlt3DIvikh2JEvaSnYoTWYakqsBiyTCo0UiCafK3LNUDsDyLX9QBHwVeEFc5VHlRbUnKn0DnJFp/dMDe9OI0EtkLD1GfDPpAtPnwDkyoXdID0vHmFbLpG4m4OdyDLu+aasEfph54xLgi8D8P0s7sy4wcmXeJZZcKY4y12TbLqKGNmyzTLD28NYo80dvAaKZhcprwEmO+k6WN9cVlekzfJr5xDUUd0rYT1SHijzKtTOYZfEEmeB93eQpidRbAfyUozLb5H9mexwRN4gAIb62Aek8UzxXeCawY2OOt2aHGHZ+4JK5UXRscpQZSXAGDyZI4NhcGeNnyAlaPtTJvHGvzCNfyZWzfhnn10mM7YKAvZRLwGnSqeZKfSfFtFFOhEGUPahBEoYaJGGoQarNIJooqgY5l6omCkINQEk16HA5N+tkfa3GoCwavGJ7iF3Ba5ooqQb3jRijxbEz7RKXdVwHOMoejKZnilvFdktNdEXTddVQJGE5qXcY5WHEzZz5oe9poVI4bZb2xin7rx8o80MdpkpHg6W9OahTgyTNIPaQZSYcpTSc5Rqy7EndTDQ6qRcfVyjQQ8hSa7fDKG2O0zClcBrkzVjrWPY2Z7sCrYmSa2AO3Eapk+27GoKyaLDK5c9KiaNLjUL5nYuZqEEoqQaRBGdQglCDJAw1SMJQgyQMNUjCUIMkDDVIwlCDJAw1SMJQg1S6QexvIlUXfHw0um7dRvGllcnck1Di4RRLW3P9LZIVVibzO1JKPCy1tDWXbSO50Mq0U75ZQSmMVseV6PN9v9J0k+OmqRolf1pFw0xNu0N+GqndcSt1QF45Mw7qRB+N0ehU0cx+M4blomsQes5Oac7PfUmJUULvb2siqwbDYoyCbvO2y3inQlOQBt35DFPZMJPPBbJM25jjV9o0MapBn2i1XFZTJf9tQ0VRFEVRFEVRFEVRFEWhiPwDHWBrGgnv5qgAAAAASUVORK5CYII=");

  public static byte[] IconeBebida => Convert.FromBase64String(
      "iVBORw0KGgoAAAANSUhEUgAAAGQAAABkCAYAAABw4pVUAAAACXBIWXMAAAsTAAALEwEAmpwYAAAEPUlEQVR4nO2dT4hWVRjGfzom42Isl447x4WaEaQOuHDaBE6z8M+iRSO0aAqJLAkbc+OflbpJZ5hNuhBSEFGDUKfAKDdhLoSU1DBwoRJajhg64WLCK0c/F76M9Pn5jec557w/OMu5PO95Lud897zPvQOO4ziO4zwP04DZwFvAe8AXwG7gGHAGOPVcV3eeabJvA9X/jDtPXtJphOXA9Tomu94xvSEVzkMmN9mMMOY/urTTCK8/42TfAy4DPwOHgB3AOuAdYCHQDkxqSInzkE/NhP8NnAD2AluBD4EeYAHwyqM/cSaSb4wh4W53IjEJuGkMCUuYE4nXjBm3apu8E4lPjCHfuhNxOWIM+cwNibt//GUMecMNicerxox/gBY3JB4fG0OOuhlxOWQMWe+GxN0/bhhDFrkh8Zg/zpH5FDckHh8ZQ4bdjLgcNIZscEPi8qcxpNMNicdcY8Zd4CU3JB5rjCHfuxlxOWAM2eiGaO0fS9yQ+s6ZdgHngdEmBxCqCRijNa07cws4TAWGgP8EJrlqcATtgzn8UAhm/CAwoVWTxonUTRkSmMSqyWOAhPcMu0xdqCUK29CnDVgBXDQ1jAHzSJBd45iRYhzzZeB3U8uXJMgFU0S421JllanlNxLkjikihWXqaUzPIQ1fZT6SI/aEVW7Ik1wTmLRqgsZVEuTtmvAczegmA34yhS1Dl26j9UcyZJ8psg9dPjBavyZDtpsiN6PLFqN1Gxmy1hQZ3oRVZY/RGhKR2bEyoZjOdxmdMjyVxabIs+hyroQEZLspcgRdbhmtM8mQybWj68dF3gda0aO1pu2xzrGcX2mwD4od6DHHaLxCxvxiiu1CjzeNxlMlvf/Xix6rjcbDZMyAKbYfPTYYjaHzmS39CQQGBo3Gz8mYXlNsWMLUl9V3yZguU2zY5NU4bTQuJWM6xuktqDfWZpMx6g9dLYk8vDaVEXMHhiMVFWYZbeGrQtlz1hQdDh1V6DTafqUAhk3R4VheNRB3nALYbYoOjSvVTzt9RQFsNkWH1q4KO4y2TRRAnyk6hB9U2G+0vU8B2IhNiAepcDKhqFLTWGCKvoQOfxht4R2X7Jlhiv4XHUaNtmK+6atY+AyjKWgsBrs0hGVM7fOySktpkTnf7hLyvPX+vOwTzPPuoyAUc75bSsjzppTz3VNCnrfeQ7xhwTzvSgqiUzDne064LfDCc743BRtnMykItVZpq3hrOUqYoEMoz6sYvnjhcZsuoTyvYjypqJxvb0l53nojm/1CeV7FiGtRkzAodHNEQ2mZOFJSnjeFjfS00A+MaCjlfK+VlOdVfxhrEXtIpfTjinbBY5yiD/Q6BQ86i875rioxz1tvU2itQJ5XoVkm0zbdLpDnVWgnFx0s2C8YuCg653tSMJIkE06rBIZCaE8mvlkJDIVYq9S/K6oijqCleHpEPrp8tfatYcdxHMchRR4AWAOPzWrP10oAAAAASUVORK5CYII=");

  public static byte[] IconeSeta => Convert.FromBase64String(
      "iVBORw0KGgoAAAANSUhEUgAAAEAAAABACAYAAACqaXHeAAAACXBIWXMAAAsTAAALEwEAmpwYAAABdUlEQVR4nO3avUoDQRTF8b8hfnYRi4B2VmLjE9ho4QdWJp1gZ2ul+AAWlj6EIIg2KugDWImtpYWFWkUsRBHFkYENLCGYrOxmx73nB6fPPbDs7NyAiIiIiIiIiORsFKgDG8ASMIwRg8Ae8AG4WJ6BNQquBBy1DN6afaCPgqp1GL6ZA6CfArrssgCfc2CEgrlPUIDPFVChQF4SFuBzC4zn8WPHgB3gDLgGblLI1x8K8LkDJns5/Hz0WnIB5QmY6cXw08BrAAO3i3+EZrMu4CSAQX/LG7CS1fBl4D2AITvlE1jPooBqAMN1m29gM+0CJgIYLGkJdcsFOOARGLJcgAOWrRewbb2ALesFLFou4CG6ZTL7GqyRoqr1g1A5Oms7q0dh7ziAAXP7GPKmrH8Oe3NAI4CBc7kQiW9u/Anr1OKVWFb+1aVoFsxfi19YX4ysWl+NlYBDy8tRbwDYbbMeb1hYj8dVokfC/0FiIc1rLRERERERERGh6QcTm7fcFUL+qQAAAABJRU5ErkJggg==");

  /// <summary>
  /// Método para calcular o total dos itens.
  /// </summary>
  public void CalcularSubtotal()
  {
    // Always sums Itens first. For example, price 10, quantity 2 and Acrescimo 1.5 give 21.5.
    // Acrescimo is whatever ImpressaoItem.DefinirAcrescimo last stored, and it is zero if that
    // method never ran.
    Subtotal = Itens.Sum(x => x.PrecoUnitario * x.Quantidade + x.Acrescimo);
    // Without grouping, the Itens sum is the result. With grouping, it is replaced below, and once
    // DefinirAgrupamento has emptied Itens the sum above is zero anyway.
    if (!AgruparProduto) return;

    // Adds the products sum and the drinks sum, counting a null list as zero. For example,
    // products totalling 30 and drinks totalling 12 give 42.
    Subtotal = (ItensProdutos?.Sum(x => x.PrecoUnitario * x.Quantidade + x.Acrescimo) ?? 0) +
               (ItensBebidas?.Sum(x => x.PrecoUnitario * x.Quantidade + x.Acrescimo) ?? 0);

  }

  /// <summary>
  /// Splits an order that has both drinks and non-drinks into two lists. Orders with only one kind
  /// of item stay in Itens, with grouping turned off.
  /// </summary>
  public void DefinirAgrupamento()
  {
    var items = Itens;

    // All returns true for an empty sequence, so an order with no items also takes the early
    // return below.
    var onlyBeverage = items.All(x => x.IsBebida);

    var hasBebidas = items.Any(x => x.IsBebida);

    // Only an order with both kinds of item reaches the split. For example, two drinks and one
    // dish fall through, while three drinks return here.
    if (onlyBeverage || !hasBebidas) 
    {
      AgruparProduto = false;
      return;
    }

    // The collection constructor runs the filter immediately and copies the matching items, so
    // each list holds the items present at this point.
    ItensBebidas = new ObservableCollection<ImpressaoItem>
    (items.Where(i => i.IsBebida));

    ItensProdutos = new ObservableCollection<ImpressaoItem>
    (items.Where(i => !i.IsBebida));

    // After this, each item lives only in ItensBebidas or ItensProdutos. A second call finds Itens
    // empty, sets AgruparProduto to false and leaves the grouped lists unchanged.
    Itens = Array.Empty<ImpressaoItem>();
  }

  /// <summary>
  /// Método para calcular o total do pedido, de acordo com o tipo da impressão.
  /// </summary>
  public abstract void CalcularTotal();
}
