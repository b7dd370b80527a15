/*
 * Implements a WPF window for creating, editing, deleting and restoring a promotion: a
 * description, a price, a quantity, an optional payment method, a list of goods-and-size pairs,
 * and per-weekday time periods. The constructor loads the goods and payment-method combos, and the
 * Loaded handler either shows the given record or clears the form for a new one. Saving validates
 * the form, copies the fields into the shared Promocao object and writes it through PromocoesDAO.
 * It then writes the checked weekdays and the goods listed in the grid, and refreshes any open
 * list window for promotions. Button states, the field lock and the "deleted" badge are all
 * recomputed by VerificarExclusaoLiberacao from the permissions, the record code and
 * DataHoraExclusao.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Financeiro;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Advanced.View.Cadastros
{
    /// <summary>
    /// Lógica interna para PromocaoWindow.xaml
    /// </summary>
    public partial class PromocaoWindow : MetroWindow
    {
        /// <summary>
        /// Supplies the isAlterar and isExcluir flags that decide whether the save and delete
        /// buttons can be enabled.
        /// </summary>
        private PermissaoMenu Permissao { get; set; } = new();
        /// <summary>
        /// The record being edited and the state shared by every method. A CodigoPromocao of 0
        /// means it has not been saved yet. LimparCampos replaces it with a new instance, and the
        /// first successful save fills in its code.
        /// </summary>
        private Promocao Promocao { get; set; } = new();
        private IEnumerable<PromocaoMercadoria> Mercadorias { get; set; } = new List<PromocaoMercadoria>();

        /// <summary>
        /// The combos are filled here, before Loaded runs, so that ExibirRegistro can select a
        /// payment method from an already populated list.
        /// </summary>
        public PromocaoWindow(PermissaoMenu permissao, Promocao promocao)
        {
            InitializeComponent();
            Permissao = permissao;
            Promocao = promocao;
            // ComboBox
            cboMercadoria.ItemsSource = MercadoriasDAO.ListarMercadoriasTamanhos();
            // Only payment methods that are neither hidden at the front register nor deleted are
            // offered. A stored method that fails this filter will not be found when
            // ExibirRegistro selects by name.
            cboFormasPagamentos.ItemsSource = FormasPagamentoDAO.Listar(false).Where(x => !x.OcultarNaFrenteCaixa && !x.IsExcluido).ToList();
            if (promocao?.CodigoPromocao > 0)
            {
                Mercadorias = PromocoesDAO.ListarMercadoriasEmPromocao(promocao.CodigoPromocao);
            }
        }

        /// <summary>
        /// VerificarPermissoesUsuario runs first, and both branches end in
        /// VerificarExclusaoLiberacao, which applies the permissions again together with the
        /// deletion state of the record.
        /// </summary>
        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            VerificarPermissoesUsuario();
            if (Promocao.CodigoPromocao != 0)
            {
                ExibirRegistro();
            }
            else
            {
                NovoRegistro();
            }
        }

        private void btnGravar_Click(object sender, RoutedEventArgs e)
        {
            GravarRegistro();
        }

        private void btnExcluir_Click(object sender, RoutedEventArgs e)
        {
            ExcluirRegistro();
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Keyboard shortcuts: Esc closes the window, F2 starts a new record, F3 saves and F4
        /// deletes or restores. Saving and deleting check whether their buttons are enabled, so
        /// these shortcuts obey the same permissions as the buttons.
        /// </summary>
        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                return;
            }
            if (e.Key == Key.F2)
            {
                NovoRegistro();
                return;
            }
            if (e.Key == Key.F3)
            {
                GravarRegistro();
                return;
            }
            if (e.Key == Key.F4)
            {
                ExcluirRegistro();
                return;
            }
        }

        /// <summary>
        /// Rewrites the typed quantity in the "N" format of the current culture (two decimals with
        /// group separators). For example, 1234.5 becomes "1.234,50" under pt-BR.
        /// </summary>
        private void txtQuantidade_LostFocus(object sender, RoutedEventArgs e)
        {
            txtQuantidade.Text = Auxiliar.IsDecimal(txtQuantidade.Text).ToString("N");
        }

        /// <summary>
        /// Reformats the price in the same way as the quantity, so the text later read by IsDecimal
        /// is always in the formatted form.
        /// </summary>
        private void txtPreco_LostFocus(object sender, RoutedEventArgs e)
        {
            txtPreco.Text = Auxiliar.IsDecimal(txtPreco.Text).ToString("N");
        }

        private void cboMercadoria_SelectionChanged(object sender, RoutedEventArgs e)
        {
            _ = cboMercadoria.SelectedValue as MercadoriaTamanho;
        }

        private void btnNovo_Click(object sender, RoutedEventArgs e)
        {
            NovoRegistro();
        }

        /// <summary>
        /// Lets the user type a goods code instead of picking an item. A nonzero integer selects
        /// the first item with that CodigoMercadoria, which is the first size listed for that
        /// goods. If no item matches, FindIndex returns -1 and the selection is cleared. Any text
        /// left with no selected item is wiped, so the box never shows text that does not match an
        /// item.
        /// </summary>
        private void cboMercadoria_LostFocus(object sender, RoutedEventArgs e)
        {
            int codigo = Auxiliar.IsInt(cboMercadoria.Text);
            if (codigo != 0)
            {
                List<MercadoriaTamanho> mercadoria = cboMercadoria.Items.Cast<MercadoriaTamanho>().ToList();
                cboMercadoria.SelectedIndex = mercadoria.FindIndex(i => i.CodigoMercadoria == codigo);
            }
            if (cboMercadoria.SelectedIndex == -1)
            {
                cboMercadoria.Text = string.Empty;
            }
        }

        private void btnAddMercadoria_Click(object sender, RoutedEventArgs e)
        {
            AdicionarMercadoria();
        }

        /// <summary>
        /// Removes the selected grid row after the user confirms. The grid is rebound to a new list
        /// built from its current items without that row. For an already saved promotion, the row
        /// is also deleted in the database at once, not at the next save. The row's Promocao is set
        /// first so the DAO knows which promotion it belongs to.
        /// </summary>
        private void btnExcluirMercadoria_Click(object sender, RoutedEventArgs e)
        {
            PromocaoMercadoria mercadoriaEmPromocao = dgMercadorias.SelectedValue as PromocaoMercadoria;
            if (mercadoriaEmPromocao is null)
            {
                return;
            }
            if (!Auxiliar.ExibirMensagem("Remover " + mercadoriaEmPromocao.Mercadoria.NomeMercadoria + " da lista?", "Remover Mercadoria", MessageBoxTipo.YesNo))
            {
                return;
            }
            List<PromocaoMercadoria> mercadorias = dgMercadorias.Items.Cast<PromocaoMercadoria>().ToList();
            mercadorias.Remove(mercadoriaEmPromocao);
            dgMercadorias.ItemsSource = mercadorias;
            if (Promocao.CodigoPromocao > 0)
            {
                mercadoriaEmPromocao.Promocao = Promocao;
                PromocoesDAO.ExcluirMercadoriaEmPromocao(mercadoriaEmPromocao);
            }
        }

        /// <summary>
        /// Copies the code of the selected payment method into txtRegistroFormaPagamento. When the
        /// selection is cleared, for example by LimparCampos setting SelectedIndex to -1, the text
        /// becomes "0".
        /// </summary>
        private void cboFormasPagamentos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is null)
            {
                return;
            }
            FormaPagamentoMin formaPagamentoMin = ((ComboBox)sender).SelectedValue as FormaPagamentoMin;
            if (formaPagamentoMin is null)
            {
                txtRegistroFormaPagamento.Text = "0";
                return;
            }
            txtRegistroFormaPagamento.Text = formaPagamentoMin.CodigoFormaPagamento.ToString();
        }

        /// <summary>
        /// Rebuilds the button state from scratch: both buttons are enabled and the deleted badge
        /// is removed, then the permissions take buttons away. Save needs isAlterar. Delete needs
        /// isExcluir and a saved record, because code 0 has nothing to delete.
        /// </summary>
        private void VerificarPermissoesUsuario()
        {
            btnGravar.IsEnabled = btnExcluir.IsEnabled = true;
            if (leftCommands.Items.Contains(btnRegistroExcluido))
            {
                leftCommands.Items.Remove(btnRegistroExcluido);
            }
            if (!Permissao.isAlterar)
            {
                btnGravar.IsEnabled = false;
            }
            if (!Permissao.isExcluir || Promocao.CodigoPromocao == 0)
            {
                btnExcluir.IsEnabled = false;
            }
        }

        /// <summary>
        /// The enabled check comes first so that F3 cannot save when the button is disabled by
        /// permissions or by a deleted record. An invalid form stops before the Promocao object is
        /// changed.
        /// </summary>
        private void GravarRegistro(bool isExibirMensagem = true)
        {
            if (!btnGravar.IsEnabled)
            {
                return;
            }
            if (!ValidarCampos())
            {
                return;
            }

            Promocao.Descricao = txtDescricao.Text;
            Promocao.Preco = Auxiliar.IsDecimal(txtPreco.Text);
            Promocao.Quantidade = Auxiliar.IsDecimal(txtQuantidade.Text);
            Promocao.FormaPagamento = cboFormasPagamentos.SelectedValue as FormaPagamentoMin;
            // Cast is deferred here; the grid items are enumerated only when
            // GravarMercadoriasEmPromocao reads them, after the promotion row has been written.
            IEnumerable<PromocaoMercadoria> mercadorias = dgMercadorias.Items.Cast<PromocaoMercadoria>();

            // If Gravar returns false, nothing else is written and no message is shown here.
            if (PromocoesDAO.Gravar(Promocao))
            {
                // A new record gets its code from the connection's last auto-increment value right
                // after the insert. This must happen before the weekday and goods writes below,
                // because those rely on CodigoPromocao.
                if (Promocao.CodigoPromocao == 0)
                {
                    Promocao.CodigoPromocao = Connection.RecuperarAutoIncrement();
                    txtCodigoPromocao.Text = Promocao.CodigoPromocao.ToString();
                    Title = $"Promoção #{Promocao.CodigoPromocao}";
                }
                // GravarPeriodo always builds all seven days, but only the checked ones are passed
                // to GravarDiasSemana.
                List<DiaSemana> periodos = GravarPeriodo();
                PromocoesDAO.GravarDiasSemana(Promocao, periodos.Where(d => d.IsMarcado).ToList());
                PromocoesDAO.GravarMercadoriasEmPromocao(Promocao.CodigoPromocao, mercadorias);

                // Any open list window showing promotions (Tipo equal to Promocao) reloads so it
                // shows the saved values. If none is open, nothing is refreshed.
                RegistrosWindow registrosWindow = Application.Current.Windows.OfType<RegistrosWindow>().FirstOrDefault(w => w.Tipo == typeof(Promocao));
                if (registrosWindow is not null)
                {
                    registrosWindow.ListarRegistros();
                }
                // Recomputes the buttons after saving. For a record saved for the first time, this
                // is what enables the delete button, because its code is no longer 0.
                VerificarExclusaoLiberacao();
                if (isExibirMensagem)
                {
                    Auxiliar.ExibirMensagem("Registro gravado com sucesso.", Title, MessageBoxTipo.OK, MessageBoxImagem.Sucesso, 2);
                }
            }
        }

        /// <summary>
        /// Handles both deleting and restoring. The button's Tag holds the action text:
        /// ACAO_INATIVAR leads to PromocoesDAO.Excluir, and any other value to
        /// PromocoesDAO.Liberar. The same text, in lower case, goes into the confirmation question.
        /// </summary>
        private void ExcluirRegistro()
        {
            if (!btnExcluir.IsEnabled)
            {
                return;
            }
            if (Promocao.CodigoPromocao == 0)
            {
                return;
            }
            string acao = btnExcluir.Tag.ToString();
            if (!Auxiliar.ExibirMensagem("Confirma " + acao.ToLower() + " o registro?", Title, MessageBoxTipo.YesNo))
            {
                return;
            }
            if (acao == Parametros.ACAO_INATIVAR)
            {
                PromocoesDAO.Excluir(Promocao);
            }
            else
            {
                PromocoesDAO.Liberar(Promocao);
            }
            // The lock, the badge and the button style follow the DataHoraExclusao value the
            // Promocao object holds after the DAO call. The open list window is refreshed
            // afterwards.
            VerificarExclusaoLiberacao();
            RegistrosWindow registrosWindow = Application.Current.Windows.OfType<RegistrosWindow>().FirstOrDefault(w => w.Tipo == typeof(Promocao));
            if (registrosWindow is not null)
            {
                registrosWindow.ListarRegistros();
            }
        }

        /// <summary>
        /// Fills the form from Promocao. Price and quantity are formatted explicitly with pt-BR,
        /// unlike the LostFocus handlers, which use the current culture. The grid is bound directly
        /// to Promocao.Mercadorias until an add or remove rebinds it to a new list.
        /// </summary>
        private void ExibirRegistro()
        {
            Title = $"Promoção #{Promocao.CodigoPromocao}";
            txtCodigoPromocao.Text = Promocao.CodigoPromocao.ToString();
            txtDescricao.Text = Promocao.Descricao;
            txtPreco.Text = Promocao.Preco.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtQuantidade.Text = Promocao.Quantidade.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            dgMercadorias.ItemsSource = Promocao.Mercadorias;
            // With a stored payment method, the combo is selected by matching its text to the
            // method name, and the code is copied straight into the textbox.
            if (Promocao.FormaPagamento is null)
            {
                cboFormasPagamentos.SelectedIndex = -1;
            }
            else
            {
                cboFormasPagamentos.Text = Promocao.FormaPagamento.NomeFormaPagamento;
                txtRegistroFormaPagamento.Text = Promocao.FormaPagamento.CodigoFormaPagamento.ToString();
            }
            ListarDias();
            VerificarExclusaoLiberacao();
        }

        /// <summary>
        /// DateTime.MinValue in DataHoraExclusao marks an active record. An active record gets its
        /// fields unlocked, the badge removed and the delete style. A deleted record gets its
        /// fields locked, saving disabled, the badge shown with the user and time of deletion, and
        /// the restore style. In both cases the delete button keeps the state set by
        /// VerificarPermissoesUsuario, so a user with isExcluir can restore.
        /// </summary>
        private void VerificarExclusaoLiberacao()
        {
            VerificarPermissoesUsuario();
            if (Promocao.DataHoraExclusao == DateTime.MinValue)
            {
                AlterarBloqueioCampos(true);
                if (leftCommands.Items.Contains(btnRegistroExcluido))
                {
                    leftCommands.Items.Remove(btnRegistroExcluido);
                }
                btnExcluir.Style = (Style)FindResource("BotaoExcluir");
                if (Permissao.isAlterar)
                {
                    btnGravar.IsEnabled = true;
                }
            }
            else
            {
                AlterarBloqueioCampos(false);
                btnGravar.IsEnabled = false;
                if (!leftCommands.Items.Contains(btnRegistroExcluido))
                {
                    leftCommands.Items.Add(btnRegistroExcluido);
                }
                btnRegistroExcluido.ToolTip = $"REGISTRO EXCLUÍDO POR {Promocao.UsuarioExclusao.NomeUsuario} EM {Promocao.DataHoraExclusao}";
                btnExcluir.Style = (Style)FindResource("BotaoLiberar");
            }
        }

        /// <summary>
        /// Locks or unlocks the goods combo, price, quantity and the seven day checkboxes together.
        /// The description and the payment-method combo are not part of this set.
        /// </summary>
        private void AlterarBloqueioCampos(bool isLiberado)
        {
            cboMercadoria.IsEnabled = txtPreco.IsEnabled = txtQuantidade.IsEnabled = chkDay0.IsEnabled = chkDay1.IsEnabled = chkDay2.IsEnabled = chkDay3.IsEnabled = chkDay4.IsEnabled = chkDay5.IsEnabled = chkDay6.IsEnabled = isLiberado;
        }

        /// <summary>
        /// Each day returned for the promotion checks its box and loads its four times. Days that
        /// are not returned keep whatever the controls already hold.
        /// </summary>
        private void ListarDias()
        {
            PromocoesDAO.ListarDiasPorPromocao(Promocao).ForEach(dia => VerificarDiaMarcado(dia));
        }

        private void LimparDias()
        {
            // Only the checkboxes are cleared; the time pickers keep their current values.
            chkDay0.IsChecked = chkDay1.IsChecked = chkDay2.IsChecked = chkDay3.IsChecked = chkDay4.IsChecked = chkDay5.IsChecked = chkDay6.IsChecked = false;
        }

        /// <summary>
        /// Builds one DiaSemana for each code from 0 to 6, reading chkDayN and the four pickers
        /// whose names end in dayN. Each time goes through SelectedDateTime.ToString(), then
        /// IsDate, then "HH:mm", so a picker set to 14:30 is stored as "14:30". Unchecked days are
        /// built with their times too; the caller filters them out.
        /// </summary>
        private List<DiaSemana> GravarPeriodo()
        {
            List<DiaSemana> periodos = new();
            for (int i = 0; i < 7; i++)
            {
                DiaSemana dia = new();
                dia.CodigoDiaSemana = i;
                switch (i)
                {
                    case 0:
                        {
                            dia.IsMarcado = chkDay0.IsChecked == true;
                            dia.HoraInicioPeriodo1 = Auxiliar.IsDate(tpInicio1day0.SelectedDateTime.ToString()).ToString("HH:mm");
                            dia.HoraFimPeriodo1 = Auxiliar.IsDate(tpFim1day0.SelectedDateTime.ToString()).ToString("HH:mm");
                            dia.HoraInicioPeriodo2 = Auxiliar.IsDate(tpInicio2day0.SelectedDateTime.ToString()).ToString("HH:mm");
                            dia.HoraFimPeriodo2 = Auxiliar.IsDate(tpFim2day0.SelectedDateTime.ToString()).ToString("HH:mm");
                        }
                        break;
                    case 1:
                        {
                            dia.IsMarcado = chkDay1.IsChecked == true;
                            dia.HoraInicioPeriodo1 = Auxiliar.IsDate(tpInicio1day1.SelectedDateTime.ToString()).ToString("HH:mm");
                            dia.HoraFimPeriodo1 = Auxiliar.IsDate(tpFim1day1.SelectedDateTime.ToString()).ToString("HH:mm");
                            dia.HoraInicioPeriodo2 = Auxiliar.IsDate(tpInicio2day1.SelectedDateTime.ToString()).ToString("HH:mm");
                            dia.HoraFimPeriodo2 = Auxiliar.IsDate(tpFim2day1.SelectedDateTime.ToString()).ToString("HH:mm");
                        }
                        break;
                    case 2:
                        {
                            dia.IsMarcado = chkDay2.IsChecked == true;
                            dia.HoraInicioPeriodo1 = Auxiliar.IsDate(tpInicio1day2.SelectedDateTime.ToString()).ToString("HH:mm");
                            dia.HoraFimPeriodo1 = Auxiliar.IsDate(tpFim1day2.SelectedDateTime.ToString()).ToString("HH:mm");
                            dia.HoraInicioPeriodo2 = Auxiliar.IsDate(tpInicio2day2.SelectedDateTime.ToString()).ToString("HH:mm");
                            dia.HoraFimPeriodo2 = Auxiliar.IsDate(tpFim2day2.SelectedDateTime.ToString()).ToString("HH:mm");
                        }
                        break;
                    case 3:
                        {
                            dia.IsMarcado = chkDay3.IsChecked == true;
                            dia.HoraInicioPeriodo1 = Auxiliar.IsDate(tpInicio1day3.SelectedDateTime.ToString()).ToString("HH:mm");
                            dia.HoraFimPeriodo1 = Auxiliar.IsDate(tpFim1day3.SelectedDateTime.ToString()).ToString("HH:mm");
                            dia.HoraInicioPeriodo2 = Auxiliar.IsDate(tpInicio2day3.SelectedDateTime.ToString()).ToString("HH:mm");
                            dia.HoraFimPeriodo2 = Auxiliar.IsDate(tpFim2day3.SelectedDateTime.ToString()).ToString("HH:mm");
                        }
                        break;
                    case 4:
                        {
                            dia.IsMarcado = chkDay4.IsChecked == true;
                            dia.HoraInicioPeriodo1 = Auxiliar.IsDate(tpInicio1day4.SelectedDateTime.ToString()).ToString("HH:mm");
                            dia.HoraFimPeriodo1 = Auxiliar.IsDate(tpFim1day4.SelectedDateTime.ToString()).ToString("HH:mm");
                            dia.HoraInicioPeriodo2 = Auxiliar.IsDate(tpInicio2day4.SelectedDateTime.ToString()).ToString("HH:mm");
                            dia.HoraFimPeriodo2 = Auxiliar.IsDate(tpFim2day4.SelectedDateTime.ToString()).ToString("HH:mm");
                        }
                        break;
                    case 5:
                        {
                            dia.IsMarcado = chkDay5.IsChecked == true;
                            dia.HoraInicioPeriodo1 = Auxiliar.IsDate(tpInicio1day5.SelectedDateTime.ToString()).ToString("HH:mm");
                            dia.HoraFimPeriodo1 = Auxiliar.IsDate(tpFim1day5.SelectedDateTime.ToString()).ToString("HH:mm");
                            dia.HoraInicioPeriodo2 = Auxiliar.IsDate(tpInicio2day5.SelectedDateTime.ToString()).ToString("HH:mm");
                            dia.HoraFimPeriodo2 = Auxiliar.IsDate(tpFim2day5.SelectedDateTime.ToString()).ToString("HH:mm");
                        }
                        break;
                    case 6:
                        {
                            dia.IsMarcado = chkDay6.IsChecked == true;
                            dia.HoraInicioPeriodo1 = Auxiliar.IsDate(tpInicio1day6.SelectedDateTime.ToString()).ToString("HH:mm");
                            dia.HoraFimPeriodo1 = Auxiliar.IsDate(tpFim1day6.SelectedDateTime.ToString()).ToString("HH:mm");
                            dia.HoraInicioPeriodo2 = Auxiliar.IsDate(tpInicio2day6.SelectedDateTime.ToString()).ToString("HH:mm");
                            dia.HoraFimPeriodo2 = Auxiliar.IsDate(tpFim2day6.SelectedDateTime.ToString()).ToString("HH:mm");
                        }
                        break;
                }
                periodos.Add(dia);
            }
            return periodos;
        }

        /// <summary>
        /// Does the reverse of GravarPeriodo. Because the pickers hold a full DateTime, each stored
        /// "HH:mm" is joined to today's date and ":00" before parsing. For example, "08:00" becomes
        /// "&lt;today&gt; 08:00:00", and only the time part matters. Every day passed in has both
        /// its box and its IsMarcado set to true, whatever IsMarcado held before. Codes outside 0–6
        /// match no case and are ignored.
        /// </summary>
        private void VerificarDiaMarcado(DiaSemana dia)
        {
            switch (dia.CodigoDiaSemana)
            {
                case 0:
                    {
                        chkDay0.IsChecked = dia.IsMarcado = true;
                        tpInicio1day0.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraInicioPeriodo1}:00");
                        tpFim1day0.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraFimPeriodo1}:00");
                        tpInicio2day0.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraInicioPeriodo2}:00");
                        tpFim2day0.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraFimPeriodo2}:00");
                    }
                    break;
                case 1:
                    {
                        chkDay1.IsChecked = dia.IsMarcado = true;
                        tpInicio1day1.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraInicioPeriodo1}:00");
                        tpFim1day1.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraFimPeriodo1}:00");
                        tpInicio2day1.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraInicioPeriodo2}:00");
                        tpFim2day1.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraFimPeriodo2}:00");
                    }
                    break;
                case 2:
                    {
                        chkDay2.IsChecked = dia.IsMarcado = true;
                        tpInicio1day2.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraInicioPeriodo1}:00");
                        tpFim1day2.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraFimPeriodo1}:00");
                        tpInicio2day2.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraInicioPeriodo2}:00");
                        tpFim2day2.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraFimPeriodo2}:00");
                    }
                    break;
                case 3:
                    {
                        chkDay3.IsChecked = dia.IsMarcado = true;
                        tpInicio1day3.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraInicioPeriodo1}:00");
                        tpFim1day3.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraFimPeriodo1}:00");
                        tpInicio2day3.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraInicioPeriodo2}:00");
                        tpFim2day3.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraFimPeriodo2}:00");
                    }
                    break;
                case 4:
                    {
                        chkDay4.IsChecked = dia.IsMarcado = true;
                        tpInicio1day4.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraInicioPeriodo1}:00");
                        tpFim1day4.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraFimPeriodo1}:00");
                        tpInicio2day4.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraInicioPeriodo2}:00");
                        tpFim2day4.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraFimPeriodo2}:00");
                    }
                    break;
                case 5:
                    {
                        chkDay5.IsChecked = dia.IsMarcado = true;
                        tpInicio1day5.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraInicioPeriodo1}:00");
                        tpFim1day5.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraFimPeriodo1}:00");
                        tpInicio2day5.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraInicioPeriodo2}:00");
                        tpFim2day5.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraFimPeriodo2}:00");
                    }
                    break;
                case 6:
                    {
                        chkDay6.IsChecked = dia.IsMarcado = true;
                        tpInicio1day6.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraInicioPeriodo1}:00");
                        tpFim1day6.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraFimPeriodo1}:00");
                        tpInicio2day6.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraInicioPeriodo2}:00");
                        tpFim2day6.SelectedDateTime = Auxiliar.IsDate($"{DateTime.Today:dd/MM/yyyy} {dia.HoraFimPeriodo2}:00");
                    }
                    break;
            }
        }

        /// <summary>
        /// Collects one bullet for each missing field and shows them all in a single message
        /// instead of stopping at the first. For example, a blank description and a price of 0 give
        /// two bullets. Quantity and price fail only when IsDecimal returns 0.
        /// </summary>
        private bool ValidarCampos()
        {
            string validar = string.Empty;
            bool retorno = true;
            if (string.IsNullOrWhiteSpace(txtDescricao.Text))
            {
                validar += "\n• Descrição";
            }
            if (dgMercadorias.Items.Count == 0)
            {
                validar += "\n• Mercadoria";
            }
            if (Auxiliar.IsDecimal(txtQuantidade.Text) == 0)
            {
                validar += "\n• Quantidade";
            }
            if (Auxiliar.IsDecimal(txtPreco.Text) == 0)
            {
                validar += "\n• Preço";
            }
            if (!string.IsNullOrWhiteSpace(validar))
            {
                Auxiliar.ExibirMensagem("Os campos obrigátórios abaixo não foram preenchidos:" + validar, Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                retorno = false;
            }
            return retorno;
        }

        private void LimparCampos()
        {
            // A new object with code 0 makes the next save insert a new record instead of updating
            // the previous one.
            Promocao = new();
            Title = "Nova Promoção";
            txtCodigoPromocao.Text = txtQuantidade.Text = txtPreco.Text = txtDescricao.Text = txtRegistroFormaPagamento.Text = string.Empty;
            cboMercadoria.SelectedIndex = cboFormasPagamentos.SelectedIndex = -1;
            dgMercadorias.ItemsSource = null;
            txtDescricao.Focus();
            LimparDias();
            // Runs last, so the buttons are recomputed for the new object; with code 0, the delete
            // button ends up disabled.
            VerificarExclusaoLiberacao();
        }

        private void NovoRegistro()
        {
            LimparCampos();
        }

        /// <summary>
        /// Adds the goods and size selected in the combo to the grid. It is rejected if
        /// PromocoesDAO.Recuperar finds that pair in a promotion that has a code and is not
        /// deleted, or if the grid already has a row with the same goods code and size code.
        /// Otherwise the grid is rebound to a new list with the row added and the combo is cleared.
        /// Nothing is written to the database until the record is saved.
        /// </summary>
        private void AdicionarMercadoria()
        {
            MercadoriaTamanho mercadoriaTamanho = cboMercadoria.SelectedValue as MercadoriaTamanho;
            if (mercadoriaTamanho is null)
            {
                return;
            }
            Promocao promocao = PromocoesDAO.Recuperar(mercadoriaTamanho.CodigoMercadoria, mercadoriaTamanho.CodigoTamanho);
            if (promocao.CodigoPromocao > 0 && !promocao.IsExcluido)
            {
                Auxiliar.ExibirMensagem($"Mercadoria está na promoção #{promocao.CodigoPromocao} e não pode ser incluida!!", "Mercadoria já Ultilizada", MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }
            // The new row carries only the goods code and name plus the size code taken from the
            // combo item; Promocao is not set here.
            PromocaoMercadoria mercadoriaEmPromocao = new()
            {
                Mercadoria = new Mercadoria { CodigoMercadoria = mercadoriaTamanho.CodigoMercadoria, NomeMercadoria = mercadoriaTamanho.NomeMercadoria },
                RegistroTamanho = mercadoriaTamanho.CodigoTamanho
            };
            List<PromocaoMercadoria> mercadorias = dgMercadorias.Items.Cast<PromocaoMercadoria>().ToList();
            if (mercadorias.Any(x => x.Mercadoria.CodigoMercadoria == mercadoriaEmPromocao.Mercadoria.CodigoMercadoria && x.RegistroTamanho == mercadoriaEmPromocao.RegistroTamanho))
            {
                Auxiliar.ExibirMensagem("Mercadoria já foi incluida.", "Mercadoria incluida", MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }
            mercadorias.Add(mercadoriaEmPromocao);
            dgMercadorias.ItemsSource = mercadorias;
            cboMercadoria.SelectedIndex = -1;
            dgMercadorias.Items.Refresh();
        }
    }
}
