/*
 * Checks the configuration form's comanda range and default city, then copies the controls' values
 * into the shared static Configuracao and Parametros.Usuario objects. Along the way, favourites
 * and the registered comandas are written straight through their DAOs, and the Windows Run
 * registry entry is added or removed. The settings are then persisted in order:
 * Auxiliar.GravarConfiguracoesRegistro, the user's settings through UsuariosDAO, and finally
 * ConfiguracoesDAO.Gravar. After saving, the main window's menu is reloaded if that window is
 * open. A success message is optional; any exception is handed to Auxiliar.RecuperarErro.
 */
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using static Advanced.Domain.Entities.Parametros;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using MahApps.Metro.Controls;

namespace Advanced.View
{
    /// <summary>
    /// Interaction logic for ConfiguracoesWindow.xaml
    /// </summary>
    public partial class ConfiguracoesWindow : MetroWindow
    {
        /// <summary>
        /// Saves the form. Pass false for isExibirMensagem to save without the success message;
        /// validation warnings still appear either way.
        /// </summary>
        private void GravarConfiguracoes(bool isExibirMensagem = true)
        {
            // Every exception goes to Auxiliar.RecuperarErro. Values already assigned to
            // Configuracao before a failure stay in memory even though the final Gravar calls are
            // not reached.
            try
            {
                // Validation runs before any assignment, so an early return leaves the
                // configuration untouched. With initial 0 and final 50 this first branch fires.
                // With both at 0, neither this branch nor the next one fires, because 0 > 0 is
                // false.
                if (txtComandaInicial.Text.IsInt() <= 0 && txtComandaFinal.Text.IsInt() > 0)
                {
                    Auxiliar.ExibirMensagem("A comanda inicial precisa ser maior que 0.", Title, Domain.Entities.MessageBoxTipo.OK, Domain.Entities.MessageBoxImagem.Atencao);
                    return;
                }
                else if (txtComandaInicial.Text.IsInt() > txtComandaFinal.Text.IsInt())
                {
                    // Reached, for example, with initial 10 and final 5, since 10 > 5.
                    Auxiliar.ExibirMensagem("A comanda final precisa ser maior que a comanda inicial.", Title, Domain.Entities.MessageBoxTipo.OK, Domain.Entities.MessageBoxImagem.Atencao);
                    return;
                }
                else if (txtRegistroCidadePadrao.Text.IsInt() == 0)
                {
                    Auxiliar.ExibirMensagem("A cidade padrão não foi selecionada.", Title, Domain.Entities.MessageBoxTipo.OK, Domain.Entities.MessageBoxImagem.Atencao);
                    return;
                }
                var mercadoriaTamanhoPadraoSelfService = txtRegistroMercadoriaSelfService.Text.IsInt() > 0 ? cboMercadoriaSelfService.SelectedItem as Domain.Entities.Cadastros.MercadoriaTamanho : new Domain.Entities.Cadastros.MercadoriaTamanho();

                // IsChecked is a nullable bool, so it is turned into its string form and read back
                // through IsBool. Some later checkboxes use '?? false' instead.
                Domain.Entities.Parametros.Usuario.isExibirMensagemTemporariaComandas = chkExibirMensagemTemporariaComanda.IsChecked.ToString().IsBool();

                Configuracao.Balanca.CodigoBalanca = txtRegistroBalanca.Text.IsInt();
                Configuracao.MercadoriaSelfService.CodigoMercadoria = txtRegistroMercadoriaSelfService.Text.IsInt();
                Configuracao.MercadoriaSelfService.TamanhoPadrao.CodigoTamanho = mercadoriaTamanhoPadraoSelfService?.CodigoTamanho ?? string.Empty;
                Configuracao.IsSolicitarComandaBalanca = chkSolicitarComandaBalanca.IsChecked.ToString().IsBool();
                Configuracao.DiretorioBackup = txtDiretorioBackupBancoDados.Text;
                Configuracao.isRealizarBackupDiario = chkRealizarBackupDiario.IsChecked.ToString().IsBool();
                // Favourites are written at once through PermissoesMenuDAO, before the
                // configuration itself is persisted at the end of the method. A later exception
                // therefore does not undo this write.
                PermissoesMenuDAO.GravarFavoritos(dgFavoritos.Items.Cast<Domain.Entities.PermissaoMenu>().ToList());
                Configuracao.isUtilizarNFCe = chkIsUtilizarNFCe.IsChecked.ToString().IsBool();
                // Combo position maps to enum value by adding one. For example, SelectedIndex 0
                // becomes Ambiente value 1 and index 1 becomes 2.
                Configuracao.AmbienteNF = (Domain.Entities.Configuracao.Ambiente)(cboAmbiente.SelectedIndex + 1);
                Configuracao.CSCToken = txtCSCToken.Text;
                Configuracao.IDToken = txtIDToken.Text;
                Configuracao.TextoParaInutilizar = txtTextoPadraoInutilizar.Text;
                Configuracao.TextoParaCancelar = txtTextoPadraoCancelar.Text;
                Configuracao.NomeCertificado = txtNomeCertificado.Text;
                Configuracao.NumeroCertificado = txtNumeroCertificado.Text;
                Configuracao.ValidadeCertificado = txtValidadeCertificado.Text.IsDate();
                // Same offset as the ambiente: the CRT stored is the combo index plus one, so
                // index 2 stores CRT 3.
                Configuracao.CRT = cboCRT.SelectedIndex + 1;
                Configuracao.InscricaoEstadual = txtInscricaoEstadual.Text;
                Configuracao.InscricaoMunicipal = txtInscricaoMunicipal.Text;
                Configuracao.CNAE = txtCNAE.Text;
                // Both the display name and the registro code are stored for each default
                // operation, merchandise, price table and city.
                Configuracao.OperacaoPadraoVenda.NomeOperacao = cboOperacaoPadraoVenda.Text;
                Configuracao.OperacaoPadraoVenda.CodigoOperacao = txtRegistroOperacaoPadraoVenda.Text.IsInt();
                Configuracao.OperacaoPadraoCompra.CodigoOperacao = txtRegistroOperacaoPadraoCompra.Text.IsInt();
                Configuracao.OperacaoPadraoCompra.NomeOperacao = cboOperacaoPadraoCompra.Text;
                Configuracao.UltimoNumeroNotaFiscal = txtUltimoNumeroNotaFiscal.Text.IsInt();
                Configuracao.DiretorioEsquemasValidacao = txtDiretorioEsquemasValidacao.Text;
                Configuracao.MercadoriaTaxaEntrega.NomeMercadoria = cboMercadoriaTaxaEntrega.Text;
                Configuracao.MercadoriaTaxaEntrega.CodigoMercadoria = txtRegistroMercadoriaTaxaEntrega.Text.IsInt();
                Configuracao.MercadoriaTaxaGarcom.NomeMercadoria = cboMercadoriaTaxaGarcom.Text;
                Configuracao.MercadoriaTaxaGarcom.CodigoMercadoria = txtRegistroMercadoriaTaxaGarcom.Text.IsInt();

                Configuracao.EmailContador = txtEmailContador.Text;
                Configuracao.EmailCopiaEnvioDocumentos = txtEmailCopiaEnvioDocumentos.Text;
                Configuracao.isExportarNFCeSintegra = chkExportarNFCe.IsChecked.ToString().IsBool();
                Configuracao.isExportarXMLModelo55 = chkExportarXMLModelo55.IsChecked.ToString().IsBool();
                Configuracao.ExportarNotasCanceladas = chkExportarNotasCanceladas.IsChecked ?? false;
                Configuracao.IsEnvioNotaOffline = chkModoOffile.IsChecked.ToString().IsBool();
                Configuracao.useNT2015_2 = chkNt2015_2.IsChecked ?? false;
                Configuracao.isUtitlizarCredenciadora = chkUtilizarCrendenciadora.IsChecked.ToString().IsBool();
                Configuracao.isImpressaoAgrupada = chkAgruparImpressao.IsChecked.ToString().IsBool();
                Configuracao.isEnvioDocumentosFiscaisAutomatico = chkUsaEnvioAutomaticoContador.IsChecked ?? false;
                {
                    // Builds the list of documents sent to the accountant from the grid's checked
                    // rows. Each name is followed by a semicolon, so checked names A and B give
                    // "A;B;", and no checked rows give an empty string.
                    string documentosContador = string.Empty;

                    foreach (Domain.Entities.ModelExibicao doc in dgDocumentos.Items.Cast<Domain.Entities.ModelExibicao>().ToList())
                        if (doc.IsMarcado)
                            documentosContador += doc.Nome + ";";

                    Configuracao.DocumentosEnvioContador = documentosContador;
                }
                Configuracao.InformacaoComplementarPadraoNotaFiscalModelo55 = txtInformacaoComplementarPadraoNotaFiscalModel55.Text;

                // Runs in the middle of the assignments, so fields set after this call are not yet
                // updated when it executes.
                ConfigurarLogomarca();

                Configuracao.isUtilizarCodigoPesquisa = chkUtilizarCodigoPesquisa.IsChecked.ToString().IsBool();
                Configuracao.TabelaPrecoPadrao.NomeTabelaPreco = cboTabelaPrecoPadrao.Text;
                Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco = txtRegistroTabelaPrecoPadrao.Text.IsInt();
                Configuracao.isUtilizarBalcao = chkUtilizarBalcao.IsChecked.ToString().IsBool();
                Configuracao.TempoExclusaoItemMobile = txtTempoExclusaoItemMobile.Text.IsInt();
                Configuracao.ComandaInicial = txtComandaInicial.Text.IsInt();
                Configuracao.ComandaFinal = txtComandaFinal.Text.IsInt();
                Configuracao.isSolicitarNomeClienteComanda = chkSolicitarNomeClienteComanda.IsChecked.ToString().IsBool();
                Configuracao.isUtilizarNomeMesa = chkUtilizarNomeMesa.IsChecked.ToString().IsBool();
                Configuracao.isProcurarComandaLivre = chkProcurarComandaLivre.IsChecked.ToString().IsBool();
                Configuracao.isExibirOpcaoComandas = chkExibirOpcaoComandas.IsChecked.ToString().IsBool();
                Configuracao.isUtilizarDelivery = chkUtilizarDelivery.IsChecked.ToString().IsBool();
                Configuracao.isUtilizarAbatimentoDelivery = chkUtilizarAbatimentoDelivery.IsChecked.ToString().IsBool();
                Configuracao.TaxaEntregaDelivery = txtTaxaEntregaDelivery.Text.IsDecimal();
                Configuracao.CidadePadrao.NomeCidade = cboCidadePadrao.Text;
                Configuracao.CidadePadrao.CodigoCidade = txtRegistroCidadePadrao.Text.IsInt();
                Configuracao.isExibirInicialClienteComandas = chkExibirInicialClienteBalcao.IsChecked.ToString().IsBool();
                Configuracao.isExibirSubTotalPedido = chkExibirSubTotalPedido.IsChecked.ToString().IsBool();
                Configuracao.MarkupPadrao = txtMarkupPadrao.Text.IsDecimal();
                Configuracao.isExibirHistoricoCaixaFrenteCaixa = chkExibirHistoricoCaixaFrenteCaixa.IsChecked.ToString().IsBool();
                Configuracao.TempoSoneca = txtTempoSoneca.Text.IsInt();
                Configuracao.isBloquearComandaImpressaoConferencia = chkBloquearComandaImpressaoConferencia.IsChecked.ToString().IsBool();
                Configuracao.TaxaGarcom = txtTaxaGarcom.Text.IsDecimal();
                Configuracao.isExibirColunaComplementosObservacoesItensFrenteCaixa = chkExibirColunaComplementosObservacoesItensFrenteCaixa.IsChecked.ToString().IsBool();
                Configuracao.CouvertArtistico = txtCouvertArtistico.Text.IsDecimal();
                Configuracao.DesconsiderarPrecoCusto = chkDesconsiderarPrecoCusto.IsChecked.ToString().IsBool();
                Configuracao.ConsiderarGrupoCategoria = chkConsiderarGrupoCategoria.IsChecked.ToString().IsBool();
                Configuracao.isCopiarInfoItens = chkCopiarInfoItem.IsChecked.ToString().IsBool();
                {
                    // Same pattern as the self-service merchandise: an empty MercadoriaTamanho is
                    // used when no couvert merchandise registro is entered.
                    var mercadoriaTamanho = txtRegistroMercadoriaCouvertArtistico.Text.IsInt() > 0 ? cboMercadoriaCouvertArtistico.SelectedItem as Domain.Entities.Cadastros.MercadoriaTamanho : new Domain.Entities.Cadastros.MercadoriaTamanho();

                    Configuracao.MercadoriaCouvertArtistico.CodigoMercadoria = txtRegistroMercadoriaCouvertArtistico.Text.IsInt();

                    // Unlike the self-service size, the couvert size is only overwritten when a
                    // non-empty code is available. Otherwise the previously stored
                    // TamanhoPadrao.CodigoTamanho is kept.
                    if (!String.IsNullOrEmpty(mercadoriaTamanho?.CodigoTamanho))
                        Configuracao.MercadoriaCouvertArtistico.TamanhoPadrao.CodigoTamanho = mercadoriaTamanho.CodigoTamanho;
                }
                Configuracao.CpfCnpjCliente = txtCPFCNPJ.Text;
                Configuracao.NomeCliente = txtNomeCliente.Text;
                Configuracao.RazaoSocial = txtRazaoSocial.Text;
                Configuracao.Endereco = txtEndereco.Text;
                Configuracao.Numero = txtNumero.Text;
                Configuracao.Bairro = txtBairro.Text;
                Configuracao.CEP = txtCEP.Text;
                Configuracao.Complemento = txtComplemento.Text;
                Configuracao.Telefone = txtTelefone.Text;
                Configuracao.NomeLicenciado = txtNomeLicenciado.Text;
                // The three printers are first reset to empty ImpressoraMin objects, so a registro
                // of 0 clears any earlier choice. A positive registro replaces the empty object
                // with the record from ImpressorasDAO.Recuperar, cast to ImpressoraMin.
                Configuracao.ImpressoraConferencia = new Advanced.Domain.Entities.Cadastros.ImpressoraMin();
                Configuracao.ImpressoraDeliverysVellaVik = new Advanced.Domain.Entities.Cadastros.ImpressoraMin();
                Configuracao.ImpressoraComandas = new Advanced.Domain.Entities.Cadastros.ImpressoraMin();
                if (txtRegistroImpressoraConferencia.Text.IsInt() > 0) Configuracao.ImpressoraConferencia = (Advanced.Domain.Entities.Cadastros.ImpressoraMin)ImpressorasDAO.Recuperar(txtRegistroImpressoraConferencia.Text.IsInt());
                if (txtRegistroImpressoraDeliverys.Text.IsInt() > 0) Configuracao.ImpressoraDeliverysVellaVik = (Advanced.Domain.Entities.Cadastros.ImpressoraMin)ImpressorasDAO.Recuperar(txtRegistroImpressoraDeliverys.Text.IsInt());
                if (txtRegistroImpressoraComandas.Text.IsInt() > 0) Configuracao.ImpressoraComandas = (Advanced.Domain.Entities.Cadastros.ImpressoraMin)ImpressorasDAO.Recuperar(txtRegistroImpressoraComandas.Text.IsInt());

                Configuracao.isExibirOpcaoConferenciaFinalizacao = chkExibirOpcaoConferenciaFinalizacao.IsChecked.ToString().IsBool();
                Configuracao.isImprimirDescricaoAcrescimoConferencia = chkImprimirDescricaoAcrescimoConferencia.IsChecked.ToString().IsBool();
                Configuracao.isNaoImprimirNadaNFCeContingencia = chkNaoImprimirNenhumaViaEstabelecimento.IsChecked.ToString().IsBool();
                Configuracao.isNaoImprimirValorTotalAcrescimoConferencia = chkNaoImprimirValorTotalAcrescimoConferencia.IsChecked.ToString().IsBool();
                Configuracao.isExibirPerguntaImpressaoDANFCe = chkExibirPerguntaImpressaoDANFCe.IsChecked.ToString().IsBool();
                Configuracao.IsImprimirDanfceMinimo = chkImprimirDanfceMinimo.IsChecked.ToString().IsBool();
                Configuracao.RodapeImpressaoConferencia = txtRodapeImpressaoConferencia.Text;
                Configuracao.ImprimirConferenciaDeliveryAutomaticamente = chkImprimirConferenciaDeliveryAutomaticamente.IsChecked ?? false;
                Configuracao.isTaxaServicoOpcional = chkMarcarTaxaOpcioal.IsChecked ?? false;
                // The comandas grid rows are persisted directly as Pedido items, independently of
                // the ConfiguracoesDAO.Gravar call at the end.
                ConfiguracoesDAO.GravarComandasCadastradas(dgComandas.Items.Cast<Domain.Entities.Vendas.Pedido>().ToList());

                Configuracao.isUtilizarPDV = chkUtilizarPDV.IsChecked.ToString().IsBool();
                Configuracao.isUtilizarTickets = chkUtilizarTickets.IsChecked.ToString().IsBool();
                Configuracao.isIniciarSistemaWindows = chkIniciarSistemaWindows.IsChecked.ToString().IsBool();
                Configuracao.AbaPadraoFrenteCaixa = cboAbaPadraoFrenteCaixa.Text;
                Configuracao.isAbrirFrenteCaixaModoJanela = chkAbrirFrenteCaixaModoJanela.IsChecked.ToString().IsBool();

                // Opens the current user's Run key writable. The result can be null when the key
                // cannot be opened, hence the null-conditional calls below.
                var key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                // The executable path is the application base directory followed by the AppDomain
                // friendly name, stored as the value under NOME_SISTEMA.
                var caminhoExecutavel = AppDomain.CurrentDomain.BaseDirectory + AppDomain.CurrentDomain.FriendlyName;

                // The startup entry is written only when the option is checked and IsDebug is
                // false. In every other case it is deleted, and the false argument keeps
                // DeleteValue from throwing when the value is absent.
                if (Configuracao.isIniciarSistemaWindows && !IsDebug)
                    key?.SetValue(NOME_SISTEMA, caminhoExecutavel);
                else key?.DeleteValue(NOME_SISTEMA, false);

                Configuracao.DiretorioExecutavelAnyDesk = txtDiretorioExecutavelAnyDesk.Text;
                Configuracao.isUtilizarClienteDelivery = chkUtilizarVellaVik.IsChecked.ToString().IsBool();
                Configuracao.NovidadesClienteDelivery = txtNovidadesVellaVik.Text;
                Configuracao.ValorMinimoCompraClienteDelivery = txtValorMinimoCompraVellaVik.Text.IsDecimal();
                Configuracao.isUtilizarOpcaoRetiradaEstabelecimento = chkUtilizarOpcaoRetiradaEstabelecimentoVellaVik.IsChecked.ToString().IsBool();
                Configuracao.PrevisaoEntregaInicial = txtPrevisaoEntregaInicialVellaVik.Text.IsInt();
                Configuracao.PrevisaoEntregaFinal = txtPrevisaoEntregaFinalVellaVik.Text.IsInt();
                {
                    // Each grid row holds two shifts for one weekday, but the stored list keeps
                    // one shift per item.
                    var horarios = dgHorariosFuncionamentoVellaVik.Items.Cast<Domain.Entities.HorarioFuncionamentoVellaVik>().ToList();

                    // Appends a second entry per row with RegistroItem 2, taking HoraInicio2 and
                    // HoraTermino2. Seven rows therefore become fourteen entries. The projection
                    // is materialised with ToList first, because AddRange would otherwise
                    // enumerate the list while it grows.
                    horarios.AddRange(horarios.Select(x => new Advanced.Domain.Entities.HorarioFuncionamentoVellaVik { DiaSemana = x.DiaSemana, RegistroItem = 2, HoraInicio = x.HoraInicio2, HoraTermino = x.HoraTermino2 }).ToList());

                    Configuracao.HorariosFuncionamentoVellaVik = horarios;
                }

                // Persistence order: registry-backed settings first, then the user parameters
                // changed earlier in the method, then the main configuration.
                Auxiliar.GravarConfiguracoesRegistro();
                UsuariosDAO.GravarConfiguracoes(Domain.Entities.Parametros.Usuario);
                ConfiguracoesDAO.Gravar();

                // Reloads the menu of the open main window so that the favourites and options just
                // saved take effect without reopening it.
                if (Auxiliar.IsAbertoWindow<MainWindow>())
                    Functions.Functions.ObterWindow<MainWindow>().CarregarMenu();

                if (isExibirMensagem)
                    Auxiliar.ExibirMensagem("Configurações alteradas com sucesso.", Title, Domain.Entities.MessageBoxTipo.OK, Domain.Entities.MessageBoxImagem.Sucesso);
            }
            catch (Exception ex) { Auxiliar.RecuperarErro(ex); }
        }
    }
}
