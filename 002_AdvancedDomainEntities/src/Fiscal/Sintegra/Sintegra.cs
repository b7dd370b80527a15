/*
 * Holds one class per Sintegra record type, each a set of string properties initialised to empty,
 * so a record can be filled and written without null checks. No conversion happens here: dates,
 * quantities, amounts and codes arrive as finished text, and the code that fills and writes the
 * records decides padding, separators and field order. Several classes share key fields (CNPJ,
 * Modelo, Serie, Numero, CFOP, CodigoProduto), which lets a caller relate item, summary and
 * product records to each other.
 */
namespace Advanced.Domain.Entities.Fiscal.Sintegra
{
    // Registros do arquivo Sintegra (Convênio ICMS 57/95): campos já formatados em texto, como SintegraDAO e SintegraWindow os usam.
    public class Tipo10
    {
        /// <summary>
        /// Tipo10 carries the taxpayer identification and the period. DataInicial and DataFinal are
        /// plain text, so their format, and any check that the start comes before the end, belong
        /// to the caller.
        /// </summary>
        public string CNPJ { get; set; } = string.Empty;
        public string IE { get; set; } = string.Empty;
        public string NomeContribuinte { get; set; } = string.Empty;
        public string Municipio { get; set; } = string.Empty;
        public string UF { get; set; } = string.Empty;
        public string Fax { get; set; } = string.Empty;
        public string DataInicial { get; set; } = string.Empty;
        public string DataFinal { get; set; } = string.Empty;
        public string CodigoEstrutura { get; set; } = string.Empty;
        public string CodigoNatureza { get; set; } = string.Empty;
        public string CodigoFinalidade { get; set; } = string.Empty;
    }

    public class Tipo11
    {
        /// <summary>
        /// Tipo11 holds address and contact text only. It has no CNPJ or IE field, so nothing in
        /// the class links it to a Tipo10.
        /// </summary>
        public string Logradouro { get; set; } = string.Empty;
        public string Numero { get; set; } = string.Empty;
        public string Complemento { get; set; } = string.Empty;
        public string Bairro { get; set; } = string.Empty;
        public string CEP { get; set; } = string.Empty;
        public string NomeContato { get; set; } = string.Empty;
        public string Telefone { get; set; } = string.Empty;
    }

    public class Tipo50
    {
        /// <summary>
        /// Tipo50 keeps ICMS amounts per note as text. Values such as ValorTotal and
        /// BaseCalculoICMS can come from Formatacao.FormatarValorNF, which always uses a point and
        /// a fixed number of decimals.
        /// </summary>
        public string NomeEntidade { get; set; } = string.Empty;
        public string CNPJ { get; set; } = string.Empty;
        public string IE { get; set; } = string.Empty;
        public string DataEmissao { get; set; } = string.Empty;
        public string UF { get; set; } = string.Empty;
        public string Modelo { get; set; } = string.Empty;
        public string Serie { get; set; } = string.Empty;
        public string Numero { get; set; } = string.Empty;
        public string CFOP { get; set; } = string.Empty;
        public string Emitente { get; set; } = string.Empty;
        public string ValorTotal { get; set; } = string.Empty;
        public string BaseCalculoICMS { get; set; } = string.Empty;
        public string ValorICMS { get; set; } = string.Empty;
        public string IsentaNaoTributada { get; set; } = string.Empty;
        public string Outras { get; set; } = string.Empty;
        public string Aliquota { get; set; } = string.Empty;
        public string Situacao { get; set; } = string.Empty;
    }

    public class Tipo51
    {
        /// <summary>
        /// Tipo51 calls the state registration InscricaoEstadual where Tipo50 says IE, and it has
        /// no Modelo or Emitente field, so copying between the two classes needs explicit mapping.
        /// </summary>
        public string NomeEntidade { get; set; } = string.Empty;
        public string CNPJ { get; set; } = string.Empty;
        public string InscricaoEstadual { get; set; } = string.Empty;
        public string DataEmissao { get; set; } = string.Empty;
        public string UF { get; set; } = string.Empty;
        public string Serie { get; set; } = string.Empty;
        public string Numero { get; set; } = string.Empty;
        public string CFOP { get; set; } = string.Empty;
        public string ValorTotal { get; set; } = string.Empty;
        public string ValorIPI { get; set; } = string.Empty;
        public string IsentaIPI { get; set; } = string.Empty;
        public string OutrasIPI { get; set; } = string.Empty;
        /// <summary>
        /// Brancos fields in every class default to empty text; any blank padding a fixed-width
        /// layout needs has to be supplied by the caller.
        /// </summary>
        public string Brancos { get; set; } = string.Empty;
        public string SituacaoNotaFiscal { get; set; } = string.Empty;
    }

    public class Tipo53
    {
        /// <summary>
        /// Tipo53 has the same identifying fields as Tipo50, with IE named InscricaoEstadual, plus
        /// CodigoAntecipacao. In place of ICMS totals it carries substitution-tax amounts.
        /// </summary>
        public string NomeEntidade { get; set; } = string.Empty;
        public string CNPJ { get; set; } = string.Empty;
        public string InscricaoEstadual { get; set; } = string.Empty;
        public string DataEmissao { get; set; } = string.Empty;
        public string UF { get; set; } = string.Empty;
        public string Modelo { get; set; } = string.Empty;
        public string Serie { get; set; } = string.Empty;
        public string Numero { get; set; } = string.Empty;
        public string CFOP { get; set; } = string.Empty;
        public string Emitente { get; set; } = string.Empty;
        public string BaseCalculoICMSSubstituicaoTributaria { get; set; } = string.Empty;
        public string ICMSRetido { get; set; } = string.Empty;
        public string DespesasAcessorias { get; set; } = string.Empty;
        public string Situacao { get; set; } = string.Empty;
        public string CodigoAntecipacao { get; set; } = string.Empty;
        public string Brancos { get; set; } = string.Empty;
    }

    public class Tipo54
    {
        /// <summary>
        /// Tipo54 describes one item. CNPJ, Modelo, Serie and Numero repeat the note's values, and
        /// NumeroItem tells the items of one note apart. A caller matching items to notes therefore
        /// compares strings, where "001" and "1" differ.
        /// </summary>
        public string CNPJ { get; set; } = string.Empty;
        public string Modelo { get; set; } = string.Empty;
        public string Serie { get; set; } = string.Empty;
        public string Numero { get; set; } = string.Empty;
        public string CFOP { get; set; } = string.Empty;
        public string CST { get; set; } = string.Empty;
        public string NumeroItem { get; set; } = string.Empty;
        public string CodigoProduto { get; set; } = string.Empty;
        public string Quantidade { get; set; } = string.Empty;
        public string ValorProduto { get; set; } = string.Empty;
        public string ValorDesconto { get; set; } = string.Empty;
        public string BaseCalculoICMS { get; set; } = string.Empty;
        public string BaseCalculoICMSSubstituicao { get; set; } = string.Empty;
        public string ValorIPI { get; set; } = string.Empty;
        public string AliquotaICMS { get; set; } = string.Empty;
    }

    public class Tipo61
    {
        /// <summary>
        /// Tipo61 covers a range of documents through NumeroInicial and NumeroFinal instead of a
        /// single Numero.
        /// </summary>
        public string Brancos { get; set; } = string.Empty;
        public string DataEmissao { get; set; } = string.Empty;
        public string Modelo { get; set; } = string.Empty;
        public string Serie { get; set; } = string.Empty;
        public string Subserie { get; set; } = string.Empty;
        public string NumeroInicial { get; set; } = string.Empty;
        public string NumeroFinal { get; set; } = string.Empty;
        public string ValorTotal { get; set; } = string.Empty;
        public string BaseCalculoICMS { get; set; } = string.Empty;
        public string ValorICMS { get; set; } = string.Empty;
        public string ValorIsentaOuNaoTributada { get; set; } = string.Empty;
        public string ValorOutras { get; set; } = string.Empty;
        public string Aliquota { get; set; } = string.Empty;
    }

    public class Tipo61R
    {
        /// <summary>
        /// Tipo61R keeps month and year in one text field with no day, and it has no document
        /// number, only CodigoProduto.
        /// </summary>
        public string MesAnoEmissao { get; set; } = string.Empty;
        public string CodigoProduto { get; set; } = string.Empty;
        public string Quantidade { get; set; } = string.Empty;
        public string ValorBruto { get; set; } = string.Empty;
        public string BaseCalculoICMS { get; set; } = string.Empty;
        public string AliquotaProduto { get; set; } = string.Empty;
        public string Brancos { get; set; } = string.Empty;
    }

    public class Tipo74
    {
        /// <summary>
        /// Tipo74 records stock at DataInventario. The possessor's CNPJ, IE and UF have their own
        /// fields, apart from any Tipo10 data.
        /// </summary>
        public string DataInventario { get; set; } = string.Empty;
        public string CodigoProduto { get; set; } = string.Empty;
        public string Quantidade { get; set; } = string.Empty;
        public string ValorProduto { get; set; } = string.Empty;
        public string CodigoPosseMercadorias { get; set; } = string.Empty;
        public string CNPJPossuidorProprietario { get; set; } = string.Empty;
        public string IEPossuidorProprietario { get; set; } = string.Empty;
        public string UFPossuidorProprietario { get; set; } = string.Empty;
        public string Brancos { get; set; } = string.Empty;
    }

    public class Tipo75
    {
        /// <summary>
        /// Tipo75 describes a product for a date range. Its CodigoProduto is the same kind of value
        /// that Tipo54, Tipo61R and Tipo74 carry, so identical code text links them.
        /// </summary>
        public string DataInicial { get; set; } = string.Empty;
        public string DataFinal { get; set; } = string.Empty;
        public string CodigoProduto { get; set; } = string.Empty;
        public string NCM { get; set; } = string.Empty;
        public string Descricao { get; set; } = string.Empty;
        public string AliquotaIPI { get; set; } = string.Empty;
        public string AliquotaICMS { get; set; } = string.Empty;
        public string ReducaoBaseCalculoICMS { get; set; } = string.Empty;
        public string BaseCalculoICMSSubstituicao { get; set; } = string.Empty;
        public string Unidade { get; set; } = string.Empty;
    }
}
