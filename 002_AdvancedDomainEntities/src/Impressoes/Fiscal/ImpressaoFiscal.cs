/*
 * Declares ImpressaoFiscal as an empty internal class, visible only inside this assembly.
 */
using System.Linq.Expressions;
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Impressoes.Fiscal;

internal class ImpressaoFiscal { }
