/*
 * Window for creating, editing, inactivating and releasing one Operadora record and choosing which
 * FormaPagamento rows are linked to it. On load, a CodigoOperadora of zero opens a blank form; any
 * other value fills the fields from the record. Saving writes the Operadora, takes the new
 * auto-increment code when the record is new, then writes the checked payment forms under that
 * code. VerificarExclusaoLiberacao rebuilds button and field states from the permissions and
 * DataHoraExclusao after every load, save and delete. Any open RegistrosWindow for this type is
 * asked to reload its list after a change.
 */
#region USING
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Financeiro;
using MahApps.Metro.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
#endregion

namespace Advanced.View.Financeiro
{
    /// <summary>
    /// Interação lógica para OperadoraWindow.xaml
    /// </summary>
    public partial class OperadoraWindow : MetroWindow
    {
        #region PROPRIEDADES
        /// <summary>
        /// Permissions and the record being edited, shared by every method below; both are replaced
        /// by the constructor, and Operadora is replaced again by LimparCampos.
        /// </summary>
        private PermissaoMenu Permissao { get; set; } = new();
        private Domain.Entities.Financeiro.Operadora Operadora { get; set; } = new();
        #endregion

        #region CONSTRUTOR
        public OperadoraWindow(PermissaoMenu permissao, Domain.Entities.Financeiro.Operadora operadora)
        {
            InitializeComponent();
            Permissao = permissao;
            Operadora = operadora;
        }
        #endregion

        #region EVENTOS
        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            VerificarPermissoesUsuario();
            // A CodigoOperadora of zero marks a record not yet saved, so a blank form is prepared
            // instead of filling the fields.
            if (!Operadora.CodigoOperadora.Equals(0)) ExibirRegistro(); else NovoRegistro();
        }
        private void btnGravar_Click(object sender, RoutedEventArgs e) => GravarRegistro();
        private void btnExcluir_Click(object sender, RoutedEventArgs e) => ExcluirRegistro();
        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();
        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // These shortcuts call the methods directly and skip the buttons, so GravarRegistro
            // and ExcluirRegistro check the buttons' IsEnabled themselves.
            if (e.Key.Equals(Key.Escape)) Close();
            else if (e.Key.Equals(Key.F2)) NovoRegistro();
            else if (e.Key.Equals(Key.F3)) GravarRegistro();
            else if (e.Key.Equals(Key.F4)) ExcluirRegistro();
        }        
        private void dgFormasPagamento_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking a row toggles its IsMarcado mark, and the grid is refreshed so the new mark
            // is redrawn; only marked rows are saved.
            if (dgFormasPagamento.SelectedItem is not FormaPagamento registro) return;
            registro.IsMarcado = !registro.IsMarcado;
            dgFormasPagamento.Items.Refresh();
        }
        private void btnNovo_Click(object sender, RoutedEventArgs e) => NovoRegistro();
        #endregion

        #region METODOS
        private void VerificarPermissoesUsuario()
        {
            // Buttons are first reset to enabled and the deleted-record indicator is removed, so
            // state left from a previous record does not carry over.
            btnGravar.IsEnabled = btnExcluir.IsEnabled = true;
            if (leftCommands.Items.Contains(btnRegistroExcluido)) leftCommands.Items.Remove(btnRegistroExcluido);
            if (!Permissao.isAlterar) btnGravar.IsEnabled = false;
            // Delete stays disabled for an unsaved record (code zero) even when the user has
            // delete permission.
            if (!Permissao.isExcluir || Operadora.CodigoOperadora.Equals(0)) btnExcluir.IsEnabled = false;
        }
        private void GravarRegistro(bool isExibirMensagem = true)
        {
            if (!btnGravar.IsEnabled) return;
            if (!ValidarCampos()) return;

            Operadora.NomeOperadora = txtNomeOperadora.Text;
            Operadora.TaxaOperadora = Auxiliar.IsDecimal(txtTaxaOperadora.Text);
            if (OperadorasDAO.Gravar(Operadora, true))
            {
                // A new record only gets its code after the insert, and the payment-form write
                // below needs that code, so this step must come first.
                if (Operadora.CodigoOperadora.Equals(0))
                {
                    Operadora.CodigoOperadora = Connection.RecuperarAutoIncrement();
                    txtCodigoOperadora.Text = Operadora.CodigoOperadora.ToString();
                    Title = $"Operadora #{Operadora.CodigoOperadora}";
                }

                // Only the marked rows in the grid are passed, together with the record's code.
                FormasPagamentoDAO.GravarFormasPagamentoOperadoras(dgFormasPagamento.Items.Cast<FormaPagamento>().ToList().Where(d => d.IsMarcado).ToList(), Operadora.CodigoOperadora);

                // Any open list window showing Operadora records is reloaded so it shows the saved
                // values.
                var registros = Application.Current.Windows.OfType<RegistrosWindow>().FirstOrDefault(w => w.Tipo.Equals(typeof(Domain.Entities.Financeiro.Operadora)));
                if (registros is not null) registros.ListarRegistros();
                // After the first save of a new record the code is no longer zero, so Delete can
                // be enabled here when the user has permission.
                VerificarExclusaoLiberacao();
                if(isExibirMensagem) Auxiliar.ExibirMensagem("Registro gravado com sucesso.", Title, MessageBoxTipo.OK, MessageBoxImagem.Informacao);
            }
        }
        private void ExcluirRegistro()
        {
            if (!btnExcluir.IsEnabled) return;
            if (Operadora.CodigoOperadora.Equals(0)) return;

            // The button's Tag selects the action: if it equals ACAO_INATIVAR the record is
            // deleted, otherwise it is released. Its lowercase text also fills the confirmation
            // question.
            var tag = btnExcluir.Tag.ToString();
            if (!Auxiliar.ExibirMensagem("Confirma " + tag.ToLower() + " o registro?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao)) return;
            if (tag.Equals(Parametros.ACAO_INATIVAR)) OperadorasDAO.Excluir(Operadora);
            else OperadorasDAO.Liberar(Operadora);
            VerificarExclusaoLiberacao();

            var registros = Application.Current.Windows.OfType<RegistrosWindow>().FirstOrDefault(w => w.Tipo.Equals(typeof(Domain.Entities.Financeiro.Operadora)));
            if (registros is not null) registros.ListarRegistros();
        }
        private void ExibirRegistro()
        {
            Title = $"Operadora #{Operadora.CodigoOperadora}";
            txtCodigoOperadora.Text = Operadora.CodigoOperadora.ToString();
            txtNomeOperadora.Text = Operadora.NomeOperadora;
            // The rate is shown with two decimals, for example 2.5 becomes "2.50" in a culture
            // that uses a point.
            txtTaxaOperadora.Text = Operadora.TaxaOperadora.ToString("N2");
            ListarFormasPagamento();
            VerificarExclusaoLiberacao();
        }
        private void VerificarExclusaoLiberacao()
        {
            VerificarPermissoesUsuario();
            // DateTime.MinValue in DataHoraExclusao means the record has not been deleted.
            if (Operadora.DataHoraExclusao.Equals(DateTime.MinValue))/*REGISTRO NÃO EXCLUÍDO*/
            {
                AlterarBloqueioCampos(true);
                if (leftCommands.Items.Contains(btnRegistroExcluido)) leftCommands.Items.Remove(btnRegistroExcluido);
                btnExcluir.Style = (Style)FindResource("BotaoExcluir");
                if(Permissao.isAlterar) btnGravar.IsEnabled = true;
            }
            else
            {
                // A deleted record is read-only: fields are locked, saving is blocked, and the
                // Delete button takes the release style.
                AlterarBloqueioCampos(false);
                btnGravar.IsEnabled = false;
                if (!leftCommands.Items.Contains(btnRegistroExcluido)) leftCommands.Items.Add(btnRegistroExcluido);
                btnRegistroExcluido.ToolTip = "REGISTRO EXCLUÍDO POR " + Operadora.UsuarioExclusao.NomeUsuario + " EM " + Operadora.DataHoraExclusao.ToString();
                btnExcluir.Style = (Style)FindResource("BotaoLiberar");
            }
        }
        private void AlterarBloqueioCampos(bool isLiberado)
        {
            // Only the name and the payment-form grid are locked; the code and rate text boxes
            // keep their state.
            txtNomeOperadora.IsEnabled = dgFormasPagamento.IsEnabled = isLiberado;
        }
        private bool ValidarCampos()
        {
            string campos = string.Empty;
            bool isValidar = true;
            // The name is the only required field; each missing field adds one bulleted line to
            // the message.
            if (txtNomeOperadora.Text.Trim().Equals(string.Empty)) campos += "\n• Nome da Operadora";

            if (!campos.Equals(string.Empty))
            {
                Auxiliar.ExibirMensagem("Os campos obrigátórios abaixo não foram preenchidos:" + campos, Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                isValidar = false;
            }
            return isValidar;
        }
        /// <summary>
        /// Lists the payment forms with their link state for this record's code.
        /// </summary>
        private void ListarFormasPagamento() => dgFormasPagamento.ItemsSource = FormasPagamentoDAO.ListarFormasPagamentoOperadoras(Operadora.CodigoOperadora);
        private void LimparCampos()
        {
            Title = "Nova Operadora";
            txtCodigoOperadora.Text = txtNomeOperadora.Text = txtTaxaOperadora.Text = string.Empty;
            // Code zero is passed here so the grid lists the payment forms for a record that has
            // no code yet.
            dgFormasPagamento.ItemsSource = FormasPagamentoDAO.ListarFormasPagamentoOperadoras(0);
            // A fresh Operadora with code zero makes the next save an insert; it must be set
            // before VerificarExclusaoLiberacao so the buttons match a new record.
            Operadora = new();
            VerificarExclusaoLiberacao();
        }
        private void NovoRegistro()
        {
            LimparCampos();
            txtNomeOperadora.Focus();
        }
        #endregion
    }
}
