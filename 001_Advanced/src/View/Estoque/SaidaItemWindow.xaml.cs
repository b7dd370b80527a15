/*
 * Shows one saída item and lets the user delete or release it, depending on whether it is already
 * excluded. The caller passes the permissions, the saída and the item. On load the delete button
 * is enabled from the permission and the item code, and an existing item is shown with its
 * observations, complementos and extra mercadorias. VerificarExclusaoLiberacao keeps the button
 * style and the excluded-record badge in step with Item.DataHoraExclusao. After a delete or
 * release, an open SaidaWindow is told to reload its items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Estoque;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Estoque;
using static Advanced.Domain.Entities.Parametros;

namespace Advanced.View.Estoque
{
    /// <summary>
    /// Interação lógica para SaidaItemWindow.xaml
    /// </summary>
    public partial class SaidaItemWindow
    {
        /// <summary>
        /// These defaults are replaced by the constructor arguments before InitializeComponent and
        /// before the window loads.
        /// </summary>
        private PermissaoMenu Permissao { get; set; } = new PermissaoMenu();             // PERMISSÕES DO USUÁRIO
        private Saida Saida { get; set; } = new Saida();
        private Saida.Item Item { get; set; } = new Saida.Item();

        public SaidaItemWindow(PermissaoMenu permissao, Saida saida, Saida.Item item)
        {
            Permissao = permissao;
            Saida = saida;
            Item = item;
            InitializeComponent();
        }

        #region EVENTOS DA WINDOW

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                return;
            }

            if (e.Key == Key.F4)
            {
                ExcluirRegistro();
                return;
            }
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            VerificarPermissoesUsuario();
            // A new item with code 0 is not displayed, and its delete button stays disabled.
            if (Item.CodigoItem != 0) ExibirRegistro();
        }

        #endregion

        #region EVENTOS DOS BOTÕES

        private void btnExcluir_Click(object sender, RoutedEventArgs e) => ExcluirRegistro();

        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();

        private void MetroWindow_Activated(object sender, EventArgs e) => Opacity = 1;
        #endregion

        #region MÉTODOS AUXILIARES

        private void VerificarPermissoesUsuario()
        {
            btnExcluir.IsEnabled = true;
            // The button stays enabled only when the user may delete and the item has a nonzero
            // code.
            if (!Permissao.isExcluir || Item.CodigoItem == 0) btnExcluir.IsEnabled = false;     //SE USUÁRIO NÃO PUDER EXCLUIR, DESABILITAR BOTÃO // SE NÃO É REGISTRO NOVO
        }

        /// <summary>
        /// CONFIRMA EXCLUSÃO DO REGISTRO E EXECUTA INATIVAÇÃO / LIBERA.
        /// </summary>
        private void ExcluirRegistro()
        {
            if (!btnExcluir.IsEnabled) return;                                                          // Não pode excluir ou registro é novo
            if (Item.CodigoItem == 0) return;
            // The Tag text names the operation: it is lowercased into the prompt and compared with
            // ACAO_INATIVAR to choose between deleting and releasing the item.
            string Operacao = btnExcluir.Tag.ToString();

            if (!Auxiliar.ExibirMensagem("Confirma " + Operacao.ToLower() + " o registro?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao, isBloquearTela: true)) return;
            if (Operacao == ACAO_INATIVAR)
            {
                SaidasDAO.ExcluirItem(Item, false);
            }
            else
            {
                SaidasDAO.LiberarItem(Item);
            }
            // Rebuilds the badge and button style from the current Item fields.
            VerificarExclusaoLiberacao();
            // Keeps the item list in an open SaidaWindow in step with the change.
            if (Auxiliar.IsAbertoWindow<SaidaWindow>()) Functions.Functions.ObterWindow<SaidaWindow>().ListarItens();
        }

        private void ExibirRegistro()
        {
            Title = $"Item #{Item.CodigoItem}";
            // Links the item to the saída passed in before the list queries below use it.
            Item.Saida = Saida;
            txtCodigoItem.Text = Item.CodigoItem.ToString();
            txtNomeMercadoria.Text = Item.Mercadoria.NomeMercadoria;
            txtRegistroMercadoria.Text = Item.Mercadoria.CodigoMercadoria.ToString();
            // Numbers use the pt-BR format, e.g. 1234.5 shows as 1.234,50.
            txtQuantidade.Text = Item.Quantidade.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtPreco.Text = Item.Preco.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtDesconto.Text = Item.Desconto.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtAcrescimo.Text = Item.Acrescimo.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtSubtotal.Text = Item.Subtotal.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtNomeUsuario.Text = Item.Usuario.NomeUsuario;
            txtRegistroUsuario.Text = Item.Usuario.CodigoUsuario.ToString();
            txtObservacao.Text = Item.Observacao;

            dgObservacoes.ItemsSource = SaidasDAO.ListarObservacoesPorItem(Item);
            dgComplementos.ItemsSource = SaidasDAO.ListarComplementosPorItem(Item);
            dgMercadoriasAdicionais.ItemsSource = SaidasDAO.ListarMercadoriasPorItem(Item);
            VerificarExclusaoLiberacao();
        }

        /// <summary>
        /// VERIFICA SE É  NECESSÁRIO MOSTRAR O BOTÃO REGISTRO EXCLUÍDO E ARRUMA CONDIÇÃO DO BOTÃO LIBERAR / EXCLUIR.
        /// </summary>
        private void VerificarExclusaoLiberacao()
        {
            VerificarPermissoesUsuario();
            // DateTime.MinValue marks an item that has never been excluded.
            if (Item.DataHoraExclusao == DateTime.MinValue)     // REGISTRO ATIVO
            {
                // The badge is removed from or added to leftCommands rather than hidden, and the
                // Contains checks stop it from being removed when absent or added twice.
                if (leftCommands.Items.Contains(btnRegistroExcluido)) leftCommands.Items.Remove(btnRegistroExcluido);
                btnExcluir.Style = (Style)FindResource("BotaoExcluir");
            }
            else                                                // REGISTRO EXCLUÍDO
            {
                if (!leftCommands.Items.Contains(btnRegistroExcluido)) leftCommands.Items.Add(btnRegistroExcluido);
                // The tooltip names the user and the time of the exclusion.
                btnRegistroExcluido.ToolTip = $"REGISTRO EXCLUÍDO POR {Item.UsuarioExclusao.NomeUsuario} EM {Item.DataHoraExclusao}";
                btnExcluir.Style = (Style)FindResource("BotaoLiberar");                         //MUDAR BOTÃO
            }
        }
        #endregion
    }
}
