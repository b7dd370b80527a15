/*
 * Runs the WPF edit window for one product category: it loads a category into the form, saves it
 * back, marks it excluded or released, and manages its list of sizes and fiscal data. When the
 * window loads, it applies the user's permissions and then either shows the category it was given
 * or starts a blank one. Saving copies every control into the shared Categoria object and hands it
 * to CategoriasDAO. Size changes run on one BackgroundWorker: each size handler stores an
 * operation code and a target size in fields, starts the worker, and the completion handler
 * reloads the sizes grid. Several controls are removed or hidden in the constructor according to
 * Configuracao flags, so later code checks whether a control is still present before it removes or
 * adds it.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using static Advanced.Domain.Entities.Cadastros.Mercadoria;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Fiscal;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Advanced.View.Cadastros
{
    using static global::Advanced.Domain.Entities.Parametros;
    public partial class CategoriaWindow
    {
        /// <summary>
        /// Tells BackgroundWorkerTamanhos_DoWork which size operation to run: 1 writes every size
        /// in ListaTamanhos, 2 excludes TamanhoOperacao, 3 releases it, 4 writes it as a new size.
        /// Any other value makes DoWork do nothing.
        /// </summary>
        private int TipoOperacaoTamanhos { get; set; }

        /// <summary>
        /// Runs on a worker thread, so it only reads fields that the UI thread set before
        /// RunWorkerAsync and never touches controls. The GravarCategoriaTamanho calls here pass
        /// true, while GravarRegistro passes false for the same call.
        /// </summary>
        private void BackgroundWorkerTamanhos_DoWork(object sender, DoWorkEventArgs e)
        {
            // Writes all sizes in the order ListaTamanhos was built, which
            // btnAtualizarTamanhosMercadorias_Click sorts by Indice.
            if (TipoOperacaoTamanhos == 1)
            {
                foreach (Tamanho tamanho in ListaTamanhos)
                {
                    CategoriasDAO.GravarCategoriaTamanho(Categoria, tamanho, true);
                }
                return;
            }
            if (TipoOperacaoTamanhos == 2)
            {
                CategoriasDAO.ExcluirCategoriaTamanho(Categoria, TamanhoOperacao);
                return;
            }
            if (TipoOperacaoTamanhos == 3)
            {
                CategoriasDAO.LiberarCategoriaTamanho(Categoria, TamanhoOperacao);
                return;
            }
            if (TipoOperacaoTamanhos == 4)
            {
                CategoriasDAO.GravarCategoriaTamanho(Categoria, TamanhoOperacao, true);
            }
        }

        /// <summary>
        /// Runs on the UI thread once DoWork returns, whichever operation it ran. It closes the
        /// loading overlay and reloads the grid from the database, so the grid shows stored data
        /// and not the in-memory edits.
        /// </summary>
        private void BackgroundWorkerTamanhos_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Auxiliar.FinalizarLoading();
            this.ListarTamanhos();
        }

        /// <summary>
        /// Holds the category being edited. A CodigoCategoria of 0 means it has not been saved yet,
        /// and much of the window checks for that. LimparCampos replaces the instance and
        /// GravarRegistro fills it.
        /// </summary>
        private Categoria Categoria { get; set; } = new Categoria();

        /// <summary>
        /// The current user's menu permissions. isAlterar decides whether saving is allowed and
        /// isExcluir whether deleting is allowed.
        /// </summary>
        private PermissaoMenu Permissao { get; set; } = new PermissaoMenu();

        /// <summary>
        /// Used for every size operation. Handlers check IsBusy before they start it, because
        /// calling RunWorkerAsync while it is still running throws.
        /// </summary>
        private BackgroundWorker BackgroundWorkerTamanhos { get; set; } = new BackgroundWorker();

        /// <summary>
        /// A snapshot of the grid's sizes, taken on the UI thread so that the worker can iterate it
        /// without reading the grid.
        /// </summary>
        private List<Tamanho> ListaTamanhos { get; set; } = new List<Tamanho>();

        /// <summary>
        /// The single size that operations 2, 3 and 4 act on. It is set just before the worker
        /// starts.
        /// </summary>
        private Tamanho TamanhoOperacao { get; set; } = new Tamanho();

        /// <summary>
        /// Fills the lookup combos and wires up the worker. It then strips out tabs and controls
        /// that the current Configuracao does not use, before the window is shown.
        /// </summary>
        public CategoriaWindow(PermissaoMenu permissao, Categoria categoria)
        {
            InitializeComponent();
            this.Categoria = categoria;
            this.Permissao = permissao;
            cboImagem.ItemsSource = Functions.Functions.RecuperarImagensCategorias();
            cboUnidade.ItemsSource = UnidadesDAO.Listar();
            cboGrupoFiscal.ItemsSource = GruposFiscaisDAO.ListarMin();
            BackgroundWorkerTamanhos.DoWork += this.BackgroundWorkerTamanhos_DoWork;
            BackgroundWorkerTamanhos.RunWorkerCompleted += this.BackgroundWorkerTamanhos_RunWorkerCompleted;
            // Chained assignment: both WorkerReportsProgress and WorkerSupportsCancellation are
            // set to true.
            BackgroundWorkerTamanhos.WorkerSupportsCancellation = (BackgroundWorkerTamanhos.WorkerReportsProgress = true);
            // The sizes tab is taken out entirely when the PDV mode is on. The Contains check
            // keeps Remove from running on a tab that is already gone.
            if (Configuracao.isUtilizarPDV && tabControl.Items.Contains(tabTamanhos))
            {
                tabControl.Items.Remove(tabTamanhos);
            }
            if (!Configuracao.isUtilizarClienteDelivery)
            {
                if (spCheckboxes.Children.Contains(chkComercializavelCliente))
                {
                    spCheckboxes.Children.Remove(chkComercializavelCliente);
                }
                if (spCheckboxes.Children.Contains(lblComercializavelCliente))
                {
                    spCheckboxes.Children.Remove(lblComercializavelCliente);
                }
                if (spCheckboxes.Children.Contains(chkOcultarObservacaoCliente))
                {
                    spCheckboxes.Children.Remove(chkOcultarObservacaoCliente);
                }
                if (spCheckboxes.Children.Contains(lblOcultarObservacaoCliente))
                {
                    spCheckboxes.Children.Remove(lblOcultarObservacaoCliente);
                }
                if (spCheckboxes.Children.Contains(chkObrigatoriaCliente))
                {
                    spCheckboxes.Children.Remove(chkObrigatoriaCliente);
                }
                if (spCheckboxes.Children.Contains(lblObrigatoriaCliente))
                {
                    spCheckboxes.Children.Remove(lblObrigatoriaCliente);
                }
                // Hides the first sizes-grid column together with the customer-delivery
                // checkboxes. The column stays in the grid, so it still takes up its place.
                dgTamanhos.Columns[0].Visibility = Visibility.Hidden;
            }

            if (!Configuracao.isPodeUtilizarFiscal && tabControl.Items.Contains(tabFiscal))
            {
                tabControl.Items.Remove(tabFiscal);
            }

            // Without the waiter/comanda feature, the mobile image picker and its label are hidden
            // and the name box gets a fixed width instead.
            if (!Configuracao.IsPodeUtilizarComandaGarcom)
            {
                lblImagemCategoriaMobile.Visibility = cboImagem.Visibility = Visibility.Hidden;
                txtNomeCategoria.Width = 506;
            }
        }
        /// <summary>
        /// Permissions are applied first so that ExibirRegistro and NovoRegistro, which both end in
        /// VerificarExclusaoLiberacao, work from the current button state. A nonzero code means an
        /// existing category was passed in.
        /// </summary>
        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            VerificarPermissoesUsuario();
            ToogleGrupo();
            if (Categoria.CodigoCategoria != 0)
            {
                ExibirRegistro();
                return;
            }
            NovoRegistro();
        }

        /// <summary>
        /// Enables or disables the group picker and its create button according to the
        /// ConsiderarGrupoCategoria setting.
        /// </summary>
        private void ToogleGrupo()
        {
            cboGrupo.IsEnabled = btnCriarGrupo.IsEnabled = Configuracao.ConsiderarGrupoCategoria;
        }

        /// <summary>
        /// Keyboard shortcuts: Esc closes, F2 starts a new record, F3 saves and F4 excludes or
        /// releases. Each of these goes through the same guards as the matching button.
        /// </summary>
        private void MetroWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                Close();
                return;
            }
            if (e.Key == System.Windows.Input.Key.F2)
            {
                NovoRegistro();
                return;
            }
            if (e.Key == System.Windows.Input.Key.F3)
            {
                GravarRegistro();
                return;
            }
            if (e.Key == System.Windows.Input.Key.F4)
            {
                ExcluirRegistro();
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
        /// A size needs a saved category, so an unsaved one is saved first without the success
        /// message. The second check stops here if validation or the save left the code at 0.
        /// </summary>
        private void btnCriarTamanho_Click(object sender, RoutedEventArgs e)
        {
            if (Categoria.CodigoCategoria == 0)
            {
                GravarRegistro(false);
            }
            if (Categoria.CodigoCategoria == 0)
            {
                return;
            }
            if (BackgroundWorkerTamanhos.IsBusy)
            {
                return;
            }
            (bool, string) tupleCategoria = Functions.Functions.ExibirInput("Digite o tamanho da categoria:", "Adicionar Tamanho", false, "", 0);
            string item = tupleCategoria.Item2;
            if (!string.IsNullOrWhiteSpace(item))
            {
                // Sizes longer than 10 characters are rejected before the uppercase code is built.
                // For example, "medio" becomes "MEDIO".
                if (item.Length > 10)
                {
                    Auxiliar.ExibirMensagem("O tamanho só pode possuir até 10 caracteres.", base.Title);
                    return;
                }
                // Indice is whatever RecuperarNovoCodigo returns for this category's sizes, plus
                // 4. A return of 7 gives Indice 11. New sizes start out sellable to customers and
                // are flagged as additional goods when the category is customizable.
                TamanhoOperacao = new Tamanho()
                {
                    CodigoTamanho = item.ToUpper(),
                    Indice = Connection.RecuperarNovoCodigo("CategoriasTamanhos", "Indice", $"WHERE RegistroCategoria={Categoria.CodigoCategoria}") + 4,
                    isComercializavelCliente = true,
                    isMercadoriaAdicional = Categoria.isPersonalizavel
                };
                TipoOperacaoTamanhos = 4;
                Auxiliar.IniciarLoading("Atualizando Tamanhos...", true);
                BackgroundWorkerTamanhos.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Excludes the selected size in the background after the user confirms. Sizes that are
        /// already excluded are ignored, and so is any click while the worker is busy.
        /// </summary>
        private void btnExcluirTamanho_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(dgTamanhos.SelectedItem is Tamanho tamanho))
                {
                    return;
                }
                if (BackgroundWorkerTamanhos.IsBusy || tamanho.IsExcluido)
                {
                    return;
                }
                if (!Auxiliar.ExibirMensagem($"Confirma {Parametros.ACAO_INATIVAR} o tamanho {tamanho.CodigoTamanho}?", base.Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao))
                {
                    return;
                }
                // Operation 2 reads TamanhoOperacao, so both fields have to be set before
                // RunWorkerAsync.
                TamanhoOperacao = tamanho;
                TipoOperacaoTamanhos = 2;
                Auxiliar.IniciarLoading("Atualizando Tamanhos...", true);
                BackgroundWorkerTamanhos.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        /// <summary>
        /// Mirror of btnExcluirTamanho_Click: only a size that is currently excluded can be
        /// released, and this runs as operation 3.
        /// </summary>
        private void btnLiberarTamanho_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(dgTamanhos.SelectedItem is Tamanho tamanho))
                {
                    return;
                }
                if (BackgroundWorkerTamanhos.IsBusy || !tamanho.IsExcluido)
                {
                    return;
                }
                if (!Auxiliar.ExibirMensagem($"Confirma {Parametros.ACAO_ATIVAR} o tamanho {tamanho.CodigoTamanho}?", base.Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao))
                {
                    return;
                }
                TamanhoOperacao = tamanho;
                TipoOperacaoTamanhos = 3;
                Auxiliar.IniciarLoading("Atualizando Tamanhos...", true);
                BackgroundWorkerTamanhos.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }
        private void btnNovo_Click(object sender, RoutedEventArgs e)
        {
            NovoRegistro();
        }

        /// <summary>
        /// Rewrites the typed value in "N" format under pt-BR rules: two decimals, a comma as the
        /// decimal mark and a dot between thousands. For example, 1234.5 is shown as "1.234,50".
        /// </summary>
        private void txtAcrescimoAutomaticoDelivery_LostFocus(object sender, RoutedEventArgs e)
        {
            txtAcrescimoAutomaticoDelivery.Text = Auxiliar.IsDecimal(txtAcrescimoAutomaticoDelivery.Text).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
        }

        /// <summary>
        /// Keeps the hidden code box in step with the combo. It is reset to "0" first, so clearing
        /// the selection also leaves "0".
        /// </summary>
        private void cboGrupoFiscal_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txtRegistroGrupoFiscal.Text = "0";
            if (!(cboGrupoFiscal.SelectedValue is GrupoFiscalMin grupoFiscalMin))
            {
                return;
            }
            txtRegistroGrupoFiscal.Text = grupoFiscalMin.CodigoGrupoFiscal.ToString();
        }
        /// <summary>
        /// Lets the user type a fiscal group's numeric code. If a number is typed, the group with
        /// that code is selected, and FindIndex returns -1 when none matches. Text that is not a
        /// number parses as 0 and leaves the current selection as it is.
        /// </summary>
        private void cboGrupoFiscal_LostFocus(object sender, RoutedEventArgs e)
        {
            int codigo = Auxiliar.IsInt(cboGrupoFiscal.Text);
            if (codigo != 0)
            {
                List<GrupoFiscalMin> list2 = cboGrupoFiscal.Items.Cast<GrupoFiscalMin>().ToList();
                cboGrupoFiscal.SelectedIndex = list2.FindIndex(delegate (GrupoFiscalMin i) {
                    int codigoGrupoFiscal = i.CodigoGrupoFiscal;
                    return codigoGrupoFiscal.Equals(codigo);
                });
            }
            // When nothing is selected, both the combo text and the code box are emptied, so
            // ValidarCampos sees the group as missing.
            if (cboGrupoFiscal.SelectedIndex == -1)
            {
                cboGrupoFiscal.Text = (txtRegistroGrupoFiscal.Text = string.Empty);
            }
        }

        /// <summary>
        /// Opens a search over NCM/CEST/unit rows and fills the three fields from the pick.
        /// </summary>
        private void btnPesquisarNCMCESTUnidade_Click(object sender, RoutedEventArgs e)
        {
            List<NCMCESTUnidade> source = NCMsCESTsUnidadesDAO.Listar();
            PesquisaWindow pesquisaWindow = new PesquisaWindow(typeof(NCMCESTUnidade), "NCMs, CESTs e Unidades", source, false);
            pesquisaWindow.ShowDialog();
            if (!string.IsNullOrWhiteSpace(pesquisaWindow.RegistroSelecionado))
            {
                // The chosen row comes back as one "|"-separated string. For "A | B | C", A goes
                // to NCM, B to CEST, and C is looked up as a unit code.
                string[] array = pesquisaWindow.RegistroSelecionado.Split('|');
                txtNCM.Text = array[0].Trim();
                txtCEST.Text = array[1].Trim();
                Unidade unidade = UnidadesDAO.Recuperar(array[2].Trim());
                cboUnidade.Text = unidade.NomeUnidade;
                txtRegistroUnidade.Text = unidade.CodigoUnidade;
            }
        }
        /// <summary>
        /// Same pattern as the fiscal group combo: the hidden box gets the selected unit's code, or
        /// "0" when there is no selection.
        /// </summary>
        private void cboUnidade_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txtRegistroUnidade.Text = "0";
            if (!(cboUnidade.SelectedValue is Unidade unidade))
            {
                return;
            }
            txtRegistroUnidade.Text = unidade.CodigoUnidade.ToString();
        }
        /// <summary>
        /// Matches the typed text against each unit's code or name, ignoring case because both
        /// sides are uppercased. For example, "un" finds a unit with code "UN".
        /// </summary>
        private void cboUnidade_LostFocus(object sender, RoutedEventArgs e)
        {
            string codigo = cboUnidade.Text.ToUpper();
            if (!string.IsNullOrWhiteSpace(codigo))
            {
                List<Unidade> list = cboUnidade.Items.Cast<Unidade>().ToList();
                cboUnidade.SelectedIndex = list.FindIndex((Unidade i) => i.CodigoUnidade.ToUpper() == codigo || i.NomeUnidade.ToUpper() == codigo);
            }
            // With no match, both the text and the hidden code are cleared. With a match, the
            // combo shows the unit's name even if the user typed its code.
            if (cboUnidade.SelectedIndex == -1)
            {
                txtRegistroUnidade.Text = (cboUnidade.Text = string.Empty);
                return;
            }
            cboUnidade.Text = (cboUnidade.Items[cboUnidade.SelectedIndex] as Unidade)?.NomeUnidade;
        }
        
        /// <summary>
        /// Copies the fiscal settings shown on the form onto products of this category that the
        /// user picks. Because the values come from the controls, unsaved edits are applied too.
        /// </summary>
        private void btnAtualizarFiscalMercadoria_Click(object sender, RoutedEventArgs e)
        {
            Categoria categoria = new Categoria()
            {
                CodigoCategoria = Categoria.CodigoCategoria,
                OrigemMercadoria = cboOrigemMercadoria.SelectedIndex,
                TipoMercadoria = Auxiliar.IsInt(cboTipoMercadoria.Text.Split('-')[0]),
                GrupoFiscal = new GrupoFiscal
                {
                    CodigoGrupoFiscal = Auxiliar.IsInt(txtRegistroGrupoFiscal.Text)
                },
                Unidade = new Unidade
                {
                    CodigoUnidade = txtRegistroUnidade.Text
                },
                NCM = txtNCM.Text,
                CEST = txtCEST.Text,
                isBloquearEmissaoNFCe = Auxiliar.IsBool(chkBloquearEmissaoNFCe.IsChecked.ToString())
            };

            // Any search window already open is closed first, so only this picker is open.
            if (Auxiliar.IsAbertoWindow<PesquisaWindow>())
            {
                Application.Current.Windows.OfType<PesquisaWindow>().FirstOrDefault().Close();
            }
            PesquisaWindow pesquisaWindow = new PesquisaWindow(typeof(MercadoriaMin), "Mercadorias", MercadoriasDAO.ListarMinPorCategoria(Categoria), true, true);
            pesquisaWindow.ShowDialog();
            // Each selected entry is a product code given as text. It is parsed and written one by
            // one. An open products list is refreshed, and the success message appears only when
            // at least one product was picked.
            if (pesquisaWindow.RegistrosSelecionados.Count > 0)
            {
                foreach (string item in pesquisaWindow.RegistrosSelecionados)
                {
                    MercadoriasDAO.GravarConfiguracoesFiscais(Auxiliar.IsInt(item), categoria);
                }
                if (Auxiliar.IsAbertoWindow<MercadoriasWindow>())
                {
                    Functions.Functions.ObterWindow<MercadoriasWindow>().ListarRegistros();
                }
                Auxiliar.ExibirMensagem("As configurações fiscais das mercadorias foram atualizadas com sucesso!", "Configurações Fiscais", MessageBoxTipo.OK, MessageBoxImagem.Informacao);
            }
        }

        /// <summary>
        /// Writes every size in the grid again, sorted by Indice, as operation 1 on the worker.
        /// </summary>
        private void btnAtualizarTamanhosMercadorias_Click(object sender, RoutedEventArgs e)
        {
            if (BackgroundWorkerTamanhos.IsBusy)
            {
                return;
            }
            ListaTamanhos = dgTamanhos.Items.Cast<Tamanho>().OrderBy((Tamanho t) => t.Indice).ToList();
            TipoOperacaoTamanhos = 1;
            Auxiliar.IniciarLoading("Atualizando Tamanhos...", true);
            BackgroundWorkerTamanhos.RunWorkerAsync();
        }
        /// <summary>
        /// Starts with both buttons enabled and the excluded-record marker removed, then turns off
        /// whatever the permissions forbid. Delete also stays off for a category that has not been
        /// saved.
        /// </summary>
        private void VerificarPermissoesUsuario()
        {
            btnGravar.IsEnabled = (btnExcluir.IsEnabled = true);
            if (leftCommands.Items.Contains(btnRegistroExcluido))
            {
                leftCommands.Items.Remove(btnRegistroExcluido);
            }
            if (!Permissao.isAlterar)
            {
                btnGravar.IsEnabled = false;
            }
            if (!Permissao.isExcluir || Categoria.CodigoCategoria == 0)
            {
                btnExcluir.IsEnabled = false;
            }
        }
        /// <summary>
        /// Copies the loaded category into every control, then refreshes sizes and groups and
        /// finally sets the locking that matches its excluded state.
        /// </summary>
        private void ExibirRegistro()
        {
            base.Title = $"Categoria #{Categoria.CodigoCategoria}";
            txtCodigoCategoria.Text = Categoria.CodigoCategoria.ToString();
            txtNomeCategoria.Text = Categoria.NomeCategoria;
            cboImagem.Text = Categoria.Imagem;
            chkPersonalizavel.IsChecked = Categoria.isPersonalizavel;
            chkComercializavelCliente.IsChecked = Categoria.isComercializavelCliente;
            chkImprimirExclusao.IsChecked = Categoria.isImprimirExclusao;
            chkUtilizarTamanhoNaImpressao.IsChecked = Categoria.UtilizarTamanhoNaImpressao;
            if (!string.IsNullOrWhiteSpace(Categoria.HoraInicioComercializacao))
            {
                // The start and end selling times are only parsed when they are stored; blank ones
                // leave the pickers untouched.
                tpHoraInicioComercializacao.SelectedDateTime = new DateTime?(Auxiliar.IsDate(Categoria.HoraInicioComercializacao));
            }
            if (!string.IsNullOrWhiteSpace(Categoria.HoraTerminoComercializacao))
            {
                tpHoraTerminoComercializacao.SelectedDateTime = new DateTime?(Auxiliar.IsDate(Categoria.HoraTerminoComercializacao));
            }
            chkPrevisaoEstoque.IsChecked = Categoria.isPrevisaoEstoque;
            chkOcultarObservacaoCliente.IsChecked = Categoria.isOcultarObservacaoCliente;
            // The combo index is the enum value minus 1, the reverse of GravarRegistro's +1. An
            // enum value of 1 selects index 0.
            cboTipoCobrancaMercadoriasAdicionais.SelectedIndex = (int)(Categoria.TipoCobrancaMercadoriasAdicionais - 1);
            txtQuantidadeMaximaMercadoriasAdicionais.Text = Categoria.QuantidadeMaximaMercadoriasAdicionais.ToString();
            chkImprimirInsumos.IsChecked = Categoria.isImprimirInsumos;
            txtAcrescimoAutomaticoDelivery.Text = Categoria.AcrescimoAutomaticoDelivery.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            chkObrigatoriaCliente.IsChecked = Categoria.isObrigatoriaCliente;
            chkImprimirSomenteCodigoPesquisa.IsChecked = Categoria.isImprimirSomenteCodigoPesquisa;
            chkConsiderarPromocoesMercadoriasAdicionais.IsChecked = Categoria.isConsiderarPromocoesMercadoriasAdicionais;
            chkDuplicarQuantidadeAdicional.IsChecked = Categoria.isDuplicarQuantidadeAdicionais;
            cboOrigemMercadoria.SelectedIndex = Categoria.OrigemMercadoria;
            // Picks the item whose text, before the first "-", parses to the stored type. When
            // none matches, the index becomes -1.
            cboTipoMercadoria.SelectedIndex = cboTipoMercadoria.Items.Cast<ComboBoxItem>().ToList().FindIndex((ComboBoxItem t) => Auxiliar.IsInt(t.Content.ToString().Split('-')[0]) == Categoria.TipoMercadoria);
            cboGrupoFiscal.Text = Categoria.GrupoFiscal.NomeGrupoFiscal;
            txtRegistroGrupoFiscal.Text = Categoria.GrupoFiscal.CodigoGrupoFiscal.ToString();
            cboUnidade.Text = Categoria.Unidade.NomeUnidade;
            txtRegistroUnidade.Text = Categoria.Unidade.CodigoUnidade;
            txtNCM.Text = Categoria.NCM;
            txtCEST.Text = Categoria.CEST;
            chkBloquearEmissaoNFCe.IsChecked = Categoria.isBloquearEmissaoNFCe;
            txtRegistroGrupo.Text = Categoria.RegistroGrupo.ToString();
            chkTipoProduto.IsChecked = Categoria.isBebida;
            // The drink checkbox and its label are shown only when grouped printing is configured.
            if (Configuracao.isImpressaoAgrupada)
            {
                chkTipoProduto.Visibility = lblTipoProduto.Visibility = Visibility.Visible;
            }
            else
            {
                chkTipoProduto.Visibility = lblTipoProduto.Visibility = Visibility.Collapsed;

            }
            // The group is read before the combo is filled. Setting SelectedItem only selects it
            // when an equal object is in the new list, so the name is also written to the combo
            // text.
            CategoriaGrupo categoriaGrupo = CategoriasDAO.ObterGrupoPorCodigo(Categoria.RegistroGrupo);
            this.ListarTamanhos();
            cboGrupo.ItemsSource = CategoriasDAO.ListarGrupos();
            if (categoriaGrupo != null)
            {
                // A selection change here goes through cboGrupo_SelectionChanged, which can reject
                // the group and clear the selection.
                cboGrupo.SelectedItem = categoriaGrupo;
                cboGrupo.Text = categoriaGrupo.NomeGrupo;
            }

            if (Configuracao.ConsiderarGrupoCategoria)
            {
                cboGrupo.Visibility = txtRegistroGrupo.Visibility = lblRegistroGrupo.Visibility = btnCriarGrupo.Visibility = Visibility.Visible;
            }
            else
            {
                cboGrupo.Visibility = txtRegistroGrupo.Visibility = lblRegistroGrupo.Visibility = btnCriarGrupo.Visibility = Visibility.Collapsed;
            }
            this.VerificarExclusaoLiberacao();
        }
        /// <summary>
        /// Excludes or releases the current category, depending on what the delete button currently
        /// means. It does nothing for an unsaved category or when the button is disabled.
        /// </summary>
        private void ExcluirRegistro()
        {
            if (!btnExcluir.IsEnabled)
            {
                return;
            }
            if (Categoria.CodigoCategoria == 0)
            {
                return;
            }
            // The button's Tag holds the action wording. When it equals ACAO_INATIVAR the category
            // is excluded; any other value releases it.
            string text = btnExcluir.Tag.ToString();
            if (!Auxiliar.ExibirMensagem("Confirma " + text.ToLower() + " o registro?", base.Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao))
            {
                return;
            }
            if (text == Parametros.ACAO_INATIVAR)
            {
                CategoriasDAO.Excluir(Categoria);
            }
            else
            {
                CategoriasDAO.Liberar(Categoria);
            }
            // Refreshes the buttons and field locking, and then the category list window if it is
            // open.
            this.VerificarExclusaoLiberacao();
            if (Auxiliar.IsAbertoWindow<CategoriasWindow>())
            {
                Functions.Functions.ObterWindow<CategoriasWindow>().ListarRegistros();
            }
        }
        /// <summary>
        /// Empties the form and replaces Categoria with a new instance, so the next save is treated
        /// as new because its code is 0.
        /// </summary>
        private void LimparCampos()
        {
            base.Title = "Nova Categoria";
            txtCodigoCategoria.Text = (txtNomeCategoria.Text = (cboGrupoFiscal.Text = (txtRegistroGrupoFiscal.Text = (cboUnidade.Text = (txtRegistroUnidade.Text = (txtNCM.Text = (txtCEST.Text = string.Empty)))))));
            cboImagem.SelectedIndex = (cboOrigemMercadoria.SelectedIndex = (cboTipoMercadoria.SelectedIndex = 0));
            chkPersonalizavel.IsChecked = (chkComercializavelCliente.IsChecked = (chkImprimirExclusao.IsChecked = (chkOcultarObservacaoCliente.IsChecked = (chkPrevisaoEstoque.IsChecked = (chkObrigatoriaCliente.IsChecked = false)))));
            dgTamanhos.ItemsSource = null;
            tpHoraInicioComercializacao.SelectedDateTime = (tpHoraTerminoComercializacao.SelectedDateTime = null);
            Categoria = new Categoria();
            // Runs after Categoria is replaced, so the locking and buttons follow the new, empty
            // record.
            this.VerificarExclusaoLiberacao();
        }
        /// <summary>
        /// Clears the form and puts the cursor in the name box.
        /// </summary>
        private void NovoRegistro()
        {
            this.LimparCampos();
            txtNomeCategoria.Focus();
        }
        /// <summary>
        /// Validates, copies the form into Categoria and saves it. When isExibirMensagem is false,
        /// as in btnCriarTamanho_Click, no success message is shown.
        /// </summary>
        private void GravarRegistro(bool isExibirMensagem = true)
        {
            try
            {
                // This check makes the F3 shortcut obey permissions and the excluded-record lock
                // in the same way as the button.
                if (!btnGravar.IsEnabled)
                {
                    return;
                }
                if (!this.ValidarCampos())
                {
                    return;
                }
                // Moving focus to the button raises LostFocus on the field being edited. That lets
                // handlers such as cboUnidade_LostFocus and cboGrupoFiscal_LostFocus update the
                // hidden code boxes before they are read below.
                btnGravar.Focus();
                Categoria.NomeCategoria = txtNomeCategoria.Text;
                Categoria.Imagem = cboImagem.Text;
                Categoria.isPersonalizavel = Auxiliar.IsBool(chkPersonalizavel.IsChecked.ToString());
                Categoria.isComercializavelCliente = Auxiliar.IsBool(chkComercializavelCliente.IsChecked.ToString());
                Categoria.isImprimirExclusao = Auxiliar.IsBool(chkImprimirExclusao.IsChecked.ToString());
                Categoria categoria = Categoria;
                // Times are stored as "HH:mm" text, for example 14:05 becomes "14:05". An empty
                // picker is stored as an empty string, not null.
                DateTime? selectedDateTime = tpHoraInicioComercializacao.SelectedDateTime;
                string text;
                if (!selectedDateTime.HasValue)
                {
                    text = null;
                }
                else
                {
                    text = ((DateTime)selectedDateTime).ToString("HH:mm");
                }
                categoria.HoraInicioComercializacao = (text ?? string.Empty);
                Categoria categoria2 = Categoria;
                selectedDateTime = tpHoraTerminoComercializacao.SelectedDateTime;
                string text2 = !selectedDateTime.HasValue ? null : ((DateTime)selectedDateTime).ToString("HH:mm");
                categoria2.HoraTerminoComercializacao = (text2 ?? string.Empty);
                Categoria.isPrevisaoEstoque = Auxiliar.IsBool(chkPrevisaoEstoque.IsChecked.ToString());
                Categoria.isOcultarObservacaoCliente = Auxiliar.IsBool(chkOcultarObservacaoCliente.IsChecked.ToString());
                // The combo index plus 1 gives the enum value, so index 0 becomes 1.
                Categoria.TipoCobrancaMercadoriasAdicionais = (TipoCobrancaMercadoriasAdicionais)(cboTipoCobrancaMercadoriasAdicionais.SelectedIndex + 1);
                Categoria.QuantidadeMaximaMercadoriasAdicionais = Auxiliar.IsInt(txtQuantidadeMaximaMercadoriasAdicionais.Text);
                Categoria.isImprimirInsumos = Auxiliar.IsBool(chkImprimirInsumos.IsChecked.ToString());
                Categoria.AcrescimoAutomaticoDelivery = Auxiliar.IsDecimal(txtAcrescimoAutomaticoDelivery.Text);
                Categoria.isObrigatoriaCliente = Auxiliar.IsBool(chkObrigatoriaCliente.IsChecked.ToString());
                Categoria.isImprimirSomenteCodigoPesquisa = Auxiliar.IsBool(chkImprimirSomenteCodigoPesquisa.IsChecked.ToString());
                Categoria.isConsiderarPromocoesMercadoriasAdicionais = Auxiliar.IsBool(chkConsiderarPromocoesMercadoriasAdicionais.IsChecked.ToString());
                Categoria.isDuplicarQuantidadeAdicionais = Auxiliar.IsBool(chkDuplicarQuantidadeAdicional.IsChecked.ToString());
                Categoria.OrigemMercadoria = cboOrigemMercadoria.SelectedIndex;
                Categoria.TipoMercadoria = Auxiliar.IsInt(cboTipoMercadoria.Text.Split('-')[0]);
                Categoria.GrupoFiscal.CodigoGrupoFiscal = Auxiliar.IsInt(txtRegistroGrupoFiscal.Text);
                Categoria.Unidade.CodigoUnidade = txtRegistroUnidade.Text;
                Categoria.NCM = txtNCM.Text;
                Categoria.CEST = txtCEST.Text;
                Categoria.isBloquearEmissaoNFCe = Auxiliar.IsBool(chkBloquearEmissaoNFCe.IsChecked.ToString());
                Categoria.UtilizarTamanhoNaImpressao = Auxiliar.IsBool(chkUtilizarTamanhoNaImpressao.IsChecked.ToString());
                Categoria.isBebida = Auxiliar.IsBool(chkTipoProduto.IsChecked.ToString());
                // The steps below only run when Gravar reports success.
                if (CategoriasDAO.Gravar(Categoria))
                {
                    // For a new record, the generated key is fetched and shown in the code box and
                    // the title. Later saves then update this category instead of inserting
                    // another.
                    if (Categoria.CodigoCategoria == 0)
                    {
                        Categoria.CodigoCategoria = Connection.RecuperarAutoIncrement();
                        txtCodigoCategoria.Text = Categoria.CodigoCategoria.ToString();
                        base.Title = $"Categoria #{Categoria.CodigoCategoria}";
                    }
                    // After the category itself, every size in the grid is written with the flag
                    // false, so a category saved for the first time also gets its sizes.
                    foreach (Tamanho tamanho in dgTamanhos.Items.Cast<Tamanho>().ToList())
                    {
                        CategoriasDAO.GravarCategoriaTamanho(Categoria, tamanho, false);
                    }
                    if (Auxiliar.IsAbertoWindow<CategoriasWindow>())
                    {
                        Functions.Functions.ObterWindow<CategoriasWindow>().ListarRegistros();
                    }
                    this.VerificarExclusaoLiberacao();
                    if (isExibirMensagem)
                    {
                        Auxiliar.ExibirMensagem("Registro gravado com sucesso.", base.Title, MessageBoxTipo.OK, MessageBoxImagem.Sucesso, 2);
                    }
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }
        /// <summary>
        /// Reapplies the permission checks and then locks or unlocks the form according to
        /// DataHoraExclusao. DateTime.MinValue means the category is active.
        /// </summary>
        private void VerificarExclusaoLiberacao()
        {
            this.VerificarPermissoesUsuario();
            if (Categoria.DataHoraExclusao == DateTime.MinValue)
            {
                this.AlterarBloqueioCampos(true);
                if (leftCommands.Items.Contains(btnRegistroExcluido))
                {
                    leftCommands.Items.Remove(btnRegistroExcluido);
                }
                // For an active record, the delete button gets the "BotaoExcluir" style and saving
                // depends on isAlterar.
                btnExcluir.Style = (Style)base.FindResource("BotaoExcluir");
                if (Permissao.isAlterar)
                {
                    btnGravar.IsEnabled = true;
                    return;
                }
            }
            else
            {
                // For an excluded record, all editable fields and saving are locked. The marker
                // button is added and its tooltip names the user who excluded the record and when,
                // and the delete button switches to the "BotaoLiberar" style.
                this.AlterarBloqueioCampos(false);
                btnGravar.IsEnabled = false;
                if (!leftCommands.Items.Contains(btnRegistroExcluido))
                {
                    leftCommands.Items.Add(btnRegistroExcluido);
                }
                btnRegistroExcluido.ToolTip = "REGISTRO EXCLUÍDO POR " + Categoria.UsuarioExclusao.NomeUsuario + " EM " + (string)Categoria.DataHoraExclusao.ToString();
                btnExcluir.Style = (Style)base.FindResource("BotaoLiberar");
            }
        }
        /// <summary>
        /// Enables or disables, in one chained assignment, the set of fields and actions that an
        /// excluded category must not change.
        /// </summary>
        private void AlterarBloqueioCampos(bool isLiberado)
        {
            txtNomeCategoria.IsEnabled = cboImagem.IsEnabled = chkPersonalizavel.IsEnabled = chkComercializavelCliente.IsEnabled =
                chkPrevisaoEstoque.IsEnabled = chkOcultarObservacaoCliente.IsEnabled = chkImprimirExclusao.IsEnabled =
                tpHoraInicioComercializacao.IsEnabled = tpHoraTerminoComercializacao.IsEnabled =
                txtAcrescimoAutomaticoDelivery.IsEnabled = txtQuantidadeMaximaMercadoriasAdicionais.IsEnabled =
                cboTipoCobrancaMercadoriasAdicionais.IsEnabled = chkImprimirInsumos.IsEnabled = chkObrigatoriaCliente.IsEnabled =
                chkImprimirSomenteCodigoPesquisa.IsEnabled = chkUtilizarTamanhoNaImpressao.IsEnabled =
                chkConsiderarPromocoesMercadoriasAdicionais.IsEnabled = txtNCM.IsEnabled = txtCEST.IsEnabled =
                cboGrupoFiscal.IsEnabled = cboUnidade.IsEnabled = cboTipoMercadoria.IsEnabled = cboOrigemMercadoria.IsEnabled =
                btnAtualizarFiscalMercadoria.IsEnabled = btnAtualizarTamanhosMercadorias.IsEnabled = btnCriarTamanho.IsEnabled =
                btnPesquisarNCMCESTUnidade.IsEnabled = chkBloquearEmissaoNFCe.IsEnabled = isLiberado;
        }
        /// <summary>
        /// Reloads this category's sizes from the database, sorted by Indice, and replaces the
        /// grid's source.
        /// </summary>
        private void ListarTamanhos()
        {
            dgTamanhos.ItemsSource = (from t in CategoriasDAO.ListarTamanhosPorCategoria(Categoria)
                                      orderby t.Indice
                                      select t).ToList();
        }
        /// <summary>
        /// Gathers the names of all missing required fields and shows them in a single message. The
        /// name is always required. Fiscal group, NCM and unit are required only when the fiscal
        /// module is available and NFC-e issuing is not blocked.
        /// </summary>
        private bool ValidarCampos()
        {
            string text = string.Empty;
            bool result = true;
            if (string.IsNullOrWhiteSpace(txtNomeCategoria.Text))
            {
                text += "\n• Nome da Categoria";
            }
            if (Configuracao.isPodeUtilizarFiscal)
            {
                if (!Auxiliar.IsBool(chkBloquearEmissaoNFCe.IsChecked.ToString()))
                {
                    // A group code of 0 counts as missing. cboGrupoFiscal_SelectionChanged writes
                    // "0" when nothing is selected.
                    if (Auxiliar.IsInt(txtRegistroGrupoFiscal.Text) == 0)
                    {
                        text += "\n• Grupo Fiscal";
                    }
                    if (string.IsNullOrWhiteSpace(txtNCM.Text))
                    {
                        text += "\n• NCM";
                    }
                    if (string.IsNullOrWhiteSpace(txtRegistroUnidade.Text))
                    {
                        text += "\n• Unidade";
                    }
                }
            }
            if (!string.IsNullOrWhiteSpace(text))
            {
                Auxiliar.ExibirMensagem("Os campos obrigátórios abaixo não foram preenchidos:" + text, base.Title);
                result = false;
            }
            return result;
        }
        private void ToggleImpressao()
        {
        }
        /// <summary>
        /// Writes the checkbox state into Categoria right away. Setting IsChecked in ExibirRegistro
        /// also fires these handlers.
        /// </summary>
        private void chkUtilizarTamanhoNaImpressao_Unchecked(object sender, RoutedEventArgs e)
        {
            Categoria.UtilizarTamanhoNaImpressao = false;
        }
        private void chkUtilizarTamanhoNaImpressao_Checked(object sender, RoutedEventArgs e)
        {
            Categoria.UtilizarTamanhoNaImpressao = true;
        }

        /// <summary>
        /// Creates a group in a dialog and links it to this category. The link is saved at once
        /// only for a category that already exists. A new one gets it on its first save.
        /// </summary>
        private void btnCriarGrupo_Click(object sender, RoutedEventArgs e)
        {
            GrupoWindow grupoWindow = new GrupoWindow();
            grupoWindow.ShowDialog();
            if (grupoWindow.DialogResult.GetValueOrDefault())
            {
                Categoria.RegistroGrupo = grupoWindow.Grupo.CodigoGrupo;
                if (Categoria.CodigoCategoria != 0)
                {
                    CategoriasDAO.Gravar(Categoria);
                }
                List<CategoriaGrupo> itemsSource = CategoriasDAO.ListarGrupos();
                cboGrupo.ItemsSource = itemsSource;
                // Reloads the group list and selects the new group. This selection goes through
                // cboGrupo_SelectionChanged and its billing-type check.
                cboGrupo.SelectedValue = itemsSource.FirstOrDefault((CategoriaGrupo x) => x.CodigoGrupo == Categoria.RegistroGrupo);
                grupoWindow.Close();
                Auxiliar.ExibirMensagem("Grupo salvo com sucesso", "Gravar Grupo", MessageBoxTipo.OK, MessageBoxImagem.Informacao, 5);
            }
        }

        /// <summary>
        /// Resets the hidden code to "0", then accepts the selected group only if its categories
        /// share this category's billing type. A rejected choice clears the selection, which runs
        /// this handler again with nothing selected.
        /// </summary>
        private void cboGrupo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txtRegistroGrupo.Text = "0";
            if (cboGrupo.SelectedValue is CategoriaGrupo categoriaGrupo)
            {
                if (!this.ValidarTipoCobrancaGrupo(categoriaGrupo.CodigoGrupo))
                {
                    Auxiliar.ExibirMensagem("Só é permitido adicionar ao Grupo Categorias com o mesmo tipo de cobrança nas mercadorias adiconais", "Tipo Cobrança não Permitido", MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                    cboGrupo.SelectedIndex = -1;
                    return;
                }
                txtRegistroGrupo.Text = categoriaGrupo.CodigoGrupo.ToString();
                Categoria.RegistroGrupo = categoriaGrupo.CodigoGrupo;
            }
        }

        /// <summary>
        /// Returns true when the group has no categories or when every category in it has the same
        /// billing type for additional goods as Categoria. The type comes from the object in
        /// memory, not from the combo. For example, a group of two type-1 categories checked
        /// against a type-2 category gives false.
        /// </summary>
        private bool ValidarTipoCobrancaGrupo(int grupo)
        {
            List<Categoria> list = CategoriasDAO.ListarCategoriasPorGrupo(grupo);
            if (list.Count == 0)
            {
                return true;
            }
            if (list.All((Categoria c) => c.TipoCobrancaMercadoriasAdicionais == Categoria.TipoCobrancaMercadoriasAdicionais))
            {
                return true;
            }
            return false;
        }
    }
}
