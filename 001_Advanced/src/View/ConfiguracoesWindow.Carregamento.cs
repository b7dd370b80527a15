/*
 * Fills every control of the settings window from the shared Configuracao object, the logged-in
 * Usuario and a few DAO queries, so that the window opens showing the values in force.
 * CarregarConfiguracoes is the single entry point: it first runs the list loaders (tabs, scales,
 * printers), then selects items in those lists by matching stored codes, and finally delegates log
 * and server settings to their own loaders. Along the way it reloads some objects from the
 * database and writes them back into Configuracao, so the shared state changes as a side effect of
 * opening the window. Any exception stops the remaining steps and is passed to
 * Auxiliar.RecuperarErro.
 */
using MahApps.Metro.Controls;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Fiscal;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using static Advanced.Domain.Entities.Parametros;

namespace Advanced.View
{
    public partial class ConfiguracoesWindow : MetroWindow
    {
        #region Metódos

        /// <summary>
        /// Runs as one guarded block, so statement order matters: a failure anywhere leaves every
        /// control after that point with whatever value it had before.
        /// </summary>
        private void CarregarConfiguracoes()
        {
            try
            {
                // These loaders run first because the selection of cboBalanca further down
                // searches the combo's Items as they stand at that moment; with an empty list, no
                // scale would be selected.
                CarregarTabControl();
                ListarBalancas();

                dgCredenciadoras.ItemsSource = CredenciadorasDAO.Listar(true);

                // Recuperar replaces the whole merchandise object, so the chosen size code is
                // saved first and written back afterwards; otherwise the size stored in the
                // configuration would be lost.
                string codigoTamanho = Configuracao.MercadoriaSelfService.TamanhoPadrao.CodigoTamanho;

                Configuracao.MercadoriaSelfService = MercadoriasDAO.Recuperar(Configuracao.MercadoriaSelfService.CodigoMercadoria.ToString());
                Configuracao.MercadoriaSelfService.TamanhoPadrao.CodigoTamanho = codigoTamanho;

                // The size is appended to the display name and stored in Configuracao itself, e.g.
                // code "G" turns "Pizza" into "Pizza (G)"; a blank or whitespace-only code leaves
                // the name unchanged.
                if (!string.IsNullOrWhiteSpace(codigoTamanho))
                    Configuracao.MercadoriaSelfService.NomeMercadoria = Configuracao.MercadoriaSelfService.NomeMercadoria + " (" + codigoTamanho + ")";

                // FirstOrDefault yields null when no scale has the configured code, which leaves
                // the combo with no selection; Cast throws if any item is not a BalancaMin.
                cboBalanca.SelectedItem = cboBalanca.Items.Cast<BalancaMin>().ToList().Cast<BalancaMin>().ToList().FirstOrDefault(b => b.CodigoBalanca == Configuracao.Balanca.CodigoBalanca);

                chkExibirMensagemTemporariaComanda.IsChecked = Usuario.isExibirMensagemTemporariaComandas;
                cboMercadoriaSelfService.Text = Configuracao.MercadoriaSelfService.NomeMercadoria;
                txtRegistroMercadoriaSelfService.Text = Configuracao.MercadoriaSelfService.CodigoMercadoria.ToString();
                chkSolicitarComandaBalanca.IsChecked = Configuracao.IsSolicitarComandaBalanca;

                txtDiretorioBackupBancoDados.Text = Configuracao.DiretorioBackup;
                chkRealizarBackupDiario.IsChecked = Configuracao.isRealizarBackupDiario;

                // Only menus the user may view are offered as favourites, with the administrative,
                // settings, NFe, exit and help modules left out, sorted by the module's enum name
                // as text and then by menu name.
                ListCollectionView lcv = new ListCollectionView(PermissoesMenu.Where(m => !m.NomeModulo.Equals(enumModulo.Administrativo) && !m.NomeModulo.Equals(enumModulo.Configuracoes) && !m.NomeModulo.Equals(enumModulo.NFe) && !m.NomeModulo.Equals(enumModulo.Sair) && !m.NomeModulo.Equals(enumModulo.Ajuda) && m.isVisualizar).OrderBy(m => m.NomeModulo.ToString()).ThenBy(m => m.NomeMenu).ToList());
                // Grouping by NomeModulo lets dgFavoritos show one group header per module over
                // the sorted rows.
                lcv.GroupDescriptions.Add(new PropertyGroupDescription("NomeModulo"));
                dgFavoritos.ItemsSource = lcv;


                chkIsUtilizarNFCe.IsChecked = Configuracao.isUtilizarNFCe;
                // The combo is zero-based while the stored environment value is offset by one, so
                // a stored value of 2 selects the second entry; a value below 1 gives a negative
                // index.
                cboAmbiente.SelectedIndex = (int)Configuracao.AmbienteNF - 1;

                txtCSCToken.Text = Configuracao.CSCToken;
                txtIDToken.Text = Configuracao.IDToken;

                txtTextoPadraoInutilizar.Text = Configuracao.TextoParaInutilizar;
                txtTextoPadraoCancelar.Text = Configuracao.TextoParaCancelar;


                txtNomeCertificado.Text = Configuracao.NomeCertificado;
                txtNumeroCertificado.Text = Configuracao.NumeroCertificado;
                txtValidadeCertificado.Text = Configuracao.ValidadeCertificado.ToShortDateString();

                // Same one-based to zero-based shift as the environment combo: CRT 1 selects the
                // first entry, CRT 3 the third.
                cboCRT.SelectedIndex = Configuracao.CRT - 1;
                txtInscricaoEstadual.Text = Configuracao.InscricaoEstadual;
                txtInscricaoMunicipal.Text = Configuracao.InscricaoMunicipal;
                txtCNAE.Text = Configuracao.CNAE;

                cboOperacaoPadraoVenda.Text = Configuracao.OperacaoPadraoVenda.NomeOperacao;
                txtRegistroOperacaoPadraoVenda.Text = Configuracao.OperacaoPadraoVenda.CodigoOperacao.ToString();

                cboOperacaoPadraoCompra.Text = Configuracao.OperacaoPadraoCompra.NomeOperacao;
                txtRegistroOperacaoPadraoCompra.Text = Configuracao.OperacaoPadraoCompra.CodigoOperacao.ToString();

                txtUltimoNumeroNotaFiscal.Text = Configuracao.UltimoNumeroNotaFiscal.ToString();

                cboMercadoriaTaxaEntrega.Text = Configuracao.MercadoriaTaxaEntrega.NomeMercadoria;
                txtRegistroMercadoriaTaxaEntrega.Text = Configuracao.MercadoriaTaxaEntrega.CodigoMercadoria.ToString();

                cboMercadoriaTaxaGarcom.Text = Configuracao.MercadoriaTaxaGarcom.NomeMercadoria;
                txtRegistroMercadoriaTaxaGarcom.Text = Configuracao.MercadoriaTaxaGarcom.CodigoMercadoria.ToString();

                txtEmailContador.Text = Configuracao.EmailContador;
                txtEmailCopiaEnvioDocumentos.Text = Configuracao.EmailCopiaEnvioDocumentos;

                chkExportarNFCe.IsChecked = Configuracao.isExportarNFCeSintegra;
                chkExportarXMLModelo55.IsChecked = Configuracao.isExportarXMLModelo55;
                txtDiretorioEsquemasValidacao.Text = Configuracao.DiretorioEsquemasValidacao;
                chkExportarNotasCanceladas.IsChecked = Configuracao.ExportarNotasCanceladas;

                chkNt2015_2.IsChecked = Configuracao.useNT2015_2;
                chkModoOffile.IsChecked = Configuracao.IsEnvioNotaOffline;
                chkUsaEnvioAutomaticoContador.IsChecked = Configuracao.isEnvioDocumentosFiscaisAutomatico;
                chkAgruparImpressao.IsChecked = Configuracao.isImpressaoAgrupada;



                // The stored list is a single ';'-separated string of document names; an empty
                // string yields one empty entry, which matches none of the names below.
                string[] documentos = Configuracao.DocumentosEnvioContador.Split(new char[] { ';' });

                List<ModelExibicao> documentosEnvio = new List<ModelExibicao>()
                {
                    new ModelExibicao { Nome = "XML das Notas Fiscais" },
                    new ModelExibicao { Nome = "XML das Notas de Entradas" },
                    new ModelExibicao { Nome = "Relatório Livro Fiscal de Entradas" },
                    new ModelExibicao { Nome = "Relatório resumido das NFC-e" },
                    new ModelExibicao { Nome = "Relatório livro fiscal de saída" },
                    new ModelExibicao { Nome = "Relatorio Total Notas Fiscais Por Forma de Pagamento" },
                    new ModelExibicao { Nome = "Relatorio Produtos Monofásicos" },
                    new ModelExibicao { Nome = "Relatório detalhado das NFC-e" },
                    new ModelExibicao { Nome = "Arquivo de texto do Sintegra" }
                };

                // Matching is by exact, case-sensitive name, so "XML das Notas Fiscais;Arquivo de
                // texto do Sintegra" ticks only the first and last rows, and a stored name spelled
                // differently is silently ignored.
                foreach (ModelExibicao documento in documentosEnvio)
                    if (documentos.Contains(documento.Nome))
                        documento.IsMarcado = true;

                dgDocumentos.ItemsSource = documentosEnvio;

                // Defaults the export period to the whole previous calendar month: on 15 March the
                // start is 1 February.
                dtpPeriodoInicial.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);
                // The first day of the current month minus one day is the last day of the previous
                // month, e.g. 15 March gives 28 or 29 February depending on the year.
                dtpPeriodoFinal.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddDays(-1);

                txtInformacaoComplementarPadraoNotaFiscalModel55.Text = Configuracao.InformacaoComplementarPadraoNotaFiscalModelo55;

                // Same save-and-restore of the size code as for the self-service item, because
                // Recuperar replaces the couvert merchandise object as well.
                string codigoTamanho2 = Configuracao.MercadoriaCouvertArtistico.TamanhoPadrao.CodigoTamanho;

                Configuracao.MercadoriaCouvertArtistico = MercadoriasDAO.Recuperar(Configuracao.MercadoriaCouvertArtistico.CodigoMercadoria.ToString());
                Configuracao.MercadoriaCouvertArtistico.NomeMercadoria = Configuracao.MercadoriaCouvertArtistico.NomeMercadoria;
                Configuracao.MercadoriaCouvertArtistico.TamanhoPadrao.CodigoTamanho = codigoTamanho2;

                // As above, a non-blank size code is appended to the stored name in parentheses.
                if (!string.IsNullOrWhiteSpace(codigoTamanho2))
                    Configuracao.MercadoriaCouvertArtistico.NomeMercadoria = Configuracao.MercadoriaCouvertArtistico.NomeMercadoria + " (" + codigoTamanho2 + ")";

                cboMercadoriaCouvertArtistico.Text = Configuracao.MercadoriaCouvertArtistico.NomeMercadoria;
                txtRegistroMercadoriaCouvertArtistico.Text = Configuracao.MercadoriaCouvertArtistico.CodigoMercadoria.ToString();

                dgComandas.ItemsSource = ConfiguracoesDAO.ListarComandasCadastradas();

                // Selects the price table by code among the combo's current items; no match leaves
                // it unselected, while the code text box still shows the stored code.
                cboTabelaPrecoPadrao.SelectedItem = cboTabelaPrecoPadrao.Items.Cast<TabelaPrecoMin>().ToList().Cast<TabelaPrecoMin>().ToList().FirstOrDefault(i => i.CodigoTabelaPreco == Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco);
                txtRegistroTabelaPrecoPadrao.Text = Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco.ToString();

                chkUtilizarCodigoPesquisa.IsChecked = Configuracao.isUtilizarCodigoPesquisa;

                txtTempoExclusaoItemMobile.Text = Configuracao.TempoExclusaoItemMobile.ToString();

                chkUtilizarBalcao.IsChecked = Configuracao.isUtilizarBalcao;

                txtComandaInicial.Text = Configuracao.ComandaInicial.ToString();
                txtComandaFinal.Text = Configuracao.ComandaFinal.ToString();
                chkSolicitarNomeClienteComanda.IsChecked = Configuracao.isSolicitarNomeClienteComanda;
                chkUtilizarNomeMesa.IsChecked = Configuracao.isUtilizarNomeMesa;
                chkExibirOpcaoComandas.IsChecked = Configuracao.isExibirOpcaoComandas;
                chkProcurarComandaLivre.IsChecked = Configuracao.isProcurarComandaLivre;

                chkUtilizarDelivery.IsChecked = Configuracao.isUtilizarDelivery;
                chkUtilizarAbatimentoDelivery.IsChecked = Configuracao.isUtilizarAbatimentoDelivery;
                // Formatted with the pt-BR culture whatever the machine's culture, e.g. 1234.5
                // shows as "1.234,50".
                txtTaxaEntregaDelivery.Text = Configuracao.TaxaEntregaDelivery.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));

                cboCidadePadrao.Text = Configuracao.CidadePadrao.NomeCidade;
                // Picks the UF equal to the default city's state; when none matches,
                // FirstOrDefault yields null.
                cboUf.Text = UFs.FirstOrDefault(e => e.Equals(Configuracao.CidadePadrao.Estado));

                txtRegistroCidadePadrao.Text = Configuracao.CidadePadrao.CodigoCidade.ToString();

                chkExibirSubTotalPedido.IsChecked = Configuracao.isExibirSubTotalPedido;

                chkExibirInicialClienteBalcao.IsChecked = Configuracao.isExibirInicialClienteComandas;

                // Same fixed pt-BR "N" formatting as the delivery fee, two decimals with a comma
                // separator.
                txtMarkupPadrao.Text = Configuracao.MarkupPadrao.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));

                chkExibirHistoricoCaixaFrenteCaixa.IsChecked = Configuracao.isExibirHistoricoCaixaFrenteCaixa;

                txtTempoSoneca.Text = Configuracao.TempoSoneca.ToString();

                chkBloquearComandaImpressaoConferencia.IsChecked = Configuracao.isBloquearComandaImpressaoConferencia;

                txtTaxaGarcom.Text = Configuracao.TaxaGarcom.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));

                chkExibirColunaComplementosObservacoesItensFrenteCaixa.IsChecked = Configuracao.isExibirColunaComplementosObservacoesItensFrenteCaixa;

                chkDesconsiderarPrecoCusto.IsChecked = Configuracao.DesconsiderarPrecoCusto;

                chkConsiderarGrupoCategoria.IsChecked = Configuracao.ConsiderarGrupoCategoria;

                chkUtilizarCrendenciadora.IsChecked = Configuracao.isUtitlizarCredenciadora;

                chkCopiarInfoItem.IsChecked = Configuracao.isCopiarInfoItens;

                // The cover image is fetched from the database here rather than taken from the
                // loaded configuration, and stored back into Configuracao before being copied to
                // StrCapa.
                Configuracao.Capa = ConfiguracoesDAO.ObterCapa();
                // StrLogomarca and StrCapa keep the Base64 text of both images, independent of the
                // Image controls that display them.
                StrLogomarca = Configuracao.Logomarca;
                StrCapa = Configuracao.Capa;

                // The logo is kept as Base64 text; it is decoded into a stream that feeds a
                // BitmapImage, and text that is not valid Base64 throws FormatException, which
                // ends the whole load.
                if (!string.IsNullOrWhiteSpace(Configuracao.Logomarca))
                {
                    // StreamSource must be set between BeginInit and EndInit, and the image is
                    // decoded from the MemoryStream when EndInit runs.
                    byte[] bytesIm = Convert.FromBase64String(Configuracao.Logomarca);
                    BitmapImage foto = new BitmapImage();
                    foto.BeginInit();
                    foto.StreamSource = new MemoryStream(bytesIm);
                    foto.EndInit();
                    imgLogomarca.BeginInit();
                    imgLogomarca.Source = foto;
                    imgLogomarca.EndInit();
                }

                // The cover follows the same decode path as the logo, but this check only skips
                // null or empty text, not whitespace-only text.
                if (!string.IsNullOrEmpty(Configuracao.Capa))
                {
                    byte[] bytesIm = Convert.FromBase64String(Configuracao.Capa);
                    BitmapImage foto = new BitmapImage();
                    foto.BeginInit();
                    foto.StreamSource = new MemoryStream(bytesIm);
                    foto.EndInit();
                    imgCapa.BeginInit();
                    imgCapa.Source = foto;
                    imgCapa.EndInit();
                }

                // Unlike the delivery fee and markup, this "N" format uses the current thread
                // culture, so the separators depend on the machine's settings.
                txtCouvertArtistico.Text = Configuracao.CouvertArtistico.ToString("N");
                chkUtilizarPDV.IsChecked = Configuracao.isUtilizarPDV;

                txtCPFCNPJ.Text = Configuracao.CpfCnpjCliente;
                txtNomeCliente.Text = Configuracao.NomeCliente;
                txtRazaoSocial.Text = Configuracao.RazaoSocial;
                txtEndereco.Text = Configuracao.Endereco;
                txtNumero.Text = Configuracao.Numero;
                txtBairro.Text = Configuracao.Bairro;
                txtCEP.Text = Configuracao.CEP;
                txtComplemento.Text = Configuracao.Complemento;
                txtTelefone.Text = Configuracao.Telefone;

                txtNomeLicenciado.Text = Configuracao.NomeLicenciado;

                // Must run before the three printer selections below, which search the printer
                // combos' Items by code.
                ListarImpressoras();

                cboImpressoraConferencia.SelectedItem = cboImpressoraConferencia.Items.Cast<ImpressoraMin>().ToList().Cast<ImpressoraMin>().ToList().FirstOrDefault(i => i.CodigoImpressora == Configuracao.ImpressoraConferencia.CodigoImpressora);
                cboImpressoraComandas.SelectedItem = cboImpressoraComandas.Items.Cast<ImpressoraMin>().ToList().Cast<ImpressoraMin>().ToList().FirstOrDefault(i => i.CodigoImpressora == Configuracao.ImpressoraComandas.CodigoImpressora);
                // The delivery printer is matched by the code from ImpressoraDeliverysVellaVik; no
                // match leaves the combo unselected.
                cboImpressoraDeliverys.SelectedItem = cboImpressoraDeliverys.Items.Cast<ImpressoraMin>().ToList().Cast<ImpressoraMin>().ToList().FirstOrDefault(i => i.CodigoImpressora.Equals(Configuracao.ImpressoraDeliverysVellaVik.CodigoImpressora));

                chkExibirOpcaoConferenciaFinalizacao.IsChecked = Configuracao.isExibirOpcaoConferenciaFinalizacao;
                chkImprimirDescricaoAcrescimoConferencia.IsChecked = Configuracao.isImprimirDescricaoAcrescimoConferencia;
                chkNaoImprimirNenhumaViaEstabelecimento.IsChecked = Configuracao.isNaoImprimirNadaNFCeContingencia;
                chkNaoImprimirValorTotalAcrescimoConferencia.IsChecked = Configuracao.isNaoImprimirValorTotalAcrescimoConferencia;
                chkExibirPerguntaImpressaoDANFCe.IsChecked = Configuracao.isExibirPerguntaImpressaoDANFCe;
                chkImprimirDanfceMinimo.IsChecked = Configuracao.IsImprimirDanfceMinimo;
                txtRodapeImpressaoConferencia.Text = Configuracao.RodapeImpressaoConferencia;
                chkImprimirConferenciaDeliveryAutomaticamente.IsChecked = Configuracao.ImprimirConferenciaDeliveryAutomaticamente;

                chkMarcarTaxaOpcioal.IsChecked = Configuracao.isTaxaServicoOpcional;

                // Log and server settings are filled by their own methods; they run inside this
                // try, so their exceptions also stop the remaining steps.
                CarregarConfiguracoesLogs();
                CarregarConfiguracoesServidor();

                chkUtilizarTickets.IsChecked = Configuracao.isUtilizarTickets;

                chkIniciarSistemaWindows.IsChecked = Configuracao.isIniciarSistemaWindows;

                chkAbrirFrenteCaixaModoJanela.IsChecked = Configuracao.isAbrirFrenteCaixaModoJanela;

                // FindIndex compares each ComboBoxItem's Content with the stored tab name;
                // Content.Equals throws if some item's Content is null, and Cast throws if an item
                // is not a ComboBoxItem.
                int index = cboAbaPadraoFrenteCaixa.Items.Cast<ComboBoxItem>().ToList().FindIndex(a => a.Content.Equals(Configuracao.AbaPadraoFrenteCaixa));
                // An unknown or empty stored tab name gives -1, which falls back to the first tab.
                if (index < 0)
                    index = 0;

                cboAbaPadraoFrenteCaixa.SelectedIndex = index;

                txtDiretorioExecutavelAnyDesk.Text = Configuracao.DiretorioExecutavelAnyDesk;

                chkUtilizarVellaVik.IsChecked = Configuracao.isUtilizarClienteDelivery;
                txtNovidadesVellaVik.Text = Configuracao.NovidadesClienteDelivery;
                // Current-culture "N" formatting, as for the couvert value.
                txtValorMinimoCompraVellaVik.Text = Configuracao.ValorMinimoCompraClienteDelivery.ToString("N");
                chkUtilizarOpcaoRetiradaEstabelecimentoVellaVik.IsChecked = Configuracao.isUtilizarOpcaoRetiradaEstabelecimento;
                txtPrevisaoEntregaInicialVellaVik.Text = Configuracao.PrevisaoEntregaInicial.ToString();
                txtPrevisaoEntregaFinalVellaVik.Text = Configuracao.PrevisaoEntregaFinal.ToString();

                // The regular hours are bound as stored; the VellaVik hours are reshaped into one
                // row per entry before binding.
                dgHorariosFuncionamento.ItemsSource = Configuracao.HorariosFuncionamento;
                // VellaVik hours are stored as separate records: RegistroItem 1 holds each first
                // time range and RegistroItem 2 each second one.
                var hof = Configuracao.HorariosFuncionamentoVellaVik.Where(x => x.RegistroItem == 1).ToList();
                var hof2 = Configuracao.HorariosFuncionamentoVellaVik.Where(x => x.RegistroItem == 2).ToList();

                // Second ranges are paired with first ranges by position: the n-th RegistroItem 2
                // record fills HoraInicio2 and HoraTermino2 of the n-th RegistroItem 1 row. With
                // three first ranges and one second range, only the first row gets a second range;
                // more second ranges than first ranges throw ArgumentOutOfRangeException.
                foreach (var item in hof2)
                {
                    // The items are objects shared with
                    // Configuracao.HorariosFuncionamentoVellaVik, so this writes the second range
                    // into those stored records as well.
                    hof[hof2.IndexOf(item)].HoraInicio2 = item.HoraInicio;
                    hof[hof2.IndexOf(item)].HoraTermino2 = item.HoraTermino;
                }
                // The grid shows only the RegistroItem 1 rows, now carrying both ranges, so each
                // row shows up to two periods.
                dgHorariosFuncionamentoVellaVik.ItemsSource = hof;
            }
            catch (Exception ex)
            {
                // Every exception from the steps above ends here; the true argument is passed on
                // to RecuperarErro.
                Auxiliar.RecuperarErro(ex, true);
            }
        }

        #endregion
    }
}
