/*
 * Full product record extending MercadoriaMin: category, search code, description, default size,
 * unit, sale and cost prices with markup, fiscal codes and CFOP, flags for stock, NFC-e, menu,
 * delivery and product kind, an image and exclusion data. Related records are held as objects tied
 * to registro columns. Fields keeps column names as constants, and the nested Tamanho describes
 * one size with its own sale flags. Properties without CampoBD, such as PrecoOriginal, Quantidade,
 * Estoque and TabelaPreco, are not tied to any column by this class.
 */
using Advanced.Domain.Entities.Fiscal;
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Cadastros
{
    public class Mercadoria : MercadoriaMin
    {
        /// <summary>
        /// Category stored through the Int column RegistroCategoria.
        /// </summary>
        [CampoBD("RegistroCategoria", TipoCampo.Int, "", false, false, false, "")]
        public Categoria Categoria { get; set; } = new();

        [CampoBD("CodigoPesquisa", TipoCampo.String, "20", false, false, false, "")]
        public string CodigoPesquisa { get; set; } = string.Empty;
        /// <summary>
        /// No CampoBD attribute, unlike CodigoPesquisa above.
        /// </summary>
        public int CodigoPesquisaInt { get; set; }

        [CampoBD("DescricaoMercadoria", TipoCampo.String, "500", false, false, false, "")]
        public string DescricaoMercadoria { get; set; } = string.Empty;

        /// <summary>
        /// A String column sized by Parametros.QTD_CARACTERES_TAMANHO_MERCADORIA, the same size as
        /// Tamanho.CodigoTamanho, whose ToString returns that code.
        /// </summary>
        [CampoBD("TamanhoPadrao", TipoCampo.String, Parametros.QTD_CARACTERES_TAMANHO_MERCADORIA, false, false, false, "")]
        public Tamanho TamanhoPadrao { get; set; } = new();

        /// <summary>
        /// Unlike the other references, the unit goes to a String column of size 6, not an Int.
        /// </summary>
        [CampoBD("RegistroUnidade", TipoCampo.String, "6", false, false, false, "")]
        public Unidade Unidade { get; set; } = new();

        [CampoBD("Preco", TipoCampo.Decimal, "", false, false, false, "")]
        public decimal Preco { get; set; }

        public decimal PrecoOriginal { get; set; }

        [CampoBD("PrecoCusto", TipoCampo.Decimal, "", false, false, false, "")]
        public decimal PrecoCusto { get; set; }

        [CampoBD("Markup", TipoCampo.Decimal, "", false, false, false, "")]
        public decimal Markup { get; set; }

        [CampoBD("NCM", TipoCampo.String, "10", false, false, false, "")]
        public string NCM { get; set; } = string.Empty;

        [CampoBD("CEST", TipoCampo.String, "10", false, false, false, "")]
        public string CEST { get; set; } = string.Empty;

        [CampoBD("CodigoBarra", TipoCampo.String, "20", false, false, false, "")]
        public string CodigoBarra { get; set; } = string.Empty;

        [CampoBD("OrigemMercadoria", TipoCampo.Int, "", false, false, false, "")]
        public int OrigemMercadoria { get; set; }

        [CampoBD("RegistroCFOPEntrada", TipoCampo.Int, "", false, false, false, "")]
        public CFOP CFOPEntrada { get; set; } = new();

        [CampoBD("RegistroGrupoFiscal", TipoCampo.Int, "", false, false, false, "")]
        public GrupoFiscal GrupoFiscal { get; set; } = new();

        [CampoBD("TipoMercadoria", TipoCampo.Int, "", false, false, false, "")]
        public int TipoMercadoria { get; set; }
        /// <summary>
        /// The type's name has no attribute; only the Int TipoMercadoria is mapped.
        /// </summary>
        public string NomeTipoMercadoria { get; set; } = string.Empty;

        [CampoBD("isControlarEstoque", TipoCampo.Boolean, "", false, false, false, "")]
        public bool isControlarEstoque { get; set; }

        [CampoBD("isBloquearEmissaoNFCe", TipoCampo.Boolean, "", false, false, false, "")]
        public bool isBloquearEmissaoNFCe { get; set; }

        [CampoBD("ConsiderarComplementosMerc", TipoCampo.Boolean, "", false, false, false, "")]
        public bool ConsiderarComplementosMerc { get; set; }

        /// <summary>
        /// This and ComercializavelDelivery default to true in both the initializer and the
        /// attribute's last argument "1"; the other booleans default to false with an empty last
        /// argument.
        /// </summary>
        [CampoBD("ExibirCardapio", TipoCampo.Boolean, "", false, false, false, "1")]
        public bool ExibirCardapio { get; set; } = true;

        [CampoBD("ComercializavelDelivery", TipoCampo.Boolean, "", false, false, false, "1")]
        public bool ComercializavelDelivery { get; set; } = true;

        [CampoBD("isAlterarPrecoManualmente", TipoCampo.Boolean, "", false, false, false, "")]
        public bool isAlterarPrecoManualmente { get; set; }

        [CampoBD("isMonofasico", TipoCampo.Boolean, "", false, false, false, "")]
        public bool isMonofasico { get; set; }

        [CampoBD("isInsumo", TipoCampo.Boolean, "", false, false, false, "")]
        public bool isInsumo { get; set; }

        [CampoBD("isBebidaAlcoolica", TipoCampo.Boolean, "", false, false, false, "")]
        public bool isBebidaAlcoolica { get; set; }

        [CampoBD("IsPesavel", TipoCampo.Boolean, "", false, false, false, "")]
        public bool IsPesavel { get; set; }

        [CampoBD("Favorita", TipoCampo.Boolean, "", false, false, false, "")]
        public bool Favorita { get; set; }

        [CampoBD("ConsumoPessoal", TipoCampo.Boolean, "", false, false, false, "")]
        public bool ConsumoPessoal { get; set; }

        /// <summary>
        /// LongText column with no size string, holding the image as a string.
        /// </summary>
        [CampoBD("ImagemMercadoria", TipoCampo.LongText, "", false, false, true, "")]
        public string ImagemMercadoria { get; set; } = string.Empty;

        /// <summary>
        /// These four carry no CampoBD attribute.
        /// </summary>
        public decimal Quantidade { get; set; }
        public decimal Estoque { get; set; }
        public string RegistroTamanhoInsumo { get; set; } = string.Empty;
        public Financeiro.TabelaPrecoMin TabelaPreco { get; set; } = new();

        /// <summary>
        /// Unlike Entidade and Impressora, IsExcluido here carries a CampoBD attribute.
        /// </summary>
        [CampoBD("IsExcluido", TipoCampo.Boolean, "", false, false, false, "")]
        public bool IsExcluido { get; set; }

        [CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true, "")]
        public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;

        [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int, "", false, false, false, "")]
        public UsuarioMin UsuarioExclusao { get; set; } = new();

        /// <summary>
        /// Each constant matches a CampoBD column name, e.g. "CodigoPesquisa"; CodigoMercadoria and
        /// NomeMercadoria are the columns declared in MercadoriaMin.
        /// </summary>
        public static class Fields
        {
            public const string CodigoMercadoria = "CodigoMercadoria";
            public const string NomeMercadoria = "NomeMercadoria";
            public const string CodigoPesquisa = "CodigoPesquisa";
            public const string RegistroCategoria = "RegistroCategoria";
        }

        /// <summary>
        /// One product size keyed by the string CodigoTamanho with an Int Indice; the three
        /// additional-product members have no attribute, and the three sale flags default to true
        /// in the initializer and the attribute.
        /// </summary>
        public class Tamanho
        {
            [CampoBD("CodigoTamanho", TipoCampo.String, Parametros.QTD_CARACTERES_TAMANHO_MERCADORIA, true, false, false, "")]
            public string CodigoTamanho { get; set; } = string.Empty;

            [CampoBD("Indice", TipoCampo.Int, "", false, false, false, "")]
            public int Indice { get; set; }

            public decimal PrecoMercadoriaAdicional { get; set; }
            public int QuantidadeMaximaMercadoriasAdicionais { get; set; }
            public bool isMercadoriaAdicional { get; set; }

            [CampoBD("isComercializavelCliente", TipoCampo.Boolean, "", false, false, false, "1")]
            public bool isComercializavelCliente { get; set; } = true;

            [CampoBD("ExibirCardapio", TipoCampo.Boolean, "", false, false, false, "1")]
            public bool ExibirCardapio { get; set; } = true;

            [CampoBD("ComercializavelDelivery", TipoCampo.Boolean, "", false, false, false, "1")]
            public bool ComercializavelDelivery { get; set; } = true;

            public bool IsExcluido { get; set; }

            [CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true, "")]
            public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;

            [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int, "", false, false, false, "")]
            public UsuarioMin UsuarioExclusao { get; set; } = new();

            /// <summary>
            /// Shows the size code, so an empty code shows as an empty string.
            /// </summary>
            public override string ToString() => CodigoTamanho;
        }
    }
}
