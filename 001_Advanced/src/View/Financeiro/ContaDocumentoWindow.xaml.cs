/*
 * Shows one payment document of an account in read-only fields and lets a user with delete
 * permission switch it between deleted and released, from the button or F4, after a yes/no
 * confirmation. The constructor only stores the permission, account and document; the fields are
 * filled in Loaded. After each switch, the button style and the deletion label are redrawn, and
 * the first open ContaWindow is asked to reload its document list.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Functions;
using Advanced.Repository.Financeiro;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Input;

namespace Advanced.View.Financeiro
{
    /// <summary>
    /// Um documento (pagamento) da conta, aberto pelo ContaWindow: mostra-o e o exclui ou libera (ContasDocumentosDAO).
    /// </summary>
    public partial class ContaDocumentoWindow : MetroWindow
    {
        private PermissaoMenu Permissao { get; }
        private Conta Conta { get; }
        private Conta.Documento Documento { get; }

        public ContaDocumentoWindow(PermissaoMenu permissao, Conta conta, Conta.Documento documento)
        {
            InitializeComponent();
            Permissao = permissao;
            Conta = conta;
            Documento = documento;
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Title = $"Documento #{Documento.CodigoDocumento} da Conta #{Conta.CodigoConta}";
            txtDataHoraDocumento.Text = Documento.DataHoraDocumento.ToString();
            txtFormaPagamento.Text = Documento.FormaPagamento.NomeFormaPagamento;
            txtAcrescimo.Text = Documento.Acrescimo.ToString("N2");
            txtDesconto.Text = Documento.Desconto.ToString("N2");
            txtValor.Text = Documento.Valor.ToString("N2");
            VerificarExclusaoLiberacao();
        }

        private void VerificarExclusaoLiberacao()
        {
            btnExcluir.IsEnabled = Permissao.isExcluir;
            // One button serves both actions, and its style follows IsExcluido. ExcluirRegistro
            // reads the same flag to choose between Liberar and Excluir, so the look of the button
            // and the action it performs always agree.
            btnExcluir.Style = (Style)FindResource(Documento.IsExcluido ? "BotaoLiberar" : "BotaoExcluir");
            lblExclusao.Content = Documento.IsExcluido ? $"EXCLUÍDO POR {Documento.UsuarioExclusao.NomeUsuario} EM {Documento.DataHoraExclusao}" : string.Empty;
        }

        private void ExcluirRegistro()
        {
            // F4 calls this method directly, so this check applies the delete permission to the
            // keyboard path as well as to the button.
            if (!btnExcluir.IsEnabled)
                return;

            string acao = Documento.IsExcluido ? "liberar" : "excluir";
            if (!Auxiliar.ExibirMensagem($"Confirma {acao} o documento?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao))
                return;

            // The redraw that follows reads Documento.IsExcluido again, so the button and label
            // reflect whatever state these DAO calls leave on this same object.
            if (Documento.IsExcluido)
                ContasDocumentosDAO.Liberar(Documento);
            else
                ContasDocumentosDAO.Excluir(Documento);

            VerificarExclusaoLiberacao();
            // Only the first open ContaWindow is refreshed; when none is open, the
            // null-conditional call does nothing.
            Application.Current.Windows.OfType<ContaWindow>().FirstOrDefault()?.ListarDocumentos();
        }

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
            else if (e.Key == Key.F4)
                ExcluirRegistro();
        }

        private void btnExcluir_Click(object sender, RoutedEventArgs e) => ExcluirRegistro();

        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();
    }
}
