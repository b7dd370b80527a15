/*
 * ImpressaoFiscalPagamento is an empty internal class, usable only within this assembly.
 */
using static Advanced.Domain.Entities.Atributos;
using Advanced.Domain.Entities.Utils;

namespace Advanced.Domain.Entities.Impressoes.Fiscal;

internal class ImpressaoFiscalPagamento { }
