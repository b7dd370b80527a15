/*
 * Drives the cash-register window for the logged-in user's default register. On load it resolves
 * which register history to show, or finds the open one. It then fills the status, opening
 * balance, movement grid, per-payment-method totals and net profit, and offers actions to open or
 * close the register, add or delete movements and print a check report. Other actions open the
 * delivery-driver, agreement-account and fiscal-value views. Every action reads the shared
 * Historico property, which opening and closing replace, and the static Parametros.Usuario, whose
 * default register and history are saved through UsuariosDAO. Shortcut keys call the same private
 * methods as the buttons, and the open, close, add and print methods first check their own
 * button's IsEnabled, so a disabled button also blocks its key.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Functions;
using Advanced.Repository.Financeiro;
using Advanced.View.Estoque;
using Advanced.View.Vendas;
using MahApps.Metro.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Advanced.View.Financeiro
{
    public partial class ControleCaixaWindow : MetroWindow
    {
        /// <summary>
        /// Static initializer: it captures Parametros.Usuario once, when the type is first used,
        /// and PermissaoMov is looked up for that user.
        /// </summary>
        public static Usuario Usuario { get; } = Parametros.Usuario;
        /// <summary>
        /// Menu permission handed in by the caller. isAlterar gates open, close, add and the driver
        /// details, and isExcluir decides whether deleting needs another user's login.
        /// </summary>
        private PermissaoMenu Permissao { get; set; } = new PermissaoMenu();
        /// <summary>
        /// Register history this window works on. A CodigoCaixaHistorico of 0 means none was given
        /// or none is open, and Load and FecharCaixa replace it.
        /// </summary>
        public Domain.Entities.Financeiro.Caixa.Historico Historico { get; set; } = new Domain.Entities.Financeiro.Caixa.Historico();
        /// <summary>
        /// Runs as a field initializer, before the constructor body. A null result counts the same
        /// as lacking isVisualizar: the print button, movement grid, entries grid and final balance
        /// are then hidden.
        /// </summary>
        public PermissaoMenu PermissaoMov { get; } = Repository.PermissoesMenuDAO.Listar(Usuario).FirstOrDefault(x => x.NomeMenu == "Visualizar Movimentação" && x.NomeModulo == enumModulo.Financeiro);

        public ControleCaixaWindow(PermissaoMenu permissao, Domain.Entities.Financeiro.Caixa.Historico historico)
        {
            InitializeComponent();
            Permissao = permissao;
            Historico = historico;

            // The button is both collapsed and disabled, because ImprimirConferencia checks
            // IsEnabled, so F7 is blocked as well.
            if (PermissaoMov == null || !PermissaoMov.isVisualizar)
            {
                btnImprimir.Visibility = Visibility.Collapsed;
                btnImprimir.IsEnabled = false;
            }
        }

        private void btnAbrirCaixa_Click(object sender, RoutedEventArgs e)
        {
            AbrirCaixa();
        }

        private void btnFecharCaixa_Click(object sender, RoutedEventArgs e)
        {
            FecharCaixa();
        }

        /// <summary>
        /// Maps Esc and F3–F9 to the same actions as the buttons. N shows the fiscal value only
        /// when NFC-e use is configured.
        /// </summary>
        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
            else if (e.Key == Key.F3)
            {
                AbrirCaixa();
            }
            else if (e.Key == Key.F4)
            {
                FecharCaixa();
            }
            else if (e.Key == Key.F6)
            {
                AdicionarMovimentacao();
            }
            else if (e.Key == Key.F7)
            {
                ImprimirConferencia();
            }
            else if (e.Key == Key.F8)
            {
                GerenciarEntregadores();
            }
            else if (e.Key == Key.F9)
            {
                GerenciarConvenios();
            }
            else if (e.Key == Key.N && Parametros.Configuracao.isUtilizarNFCe)
            {
                ExibirValorFiscal();
            }
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Dims the front-cash window while this one is in use.
            if (Auxiliar.IsAbertoWindow<FrenteCaixaWindow>())
            {
                Functions.Functions.ObterWindow<FrenteCaixaWindow>().Opacity = 0.5;
            }

            // Reloads the user's default register by its code so that the title shows its current
            // name, followed by the code.
            Parametros.Usuario.CaixaPadrao = CaixasDAO.RecuperarMin(Parametros.Usuario.CaixaPadrao.CodigoCaixa);
            Title = $"{Parametros.Usuario.CaixaPadrao.NomeCaixa} {Parametros.Usuario.CaixaPadrao.CodigoCaixa}";

            // Profit is computed from the history passed in, before Historico may be replaced
            // below. When an open history is found, ListarMovimentacoesCaixa recomputes it and
            // calls ToggleExibicaoLucro again.
            var lucroLiquido = CaixasDAO.ListarFormasPagamentoPorCaixaHistorico(Historico.CodigoCaixaHistorico, (int)Domain.Entities.Financeiro.Caixa.Movimentacao.Tipo.Receita).Sum(x => x.LucroLiquido);

            ToggleExibicaoLucro(lucroLiquido);

            // Code 0 means the caller did not pick a specific history, so the open history of the
            // default register is looked up.
            if (Historico.CodigoCaixaHistorico == 0)
            {
                Historico = CaixasDAO.RecuperarHistoricoCaixaAberto(Parametros.Usuario.CaixaPadrao.CodigoCaixa);
                if (Historico.CodigoCaixaHistorico == 0)
                {
                    // No open history: close and add are disabled and the status turns to a red
                    // "FECHADO". Opening stays enabled unless VerificarPermissoesUsuario disables
                    // it.
                    btnFecharCaixa.IsEnabled = btnAdicionarMovimentacao.IsEnabled = false;
                    lblStatusCaixa.Content = "FECHADO";
                    lblStatusCaixa.Foreground = new SolidColorBrush(Colors.White);
                    lblStatusCaixa.Background = new SolidColorBrush(Colors.OrangeRed);
                }
                else
                {
                    // The found open history becomes the user's default and is persisted before
                    // the screen is filled.
                    Parametros.Usuario.CaixaHistoricoPadrao.CodigoCaixaHistorico = Historico.CodigoCaixaHistorico;
                    Repository.Cadastros.UsuariosDAO.GravarConfiguracoes(Parametros.Usuario);
                    PreencherInformacoes();
                }
            }
            else
            {
                PreencherInformacoes();
            }

            // Runs last so that, without isAlterar, it overrides any enabling done above.
            VerificarPermissoesUsuario();
        }

        private void btnAdicionarMovimentacao_Click(object sender, RoutedEventArgs e)
        {
            AdicionarMovimentacao();
        }

        private void btnInformacoesItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The type pattern also returns early when nothing is selected.
                if (dgMovimentacao.SelectedItem is not Domain.Entities.Financeiro.Caixa.Movimentacao movimentacao)
                {
                    return;
                }
                // Dims this window while the dialog is up; MetroWindow_Activated restores opacity
                // 1.
                Opacity = 0.5;

                var info = $"Movimentação {movimentacao.CodigoCaixaMovimentacao}";
                info += $"\n{movimentacao.Observacao}";
                info += $"\nMovimentação ocorrida em {movimentacao.DataHoraMovimentacao}";
                // Deletion details are appended only for movements already marked as deleted.
                if (movimentacao.IsExcluido)
                {
                    info += $"\nExcluída em {movimentacao.DataHoraExclusao} por {movimentacao.UsuarioExclusao.NomeUsuario}. Motivo: {movimentacao.MotivoExclusao}";
                }
                // Any open info window is closed first, before the new modal one is shown.
                if (Auxiliar.IsAbertoWindow<MovimentacaoInfoWindow>())
                {
                    Application.Current.Windows.OfType<MovimentacaoInfoWindow>().FirstOrDefault().Close();
                }
                new MovimentacaoInfoWindow(movimentacao.Saida.CodigoSaida, info).ShowDialog();
            }
            catch (System.Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
        }

        private void btnVisualizarSaida_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgMovimentacao.SelectedItem is not Domain.Entities.Financeiro.Caixa.Movimentacao movimentacao)
                {
                    return;
                }
                // A movement with no linked sale (code 0) has nothing to show, so it returns
                // silently.
                if (movimentacao.Saida.CodigoSaida == 0)
                {
                    return;
                }
                Opacity = 0.5;

                if (Auxiliar.IsAbertoWindow<SaidaWindow>())
                {
                    Functions.Functions.ObterWindow<SaidaWindow>().Close();
                }
                // Falls back to a default PermissaoMenu when the user has no "Histórico de Vendas"
                // entry.
                var permissao = (Parametros.PermissoesMenu.FirstOrDefault(p => p.NomeMenu == "Histórico de Vendas")) ?? new PermissaoMenu();
                new SaidaWindow(permissao, new Domain.Entities.Estoque.Saida { CodigoSaida = movimentacao.Saida.CodigoSaida }).ShowDialog();
            }
            catch (System.Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
        }

        private void btnExcluirMovimentacao_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgMovimentacao.SelectedItem is not Domain.Entities.Financeiro.Caixa.Movimentacao movimentacao)
                {
                    return;
                }
                // Already-deleted movements are ignored.
                if (movimentacao.IsExcluido)
                {
                    return;
                }
                // The closed state is read from the label text, which Load, PreencherInformacoes
                // and FecharCaixa set to "FECHADO".
                if (lblStatusCaixa.Content.ToString() == "FECHADO")
                {
                    Auxiliar.ExibirMensagem("O caixa está fechado. Modificações não são permitidas.", $"Movimentação {movimentacao.CodigoCaixaMovimentacao}", MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                    return;
                }
                // codigoPermissao records who authorised the deletion. It is the current user
                // unless isExcluir is missing. In that case another user with delete rights on
                // "Histórico de Caixas" must log in, and 0 means nobody did.
                int codigoPermissao = Parametros.Usuario.CodigoUsuario;
                if (!Permissao.isExcluir)
                {
                    codigoPermissao = Functions.Functions.ExibirPermissaoLogin("Você não possui permissão para excluir movimentações do caixa. Contate um dos usuários disponíveis para que possa digitar a senha e efetuar a liberação.", Repository.Cadastros.UsuariosDAO.ListarComPermissao("NomeMenu = 'Histórico de Caixas' AND isExcluir = 1"));
                    if (codigoPermissao == 0)
                    {
                        Auxiliar.ExibirMensagem("Nenhum usuário com a permissão necessária foi selecionada.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                        return;
                    }
                }
                // Item1 is whether the prompt was confirmed and Item2 is the text typed.
                // Cancelling skips the deletion, but the history window below is still refreshed.
                var tuple = Functions.Functions.ExibirInput("Digite o motivo da exclusão:", $"Movimentação {movimentacao.CodigoCaixaMovimentacao}");
                if (tuple.Item1)
                {
                    if (string.IsNullOrWhiteSpace(tuple.Item2))
                    {
                        Auxiliar.ExibirMensagem("Motivo da exclusão não informado.", $"Movimentação {movimentacao.CodigoCaixaMovimentacao}", MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                        return;
                    }
                    movimentacao.MotivoExclusao = tuple.Item2;

                    if (CaixasDAO.ExcluirMovimentacao(movimentacao, codigoPermissao))
                    {
                        // Only a history with a closing time has its stored final balance
                        // adjusted. For example, with SaldoFinal 500, deleting an entry of 50
                        // gives 450 and deleting an exit of 50 gives 550. TipoMovimentacao 1 is
                        // treated as an entry and any other value as an exit.
                        if (Historico.DataHoraFechamento != System.DateTime.MinValue)
                        {
                            if (movimentacao.TipoMovimentacao == 1) // Entrada
                            {
                                Historico.SaldoFinal -= movimentacao.Valor;
                            }
                            else // Saída
                            {
                                Historico.SaldoFinal += movimentacao.Valor;
                            }
                            CaixasDAO.AtualizarSaldoFinal(Historico);
                        }
                        // The linked sale is deleted along with the movement, and then lists and
                        // totals are rebuilt.
                        Repository.Estoque.SaidasDAO.Excluir(movimentacao.Saida, false);
                        ListarMovimentacoesCaixa();
                    }
                }
                // The history window is refreshed whether or not a deletion took place.
                if (Auxiliar.IsAbertoWindow<HistoricoCaixasWindow>())
                {
                    Functions.Functions.ObterWindow<HistoricoCaixasWindow>().ListarRegistros();
                }
            }
            catch (System.Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnImprimir_Click(object sender, RoutedEventArgs e)
        {
            ImprimirConferencia();
        }

        private void MetroWindow_Activated(object sender, System.EventArgs e)
        {
            Opacity = 1;
        }

        private void btnGerenciarEntregadores_Click(object sender, RoutedEventArgs e)
        {
            GerenciarEntregadores();
        }

        private void btnGerenciarConvenios_Click(object sender, RoutedEventArgs e)
        {
            GerenciarConvenios();
        }

        private void VerificarPermissoesUsuario()
        {
            // Without isAlterar, open, close and add are all disabled, whatever the register
            // state.
            if (!Permissao.isAlterar)
            {
                btnAbrirCaixa.IsEnabled = btnFecharCaixa.IsEnabled = btnAdicionarMovimentacao.IsEnabled = false;
            }
        }

        private void ImprimirConferencia()
        {
            // Lets F7 respect a hidden print button.
            if (!btnImprimir.IsEnabled)
            {
                return;
            }
            // A printer code of 0 means no check printer is configured.
            if (Parametros.Configuracao.ImpressoraConferencia.CodigoImpressora == 0)
            {
                Auxiliar.ExibirMensagem("A impressora de conferência não foi configurada.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }
            // There is nothing to print without a history, for example right after FecharCaixa
            // resets Historico.
            if (Historico.CodigoCaixaHistorico == 0)
            {
                Auxiliar.ExibirMensagem("Não é possível imprimir a conferência do caixa. Caso tenha fechado o caixa anterior, você conseguirá realizar a impressão no 'Histórico de Caixas'.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }
            // The chosen key, 1 or 2, is passed to the printing routine as the model.
            Dictionary<int, string> opcoes = new Dictionary<int, string> {
                    { 1, "Modelo Simples" },
                    { 2, "Modelo Detalhado" }
                };
            var tuple = Functions.Functions.ExibirOpcoes("SELECIONE O MODELO DA IMPRESSÃO", opcoes);
            if (tuple.Item1)
            {
                // The window title, which holds the register name and code, is printed as the
                // register name.
                Historico.Caixa.NomeCaixa = Title;

                // Starts non-blank so the loop runs at least once. It repeats until printing
                // returns a blank error or the user answers No.
                var erroImpressao = ".";
                Repository.ImpressorasDAO.Recuperar(Parametros.Configuracao.ImpressoraConferencia.CodigoImpressora);
                Auxiliar.VerificarConsumirServidor();
                bool imprimirNovamente = true;
                while (!string.IsNullOrWhiteSpace(erroImpressao) & imprimirNovamente)
                {
                    erroImpressao = Functions.Impressao.Impressao.ImprimirConferenciaCaixa(Historico, tuple.Item2, Parametros.Configuracao.ImpressoraConferencia.CodigoImpressora);
                    if (!string.IsNullOrWhiteSpace(erroImpressao))
                    {
                        imprimirNovamente = Auxiliar.ExibirMensagem($"Aparentemente um erro aconteceu, deseja tentar imprimir a conferência do caixa novamente?\nDescrição do Erro: {erroImpressao}", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao);
                    }
                }
            }
        }

        private void AbrirCaixa()
        {
            if (!btnAbrirCaixa.IsEnabled)
            {
                return;
            }
            // The typed text is converted to a decimal. A value of 0 makes the user confirm
            // opening with no starting balance.
            var saldoInicial = Auxiliar.IsDecimal(Functions.Functions.ExibirInput("Digite o saldo inicial do caixa:", Title).Item2);
            if (saldoInicial == 0)
            {
                if (!Auxiliar.ExibirMensagem("Confirma realizar a abertura do caixa sem saldo inicial?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao))
                {
                    return;
                }
            }
            Historico.Caixa.CodigoCaixa = Parametros.Usuario.CaixaPadrao.CodigoCaixa;
            Historico.SaldoInicial = saldoInicial;

            // The history is inserted, and the id read back right after it becomes its code. It is
            // then set as the user's default and saved for this register.
            CaixasDAO.GravarHistorico(Historico, false);
            Historico.CodigoCaixaHistorico = Repository.Connection.RecuperarAutoIncrement();
            Parametros.Usuario.CaixaHistoricoPadrao = Historico;
            Repository.Cadastros.UsuariosDAO.GravarRegistrosHistoricoCaixaPadrao(Parametros.Usuario.CaixaPadrao.CodigoCaixa, Historico.CodigoCaixaHistorico);

            // Setting DialogResult closes a window shown with ShowDialog and returns true to the
            // caller.
            DialogResult = true;
        }

        private void FecharCaixa()
        {
            if (!btnFecharCaixa.IsEnabled)
            {
                return;
            }
            if (!Auxiliar.ExibirMensagem("Confirma fechar o caixa?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao))
            {
                return;
            }
            // Relisting first recomputes Historico.SaldoFinal from the current totals, so
            // FecharCaixa saves an up-to-date balance.
            ListarMovimentacoesCaixa();
            if (CaixasDAO.FecharCaixa(Historico))
            {
                Auxiliar.ExibirMensagem("Caixa fechado com sucesso.", Title, MessageBoxTipo.OK, MessageBoxImagem.Informacao);
                // Both the window and the user's default get a fresh, empty history, and the
                // register's stored default history is set to 0.
                Parametros.Usuario.CaixaHistoricoPadrao = Historico = new Domain.Entities.Financeiro.Caixa.Historico();
                Repository.Cadastros.UsuariosDAO.GravarRegistrosHistoricoCaixaPadrao(Parametros.Usuario.CaixaPadrao.CodigoCaixa, 0);
                // Grids and labels are cleared and only opening is enabled, matching the state
                // Load shows when no history is open.
                dgMovimentacao.ItemsSource = dgEntradas.ItemsSource = dgSaidas.ItemsSource = null;

                btnFecharCaixa.IsEnabled = btnAdicionarMovimentacao.IsEnabled = false;
                btnAbrirCaixa.IsEnabled = true;
                lblStatusCaixa.Content = "FECHADO";
                lblSaldoInicial.Content = lblSaldoFinalDinheiro.Content = lblSaldoFinal.Content = "R$ 0,00";
                lblDataHoraAbertura.Content = lblDataHoraFechamento.Content = "N/A";
            }
        }

        public void ListarMovimentacoesCaixa()
        {
            // Rebuilds the grids and totals for the current history and stores the computed final
            // balance in Historico. FecharCaixa depends on that value, and it is public so other
            // windows can trigger a refresh.
            var listaMovimentacao = CaixasDAO.ListarMovimentacoesPorCaixaHistorico(Historico.CodigoCaixaHistorico);
            if (PermissaoMov != null && PermissaoMov.isVisualizar)
                dgMovimentacao.ItemsSource = listaMovimentacao;

            // Income totals are grouped by payment method. Sums and profit are taken before the
            // "Total" row is appended, so that row is not counted in them.
            var entradas = CaixasDAO.ListarFormasPagamentoPorCaixaHistoricoEntradas(Historico.CodigoCaixaHistorico, (int)Domain.Entities.Financeiro.Caixa.Movimentacao.Tipo.Receita);
            var totalEntradas = entradas.Sum(e => e.Valor);
            decimal lucroLiquido = entradas.Sum(x => x.LucroLiquido);
            ToggleExibicaoLucro(lucroLiquido);
            entradas.Add(new Domain.Entities.Financeiro.Caixa.Movimentacao { FormaPagamento = new Domain.Entities.Financeiro.FormaPagamentoMin { NomeFormaPagamento = "Total" }, Valor = totalEntradas });
            if (PermissaoMov != null && PermissaoMov.isVisualizar)
                dgEntradas.ItemsSource = entradas;
            else
            {
                // Without view permission, the entries caption is cleared and its grid hidden. The
                // exits grid and the cash balance stay visible.
                lbEntrada.Content = null;
                dgEntradas.Visibility = Visibility.Collapsed;
            }

            // Expense totals by payment method, with a "Total" row appended after summing.
            var saidas = CaixasDAO.ListarFormasPagamentoPorCaixaHistorico(Historico.CodigoCaixaHistorico, (int)Domain.Entities.Financeiro.Caixa.Movimentacao.Tipo.Despesa);
            var totalSaidas = saidas.Sum(e => e.Valor);
            saidas.Add(new Domain.Entities.Financeiro.Caixa.Movimentacao { FormaPagamento = new Domain.Entities.Financeiro.FormaPagamentoMin { NomeFormaPagamento = "Total" }, Valor = totalSaidas });
            dgSaidas.ItemsSource = saidas;

            // Cash-only balance, counting payment method code 1. For example, opening 100, cash
            // entries 250 and cash exits 30 give 320.
            var valorTotalDinheiro = Historico.SaldoInicial + entradas.Where(e => e.FormaPagamento.CodigoFormaPagamento == 1).Sum(e => e.Valor)
                - saidas.Where(s => s.FormaPagamento.CodigoFormaPagamento == 1).Sum(e => e.Valor);

            // Overall balance. For example, opening 100, entries 400 and exits 50 give 450.
            Historico.SaldoFinal = Historico.SaldoInicial + totalEntradas - totalSaidas;

            if (PermissaoMov != null && PermissaoMov.isVisualizar)
                lblSaldoFinal.Content = Historico.SaldoFinal.ToString("C");
            else
            {
                lblSaldoFinal.Content = null;
                lbSaldo.Content = null;
            }

            lblSaldoFinalDinheiro.Content = valorTotalDinheiro.ToString("C");
        }

        private void PreencherInformacoes()
        {
            // A history exists, so opening is disabled. A history that has a closing time also
            // disables close and add and shows "FECHADO".
            btnAbrirCaixa.IsEnabled = false;
            lblSaldoInicial.Content = Historico.SaldoInicial.ToString("C");
            lblDataHoraAbertura.Content = Historico.DataHoraAbertura.ToString();
            if (Historico.DataHoraFechamento != System.DateTime.MinValue)
            {
                lblDataHoraFechamento.Content = Historico.DataHoraFechamento.ToString();
                btnFecharCaixa.IsEnabled = btnAdicionarMovimentacao.IsEnabled = false;
                lblStatusCaixa.Content = "FECHADO";
            }
            ListarMovimentacoesCaixa();
        }

        private void AdicionarMovimentacao()
        {
            if (!btnAdicionarMovimentacao.IsEnabled)
            {
                return;
            }
            // The modal movement dialog receives the current history, and the lists are refreshed
            // only when it returns true.
            var janela = new CaixaMovimentacaoWindow(Historico);
            if (janela.ShowDialog().Value)
            {
                ListarMovimentacoesCaixa();
            }
            if (Auxiliar.IsAbertoWindow<HistoricoCaixasWindow>())
            {
                Functions.Functions.ObterWindow<HistoricoCaixasWindow>().ListarRegistros();
            }
        }

        private void GerenciarEntregadores()
        {
            // Active drivers only, sorted by name. If there are none, a warning is shown and
            // nothing else happens.
            var entregadores = Repository.Cadastros.EntidadesDAO.Listar((int)Domain.Entities.Cadastros.Entidade.Tipo.Entregador).
                Where(e => !e.IsExcluido).OrderBy(e => e.NomeEntidade).ToList();
            if (entregadores.Count == 0)
            {
                Auxiliar.ExibirMensagem("Não há nenhum entregador cadastrado ativo.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }
            var opcoes = new Dictionary<int, string>();
            foreach (var entregador in entregadores)
            {
                // Each pending delivery's total is recomputed as its items' value (Item3) plus the
                // delivery fee, overwriting the loaded value.
                var listaDelivery = Repository.Vendas.PedidosDAO.ListarDeliverys(entregador.CodigoEntidade);
                decimal valorDelivery = 0;
                foreach (var delivery in listaDelivery)
                {
                    var tém = Repository.Cadastros.PromocoesDAO.ObterValoresItens(Repository.Vendas.PedidosDAO.ListarItensPorPedido(Repository.Vendas.PedidosDAO.NomeTabelaDeliverys, delivery.CodigoPedido));
                    delivery.ValorTotal = tém.Item3 + delivery.TaxaEntrega;
                    valorDelivery += delivery.ValorTotal;
                }
                // Adds this history's movements tied to the driver.
                var movimentacoes = Repository.Financeiro.CaixasDAO.ListarMovimentacoesPorDelivery(Historico.CodigoCaixaHistorico, entregador.CodigoEntidade);
                valorDelivery += movimentacoes.Sum(x => x.Valor);

                // The key is the driver's index in the sorted list, so tuple.Item2 maps back to
                // entregadores. The label shows wallet plus deliveries, for example 20 + 80 shown
                // as 100.
                opcoes.Add(entregadores.IndexOf(entregador), $"{entregador.NomeEntidade} ({entregador.ValorCarteiraEntregador + valorDelivery:C})");
            }
            var tuple = Functions.Functions.ExibirOpcoes("Gerenciar Entregadores", opcoes);
            // The details window opens only with isAlterar; otherwise the list is informational.
            if (tuple.Item1 && Permissao.isAlterar)
            {
                var entregador = entregadores[tuple.Item2];
                if (Auxiliar.IsAbertoWindow<GerenciarEntregadoresDetalhesWindow>())
                {
                    Application.Current.Windows.OfType<GerenciarEntregadoresDetalhesWindow>().FirstOrDefault().Close();
                }
                new GerenciarEntregadoresDetalhesWindow(entregador, Historico).ShowDialog();
            }
        }

        private void GerenciarConvenios()
        {
            // Opens the account-settlement window non-modally, preset to the second account type
            // and to accounts with outputs only.
            if (Auxiliar.IsAbertoWindow<AcertoContasWindow>())
            {
                Functions.Functions.ObterWindow<AcertoContasWindow>().Close();
            }
            var permissao = (Parametros.PermissoesMenu.FirstOrDefault(p => p.NomeMenu == "Acerto de Contas")) ?? new PermissaoMenu();
            var janela = new AcertoContasWindow(permissao);
            janela.cboTipoConta.SelectedIndex = 1;
            // DateTime.MinValue marks a missing opening or closing time, and such dates are left
            // unset in the filter.
            if (Historico.DataHoraAbertura != System.DateTime.MinValue)
            {
                janela.dtpDataInicial.SelectedDate = Historico.DataHoraAbertura;
            }
            if (Historico.DataHoraFechamento != System.DateTime.MinValue)
            {
                janela.dtpDataFinal.SelectedDate = Historico.DataHoraFechamento;
            }
            janela.chkSomenteComSaida.IsChecked = true;
            janela.Show();
        }

        private void ExibirValorFiscal()
        {
            // The fiscal value issued between the history's opening and closing times is shown in
            // a message.
            var valor = Repository.Fiscal.NotasFiscaisDAO.RecuperarValorEmitidoPorData(Historico.DataHoraAbertura, Historico.DataHoraFechamento);
            Auxiliar.ExibirMensagem($"O valor fiscal emitido é de {valor:C}.", Title, MessageBoxTipo.OK, MessageBoxImagem.Informacao);
        }

        private void ToggleExibicaoLucro(decimal lucroLiquido)
        {
            // Profit is shown only when positive. Hidden, unlike Collapsed, keeps the labels'
            // layout space.
            if (lucroLiquido > 0)
            {
                lblLucroLiquido.Content = lucroLiquido.ToString("C");
                lblLucroLiquido.Visibility = Visibility.Visible;
                lbLucroLiquido.Visibility = Visibility.Visible;
            }
            else
            {
                lblLucroLiquido.Visibility = Visibility.Hidden;
                lbLucroLiquido.Visibility = Visibility.Hidden;
            }
        }
    }
}
