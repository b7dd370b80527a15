/*
 * Edits a single payable or receivable account, saves it, and lets the user record payments,
 * delete or release it, and print it. The constructor fills the lookup combos, and on load the
 * window either shows the existing account or clears the form for a new one. GravarRegistro copies
 * the form into the shared Conta object and saves it. For a new account only, it also saves the
 * repeated instalments and an optional first payment document. Every save, delete or release ends
 * with VerificarExclusaoLiberacao, which re-derives which buttons and fields are enabled, and
 * refreshes any open ContasWindow of the same type.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Financeiro;
using Advanced.View.Estoque;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Linq;
using System.Threading.Tasks;

namespace Advanced.View.Financeiro
{
    /// <summary>
    /// Lógica interna para ContaWindow.xaml
    /// </summary>
    public partial class ContaWindow : MetroWindow
    {
        #region PROPRIEDADES
        /// <summary>
        /// Chooses whether the window handles a payable or a receivable account. It drives the
        /// plan-account filter, the title, the printing options and whether the receiver fields are
        /// shown.
        /// </summary>
        public Advanced.Domain.Entities.Financeiro.ContaMin.Tipo TipoConta { get; set; }
        /// <summary>
        /// User rights for this menu. isAlterar gates saving and isExcluir gates deleting or
        /// releasing.
        /// </summary>
        PermissaoMenu Permissao { get; set; } = new PermissaoMenu();
        /// <summary>
        /// The account being edited. It is replaced by a fresh instance in LimparCampos, so a code
        /// of 0 means the next save inserts a new row.
        /// </summary>
        Conta Conta { get; set; } = new Conta();
        #endregion

        #region CONSTRUTORS
        public ContaWindow(PermissaoMenu permissao, Advanced.Domain.Entities.Financeiro.ContaMin.Tipo tipoConta, Conta conta)
        {
            InitializeComponent();

            Permissao = permissao;
            TipoConta = tipoConta;
            Conta = conta;

            // Every lookup combo holds the Min entity types, so the SelectionChanged and LostFocus
            // handlers below can cast their items.
            cboEntidade.ItemsSource = EntidadesDAO.ListarMin(0, false);
            cboFormaPagamento.ItemsSource = FormasPagamentoDAO.ListarMin();
            // Keeps only plan accounts whose type has the same numeric value as the account type,
            // plus those of type Outros. The two enums are compared through their int values.
            cboPlanoConta.ItemsSource = from plano in PlanosContasDAO.ListarMin(2)
                                        where (int)plano.TipoPlanoConta == (int)tipoConta ||
                                        plano.TipoPlanoConta == Advanced.Domain.Entities.Financeiro.PlanoContaMin.Tipo.Outros
                                        select plano;
        }
        #endregion

        #region FUNCTIONS
        private void VerificarPermissoesUsuario()
        {
            // Re-enables both buttons and hides the deleted-record marker first, so restrictions
            // left over from a previously shown account don't carry over.
            btnGravar.IsEnabled = btnExcluir.IsEnabled = true;
            if (leftCommands.Items.Contains(btnRegistroExcluido))
                leftCommands.Items.Remove(btnRegistroExcluido);

            if (!Permissao.isAlterar)
                btnGravar.IsEnabled = false;
            // An unsaved account (code 0) has nothing to delete, so the delete button stays off.
            if (!Permissao.isExcluir || Conta.CodigoConta.Equals(0))
                btnExcluir.IsEnabled = false;
        }

        private void GravarRegistro(bool isExibirMensagem = true)
        {
            // Checked because the F3 shortcut reaches this method without going through the
            // button, which would otherwise allow saving without isAlterar or on a deleted record.
            if (!btnGravar.IsEnabled) return;

            if (!ValidarCampos())
                return;

            // The raw observation is kept aside because Conta.Observacao may get a " 1/N" suffix.
            // Each repeated entry then starts again from this unsuffixed text.
            string observacao = txtObservacao.Text;
            Conta.TipoConta = TipoConta;
            DateTime data = Conta.DataConta;
            // Only an account with no creation date gets the current time, so editing an existing
            // account keeps its original date.
            if (data.Equals(DateTime.MinValue))
                Conta.DataConta = DateTime.Now;
            Conta.Entidade.CodigoEntidade = txtRegistroEntidade.Text.IsInt();
            Conta.Valor = txtValor.Text.IsDecimal();
            Conta.DataVencimento = dtpDataVencimento.SelectedDate.ToString().IsDate();
            Conta.NumeroDocumento = txtDocumento.Text;
            Conta.Observacao = observacao;
            Conta.PlanoConta.CodigoPlanoConta = txtRegistroPlanoConta.Text.IsInt();

            // Numbers the first instalment. For example, observation "Aluguel" with 3 repetitions
            // becomes "Aluguel 1/3". An empty observation gets no suffix.
            if (!Conta.Observacao.Equals(string.Empty) && txtNumeroRepeticoes.Text.IsInt() > 1)
                Conta.Observacao += $" 1/{txtNumeroRepeticoes.Text.IsInt()}";
            Conta.NomeRecebedor = txtNomeRecebedor.Text;

            if (ContasDAO.Gravar(Conta))
            {
                // Code 0 means this save was an insert. Instalments and the initial payment are
                // created only on that first save, never on later edits.
                if (Conta.CodigoConta.Equals(0))
                {
                    // The new key is read right after this save and before any instalment is
                    // written, then shown in the code box and the title.
                    Conta.CodigoConta = Connection.RecuperarAutoIncrement();
                    txtCodigoConta.Text = Conta.CodigoConta.ToString();
                    Title = $"Conta a {Conta.TipoConta.ToString()} #{Conta.CodigoConta}";

                    // Once the account exists, the repetition and first-payment panels are hidden
                    // and the documents panel is shown. This matches the layout ExibirRegistro
                    // uses for existing accounts.
                    gpbRepeticoes.Visibility = gpbPagarConta.Visibility = Visibility.Collapsed;
                    gpbDocumentos.Visibility = Visibility.Visible;

                    int repeticoes = txtNumeroRepeticoes.Text.IsInt();
                    int index = cboFrequencia.SelectedIndex;
                    if (repeticoes > 1)
                    {
                        int count = 1;
                        // Instalment i is offset by i−1 periods from the first due date, because
                        // count starts at 1 when i is 2. For example, 3 monthly repetitions due 10
                        // Jan give 10 Feb (2/3) and 10 Mar (3/3).
                        for (int i = 2; i <= repeticoes; i++)
                        {
                            Conta entry = new()
                            {
                                TipoConta = Conta.TipoConta,
                                Entidade = Conta.Entidade,
                                NumeroDocumento = Conta.NumeroDocumento,
                                Observacao = observacao,
                                Valor = txtValor.Text.IsDecimal(),
                                DataConta = DateTime.Now,
                                PlanoConta = Conta.PlanoConta,
                                NomeRecebedor = Conta.NomeRecebedor
                            };
                            if (!entry.Observacao.Equals(string.Empty))
                                entry.Observacao += $" {i}/{repeticoes}";
                            // The frequency index picks the step. Index 0 adds months, 1 adds
                            // weeks (7 days), 2 adds days, 3 adds 3 months, 4 adds 6 months and 5
                            // adds years. Each step is always counted from the first due date, not
                            // from the previous instalment. DateTime.AddMonths clamps to the last
                            // day of the month, so 31 Jan plus 1 month gives 28 or 29 Feb.
                            switch (index)
                            {
                                case 0:
                                    entry.DataVencimento = Conta.DataVencimento.AddMonths(count);
                                    break;

                                case 1:
                                    entry.DataVencimento = Conta.DataVencimento.AddDays(count * 7);
                                    break;

                                case 2:
                                    entry.DataVencimento = Conta.DataVencimento.AddDays(count);
                                    break;

                                case 3:
                                    entry.DataVencimento = Conta.DataVencimento.AddMonths(count * 3);
                                    break;

                                case 4:
                                    entry.DataVencimento = Conta.DataVencimento.AddMonths(count * 6);
                                    break;

                                case 5:
                                    entry.DataVencimento = Conta.DataVencimento.AddYears(count);
                                    break;
                            }
                            // The return value is not checked here, so each instalment save stands
                            // on its own.
                            ContasDAO.Gravar(entry);
                            count++;
                        }
                    }
                    // A payment date was given, and ValidarCampos has already ensured a payment
                    // form goes with it. The first payment is then stored as a document linked to
                    // the new account code.
                    DateTime data_hora = dtpDataPagamento.SelectedDate.ToString().IsDate();
                    if (!data_hora.Equals(DateTime.MinValue))
                    {
                        ContasDocumentosDAO.Gravar(new Conta.Documento
                        {
                            Conta = new ContaMin
                            {
                                CodigoConta = Conta.CodigoConta
                            },
                            Acrescimo = txtAcrescimoPagamento.Text.IsDecimal(),
                            Desconto = txtDescontoPagamento.Text.IsDecimal(),
                            Valor = txtValorPagamento.Text.IsDecimal(),
                            DataHoraDocumento = data_hora,
                            FormaPagamento = new FormaPagamentoMin { CodigoFormaPagamento = txtRegistroFormaPagamento.Text.IsInt() }
                        });
                        // Reloads the grid and the remaining balance so they include the payment
                        // just recorded.
                        ListarDocumentos();
                    }
                }

                // Refreshes the account list window that shows this type, if one is open, so the
                // saved values appear there.
                var window = Application.Current.Windows.OfType<ContasWindow>().FirstOrDefault(w => w.TipoConta.Equals(TipoConta));
                window?.ListarRegistros();

                VerificarExclusaoLiberacao();
                if (isExibirMensagem)
                    Auxiliar.ExibirMensagem("Registro gravado com sucesso.", Title, MessageBoxTipo.OK, MessageBoxImagem.Sucesso, 2, true, MessageBoxTamanho.Normal, true, false);
            }
        }

        private void ExcluirRegistro()
        {
            if (!btnExcluir.IsEnabled) return;

            // The delete button's Tag names the action. The inactivation constant deletes the
            // account and any other value releases it. The same text is lower-cased into the
            // confirmation question.
            string acao = btnExcluir.Tag.ToString();
            if (!Auxiliar.ExibirMensagem("Confirma " + acao.ToLower() + " o registro?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao, 0, true, MessageBoxTamanho.Normal, true, false))
                return;

            if (acao.Equals(Parametros.ACAO_INATIVAR))
                ContasDAO.Excluir(Conta);
            else
                ContasDAO.Liberar(Conta);

            // Re-reads the deleted state to switch the fields, the marker and the button style.
            // This assumes the DAO call updated Conta's exclusion date.
            VerificarExclusaoLiberacao();

            var window = Application.Current.Windows.OfType<ContasWindow>().FirstOrDefault(w => w.TipoConta.Equals(TipoConta));
            window?.ListarRegistros();
        }

        private void ExibirRegistro()
        {
            Title = $"Conta a {Conta.TipoConta.ToString()} #{Conta.CodigoConta}";
            cboEntidade.Text = Conta.Entidade.NomeEntidade;
            txtRegistroEntidade.Text = Conta.Entidade.CodigoEntidade.ToString();
            txtCodigoConta.Text = Conta.CodigoConta.ToString();
            // Format "N" uses the current culture's group and decimal separators with two
            // decimals, the same format Valor_LostFocus produces.
            txtValor.Text = $"{Conta.Valor:N}";
            dtpDataVencimento.SelectedDate = Conta.DataVencimento;
            txtDocumento.Text = Conta.NumeroDocumento;
            txtObservacao.Text = Conta.Observacao;
            cboPlanoConta.Text = Conta.PlanoConta.NomePlanoConta;
            txtRegistroPlanoConta.Text = Conta.PlanoConta.CodigoPlanoConta.ToString();
            txtNomeRecebedor.Text = Conta.NomeRecebedor;
            gpbDocumentos.Visibility = Visibility.Visible;
            gpbPagarConta.Visibility = gpbRepeticoes.Visibility = Visibility.Collapsed;
            ListarDocumentos();
            // Runs before the isPodeEditar lock below, because VerificarExclusaoLiberacao first
            // unlocks every field of a non-deleted account.
            VerificarExclusaoLiberacao();

            if (!Conta.isPodeEditar)
                cboFormaPagamento.IsEnabled = dtpDataVencimento.IsEnabled = txtDocumento.IsEnabled = txtObservacao.IsEnabled = txtValor.IsEnabled = cboPlanoConta.IsEnabled = txtNomeRecebedor.IsEnabled = false;
            // The sale button appears only when the account is linked to a sale (a non-zero sale
            // code).
            if (Conta.Saida.CodigoSaida.Equals(0))
                btnSaida.Visibility = Visibility.Collapsed;
            else
                btnSaida.Visibility = Visibility.Visible;
        }

        public void ListarDocumentos()
        {
            List<Conta.Documento> documentos = ContasDocumentosDAO.ListarPorConta(Conta.CodigoConta);
            // Remaining balance is the account value minus the payments that are not deleted. Each
            // payment is rounded to two decimals by formatting with "N2" and parsing it back. For
            // example, value 100 with payments 30 and 70 gives 0.
            decimal restante = Conta.Valor - (from p in documentos
                                              where p.DataHoraExclusao.Equals(DateTime.MinValue)
                                              select p.Valor.ToString("N2").IsDecimal()).Sum();
            // A positive balance is stored as text. Zero or overpaid balances store "N/A" and mark
            // the account as settled.
            if (restante > 0)
                Conta.Restante = restante.ToString("N2");
            else
            {
                Conta.Restante = "N/A";
                Conta.IsBaixado = true;
            }
            lblSaldo.Content = $"Valor Restante: {restante:C}";
            // Shows "Conta Paga" only for a non-zero account that is fully paid. A zero-value
            // account keeps the currency label.
            if (restante.Equals(0))
                if (!Conta.Valor.Equals(0))
                    lblSaldo.Content = "Conta Paga";
            // Deleted payments stay in the grid. They are only left out of the sum above.
            dgDocumentos.ItemsSource = documentos;
        }

        private void VerificarExclusaoLiberacao()
        {
            // Starts from the permission-based button state, then layers the deleted or active
            // state on top of it.
            VerificarPermissoesUsuario();
            // A MinValue exclusion date means the account is active.
            if (Conta.DataHoraExclusao.Equals(DateTime.MinValue))
            {
                AlterarBloqueioCampos(true);
                // Existing accounts that can't be edited keep only the entity combo and the
                // documents grid enabled.
                if (!Conta.CodigoConta.Equals(0) && !Conta.isPodeEditar)
                    cboFormaPagamento.IsEnabled = dtpDataVencimento.IsEnabled = txtDocumento.IsEnabled = txtObservacao.IsEnabled = txtValor.IsEnabled = cboPlanoConta.IsEnabled = txtNomeRecebedor.IsEnabled = false;
                if (leftCommands.Items.Contains(btnRegistroExcluido))
                    leftCommands.Items.Remove(btnRegistroExcluido);
                btnExcluir.Style = (Style)FindResource("BotaoExcluir");
                // Restores saving for users with isAlterar, in case an earlier deleted state had
                // turned it off.
                if (Permissao.isAlterar)
                    btnGravar.IsEnabled = true;
            }
            else
            {
                // A deleted account is read-only. The marker's tooltip shows who deleted it and
                // when, and the delete button takes the release style.
                AlterarBloqueioCampos(false);
                btnGravar.IsEnabled = false;
                if (!leftCommands.Items.Contains(btnRegistroExcluido))
                    leftCommands.Items.Add(btnRegistroExcluido);
                btnRegistroExcluido.ToolTip = "REGISTRO EXCLUÍDO POR " + Conta.UsuarioExclusao.NomeUsuario + " EM " + Conta.DataHoraExclusao;
                btnExcluir.Style = (Style)FindResource("BotaoLiberar");
            }
        }

        private void AlterarBloqueioCampos(bool isLiberado)
        {
            // Toggles every editable input together, including the documents grid, so double-click
            // editing of payments follows the same lock.
            cboEntidade.IsEnabled = cboFormaPagamento.IsEnabled = dtpDataVencimento.IsEnabled = txtDocumento.IsEnabled = txtObservacao.IsEnabled = txtValor.IsEnabled = dgDocumentos.IsEnabled = cboPlanoConta.IsEnabled = txtNomeRecebedor.IsEnabled = isLiberado;
        }

        private bool ValidarCampos()
        {
            string erros = string.Empty;
            bool isValidado = true;

            // An empty or unparsable due date yields MinValue and is reported as missing. A value
            // that parses to zero is reported the same way.
            if (dtpDataVencimento.SelectedDate.ToString().IsDate().Equals(DateTime.MinValue))
                erros += "\n• Vencimento";
            if (txtValor.Text.IsDecimal().Equals(0))
                erros += "\n• Valor";

            var data_hora_pagameto = dtpDataPagamento.SelectedDate.ToString().IsDate();
            var forma_pagamento = txtRegistroFormaPagamento.Text.IsInt();
            // Payment date and payment form are required together. If either is filled, the other
            // is required as well. If both are empty, no payment is recorded.
            if (!forma_pagamento.Equals(0) || !data_hora_pagameto.Equals(DateTime.MinValue))
            {
                if (data_hora_pagameto.Equals(DateTime.MinValue))
                    erros += "\n• Data do Pagamento";
                if (forma_pagamento.Equals(0))
                    erros += "\n• Forma de Pagamento";
            }

            // All missing fields are collected into one message, one bullet per line, instead of
            // stopping at the first one.
            if (!erros.Equals(string.Empty))
            {
                Auxiliar.ExibirMensagem("Os campos obrigátórios abaixo não foram preenchidos:" + erros, Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, true, MessageBoxTamanho.Normal, true, false);
                isValidado = false;
            }
            return isValidado;
        }

        private void LimparCampos()
        {
            Title = "Nova Conta a " + TipoConta.ToString();
            txtCodigoConta.Text = txtDocumento.Text = txtValor.Text = txtObservacao.Text = txtNumeroRepeticoes.Text = txtAcrescimoPagamento.Text = txtDescontoPagamento.Text = txtValorPagamento.Text = txtNomeRecebedor.Text = string.Empty;
            // Frequency defaults to index 0, the month-based step in GravarRegistro.
            cboFrequencia.SelectedIndex = 0;
            cboEntidade.SelectedIndex = cboFormaPagamento.SelectedIndex = cboPlanoConta.SelectedIndex = cboPlanoConta.SelectedIndex = -1;
            dtpDataVencimento.SelectedDate = dtpDataPagamento.SelectedDate = null;
            btnSaida.Visibility = gpbDocumentos.Visibility = Visibility.Collapsed;
            gpbPagarConta.Visibility = gpbRepeticoes.Visibility = Visibility.Visible;
            // A new Conta with code 0 makes the next save an insert and disables deleting through
            // VerificarPermissoesUsuario.
            Conta = new Conta();
            VerificarExclusaoLiberacao();
        }

        private void NovoRegistro()
        {
            LimparCampos();
            cboEntidade.Focus();
        }

        private async Task ImprimirRegistroAsync()
        {
            // Hidden printing also blocks the F6 shortcut, which calls this method directly.
            if(btnImprimir.Visibility.Equals(Visibility.Collapsed))
                return;

            // Loads the full entity and its main address for the printout. An empty street name
            // prints as "N/A".
            var _entidade = EntidadesDAO.Recuperar(Conta.Entidade.CodigoEntidade);
            _entidade.Endereco = EnderecosDAO.RecuperarPrincipalPorEntidade(_entidade.CodigoEntidade);
            if (_entidade.Endereco.NomeEndereco.Equals(string.Empty))
                _entidade.Endereco.NomeEndereco = "N/A";

            // Receivable accounts ask whether to print a receipt or a duplicate. Payable accounts
            // always print a receipt. Cancelling the choice prints nothing.
            if (Conta.TipoConta.Equals(Advanced.Domain.Entities.Financeiro.ContaMin.Tipo.Receber))
            {                     
                var tipoImpressaoSelect = new Dictionary<int, string> { { 1, "Recibo" }, { 2, "Duplicata" } };

                var (sucesso, tipoSelecionado) = Functions.Functions.ExibirOpcoes("SELECIONE A OPÇÃO DESEJADA", tipoImpressaoSelect);

                if (sucesso)
                {
                    switch (tipoSelecionado)
                    {
                        case 1: // Recibo
                            await Functions.Functions.ImprimirReciboContaAsync(Conta, _entidade);
                            break;

                        case 2: // Duplicata
                            await Functions.Functions.ImprimirDuplicataContaAsync(Conta, _entidade);
                            break;
                    }
                }
            }
            else
                await Functions.Functions.ImprimirReciboContaAsync(Conta, _entidade);
        }
        #endregion

        #region BUTTONS
        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Both ExibirRegistro and LimparCampos then set the title themselves.
            Title += TipoConta.ToString();
            VerificarPermissoesUsuario();
            // A non-zero code means an existing account was passed in, so it is displayed.
            // Otherwise the form starts empty.
            if (!Conta.CodigoConta.Equals(0))
                ExibirRegistro();
            else
                NovoRegistro();

            // Payable accounts have no receiver name, so those fields are hidden and the
            // observation box is widened to fill their space.
            if (TipoConta.Equals(Advanced.Domain.Entities.Financeiro.ContaMin.Tipo.Pagar))
            {
                txtObservacao.Width = 659;
                lblNomeRecebedor.Visibility = txtNomeRecebedor.Visibility = Visibility.Collapsed;
            }
        }

        private async void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            #region LISTAGEM DE ATALHOS
            // Keyboard shortcuts: Esc closes, F2 new, F3 save, F4 delete or release, F6 print.
            // Each action method checks its own button state.
            if (e.Key.Equals(Key.Escape))
                Close();
            else if (e.Key.Equals(Key.F2))
                NovoRegistro();
            else if (e.Key.Equals(Key.F3))
                GravarRegistro();
            else if (e.Key.Equals(Key.F4))
                ExcluirRegistro();
            else if (e.Key.Equals(Key.F6))
                await ImprimirRegistroAsync();
            #endregion
        }

        private void btnGravar_Click(object sender, RoutedEventArgs e) => GravarRegistro();
        private void btnExcluir_Click(object sender, RoutedEventArgs e) => ExcluirRegistro();
        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();

        private void Valor_LostFocus(object sender, RoutedEventArgs e)
        {
            // Shared by the value boxes. It re-formats the box that lost focus, then recomputes
            // the payment amount as value + addition − discount. For example, 100 + 5 − 10 gives
            // 95,00 in a comma-decimal culture.
            var _txt = e.Source as System.Windows.Controls.TextBox;
            _txt.Text = $"{Auxiliar.IsDecimal(_txt.Text):N}";
            txtValorPagamento.Text = (txtValor.Text.IsDecimal() + txtAcrescimoPagamento.Text.IsDecimal() - txtDescontoPagamento.Text.IsDecimal()).ToString("N");
        }

        private void dgDocumentos_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Ignores clicks that don't land on a payment row.
            if (dgDocumentos.SelectedItem is not Conta.Documento documento) return;

            // Any open document window is closed first, so only one payment is edited at a time.
            if (Auxiliar.IsAbertoWindow<ContaDocumentoWindow>())
                Application.Current.Windows.OfType<ContaDocumentoWindow>().FirstOrDefault()?.Close();

            new ContaDocumentoWindow(Permissao, Conta, documento).Show();
        }
        private void btnNovo_Click(object sender, RoutedEventArgs e) => NovoRegistro();

        private void cboEntidade_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Resets the stored code before reading the selection, so clearing the combo leaves 0.
            txtRegistroEntidade.Text = "0";
            if (cboEntidade.SelectedValue is not EntidadeMin entidade)
                return;
            txtRegistroEntidade.Text = entidade.CodigoEntidade.ToString();
        }

        private void cboFormaPagamento_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Labels are reset and then marked with " *" while either payment field is filled.
            // This mirrors the paired rule in ValidarCampos.
            lblFormaPagamento.Content = "Forma de Pagamento";
            lblDataPagamento.Content = "Data do Pagamento";
            txtRegistroFormaPagamento.Text = "0";
            if (cboFormaPagamento.SelectedValue is FormaPagamentoMin forma)
                txtRegistroFormaPagamento.Text = forma.CodigoFormaPagamento.ToString();

            if (!dtpDataPagamento.SelectedDate.ToString().IsDate().Equals(DateTime.MinValue) || !txtRegistroFormaPagamento.Text.IsInt().Equals(0))
            {
                lblFormaPagamento.Content += " *";
                lblDataPagamento.Content += " *";
            }
        }

        private void cboEntidade_LostFocus(object sender, RoutedEventArgs e)
        {
            // Lets the user type a numeric code into the combo. A code with no match gives index
            // -1, and then both the text and the stored code are cleared.
            int codigo = cboEntidade.Text.IsInt();
            if (!codigo.Equals(0))
            {
                List<EntidadeMin> lista = cboEntidade.Items.Cast<EntidadeMin>().ToList();
                cboEntidade.SelectedIndex = lista.FindIndex(i => i.CodigoEntidade.Equals(codigo));
            }
            if (cboEntidade.SelectedIndex.Equals(-1))
                cboEntidade.Text = txtRegistroEntidade.Text = string.Empty;
        }

        private void cboFormaPagamento_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same code lookup as the entity combo, applied to payment forms.
            int codigo = cboFormaPagamento.Text.IsInt();
            if (!codigo.Equals(0))
            {
                List<FormaPagamentoMin> lista = cboFormaPagamento.Items.Cast<FormaPagamentoMin>().ToList();
                cboFormaPagamento.SelectedIndex = lista.FindIndex(i => i.CodigoFormaPagamento.Equals(codigo));
            }
            if (cboFormaPagamento.SelectedIndex.Equals(-1))
                cboFormaPagamento.Text = txtRegistroFormaPagamento.Text = string.Empty;
        }

        private void dtpDataPagamento_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            lblFormaPagamento.Content = "Forma de Pagamento";
            lblDataPagamento.Content = "Data do Pagamento";
            // Same required-marker logic as the payment form selection, triggered here by a date
            // change.
            if (!dtpDataPagamento.SelectedDate.ToString().IsDate().Equals(DateTime.MinValue) || !txtRegistroFormaPagamento.Text.IsInt().Equals(0))
            {
                lblFormaPagamento.Content += " *";
                lblDataPagamento.Content += " *";
            }
        }

        /// <summary>
        /// Restores full opacity after btnSaida dims the window for its dialog.
        /// </summary>
        private void MetroWindow_Activated(object sender, EventArgs e) => Opacity = 1;

        private void btnSaida_Click(object sender, RoutedEventArgs e)
        {
            // The window is dimmed while the modal sale window is open, and any sale window
            // already open is closed first.
            Opacity = 0.5;
            if (Auxiliar.IsAbertoWindow<SaidaWindow>())
                Functions.Functions.ObterWindow<SaidaWindow>().Close();
            // Uses the "Histórico de Vendas" menu rights if present. Otherwise it uses an empty
            // permission object.
            var permissao = Parametros.PermissoesMenu.FirstOrDefault(p => p.NomeMenu.Equals("Histórico de Vendas")) ?? new PermissaoMenu();

            new SaidaWindow(permissao, new Advanced.Domain.Entities.Estoque.Saida { CodigoSaida = Conta.Saida.CodigoSaida }).ShowDialog();
        }

        private async void btnImprimir_Click(object sender, RoutedEventArgs e) => await ImprimirRegistroAsync();

        private void cboPlanoConta_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same code lookup as the other combos, applied to plan accounts.
            int codigo = cboPlanoConta.Text.IsInt();
            if (!codigo.Equals(0))
            {
                List<PlanoContaMin> lista = cboPlanoConta.Items.Cast<PlanoContaMin>().ToList();
                cboPlanoConta.SelectedIndex = lista.FindIndex(i => i.CodigoPlanoConta.Equals(codigo));
            }
            if (cboPlanoConta.SelectedIndex.Equals(-1))
                cboPlanoConta.Text = txtRegistroPlanoConta.Text = string.Empty;
        }

        private void cboPlanoConta_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Stores the selected plan account's code in the hidden box that GravarRegistro reads,
            // or 0 when nothing is selected.
            txtRegistroPlanoConta.Text = "0";
            if (cboPlanoConta.SelectedValue is not PlanoContaMin plano)
                return;
            txtRegistroPlanoConta.Text = plano.CodigoPlanoConta.ToString();
        }
        #endregion
    }
}
