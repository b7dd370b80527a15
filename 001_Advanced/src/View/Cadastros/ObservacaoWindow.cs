/*
 * Provides a window for creating, editing, inactivating and releasing a single Observacao and its
 * links to categories. Loaded either shows the record passed to the constructor or starts a blank
 * one, depending on whether its code is zero. Buttons and the F2–F4 and Escape shortcuts lead to
 * the same save, delete and new routines. Those routines share the Observacao property and the
 * button states. VerificarExclusaoLiberacao runs after each of them to reset which buttons and
 * fields are usable from the permissions and the entity's exclusion stamp.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using MahApps.Metro.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Advanced.View.Cadastros
{
    public partial class ObservacaoWindow : MetroWindow
    {
        /// <summary>
        /// Método construtor para métodos externos.
        /// </summary>
        /// <param name="permissao">Permissões para botões e comandos na janela.</param>
        /// <param name="observacao">Entidade de observação para listagem.</param>
        public ObservacaoWindow( PermissaoMenu permissao, Observacao observacao )
        {
            InitializeComponent();
            Permissao = permissao;
            Observacao = observacao;

            // The Comercializável checkbox is hidden unless the configuration allows it, but its
            // value is still read and saved in GravarRegistro.
            if ( !Parametros.Configuracao.IsPodeUtilizarVellaVik )
                chkComercializavelCliente.Visibility = Visibility.Collapsed;
        }

        private PermissaoMenu Permissao { get; set; } = new PermissaoMenu();

        private Observacao Observacao { get; set; } = new Observacao();

        private void MetroWindow_Loaded( object sender, RoutedEventArgs e )
        {
            //atribuir as permissões ao usuario logado
            VerificarPermissoesUsuario();

            // A nonzero code means an existing record was passed in, so its data is shown; zero
            // starts a new, empty record.
            if ( !Observacao.CodigoObservacao.Equals( 0 ) )
                ExibirRegistro();
            else
                NovoRegistro();
        }

        private void btnGravar_Click( object sender, RoutedEventArgs e )
        {
            GravarRegistro();
        }

        private void btnExcluir_Click( object sender, RoutedEventArgs e )
        {
            ExcluirRegistro();
        }

        private void btnFechar_Click( object sender, RoutedEventArgs e )
        {
            Close();
        }

        /// <summary>
        /// The shortcuts call the same routines as the buttons, which check the button state
        /// themselves, so a key press cannot bypass a disabled button.
        /// </summary>
        private void MetroWindow_KeyDown( object sender, KeyEventArgs e )
        {
            switch ( e.Key )
            {
                case Key.Escape:
                    Close();
                    break;
                case Key.F2:
                    NovoRegistro();
                    break;
                case Key.F3:
                    GravarRegistro();
                    break;
                case Key.F4:
                    ExcluirRegistro();
                    break;
            }
        }

        /// <summary>
        /// Marca ou desmarca o item do checkbox.
        /// </summary>
        private void dgCategorias_MouseUp( object sender, MouseButtonEventArgs e )
        {
            // A click with no selection, or on a row that is not a Categoria, does nothing.
            if ( dgCategorias.SelectedItem is not Categoria categoria )
                return;

            categoria.IsMarcado = !categoria.IsMarcado;
            // The refresh redraws the grid so the toggled mark shows, since the change is made on
            // the item and not through the grid.
            dgCategorias.Items.Refresh();
        }

        private void btnNovo_Click( object sender, RoutedEventArgs e )
        {
            NovoRegistro();
        }

        /// <summary>
        /// Verifica as permissões definidas a usuário logado na tela.
        /// </summary>
        private void VerificarPermissoesUsuario()
        {
            // Both buttons and the excluded-record marker are reset first, so each call starts
            // from the same state regardless of what the previous record left behind.
            btnGravar.IsEnabled = btnExcluir.IsEnabled = true;
            if ( leftCommands.Items.Contains( btnRegistroExcluido ) )
                leftCommands.Items.Remove( btnRegistroExcluido );

            if ( !Permissao.isAlterar )
                btnGravar.IsEnabled = false;

            // A record that has not been saved yet (code 0) cannot be deleted, even with
            // permission.
            if ( !Permissao.isExcluir || Observacao.CodigoObservacao.Equals( 0 ) )
                btnExcluir.IsEnabled = false;
        }

        /// <summary>
        /// Grava um novo registro ou alterar um registro existente.
        /// </summary>
        private void GravarRegistro( bool isExibirMensagem = true )
        {
            // This guard makes F3 respect missing permission and excluded records, because
            // VerificarExclusaoLiberacao disables the button in those cases.
            if ( !btnGravar.IsEnabled )
                return;
            //validar campos
            if ( !ValidarCampos() )
                return;

            Observacao.NomeObservacao = txtNomeObservacao.Text;
            Observacao.isComercializavelCliente = Auxiliar.IsBool( chkComercializavelCliente.IsChecked.ToString() );
            if ( ObservacoesDAO.Gravar( Observacao ) )
            {
                if ( Observacao.CodigoObservacao.Equals( 0 ) )
                {
                    // The new key is read right after the insert and assigned before the category
                    // links are saved, so the links use the real code instead of 0.
                    Observacao.CodigoObservacao = Connection.RecuperarAutoIncrement();
                    txtCodigoObservacao.Text = Observacao.CodigoObservacao.ToString();
                    Title = $"Observação #{Observacao.CodigoObservacao}";
                }
                //gravar os relacionamentos entre categorias e observação
                CategoriasDAO.GravarCategoriasObservacoes( dgCategorias.Items.Cast<Categoria>().Where( d => d.IsMarcado ).ToList(), Observacao.CodigoObservacao );

                if ( Auxiliar.IsAbertoWindow<ComplementosObservacoesWindow>() )
                    Functions.Functions.ObterWindow<ComplementosObservacoesWindow>().ListarRegistros();

                // Re-evaluates the buttons now that the code is nonzero, which enables delete for
                // a newly saved record when the user has permission.
                VerificarExclusaoLiberacao();

                if ( isExibirMensagem )
                    Auxiliar.ExibirMensagem( "Registro gravado com sucesso.", Title, MessageBoxTipo.OK, MessageBoxImagem.Sucesso, 2 );
            }
        }

        /// <summary>
        /// Excluir um registro existente.
        /// </summary>
        private void ExcluirRegistro()
        {
            if ( !btnExcluir.IsEnabled )
                return;

            if ( Observacao.CodigoObservacao.Equals( 0 ) )
                return;
            // The Tag text chooses the action and also forms the confirmation question; if it
            // equals ACAO_INATIVAR the record is inactivated, otherwise it is released.
            var txtAcao = btnExcluir.Tag.ToString();
            if ( !Auxiliar.ExibirMensagem( "Confirma " + txtAcao.ToLower() + " o registro?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao ) )
                return;

            if ( txtAcao.Equals( Parametros.ACAO_INATIVAR ) )
                ObservacoesDAO.Excluir( Observacao );
            else
                ObservacoesDAO.Liberar( Observacao );

            // Button and field states are recomputed from the entity's exclusion stamp after the
            // action, and any open complements list is refreshed.
            VerificarExclusaoLiberacao();
            if ( Auxiliar.IsAbertoWindow<ComplementosObservacoesWindow>() )
                Functions.Functions.ObterWindow<ComplementosObservacoesWindow>().ListarRegistros();
        }

        /// <summary>
        /// Exibe os dados do registro selecionado em tela.
        /// </summary>
        private void ExibirRegistro()
        {
            Title = $"Observação #{Observacao.CodigoObservacao}";
            txtCodigoObservacao.Text = Observacao.CodigoObservacao.ToString();
            txtNomeObservacao.Text = Observacao.NomeObservacao;
            chkComercializavelCliente.IsChecked = Observacao.isComercializavelCliente;
            // Categories are loaded for this record's code so the grid reflects its existing links
            // before the exclusion state locks or unlocks the grid.
            ListarCategorias();
            VerificarExclusaoLiberacao();
        }

        /// <summary>
        /// Adiciona botão de liberar, alterar imagem do botão excluir.
        /// </summary>
        private void VerificarExclusaoLiberacao()
        {
            VerificarPermissoesUsuario();
            // A DataHoraExclusao of DateTime.MinValue marks an active record: fields are unlocked
            // and the delete button shows the delete style.
            if ( Observacao.DataHoraExclusao.Equals( DateTime.MinValue ) )
            {
                AlterarBloqueioCampos( true );
                if ( leftCommands.Items.Contains( btnRegistroExcluido ) )
                    leftCommands.Items.Remove( btnRegistroExcluido );

                btnExcluir.Style = ( Style )FindResource( "BotaoExcluir" );
                if ( Permissao.isAlterar )
                    btnGravar.IsEnabled = true;
            }
            else
            {
                // For an excluded record the fields are locked and save is disabled. Delete keeps
                // the enabled state set by VerificarPermissoesUsuario, so releasing still requires
                // delete permission.
                AlterarBloqueioCampos( false );
                btnGravar.IsEnabled = false;
                //mostrar botão de registro excluído
                if ( !leftCommands.Items.Contains( btnRegistroExcluido ) )
                    leftCommands.Items.Add( btnRegistroExcluido );

                // The tooltip on the marker shows who excluded the record and when.
                btnRegistroExcluido.ToolTip = "REGISTRO EXCLUÍDO POR " + Observacao.UsuarioExclusao.NomeUsuario + " EM " + Observacao.DataHoraExclusao.ToString();
                btnExcluir.Style = ( Style )FindResource( "BotaoLiberar" );
            }
        }

        private void AlterarBloqueioCampos( bool hasLiberado )
        {
            // A single flag locks or unlocks all three editable inputs together; true means
            // editable.
            txtNomeObservacao.IsEnabled = dgCategorias.IsEnabled = chkComercializavelCliente.IsEnabled = hasLiberado;
        }

        private bool ValidarCampos()
        {
            var backgroundCampos = string.Empty;
            var hasValido = true;

            // A name made only of spaces fails, because it is trimmed before the check; for
            // example "   " becomes empty and adds the bullet line.
            if ( txtNomeObservacao.Text.Trim().Equals( string.Empty ) )
                backgroundCampos += "\n• Nome da Observação";

            // Missing fields are collected as bullet lines and shown in one message, then false
            // stops the save.
            if ( !backgroundCampos.Equals( string.Empty ) )
            {
                Auxiliar.ExibirMensagem( "Os campos obrigátórios abaixo não foram preenchidos:" + backgroundCampos, Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao );
                hasValido = false;
            }

            return hasValido;
        }

        private void ListarCategorias()
        {
            dgCategorias.ItemsSource = CategoriasDAO.ListarCategoriasObservacoes( Observacao.CodigoObservacao ).OrderBy( c => c.OrdemExibicao ).ToList();
        }

        private void LimparCampos()
        {
            Title = "Nova Observação";
            txtCodigoObservacao.Text = txtNomeObservacao.Text = string.Empty;
            chkComercializavelCliente.IsChecked = false;

            // Categories are listed for code 0, the value used for a record not yet saved.
            dgCategorias.ItemsSource = CategoriasDAO.ListarCategoriasObservacoes( 0 ).OrderBy( c => c.OrdemExibicao ).ToList();
            // The entity is replaced before VerificarExclusaoLiberacao runs, so the buttons
            // reflect the fresh record and not the one that was on screen.
            Observacao = new Observacao();
            VerificarExclusaoLiberacao();
        }

        private void NovoRegistro()
        {
            LimparCampos();
            txtNomeObservacao.Focus();
        }
    }
}
