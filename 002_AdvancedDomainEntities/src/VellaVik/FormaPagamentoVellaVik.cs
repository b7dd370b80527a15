/*
 * A company's payment method, with its name, integer agreement and no-export flags, and the codes
 * of its operators.
 */
using System.Collections.Generic;

namespace Advanced.Domain.Entities.VellaVik
{
    public class FormaPagamentoVellaVik
    {
        public int RegistroEmpresa { get; set; }
        public int CodigoFormaPagamento { get; set; }
        public string NomeFormaPagamento { get; set; }
        public int isConvenio { get; set; }
        public int NaoExportar { get; set; }
        public List<int> Operadoras { get; set; }
    }
}
