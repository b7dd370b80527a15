using System.Linq.Expressions;
using Advanced.Domain.Atributos;
using Advanced.Domain.CustomAttribute;

namespace Advanced.Domain.Entities.Impressoes.Fiscal;

internal class ImpressaoFiscal { }
