/*
 * A product category for delivery: its name, display order, selling hours as text, add-on flags
 * and limits, a delivery surcharge, and lists of linked observations, complement types and sizes.
 */
using System.Collections.Generic;

namespace Advanced.Domain.Entities.VellaVik
{
    public class CategoriaVellaVik
    {
        public int RegistroEmpresa { get; set; }
        public int CodigoCategoria { get; set; }
        public string NomeCategoria { get; set; }
        /// <summary>
        /// The flags here are int, except ComercializavelDelivery, which is bool.
        /// </summary>
        public int isPersonalizavel { get; set; }
        public int OrdemExibicao { get; set; }
        public string HoraInicioComercializacao { get; set; }
        public string HoraTerminoComercializacao { get; set; }
        public int isPrevisaoEstoque { get; set; }
        public int isOcultarObservacaoCliente { get; set; }
        public int QuantidadeMaximaMercadoriasAdicionais { get; set; }
        public int TipoCobrancaMercadoriasAdicionais { get; set; }
        public decimal AcrescimoAutomaticoDelivery { get; set; }
        public int isObrigatoriaCliente { get; set; }
        public int isConsiderarPromocoesMercadoriasAdicionais { get; set; }
        public bool ComercializavelDelivery { get; set; }
        public int RegistroGrupo { get; set; }
        /// <summary>
        /// The three collections have no initializer, so they are null unless set.
        /// </summary>
        public IEnumerable<int> Observacoes { get; set; }
        public IEnumerable<int> TiposComplementos { get; set; }
        public IEnumerable<CategoriaTamanhoVellaVik> Tamanhos { get; set; }
    }
}
