/*
 * Company delivery settings: CPF or CNPJ, delivery fee, minimum order, news text, logo and cover
 * file extensions, and integer flags for pickup, PDV, search codes, required categories and NFCe.
 */
using System;

namespace Advanced.Domain.Entities.VellaVik
{
    public class EmpresaVellaVik
    {
        public String CPFCNPJ { get; set; }
        public decimal TaxaEntregaDelivery { get; set; }
        public string Novidades { get; set; }
        public decimal ValorMinimoCompraDelivery { get; set; }
        public int isUtilizarOpcaoRetiradaEstabelecimento { get; set; }
        public int isUtilizarPDV { get; set; }

        public int isUtilizarCodigoPesquisa { get; set; }

        public string ExtensaoLogomarca { get; set; }

        public int isVerificarCategoriaObrigatoriaCliente { get; set; }
        /// <summary>
        /// The delivery estimate is given as a start and end pair.
        /// </summary>
        public int PrevisaoEntregaInicial { get; set; }
        public int PrevisaoEntregaFinal { get; set; }
        public int isUtilizarNFCe { get; set; }

        public string ExtensaoCapa { get; set; }
    }
}
