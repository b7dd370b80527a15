/*
 * This window edits one user's menu permissions. On load it fetches the user's permission list
 * from PermissoesMenuDAO and keeps it in PermissoesUsuario, which every other handler reads and
 * changes. The left grid lists the module names, and picking one fills the right grid with that
 * module's menus, where clicks toggle individual flags. Saving sends the whole list to
 * PermissoesMenuDAO.Gravar and then makes a separate grant call for the "Visualizar Movimentação"
 * entry. The keyboard shortcuts do the same as the buttons.
 */
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities;
using Advanced.Functions;
using Advanced.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;

namespace Advanced.View.Cadastros
{
    public partial class UsuarioPermissoesWindow : MetroWindow
    {
        #region Propriedades
        private Usuario Usuario { get; set; } = new Usuario();
        private List<PermissaoMenu> PermissoesUsuario { get; set; } = new List<PermissaoMenu>();
        #endregion

        #region Construtores
        public UsuarioPermissoesWindow(Usuario usuario)
        {
            this.InitializeComponent();
            Usuario = usuario;
        }
        #endregion

        #region Métodos
        /// <summary>
        /// The success message appears only when Gravar returns true, a menu named "Visualizar
        /// Movimentação" exists, and the panel grant for it returns true. In every other case
        /// nothing is shown. The break stops at the first such entry.
        /// </summary>
        void GravarRegistro()
        {
            if (PermissoesMenuDAO.Gravar(PermissoesUsuario,Usuario))
            {
                for (int i = 0; i < PermissoesUsuario.Count; i++)
                {
                    if (PermissoesUsuario[i].NomeMenu == "Visualizar Movimentação")
                    {
                        if (PermissoesMenuDAO.ConcederPermissaoVisualizarPainel(PermissoesUsuario[i],Usuario.CodigoUsuario))
                        {
                            Auxiliar.ExibirMensagem("Permissões gravadas com sucesso.", Title, MessageBoxTipo.OK, MessageBoxImagem.Sucesso);
                            break;                            
                        }
                    }
                }
            }
        }
        #endregion

        #region Eventos Window
        /// <summary>
        /// Escape and F3 return early so that only one action runs per key. M and D are checked
        /// without any modifier, so pressing either key alone marks or unmarks every permission.
        /// </summary>
        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                Close();
                return;
            }

            if (e.Key.Equals(Key.F3))
            {
                GravarRegistro();
                return;
            }

            if (e.Key.Equals(Key.M))
            {
                MarcarTodos();
                return;
            }

            if (e.Key.Equals(Key.D))
                DesmarcarTodos();
        }

        private void MetroWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Title += Usuario.NomeUsuario;
            PermissoesUsuario = PermissoesMenuDAO.Listar(Usuario);
            
            // Modules are grouped by their display text and sorted alphabetically. Each
            // ModelExibicao keeps only that text, and dgModulos_MouseUp later matches it against
            // the same ObterDisplayEnum output.
            var exibir = PermissoesUsuario.GroupBy(m => m.NomeModulo.ObterDisplayEnum()).Select(m => m).OrderBy((m) => m.Key).Select(m => new ModelExibicao() { Nome = m.Key }).ToList();

            dgModulos.ItemsSource = exibir;
            dgModulos.SelectedIndex = 0;

            // The handler uses neither argument, so passing nulls fills the right grid for the
            // first module. If the list is empty, SelectedItem is null and the handler returns
            // without doing anything.
            dgModulos_MouseUp(null, null);
        }

        #endregion

        #region Eventos dgRegistros
        /// <summary>
        /// The header text of the clicked column decides which flag to toggle.
        /// </summary>
        private void dgRegistros_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if ((e.Source as DataGrid).CurrentColumn == null) 
                return;

            var dataGrid = (e.Source as DataGrid);
            var setting = dataGrid.CurrentColumn.Header;

            if (setting == null) 
                return;

            if (dgRegistros.SelectedItem is not PermissaoMenu permissao) 
                return;

            // "Menu" flips each of the four flags separately and does not set them all to one
            // value. A row with Visualizar true and Alterar false therefore ends up with
            // Visualizar false and Alterar true.
            if (setting.Equals("Menu"))
            {
                permissao.isVisualizar = !permissao.isVisualizar;
                permissao.isAlterar = !permissao.isAlterar;
                permissao.isExcluir = !permissao.isExcluir;
                permissao.isNovoRegistro = !permissao.isNovoRegistro;
            }else if (setting.Equals("Visualizar"))
            {
                permissao.isVisualizar = !permissao.isVisualizar;
            }else if (setting.Equals("Alterar"))
            {
                permissao.isAlterar = !permissao.isAlterar;
            } else if (setting.Equals("Inativar"))
            {
                permissao.isExcluir = !permissao.isExcluir;
            }else if (setting.Equals("Novo Registro"))
            {
                permissao.isNovoRegistro = !permissao.isNovoRegistro;
            }

            // Refreshing redraws the rows so the toggled values show on screen.
            dgRegistros.Items.Refresh();
        }

        #endregion

        #region Botão
        private void btnMarcarTodos_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MarcarTodos();
        }

        private void btnDesmarcarTodos_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DesmarcarTodos();
        }

        private void btnGravar_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            GravarRegistro();
        }

        private void btnFechar_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        #region Eventos dgModulos
        private void dgModulos_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ModelExibicao modulo = dgModulos.SelectedItem as ModelExibicao;

                if (modulo == null) 
                    return;

                // Column 4 is hidden for every module. For the five named modules, column 1
                // stretches to fill the row and columns 2 and 3 are hidden. Any other module sets
                // them back to auto width and makes them visible again.
                dgRegistros.Columns[4].Visibility = System.Windows.Visibility.Hidden;

                if (modulo.Nome.Equals("Configurações") || modulo.Nome.Equals("Ferramentas") || modulo.Nome.Equals("Mobile") || modulo.Nome.Equals("Especiais") ||
                    modulo.Nome.Equals("Frente de Caixa"))
                {
                    dgRegistros.Columns[1].Width = new System.Windows.Controls.DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.Star);
                    dgRegistros.Columns[2].Visibility = System.Windows.Visibility.Hidden;
                    dgRegistros.Columns[3].Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    dgRegistros.Columns[1].Width = new System.Windows.Controls.DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.Auto);
                    dgRegistros.Columns[2].Visibility = System.Windows.Visibility.Visible;
                    dgRegistros.Columns[3].Visibility = System.Windows.Visibility.Visible;
                }
                // Only permissions whose module display text equals the selected name are shown,
                // ordered by menu name.
                var filtrar = PermissoesUsuario.Where(m => m.NomeModulo.ObterDisplayEnum().Equals(modulo.Nome)).OrderBy(m => m.NomeMenu).ToList();
                dgRegistros.ItemsSource = filtrar;
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);                
            }
        }
        #endregion

        #region Auxiliar
        /// <summary>
        /// This walks all of PermissoesUsuario, so it sets the flags for every module and not just
        /// the one on screen.
        /// </summary>
        private void MarcarTodos()
        {
            foreach (var permissao in PermissoesUsuario)
                permissao.isExcluir = permissao.isNovoRegistro = permissao.isAlterar = permissao.isVisualizar = true;

            dgRegistros.Items.Refresh();
        }

        /// <summary>
        /// Like MarcarTodos, this clears the four flags across all modules. The changes stay in
        /// memory until GravarRegistro runs.
        /// </summary>
        private void DesmarcarTodos()
        {
            foreach (var permissao in PermissoesUsuario)
            permissao.isExcluir = permissao.isNovoRegistro = permissao.isAlterar = permissao.isVisualizar = false;

            dgRegistros.Items.Refresh();
        }
        #endregion

    }
}
