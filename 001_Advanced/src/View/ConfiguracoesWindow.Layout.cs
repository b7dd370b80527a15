using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Advanced.Domain.Entities;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using Serilog;

namespace Advanced.View;

public partial class ConfiguracoesWindow : MetroWindow
{
    #region Controls
    internal TabControl tabControl;
    internal TabItem tiBalancas;
    internal TabItem tiBancoDados;
    internal TabItem tiImpressoras;
    internal TabItem tiFiscal;
    internal TabItem tiFrenteCaixa;
    internal TabItem tiVellaVik;
    internal TabItem tGerarQRCode;
    internal TabItem tiGeral;
    internal TabItem tiAlteracoesLogs;
    internal TabItem tiServidor;

    internal MetroAnimatedSingleRowTabControl tabControlFrenteCaixa;
    internal MetroAnimatedSingleRowTabControl tabControlHorariosFuncionamento;
    internal MetroAnimatedSingleRowTabControl tabControlLogs;

    internal Button btnNovaBalanca;
    internal Button btnAtualizarBancoDados;
    internal Button btnEditorBancoDados;
    internal Button btnSelecionarDiretorioBackupBancoDados;
    internal Button btnImportarBackupBancoDados;
    internal Button btnExportarBackupBancoDados;
    internal Button btnNovaImpressora;
    internal Button btnSelecionarCertificado;
    internal Button btnSelecionarDiretorioEsquemasValidacao;
    internal Button btnVisualizarDocumentos;
    internal Button btnEnviarDocumentos;
    internal Button btnNovaCredenciadora;
    internal Button btnNovaComanda;
    internal Button btnAdicionarCapa;
    internal Button btnRemoverCapa;
    internal Button btnDiretorioQRcode;
    internal Button btnGerarQrCode;
    internal Button btnSelecionarLogomarca;
    internal Button btnRemoverLogomarca;
    internal Button btnPesquisarLogsAlteracoes;
    internal Button btnExcluirLogErros;
    internal Button btnExcluirLogErrosServidor;
    internal Button btnIniciarServidor;
    internal Button btnPararServidor;
    internal Button btnAtualizarStatusServidor;
    internal Button btnCriarServico;
    internal Button btnExcluirServico;
    internal Button btnSelecionarDiretorioExecutavelAnyDesk;
    internal Button btnResetarConfiguracoes;
    internal Button btnGravar;
    internal Button btnFechar;

    internal DataGrid dgBalancas;
    internal DataGrid dgImpressoras;
    internal DataGrid dgFavoritos;
    internal DataGrid dgDocumentos;
    internal DataGrid dgCredenciadoras;
    internal DataGrid dgComandas;
    internal DataGrid dgHorariosFuncionamento;
    internal DataGrid dgHorariosFuncionamentoVellaVik;
    internal DataGrid dgLogsAlteracoes;
    internal DataGrid dgLogsErros;
    internal DataGrid dgLogsErrosServidor;

    internal ComboBox cboBalanca;
    internal ComboBox cboMercadoriaSelfService;
    internal ComboBox cboImpressoraConferencia;
    internal ComboBox cboImpressoraComandas;
    internal ComboBox cboImpressoraDeliverys;
    internal ComboBox cboAmbiente;
    internal ComboBox cboOperacaoPadraoVenda;
    internal ComboBox cboOperacaoPadraoCompra;
    internal ComboBox cboCRT;
    internal ComboBox cboTabelaPrecoPadrao;
    internal ComboBox cboUf;
    internal ComboBox cboCidadePadrao;
    internal ComboBox cboMercadoriaTaxaEntrega;
    internal ComboBox cboMercadoriaTaxaGarcom;
    internal ComboBox cboMercadoriaCouvertArtistico;
    internal ComboBox cboTabelaLogsAlteracoes;
    internal ComboBox cboUsuarioLogsAlteracoes;
    internal ComboBox cboAbaPadraoFrenteCaixa;

    internal TextBox txtRegistroBalanca;
    internal TextBox txtRegistroMercadoriaSelfService;
    internal TextBox txtDiretorioBackupBancoDados;
    internal TextBox txtRegistroImpressoraConferencia;
    internal TextBox txtRegistroImpressoraComandas;
    internal TextBox txtRegistroImpressoraDeliverys;
    internal TextBox txtRodapeImpressaoConferencia;
    internal TextBox txtCSCToken;
    internal TextBox txtIDToken;
    internal TextBox txtRegistroOperacaoPadraoVenda;
    internal TextBox txtRegistroOperacaoPadraoCompra;
    internal TextBox txtUltimoNumeroNotaFiscal;
    internal TextBox txtNumeroCertificado;
    internal TextBox txtNomeCertificado;
    internal TextBox txtValidadeCertificado;
    internal TextBox txtDiretorioEsquemasValidacao;
    internal TextBox txtInscricaoEstadual;
    internal TextBox txtInscricaoMunicipal;
    internal TextBox txtCNAE;
    internal TextBox txtTextoPadraoInutilizar;
    internal TextBox txtTextoPadraoCancelar;
    internal TextBox txtInformacaoComplementarPadraoNotaFiscalModel55;
    internal TextBox txtEmailContador;
    internal TextBox txtEmailCopiaEnvioDocumentos;
    internal TextBox txtComandaInicial;
    internal TextBox txtComandaFinal;
    internal TextBox txtCouvertArtistico;
    internal TextBox txtTaxaGarcom;
    internal TextBox txtTempoSoneca;
    internal TextBox txtTaxaEntregaDelivery;
    internal TextBox txtValorMinimoCompraVellaVik;
    internal TextBox txtPrevisaoEntregaInicialVellaVik;
    internal TextBox txtPrevisaoEntregaFinalVellaVik;
    internal TextBox txtNovidadesVellaVik;
    internal TextBox txtInstagram;
    internal TextBox txtFacebook;
    internal TextBox txtQrCodeDir;
    internal TextBox txtRegistroTabelaPrecoPadrao;
    internal TextBox txtTempoExclusaoItemMobile;
    internal TextBox txtMarkupPadrao;
    internal TextBox txtRegistroCidadePadrao;
    internal TextBox txtCPFCNPJ;
    internal TextBox txtNomeCliente;
    internal TextBox txtRazaoSocial;
    internal TextBox txtEndereco;
    internal TextBox txtNumero;
    internal TextBox txtBairro;
    internal TextBox txtCEP;
    internal TextBox txtComplemento;
    internal TextBox txtTelefone;
    internal TextBox txtNomeLicenciado;
    internal TextBox txtRegistroMercadoriaTaxaEntrega;
    internal TextBox txtRegistroMercadoriaTaxaGarcom;
    internal TextBox txtRegistroMercadoriaCouvertArtistico;
    internal TextBox txtRegistroUsuarioLogsAlteracoes;
    internal TextBox txtDiretorioExecutavelAnyDesk;

    internal CheckBox chkExibirMensagemTemporariaComanda;
    internal CheckBox chkSolicitarComandaBalanca;
    internal CheckBox chkRealizarBackupDiario;
    internal CheckBox chkExibirOpcaoConferenciaFinalizacao;
    internal CheckBox chkImprimirDescricaoAcrescimoConferencia;
    internal CheckBox chkNaoImprimirValorTotalAcrescimoConferencia;
    internal CheckBox chkNaoImprimirNenhumaViaEstabelecimento;
    internal CheckBox chkExibirPerguntaImpressaoDANFCe;
    internal CheckBox chkBloquearComandaImpressaoConferencia;
    internal CheckBox chkImprimirDanfceMinimo;
    internal CheckBox chkImprimirConferenciaDeliveryAutomaticamente;
    internal CheckBox chkMarcarTaxaOpcioal;
    internal CheckBox chkAgruparImpressao;
    internal CheckBox chkIsUtilizarNFCe;
    internal CheckBox chkModoOffile;
    internal CheckBox chkExportarNFCe;
    internal CheckBox chkExportarXMLModelo55;
    internal CheckBox chkExportarNotasCanceladas;
    internal CheckBox chkUsaEnvioAutomaticoContador;
    internal CheckBox chkNt2015_2;
    internal CheckBox chkCopiarInfoItem;
    internal CheckBox chkExibirOpcaoComandas;
    internal CheckBox chkProcurarComandaLivre;
    internal CheckBox chkSolicitarNomeClienteComanda;
    internal CheckBox chkUtilizarNomeMesa;
    internal CheckBox chkExibirInicialClienteBalcao;
    internal CheckBox chkExibirSubTotalPedido;
    internal CheckBox chkUtilizarDelivery;
    internal CheckBox chkUtilizarAbatimentoDelivery;
    internal CheckBox chkUtilizarPDV;
    internal CheckBox chkUtilizarTickets;
    internal CheckBox chkUtilizarVellaVik;
    internal CheckBox chkUtilizarOpcaoRetiradaEstabelecimentoVellaVik;
    internal CheckBox chkSocial;
    internal CheckBox chkUtilizarCodigoPesquisa;
    internal CheckBox chkUtilizarBalcao;
    internal CheckBox chkExibirHistoricoCaixaFrenteCaixa;
    internal CheckBox chkExibirColunaComplementosObservacoesItensFrenteCaixa;
    internal CheckBox chkDesconsiderarPrecoCusto;
    internal CheckBox chkConsiderarGrupoCategoria;
    internal CheckBox chkUtilizarCrendenciadora;
    internal CheckBox chkIniciarSistemaWindows;
    internal CheckBox chkAbrirFrenteCaixaModoJanela;

    internal StackPanel spCheckboxes;

    internal DatePicker dtpPeriodoInicial;
    internal DatePicker dtpPeriodoFinal;
    internal DatePicker dtpDataInicialLogsAlteracoes;
    internal DatePicker dtpDataFinalLogsAlteracoes;

    internal Image imgCapa;
    internal Image iconIg;
    internal Image iconFb;
    internal Image imgLogomarca;

    internal Label lbIg;
    internal Label lbFb;
    internal Label lblStatusServidor;
    internal Label lblIPLocal;

    internal NumericUpDown numComandas;
    #endregion Controls

    #region Layout
    private void InitializeComponent()
    {
        KeyDown += MetroWindow_KeyDown;
        Loaded += MetroWindow_Loaded;

        tabControl = new TabControl();

        // Balanças
        tiBalancas = new TabItem { Header = "Balanças", Tag = 1 };
        btnNovaBalanca = new Button { Content = "Nova Balança" };
        btnNovaBalanca.Click += btnNovaBalanca_Click;
        dgBalancas = new DataGrid();
        dgBalancas.MouseDoubleClick += dgBalancas_MouseDoubleClick;
        cboBalanca = new ComboBox { DisplayMemberPath = "NomeBalanca", IsEditable = true };
        cboBalanca.SelectionChanged += cboBalanca_SelectionChanged;
        cboBalanca.LostFocus += cboBalanca_LostFocus;
        txtRegistroBalanca = new TextBox();
        chkExibirMensagemTemporariaComanda = new CheckBox { Content = "Exibir mensagem temporária nas comandas" };
        cboMercadoriaSelfService = new ComboBox { IsEditable = true };
        cboMercadoriaSelfService.SelectionChanged += cboMercadoriaSelfService_SelectionChanged;
        cboMercadoriaSelfService.LostFocus += cboMercadoriaSelfService_LostFocus;
        txtRegistroMercadoriaSelfService = new TextBox();
        chkSolicitarComandaBalanca = new CheckBox { Content = "Solicitar comanda na balança" };
        tiBalancas.Content = Painel(btnNovaBalanca, dgBalancas, "Balança", cboBalanca, "Código da balança", txtRegistroBalanca,
            chkExibirMensagemTemporariaComanda, "Mercadoria do self-service", cboMercadoriaSelfService,
            "Código da mercadoria do self-service", txtRegistroMercadoriaSelfService, chkSolicitarComandaBalanca);
        tabControl.Items.Add(tiBalancas);

        // Banco de dados
        tiBancoDados = new TabItem { Header = "Banco de Dados", Tag = 2 };
        btnAtualizarBancoDados = new Button { Content = "Atualizar Banco de Dados" };
        btnAtualizarBancoDados.Click += btnAtualizarBancoDados_Click;
        btnEditorBancoDados = new Button { Content = "Editor SQL" };
        btnEditorBancoDados.Click += btnEditorBancoDados_Click;
        txtDiretorioBackupBancoDados = new TextBox();
        btnSelecionarDiretorioBackupBancoDados = new Button { Content = "Selecionar Diretório" };
        btnSelecionarDiretorioBackupBancoDados.Click += btnSelecionarDiretorioBackupBancoDados_Click;
        chkRealizarBackupDiario = new CheckBox { Content = "Realizar backup diário" };
        btnImportarBackupBancoDados = new Button { Content = "Importar Backup" };
        btnImportarBackupBancoDados.Click += btnImportarBackupBancoDados_Click;
        btnExportarBackupBancoDados = new Button { Content = "Exportar Backup" };
        btnExportarBackupBancoDados.Click += btnExportarBackupBancoDados_Click;
        tiBancoDados.Content = Painel(btnAtualizarBancoDados, btnEditorBancoDados, "Diretório do backup", txtDiretorioBackupBancoDados,
            btnSelecionarDiretorioBackupBancoDados, chkRealizarBackupDiario, btnImportarBackupBancoDados,
            btnExportarBackupBancoDados);
        tabControl.Items.Add(tiBancoDados);

        // Impressoras
        tiImpressoras = new TabItem { Header = "Impressoras", Tag = 3 };
        btnNovaImpressora = new Button { Content = "Nova Impressora" };
        btnNovaImpressora.Click += btnNovaImpressora_Click;
        dgImpressoras = new DataGrid();
        dgImpressoras.MouseDoubleClick += dgImpressoras_MouseDoubleClick;
        cboImpressoraConferencia = new ComboBox { DisplayMemberPath = "NomeImpressora", IsEditable = true };
        cboImpressoraConferencia.SelectionChanged += cboImpressoraConferencia_SelectionChanged;
        cboImpressoraConferencia.LostFocus += cboImpressoraConferencia_LostFocus;
        txtRegistroImpressoraConferencia = new TextBox();
        cboImpressoraComandas = new ComboBox { DisplayMemberPath = "NomeImpressora", IsEditable = true };
        cboImpressoraComandas.SelectionChanged += cboImpressoraComandas_SelectionChanged;
        cboImpressoraComandas.LostFocus += cboImpressoraComandas_LostFocus;
        txtRegistroImpressoraComandas = new TextBox();
        cboImpressoraDeliverys = new ComboBox { DisplayMemberPath = "NomeImpressora", IsEditable = true };
        cboImpressoraDeliverys.SelectionChanged += cboImpressoraDeliverys_SelectionChanged;
        cboImpressoraDeliverys.LostFocus += cboImpressoraDeliverys_LostFocus;
        txtRegistroImpressoraDeliverys = new TextBox();
        spCheckboxes = new StackPanel();
        chkExibirOpcaoConferenciaFinalizacao = new CheckBox { Content = "Exibir opção de conferência na finalização" };
        chkImprimirDescricaoAcrescimoConferencia = new CheckBox { Content = "Imprimir descrição do acréscimo na conferência" };
        chkNaoImprimirValorTotalAcrescimoConferencia = new CheckBox { Content = "Não imprimir valor total do acréscimo na conferência" };
        chkNaoImprimirNenhumaViaEstabelecimento = new CheckBox { Content = "Não imprimir nenhuma via do estabelecimento" };
        chkExibirPerguntaImpressaoDANFCe = new CheckBox { Content = "Exibir pergunta de impressão do DANFC-e" };
        chkBloquearComandaImpressaoConferencia = new CheckBox { Content = "Bloquear comanda na impressão da conferência" };
        chkImprimirDanfceMinimo = new CheckBox { Content = "Imprimir DANFC-e mínimo" };
        chkImprimirConferenciaDeliveryAutomaticamente = new CheckBox { Content = "Imprimir conferência do delivery automaticamente" };
        chkMarcarTaxaOpcioal = new CheckBox { Content = "Marcar taxa opcional" };
        chkAgruparImpressao = new CheckBox { Content = "Agrupar impressão" };
        txtRodapeImpressaoConferencia = new TextBox { AcceptsReturn = true };
        dgFavoritos = new DataGrid { CanUserAddRows = false };
        dgFavoritos.MouseUp += dgFavoritos_MouseUp;
        tiImpressoras.Content = Painel(btnNovaImpressora, dgImpressoras, "Impressora de conferência", cboImpressoraConferencia,
            "Código da impressora de conferência", txtRegistroImpressoraConferencia, "Impressora de comandas",
            cboImpressoraComandas, "Código da impressora de comandas", txtRegistroImpressoraComandas,
            "Impressora de deliverys", cboImpressoraDeliverys, "Código da impressora de deliverys",
            txtRegistroImpressoraDeliverys, spCheckboxes,
            chkExibirOpcaoConferenciaFinalizacao, chkImprimirDescricaoAcrescimoConferencia,
            chkNaoImprimirValorTotalAcrescimoConferencia,
            chkBloquearComandaImpressaoConferencia, chkImprimirDanfceMinimo,
            chkImprimirConferenciaDeliveryAutomaticamente, chkMarcarTaxaOpcioal, chkAgruparImpressao,
            "Rodapé da impressão da conferência", txtRodapeImpressaoConferencia, dgFavoritos);
        tabControl.Items.Add(tiImpressoras);

        // Fiscal
        tiFiscal = new TabItem { Header = "Fiscal", Tag = 4 };
        chkIsUtilizarNFCe = new CheckBox { Content = "Utilizar NFC-e" };
        chkModoOffile = new CheckBox { Content = "Modo offline" };
        cboAmbiente = new ComboBox { ItemsSource = new[] { "Produção", "Homologação" } };
        txtCSCToken = new TextBox();
        txtIDToken = new TextBox();
        cboOperacaoPadraoVenda = new ComboBox { DisplayMemberPath = "NomeOperacao", IsEditable = true };
        cboOperacaoPadraoVenda.SelectionChanged += cboOperacaoPadraoVenda_SelectionChanged;
        cboOperacaoPadraoVenda.LostFocus += cboOperacaoPadraoVenda_LostFocus;
        txtRegistroOperacaoPadraoVenda = new TextBox();
        cboOperacaoPadraoCompra = new ComboBox { DisplayMemberPath = "NomeOperacao", IsEditable = true };
        cboOperacaoPadraoCompra.SelectionChanged += cboOperacaoPadraoCompra_SelectionChanged;
        cboOperacaoPadraoCompra.LostFocus += cboOperacaoPadraoCompra_LostFocus;
        txtRegistroOperacaoPadraoCompra = new TextBox();
        txtUltimoNumeroNotaFiscal = new TextBox();
        txtNumeroCertificado = new TextBox();
        btnSelecionarCertificado = new Button { Content = "Selecionar Certificado" };
        btnSelecionarCertificado.Click += btnSelecionarCertificado_Click;
        txtNomeCertificado = new TextBox();
        txtValidadeCertificado = new TextBox();
        txtDiretorioEsquemasValidacao = new TextBox();
        btnSelecionarDiretorioEsquemasValidacao = new Button { Content = "Selecionar Diretório" };
        btnSelecionarDiretorioEsquemasValidacao.Click += btnSelecionarDiretorioEsquemasValidacao_Click;
        cboCRT = new ComboBox { ItemsSource = new[] { "1 - Simples Nacional", "2 - Simples Nacional - excesso de sublimite de receita bruta", "3 - Regime Normal" } };
        txtInscricaoEstadual = new TextBox();
        txtInscricaoMunicipal = new TextBox();
        txtCNAE = new TextBox();
        txtTextoPadraoInutilizar = new TextBox();
        txtTextoPadraoCancelar = new TextBox();
        txtInformacaoComplementarPadraoNotaFiscalModel55 = new TextBox { AcceptsReturn = true };
        dgDocumentos = new DataGrid { CanUserAddRows = false };
        dgDocumentos.MouseUp += dgDocumentos_MouseUp;
        txtEmailContador = new TextBox();
        txtEmailCopiaEnvioDocumentos = new TextBox();
        dtpPeriodoInicial = new DatePicker();
        dtpPeriodoFinal = new DatePicker();
        chkExportarNFCe = new CheckBox { Content = "Exportar NFC-e" };
        btnVisualizarDocumentos = new Button { Content = "Visualizar Documentos" };
        btnVisualizarDocumentos.Click += btnVisualizarDocumentos_Click;
        btnEnviarDocumentos = new Button { Content = "Enviar Documentos" };
        btnEnviarDocumentos.Click += btnEnviarDocumentos_Click;
        chkExportarXMLModelo55 = new CheckBox { Content = "Exportar XML modelo 55" };
        chkExportarNotasCanceladas = new CheckBox { Content = "Exportar notas canceladas" };
        chkUsaEnvioAutomaticoContador = new CheckBox { Content = "Envio automático ao contador" };
        btnNovaCredenciadora = new Button { Content = "Nova Credenciadora" };
        btnNovaCredenciadora.Click += btnNovaCredenciadora_Click;
        dgCredenciadoras = new DataGrid();
        dgCredenciadoras.MouseDoubleClick += dgCredenciadoras_MouseDoubleClick;
        chkNt2015_2 = new CheckBox { Content = "NT 2015/002" };
        tiFiscal.Content = Painel(chkIsUtilizarNFCe, chkModoOffile, "Ambiente", cboAmbiente, "CSC (token)", txtCSCToken,
            "ID do token", txtIDToken, "Operação padrão de venda", cboOperacaoPadraoVenda,
            "Código da operação padrão de venda", txtRegistroOperacaoPadraoVenda, "Operação padrão de compra",
            cboOperacaoPadraoCompra, "Código da operação padrão de compra", txtRegistroOperacaoPadraoCompra,
            "Último número de nota fiscal", txtUltimoNumeroNotaFiscal, "Número do certificado", txtNumeroCertificado,
            btnSelecionarCertificado, "Nome do certificado", txtNomeCertificado, "Validade do certificado",
            txtValidadeCertificado, "Diretório dos esquemas de validação", txtDiretorioEsquemasValidacao,
            btnSelecionarDiretorioEsquemasValidacao, "CRT (regime tributário)", cboCRT, "Inscrição estadual",
            txtInscricaoEstadual, "Inscrição municipal", txtInscricaoMunicipal, "CNAE", txtCNAE,
            "Texto padrão para inutilizar", txtTextoPadraoInutilizar, "Texto padrão para cancelar",
            txtTextoPadraoCancelar, "Informação complementar padrão da NF-e (modelo 55)",
            txtInformacaoComplementarPadraoNotaFiscalModel55, dgDocumentos, "E-mail do contador", txtEmailContador,
            "E-mail de cópia do envio de documentos", txtEmailCopiaEnvioDocumentos, "Período inicial",
            dtpPeriodoInicial, "Período final", dtpPeriodoFinal,
            chkExportarNFCe, btnVisualizarDocumentos, btnEnviarDocumentos, chkExportarXMLModelo55,
            chkExportarNotasCanceladas, chkUsaEnvioAutomaticoContador, btnNovaCredenciadora, dgCredenciadoras,
            chkNt2015_2);
        tabControl.Items.Add(tiFiscal);

        // Frente de caixa
        tiFrenteCaixa = new TabItem { Header = "Frente de Caixa", Tag = 5 };
        tabControlFrenteCaixa = new MetroAnimatedSingleRowTabControl();
        btnNovaComanda = new Button { Content = "Nova Comanda" };
        btnNovaComanda.Click += btnNovaComanda_Click;
        dgComandas = new DataGrid { CanUserAddRows = false };
        dgComandas.MouseDoubleClick += dgComandas_MouseDoubleClick;
        txtComandaInicial = new TextBox();
        txtComandaFinal = new TextBox();
        txtCouvertArtistico = new TextBox();
        txtCouvertArtistico.LostFocus += txtCouvertArtistico_LostFocus;
        txtTaxaGarcom = new TextBox();
        txtTaxaGarcom.LostFocus += txtTaxaGarcom_LostFocus;
        txtTempoSoneca = new TextBox();
        chkCopiarInfoItem = new CheckBox { Content = "Copiar informações do item" };
        chkExibirOpcaoComandas = new CheckBox { Content = "Exibir opção de comandas" };
        chkProcurarComandaLivre = new CheckBox { Content = "Procurar comanda livre" };
        chkSolicitarNomeClienteComanda = new CheckBox { Content = "Solicitar nome do cliente na comanda" };
        chkUtilizarNomeMesa = new CheckBox { Content = "Utilizar nome da mesa" };
        chkExibirInicialClienteBalcao = new CheckBox { Content = "Exibir inicial do cliente no balcão" };
        chkExibirSubTotalPedido = new CheckBox { Content = "Exibir subtotal do pedido" };
        chkUtilizarDelivery = new CheckBox { Content = "Utilizar delivery" };
        chkUtilizarAbatimentoDelivery = new CheckBox { Content = "Utilizar abatimento no delivery" };
        txtTaxaEntregaDelivery = new TextBox();
        txtTaxaEntregaDelivery.LostFocus += txtTaxaEntregaDelivery_LostFocus;
        chkUtilizarPDV = new CheckBox { Content = "Utilizar PDV" };
        chkUtilizarTickets = new CheckBox { Content = "Utilizar tickets" };
        tabControlFrenteCaixa.Items.Add(new TabItem
        {
            Header = "Comandas",
            Content = Painel(btnNovaComanda, dgComandas, "Comanda inicial", txtComandaInicial, "Comanda final",
                txtComandaFinal, "Couvert artístico", txtCouvertArtistico, "Taxa do garçom", txtTaxaGarcom,
                "Tempo da soneca", txtTempoSoneca, chkCopiarInfoItem, chkExibirOpcaoComandas, chkProcurarComandaLivre,
                chkSolicitarNomeClienteComanda, chkUtilizarNomeMesa, chkExibirInicialClienteBalcao,
                chkExibirSubTotalPedido)
        });
        tabControlFrenteCaixa.Items.Add(new TabItem
        {
            Header = "Delivery",
            Content = Painel(chkUtilizarDelivery, chkUtilizarAbatimentoDelivery, "Taxa de entrega", txtTaxaEntregaDelivery)
        });
        tabControlFrenteCaixa.Items.Add(new TabItem
        {
            Header = "PDV e Tickets",
            Content = Painel(chkUtilizarPDV, chkUtilizarTickets)
        });
        tiFrenteCaixa.Content = tabControlFrenteCaixa;
        tabControl.Items.Add(tiFrenteCaixa);

        // VellaVik
        tiVellaVik = new TabItem { Header = "VellaVik" };
        chkUtilizarVellaVik = new CheckBox { Content = "Utilizar VellaVik" };
        txtValorMinimoCompraVellaVik = new TextBox();
        chkUtilizarOpcaoRetiradaEstabelecimentoVellaVik = new CheckBox { Content = "Utilizar opção de retirada no estabelecimento" };
        txtPrevisaoEntregaInicialVellaVik = new TextBox();
        txtPrevisaoEntregaFinalVellaVik = new TextBox();
        txtNovidadesVellaVik = new TextBox { AcceptsReturn = true };
        btnAdicionarCapa = new Button { Content = "Adicionar Capa" };
        btnAdicionarCapa.Click += btnAdicionarCapa_Click;
        btnRemoverCapa = new Button { Content = "Remover Capa" };
        btnRemoverCapa.Click += btnRemoverCapa_Click;
        imgCapa = new Image();
        tiVellaVik.Content = Painel(chkUtilizarVellaVik, "Valor mínimo de compra", txtValorMinimoCompraVellaVik,
            chkUtilizarOpcaoRetiradaEstabelecimentoVellaVik, "Previsão de entrega inicial",
            txtPrevisaoEntregaInicialVellaVik, "Previsão de entrega final", txtPrevisaoEntregaFinalVellaVik,
            "Novidades", txtNovidadesVellaVik, btnAdicionarCapa, btnRemoverCapa, imgCapa);
        tabControlFrenteCaixa.Items.Add(tiVellaVik);

        // QR Code
        tGerarQRCode = new TabItem { Header = "QR Code" };
        chkSocial = new CheckBox { Content = "Redes sociais" };
        chkSocial.Unchecked += chkSocial_Unchecked;
        chkSocial.Checked += chkSocial_Checked;
        iconIg = new Image();
        lbIg = new Label { Content = "Instagram" };
        txtInstagram = new TextBox();
        iconFb = new Image();
        lbFb = new Label { Content = "Facebook" };
        txtFacebook = new TextBox();
        txtFacebook.TextChanged += txtFacebook_TextChanged;
        txtQrCodeDir = new TextBox();
        btnDiretorioQRcode = new Button { Content = "Selecionar Diretório" };
        btnDiretorioQRcode.Click += btnDiretorioQRcode_Click;
        numComandas = new NumericUpDown();
        btnGerarQrCode = new Button { Content = "Gerar QR Code" };
        btnGerarQrCode.Click += btnGerarQrCode_Click;
        tGerarQRCode.Content = Painel(chkSocial, iconIg, lbIg, txtInstagram, iconFb, lbFb, txtFacebook,
            "Diretório dos QR Codes", txtQrCodeDir, btnDiretorioQRcode, "Quantidade de comandas", numComandas,
            btnGerarQrCode);
        tabControlFrenteCaixa.Items.Add(tGerarQRCode);

        // Geral
        tiGeral = new TabItem { Header = "Geral", Tag = 6 };
        cboTabelaPrecoPadrao = new ComboBox { DisplayMemberPath = "NomeTabelaPreco", IsEditable = true };
        cboTabelaPrecoPadrao.SelectionChanged += cboTabelaPrecoPadrao_SelectionChanged;
        cboTabelaPrecoPadrao.LostFocus += cboTabelaPrecoPadrao_LostFocus;
        txtRegistroTabelaPrecoPadrao = new TextBox();
        txtTempoExclusaoItemMobile = new TextBox();
        txtMarkupPadrao = new TextBox();
        txtMarkupPadrao.LostFocus += txtMarkupPadrao_LostFocus;
        cboUf = new ComboBox();
        cboUf.SelectionChanged += cboUf_SelectionChanged;
        cboCidadePadrao = new ComboBox { DisplayMemberPath = "NomeCidade", IsEditable = true };
        cboCidadePadrao.SelectionChanged += cboCidadePadrao_SelectionChanged;
        cboCidadePadrao.LostFocus += cboCidadePadrao_LostFocus;
        txtRegistroCidadePadrao = new TextBox();
        txtCPFCNPJ = new TextBox();
        txtNomeCliente = new TextBox();
        txtRazaoSocial = new TextBox();
        txtEndereco = new TextBox();
        txtNumero = new TextBox();
        txtBairro = new TextBox();
        txtCEP = new TextBox();
        txtComplemento = new TextBox();
        txtTelefone = new TextBox();
        txtNomeLicenciado = new TextBox();
        imgLogomarca = new Image();
        btnSelecionarLogomarca = new Button { Content = "Selecionar Logomarca" };
        btnSelecionarLogomarca.Click += btnSelecionarLogomarca_Click;
        btnRemoverLogomarca = new Button { Content = "Remover Logomarca" };
        btnRemoverLogomarca.Click += btnRemoverLogomarca_Click;
        chkUtilizarCodigoPesquisa = new CheckBox { Content = "Utilizar código de pesquisa" };
        chkUtilizarBalcao = new CheckBox { Content = "Utilizar balcão" };
        chkExibirHistoricoCaixaFrenteCaixa = new CheckBox { Content = "Exibir histórico do caixa no frente de caixa" };
        chkExibirColunaComplementosObservacoesItensFrenteCaixa = new CheckBox { Content = "Exibir coluna de complementos e observações dos itens no frente de caixa" };
        chkDesconsiderarPrecoCusto = new CheckBox { Content = "Desconsiderar preço de custo" };
        chkConsiderarGrupoCategoria = new CheckBox { Content = "Considerar grupo da categoria" };
        chkUtilizarCrendenciadora = new CheckBox { Content = "Utilizar credenciadora" };
        cboMercadoriaTaxaEntrega = new ComboBox { DisplayMemberPath = "NomeMercadoria", IsEditable = true };
        cboMercadoriaTaxaEntrega.SelectionChanged += cboMercadoriaTaxaEntrega_SelectionChanged;
        cboMercadoriaTaxaEntrega.LostFocus += cboMercadoriaTaxaEntrega_LostFocus;
        txtRegistroMercadoriaTaxaEntrega = new TextBox();
        cboMercadoriaTaxaGarcom = new ComboBox { DisplayMemberPath = "NomeMercadoria", IsEditable = true };
        cboMercadoriaTaxaGarcom.SelectionChanged += cboMercadoriaTaxaGarcom_SelectionChanged;
        cboMercadoriaTaxaGarcom.LostFocus += cboMercadoriaTaxaGarcom_LostFocus;
        txtRegistroMercadoriaTaxaGarcom = new TextBox();
        cboMercadoriaCouvertArtistico = new ComboBox { IsEditable = true };
        cboMercadoriaCouvertArtistico.SelectionChanged += cboMercadoriaCouvertArtistico_SelectionChanged;
        cboMercadoriaCouvertArtistico.LostFocus += cboMercadoriaCouvertArtistico_LostFocus;
        txtRegistroMercadoriaCouvertArtistico = new TextBox();
        tabControlHorariosFuncionamento = new MetroAnimatedSingleRowTabControl();
        dgHorariosFuncionamento = new DataGrid { CanUserAddRows = false };
        dgHorariosFuncionamentoVellaVik = new DataGrid { CanUserAddRows = false };
        EventHandler<DataGridPreparingCellForEditEventArgs> celulaHora = (s, e) =>
        {
            if (e.Column.SortMemberPath.StartsWith("Hora") && e.EditingElement is TextBox txtHora)
                txtHora.LostFocus += Hora_LostFocus;
        };
        dgHorariosFuncionamento.PreparingCellForEdit += celulaHora;
        dgHorariosFuncionamentoVellaVik.PreparingCellForEdit += celulaHora;
        tabControlHorariosFuncionamento.Items.Add(new TabItem { Header = "Horários de Funcionamento", Content = dgHorariosFuncionamento });
        tabControlHorariosFuncionamento.Items.Add(new TabItem { Header = "Horários de Funcionamento VellaVik", Content = dgHorariosFuncionamentoVellaVik });
        tiGeral.Content = Painel("Tabela de preço padrão", cboTabelaPrecoPadrao, "Código da tabela de preço padrão",
            txtRegistroTabelaPrecoPadrao, "Tempo de exclusão de item no mobile", txtTempoExclusaoItemMobile,
            "Markup padrão", txtMarkupPadrao, "UF da cidade padrão", cboUf, "Cidade padrão", cboCidadePadrao,
            "Código da cidade padrão", txtRegistroCidadePadrao, "CPF/CNPJ", txtCPFCNPJ, "Nome do cliente",
            txtNomeCliente, "Razão social", txtRazaoSocial, "Endereço", txtEndereco, "Número", txtNumero, "Bairro",
            txtBairro, "CEP", txtCEP, "Complemento", txtComplemento, "Telefone", txtTelefone, "Nome do licenciado",
            txtNomeLicenciado, imgLogomarca, btnSelecionarLogomarca, btnRemoverLogomarca, chkUtilizarCodigoPesquisa,
            chkUtilizarBalcao, chkExibirHistoricoCaixaFrenteCaixa,
            chkExibirColunaComplementosObservacoesItensFrenteCaixa, chkDesconsiderarPrecoCusto,
            chkConsiderarGrupoCategoria, chkUtilizarCrendenciadora, "Mercadoria da taxa de entrega",
            cboMercadoriaTaxaEntrega, "Código da mercadoria da taxa de entrega", txtRegistroMercadoriaTaxaEntrega,
            "Mercadoria da taxa do garçom", cboMercadoriaTaxaGarcom, "Código da mercadoria da taxa do garçom",
            txtRegistroMercadoriaTaxaGarcom, "Mercadoria do couvert artístico", cboMercadoriaCouvertArtistico,
            "Código da mercadoria do couvert artístico", txtRegistroMercadoriaCouvertArtistico,
            tabControlHorariosFuncionamento);
        tabControl.Items.Add(tiGeral);

        // Logs
        tabControlLogs = new MetroAnimatedSingleRowTabControl();
        tiAlteracoesLogs = new TabItem { Header = "Alterações" };
        dtpDataInicialLogsAlteracoes = new DatePicker();
        dtpDataFinalLogsAlteracoes = new DatePicker();
        cboTabelaLogsAlteracoes = new ComboBox();
        cboUsuarioLogsAlteracoes = new ComboBox { DisplayMemberPath = "NomeUsuario", IsEditable = true };
        cboUsuarioLogsAlteracoes.SelectionChanged += cboUsuarioLogsAlteracoes_SelectionChanged;
        cboUsuarioLogsAlteracoes.LostFocus += cboUsuarioLogsAlteracoes_LostFocus;
        txtRegistroUsuarioLogsAlteracoes = new TextBox();
        btnPesquisarLogsAlteracoes = new Button { Content = "Pesquisar" };
        btnPesquisarLogsAlteracoes.Click += btnPesquisarLogsAlteracoes_Click;
        dgLogsAlteracoes = new DataGrid();
        dgLogsAlteracoes.MouseDoubleClick += dgLogsAlteracoes_MouseDoubleClick;
        tiAlteracoesLogs.Content = Painel("Data inicial", dtpDataInicialLogsAlteracoes, "Data final",
            dtpDataFinalLogsAlteracoes, "Tabela", cboTabelaLogsAlteracoes, "Usuário", cboUsuarioLogsAlteracoes,
            "Código do usuário", txtRegistroUsuarioLogsAlteracoes,
            btnPesquisarLogsAlteracoes, dgLogsAlteracoes);
        tabControlLogs.Items.Add(tiAlteracoesLogs);
        btnExcluirLogErros = new Button { Content = "Excluir Logs de Erros" };
        btnExcluirLogErros.Click += btnExcluirLogErros_Click;
        dgLogsErros = new DataGrid();
        dgLogsErros.MouseDoubleClick += dgLogsErros_MouseDoubleClick;
        tabControlLogs.Items.Add(new TabItem { Header = "Erros", Content = Painel(btnExcluirLogErros, dgLogsErros) });
        btnExcluirLogErrosServidor = new Button { Content = "Excluir Logs de Erros do Servidor" };
        btnExcluirLogErrosServidor.Click += btnExcluirLogErrosServidor_Click;
        dgLogsErrosServidor = new DataGrid();
        dgLogsErrosServidor.MouseDoubleClick += dgLogsErrosServidor_MouseDoubleClick;
        tabControlLogs.Items.Add(new TabItem { Header = "Erros do Servidor", Content = Painel(btnExcluirLogErrosServidor, dgLogsErrosServidor) });
        tabControl.Items.Add(new TabItem { Header = "Logs", Tag = 7, Content = tabControlLogs });

        // Servidor
        tiServidor = new TabItem { Header = "Servidor", Tag = 8 };
        lblStatusServidor = new Label();
        btnIniciarServidor = new Button { Content = "Iniciar Servidor" };
        btnIniciarServidor.Click += btnIniciarServidor_Click;
        btnPararServidor = new Button { Content = "Parar Servidor" };
        btnPararServidor.Click += btnPararServidor_Click;
        btnAtualizarStatusServidor = new Button { Content = "Atualizar Status" };
        btnAtualizarStatusServidor.Click += btnAtualizarStatusServidor_Click;
        btnCriarServico = new Button { Content = "Criar Serviço" };
        btnCriarServico.Click += btnCriarServico_Click;
        btnExcluirServico = new Button { Content = "Excluir Serviço" };
        btnExcluirServico.Click += btnExcluirServico_Click;
        lblIPLocal = new Label();
        tiServidor.Content = Painel(lblStatusServidor, btnIniciarServidor, btnPararServidor,
            btnAtualizarStatusServidor, btnCriarServico, btnExcluirServico, lblIPLocal);
        tabControl.Items.Add(tiServidor);

        // Sistema
        chkIniciarSistemaWindows = new CheckBox { Content = "Iniciar sistema com o Windows" };
        cboAbaPadraoFrenteCaixa = new ComboBox();
        foreach (string aba in new[] { "Comandas", "Deliverys", "VellaVik", "Tickets", "PDV" })
            cboAbaPadraoFrenteCaixa.Items.Add(new ComboBoxItem { Content = aba });
        chkAbrirFrenteCaixaModoJanela = new CheckBox { Content = "Abrir frente de caixa em modo janela" };
        txtDiretorioExecutavelAnyDesk = new TextBox();
        btnSelecionarDiretorioExecutavelAnyDesk = new Button { Content = "Selecionar Executável do AnyDesk" };
        btnSelecionarDiretorioExecutavelAnyDesk.Click += btnSelecionarDiretorioExecutavelAnyDesk_Click;
        tabControl.Items.Add(new TabItem
        {
            Header = "Sistema",
            Tag = 9,
            Content = Painel(chkIniciarSistemaWindows, "Aba padrão do frente de caixa", cboAbaPadraoFrenteCaixa,
                chkAbrirFrenteCaixaModoJanela, "Executável do AnyDesk", txtDiretorioExecutavelAnyDesk,
                btnSelecionarDiretorioExecutavelAnyDesk)
        });

        // Rodapé
        btnResetarConfiguracoes = new Button { Content = "Resetar Configurações (F2)" };
        btnResetarConfiguracoes.Click += btnResetarConfiguracoes_Click;
        btnGravar = new Button { Content = "Gravar (F3)" };
        btnGravar.Click += btnGravar_Click;
        btnFechar = new Button { Content = "Fechar (Esc)" };
        btnFechar.Click += btnFechar_Click;

        var rodape = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        rodape.Children.Add(btnResetarConfiguracoes);
        rodape.Children.Add(btnGravar);
        rodape.Children.Add(btnFechar);

        var raiz = new DockPanel();
        DockPanel.SetDock(rodape, Dock.Bottom);
        raiz.Children.Add(rodape);
        raiz.Children.Add(tabControl);
        Content = raiz;
    }

    /// <summary>Empilha os controles; cada texto vira o rótulo do campo que o segue.</summary>
    private static ScrollViewer Painel(params object[] elementos)
    {
        var painel = new StackPanel();
        foreach (var elemento in elementos)
            painel.Children.Add(elemento as UIElement ?? new Label { Content = elemento });

        return new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = painel };
    }
    #endregion Layout

    #region Events
#if false // MetroWindow_KeyDown e MetroWindow_Loaded repetem os de View/ConfiguracoesWindow.xaml.cs (a cópia construída)
    private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            DialogResult = true;
            Close();
        }
    }

    private async void MetroWindow_Loaded(object sender, RoutedEventArgs e)
    {
        await DefinirPermissoesTela();

        if (await ConfiguracaoUsuarioViewModel.RetornaConfiguracoesTipoConsumidorIniciadoComEstabelecimentoSocial())
            spCheckboxes.Visibility = Visibility.Visible;
    }
#endif
    #endregion Events
}
