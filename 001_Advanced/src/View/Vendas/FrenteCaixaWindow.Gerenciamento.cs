/*
 * Partial window logic that lays out the point-of-sale window for whichever tab has focus and
 * sends the shared toolbar actions to the handler for that tab. VerificarTabs first restores a
 * common baseline (six equal button columns, default styles and visibilities), then each tab
 * branch hides, moves or restyles buttons and data grid columns from there. The print, new item,
 * new order and search actions each branch on the focused tab's Name in the same way, and tabs
 * with no matching branch do nothing. AbrirCaixa gates the cash register dialog behind a
 * permission check and closes this window if no register ends up open.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Financeiro;
using static Advanced.Domain.Entities.Financeiro.Caixa;
using Advanced.Domain.Entities.Vendas;
using static Advanced.Domain.Entities.Vendas.Pedido;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Vendas;
using Advanced.View.Financeiro;
using MahApps.Metro;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static System.Net.WebRequestMethods;

namespace Advanced.View.Vendas
{
    /// <summary>
    /// Lógica interna para FrenteCaixaWindow.xaml
    /// </summary>
    public partial class FrenteCaixaWindow : Window
    {
        #region [ Métodos & Funções ]

        #region [ Gerenciamento Nova Interface ]
        private void AlterarTab()
        {
            // Moves to the next tab and wraps around, e.g. with 5 tabs index 4 becomes 5, which
            // equals Count, so it resets to 0.
            int newSelectedIndex = tabControl.SelectedIndex + 1;
            if (newSelectedIndex == tabControl.Items.Count)
            {
                newSelectedIndex = 0;
            }
            tabControl.SelectedIndex = newSelectedIndex;
        }

        private void VerificarTabs()
        {
            // With no focused tab nothing is reset, so the fields and layout keep their previous
            // state.
            if (TabItemFoco == null)
                return;

            LimparCampos();

            #region [ Setando visibilidade ]
            // The columns are rebuilt on every call because the Deliverys and Tickets branches
            // remove some; without clearing, those removals would build up across tab switches.
            gridOpcoesItens.ColumnDefinitions.Clear();
            gridOpcoesItens.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridOpcoesItens.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridOpcoesItens.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridOpcoesItens.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridOpcoesItens.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridOpcoesItens.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            Grid.SetColumn(btnFinalizarItens, 2);
            Grid.SetColumn(btnImprimirConferencia, 3);

            cboAgrupamento.Items.Clear();
            cboAgrupamento.Items.Add("Sem Agrupamento");
            cboAgrupamento.Items.Add("Agrupar por Mercadoria");
            cboAgrupamento.Items.Add("Agrupar por Cliente");
            cboAgrupamento.SelectedIndex = 0;

            // Baseline visibility every tab starts from; item grid columns 0 and 6 are shown here,
            // and columns 5 and 7 are collapsed below, until a branch changes them.
            gridSeparador.Visibility = gridItens.Visibility = btnNovoItem.Visibility = btnImprimirConferencia.Visibility = brdgrupamento.Visibility = cboAgrupamento.Visibility = lblAgrupamento.Visibility = btnFinalizarItens.Visibility = btnExcluirItens.Visibility = dgItens.Columns[0].Visibility = dgItens.Columns[6].Visibility = Visibility.Visible;
            dgItens.ItemsSource = null;
            btnExcluirItens.Style = (Style)FindResource("BotaoExcluirItens");
            // The tab control normally spans one column, and only the PDV branch widens it.
            tabControl.SetValue(Grid.ColumnSpanProperty, 1);
            btnAceitarDelivery.Visibility = btnRejeitarDelivery.Visibility = btnSaiuParaEntregaDelivery.Visibility = btnNovoPedido.Visibility = dgItens.Columns[7].Visibility = dgItens.Columns[5].Visibility = Visibility.Collapsed;

            // Por padrão aplica o estilo de comanda
            btnImprimirConferencia.Style = (Style)FindResource("BotaoImprimirConferenciaFrenteCaixa");
            #endregion

            // Both toggles read TabItemFoco, so they rely on the null check above.
            toggleBotaoMarcarDesmarcar();
            ToggleBtnExcluirItem();

            if (TabItemFoco.Name == tabComandas.Name)
            {
                bdrcboTabelaPreco.Visibility = Visibility.Collapsed;
                lvwComandas.SelectedIndex = -1;
                btnNovoPedido.Style = (Style)FindResource("BotaoNovaComanda");
                btnFinalizarItens.Style = (Style)FindResource("BotaoFinalizarItens");

                // Alterando grids dos botões da parte inferior do frente de caixa.
                Grid.SetColumn(btnMarcarTodos, 0);
                Grid.SetColumn(btnDesmarcarTodos, 1);
                Grid.SetColumn(btnFinalizarItens, 2);
                Grid.SetColumn(btnExcluirItens, 4);


                btnConfiCell.Visibility = btnTipoStatusPedidosOnline.Visibility = btnSincronizarBancoDadosVellaVik.Visibility = Visibility.Visible;
                btnTransferirItens.Visibility = Visibility.Visible;
                // The new order button appears on Comandas only when new comandas or counter sales
                // are enabled in the configuration.
                if (Advanced.Domain.Entities.Parametros.Configuracao.isUtilizarNovasComandas || Parametros.Configuracao.isUtilizarBalcao)
                {
                    btnNovoPedido.Visibility = Visibility.Visible;
                }
                // The complements and observations column (index 5) is opt-in through
                // configuration here and on the Deliverys and VellaVik tabs.
                if (Advanced.Domain.Entities.Parametros.Configuracao.isExibirColunaComplementosObservacoesItensFrenteCaixa)
                {
                    dgItens.Columns[5].Visibility = Visibility.Visible;
                }
            }
            else if (TabItemFoco.Name == tabDeliverys.Name)
            {
                bdrcboTabelaPreco.Visibility = Visibility.Collapsed;
                gridTotal.Visibility = Visibility.Visible;
                btnConfiCell.Visibility = btnTipoStatusPedidosOnline.Visibility = btnSincronizarBancoDadosVellaVik.Visibility = Visibility.Visible;
                btnNovoPedido.Visibility = btnConfiCell.Visibility = Visibility.Visible;
                btnNovoPedido.Style = (Style)FindResource("BotaoNovoDelivery");
                btnFinalizarItens.Style = (Style)FindResource("BotaoFinalizarDelivery");
                // Leaves five columns, so btnExcluirItens at column 4 lands in the last one.
                gridOpcoesItens.ColumnDefinitions.RemoveAt(4);

                // Alterando grids dos botões da parte inferior do frente de caixa.
                Grid.SetColumn(btnMarcarTodos, 0);
                Grid.SetColumn(btnDesmarcarTodos, 1);
                Grid.SetColumn(btnFinalizarItens, 2);
                Grid.SetColumn(btnExcluirItens, 4);

                btnTransferirItens.Visibility = Visibility.Collapsed;
                brdgridDelivery.Visibility = gridDelivery.Visibility = Visibility.Collapsed;

                // With the delivery detail grids collapsed, the deliveries grid spans both rows to
                // fill the freed space.
                Grid.SetRowSpan(dgDeliverys, 2);
                if (Advanced.Domain.Entities.Parametros.Configuracao.isExibirColunaComplementosObservacoesItensFrenteCaixa)
                {
                    dgItens.Columns[5].Visibility = Visibility.Visible;
                }
            }
            else if (TabItemFoco.Name == tabPDV.Name)
            {

                decimal QtdTotalItens = dgPDVItens.Items.Cast<Item>().Sum(i => i.Quantidade);
                // Starts a fresh product for PDV entry each time the tab is entered.
                MercadoriaPDV = new Mercadoria();
                // Spans 3 columns so the PDV tab covers the area of the item grid and separator,
                // which are collapsed on this line and the next.
                tabControl.SetValue(Grid.ColumnSpanProperty, 3);
                btnSincronizarBancoDadosVellaVik.Visibility = btnTipoStatusPedidosOnline.Visibility = btnConfiCell.Visibility = btnNovoItem.Visibility = btnImprimirConferencia.Visibility = gridSeparador.Visibility = gridItens.Visibility = Visibility.Collapsed;
                bdrcboTabelaPreco.Visibility = Visibility.Visible;
                // Totals are reset and shown in pt-BR format: currency for the amount and three
                // decimals for the quantity.
                lblPDVTotal.Content = 0.ToString("C", CultureInfo.CreateSpecificCulture("pt-BR"));
                lblPDVQtdTotalItens.Content = "0,000";

                // Price tables are reloaded from the repository on each visit to the PDV tab, and
                // the combo holds only their names.
                var listaTabelaPreco = TabelasPrecoDAO.ListarMin();
                cboTabelaPreco.Items.Clear();
                foreach (var tabelaPreco in listaTabelaPreco)
                {
                    cboTabelaPreco.Items.Add(tabelaPreco.NomeTabelaPreco);
                }
                // Selection is by name, so the default table only shows as selected if its name is
                // among the names loaded above.
                cboTabelaPreco.SelectedItem = Advanced.Domain.Entities.Parametros.Configuracao.TabelaPrecoPadrao.NomeTabelaPreco;
                // Focus goes to the product code box so entry can start right away.
                txtPDVCodigoMercadoria.Focus();
            }
            else if (TabItemFoco.Name == tabTickets.Name)
            {
                // Ordered by descending CodigoItem, so the newest ticket items come first, into a
                // new list that becomes the grid source.
                dgItens.ItemsSource = ItensSelecionadosTickets.OrderByDescending(i => i.CodigoItem).ToList();
                btnConfiCell.Visibility = Visibility.Visible;
                cboAgrupamento.Visibility = lblAgrupamento.Visibility = bdrcboTabelaPreco.Visibility = brdgrupamento.Visibility = btnNovoItem.Visibility = btnImprimirConferencia.Visibility = dgItens.Columns[0].Visibility = dgItens.Columns[6].Visibility = btnTransferirItens.Visibility = Visibility.Collapsed;
                btnTipoStatusPedidosOnline.Visibility = btnSincronizarBancoDadosVellaVik.Visibility = Visibility.Visible;
                // Removals shift indexes: of six columns, removing 0 leaves five, removing 1
                // leaves four, removing 2 leaves three, so finalize (column 0) and delete (column
                // 1) sit in a three-column row.
                gridOpcoesItens.ColumnDefinitions.RemoveAt(0);
                gridOpcoesItens.ColumnDefinitions.RemoveAt(1);
                gridOpcoesItens.ColumnDefinitions.RemoveAt(2);

                // Alterando grids dos botões da parte inferior do frente de caixa.
                Grid.SetColumn(btnFinalizarItens, 0);
                Grid.SetColumn(btnExcluirItens, 1);

                // On Tickets the finalize and delete buttons are restyled to print and clear
                // tickets.
                btnFinalizarItens.Style = (Style)FindResource("BotaoImprimirTickets");
                btnExcluirItens.Style = (Style)FindResource("BotaoLimparTickets");

                // Column 7, collapsed in the baseline, is shown only on Tickets.
                dgItens.Columns[7].Visibility = Visibility.Visible;
            }
            else if (TabItemFoco.Name == tabVellaVik.Name)
            {
                btnConfiCell.Visibility = Visibility.Visible;
                btnTipoStatusPedidosOnline.Visibility = btnSincronizarBancoDadosVellaVik.Visibility = Visibility.Visible;
                // VellaVik hides the finalize, delete, new item and transfer buttons and the order
                // detail panels, so conference printing is the only item action left.
                bdrcboTabelaPreco.Visibility = cboAgrupamento.Visibility = lblAgrupamento.Visibility = brdgrupamento.Visibility = btnNovoItem.Visibility = btnFinalizarItens.Visibility = btnExcluirItens.Visibility = btnTransferirItens.Visibility = dgItens.Columns[0].Visibility =  brdgridPedidoVellaVik.Visibility = gridDeliveryVellaVik.Visibility = brdgridDelivery.Visibility = Visibility.Collapsed;

                // Ajustando grids dos botões da parte inferior do frente de caixa.
                Grid.SetColumn(btnImprimirConferencia, 2);

                // With the detail panels collapsed, the VellaVik grid spans both rows.
                Grid.SetRowSpan(dgVellaVik, 2);

                btnFinalizarItens.Style = (Style)FindResource("BotaoFinalizarDelivery");

                if (Parametros.Configuracao.isExibirColunaComplementosObservacoesItensFrenteCaixa)
                {
                    dgItens.Columns[5].Visibility = Visibility.Visible;
                }
            }
        }

        private void toggleBotaoMarcarDesmarcar()
        {
            // Select all and clear all are shown only on the Comandas and Deliverys tabs.
            if (TabItemFoco.Name == tabComandas.Name || TabItemFoco.Name == tabDeliverys.Name)
            {
                btnMarcarTodos.Visibility = btnDesmarcarTodos.Visibility = Visibility.Visible;
                return;
            }

            btnMarcarTodos.Visibility = btnDesmarcarTodos.Visibility = Visibility.Collapsed;
        }

        private void ToggleBtnExcluirItem()
        {
            if (TabItemFoco.Name == tabTickets.Name)
            {
                dgItensColunaExcluir.Visibility = Visibility.Visible;
                return;
            }
            // Hidden rather than Collapsed keeps the delete column's width reserved in the item
            // grid on the other tabs.
            dgItensColunaExcluir.Visibility = Visibility.Hidden;
        }

        private void AbrirCaixa()
        {
            // When the cash register window is already open, the else branch brings it to the
            // front instead of opening a second instance.
            if (!Auxiliar.IsAbertoWindow<ControleCaixaWindow>())
            {
                // A missing permission entry is replaced with a new PermissaoMenu so the
                // isVisualizar check works on an object rather than null.
                PermissaoMenu permissaoMenu = Parametros.PermissoesMenu.FirstOrDefault(m => m.NomeMenu == "Visualizar Informações do Caixa" && m.NomeModulo == enumModulo.Especiais);
                if (permissaoMenu == null) permissaoMenu = new PermissaoMenu();
                // The login prompt runs only when the current user lacks the permission
                // (short-circuit &&); it lists users with that permission, and a result of 0 is
                // treated as no authorising user chosen.
                if (!permissaoMenu.isVisualizar && Functions.Functions.ExibirPermissaoLogin("Você não possui permissão para visualizar informações do caixa.", UsuariosDAO.ListarComPermissao("NomeMenu = 'Visualizar Informações do Caixa' AND NomeModulo='Especiais' AND isVisualizar = 1").ToList()) == 0)
                {
                    Auxiliar.ExibirMensagem("Nenhum usuário com a permissão necessária foi selecionado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Erro, 0, true, MessageBoxTamanho.Pequeno);
                    return;
                }

                permissaoMenu = Parametros.PermissoesMenu.FirstOrDefault(p => p.NomeMenu == "Histórico de Caixas");
                if (permissaoMenu == null) permissaoMenu = new PermissaoMenu();
                // The dialog gets the history-of-registers permission and an empty Historico, and
                // its Historico is read after the modal call returns.
                var controleCaixaWindow = new ControleCaixaWindow(permissaoMenu, new Historico());
                controleCaixaWindow.ShowDialog();

                // A CodigoCaixaHistorico of 0 after the dialog means no register was opened, so
                // the point-of-sale window closes instead of running without one.
                if (controleCaixaWindow.Historico.CodigoCaixaHistorico == 0)
                {
                    Auxiliar.ExibirMensagem("O caixa não foi aberto. Abra novamente o Frente de Caixa para realizar a abertura do caixa.", Title, MessageBoxTipo.OK, MessageBoxImagem.Erro, 0, true, MessageBoxTamanho.Pequeno);
                    Close();
                    return;
                }
            }
            else
            {
                Functions.Functions.ObterWindow<ControleCaixaWindow>().Activate();
            }
        }

        public async Task IniciarCarregamentoGerenciamentoAsync()
        {
            // The management timer is started if it is stopped, before the early return below, so
            // it runs even when no load starts now.
            if (!_timerGerenciamento.IsEnabled)
            {
                _timerGerenciamento.Start();
            }

            // Returns without loading when GerenciamentoTask is null or still running; otherwise
            // IniciarGerenciamento is passed as a delegate to ExecuteTaskAsync.
            if (GerenciamentoTask == null || GerenciamentoTask?.Status == TaskStatus.Running)
            {
                return;
            }

            await ExecuteTaskAsync(IniciarGerenciamento);
        }

        private async Task ImprimirConferenciaAsync()
        {
            // Same permission pattern as AbrirCaixa: a missing entry becomes a default object, and
            // a user without the permission must get a login from a user who has it.
            PermissaoMenu permissaoMenu = Parametros.PermissoesMenu.FirstOrDefault(p => p.NomeMenu == "Imprimir Conferência no Frente de Caixa");
            if (permissaoMenu == null) permissaoMenu = new PermissaoMenu();

            if (!permissaoMenu.isVisualizar && Functions.Functions.ExibirPermissaoLogin("Você não possui permissão para imprimir conferência.", UsuariosDAO.ListarComPermissao("NomeMenu = 'Imprimir Conferência no Frente de Caixa' AND NomeModulo='Especiais' AND isVisualizar = 1").ToList()) == 0)
            {
                Auxiliar.ExibirMensagem("Nenhum usuário com a permissão necessária foi selecionado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Erro, 0, true, MessageBoxTamanho.Pequeno);
                return;
            }

            // Only Comandas, Deliverys and VellaVik print a conference; on PDV and Tickets the
            // call does nothing after the permission check.
            if (TabItemFoco.Name == tabComandas.Name)
            {
                await ImprimirConferenciaComandaAsync();
            }
            else if (TabItemFoco.Name == tabDeliverys.Name)
            {
                ImprimirConferenciaDelivery();
            }
            else if (TabItemFoco.Name == tabVellaVik.Name)
            {
                await ImprimirConferenciaDeliveryVellaVik();
            }
        }

        private async Task NovoItemAsync()
        {
            // The button's visibility, set in VerificarTabs, doubles as the enable flag, so this
            // action only runs on tabs where the button is shown.
            if (btnNovoItem.Visibility != Visibility.Visible)
                return;

            // Only Comandas and Deliverys have a new item handler; other tabs fall through without
            // acting.
            if (TabItemFoco.Name == tabComandas.Name)
            {
                await NovoItemComandaAsync();
            }
            else if (TabItemFoco.Name == tabDeliverys.Name)
            {
                await NovoItemDeliveryAsync();
            }
        }

        private async Task NovoPedidoAsync()
        {
            // Same guard as NovoItemAsync; the button is visible on Deliverys always and on
            // Comandas only when the configuration enables it.
            if (btnNovoPedido.Visibility != Visibility.Visible)
                return;

            if (TabItemFoco.Name == tabComandas.Name)
            {
                await NovaComandaAsync(true, "", false);
            }
            else if (TabItemFoco.Name == tabDeliverys.Name)
            {
                await NovoDeliveryAsync();
            }
        }

        private async Task PesquisarPedido()
        {
            // Search is sent by focused tab; PDV and Tickets have no branch, and only the VellaVik
            // search is awaited.
            if (TabItemFoco.Name == tabComandas.Name)
            {
                PesquisarComanda();
            }
            else if (TabItemFoco.Name == tabDeliverys.Name)
            {
                PesquisarDelivery();
            }
            else if (TabItemFoco.Name == tabVellaVik.Name)
            {
                await PesquisarDeliveryVellaVikAsync();
            }
        }
        #endregion

        #endregion

    }
}
