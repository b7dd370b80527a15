/*
 * Extends CategoriaMin with the full set of category columns: sale and printing flags, a sales
 * time window, the limit and charging rule for additional goods, fiscal codes, and references to
 * printers, a unit and a fiscal group. Each object-typed reference is declared as one column whose
 * name starts with Registro. Each of these references starts as a new instance, so none is null by
 * default.
 */
using static Advanced.Domain.Entities.Atributos;
using Advanced.Domain.Entities.Fiscal;

namespace Advanced.Domain.Entities.Cadastros
{
    public class Categoria : CategoriaMin
    {
        [CampoBD("isPersonalizavel", TipoCampo.Int, "", false, false, false, "")]
        public bool isPersonalizavel { get; set; }

        [CampoBD("isComercializavelCliente", TipoCampo.Int, "", false, false, false, "")]
        public bool isComercializavelCliente { get; set; } = false;

        [CampoBD("isImprimirExclusao", TipoCampo.Int, "", false, false, false, "")]
        public bool isImprimirExclusao { get; set; }

        /// <summary>
        /// IsMarcado and IsExcluido have no CampoBD attribute, so they are not among the declared
        /// columns.
        /// </summary>
        public bool IsMarcado { get; set; }
        public bool IsExcluido { get; set; }

        [CampoBD("isOcultarObservacaoCliente", TipoCampo.Int, "", false, false, false, "")]
        public bool isOcultarObservacaoCliente { get; set; } = false;

        [CampoBD("isObrigatoriaCliente", TipoCampo.Int, "", false, false, false, "")]
        public bool isObrigatoriaCliente { get; set; } = false;

        /// <summary>
        /// OrigemMercadoria and TipoMercadoria are plain ints that start at 0. No enum limits their
        /// range.
        /// </summary>
        [CampoBD("OrigemMercadoria", TipoCampo.Int, "", false, false, false, "")]
        public int OrigemMercadoria { get; set; } = 0;

        [CampoBD("TipoMercadoria", TipoCampo.Int, "", false, false, false, "")]
        public int TipoMercadoria { get; set; } = 0;

        [CampoBD("RegistroImpressora", TipoCampo.Int, "", false, false, false, "")]
        public Impressora Impressora { get; set; } = new();

        [CampoBD("isBloquearEmissaoNFCe", TipoCampo.Int, "", false, false, false, "")]
        public bool isBloquearEmissaoNFCe { get; set; }
        
        /// <summary>
        /// The attribute's last argument is the quoted text 'Padrão', while the property itself
        /// starts empty.
        /// </summary>
        [CampoBD("Imagem", TipoCampo.String, "50", false, false, false, "'Padrão'")]
        public string Imagem { get; set; } = string.Empty;
        
        [CampoBD("isBebida", TipoCampo.Int, "", false, false, false, "")]
        public bool isBebida { get; set; }
        
        [CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true, "")]
        public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;
        [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int, "", false, false, false, "")]
        public UsuarioMin UsuarioExclusao { get; set; } = new();

        /// <summary>
        /// Both hours are plain strings declared with size 5, so no time type checks their format
        /// here.
        /// </summary>
        [CampoBD("HoraInicioComercializacao", TipoCampo.String, "5", false, false, false, "")]
        public string HoraInicioComercializacao { get; set; } = string.Empty;

        [CampoBD("HoraTerminoComercializacao", TipoCampo.String, "5", false, false, false, "")]
        public string HoraTerminoComercializacao { get; set; } = string.Empty;

        /// <summary>
        /// The attribute's last argument and the initializer both give 1.
        /// </summary>
        [CampoBD("QuantidadeMaximaMercadoriasAdicionais", TipoCampo.Int, "", false, false, false, "1")]
        public int QuantidadeMaximaMercadoriasAdicionais { get; set; } = 1;

        /// <summary>
        /// The property starts as Maior, and the attribute carries "1" as its last argument.
        /// </summary>
        [CampoBD("TipoCobrancaMercadoriasAdicionais", TipoCampo.Int, "", false, false, false, "1")]
        public TipoCobrancaMercadoriasAdicionais TipoCobrancaMercadoriasAdicionais { get; set; } = TipoCobrancaMercadoriasAdicionais.Maior;

        [CampoBD("NCM", TipoCampo.String, "8", false, false, false, "")]
        public string NCM { get; set; } = string.Empty;

        [CampoBD("CEST", TipoCampo.String, "7", false, false, false, "")]
        public string CEST { get; set; } = string.Empty;

        /// <summary>
        /// Unlike the other object references, Unidade is declared as a String column of size 6.
        /// </summary>
        [CampoBD("RegistroUnidade", TipoCampo.String, "6", false, false, false, "")]
        public Unidade Unidade { get; set; } = new();

        [CampoBD("RegistroGrupoFiscal", TipoCampo.Int, "", false, false, false, "")]
        public GrupoFiscalMin GrupoFiscal { get; set; } = new();

        /// <summary>
        /// RegistroImpressora and RegistroImpressoraDelivery are separate printer columns, and each
        /// starts as its own new Impressora.
        /// </summary>
        [CampoBD("RegistroImpressoraDelivery", TipoCampo.Int, "", false, false, false, "")]
        public Impressora ImpressoraDelivery { get; set; } = new();
    }
}
