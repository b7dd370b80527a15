/*
 * Describes the system configuration record as properties tagged with CampoBD column metadata. A
 * small base type holds the key, system version and customer document number, and a derived class
 * holds the other settings. Most flags are bools stored in Int columns, with four declaring
 * Boolean instead. String sizes are passed as text. Properties that hold another entity map to
 * Registro-prefixed Int columns rather than to their own names. Properties with no CampoBD, such
 * as the printers, scale and opening hours, get no column metadata from this attribute.
 */
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Domain.Entities.Utils;
using System.ComponentModel.DataAnnotations;
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities
{
    /// <summary>
    /// Declares the key, version and document columns. Configuracao inherits all three, so the
    /// primary key is declared only here and every Configuracao carries it.
    /// </summary>
    public class ConfiguracaoMin
    {
        public ConfiguracaoMin() { }

        /// <summary>
        /// Read positionally as name, type, size, isPrimaryKey and isAutoIncrement. The empty size
        /// and the two trues make this the auto-increment primary key, while isNulo stays false and
        /// there is no default.
        /// </summary>
        [CampoBD(nameof(CodigoConfiguracao), TipoCampo.Int, "", true, true)]
        public int CodigoConfiguracao { get; set; }

        /// <summary>
        /// The size argument is the string "10", which becomes TamanhoCampo as text, not a number.
        /// </summary>
        [CampoBD(nameof(VersaoSistema), TipoCampo.String, "10")]
        public string VersaoSistema { get; set; } = string.Empty;

        /// <summary>
        /// Fourteen characters hold a CNPJ's 14 digits or a CPF's 11 digits only without
        /// punctuation. A formatted CNPJ is 18 characters.
        /// </summary>
        [CampoBD(nameof(CpfCnpjCliente), TipoCampo.String, "14")]
        public string CpfCnpjCliente { get; set; } = string.Empty;
    }

    public class Configuracao : ConfiguracaoMin
    {
        [CampoBD(nameof(ComandaInicial), TipoCampo.Int)]
        public int ComandaInicial { get; set; }

        [CampoBD(nameof(ComandaFinal), TipoCampo.Int)]
        public int ComandaFinal { get; set; }

        /// <summary>
        /// Like most flags in this class, this bool declares an Int column and passes no default,
        /// so its ValorPadrao is empty.
        /// </summary>
        [CampoBD(nameof(isSolicitarNomeClienteComanda), TipoCampo.Int)]
        public bool isSolicitarNomeClienteComanda { get; set; }

        [CampoBD(nameof(isUtilizarCodigoPesquisa), TipoCampo.Int)]
        public bool isUtilizarCodigoPesquisa { get; set; }

        [CampoBD(nameof(TempoExclusaoItemMobile), TipoCampo.Int)]
        public int TempoExclusaoItemMobile { get; set; }

        [CampoBD(nameof(isUtilizarNomeMesa), TipoCampo.Int)]
        public bool isUtilizarNomeMesa { get; set; }

        [CampoBD(nameof(isUtilizarDelivery), TipoCampo.Int)]
        public bool isUtilizarDelivery { get; set; }

        [CampoBD(nameof(isUtilizarAbatimentoDelivery), TipoCampo.Int)]
        public bool isUtilizarAbatimentoDelivery { get; set; }

        [CampoBD(nameof(isExibirOpcaoComandas), TipoCampo.Int)]
        public bool isExibirOpcaoComandas { get; set; }

        [CampoBD(nameof(isUtilizarNovasComandas), TipoCampo.Int)]
        public bool isUtilizarNovasComandas { get; set; }

        /// <summary>
        /// The full positional list is spelled out only to reach valorPadrao. The call keeps not
        /// key, not auto-increment and not nullable, and sets the column default to "1", which
        /// reads as true for a flag stored as Int.
        /// </summary>
        [CampoBD(nameof(isExibirOpcaoConferenciaFinalizacao), TipoCampo.Int, "", false, false, false, "1")]
        public bool isExibirOpcaoConferenciaFinalizacao { get; set; }

        [CampoBD(nameof(isProcurarComandaLivre), TipoCampo.Int)]
        public bool isProcurarComandaLivre { get; set; }

        [CampoBD(nameof(isUtilizarBalcao), TipoCampo.Int)]
        public bool isUtilizarBalcao { get; set; }

        /// <summary>
        /// Decimal columns such as this fee pass no size argument, so their TamanhoCampo stays
        /// empty.
        /// </summary>
        [CampoBD(nameof(TaxaEntregaDelivery), TipoCampo.Decimal)]
        public decimal TaxaEntregaDelivery { get; set; }

        [CampoBD(nameof(isExibirInicialClienteComandas), TipoCampo.Int)]
        public bool isExibirInicialClienteComandas { get; set; }

        [CampoBD(nameof(isExibirSubTotalPedido), TipoCampo.Int)]
        public bool isExibirSubTotalPedido { get; set; }

        [CampoBD(nameof(isUtilizarTickets), TipoCampo.Int)]
        public bool isUtilizarTickets { get; set; }

        [CampoBD(nameof(isUtilizarPDV), TipoCampo.Int)]
        public bool isUtilizarPDV { get; set; }

        [CampoBD(nameof(isExibirPerguntaImpressaoDANFCe), TipoCampo.Int)]
        public bool isExibirPerguntaImpressaoDANFCe { get; set; }

        [CampoBD(nameof(isRealizarBackupDiario), TipoCampo.Int)]
        public bool isRealizarBackupDiario { get; set; }

        [CampoBD(nameof(isTaxaServicoOpcional), TipoCampo.Int)]
        public bool isTaxaServicoOpcional { get; set; }

        /// <summary>
        /// Like isExibirOpcaoConferenciaFinalizacao, this flag gets a column default of "1".
        /// </summary>
        [CampoBD(nameof(isExibirHistoricoCaixaFrenteCaixa), TipoCampo.Int, "", false, false, false, "1")]
        public bool isExibirHistoricoCaixaFrenteCaixa { get; set; }

        [CampoBD(nameof(TempoSoneca), TipoCampo.Int)]
        public int TempoSoneca { get; set; }

        [CampoBD(nameof(PrevisaoEntregaInicial), TipoCampo.Int)]
        public int PrevisaoEntregaInicial { get; set; }

        [CampoBD(nameof(PrevisaoEntregaFinal), TipoCampo.Int)]
        public int PrevisaoEntregaFinal { get; set; }

        [CampoBD(nameof(isUtilizarNFCe), TipoCampo.Int)]
        public bool isUtilizarNFCe { get; set; }

        [CampoBD(nameof(UltimoNumeroNotaFiscal), TipoCampo.Int)]
        public int UltimoNumeroNotaFiscal { get; set; }

        [CampoBD(nameof(isExportarNFCeSintegra), TipoCampo.Int)]
        public bool isExportarNFCeSintegra { get; set; }

        [CampoBD(nameof(isExportarXMLModelo55), TipoCampo.Int)]
        public bool isExportarXMLModelo55 { get; set; }

        [CampoBD(nameof(isUtilizarClienteDelivery), TipoCampo.Int)]
        public bool isUtilizarClienteDelivery { get; set; }

        /// <summary>
        /// Obsolete only makes the compiler warn where the property is used. The property keeps its
        /// CampoBD, so the column metadata is unchanged.
        /// </summary>
        [Obsolete("Este campo pode ser descontinuado pois era utilizado para uma lógica de estoque")]
        [CampoBD(nameof(isEnviarEstoqueClienteDelivery), TipoCampo.Int)]
        public bool isEnviarEstoqueClienteDelivery { get; set; }

        [CampoBD(nameof(CodigoEmpresaAlimentare), TipoCampo.Int)]
        public int CodigoEmpresaAlimentare { get; set; }

        [CampoBD(nameof(MarkupPadrao), TipoCampo.Decimal)]
        public decimal MarkupPadrao { get; set; }

        [CampoBD(nameof(ValorMinimoCompraClienteDelivery), TipoCampo.Decimal)]
        public decimal ValorMinimoCompraClienteDelivery { get; set; }

        [CampoBD(nameof(isUtilizarOpcaoRetiradaEstabelecimento), TipoCampo.Int)]
        public bool isUtilizarOpcaoRetiradaEstabelecimento { get; set; }

        [CampoBD(nameof(isImprimirDescricaoAcrescimoConferencia), TipoCampo.Int)]
        public bool isImprimirDescricaoAcrescimoConferencia { get; set; }

        [CampoBD(nameof(isBloquearComandaImpressaoConferencia), TipoCampo.Int)]
        public bool isBloquearComandaImpressaoConferencia { get; set; }

        [CampoBD(nameof(TaxaGarcom), TipoCampo.Decimal)]
        public decimal TaxaGarcom { get; set; }

        [CampoBD(nameof(isNaoImprimirNadaNFCeContingencia), TipoCampo.Int)]
        public bool isNaoImprimirNadaNFCeContingencia { get; set; }

        [CampoBD(nameof(isNaoImprimirValorTotalAcrescimoConferencia), TipoCampo.Int)]
        public bool isNaoImprimirValorTotalAcrescimoConferencia { get; set; }

        [CampoBD(nameof(isExibirColunaComplementosObservacoesItensFrenteCaixa), TipoCampo.Int)]
        public bool isExibirColunaComplementosObservacoesItensFrenteCaixa { get; set; }

        [CampoBD(nameof(IsSolicitarComandaBalanca), TipoCampo.Int)]
        public bool IsSolicitarComandaBalanca { get; set; }

        [CampoBD(nameof(IsEnvioNotaOffline), TipoCampo.Int)]
        public bool IsEnvioNotaOffline { get; set; }

        /// <summary>
        /// One of four flags declaring TipoCampo.Boolean instead of Int. The others are
        /// ImprimirConferenciaDeliveryAutomaticamente, ExportarNotasCanceladas and
        /// PossuiIntegracoes.
        /// </summary>
        [CampoBD(nameof(IsImprimirDanfceMinimo), TipoCampo.Boolean)]
        public bool IsImprimirDanfceMinimo { get; set; }

        [CampoBD(nameof(CouvertArtistico), TipoCampo.Decimal)]
        public decimal CouvertArtistico { get; set; }

        [CampoBD(nameof(ImprimirConferenciaDeliveryAutomaticamente), TipoCampo.Boolean, "", false, false, false, "1")]
        public bool ImprimirConferenciaDeliveryAutomaticamente { get; set; }

        [CampoBD(nameof(ExportarNotasCanceladas), TipoCampo.Boolean)]
        public bool ExportarNotasCanceladas { get; set; }

        [CampoBD(nameof(PossuiIntegracoes), TipoCampo.Boolean)]
        public bool PossuiIntegracoes { get; set; }

        [CampoBD(nameof(useNT2015_2), TipoCampo.Int)]
        public bool useNT2015_2 { get; set; }

        [CampoBD(nameof(ConsiderarGrupoCategoria), TipoCampo.Int)]
        public bool ConsiderarGrupoCategoria { get; set; }

        /// <summary>
        /// Here the default "0" is explicit. Flags that stop before the seventh argument get an
        /// empty ValorPadrao instead.
        /// </summary>
        [CampoBD(nameof(isUtitlizarCredenciadora), TipoCampo.Int, "", false, false, false, "0")]
        public bool isUtitlizarCredenciadora { get; set; }

        [CampoBD(nameof(isDocumentosEnviado), TipoCampo.Int, "", false, false, false, "0")]
        public bool isDocumentosEnviado { get; set; }

        [CampoBD(nameof(isImpressaoAgrupada), TipoCampo.Int, "", false, false, false, "0")]
        public bool isImpressaoAgrupada { get; set; }
        
        [CampoBD(nameof(isCopiarInfoItens), TipoCampo.Int, "", false, false, false, "1")]
        public bool isCopiarInfoItens { get; set; }

        /// <summary>
        /// From here to TipoStatusPedidosOnline, the properties have no CampoBD attribute, so this
        /// metadata gives them no column.
        /// </summary>
        public int CodigoUsuario { get; set; }

        public bool isIniciarSistemaWindows { get; set; }

        public bool isAbrirFrenteCaixaModoJanela { get; set; }

        public bool isPodeUtilizarFiscal { get; set; }

        public bool IsPodeUtilizarVellaVik { get; set; }

        public bool IsPodeUtilizarComandaGarcom { get; set; }

        public int TipoStatusPedidosOnline { get; set; }
        
        [CampoBD(nameof(NomeCliente), TipoCampo.String, "100")]
        public string NomeCliente { get; set; } = string.Empty;

        /// <summary>
        /// License expiry and last access are stored as 50-character strings, not DateTime. Their
        /// format is whatever text was stored.
        /// </summary>
        [CampoBD(nameof(DataExpiracaoLicenca), TipoCampo.String, "50")]
        public string DataExpiracaoLicenca { get; set; } = string.Empty;

        [CampoBD(nameof(DataHoraUltimoAcesso), TipoCampo.String, "50")]
        public string DataHoraUltimoAcesso { get; set; } = string.Empty;

        /// <summary>
        /// Logomarca and Capa are strings mapped to Longblob columns, so the image content is held
        /// as text in the property, not as a byte array.
        /// </summary>
        [CampoBD(nameof(Logomarca), TipoCampo.Longblob)]
        public string Logomarca { get; set; } = string.Empty;

        [CampoBD(nameof(Capa), TipoCampo.Longblob)]
        public string Capa { get; set; } = string.Empty;

        /// <summary>
        /// The column is named RegistroTabelaPrecoPadrao rather than after the property because it
        /// is an Int holding a reference to the price table, not the object. Its default is "1".
        /// The property starts as a new empty instance, so it is not null by default.
        /// </summary>
        [CampoBD("RegistroTabelaPrecoPadrao", TipoCampo.Int, "", false, false, false, "1")]
        public TabelaPrecoMin TabelaPrecoPadrao { get; set; } = new();

        [CampoBD("RegistroMercadoriaSelfService", TipoCampo.Int)]
        public Mercadoria MercadoriaSelfService { get; set; } = new();

        /// <summary>
        /// The self-service item's size is a separate 10-character string column. This is the same
        /// value as Parametros.QTD_CARACTERES_TAMANHO_MERCADORIA.
        /// </summary>
        [CampoBD(nameof(RegistroTamanhoMercadoriaSelfService), TipoCampo.String, "10")]
        public string RegistroTamanhoMercadoriaSelfService { get; set; } = string.Empty;

        [CampoBD(nameof(Endereco), TipoCampo.String, "100")]
        public string Endereco { get; set; } = string.Empty;

        [CampoBD(nameof(Bairro), TipoCampo.String, "100")]
        public string Bairro { get; set; } = string.Empty;

        [CampoBD(nameof(Numero), TipoCampo.String, "10")]
        public string Numero { get; set; } = string.Empty;

        [CampoBD(nameof(Complemento), TipoCampo.String, "300")]
        public string Complemento { get; set; } = string.Empty;


        [CampoBD(nameof(CEP), TipoCampo.String, "10")]
        public string CEP { get; set; } = string.Empty;


        [CampoBD(nameof(Telefone), TipoCampo.String, "15")]
        public string Telefone { get; set; } = string.Empty;

        [CampoBD(nameof(RazaoSocial), TipoCampo.String, "200")]
        public string RazaoSocial { get; set; } = string.Empty;

        /// <summary>
        /// Text columns such as Permissoes pass no size, unlike the sized String columns around
        /// them.
        /// </summary>
        [CampoBD(nameof(Permissoes), TipoCampo.Text)]
        public string Permissoes { get; set; } = string.Empty;

        /// <summary>
        /// The default city follows the same Registro-prefixed Int pattern and starts as an empty
        /// Cidade.
        /// </summary>
        [CampoBD("RegistroCidadePadrao", TipoCampo.Int)]
        public Cidade CidadePadrao { get; set; } = new();

        /// <summary>
        /// The initializer and the column default both give 1, so a new object and a row created
        /// with the column default agree.
        /// </summary>
        [CampoBD(nameof(CRT), TipoCampo.Int, "", false, false, false, "1")]
        public int CRT { get; set; } = 1;

        [CampoBD(nameof(InscricaoEstadual), TipoCampo.String, "14")]
        public string InscricaoEstadual { get; set; } = string.Empty;

        [CampoBD(nameof(InscricaoMunicipal), TipoCampo.String, "15")]
        public string InscricaoMunicipal { get; set; } = string.Empty;

        [CampoBD(nameof(CNAE), TipoCampo.String, "7")]
        public string CNAE { get; set; } = string.Empty;

        /// <summary>
        /// Stored as the enum's Int value. The column default "1" is Producao, while the
        /// initializer starts a new object at Homologacao, which is 2.
        /// </summary>
        [CampoBD(nameof(AmbienteNF), TipoCampo.Int, "", false, false, false, "1")]
        public Ambiente AmbienteNF { get; set; } = Ambiente.Homologacao;

        [CampoBD(nameof(CSCToken), TipoCampo.String, "200")]
        public string CSCToken { get; set; } = string.Empty;

        [CampoBD(nameof(IDToken), TipoCampo.String, "50")]
        public string IDToken { get; set; } = string.Empty;

        [CampoBD(nameof(TextoParaInutilizar), TipoCampo.String, "100")]
        public string TextoParaInutilizar { get; set; } = string.Empty;

        [CampoBD(nameof(TextoParaCancelar), TipoCampo.String, "100")]
        public string TextoParaCancelar { get; set; } = string.Empty;

        /// <summary>
        /// The sale and purchase default operations use the same Registro-prefixed Int pattern.
        /// Each starts as its own empty OperacaoMin.
        /// </summary>
        [CampoBD("RegistroOperacaoPadraoVenda", TipoCampo.Int)]
        public Fiscal.OperacaoMin OperacaoPadraoVenda { get; set; } = new();

        [CampoBD("RegistroOperacaoPadraoCompra", TipoCampo.Int)]
        public Fiscal.OperacaoMin OperacaoPadraoCompra { get; set; } = new();

        [CampoBD(nameof(NomeCertificado), TipoCampo.String, "500")]
        public string NomeCertificado { get; set; } = string.Empty;

        [CampoBD(nameof(SenhaTickets), TipoCampo.String, "100")]
        public string SenhaTickets { get; set; } = string.Empty;

        [CampoBD(nameof(DocumentosEnvioContador), TipoCampo.String, "500")]
        public string DocumentosEnvioContador { get; set; } = string.Empty;

        [CampoBD(nameof(EmailContador), TipoCampo.String, "100")]
        public string EmailContador { get; set; } = string.Empty;

        [CampoBD(nameof(EmailCopiaEnvioDocumentos), TipoCampo.String,"100")]
        public string EmailCopiaEnvioDocumentos { get; set; } = string.Empty;

        [CampoBD("RegistroMercadoriaTaxaEntrega", TipoCampo.Int)]
        public Mercadoria MercadoriaTaxaEntrega { get; set; } = new();

        [CampoBD("RegistroMercadoriaTaxaGarcom", TipoCampo.Int)]
        public Mercadoria MercadoriaTaxaGarcom { get; set; } = new();

        /// <summary>
        /// The explicit empty size is the same as leaving the argument out.
        /// </summary>
        [CampoBD(nameof(NovidadesClienteDelivery), TipoCampo.Text, "")]
        public string NovidadesClienteDelivery { get; set; } = string.Empty;

        /// <summary>
        /// The couvert item and its 10-character size column mirror the self-service pair above.
        /// </summary>
        [CampoBD("RegistroMercadoriaCouvertArtistico", TipoCampo.Int)]
        public Mercadoria MercadoriaCouvertArtistico { get; set; } = new();

        [CampoBD(nameof(RegistroTamanhoMercadoriaCouvertArtistico), TipoCampo.String, "10")]
        public string RegistroTamanhoMercadoriaCouvertArtistico { get; set; } = string.Empty;

        /// <summary>
        /// The column default is a literal wrapped in single quotes, holding three double-quoted
        /// sentences. Numeric defaults such as "1" are passed bare. The 5000 size is the largest in
        /// this class, and the property itself still starts empty.
        /// </summary>
        [CampoBD(nameof(InformacaoComplementarPadraoNotaFiscalModelo55), TipoCampo.String, "5000", false, false, false, "'\"DOCUMENTO EMITIDO POR ME OU EPP OPTANTE PELO SIMPLES NACIONAL.\" \"NÃO GERA DIREITO A CREDITO FISCAL DE ICMS, ISS E IPI.\" \"ICMS suspenso conforme Item 1 do Anexo III do RICMS/2002\"'")]
        public string InformacaoComplementarPadraoNotaFiscalModelo55 { get; set; } = string.Empty;
        
        [CampoBD(nameof(DiretorioEsquemasValidacao), TipoCampo.String, "300")]
        public string DiretorioEsquemasValidacao { get; set; } = string.Empty;

        [CampoBD(nameof(NumeroCertificado), TipoCampo.String, "50")]
        public string NumeroCertificado { get; set; } = string.Empty;

        /// <summary>
        /// The sixth positional argument, true, makes this the only column in this class marked
        /// nullable. The property still starts at DateTime.MinValue, not null, because DateTime is
        /// a value type.
        /// </summary>
        [CampoBD(nameof(ValidadeCertificado), TipoCampo.DateTime, "", false, false, true)]
        public DateTime ValidadeCertificado { get; set; } = DateTime.MinValue;

        [CampoBD(nameof(RodapeImpressaoConferencia), TipoCampo.Text)]
        public string RodapeImpressaoConferencia { get; set; } = string.Empty;

        [CampoBD(nameof(NomeLicenciado), TipoCampo.String, "100")]
        public string NomeLicenciado { get; set; } = string.Empty;

        [CampoBD(nameof(LinkConsulta), TipoCampo.String, "250")]
        public string LinkConsulta { get; set; } = string.Empty;

        [CampoBD(nameof(LinkQRCode), TipoCampo.String, "250")]
        public string LinkQRCode { get; set; } = string.Empty;

        /// <summary>
        /// The initializer starts this at true, but the attribute passes no column default.
        /// </summary>
        [CampoBD(nameof(DesconsiderarPrecoCusto), TipoCampo.Int)]
        public bool DesconsiderarPrecoCusto { get; set; } = true;

        /// <summary>
        /// Here the initializer true and the column default "1" agree.
        /// </summary>
        [CampoBD(nameof(isEnvioDocumentosFiscaisAutomatico), TipoCampo.Int, "", false, false, false, "1")]
        public bool isEnvioDocumentosFiscaisAutomatico { get; set; } = true;

        /// <summary>
        /// From here to the end, the properties have no CampoBD again, so they get no column
        /// metadata from this attribute.
        /// </summary>
        public bool isConectadoVellaVik { get; set; } = true;

        public string SenhaUsuario { get; set; } = string.Empty;

        public string DiretorioBackup { get; set; } = string.Empty;

        /// <summary>
        /// The scale and the three printer settings start as new empty objects, so they are not
        /// null by default.
        /// </summary>
        public BalancaMin Balanca { get; set; } = new();

        public ImpressoraMin ImpressoraComandas { get; set; } = new();

        public ImpressoraMin ImpressoraConferencia { get; set; } = new();

        public ImpressoraMin ImpressoraDeliverysVellaVik { get; set; } = new();

        public string AbaPadraoFrenteCaixa { get; set; } = string.Empty;

        /// <summary>
        /// The default executable path is under the 32-bit Program Files folder. The backslashes
        /// are escaped because this is a regular, not verbatim, string literal.
        /// </summary>
        public string DiretorioExecutavelAnyDesk { get; set; } = "C:\\Program Files (x86)\\AnyDesk\\AnyDesk.exe";

        /// <summary>
        /// Both opening-hours lists start empty rather than null, so callers can iterate or add to
        /// them without a null check.
        /// </summary>
        public List<HorarioFuncionamento> HorariosFuncionamento { get; set; } = new();

        public List<HorarioFuncionamentoVellaVik> HorariosFuncionamentoVellaVik { get; set; } = new();

        /// <summary>
        /// The values start at 1, so a zero read into this enum matches no named member.
        /// </summary>
        public enum Ambiente
        {
            [Display(Name = "Produção")]
            Producao = 1,
            [Display(Name = "Homologação")]
            Homologacao = 2
        }
    }
}
