/*
 * Describes a fiscal note as a flat set of properties, each tagged with CampoBD to give its column
 * name, its TipoCampo and, for text, a length passed as a string. NotaFiscal extends NotaFiscalMin
 * with the entity's document, name and address fields, the carrier, stored tax totals,
 * transmission, cancellation and deletion data. Related records such as Entidade, Operacao,
 * Mercadoria and UsuarioMin appear as whole objects against integer columns. Nested Item and
 * Pagamento are mapped the same way and point back through RegistroNotaFiscal. AgrupamentoCFOP and
 * ItemLivroFiscalSaida carry no column attributes and only hold grouped or per-line values. Every
 * reference-typed property declared here starts non-null except two Pagamento strings.
 */
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Financeiro;
using static Advanced.Domain.Entities.Atributos;
using System.ComponentModel.DataAnnotations;
using static Advanced.Domain.Entities.Fiscal.NotaFiscal;

namespace Advanced.Domain.Entities.Fiscal
{
    /// <summary>
    /// Inherits from NotaFiscalMin, so whatever mapped fields that base declares belong to the same
    /// record alongside the ones below.
    /// </summary>
    public class NotaFiscal : NotaFiscalMin
    {
        #region Propriedades

        [CampoBD("TipoOperacao", TipoCampo.Int)]
        public bool TipoOperacao { get; set; }

        [CampoBD("FinalidadeNFOperacao", TipoCampo.Int)]
        public int FinalidadeNFOperacao { get; set; }

        [CampoBD("IndicadorPresenca", TipoCampo.Int)]
        public int IndicadorPresenca { get; set; }

        /// <summary>
        /// A limit of 14 fits a digits-only document number, such as an 11-digit CPF or a 14-digit
        /// CNPJ; a punctuated CNPJ takes 18 characters and would not fit.
        /// </summary>
        [CampoBD("CpfCnpjEntidade", TipoCampo.String, "14")]
        public string CpfCnpjEntidade { get; set; } = string.Empty;

        [CampoBD("NomeEntidade", TipoCampo.String, "200")]
        public string NomeEntidade { get; set; } = string.Empty;

        [CampoBD("EnderecoEntidade", TipoCampo.String, "60")]
        public string EnderecoEntidade { get; set; } = string.Empty;

        [CampoBD("ComplementoEntidade", TipoCampo.String, "60")]
        public bool ComplementoEntidade { get; set; }

        [CampoBD("BairroEntidade", TipoCampo.String, "60")]
        public bool BairroEntidade { get; set; }

        [CampoBD("RegistroCidadeEntidade", TipoCampo.String, "7")]
        public bool RegistroCidadeEntidade { get; set; }

        [CampoBD("NomeCidadeEntidade", TipoCampo.String, "60")]
        public bool NomeCidadeEntidade { get; set; }

        [CampoBD("EstadoEntidade", TipoCampo.String, "2")]
        public bool EstadoEntidade { get; set; }

        /// <summary>
        /// Declared as Int yet still given a size of 7, the length of an IBGE municipality code;
        /// the size argument is passed even for a non-text TipoCampo.
        /// </summary>
        [CampoBD("IBGECidadeEntidade", TipoCampo.Int, "7")]
        public int IBGECidadeEntidade { get; set; }

        [CampoBD("CEPEntidade", TipoCampo.String, "8")]
        public bool CEPEntidade { get; set; }

        [CampoBD("TelefoneEntidade", TipoCampo.String, "14")]
        public bool TelefoneEntidade { get; set; }

        [CampoBD("IEEntidade", TipoCampo.String, "14")]
        public bool IEEntidade { get; set; }

        [CampoBD("ISUFEntidade", TipoCampo.String, "9")]
        public bool ISUFEntidade { get; set; }

        [CampoBD("IMEntidade", TipoCampo.String, "15")]
        public bool IMEntidade { get; set; }

        [CampoBD("EmailEntidade", TipoCampo.String, "60")]
        public string EmailEntidade { get; set; } = string.Empty;

        [CampoBD("NumeroEntidade", TipoCampo.String, "10")]
        public bool NumeroEntidade { get; set; }

        [CampoBD("NomeOperacao", TipoCampo.String, "60")]
        public bool NomeOperacao { get; set; }

        /// <summary>
        /// Uses the same 14-character limit as CpfCnpjEntidade, so the carrier's document also has
        /// to be held as bare digits.
        /// </summary>
        [CampoBD("CpfCnpjEntidadeTransportador", TipoCampo.String, "14")]
        public string CpfCnpjEntidadeTransportador { get; set; } = string.Empty;

        [CampoBD("NomeEntidadeTransportador", TipoCampo.String, "60")]
        public bool NomeEntidadeTransportador { get; set; }

        [CampoBD("EnderecoEntidadeTransportador", TipoCampo.String, "60")]
        public bool EnderecoEntidadeTransportador { get; set; }

        [CampoBD("IEEntidadeTransportador", TipoCampo.String, "14")]
        public bool IEEntidadeTransportador { get; set; }

        [CampoBD("RegistroCidadeEntidadeTransportador", TipoCampo.String, "7")]
        public bool RegistroCidadeEntidadeTransportador { get; set; }

        [CampoBD("NomeCidadeEntidadeTransportador", TipoCampo.String, "60")]
        public bool NomeCidadeEntidadeTransportador { get; set; }

        [CampoBD("EstadoEntidadeTransportador", TipoCampo.String, "2")]
        public bool EstadoEntidadeTransportador { get; set; }

        [CampoBD("IBGECidadeEntidadeTransportador", TipoCampo.Int, "7")]
        public bool IBGECidadeEntidadeTransportador { get; set; }

        /// <summary>
        /// The header totals from here down are plain stored decimals with no size argument. No
        /// property in this class computes them from the Item lines, so the code that fills the
        /// items also has to keep these totals in step.
        /// </summary>
        [CampoBD("ValorMercadorias", TipoCampo.Decimal)]
        public decimal ValorMercadorias { get; set; }

        [CampoBD("ValorICMSBaseCalculo", TipoCampo.Decimal)]
        public decimal ValorICMSBaseCalculo { get; set; }

        [CampoBD("ValorICMS", TipoCampo.Decimal)]
        public decimal ValorICMS { get; set; }

        [CampoBD("ValorICMSSubstituicaoBaseCalculo", TipoCampo.Decimal)]
        public decimal ValorICMSSubstituicaoBaseCalculo { get; set; }

        [CampoBD("ValorICMSSubstituicao", TipoCampo.Decimal)]
        public decimal ValorICMSSubstituicao { get; set; }

        [CampoBD("ValorOutros", TipoCampo.Decimal)]
        public decimal ValorOutros { get; set; }

        [CampoBD("ValorFrete", TipoCampo.Decimal)]
        public decimal ValorFrete { get; set; }

        [CampoBD("ValorSeguro", TipoCampo.Decimal)]
        public decimal ValorSeguro { get; set; }

        [CampoBD("ValorIPI", TipoCampo.Decimal)]
        public decimal ValorIPI { get; set; }


        [CampoBD("ValorIPIDevolucao", TipoCampo.Decimal)]
        public decimal ValorIPIDevolucao { get; set; }


        [CampoBD("ValorDesconto", TipoCampo.Decimal)]
        public decimal ValorDesconto { get; set; }

        [CampoBD("ValorPIS", TipoCampo.Decimal)]
        public decimal ValorPIS { get; set; }

        [CampoBD("ValorCOFINS", TipoCampo.Decimal)]
        public decimal ValorCOFINS { get; set; }

        [CampoBD("ValorBaseCOFINS", TipoCampo.Decimal)]
        public decimal ValorBaseCOFINS { get; set; }

        /// <summary>
        /// A single stored total kept apart from the Pagamento rows; nothing in this class sums
        /// Pagamento.Valor into it.
        /// </summary>
        [CampoBD("ValorPagamento", TipoCampo.Decimal)]
        public decimal ValorPagamento { get; set; }

        [CampoBD("QuantidadeVolume", TipoCampo.Decimal)]
        public decimal QuantidadeVolume { get; set; }

        [CampoBD("PesoLiquido", TipoCampo.Decimal)]
        public decimal PesoLiquido { get; set; }

        [CampoBD("PesoBruto", TipoCampo.Decimal)]
        public decimal PesoBruto { get; set; }

        [CampoBD("DataHoraCadastro", TipoCampo.DateTime)]
        public DateTime DataHoraCadastro { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Mapped as a date-only column and given three extra positional flags after an empty size.
        /// Every other mapped date field in this document uses the same pattern, except
        /// DataHoraCadastro above. All of them start at DateTime.MinValue, which equals
        /// default(DateTime).
        /// </summary>
        [CampoBD("DataMovimentacao", TipoCampo.Date, "", false, false, true)]
        public DateTime DataMovimentacao { get; set; } = DateTime.MinValue;

        /// <summary>
        /// The column is the integer RegistroEntidade, but the property holds a whole Entidade. It
        /// is created empty here, so reading its members on a new note never hits null.
        /// </summary>
        [CampoBD("RegistroEntidade", TipoCampo.Int)]
        public Entidade Entidade { get; set; } = new Entidade();

        /// <summary>
        /// This is the Operacao class from Operacao.cs. A new note therefore carries an Operacao
        /// whose TipoOperacao is 0 and whose FinalidadeNF is Normal until real data replaces it.
        /// </summary>
        [CampoBD("RegistroOperacao", TipoCampo.Int)]
        public Operacao Operacao { get; set; } = new Operacao();

        [CampoBD("MotivoContingencia", TipoCampo.String, "256")]
        public string MotivoContingencia { get; set; } = string.Empty;

        [CampoBD("InformacoesFisco", TipoCampo.String, "2000")]
        public string InformacoesFisco { get; set; } = string.Empty;

        [CampoBD("InformacoesComplementares", TipoCampo.String, "5000")]
        public string InformacoesComplementares { get; set; } = string.Empty;

        [CampoBD("DataHoraImpressaoDanfce", TipoCampo.Date, "", false, false, true)]
        public DateTime DataHoraImpressaoDanfce { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Length 44 is the fixed size of an NF-e access key, the same size given to Chave below.
        /// </summary>
        [CampoBD("ChaveNotaFiscalReferenciada", TipoCampo.String, "44")]
        public string ChaveNotaFiscalReferenciada { get; set; } = string.Empty;

        /// <summary>
        /// The column is declared Int while the property is an enum; it starts as teNormal unless a
        /// caller sets it.
        /// </summary>
        [CampoBD("TipoEmissao", TipoCampo.Int)]
        public TipoEmissao TipoEmissao { get; set; } = TipoEmissao.teNormal;

        /// <summary>
        /// A new note starts with the Homologacao value; a caller must set any other Ambiente
        /// explicitly.
        /// </summary>
        [CampoBD("Ambiente", TipoCampo.Int)]
        public Configuracao.Ambiente Ambiente { get; set; } = Configuracao.Ambiente.Homologacao;

        [CampoBD("Mensagem", TipoCampo.String, "2500")]
        public string Mensagem { get; set; } = string.Empty;

        [CampoBD("Chave", TipoCampo.String, "44")]
        public string Chave { get; set; } = string.Empty;

        /// <summary>
        /// Declared as LongText, while the inutilization and cancellation XML fields below are
        /// declared as Text.
        /// </summary>
        [CampoBD("XML", TipoCampo.LongText)]
        public string XML { get; set; } = string.Empty;

        #region NFComunicacao

        /// <summary>
        /// The receipt number and all three protocol fields in this class are sized to 15
        /// characters.
        /// </summary>
        [CampoBD("NumeroRecibo", TipoCampo.String, "15")]
        public string NumeroRecibo { get; set; } = string.Empty;

        [CampoBD("ProtocoloAutorizacao", TipoCampo.String, "15")]
        public string ProtocoloAutorizacao { get; set; } = string.Empty;

        [CampoBD("XMLInutilizacao", TipoCampo.Text)]
        public string XMLInutilizacao { get; set; } = string.Empty;

        [CampoBD("ProtocoloInutilizacao", TipoCampo.String, "15")]
        public string ProtocoloInutilizacao { get; set; } = string.Empty;
        #endregion

        #region NFCancelamento

        [CampoBD("XMLCancelamento", TipoCampo.Text)]
        public string XMLCancelamento { get; set; } = string.Empty;

        [CampoBD("ProtocoloCancelamento", TipoCampo.String, "15")]
        public string ProtocoloCancelamento { get; set; } = string.Empty;

        #endregion

        #region Transportador e Volume

        /// <summary>
        /// Starts at 9 instead of the int default 0, so a new note carries 9 in this column unless
        /// a caller changes it.
        /// </summary>
        [CampoBD("ModalidadeFrete", TipoCampo.Int)]
        public int ModalidadeFrete { get; set; } = 9;

        /// <summary>
        /// The carrier is a separate Entidade from the main one, linked through its own integer
        /// column. Its document, name and address also have their own columns earlier in the class,
        /// and nothing here syncs the two.
        /// </summary>
        [CampoBD("RegistroEntidadeTransportador", TipoCampo.Int)]
        public Entidade EntidadeTransportador { get; set; } = new Entidade();

        [CampoBD("PlacaVeiculo", TipoCampo.String, "7")]
        public string PlacaVeiculo { get; set; } = string.Empty;

        [CampoBD("EstadoVeiculo", TipoCampo.String, "2")]
        public string EstadoVeiculo { get; set; } = string.Empty;

        [CampoBD("RNTCVeiculo", TipoCampo.String, "20")]
        public string RNTCVeiculo { get; set; } = string.Empty;

        [CampoBD("Especie", TipoCampo.String, "60")]
        public string Especie { get; set; } = string.Empty;

        [CampoBD("Marca", TipoCampo.String, "60")]
        public string Marca { get; set; } = string.Empty;

        [CampoBD("NumeracaoVolume", TipoCampo.String, "60")]
        public string NumeracaoVolume { get; set; } = string.Empty;

        #endregion


        /// <summary>
        /// Starts as an empty UsuarioMin, so a note that was never deleted still holds a non-null
        /// deletion-user object.
        /// </summary>
        [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int)]
        public UsuarioMin UsuarioExclusao { get; set; } = new UsuarioMin();
        #endregion

        /// <summary>
        /// One line of a note, keyed by the pair RegistroNotaFiscal and CodigoItem. Because both
        /// carry isPrimaryKey, CodigoItem only has to be unique within one note; for example, notes
        /// 10 and 11 can each have an item 1.
        /// </summary>
        public class Item
        {
            #region Propriedades

            [CampoBD("RegistroNotaFiscal", TipoCampo.Int, isPrimaryKey: true)]
            public int RegistroNotaFiscal { get; set; }

            [CampoBD("CodigoItem", TipoCampo.Int, isPrimaryKey: true)]
            public int CodigoItem { get; set; }

            /// <summary>
            /// Like the header's related records, the integer column RegistroMercadoria holds a
            /// whole Mercadoria object, created empty so a new item never exposes null here.
            /// </summary>
            [CampoBD("RegistroMercadoria", TipoCampo.Int)]
            public Mercadoria Mercadoria { get; set; } = new Mercadoria();

            [CampoBD("RegistroCFOP", TipoCampo.Int)]
            public CFOP CFOP { get; set; } = new CFOP();

            [CampoBD("RegistroTamanho", TipoCampo.String, "10")]
            public string RegistroTamanho { get; set; } = string.Empty;
            [CampoBD("Quantidade", TipoCampo.Decimal)]
            public decimal Quantidade { get; set; }

            [CampoBD("Preco", TipoCampo.Decimal)]
            public decimal Preco { get; set; }

            [CampoBD("Desconto", TipoCampo.Decimal)]
            public decimal Desconto { get; set; }

            [CampoBD("Frete", TipoCampo.Decimal)]
            public decimal Frete { get; set; }

            [CampoBD("Seguro", TipoCampo.Decimal)]
            public decimal Seguro { get; set; }

            [CampoBD("Outro", TipoCampo.Decimal)]
            public decimal Outro { get; set; }

            /// <summary>
            /// Subtotal and SubtotalBruto are stored as given; no arithmetic with Quantidade,
            /// Preco, Desconto, Frete, Seguro or Outro happens in this class.
            /// </summary>
            [CampoBD("Subtotal", TipoCampo.Decimal)]
            public decimal Subtotal { get; set; }

            [CampoBD("SubtotalBruto", TipoCampo.Decimal)]
            public decimal SubtotalBruto { get; set; }


            [CampoBD("RegistroICMSCST", TipoCampo.String, "4")]
            public string RegistroICMSCST { get; set; } = string.Empty;

            [CampoBD("ICMSModalidade", TipoCampo.Int)]
            public bool ICMSModalidade { get; set; }

            [CampoBD("ICMSAliquota", TipoCampo.Decimal)]
            public decimal ICMSAliquota { get; set; }

            [CampoBD("ICMSAliquotaCredito", TipoCampo.Decimal)]
            public bool ICMSAliquotaCredito { get; set; }

            [CampoBD("ICMSBaseCalculo", TipoCampo.Decimal)]
            public decimal ICMSBaseCalculo { get; set; }

            [CampoBD("ICMSBaseCalculoReducao", TipoCampo.Decimal)]
            public bool ICMSBaseCalculoReducao { get; set; }

            [CampoBD("ICMSAliquotaDiferimento", TipoCampo.Decimal)]
            public bool ICMSAliquotaDiferimento { get; set; }

            [CampoBD("ICMSValorDiferimento", TipoCampo.Decimal)]
            public bool ICMSValorDiferimento { get; set; }

            [CampoBD("ICMSValorOperacao", TipoCampo.Decimal)]
            public bool ICMSValorOperacao { get; set; }

            [CampoBD("ICMSValorCredito", TipoCampo.Decimal)]
            public bool ICMSValorCredito { get; set; }

            [CampoBD("ICMSValor", TipoCampo.Decimal)]
            public decimal ICMSValor { get; set; }

            [CampoBD("ICMSSTModalidade", TipoCampo.Int)]
            public bool ICMSSTModalidade { get; set; }

            [CampoBD("ICMSSTAliquota", TipoCampo.Decimal)]
            public bool ICMSSTAliquota { get; set; }

            [CampoBD("ICMSSTBaseCalculo", TipoCampo.Decimal)]
            public bool ICMSSTBaseCalculo { get; set; }

            [CampoBD("ICMSSTBaseCalculoReducao", TipoCampo.Decimal)]
            public bool ICMSSTBaseCalculoReducao { get; set; }

            [CampoBD("ICMSSTMVA", TipoCampo.Decimal)]
            public bool ICMSSTMVA { get; set; }

            [CampoBD("ICMSSTValor", TipoCampo.Decimal)]
            public decimal ICMSSTValor { get; set; }

            [CampoBD("ICMSSTBaseCalculoRetido", TipoCampo.Decimal)]
            public bool ICMSSTBaseCalculoRetido { get; set; }

            [CampoBD("ICMSSTValorRetido", TipoCampo.Decimal)]
            public bool ICMSSTValorRetido { get; set; }

            [CampoBD("RegistroIPICST", TipoCampo.String, "2")]
            public bool RegistroIPICST { get; set; }

            [CampoBD("IPIAliquota", TipoCampo.Decimal)]
            public bool IPIAliquota { get; set; }

            [CampoBD("IPIBaseCalculo", TipoCampo.Decimal)]
            public bool IPIBaseCalculo { get; set; }

            [CampoBD("IPIValor", TipoCampo.Decimal)]
            public decimal IPIValor { get; set; }

            [CampoBD("IPIDevolucaoPercentual", TipoCampo.Decimal)]
            public decimal IPIDevolucaoPercentual { get; set; }

            [CampoBD("IPIDevolucaoTotal", TipoCampo.Decimal)]
            public decimal IPIDevolucaoTotal { get; set; }

            [CampoBD("RegistroPISCST", TipoCampo.String, "2")]
            public bool RegistroPISCST { get; set; }

            [CampoBD("PISAliquota", TipoCampo.Decimal)]
            public bool PISAliquota { get; set; }

            [CampoBD("PISBaseCalculo", TipoCampo.Decimal)]
            public bool PISBaseCalculo { get; set; }

            [CampoBD("PISValor", TipoCampo.Decimal)]
            public decimal PISValor { get; set; }

            [CampoBD("RegistroCOFINSCST", TipoCampo.String, "2")]
            public bool RegistroCOFINSCST { get; set; }

            [CampoBD("COFINSAliquota", TipoCampo.Decimal)]
            public bool COFINSAliquota { get; set; }

            [CampoBD("COFINSBaseCalculo", TipoCampo.Decimal)]
            public bool COFINSBaseCalculo { get; set; }

            [CampoBD("COFINSValor", TipoCampo.Decimal)]
            public decimal COFINSValor { get; set; }

            [CampoBD("ICMSBaseValor", TipoCampo.Decimal)]
            public bool ICMSBaseValor { get; set; }

            [CampoBD("ICMSSTBaseValor", TipoCampo.Decimal)]
            public bool ICMSSTBaseValor { get; set; }

            [CampoBD("IPIBaseValor", TipoCampo.Decimal)]
            public bool IPIBaseValor { get; set; }

            [CampoBD("PISBaseValor", TipoCampo.Decimal)]
            public bool PISBaseValor { get; set; }

            [CampoBD("COFINSBaseValor", TipoCampo.Decimal)]
            public bool COFINSBaseValor { get; set; }

            /// <summary>
            /// An item has a deletion timestamp and user here, plus the unmapped IsExcluido flag
            /// below. Nothing in this class keeps them in step, so each one is set on its own.
            /// </summary>
            [CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true)]
            public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;
            [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int)]
            public UsuarioMin UsuarioExclusao { get; set; } = new UsuarioMin();

            #endregion

            /// <summary>
            /// This property and the next two carry no CampoBD attribute, unlike every field above.
            /// Imp starts as a new Imposto, so it can be read without a null check.
            /// </summary>
            public Imposto Imp { get; set; } = new Imposto();

            public string NomeMercadoriaAgrupamento { get; set; } = string.Empty;

            public bool IsExcluido { get; set; } = false;
        }

        /// <summary>
        /// One payment of a note. Only CodigoPagamento is marked as primary key and
        /// RegistroNotaFiscal is an ordinary column, unlike Item, where the note reference is part
        /// of the key.
        /// </summary>
        public class Pagamento
        {
            #region Propriedades

            [CampoBD("CodigoPagamento", TipoCampo.Int, isPrimaryKey: true)]
            public int CodigoPagamento { get; set; }

            [CampoBD("RegistroNotaFiscal", TipoCampo.Int)]
            public int RegistroNotaFiscal { get; set; }

            [CampoBD("Valor", TipoCampo.Decimal)]
            public decimal Valor { get; set; }

            [CampoBD("ValorTroco", TipoCampo.Decimal)]
            public decimal ValorTroco { get; set; }

            /// <summary>
            /// BandeiraNF and CnpjCredenciadora have no initializer. They are null on a new
            /// Pagamento, not empty like the other strings in this file.
            /// </summary>
            [CampoBD("BandeiraNF", TipoCampo.String, "2")]
            public string BandeiraNF { get; set; }

            [CampoBD("CnpjCredenciadora", TipoCampo.String, "14")]
            public string CnpjCredenciadora { get; set; }

            /// <summary>
            /// The integer column RegistroFormaPagamento holds a whole FormaPagamento object,
            /// created empty up front.
            /// </summary>
            [CampoBD("RegistroFormaPagamento", TipoCampo.Int)]
            public FormaPagamento FormaPagamento { get; set; } = new FormaPagamento();

            #endregion
        }

        /// <summary>
        /// Pairs a note's identifying values (model, series, number, issue date and key) with an
        /// amount and a CFOP register. The register is held as text rather than as a CFOP object,
        /// and none of these properties is mapped to a column.
        /// </summary>
        public class AgrupamentoCFOP
        {
            public int Modelo { get; set; }
            public string Serie { get; set; } = string.Empty;
            public int Numero { get; set; }
            public DateTime DataEmissao { get; set; } = DateTime.MinValue;
            public decimal Valor { get; set; }
            public string Chave { get; set; } = string.Empty;
            public string RegistroCFOP { get; set; } = string.Empty;
        }

        /// <summary>
        /// Pairs a note's header fields with a single Item and the client Entidade, with no column
        /// mappings. Both start as new objects, so a fresh instance also carries the Item's own
        /// empty Mercadoria, CFOP and Imposto.
        /// </summary>
        public class ItemLivroFiscalSaida
        {
            public int Numero { get; set; }
            public int Modelo { get; set; }
            public string Serie { get; set; } = string.Empty;
            /// <summary>
            /// Status text and isCancelada are independent properties; nothing here derives one
            /// from the other.
            /// </summary>
            public string Status { get; set; } = string.Empty;
            public bool isCancelada { get; set; }
            public DateTime DataHoraEmissao { get; set; } = DateTime.MinValue;
            public Item Item { get; set; } = new Item();
            public decimal Valor { get; set; }
            public Entidade Cliente { get; set; } = new Entidade();
        }
    }
}
