/*
 * Settles open payable and receivable accounts for a chosen entity, account type and period, and
 * prints account history reports. ListarRegistros fills the grid with AcertoConta rows grouped by
 * entity name. The user sets each row's ValorMovimento through the row checkbox, the movement text
 * box or a lump-sum split; after every such edit ZerarValores clears the discount and surcharge
 * fields and CalcularValorMarcado totals the grid again. The four Calcular methods keep each
 * percent field consistent with its amount field, measured against txtValorSelecionado.
 * BaixarRegistrosAsync writes one document per marked row, spreads the discount and surcharge in
 * proportion to each amount, may post cash movements for rows that cannot be edited, offers a
 * receipt and reloads the grid, while the report methods split ContasDAO.ListarHistorico rows into
 * open-balance and settled lists for one entity or for all entities grouped.
 */
using MahApps.Metro.IconPacks;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Estoque;
using Advanced.Domain.Entities.Financeiro;
using static Advanced.Domain.Entities.Financeiro.Caixa;
using static Advanced.Domain.Entities.Financeiro.Conta;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Financeiro;
using Advanced.Reporting;
using Advanced.View.Estoque;
using Advanced.View.Vendas;
using MahApps.Metro.Controls;

namespace Advanced.View.Financeiro
{
    /// <summary>
    /// Interaction logic for AcertoContasWindow.xaml
    /// </summary>
    public partial class AcertoContasWindow : MetroWindow
    {
        #region Variaveis
        /// <summary>
        /// Static, so the query runs once when the type is first used and the list is shared by
        /// every instance of the window without being reloaded; cboEntidade_LostFocus and
        /// cboEntidade_TextChanged query EntidadesDAO again instead of reading this list.
        /// </summary>
        private static List<EntidadeMin> Entidades { get; } = EntidadesDAO.ListarMin(0).OrderBy(x => x.CodigoEntidade).ToList();
        /// <summary>
        /// Set by the entity combo box handlers and read by ListarRegistros, which treats a null
        /// value as entity code 0.
        /// </summary>
        private EntidadeMin EntidadeSelecionada { get; set; }
        /// <summary>
        /// PeriodoInicial and PeriodoFinal are filled by ListarRegistros from the date pickers and
        /// reused by the report methods, so a report uses the period of the last search, not
        /// whatever the pickers show at print time.
        /// </summary>
        public DateTime? PeriodoInicial { get; set; }
        public DateTime? PeriodoFinal { get; set; }
        /// <summary>
        /// Overwritten in the constructor with the permission passed in.
        /// </summary>
        private PermissaoMenu Permissao { get; set; } = new();
        private bool flag;
        private bool firstTime = true;
        /// <summary>
        /// Loaded at construction with zero and DateTime.MinValue arguments; ListarRegistros
        /// replaces it with the filtered result, and only that result is bound to the grid.
        /// </summary>
        private List<AcertoConta> Contas { get; set; } = ContasDAO.ListarContasAcerto(0, 0, DateTime.MinValue, DateTime.MinValue, false, 0);
        #endregion
        //*** EVENTOS ***//
        #region Eventos do formulario
        /// <summary>
        /// Construtor do componente
        /// </summary>
        public AcertoContasWindow(PermissaoMenu permissao)
        {
            InitializeComponent();

            // A null argument falls back to a default PermissaoMenu, so VerificarPermissoesUsuario
            // and btnFavoritar_Click always have an object to read and change.
            Permissao = permissao ?? new PermissaoMenu();

            // Payment methods flagged isConvenio are left out of the list; the chosen item's code
            // is copied to txtRegistroFormaPagamento by the selection handler and read from there
            // during settlement.
            cboFormaPagamento.ItemsSource = FormasPagamentoDAO.Listar(true).Where(x => !x.isConvenio);
            cboEntidade.ItemsSource = Entidades;
        }
        /// <summary>
        /// Inicia as configurações e informações padrão
        /// </summary>
        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Dims an open FrenteCaixaWindow while this window is in use.
            if (Auxiliar.IsAbertoWindow<FrenteCaixaWindow>())
                Functions.Functions.ObterWindow<FrenteCaixaWindow>().Opacity = 0.5;

            VerificarPermissoesUsuario();

            cboEntidade.Focus();
        }

        /// <summary>
        /// Baixa as contas selecionadas
        /// </summary>
        private async void btnBaixar_Click(object sender, RoutedEventArgs e) => await BaixarRegistrosAsync();
        /// <summary>
        /// Fecha a janela atual
        /// </summary>
        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();
        /// <summary>
        /// Atualiza o valor do pagamento
        /// </summary>
        private void txtValorMovimento_LostFocus(object sender, RoutedEventArgs e)
        {
            // The edited row is taken from the grid's SelectedItem; with no AcertoConta selected
            // nothing is recalculated.
            if (dgAcertoContas.SelectedItem is not AcertoConta conta)
                return;

            // Caps the amount at the account value, so typing 150 on an account of 100 stores 100
            // and leaves ValorRestante at 0.
            if (conta.ValorMovimento > conta.Valor)
                conta.ValorMovimento = conta.Valor;

            conta.ValorRestante = conta.Valor - conta.ValorMovimento;

            // Refresh makes the grid show the new values; ZerarValores then clears any discount or
            // surcharge already typed, since they were worked out on the previous selected total,
            // before CalcularValorMarcado sums the grid again.
            dgAcertoContas.Items.Refresh();
            ZerarValores();
            CalcularValorMarcado();
        }
        /// <summary>
        /// Fecha ao pressionar Esc e salva ao pressionar F3
        /// </summary>
        private async void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the window and F3 runs the same settlement as btnBaixar.
            if (e.Key.Equals(Key.Escape))
                Close();
            else if (e.Key.Equals(Key.F3))
                await BaixarRegistrosAsync();
        }
        /// <summary>
        /// Adiciona ou remove o item dos favoritos
        /// </summary>
        private void btnFavoritar_Click(object sender, RoutedEventArgs e)
        {
            // The star colour shows the favorite state: white means not a favorite and yellow
            // means a favorite, the same colour VerificarPermissoesUsuario sets on load.
            if (iconFavoritar.Foreground.ToString().Equals("#FFFFFFFF"))
                iconFavoritar.Foreground = Functions.Functions.DefinirHexColor("#FFFFFF00");
            else
                iconFavoritar.Foreground = Functions.Functions.DefinirHexColor("#FFFFFFFF");

            // The flag is flipped on its own, not read from the colour, so colour and flag stay in
            // step because both start from the state set in VerificarPermissoesUsuario.
            Permissao.isFavorito = !Permissao.isFavorito;

            PermissoesMenuDAO.GravarFavorito(Permissao);

            // After saving, the main window rebuilds its menu so the favorite change shows there
            // without reopening it.
            if (Auxiliar.IsAbertoWindow<MainWindow>())
                Functions.Functions.ObterWindow<MainWindow>().CarregarMenu();
        }
        /// <summary>
        /// Opera a aplicação os descontos através do valor real ou porcentagem
        /// </summary>
        private void Valor_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // One handler serves the four discount and surcharge boxes; the box is found
                // through e.Source and told apart by its Name.
                if (e.Source is not TextBox control)
                    return;

                // With a selected value of zero all four fields go back to zero; this early return
                // also keeps the divisions by the selected value in CalcularLiquidoDescontoReal
                // and CalcularLiquidoAcrescimoReal from running with zero.
                if (Auxiliar.IsDecimal(txtValorSelecionado.Text).Equals(0))
                {
                    txtDescontoPorcento.Text = "0,00";
                    txtDescontoReal.Text = "0,00";
                    txtAcrescimoPorcento.Text = "0,00";
                    txtAcrescimoReal.Text = "0,00";
                    return;
                }

                switch (control.Name)
                {
                    case nameof(txtDescontoPorcento):
                        // A percent discount must lie between 0 and 100; a rejected value is reset
                        // to 0 and the percent is then rebuilt from the amount field. For example,
                        // with 200 selected and 20 in the amount field, typing 150 shows the error
                        // and the percent becomes 20 × 100 / 200 = 10.
                        if (Auxiliar.IsDecimal(txtDescontoPorcento.Text) < 0 || Auxiliar.IsDecimal(txtDescontoPorcento.Text) > 100)
                        {
                            Auxiliar.ExibirMensagem("Não é possível aplicar desconto com porcentagem negativa ou acima de 100%.", Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
                            txtDescontoPorcento.Text = "0,00";
                            CalcularLiquidoDescontoReal();
                        }
                        else
                            CalcularLiquidoDescontoPorcento();

                        break;
                    case nameof(txtDescontoReal):
                        // An amount discount must lie between 0 and the selected value; a rejected
                        // amount is reset to 0 and rebuilt from the percent field through
                        // CalcularLiquidoDescontoPorcento.
                        if (Auxiliar.IsDecimal(txtDescontoReal.Text) < 0 || Auxiliar.IsDecimal(txtDescontoReal.Text) > Auxiliar.IsDecimal(txtValorSelecionado.Text))
                        {
                            Auxiliar.ExibirMensagem("Não é possível aplicar desconto com valor negativo ou maior que o valor selecionado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
                            txtDescontoReal.Text = "0,00";
                            CalcularLiquidoDescontoPorcento();
                        }
                        else
                            CalcularLiquidoDescontoReal();

                        break;
                    case nameof(txtAcrescimoPorcento):
                        // Surcharges only have a lower limit of zero; as with discounts, a
                        // rejected field is rebuilt from its partner field.
                        if (Auxiliar.IsDecimal(txtAcrescimoPorcento.Text) < 0)
                        {
                            Auxiliar.ExibirMensagem("Não é possível aplicar acréscimo com porcentagem negativa.", Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
                            txtAcrescimoPorcento.Text = "0,00";
                            CalcularLiquidoAcrescimoReal();
                        }
                        else
                            CalcularLiquidoAcrescimoPorcento();

                        break;
                    case nameof(txtAcrescimoReal):
                        if (Auxiliar.IsDecimal(txtAcrescimoReal.Text) < 0)
                        {
                            Auxiliar.ExibirMensagem("Não é possível aplicar acréscimo com valor negativo.", Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
                            txtAcrescimoReal.Text = "0,00";
                            CalcularLiquidoAcrescimoPorcento();
                        }
                        else
                            CalcularLiquidoAcrescimoReal();

                        break;
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
        }
        /// <summary>
        /// Aplica o valor do codigo após a seleção do item na lista
        /// </summary>
        private void cboFormaPagamento_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting to "0" first means a cleared selection leaves code 0, which
            // BaixarRegistrosAsync reads as no payment method chosen.
            txtRegistroFormaPagamento.Text = "0";

            if (cboFormaPagamento.SelectedValue is not FormaPagamentoMin cliente)
                return;

            txtRegistroFormaPagamento.Text = cliente.CodigoFormaPagamento.ToString();
        }
        /// <summary>
        /// Verifica se foi digitado algo e aplica apenas se houver registro no banco
        /// </summary>
        private void cboFormaPagamento_LostFocus(object sender, RoutedEventArgs e)
        {
            // Lets the user type a payment method code into the combo box; text whose IsInt result
            // is 0 leaves the current selection as it is.
            var codigo = Auxiliar.IsInt(cboFormaPagamento.Text);

            if (!codigo.Equals(0))
            {
                var itemSource = ((List<FormaPagamentoMin>)cboFormaPagamento.Items.Cast<FormaPagamentoMin>().ToList());
                // FindIndex returns -1 when no item has the code, which deselects the box and lets
                // the check below clear it; typing a code that is not in the list clears both the
                // text and the code field.
                cboFormaPagamento.SelectedIndex = itemSource.FindIndex(i => i.CodigoFormaPagamento.Equals(codigo));
            }

            if (cboFormaPagamento.SelectedIndex.Equals(-1))
                cboFormaPagamento.Text = txtRegistroFormaPagamento.Text = String.Empty;
        }

        /// <summary>
        /// Dialogs opened from the grid dim this window to 0.5; regaining activation brings it back
        /// to full opacity, and this is the only restore for btnVisualizarSaida_Click.
        /// </summary>
        private void MetroWindow_Activated(object sender, EventArgs e) => Opacity = 1.0;

        private void btnVisualizarSaida_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgAcertoContas.SelectedItem is not AcertoConta conta)
                    return;

                // A RegistroSaida of zero opens nothing and leaves the opacity alone.
                if (conta.RegistroSaida.Equals(0))
                    return;

                Opacity = 0.5;

                // Any SaidaWindow already open is closed first, so only the one for this row is
                // shown.
                if (Auxiliar.IsAbertoWindow<SaidaWindow>())
                    Functions.Functions.ObterWindow<SaidaWindow>().Close();

                // The sale window gets the permissions of the "Histórico de Vendas" menu entry, or
                // a default PermissaoMenu when the user's list has no such entry.
                var permissao = Parametros.PermissoesMenu.FirstOrDefault(p => p.NomeMenu.Equals("Histórico de Vendas"));

                permissao ??= new PermissaoMenu();
                new SaidaWindow(permissao, new Saida { CodigoSaida = conta.RegistroSaida }).ShowDialog();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
        }

        private void btnVisualizarConta_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgAcertoContas.SelectedItem is not AcertoConta conta)
                    return;

                Opacity = 0.5;

                if (Auxiliar.IsAbertoWindow<ContaWindow>())
                    Application.Current.Windows.OfType<ContaWindow>().FirstOrDefault()?.Close();

                // TipoConta 1 takes the "Contas a Receber" permissions and any other value takes
                // "Contas a Pagar".
                var permissao = Parametros.PermissoesMenu.FirstOrDefault(p => p.NomeMenu.Equals(conta.TipoConta.Equals(1) ? "Contas a Receber" : "Contas a Pagar"));

                permissao ??= new PermissaoMenu();
                // The account is reloaded by code, and the loaded record's TipoConta, not the
                // row's, is passed to ContaWindow.
                var registro = ContasDAO.Recuperar(conta.CodigoConta);

                new ContaWindow(permissao, registro.TipoConta, registro).ShowDialog();

                // Opacity is restored here as soon as the modal dialog returns, as well as through
                // MetroWindow_Activated.
                Opacity = 1.0;
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
        }

        private void cboEntidade_LostFocus(object sender, RoutedEventArgs e)
        {
            var box = (ComboBox)sender;

            // An emptied box clears the code field but leaves EntidadeSelecionada as it was.
            if (string.IsNullOrEmpty(box.Text))
            {
                txtRegistroEntidade.Text = string.Empty;
                return;
            }

            // With no selected item and text whose IsInt result is 0, nothing changes.
            if (box.SelectedValue is null && Auxiliar.IsInt(box.Text) is 0)
                return;

            var codigo = Auxiliar.IsInt(box.Text);

            if (codigo > 0)
            {
                // The list is queried again because cboEntidade_TextChanged may have narrowed
                // ItemsSource to names starting with the typed text; the full list is put back
                // only when the counts differ.
                var source = EntidadesDAO.ListarMin(0);

                if (box.Items.Count != source.Count)
                    box.ItemsSource = source;

                // SingleOrDefault yields null when no entity has the code; ListarRegistros then
                // treats the null EntidadeSelecionada as code 0, while the code field keeps the
                // typed number.
                EntidadeSelecionada = source.SingleOrDefault(ent => ent.CodigoEntidade == codigo);

                box.SelectedValue = EntidadeSelecionada;
                txtRegistroEntidade.Text = codigo.ToString();
            }
            else
            {
                cboEntidade.Text = txtRegistroEntidade.Text = string.Empty;
                EntidadeSelecionada = new EntidadeMin { CodigoEntidade = 0 };
            }
        }

        private void cboEntidade_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var box = (ComboBox)sender;

            // A null SelectedValue changes nothing, so the previous EntidadeSelecionada and code
            // field stay as they were.
            if (box.SelectedValue is null)
                return;

            // The code field is set to "0" before the type check, so a selected value that is not
            // an EntidadeMin leaves code 0 together with an entity of code 0.
            txtRegistroEntidade.Text = "0";

            if (box.SelectedValue is EntidadeMin ent)
            {
                txtRegistroEntidade.Text = ent.CodigoEntidade.ToString();
                EntidadeSelecionada = ent;
            }
            else
            {
                EntidadeSelecionada = new EntidadeMin { CodigoEntidade = 0 };
            }
        }

        private void btnPesquisar_Click(object sender, RoutedEventArgs e)
        {
            // The loading indicator wraps the search, which runs on the UI thread.
            Auxiliar.IniciarLoading("Pesquisando registros...");

            ListarRegistros();

            Auxiliar.FinalizarLoading();
        }

        private async void btnImprimirItem_Click(object sender, RoutedEventArgs e) => await ImprimirRelatorioAsync();
        private void btnInformarPagamento_Click(object sender, RoutedEventArgs e)
        {
            if (dgAcertoContas.Items is null)
                return;

            if (dgAcertoContas.Items.Count.Equals(0))
                return;

            // The lump-sum split is refused when the entity code field reads as 0.
            if (Auxiliar.IsInt(txtRegistroEntidade.Text).Equals(0))
            {
                Auxiliar.ExibirMensagem("Uma entidade precisa ser informada para utilizar a funcionalidade de valor para pagamentos.", Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
                return;
            }

            // This local flag hides the field of the same name and only reports whether the input
            // dialog was confirmed.
            var (flag, values) = Functions.Functions.ExibirInput("Digite o valor para pagamento", "Valor total para pagamento");

            if (flag)
            {
                if (values.Trim().Equals(string.Empty))
                    return;

                var valor = Auxiliar.IsDecimal(values);

                // The amount is spent on rows in the grid's item order, and each row takes its
                // full value until the remainder runs out; later rows are set to 0, which drops
                // any earlier marks. For example, 150 over rows of 100, 80 and 30 gives movements
                // of 100, 50 and 0 with remainders of 0, 30 and 30.
                foreach (var conta in dgAcertoContas.Items.Cast<AcertoConta>().ToList())
                {
                    // An amount equal to the row value goes to the else branch and gives the same
                    // result: full payment and a remainder of 0.
                    if (valor > conta.Valor)
                    {
                        conta.ValorMovimento = conta.Valor;
                        conta.ValorRestante = 0;
                        valor -= conta.Valor;
                    }
                    else
                    {
                        conta.ValorMovimento = valor;
                        conta.ValorRestante = conta.Valor - conta.ValorMovimento;
                        valor = 0;
                    }
                }

                // Same sequence as after a typed movement: redraw the grid, clear discount and
                // surcharge, then total again.
                dgAcertoContas.Items.Refresh();
                ZerarValores();
                CalcularValorMarcado();
            }
        }

        #endregion
        //*** METODOS ***//
        #region Metodos
        /// <summary>
        /// Verifica se é necessário alterar a cor do botão de favorito e habilita ou desabilita comandos
        /// </summary>
        private void VerificarPermissoesUsuario()
        {
            if (Permissao.isFavorito)
                iconFavoritar.Foreground = Functions.Functions.DefinirHexColor("#FFFFFF00");

            // Settlement through the button needs the alter permission.
            if (!Permissao.isAlterar)
                btnBaixar.IsEnabled = false;
        }
        #endregion
        /// <summary>
        /// Calcula o valor da(s) conta(s) marcada(s)
        /// </summary>
        private void CalcularValorMarcado()
        {
            // Sums ValorMovimento over every grid row; unmarked rows hold 0 and add nothing, so no
            // separate checked flag is read.
            var total = dgAcertoContas.Items.Cast<AcertoConta>().ToList().Sum(v => v.ValorMovimento);

            txtValorSelecionado.Text = total.ToString("N");

            var descontoReal = Auxiliar.IsDecimal(txtDescontoReal.Text);
            var acrescimoReal = Auxiliar.IsDecimal(txtAcrescimoReal.Text);
            // Net value is selected + surcharge − discount; for example 300 + 15 − 30 = 285.
            var liquido = total + acrescimoReal - descontoReal;

            txtValorLiquido.Text = liquido.ToString("N");
        }
        /// <summary>
        /// Zera os valores informados na tela
        /// </summary>
        private void ZerarValores() => txtValorLiquido.Text = txtAcrescimoPorcento.Text = txtDescontoPorcento.Text = txtAcrescimoReal.Text = txtDescontoReal.Text = txtValorSelecionado.Text = "0,00";
        /// <summary>
        /// Aplica o desconto no valor passado em porcentagem sobre o valor original
        /// </summary>
        private void CalcularLiquidoDescontoPorcento()
        {
            // The typed text is first rewritten with the N format, so "5" is shown as a
            // two-decimal number before it is read back.
            txtDescontoPorcento.Text = $"{Auxiliar.IsDecimal(txtDescontoPorcento.Text):N}";
            var desconto = Auxiliar.IsDecimal(txtDescontoPorcento.Text);

            // Percent to amount: 10 percent of 250 gives an amount of 25, and a percent outside
            // the range above 0 up to 100 sets the amount to 0.
            if (desconto > 0 && desconto <= 100)
            {
                var valor = Auxiliar.IsDecimal(txtValorSelecionado.Text);
                var calculo = valor * (desconto / 100);
                txtDescontoReal.Text = $"{calculo:N}";
            }
            else
                txtDescontoReal.Text = "0,00";

            CalcularValorMarcado();
        }
        /// <summary>
        /// Aplica o desconto no valor passado em reais sobre o valor original
        /// </summary>
        private void CalcularLiquidoDescontoReal()
        {
            txtDescontoReal.Text = $"{Auxiliar.IsDecimal(txtDescontoReal.Text):N}";
            var desconto = Auxiliar.IsDecimal(txtDescontoReal.Text);
            var valor = Auxiliar.IsDecimal(txtValorSelecionado.Text);

            // Amount to percent: a discount of 25 on 250 shows 10 percent, and an amount of 0 or
            // above the selected value sets the percent to 0.
            if (desconto <= valor && desconto > 0)
            {
                var calculo = (desconto * 100) / valor;
                txtDescontoPorcento.Text = $"{calculo:N}";
            }
            else
                txtDescontoPorcento.Text = "0,00";

            CalcularValorMarcado();
        }
        /// <summary>
        /// Aplica o acréscimo no valor passado em porcentagem sobre o valor original
        /// </summary>
        private void CalcularLiquidoAcrescimoPorcento()
        {
            txtAcrescimoPorcento.Text = $"{Auxiliar.IsDecimal(txtAcrescimoPorcento.Text):N}";
            var acrescimo = Auxiliar.IsDecimal(txtAcrescimoPorcento.Text);

            // There is no upper limit: 5 percent of 300 gives a surcharge of 15.
            if (acrescimo > 0)
            {
                var valor = Auxiliar.IsDecimal(txtValorSelecionado.Text);
                var calculo = valor * (acrescimo / 100);
                txtAcrescimoReal.Text = $"{calculo:N}";
            }
            else
                txtAcrescimoReal.Text = "0,00";

            CalcularValorMarcado();
        }

        /// <summary>
        /// Aplica o acréscimo no valor passado em reais sobre o valor original
        /// </summary>
        private void CalcularLiquidoAcrescimoReal()
        {
            txtAcrescimoReal.Text = $"{Auxiliar.IsDecimal(txtAcrescimoReal.Text):N}";
            var acrescimo = Auxiliar.IsDecimal(txtAcrescimoReal.Text);
            var valor = Auxiliar.IsDecimal(txtValorSelecionado.Text);

            if (acrescimo > 0)
            {
                // A surcharge of 15 on 300 shows 5 percent; the amount may exceed the selected
                // value and give more than 100 percent.
                var calculo = (acrescimo * 100) / valor;
                txtAcrescimoPorcento.Text = $"{calculo:N}";
            }
            else
                txtAcrescimoPorcento.Text = "0,00";

            CalcularValorMarcado();
        }
        /// <summary>
        /// Realiza a baixa da conta a partir dos valores da DataGrid e se convenio tambem cria movimentacoes de debito
        /// </summary>
        private async System.Threading.Tasks.Task BaixarRegistrosAsync()
        {
            try
            {
                // Rows are read from the grid view, including rows with no amount, and are
                // filtered below.
                var contas = dgAcertoContas.Items.Cast<AcertoConta>().ToList();

                if (contas.Count.Equals(0))
                    return;

                // A payment method code is required before the user is asked to confirm.
                if (Auxiliar.IsInt(txtRegistroFormaPagamento.Text).Equals(0))
                {
                    cboFormaPagamento.Focus();
                    Auxiliar.ExibirMensagem("Forma de pagamento não selecionada.", Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
                    return;
                }

                var contasFiltro = contas.Where(c => c.ValorMovimento > 0).ToList();

                if (contasFiltro.Count.Equals(0))
                {
                    Auxiliar.ExibirMensagem("Nenhuma conta foi selecionada para dar baixa.", Title, MessageBoxTipo.OK, MessageBoxImagem.Erro);
                    return;
                }

                // Confirmation comes after every check and before any write.
                if (!Auxiliar.ExibirMensagem("Confirma baixar as contas selecionadas?", Title, MessageBoxTipo.YesNo))
                    return;

                // True when at least one row to settle has isPodeEditar false; Convert.ToBoolean
                // on a count is true for any count other than zero.
                var convenio = Convert.ToBoolean(contasFiltro.Where(c => !c.isPodeEditar).ToList().Count);
                var movimentacao = false;
                // Open cash history of the user's default cash; a CodigoCaixaHistorico of 0 means
                // none is open, and no cash movements are offered.
                var movimento = CaixasDAO.RecuperarHistoricoCaixaAberto(Parametros.Usuario.CaixaPadrao.CodigoCaixa);

                if (!movimento.CodigoCaixaHistorico.Equals(0) & convenio)
                {
                    if (Auxiliar.ExibirMensagem("Deseja realizar as movimentações no caixa nas contas de convênio?", Title, MessageBoxTipo.YesNo))
                        movimentacao = true;
                }

                // Observations of the settled rows are joined with "; ", so "A" and "B" become "A;
                // B", and the result goes on the receipt.
                var observacao = String.Empty;
                decimal valorTotal, totalDesconto, totalAcrescimo;
                var desconto = Auxiliar.IsDecimal(txtDescontoReal.Text);
                var acrescimo = Auxiliar.IsDecimal(txtAcrescimoReal.Text);
                valorTotal = totalDesconto = totalAcrescimo = default;
                // The discount and surcharge shares are measured against the displayed selected
                // total, read back from its text.
                var totalValor = Auxiliar.IsDecimal(txtValorSelecionado.Text);
                var count = 0;

                foreach (var conta in contasFiltro)
                {
                    if (!conta.Observacao.Equals(String.Empty))
                    {
                        if (!observacao.Equals(String.Empty))
                            observacao += "; ";

                        observacao += conta.Observacao;
                    }

                    var documento = new Documento
                    {
                        Conta = new ContaMin { CodigoConta = conta.CodigoConta },
                        FormaPagamento = new FormaPagamentoMin { CodigoFormaPagamento = Auxiliar.IsInt(txtRegistroFormaPagamento.Text) },
                        DataHoraDocumento = DateTime.Now,
                        Valor = conta.ValorMovimento
                    };

                    // Every row but the last gets discount / selected total × its movement; the
                    // last row gets what is left, so the shares add up to exactly the typed
                    // discount despite rounding. For example, a discount of 10 over movements of
                    // 60 and 40 (total 100) gives 6 and then 10 − 6 = 4.
                    if (!count.Equals(contasFiltro.Count - 1))
                        documento.Desconto = desconto / totalValor * conta.ValorMovimento;
                    else
                        documento.Desconto = desconto - totalDesconto;

                    if (!count.Equals(contasFiltro.Count - 1))
                        documento.Acrescimo = acrescimo / totalValor * conta.ValorMovimento;
                    else
                        documento.Acrescimo = acrescimo - totalAcrescimo;

                    // Running totals of the shares given out; only the last row reads them.
                    totalDesconto += desconto / totalValor * conta.ValorMovimento;
                    totalAcrescimo += acrescimo / totalValor * conta.ValorMovimento;
                    count++;

                    // For rows with isPodeEditar false, once the user has agreed to cash
                    // movements, the document is marked isCobrado false and a movement with
                    // TipoMovimentacao 1 is written before the document, for value − discount +
                    // surcharge; for example 100 − 6 + 0 gives 94.
                    if (movimentacao && !conta.isPodeEditar)
                    {
                        documento.isCobrado = false;
                        CaixasDAO.GravarMovimentacao(new Movimentacao
                        {
                            CaixaHistorico = movimento,
                            TipoMovimentacao = 1,
                            FormaPagamento = documento.FormaPagamento,
                            Valor = documento.Valor - documento.Desconto + documento.Acrescimo,
                            Observacao = $"Pagamento do Convênio {conta.Entidade.NomeEntidade}"
                        }, false);
                    }

                    ContasDocumentosDAO.Gravar(documento);

                    // Net total of all documents written, used as the receipt value.
                    valorTotal += documento.Valor + documento.Acrescimo - documento.Desconto;
                }

                // A receipt is offered only when every settled row has TipoConta 1.
                if (contasFiltro.Where(c => c.TipoConta.Equals(1)).ToList().Count.Equals(contasFiltro.Count))
                {
                    if (Auxiliar.ExibirMensagem("Deseja imprimir o recibo?", Title, MessageBoxTipo.YesNo))
                    {
                        var entidade = new Entidade();
                        // Rows with entity code 0 are left out of the grouping. More than one
                        // entity gives "N/A" as name and address, exactly one loads that entity
                        // with its main address, and none leaves a blank Entidade.
                        var contaAgrupadaPorEntidade = contasFiltro.Where(c => c.Entidade.CodigoEntidade > 0).ToList().GroupBy(c => c.Entidade.CodigoEntidade).ToList();

                        if (contaAgrupadaPorEntidade.Count > 1)
                        {
                            entidade.NomeEntidade = "N/A";
                            entidade.Endereco.NomeEndereco = "N/A";
                        }
                        else if (contaAgrupadaPorEntidade.Count.Equals(1))
                        {
                            entidade = EntidadesDAO.Recuperar(contaAgrupadaPorEntidade.First().Key);
                            entidade.Endereco = EnderecosDAO.RecuperarPrincipalPorEntidade(entidade.CodigoEntidade);

                            if (entidade.Endereco.NomeEndereco.Equals(String.Empty))
                                entidade.Endereco.NomeEndereco = "N/A";
                        }

                        // The receipt is built from a Conta with CodigoConta fixed at 1, the
                        // summed net total and the joined observations.
                        await Functions.Functions.ImprimirReciboContaAsync(new Conta { CodigoConta = 1, Valor = valorTotal, Observacao = observacao }, entidade);
                    }
                }

                // Refreshes an open ControleCaixaWindow, since cash movements may have been
                // written above.
                if (Auxiliar.IsAbertoWindow<ControleCaixaWindow>())
                    Functions.Functions.ObterWindow<ControleCaixaWindow>().ListarMovimentacoesCaixa();

                // Reloads the grid; setting the method index to -1 makes the selection handler set
                // the code field back to "0".
                ListarRegistros();

                cboFormaPagamento.SelectedIndex = -1;
                ZerarValores();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
        }
        /// <summary>
        /// Lista os registros de contas a pagar e receber
        /// </summary>
        private void ListarRegistros()
        {
            // cboTipoEntidade's index is passed as the entity type filter, and 0 is used when the
            // control is null.
            var entTipo = cboTipoEntidade?.SelectedIndex ?? 0;
            var entidadeCodigo = EntidadeSelecionada?.CodigoEntidade ?? 0;

            // Only an explicit check counts; an unchecked or indeterminate box passes false.
            var liquidado = chkSomenteComSaida?.IsChecked == true;

            // The picker dates pass through their text form and Auxiliar.IsDate; the report
            // methods later compare these values with DateTime.MinValue to treat a bound as unset.
            PeriodoInicial = Auxiliar.IsDate(dtpDataInicial.SelectedDate.ToString());
            PeriodoFinal = Auxiliar.IsDate(dtpDataFinal.SelectedDate.ToString());

            ZerarValores();
            Contas = ContasDAO.ListarContasAcerto(cboTipoConta.SelectedIndex, entidadeCodigo, PeriodoInicial.Value, PeriodoFinal.Value, liquidado, entTipo);

            // Sorting by entity name before grouping on Entidade.NomeEntidade puts the groups in
            // alphabetical order.
            var source = new ListCollectionView(Contas.OrderBy(m => m.Entidade.NomeEntidade).ToList());
            source.GroupDescriptions.Add(new PropertyGroupDescription("Entidade.NomeEntidade"));

            dgAcertoContas.ItemsSource = source;
            // These totals cover every loaded account, marked or not: TipoConta 1 feeds "Total à
            // Receber" and 2 feeds "Total à Pagar".
            lblTotalReceber.Content = "Total à Receber: " + Contas.Where(c => c.TipoConta.Equals(1)).Sum(c => c.Valor).ToString("C2");
            lblTotalPagar.Content = "Total à Pagar: " + Contas.Where(c => c.TipoConta.Equals(2)).Sum(c => c.Valor).ToString("C2");
        }

        private async System.Threading.Tasks.Task ImprimirRelatorioAsync()
        {
            Auxiliar.IniciarLoading("Gerando relatório...");

            var tableDetailsConta = new DataTable();
            var tableDetailsBaixa = new DataTable();

            // uint.TryParse leaves 0 when the text does not parse, so an empty or non-numeric code
            // field sends the request to the grouped report.
            uint.TryParse(txtRegistroEntidade.Text, out var codigoEntidade);

            if (codigoEntidade.Equals(0))
            {
                Auxiliar.AtualizarLoading("Agrupando por entidade...");
                await ImprimirAgrupadoPorEntidadeAsync();
                Auxiliar.FinalizarLoading();
                return;
            }

            var contas = FormatHistoricoAcerto(codigoEntidade);

            var tipo = "Histórico Completo";
            // Period label: only a final date gives "Até …", only an initial date gives "Depois de
            // …", both give "De … a …", and neither keeps "Histórico Completo".
            if (PeriodoInicial == DateTime.MinValue && PeriodoFinal != DateTime.MinValue)
                tipo = $"Até {PeriodoFinal:dd-MM-yyyy}";
            else if (PeriodoFinal == DateTime.MinValue && PeriodoInicial != DateTime.MinValue)
                tipo = $"Depois de {PeriodoInicial:dd-MM-yyyy}";
            else if (PeriodoInicial > DateTime.MinValue && PeriodoFinal > DateTime.MinValue)
                tipo = $"De {PeriodoInicial:dd-MM-yyyy} a {PeriodoFinal:dd-MM-yyyy}";

            // An empty history ends with a message, and the loading indicator is closed on this
            // path too.
            if (contas.contasPagar.Count == 0 && contas.contasReceber.Count == 0)
            {
                Auxiliar.ExibirMensagem("Não existe entidade com esse registro.", "entidade nao encontrada");
                Auxiliar.FinalizarLoading();
                return;
            }

            // The entity name is passed to the report as its only parameter.
            var entidade = EntidadesDAO.Recuperar((int)codigoEntidade).NomeEntidade;

            // Columns are added by name with the default string type; Rows.Add below supplies
            // values by position in this same order, so adding or moving a column means changing
            // both places.
            tableDetailsConta.Columns.Add("CodigoConta");
            tableDetailsConta.Columns.Add("CodigoRecibo");
            tableDetailsConta.Columns.Add("DataConta");
            tableDetailsConta.Columns.Add("Valor");
            tableDetailsConta.Columns.Add("TotalRecebido");
            tableDetailsConta.Columns.Add("ValorRecibo");
            tableDetailsConta.Columns.Add("Observacao");
            tableDetailsConta.Columns.Add("Status");
            tableDetailsConta.Columns.Add("DataHoraRecibo");
            tableDetailsConta.Columns.Add("ValorConta");
            tableDetailsConta.Columns.Add("FormaPagamento");
            tableDetailsConta.Columns.Add("TotalPagar");
            tableDetailsConta.Columns.Add("TotalReceber");

            tableDetailsBaixa.Columns.Add("CodigoContaBaixa");
            tableDetailsBaixa.Columns.Add("CodigoReciboBaixa");
            tableDetailsBaixa.Columns.Add("ValorPagamentoBaixa");
            tableDetailsBaixa.Columns.Add("ValorRecebimentoBaixa");
            tableDetailsBaixa.Columns.Add("ValorReciboBaixa");
            tableDetailsBaixa.Columns.Add("ObservacaoBaixa");
            tableDetailsBaixa.Columns.Add("StatusBaixa");
            tableDetailsBaixa.Columns.Add("DataHoraReciboBaixa");
            tableDetailsBaixa.Columns.Add("FormaPagamentoBaixa");
            tableDetailsBaixa.Columns.Add("TotalPagoBaixa");
            tableDetailsBaixa.Columns.Add("TotalRecebidoBaixa");

            // Totals count each account once: rows are grouped by CodigoConta and only the first
            // row with Status 2 (for totalPagar) or Status 1 (for totalReceber) adds its value, so
            // an account with several receipt rows is not summed several times. Both totals come
            // from the open-balance list.
            var totalPagar = contas.contasPagar.GroupBy(a => a.CodigoConta).Select(x => x.FirstOrDefault(y => y?.CodigoConta == x.Key && y?.Status == 2)?.ValorPagamento).Sum() ?? 0.00M;
            var totalReceber = contas.contasPagar.GroupBy(a => a.CodigoConta).Select(x => x.FirstOrDefault(y => y?.CodigoConta == x.Key && y?.Status == 1)?.ValorRecebimento).Sum() ?? 0.00M;

            // For the settled list the totals use ValorConta, again once per account and split by
            // Status 2 and 1.
            var totalPagarBaixa = contas.contasReceber.GroupBy(a => a.CodigoConta).Select(x => x.FirstOrDefault(y => y?.CodigoConta == x.Key && y?.Status == 2)?.ValorConta).Sum() ?? 0.00M;
            var totalReceberBaixa = contas.contasReceber.GroupBy(a => a.CodigoConta).Select(x => x.FirstOrDefault(y => y?.CodigoConta == x.Key && y?.Status == 1)?.ValorConta).Sum() ?? 0.00M;

            // Open-balance rows fill the first table, and every row repeats the same two totals.
            foreach (var item in contas.contasPagar)
            {
                tableDetailsConta.Rows.Add(item.CodigoConta,
                    item.CodigoRecibo,
                    Auxiliar.IsDate(item.DataConta),
                    item.ValorPagamento,
                    item.ValorRecebimento,
                    item.ValorRecibo,
                    item.Observacao,
                    item.Status,
                    Auxiliar.IsDate(item.DataHoraRecibo),
                    item.ValorConta,
                    item.FormaPagamento,
                    totalPagar,
                    totalReceber);
            }

            // Settled rows fill the second table, which has no DataConta or ValorConta column.
            foreach (var item in contas.contasReceber)
            {
                tableDetailsBaixa.Rows.Add(
                    item.CodigoConta,
                    item.CodigoRecibo,
                    item.ValorPagamento,
                    item.ValorRecebimento,
                    item.ValorRecibo,
                    item.Observacao,
                    item.Status,
                    Auxiliar.IsDate(item.DataHoraRecibo),
                    item.FormaPagamento,
                    totalPagarBaixa,
                    totalReceberBaixa);
            }

            // Both tables and the period label go to the rConta report, with "Histórico de Acerto
            // de Contas" as its title.
            var relatorio = new ReportManager("Advanced.Reporting.Financeiro.rConta.rdlc",
                "dsConta",
                tipo,
                tableDetailsConta,
                "dsContaBaixada",
                "Histórico de Acerto de Contas",
                tableDetailsBaixa);

            relatorio.Params = new string[] { entidade };

            await relatorio.GenerateAsync(true);

            Auxiliar.FinalizarLoading();
        }
        /// <summary>
        /// Same steps as ImprimirRelatorioAsync across all entities, except that each table gains
        /// an entity name column and no entity parameter is set; the caller closes the loading
        /// indicator.
        /// </summary>
        private async System.Threading.Tasks.Task ImprimirAgrupadoPorEntidadeAsync()
        {
            var tableDetailsConta = new DataTable();
            var tableDetailsBaixa = new DataTable();

            var contas = FormatHistoricoAcerto();

            var tipo = "Histórico Completo";
            if (PeriodoInicial == DateTime.MinValue && PeriodoFinal != DateTime.MinValue)
                tipo = $"Até {PeriodoFinal:dd-MM-yyyy}";
            else if (PeriodoFinal == DateTime.MinValue && PeriodoInicial != DateTime.MinValue)
                tipo = $"Depois de {PeriodoInicial:dd-MM-yyyy}";
            else if (PeriodoInicial > DateTime.MinValue && PeriodoFinal > DateTime.MinValue)
                tipo = $"De {PeriodoInicial:dd-MM-yyyy} a {PeriodoFinal:dd-MM-yyyy}";

            // On an empty history only the message is shown; ImprimirRelatorioAsync closes the
            // loading indicator after this returns.
            if (contas.contasPagar.Count == 0 && contas.contasReceber.Count == 0)
            {
                Auxiliar.ExibirMensagem("Não existe entidade com esse registro.", "entidade nao encontrada");
                return;
            }

            tableDetailsConta.Columns.Add("CodigoConta");
            tableDetailsConta.Columns.Add("CodigoRecibo");
            tableDetailsConta.Columns.Add("DataConta");
            tableDetailsConta.Columns.Add("Valor");
            tableDetailsConta.Columns.Add("TotalRecebido");
            tableDetailsConta.Columns.Add("ValorRecibo");
            tableDetailsConta.Columns.Add("Observacao");
            tableDetailsConta.Columns.Add("Status");
            tableDetailsConta.Columns.Add("DataHoraRecibo");
            tableDetailsConta.Columns.Add("ValorConta");
            tableDetailsConta.Columns.Add("FormaPagamento");
            tableDetailsConta.Columns.Add("TotalPagar");
            tableDetailsConta.Columns.Add("TotalReceber");
            tableDetailsConta.Columns.Add("NomeEntidade");

            tableDetailsBaixa.Columns.Add("CodigoContaBaixa");
            tableDetailsBaixa.Columns.Add("CodigoReciboBaixa");
            tableDetailsBaixa.Columns.Add("ValorPagamentoBaixa");
            tableDetailsBaixa.Columns.Add("ValorRecebimentoBaixa");
            tableDetailsBaixa.Columns.Add("ValorReciboBaixa");
            tableDetailsBaixa.Columns.Add("ObservacaoBaixa");
            tableDetailsBaixa.Columns.Add("StatusBaixa");
            tableDetailsBaixa.Columns.Add("DataHoraReciboBaixa");
            tableDetailsBaixa.Columns.Add("FormaPagamentoBaixa");
            tableDetailsBaixa.Columns.Add("TotalPagoBaixa");
            tableDetailsBaixa.Columns.Add("TotalRecebidoBaixa");
            tableDetailsBaixa.Columns.Add("NomeEntidadeBaixa");

            var totalPagar = contas.contasPagar.GroupBy(a => a.CodigoConta).Select(x => x.FirstOrDefault(y => y?.CodigoConta == x.Key && y?.Status == 2)?.ValorPagamento).Sum() ?? 0.00M;
            var totalReceber = contas.contasPagar.GroupBy(a => a.CodigoConta).Select(x => x.FirstOrDefault(y => y?.CodigoConta == x.Key && y?.Status == 1)?.ValorRecebimento).Sum() ?? 0.00M;

            var totalPagarBaixa = contas.contasReceber.GroupBy(a => a.CodigoConta).Select(x => x.FirstOrDefault(y => y?.CodigoConta == x.Key && y?.Status == 2)?.ValorConta).Sum() ?? 0.00M;
            var totalReceberBaixa = contas.contasReceber.GroupBy(a => a.CodigoConta).Select(x => x.FirstOrDefault(y => y?.CodigoConta == x.Key && y?.Status == 1)?.ValorConta).Sum() ?? 0.00M;

            foreach (var item in contas.contasPagar)
            {
                tableDetailsConta.Rows.Add(item.CodigoConta,
                    item.CodigoRecibo,
                    Auxiliar.IsDate(item.DataConta),
                    item.ValorPagamento,
                    item.ValorRecebimento,
                    item.ValorRecibo,
                    item.Observacao,
                    item.Status,
                    Auxiliar.IsDate(item.DataHoraRecibo),
                    item.ValorConta,
                    item.FormaPagamento,
                    totalPagar,
                    totalReceber,
                    item.NomeEntidade);
            }

            foreach (var item in contas.contasReceber)
            {
                tableDetailsBaixa.Rows.Add(
                    item.CodigoConta,
                    item.CodigoRecibo,
                    item.ValorPagamento,
                    item.ValorRecebimento,
                    item.ValorRecibo,
                    item.Observacao,
                    item.Status,
                    Auxiliar.IsDate(item.DataHoraRecibo),
                    item.FormaPagamento,
                    totalPagarBaixa,
                    totalReceberBaixa,
                    item.NomeEntidade);
            }

            var relatorio = new ReportManager("Advanced.Reporting.Financeiro.rContaPorEntidade.rdlc",
                "dsContaAgrupada",
                tipo,
                tableDetailsConta,
                "dsContaAgrupadaBaixada",
                "Histórico de Acerto de Contas Agrupado",
                tableDetailsBaixa);

            await relatorio.GenerateAsync(true);
        }

        /// <summary>
        /// Without an argument the code is 0, which is what the grouped report passes.
        /// </summary>
        private (List<ContaRelatorio> contasPagar, List<ContaRelatorio> contasReceber) FormatHistoricoAcerto(uint codigoEntidade = 0)
        {
            var contasRelatorio = ContasDAO.ListarHistorico(codigoEntidade, PeriodoInicial, PeriodoFinal);
            var contasReceber = new List<ContaRelatorio>();
            var contasPagar = new List<ContaRelatorio>();

            foreach (var item in contasRelatorio)
            {
                var valorDescontar = 0.00M;
                // Receipts are summed over the row's whole account, so every row of one account
                // uses the same settled amount.
                var valorBaixado = contasRelatorio.Where(c => c.CodigoConta.Equals(item.CodigoConta)).Sum(x => x.ValorRecibo);

                // Status 1 is measured against ValorRecebimento and Status 2 against
                // ValorPagamento; any other status leaves 0, and the row goes to the settled list.
                if (item.Status.Equals(1))
                    valorDescontar = item.ValorRecebimento - valorBaixado;
                else if (item.Status.Equals(2))
                    valorDescontar = item.ValorPagamento - valorBaixado;

                // A positive remainder overwrites the field with the open balance and puts the row
                // in the first list, while zero or less puts it in the second. For example,
                // ValorRecebimento 500 with receipts of 200 and 100 on the account leaves 200 on
                // each of its rows.
                if (valorDescontar > 0)
                {
                    if (item.Status.Equals(1))
                        item.ValorRecebimento = valorDescontar;
                    else if (item.Status.Equals(2))
                        item.ValorPagamento = valorDescontar;

                    contasPagar.Add(item);
                }
                else
                    contasReceber.Add(item);
            }

            // Rows are sorted by entity name and account code only for the all-entity report,
            // which groups by entity; a single entity keeps the order returned by ContasDAO.
            return codigoEntidade.Equals(0)
                ? (contasPagar.OrderBy(x => x.NomeEntidade).ThenBy(x => x.CodigoConta).ToList(), contasReceber.OrderBy(x => x.NomeEntidade).ThenBy(x => x.CodigoConta).ToList())
                : (contasPagar, contasReceber);
        }

        /// <summary>
        /// Each text change queries the entities again and narrows the list to names that start
        /// with the typed text, ignoring case; cboEntidade_LostFocus puts the full list back when a
        /// code is typed.
        /// </summary>
        private void cboEntidade_TextChanged(object sender, TextChangedEventArgs e)
        {
            var box = (ComboBox)sender;
            var searchParam = box.Text;

            if (!string.IsNullOrEmpty(searchParam) || Auxiliar.IsInt(searchParam) == 0)
            {
                var entidades = EntidadesDAO.ListarMin(0)
                    .Where(ent => ent.NomeEntidade.StartsWith(searchParam, StringComparison.InvariantCultureIgnoreCase))
                    .ToList();

                box.ItemsSource = entidades;
            }
        }

        /// <summary>
        /// The row changed is the grid's SelectedItem; a checked box pays the full value and an
        /// unchecked box sets the movement to 0 and leaves the whole value remaining.
        /// </summary>
        private void ToggleCheckedConta(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox)
            {
                if (dgAcertoContas.SelectedItem is AcertoConta conta)
                {
                    if (checkBox.IsChecked == true)
                    {
                        conta.ValorMovimento = conta.Valor;
                        conta.ValorRestante = conta.Valor - conta.ValorMovimento;
                    }
                    else
                    {
                        conta.ValorMovimento = 0.00M;
                        conta.ValorRestante = conta.Valor;
                    }

                    if (conta.ValorMovimento > conta.Valor)
                        conta.ValorMovimento = conta.Valor;

                    conta.ValorRestante = conta.Valor - conta.ValorMovimento;

                    // Same closing sequence as other movement edits: clear discount and surcharge,
                    // then total the grid again.
                    ZerarValores();
                    CalcularValorMarcado();
                }
            }
        }
    }
}
