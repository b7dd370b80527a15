/*
 * Collects the customer, delivery address, payment and change details for a delivery order and
 * saves them as a Pedido, reporting success through DialogResult. The constructor loads the
 * customer list and payment forms, then opens the customer search before the window is shown.
 * Picking a customer fills the address grid, and its principal row sets the delivery fee through a
 * neighbourhood lookup, which also updates the totals. Choosing a payment form shows either a
 * change field or an operator combo, and for some NF payment types it also asks for a card brand
 * and machine. Saving checks the name and principal address, then writes the customer, its
 * addresses and the delivery order, or for a counter pickup opens a new comanda in
 * FrenteCaixaWindow; the calling window is dimmed while this one is open.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Domain.Entities.Utils;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Fiscal;
using Advanced.Repository.Vendas;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Advanced.View.Cadastros;
using Advanced.Repository;
using Advanced.Domain.Entities.Financeiro;
using System.Threading.Tasks;

namespace Advanced.View.Vendas
{
    using static global::Advanced.Domain.Entities.Parametros;
    public partial class DeliveryWindow : MahApps.Metro.Controls.MetroWindow
    {
        public static readonly DependencyProperty IsAtivadoProperty = DependencyProperty.Register("IsAtivado", typeof(string), typeof(TextBox));
        /// <summary>
        /// Products total passed in by the caller; every displayed total is this value plus the
        /// current fee.
        /// </summary>
        private readonly decimal _valorDelivery = 0;
        /// <summary>
        /// Products total plus the fee, recomputed by both AdicionarTaxaEntrega overloads and reset
        /// to the products total when fee charging is unchecked.
        /// </summary>
        private decimal ValorAtualizado { get; set; } = 0;
        /// <summary>
        /// Amount the customer says they will hand over; on save it is copied to Delivery.Troco.
        /// </summary>
        public decimal ValorParaTroco { get; private set; } = 0;
        /// <summary>
        /// Difference between the amount handed over and the total; only the one-argument
        /// CalcularTroco sets it.
        /// </summary>
        public decimal ValorTroco { get; private set; } = 0;
        /// <summary>
        /// Gates the one-argument CalcularTroco; the change button sets it and nothing in this
        /// class resets it.
        /// </summary>
        public bool IsClicado { get; set; } = false;
        /// <summary>
        /// Card brand code chosen in IncluirCredenciadora, saved into FormaPagamento.BandeiraNF
        /// (empty string when null).
        /// </summary>
        public string Bandeira { get; set; }
        /// <summary>
        /// The instance passed to the constructor only receives fee values until
        /// GravarRegistroAsync replaces it with a new Pedido.
        /// </summary>
        public Pedido Delivery { get; private set; } = new Pedido();
        public Entidade Cliente { get; set; } = new Entidade();
        /// <summary>
        /// Light customer list, loaded once and reused by every search dialog.
        /// </summary>
        List<EntidadeMin> Clientes = new List<EntidadeMin>();
        /// <summary>
        /// Card machine chosen in IncluirCredenciadora; its Cnpj is saved into
        /// FormaPagamento.CnpjCredenciadora.
        /// </summary>
        public Credenciadora Credenciadora { get; set; } = new Credenciadora();

        public DeliveryWindow(Pedido delivery, decimal valorDelivery)
        {
            // Sorted by name so the search dialog lists customers alphabetically.
            Clientes = EntidadesDAO.ListarMin(0, false).OrderBy(e => e.NomeEntidade).ToList();

            InitializeComponent();

            Delivery = delivery;
            _valorDelivery = valorDelivery;

            cboFormaPagamento.ItemsSource = FormasPagamentoDAO.ListarMin();

            // Runs inside the constructor, so the search dialog appears before this window;
            // cancelling it leaves the customer fields empty.
            PesquisarCliente();
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// async void handler; GravarRegistroAsync catches its own exceptions, so none escape here.
        /// </summary>
        private async void btnGravar_Click(object sender, RoutedEventArgs e)
        {
            await GravarRegistroAsync();
        }

        /// <summary>
        /// Shortcuts: Esc closes, F2 clears, F3 saves, F9 adds an address, and Ctrl+P searches
        /// customers, but only with the left Ctrl key.
        /// </summary>
        private async void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
            else if (e.Key == Key.F2)
            {
                LimparDados();
            }
            else if (e.Key == Key.F3)
            {
                await GravarRegistroAsync();
            }
            else if (e.Key == Key.F9)
            {
                NovoEndereco();
            }
            else if (e.Key == Key.P && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                PesquisarCliente();
            }
        }

        private void btnLimpar_Click(object sender, RoutedEventArgs e)
        {
            LimparDados();
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Dims whichever caller windows are open; MetroWindow_Closing restores them.
                if (Auxiliar.IsAbertoWindow<FrenteCaixaWindow>())
                    Functions.Functions.ObterWindow<FrenteCaixaWindow>().Opacity = 0.5;


                if (Auxiliar.IsAbertoWindow<PedidoWindow>())
                    Functions.Functions.ObterWindow<PedidoWindow>().Opacity = 0.5;

                // A new address needs a customer, so the button stays off until a name is present.
                if (string.IsNullOrEmpty(txtNomeEntidade.Text))
                {
                    btnNovoEndereco.IsEnabled = false;
                }

                // Counter pickup is offered only when the balcão setting is on.
                if (!Configuracao.isUtilizarBalcao)
                {
                    chkRetiradaEstabelecimento.Visibility = Visibility.Hidden;
                    lblRetirada.Visibility = Visibility.Hidden;
                }

                // Both totals start at the products total; AdicionarTaxaEntrega then adds the fee
                // if a principal address is already in the grid.
                txtTotalDelivery.Text = txtTotalItens.Text = _valorDelivery.ToString("C2");

                AdicionarTaxaEntrega();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        private void chkRetiradaEstabelecimento_Checked(object sender, RoutedEventArgs e) => VerificarRetirada();

        private void chkRetiradaEstabelecimento_Unchecked(object sender, RoutedEventArgs e) => VerificarRetirada();

        private void cboFormaPagamento_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Hide every payment extra first, so switching forms never leaves controls from the
            // previous choice visible.
            lblOperadora.Visibility = txtValorTroco.Visibility = cboOperadora.Visibility =
                txtRegistroOperadora.Visibility = btnInformarValorTroco.Visibility = Visibility.Hidden;

            // "0" marks no payment chosen; GravarRegistroAsync reads the payment code from this
            // box.
            txtRegistroFormaPagamento.Text = "0";

            FormaPagamentoMin f = cboFormaPagamento.SelectedItem as FormaPagamentoMin;

            if (f is null) return;

            txtRegistroFormaPagamento.Text = f.CodigoFormaPagamento.ToString();

            // Payment code 1 shows the change field and button instead of operators, and returns
            // before the card brand and operator steps.
            if (f.CodigoFormaPagamento == 1)
            {
                lblOperadora.Content = "Valor do Troco";
                lblOperadora.Visibility = txtValorTroco.Visibility = btnInformarValorTroco.Visibility = Visibility.Visible;
                return;
            }

            // May prompt for a card brand and machine before the operators are loaded.
            IncluirCredenciadora(f.CodigoFormaPagamento);

            List<OperadoraMin> o = OperadorasDAO.ListarMinPorFormaPagamento(f.CodigoFormaPagamento);

            // The operator combo appears only when this payment form has operators; otherwise it
            // stays hidden.
            if (o.Count > 0)
            {
                cboOperadora.ItemsSource = o;

                lblOperadora.Content = "Operadora";
                lblOperadora.Visibility = cboOperadora.Visibility = txtRegistroOperadora.Visibility = Visibility.Visible;
            }
        }

        private void dgEnderecos_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click opens the selected address for editing with full permissions.
            if (dgEnderecos.SelectedItem is not Endereco endereco)
                return;

            // Closes any EnderecoWindow already open so only one is open at a time.
            if (Auxiliar.IsAbertoWindow<EnderecoWindow>())
            {
                Functions.Functions.ObterWindow<EnderecoWindow>().Close();
            }

            PermissaoMenu p = new PermissaoMenu();

            p.isVisualizar = p.isAlterar = p.isExcluir = true;

            // Reloads the customer when the code box holds a positive code; otherwise the current
            // Cliente object is used.
            if (Auxiliar.IsInt(txtRegistroEntidade.Text) > 0)
            {
                Cliente = EntidadesDAO.Recuperar(Auxiliar.IsInt(txtRegistroEntidade.Text));
            }

            new EnderecoWindow(p, Cliente, endereco).ShowDialog();
        }

        private void btnNovoEndereco_Click(object sender, RoutedEventArgs e)
        {
            NovoEndereco();
        }

        private void dgEnderecos_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A click makes the clicked row the only principal address, in memory only;
            // GravarRegistroAsync later stores it through DefinirEnderecoPrincipalEntidade.
            if (dgEnderecos.SelectedItem is not Endereco endereco)
                return;

            foreach (Endereco end in dgEnderecos.Items.Cast<Endereco>().ToList())
            {
                end.isPrincipal = false;
            }

            endereco.isPrincipal = true;

            // Recomputes the fee and totals for the new principal address.
            AdicionarTaxaEntrega(endereco);

            // Refresh makes the grid show the changed isPrincipal flags.
            dgEnderecos.Items.Refresh();
        }

        private void btnInformarValorTroco_Click(object sender, RoutedEventArgs e)
        {
            IsClicado = true;

            // Passes the total including the fee, parsed back from its currency text.
            CalcularTroco(txtTotalDelivery.Text.ToDecimal());
        }

        private void cboOperadora_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txtRegistroOperadora.Text = "0";

            OperadoraMin o = cboOperadora.SelectedValue as OperadoraMin;

            if (o is null) return;

            txtRegistroOperadora.Text = o.CodigoOperadora.ToString();
        }

        private void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // PedidoWindow is checked first, so when both callers are open only PedidoWindow gets
            // its opacity back.
            if (Auxiliar.IsAbertoWindow<PedidoWindow>())
                Functions.Functions.ObterWindow<PedidoWindow>().Opacity = 1;
            else if (Auxiliar.IsAbertoWindow<FrenteCaixaWindow>())
                Functions.Functions.ObterWindow<FrenteCaixaWindow>().Opacity = 1;
        }

        /// <summary>
        /// Lets the user type a payment code; for example typing "3" selects the item whose
        /// CodigoFormaPagamento is 3, and a code with no match gives index -1, which clears the
        /// combo and code box.
        /// </summary>
        private void cboFormaPagamento_LostFocus(object sender, RoutedEventArgs e)
        {
            var codigo = Auxiliar.IsInt(cboFormaPagamento.Text);

            if (codigo != 0)
            {
                var listaBairros = cboFormaPagamento.Items.Cast<FormaPagamentoMin>().ToList();
                cboFormaPagamento.SelectedIndex = listaBairros.FindIndex(i => i.CodigoFormaPagamento == codigo);
            }

            if (cboFormaPagamento.SelectedIndex == -1)
                cboFormaPagamento.Text = txtRegistroFormaPagamento.Text = string.Empty;
        }

        /// <summary>
        /// Same typed-code lookup as the payment combo, matching CodigoOperadora.
        /// </summary>
        private void cboOperadora_LostFocus(object sender, RoutedEventArgs e)
        {
            var codigo = Auxiliar.IsInt(cboOperadora.Text);

            if (codigo != 0)
            {
                var listaBairros = cboOperadora.Items.Cast<OperadoraMin>().ToList();
                cboOperadora.SelectedIndex = listaBairros.FindIndex(i => i.CodigoOperadora == codigo);
            }

            if (cboOperadora.SelectedIndex == -1)
                cboOperadora.Text = txtRegistroOperadora.Text = string.Empty;
        }

        /// <summary>
        /// With the fee switched off, the total falls back to the products total and the order fee
        /// becomes 0.
        /// </summary>
        private void chkCobrarTaxaDelivery_Unchecked(object sender, RoutedEventArgs e)
        {
            Delivery.TaxaEntrega = 0;
            txtTaxaDelivery.Text = "GRÁTIS";

            ValorAtualizado = _valorDelivery;
            txtTotalDelivery.Text = ValorAtualizado.ToString("C2");
        }

        /// <summary>
        /// Switching the fee on recomputes it from the principal address in the grid.
        /// </summary>
        private void chkCobrarTaxaDelivery_Checked(object sender, RoutedEventArgs e)
        {
            AdicionarTaxaEntrega();
        }

        /// <summary>
        /// Runs only after the change button. Example: total 50.00, customer hands over 100.00, so
        /// the box shows the change as R$ 50,00 in pt-BR format, ValorTroco is 50 and
        /// ValorParaTroco is 100.
        /// </summary>
        public void CalcularTroco(decimal valorPago)
        {
            if (IsClicado)
            {
                var resultado = Functions.Functions.ExibirInput("Digite o valor que foi informado pelo cliente para o valor do troco ser calculado:", "Valor do Troco", false, "");

                if (!resultado.Item1) return;

                // The amount handed over must be strictly greater than the total; equal or smaller
                // only shows a message and changes nothing.
                if (Auxiliar.IsDecimal(resultado.Item2) <= valorPago)
                {
                    Auxiliar.ExibirMensagem("Não é possível calcular o valor do troco quando o valor do pagamento do cliente for menor ou igual ao valor do delivery.", Title);
                    return;
                }

                txtValorTroco.Text = (Auxiliar.IsDecimal(resultado.Item2) - valorPago).ToString("C", CultureInfo.CreateSpecificCulture("pt-BR"));
                ValorTroco = (Auxiliar.IsDecimal(resultado.Item2) - valorPago);
                ValorParaTroco = Auxiliar.IsDecimal(resultado.Item2);
            }
        }

        /// <summary>
        /// Variant for callers: it takes the prompt text, has no IsClicado check, and returns the
        /// amount handed over, or 0 on cancel or when that amount does not exceed valorPago;
        /// ValorTroco is left unchanged.
        /// </summary>
        public decimal CalcularTroco(decimal valorPago, string mensagem)
        {
            var resultado = Functions.Functions.ExibirInput(mensagem, "Valor do Troco", false, "");

            if (!resultado.Item1) return 0;

            if (Auxiliar.IsDecimal(resultado.Item2) <= valorPago) return 0;

            txtValorTroco.Text = (Auxiliar.IsDecimal(resultado.Item2) - valorPago).ToString("C", CultureInfo.CreateSpecificCulture("pt-BR"));
            ValorParaTroco = Auxiliar.IsDecimal(resultado.Item2);

            return ValorParaTroco;
        }

        private void VerificarRetirada()
        {
            if (Auxiliar.IsBool(chkRetiradaEstabelecimento.IsChecked.ToString()))
            {
                // The marker is added on each check, and the else path sets the header back to its
                // plain text.
                gpbEnderecosEntrega.Header += "  ( DESABILITADO )";

                // Não desabilitar caso parametro ativado, cliente quer relacionar outros pedidos ao cliente.
                if (Configuracao.isUtilizarAbatimentoDelivery)
                {
                    // With the abatimento setting on, only the address group is disabled, so the
                    // delivery group stays usable.
                    gpbEnderecosEntrega.IsEnabled = false;
                }
                else
                {
                    gpbEnderecosEntrega.IsEnabled = gpbDelivery.IsEnabled = false;
                }

                // Pickup shows a free fee and the products total; Delivery.TaxaEntrega is not
                // changed here, and on save a pickup fee is forced to 0.
                chkCobrarTaxaDelivery.IsEnabled = false;
                txtTaxaDelivery.Text = "GRÁTIS";
                txtTotalDelivery.Text = _valorDelivery.ToString("C2");

                return;
            }

            // Retirada no estabelecimento não está marcada.
            gpbEnderecosEntrega.Header = "Endereços de Entrega";
            gpbEnderecosEntrega.IsEnabled = gpbDelivery.IsEnabled = true;
            chkCobrarTaxaDelivery.IsEnabled = true;

            // Recomputes the fee for the principal row; when there is none, the overload disables
            // fee charging.
            AdicionarTaxaEntrega(dgEnderecos.Items.Cast<Endereco>().FirstOrDefault(e => e.isPrincipal));
        }

        private async Task GravarRegistroAsync()
        {
            try
            {
                // Needed because F3 calls this method directly, whatever the button's state.
                if (!btnGravar.IsEnabled)
                    return;

                // Snapshot of the grid rows, used for checks and for saving the addresses.
                List<Endereco> ListaEnderecos = dgEnderecos.Items.Cast<Endereco>().ToList();

                if (string.IsNullOrWhiteSpace(txtNomeEntidade.Text))
                {
                    Auxiliar.ExibirMensagem("Nome do cliente é obrigatório.", Title);
                    return;
                }

                // A principal address is required unless it is a counter pickup or the abatimento
                // setting is on.
                if (!Auxiliar.IsBool(chkRetiradaEstabelecimento.IsChecked.ToString()) && !Configuracao.isUtilizarAbatimentoDelivery)
                    if (ListaEnderecos.Where(e => e.isPrincipal).ToList().Count == 0)
                    {
                        Auxiliar.ExibirMensagem("É obrigatório informar o endereço de entrega principal.", Title);
                        return;
                    }

                // Keeps only the first line when the name box holds several lines.
                if (txtNomeEntidade.Text.Contains('\n'))
                {
                    txtNomeEntidade.Text = txtNomeEntidade.Text.Split('\n')[0];
                }

                Cliente.NomeEntidade = txtNomeEntidade.Text;
                Cliente.CodigoEntidade = Auxiliar.IsInt(txtRegistroEntidade.Text);
                Cliente.Telefone = "";
                Cliente.Celular = txtCelular.Text;

                // A customer stored as Ambos is saved as Cliente.
                if (this.Cliente.TipoEntidade == Entidade.Tipo.Ambos)
                    this.Cliente.TipoEntidade = Entidade.Tipo.Cliente;

                // Replaces the Pedido passed in, so the payment, fee and address fields are filled
                // again below.
                Delivery = new Pedido()
                {
                    DataHoraPedido = DateTime.Now,
                    isRetiradaEstabelecimento = Auxiliar.IsBool(chkRetiradaEstabelecimento.IsChecked.ToString()),
                    Usuario = Parametros.Usuario
                };

                // Se delivery for normal, gravar entidade.
                if (!Delivery.isRetiradaEstabelecimento || Configuracao.isUtilizarAbatimentoDelivery)
                {
                    // Se clicou em gravar, gravar entidade e seus endereços.
                    if (EntidadesDAO.Gravar(Cliente))
                    {
                        // Se for uma entidade nova, recupera o ultimo ID inserido no banco.
                        if (Cliente.CodigoEntidade == 0)
                            Cliente.CodigoEntidade = Connection.RecuperarAutoIncrement();

                        Delivery.Entidade = Cliente;

                        if (ListaEnderecos.Count > 0)
                        {
                            foreach (Endereco endereco in ListaEnderecos)
                            {
                                // Each address is linked to the saved customer's code; new
                                // addresses then take the last auto-increment value as their own
                                // code.
                                endereco.Entidade.CodigoEntidade = Cliente.CodigoEntidade;

                                EnderecosDAO.Gravar(endereco);

                                if (endereco.CodigoEndereco == 0)
                                    endereco.CodigoEndereco = Connection.RecuperarAutoIncrement();
                            }

                            List<Endereco> enderecoPrincipal = ListaEnderecos.Where(e => e.isPrincipal).ToList();

                            // The order gets an address only when exactly one row is principal.
                            if (enderecoPrincipal.Count == 1)
                                Delivery.Endereco = Cliente.Endereco = enderecoPrincipal[0];

                            // Stores the principal address on the customer record.
                            EntidadesDAO.DefinirEnderecoPrincipalEntidade(Cliente);

                            // Fee is 0 when charging is off or for pickup, otherwise it is parsed
                            // from the fee text; it is set only when the customer has addresses.
                            Delivery.TaxaEntrega = !chkCobrarTaxaDelivery.IsChecked.GetValueOrDefault() || Delivery.isRetiradaEstabelecimento ? 0 : txtTaxaDelivery.Text.ToDecimal();
                        }
                        else if (!Delivery.isRetiradaEstabelecimento && !Configuracao.isUtilizarAbatimentoDelivery && ListaEnderecos.Count == 0)
                        {
                            Auxiliar.ExibirMensagem("O endereço de entrega não foi selecionado.", Title);
                            return;
                        }
                    }

                    // Gravar Recebimento do Pedido Delivery
                    Delivery.FormaPagamento.CodigoFormaPagamento = Auxiliar.IsInt(txtRegistroFormaPagamento.Text);
                    // Payment and operator codes come from the hidden code boxes kept up to date
                    // by the combo handlers.
                    Delivery.FormaPagamento.BandeiraNF = Bandeira ?? string.Empty;
                    Delivery.FormaPagamento.CnpjCredenciadora = Credenciadora?.Cnpj ?? string.Empty;
                    Delivery.Operadora.CodigoOperadora = Auxiliar.IsInt(txtRegistroOperadora.Text);
                    // ValorTroco is parsed from the displayed change text, while Troco holds the
                    // amount the customer hands over.
                    Delivery.ValorTroco = Auxiliar.IsDecimal(txtValorTroco.Text);
                    Delivery.Troco = ValorParaTroco;

                    // Delivery time is stored only when the user picked one.
                    if (dtDataHoraEntrega.SelectedDateTime.HasValue)
                    {
                        Delivery.DataHoraEntrega = dtDataHoraEntrega.SelectedDateTime;
                    }

                    // Saved to the deliveries table, which is passed by name.
                    PedidosDAO.Gravar(PedidosDAO.NomeTabelaDeliverys, Delivery);
                }
                else
                {
                    // Counter pickup without abatimento saves no customer: it moves
                    // FrenteCaixaWindow to its comandas tab, opens a comanda under the typed name
                    // and copies its order code; if FrenteCaixaWindow is not open, nothing is
                    // saved.
                    if (Auxiliar.IsAbertoWindow<FrenteCaixaWindow>())
                    {
                        Functions.Functions.ObterWindow<FrenteCaixaWindow>().tabControl.SelectedIndex = Functions.Functions.ObterWindow<FrenteCaixaWindow>().tabControl.Items.IndexOf(Functions.Functions.ObterWindow<FrenteCaixaWindow>().tabComandas);
                        await Functions.Functions.ObterWindow<FrenteCaixaWindow>().NovaComandaAsync(false, txtNomeEntidade.Text, true);
                        Delivery.CodigoPedido = Functions.Functions.ObterWindow<FrenteCaixaWindow>().Comanda.CodigoPedido;
                    }
                }

                // Gives the built order to the open PedidoWindow.
                if (Auxiliar.IsAbertoWindow<PedidoWindow>())
                {
                    Functions.Functions.ObterWindow<PedidoWindow>().Delivery = Delivery;
                }

                // Setting DialogResult closes the modal window and reports success to the caller.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }
        /// <summary>
        /// Reloads the customer from the code box; the phone number and address grid are filled
        /// only when a stored customer with a nonzero code comes back.
        /// </summary>
        private void ExibirCliente()
        {
            Cliente = EntidadesDAO.Recuperar(Auxiliar.IsInt(txtRegistroEntidade.Text));

            if (Cliente is not null && Cliente.CodigoEntidade != 0)
            {
                txtCelular.Text = Cliente.Celular;
                dgEnderecos.ItemsSource = EnderecosDAO.ListarPorEntidade(Cliente);
            }
        }

        private void LimparDados()
        {
            // Same guard as saving, since F2 bypasses the button's state.
            if (!btnLimpar.IsEnabled)
                return;

            cboFormaPagamento.SelectedIndex = cboOperadora.SelectedIndex = -1;

            txtRegistroEntidade.Text = txtNomeEntidade.Text = txtCelular.Text = txtTaxaDelivery.Text = string.Empty;
            dgEnderecos.ItemsSource = null;
            // If the box was checked, unchecking it raises the Unchecked handler, which resets the
            // fee and total.
            chkCobrarTaxaDelivery.IsChecked = false;
            txtNomeEntidade.Focus();
            // Moves focus to the first control in tab order.
            this.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        }

        /// <summary>
        /// Needs a name; a customer without a code is saved first, so the new address can link to a
        /// stored entity.
        /// </summary>
        private void NovoEndereco()
        {
            if (string.IsNullOrWhiteSpace(txtNomeEntidade.Text))
                return;

            if (Auxiliar.IsAbertoWindow<EnderecoWindow>())
            {
                Functions.Functions.ObterWindow<EnderecoWindow>().Close();
            }

            PermissaoMenu p = new PermissaoMenu();

            p.isVisualizar = p.isAlterar = p.isExcluir = true;

            if (Auxiliar.IsInt(txtRegistroEntidade.Text) > 0)
            {
                Cliente = EntidadesDAO.Recuperar(Auxiliar.IsInt(txtRegistroEntidade.Text));
            }
            else
            {
                SalvarCliente();
            }

            Window window = new EnderecoWindow(p, Cliente, new Endereco());

            window.ShowDialog();

            // Only a confirmed address dialog turns fee charging on and recomputes the fee.
            if (window.DialogResult.GetValueOrDefault())
            {
                chkCobrarTaxaDelivery.IsEnabled = true;
                chkCobrarTaxaDelivery.IsChecked = true;
                AdicionarTaxaEntrega();
            }
        }

        /// <summary>
        /// Uses the grid's principal row, looks up its neighbourhood by name and city code, and
        /// asks before keeping a neighbourhood missing from the list.
        /// </summary>
        private void AdicionarTaxaEntrega()
        {
            // Verifica se existe alguma entrada no datagrid
            if (dgEnderecos.Items?.Count > 0)
            {
                chkCobrarTaxaDelivery.IsEnabled = true;

                // Busca o endereço principal da entidade selecionada.
                Endereco endereco = dgEnderecos.Items.Cast<Endereco>().FirstOrDefault(ed => ed.isPrincipal);

                if (endereco is null) return;

                Bairro bairro = BairrosDAO.RecuperarPorNome(endereco.Bairro, endereco.Cidade.CodigoCidade);

                if (string.IsNullOrEmpty(bairro.NomeBairro))
                {
                    // Answering No leaves the fee and totals as they were.
                    if (!Auxiliar.ExibirMensagem("Bairro do endereço selecionado não consta na Lista de bairros, deseja manter?", "Bairro Inválido", MessageBoxTipo.YesNo, MessageBoxImagem.Atencao))
                        return;
                }

                // The result is always the neighbourhood's own fee: e.g. global 5 and
                // neighbourhood 8 gives 8, and equal values give the same number, so a
                // neighbourhood fee of 0 means free delivery.
                decimal x = Configuracao.TaxaEntregaDelivery != bairro.ValorTaxaEntregaDelivery ? bairro.ValorTaxaEntregaDelivery : Configuracao.TaxaEntregaDelivery;

                txtTaxaDelivery.Text = x == 0 ? "GRÁTIS" : x.ToString("C2");

                // Example: products 42.00 plus fee 6.00 shows a total of 48.00.
                ValorAtualizado = _valorDelivery + x;
                txtTotalDelivery.Text = ValorAtualizado.ToString("C2");

                txtTotalItens.Text = _valorDelivery.ToString("C2");

                // If the box was unchecked, checking it raises the Checked handler, so the
                // calculation runs again.
                chkCobrarTaxaDelivery.IsChecked = x > 0;
                return;
            }

            // An empty grid has no fee to charge.
            chkCobrarTaxaDelivery.IsEnabled = false;
        }

        /// <summary>
        /// Overload for a known row: it acts only when the row is principal, also stores the fee on
        /// Delivery, and does not ask about unknown neighbourhoods.
        /// </summary>
        private void AdicionarTaxaEntrega(Endereco endereco)
        {
            if (this.dgEnderecos.Items is null || endereco?.isPrincipal != true)
            {
                this.chkCobrarTaxaDelivery.IsEnabled = false;
                return;
            }

            this.chkCobrarTaxaDelivery.IsEnabled = true;
            Bairro bairro = BairrosDAO.RecuperarPorNome(endereco.Bairro, endereco.Cidade.CodigoCidade);

            Delivery.TaxaEntrega = Configuracao.TaxaEntregaDelivery != bairro.ValorTaxaEntregaDelivery ? bairro.ValorTaxaEntregaDelivery : Configuracao.TaxaEntregaDelivery;

            this.txtTaxaDelivery.Text = Delivery.TaxaEntrega == 0 ? "GRÁTIS" : Delivery.TaxaEntrega.ToString("C2");

            this.ValorAtualizado = this._valorDelivery + Delivery.TaxaEntrega;
            this.txtTotalDelivery.Text = this.ValorAtualizado.ToString("C2");

            this.txtTotalItens.Text = this._valorDelivery.ToString("C2");

            this.chkCobrarTaxaDelivery.IsChecked = Delivery.TaxaEntrega > 0;
        }

        /// <summary>
        /// Fixed brand menu; the result holds whether the user confirmed and the chosen key.
        /// </summary>
        private Tuple<bool, int> OpcoesBandeira()
        {
            Dictionary<int, string> bandeiras = new Dictionary<int, string>()
            {
                { 1, "Visa" },
                { 2, "Mastercard" },
                { 3, "American Express" },
                { 4, "Sorocred" },
                { 99, "Outros" }
            };

            return Functions.Functions.ExibirOpcoes("SELECIONE A OPERADORA", bandeiras);
        }

        /// <summary>
        /// Menu of registered card machines, keyed by their code and labelled by company name.
        /// </summary>
        private Tuple<bool, int> OpcoesCredenciadoras()
        {
            Dictionary<int, string> bandeiras = new Dictionary<int, string>();
            List<Credenciadora> credenciadoras = CredenciadorasDAO.Listar();
            foreach (Credenciadora c in credenciadoras)
            {
                bandeiras.Add(c.CodigoCredenciadora, c.NomeEmpresa);
            }

            return Functions.Functions.ExibirOpcoes("SELECIONE A MÁQUINA DO CARTÃO", bandeiras);
        }

        private void IncluirCredenciadora(int codigoPagamento)
        {
            // Looks up the full payment form to read its NF payment type.
            FormaPagamento pagamento = FormasPagamentoDAO.Listar(true).FirstOrDefault(f => f.CodigoFormaPagamento == codigoPagamento);

            if (Configuracao.useNT2015_2)
            {
                // A brand and machine are asked for only under the useNT2015_2 setting and when
                // the NF type is "03" or "04".
                if (pagamento?.TipoFormaPagamentoNF == "03" || pagamento?.TipoFormaPagamentoNF == "04")
                {
                    Tuple<bool, int> resposta = OpcoesBandeira();

                    if (!resposta.Item1) return;

                    List<Credenciadora> credenciadoras = CredenciadorasDAO.Listar();

                    // With more than one machine the user chooses; otherwise the only one is
                    // taken, or null when none exist, which leads to the message below.
                    if (credenciadoras.Count > 1)
                    {
                        Tuple<bool, int> resultado = OpcoesCredenciadoras();

                        if (!resultado.Item1) return;

                        Credenciadora = CredenciadorasDAO.Recuperar(resultado.Item2);
                    }
                    else
                    {
                        Credenciadora = credenciadoras.FirstOrDefault();
                    }

                    if (Credenciadora is null || Credenciadora.CodigoCredenciadora.Equals(0))
                    {
                        Auxiliar.ExibirMensagem("Nenhuma Máquina de cartão cadastrada.", Title);
                        return;
                    }

                    // Brand keys below 9 are zero-padded: 1 becomes "01" and 99 stays "99".
                    // Bandeira is set only after a valid machine is found.
                    Bandeira = resposta.Item2 < 9 ? resposta.Item2.ToString().PadLeft(2, '0') : resposta.Item2.ToString();
                }
            }
        }

        /// <summary>
        /// A manually typed fee changes only the displayed total; ValorAtualizado and
        /// Delivery.TaxaEntrega stay as they were, and saving reads the fee from this text.
        /// </summary>
        private void txtTaxaDelivery_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is not TextBox t) return;

            decimal x = t.Text.ToDecimal();

            txtTotalDelivery.Text = Formatacao.FormatarMoeda(_valorDelivery + x);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            PesquisarCliente();
        }
        /// <summary>
        /// Modal search over the cached list; on confirm it fills the fields, loads the customer
        /// and addresses, and applies the principal address's fee.
        /// </summary>
        private void PesquisarCliente()
        {
            PesquisaWindow p = new PesquisaWindow(typeof(EntidadeMin), "Clientes", Clientes, false);
            p.ShowDialog();

            if (p.DialogResult.GetValueOrDefault())
            {
                EntidadeMin item = p.ItemSelecionado as EntidadeMin;

                txtRegistroEntidade.Text = item.CodigoEntidade.ToString();
                txtNomeEntidade.Text = item.NomeEntidade;
                txtRegistroEntidade.Text = item.CodigoEntidade.ToString();
                txtCelular.Text = item.Celular;
                btnNovoEndereco.IsEnabled = true;
                ExibirCliente();

                // Recuperar Endereço principal da entidade selecionada.
                AdicionarTaxaEntrega(dgEnderecos.Items.Cast<Endereco>().FirstOrDefault(x => x.isPrincipal));

                dgEnderecos.Items.Refresh();
            }
        }

        /// <summary>
        /// Typing a number in the name box loads that customer by code; for example "15" loads
        /// entity 15. Any non-blank text enables the new address button.
        /// </summary>
        private void txtNomeEntidade_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is not TextBox t) return;

            if (t.Text.ToInteger() > 0)
            {
                Entidade entidade = EntidadesDAO.Recuperar(t.Text.ToInteger());
                txtNomeEntidade.Text = entidade.NomeEntidade;
                txtRegistroEntidade.Text = entidade.CodigoEntidade.ToString();
                txtCelular.Text = entidade.Celular;
                ExibirCliente();
                AdicionarTaxaEntrega();
            }

            btnNovoEndereco.IsEnabled = !string.IsNullOrWhiteSpace(t.Text);
            txtCelular.Focus();
        }

        public bool IsAtivado
        {
            get { return (bool)GetValue(IsAtivadoProperty); }
            set { SetValue(IsAtivadoProperty, value); }
        }
        /// <summary>
        /// Only saves a new customer that has a name; the code box then holds the new
        /// auto-increment code, so later calls treat the customer as existing.
        /// </summary>
        public void SalvarCliente()
        {
            if (string.IsNullOrWhiteSpace(txtNomeEntidade.Text) || txtRegistroEntidade.Text.ToInteger() > 0) return;

            Cliente.NomeEntidade = txtNomeEntidade.Text;
            Cliente.Celular = txtCelular.Text;

            EntidadesDAO.Gravar(Cliente);

            Cliente.CodigoEntidade = Connection.RecuperarAutoIncrement();

            txtRegistroEntidade.Text = Cliente.CodigoEntidade.ToString();
        }
    }
}
