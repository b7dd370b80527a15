/*
 * Keeps the payment-form code and name that other entities reference, plus the unattributed
 * BandeiraNF and CnpjCredenciadora strings, which start null.
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Financeiro
{
    public partial class FormaPagamentoMin
    {
        /// <summary>
        /// These constants repeat the attribute names of the two mapped properties, so renaming one
        /// means updating both.
        /// </summary>
        public const string _CodigoFormaPagamento = "CodigoFormaPagamento", _NomeFormaPagamento = "NomeFormaPagamento";

        [CampoBD("CodigoFormaPagamento", TipoCampo.Int, "", true, true, false)]
        public int CodigoFormaPagamento { get; set; }

        public string BandeiraNF { get; set; }

        public string CnpjCredenciadora { get; set; }

        [CampoBD("NomeFormaPagamento", TipoCampo.String, "25", false, false, false)]
        public string NomeFormaPagamento { get; set; } = string.Empty;
    }
}
