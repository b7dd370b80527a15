/*
 * Edits one merchandise record in a WPF window: its general, fiscal and image data, its sizes, its
 * prices per price table, its technical sheet of inputs, its stock movements and the complements
 * and observations offered per size. The constructor fills the lookup combos and adapts the layout
 * to the PDV, delivery and fiscal settings in Parametros.Configuracao. MetroWindow_Loaded then
 * either clears the form or reloads the record through MercadoriasDAO. GravarRegistro copies the
 * controls into the shared Mercadoria field and writes it with its size, stock, price and input
 * rows. Actions that need a stored code (new size, stock adjustment, CFOP update) first save
 * silently and stop if no code was assigned. VerificarExclusaoLiberacao keeps buttons and fields
 * in step with the record's excluded state after each load, save or exclusion.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Estoque;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Estoque;
using Advanced.Repository.Fiscal;
using Advanced.Repository.Financeiro;
using Advanced.View.Estoque;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Drawing;
using System.Windows.Media.Imaging;
using System.IO;

namespace Advanced.View.Cadastros
{
    public partial class MercadoriaWindow : MetroWindow
    {
        /// <summary>
        /// The passed Mercadoria may carry only its code; ExibirRegistro reloads it in full on
        /// Loaded. Everything done here runs before that reload, so ToggleCompsObs and
        /// CarregarCompsObs see the passed object as it came in.
        /// </summary>
        public MercadoriaWindow(PermissaoMenu permissao, Mercadoria mercadoria)
        {
            InitializeComponent();

            Permissao = permissao;
            Mercadoria = mercadoria;

            cboCategoria.ItemsSource = CategoriasDAO.ListarMin();
            // The same unit list backs both unit combos; which one is shown and read depends on
            // isPodeUtilizarFiscal, as set up in ToggleFichaTecnica and used by the unit handlers
            // and GravarRegistro.
            List<Unidade> unidades = UnidadesDAO.Listar();
            cboUnidade.ItemsSource = cboUnidadeMercadoria.ItemsSource = unidades;
            // Candidate inputs are read once and kept for the window's lifetime;
            // btnAdicionarInsumo filters a copy of this list each time it opens the search.
            ListaInsumos = MercadoriasDAO.ListarInsumos();
            // Only complement types and observations not flagged as excluded can be chosen for new
            // links.
            cboComplementos.ItemsSource = TiposComplementosDAO.Listar().Where(c => !c.IsExcluido).ToList();
            cboObservacoes.ItemsSource = ObservacoesDAO.Listar().Where(c => !c.IsExcluido).ToList();
            ToggleCompsObs();
            CarregarCompsObs();
            ToggleFichaTecnica();
            // In PDV mode the size pickers of the stock and technical sheet panels are removed
            // from their panels, the sizes group is hidden and the prices group takes its place
            // and width. AlterarBloqueioCampos also leaves the size controls alone in this mode.
            if (Parametros.Configuracao.isUtilizarPDV)
            {
                spEstoque.Children.Remove(lblTamanhoEstoque);
                spEstoque.Children.Remove(cboTamanhoEstoque);
                spFichaTecnica.Children.Remove(lblTamanhoFichaTecnica);
                spFichaTecnica.Children.Remove(cboTamanhoFichaTecnica);
                gpbTamanhos.Visibility = Visibility.Hidden;
                Canvas.SetLeft(gpbPrecos, 8);
                gpbPrecos.Width = 878;
            }
            // Without delivery customers the first column of the sizes grid and the alcoholic
            // beverage label and checkbox are hidden.
            if (!Parametros.Configuracao.isUtilizarClienteDelivery)
            {
                dgTamanhos.Columns[0].Visibility = lblBebidaAlcoolica.Visibility = chkBebidaAlcoolica.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Size code whose complements and observations are currently listed; set by
        /// CarregarCompsObs and cboTamanhos_SelectionChanged and read by CarregarListaComplementos.
        /// </summary>
        private string Tamanho { get; set; }
        /// <summary>
        /// Starts false so the first cboTamanhos selection change is ignored; after any change it
        /// stays true, and later changes reload the complement and observation grids.
        /// </summary>
        private bool Modified { get; set; }
        private PermissaoMenu Permissao { get; set; } = new PermissaoMenu();
        private Mercadoria Mercadoria { get; set; } = new Mercadoria();
        /// <summary>
        /// Holds either the path of an image just picked from disk or the Base64 text of the stored
        /// image; empty means no image. GravarRegistro compares it with Mercadoria.ImagemMercadoria
        /// to decide whether the image must be re-encoded.
        /// </summary>
        private string StrImagem { get; set; } = string.Empty;
        /// <summary>
        /// Inputs offered for the technical sheet, loaded in the constructor.
        /// </summary>
        private List<Mercadoria> ListaInsumos { get; set; } = new List<Mercadoria>();

        /// <summary>
        /// Permissions are applied first; then a code of 0 opens a blank form and any other code
        /// loads the stored record.
        /// </summary>
        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            VerificarPermissoesUsuario();

            if (Mercadoria.CodigoMercadoria.Equals(0))
                NovoRegistro();
            else
                ExibirRegistro();
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnExcluir_Click(object sender, RoutedEventArgs e)
        {
            ExcluirRegistro();
        }

        private void btnGravar_Click(object sender, RoutedEventArgs e)
        {
            GravarRegistro();
        }

        /// <summary>
        /// Keyboard shortcuts: Escape closes, F2 starts a new record, F3 saves with the success
        /// message and F4 inactivates or reactivates through ExcluirRegistro.
        /// </summary>
        private void MetroWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
                Close();
            else if (e.Key == System.Windows.Input.Key.F2)
                NovoRegistro();
            else if (e.Key == System.Windows.Input.Key.F3)
                GravarRegistro();
            else if (e.Key == System.Windows.Input.Key.F4)
                ExcluirRegistro();
        }

        /// <summary>
        /// The code box is reset to "0" first, so clearing the selection or selecting something
        /// that is not a CategoriaMin leaves no stale category code behind.
        /// </summary>
        private void cboCategoria_SelectionChanged(object sender, RoutedEventArgs e)
        {
            txtRegistroCategoria.Text = "0";
            if (cboCategoria.SelectedValue is not CategoriaMin info)
                return;
            txtRegistroCategoria.Text = info.CodigoCategoria.ToString();
        }

        /// <summary>
        /// A size needs the merchandise code, so an unsaved record is saved first without a
        /// message; if that save is blocked or fails the code stays 0 and the method stops.
        /// </summary>
        private void btnCriarTamanho_Click(object sender, RoutedEventArgs e)
        {
            if (Mercadoria.CodigoMercadoria.Equals(0))
                GravarRegistro(false);

            if (Mercadoria.CodigoMercadoria.Equals(0))
                return;

            string tamanho = Functions.Functions.ExibirInput("Digite o tamanho da mercadoria:", "Adicionar Tamanho", false, "", 0).Item2;

            if (!tamanho.Equals(string.Empty))
            {
                // An empty answer adds nothing; answers longer than 10 characters are refused with
                // a warning.
                if (tamanho.Length > 10)
                {
                    Auxiliar.ExibirMensagem("O tamanho só pode possuir até 10 caracteres.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                    return;
                }

                // The size code is stored in upper case. Indice is the next value
                // RecuperarNovoCodigo returns for this merchandise's rows in MercadoriasTamanhos,
                // plus 4; ListarTamanhos orders sizes by this value. The new size is marked as
                // sold to customers, shown on the menu and sold by delivery.
                Mercadoria.Tamanho info = new Mercadoria.Tamanho
                {
                    CodigoTamanho = tamanho.ToUpper(),
                    Indice = Repository.Connection.RecuperarNovoCodigo("MercadoriasTamanhos", "Indice", $"WHERE RegistroMercadoria={Mercadoria.CodigoMercadoria}") + 4,
                    isComercializavelCliente = true,
                    ExibirCardapio = true,
                    ComercializavelDelivery = true,
                };

                // After writing the size, sizes and prices are reloaded so the price grid shows
                // the rows for the new size, and an open merchandise list window is refreshed.
                MercadoriasDAO.GravarMercadoriaTamanho(Mercadoria, info, true);
                ListarTamanhos();
                ListarPrecos();

                if (Auxiliar.IsAbertoWindow<MercadoriasWindow>())
                    Functions.Functions.ObterWindow<MercadoriasWindow>().ListarRegistros();

            }
        }

        private void btnNovo_Click(object sender, RoutedEventArgs e)
        {
            NovoRegistro();
        }

        /// <summary>
        /// Only the file path is kept here; the file is read and converted to Base64 in
        /// GravarRegistro. Files over 500,000 bytes are refused before the preview is loaded.
        /// </summary>
        private void btnSelecionarImagem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    Filter = "Imagens (*.jpg, *.jpeg, *.png) | *.jpg; *.jpeg; *.png"
                };

                if (openFileDialog.ShowDialog().Value)
                {
                    FileInfo fileInfo = new FileInfo(openFileDialog.FileName);
                    if (fileInfo.Length > 500000)
                    {
                        Auxiliar.ExibirMensagem("Não é possível realizar upload de imagens com mais de 500KB.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                        return;
                    }

                    // The preview loads straight from the chosen path, while StrImagem now differs
                    // from Mercadoria.ImagemMercadoria, which marks the image as changed for the
                    // next save.
                    StrImagem = openFileDialog.FileName;
                    imgImagem.Source = new BitmapImage(new Uri(openFileDialog.FileName, UriKind.RelativeOrAbsolute));
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
        }

        /// <summary>
        /// Clearing both values makes them equal, so GravarRegistro skips the image conversion and
        /// saves an empty image.
        /// </summary>
        private void btnRemoverImagem_Click(object sender, RoutedEventArgs e)
        {
            Mercadoria.ImagemMercadoria = StrImagem = string.Empty;
            imgImagem.Source = null;
        }

        /// <summary>
        /// Lets the user type a category code: a nonzero result from Auxiliar.IsInt selects the
        /// category with that code, e.g. typing 7 selects the category whose CodigoCategoria is 7.
        /// When nothing is selected afterwards, the text and the code box are both cleared.
        /// </summary>
        private void cboCategoria_LostFocus(object sender, RoutedEventArgs e)
        {
            int codigo = Auxiliar.IsInt(cboCategoria.Text);
            if (!codigo.Equals(0))
            {
                List<CategoriaMin> listaCategorias = cboCategoria.Items.Cast<CategoriaMin>().ToList();
                cboCategoria.SelectedIndex = listaCategorias.FindIndex(i => i.CodigoCategoria.Equals(codigo));
            }
            if (cboCategoria.SelectedIndex.Equals(-1))
                cboCategoria.Text = txtRegistroCategoria.Text = string.Empty;
        }

        /// <summary>
        /// In fiscal mode the fiscal unit combo drives txtRegistroUnidade and both code boxes are
        /// first reset to "0"; otherwise the separate merchandise unit combo drives
        /// txtRegistroUnidadeMercadoria.
        /// </summary>
        private void cboUnidade_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Parametros.Configuracao.isPodeUtilizarFiscal)
            {
                txtRegistroUnidade.Text = txtRegistroUnidadeMercadoria.Text = "0";
                if (cboUnidade.SelectedValue is not Unidade unidade)
                    return;
                txtRegistroUnidade.Text = unidade.CodigoUnidade;
            }
            else
            {
                if (cboUnidadeMercadoria.SelectedValue is not Unidade unidade)
                    return;
                txtRegistroUnidadeMercadoria.Text = unidade.CodigoUnidade;
            }
        }

        /// <summary>
        /// Typed text is matched, both sides upper-cased, against each unit's code or name, so "un"
        /// finds a unit whose code or name is "UN". A match is then shown by its name; no match
        /// clears the combo text and its code box.
        /// </summary>
        private void cboUnidade_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Parametros.Configuracao.isPodeUtilizarFiscal)
            {
                string codigo = cboUnidade.Text.ToUpper();
                if (!string.IsNullOrWhiteSpace(codigo))
                {
                    List<Unidade> listaCategorias = cboUnidade.Items.Cast<Unidade>().ToList();
                    cboUnidade.SelectedIndex = listaCategorias.FindIndex(i => (i.CodigoUnidade.ToUpper() == codigo) || (i.NomeUnidade.ToUpper() == codigo));
                }

                if (cboUnidade.SelectedIndex == -1)
                {
                    cboUnidade.Text = txtRegistroUnidade.Text = string.Empty;
                    return;
                }

                cboUnidade.Text = (cboUnidade.Items[cboUnidade.SelectedIndex] as Unidade).NomeUnidade;
            }
            else
            {
                string codigoUnidade = cboUnidadeMercadoria.Text.ToUpper();
                if (!string.IsNullOrEmpty(codigoUnidade))
                {
                    List<Unidade> listaUnidades = cboUnidadeMercadoria.Items.Cast<Unidade>().ToList();
                    cboUnidadeMercadoria.SelectedIndex = listaUnidades.FindIndex(i => (i.CodigoUnidade.ToUpper() == codigoUnidade) || (i.NomeUnidade.ToUpper() == codigoUnidade));
                }
            }

            if (cboUnidadeMercadoria.SelectedIndex == -1)
            {
                cboUnidadeMercadoria.Text = txtRegistroUnidadeMercadoria.Text = string.Empty;
                return;
            }

            cboUnidadeMercadoria.Text = (cboUnidadeMercadoria.Items[cboUnidadeMercadoria.SelectedIndex] as Unidade).NomeUnidade;
        }

        private void cboGrupoFiscal_LostFocus(object sender, RoutedEventArgs e)
        {
            int codigo = Auxiliar.IsInt(cboGrupoFiscal.Text);
            if (!codigo.Equals(0))
            {
                List<GrupoFiscalMin> listaCategorias = cboGrupoFiscal.Items.Cast<GrupoFiscalMin>().ToList();
                cboGrupoFiscal.SelectedIndex = listaCategorias.FindIndex(i => i.CodigoGrupoFiscal.Equals(codigo));
            }
            if (cboGrupoFiscal.SelectedIndex.Equals(-1))
                cboGrupoFiscal.Text = txtRegistroGrupoFiscal.Text = string.Empty;
        }

        private void cboGrupoFiscal_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txtRegistroGrupoFiscal.Text = "0";
            if (cboGrupoFiscal.SelectedValue is not GrupoFiscalMin info)
                return;
            txtRegistroGrupoFiscal.Text = info.CodigoGrupoFiscal.ToString();
        }

        private void btnAdicionarInsumo_Click(object sender, RoutedEventArgs e)
        {
            if (Mercadoria.CodigoMercadoria.Equals(0))
            {
                Auxiliar.ExibirMensagem("Grave a mercadoria antes de prosseguir.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }

            // Inputs already in the technical sheet for the size chosen in cboTamanhoFichaTecnica
            // are removed from a copy of ListaInsumos, matching by merchandise code and input
            // size, so the search only offers inputs not yet linked to that size.
            List<Mercadoria> exceptStatistics = dgFichaTecnica.Items.Cast<Mercadoria>().Where(i => i.TamanhoPadrao.CodigoTamanho.Equals(cboTamanhoFichaTecnica.Text)).ToList();
            List<Mercadoria> corpseList = new List<Mercadoria>();
            corpseList.AddRange(ListaInsumos);
            foreach (var merc in exceptStatistics)
                corpseList.RemoveAll(c => c.CodigoMercadoria.Equals(merc.CodigoMercadoria) && c.TamanhoPadrao.CodigoTamanho.Equals(merc.RegistroTamanhoInsumo));
            // The Select changes the shared objects of ListaInsumos, so every opening of the
            // search starts with no entries marked.
            corpseList = corpseList.Select(c =>
            {
                c.IsMarcado = false;
                return c;
            }).ToList();

            PesquisaWindow window = new PesquisaWindow(typeof(Mercadoria), "Insumos", corpseList);
            window.ShowDialog();

            // Each selected entry is a "code|size" string, e.g. "12|P" becomes input 12 of size P.
            // Each is written with quantity 1 under the size chosen in cboTamanhoFichaTecnica, and
            // the sheet is reloaded once at the end.
            if (window.RegistrosSelecionados.Count > 0)
            {
                foreach (string registro in window.RegistrosSelecionados)
                {
                    Mercadoria insumo = new Mercadoria
                    {
                        CodigoMercadoria = Auxiliar.IsInt(registro.Split('|')[0]),
                        RegistroTamanhoInsumo = registro.Split('|')[1].Trim(),
                        Quantidade = 1,
                        TamanhoPadrao = new Mercadoria.Tamanho { CodigoTamanho = cboTamanhoFichaTecnica.Text }
                    };
                    MercadoriasDAO.GravarMercadoriaInsumo(Mercadoria.CodigoMercadoria, insumo);
                }
                ListarFichaTecnica();
            }
        }

        private void chkInsumo_Checked(object sender, RoutedEventArgs e)
        {
            VerificarInsumoFiscal();
        }

        private void chkInsumo_Unchecked(object sender, RoutedEventArgs e)
        {
            VerificarInsumoFiscal();
        }

        /// <summary>
        /// The selected row comes back as "NCM|CEST|unit code"; NCM and CEST are copied into their
        /// boxes and the unit is read by its code to fill the fiscal unit combo and code box.
        /// </summary>
        private void btnPesquisarNCMCESTUnidade_Click(object sender, RoutedEventArgs e)
        {
            List<NCMCESTUnidade> ncmsCestsUnidades = NCMsCESTsUnidadesDAO.Listar();
            PesquisaWindow pesquisa = new PesquisaWindow(typeof(NCMCESTUnidade), "NCMs, CESTs e Unidades", ncmsCestsUnidades, false);
            pesquisa.ShowDialog();
            if (!pesquisa.RegistroSelecionado.Equals(string.Empty))
            {
                string[] strDefinicoes = pesquisa.RegistroSelecionado.Split('|');
                txtNCM.Text = strDefinicoes[0].Trim();
                txtCEST.Text = strDefinicoes[1].Trim();
                Unidade unidade = UnidadesDAO.Recuperar(strDefinicoes[2].Trim());
                cboUnidade.Text = unidade.NomeUnidade;
                txtRegistroUnidade.Text = unidade.CodigoUnidade;
            }
        }

        /// <summary>
        /// The movement list loads lazily: ListarEstoque without the force flag queries only while
        /// the grid is still empty.
        /// </summary>
        private void tabEstoque_GotFocus(object sender, RoutedEventArgs e)
        {
            ListarEstoque();
        }

        /// <summary>
        /// Adjusts stock by writing a movement document for the difference between the desired and
        /// current stock rather than setting the stock value directly.
        /// </summary>
        private void btnAlterarEstoque_Click(object sender, RoutedEventArgs e)
        {
            if (txtEstoqueDesejado.Text.Trim().Equals(string.Empty))
            {
                Auxiliar.ExibirMensagem("Estoque desejado não preenchido.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }

            decimal estoqueNovo = Auxiliar.IsDecimal(txtEstoqueDesejado.Text);
            decimal estoqueAtual = Auxiliar.IsDecimal(txtEstoqueAtual.Text);

            if (estoqueAtual.Equals(estoqueNovo))
            {
                Auxiliar.ExibirMensagem("Estoque desejado é igual ao estoque atual.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }

            // Movements need the merchandise code, so an unsaved record is saved silently first
            // and the method stops if it still has no code.
            if (Mercadoria.CodigoMercadoria.Equals(0))
                GravarRegistro(false);

            if (Mercadoria.CodigoMercadoria.Equals(0))
                return;

            string message = Mercadoria.NomeMercadoria;
            if (!cboTamanhoEstoque.Text.Equals(string.Empty))
                message += $" ({cboTamanhoEstoque.Text})";

            string textoExibirMensagem = $"Confirma ajustar o estoque da mercadoria {message} de {txtEstoqueAtual.Text} para {estoqueNovo.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"))}?";
            if (!Auxiliar.ExibirMensagem(textoExibirMensagem, Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao))
                return;

            // The direction decides the document: current 5 and desired 8 produce an entry of 3
            // priced at cost, while current 8 and desired 5 produce an exit of 3 priced at the
            // sale price. Both prices come from the default price table for the size chosen in
            // cboTamanhoEstoque.
            if (estoqueNovo > estoqueAtual)
            {
                Entrada entrada = new Entrada
                {
                    DataHoraEntrada = DateTime.Now,
                    Observacao = $"Ajuste de Estoque. {DateTime.Now.ToLongDateString()} {DateTime.Now.ToLongTimeString()}",
                    Operacao = Parametros.Configuracao.OperacaoPadraoCompra
                };
                // The header's code is read with RecuperarAutoIncrement right after its insert,
                // before the item is written, so the item can point to the new header.
                if (EntradasDAO.Gravar(entrada, true))
                {
                    entrada.CodigoEntrada = Repository.Connection.RecuperarAutoIncrement();
                    EntradasDAO.GravarItem(new Entrada.Item
                    {
                        Entrada = entrada,
                        Mercadoria = new Mercadoria { CodigoMercadoria = Mercadoria.CodigoMercadoria },
                        RegistroTamanho = cboTamanhoEstoque.Text,
                        Quantidade = (estoqueNovo - estoqueAtual),
                        Preco = TabelasPrecoDAO.RecuperarMercadoria(Parametros.Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco, Mercadoria.CodigoMercadoria, cboTamanhoEstoque.Text).PrecoCusto
                    }, true);
                    Auxiliar.ExibirMensagem($"Entrada no estoque gerada com sucesso!\nCódigo da Entrada: {entrada.CodigoEntrada}", Title, MessageBoxTipo.OK, MessageBoxImagem.Informacao);
                }
            }
            else
            {
                // The exit header gets no operation, unlike the entry, which uses the default
                // purchase operation.
                Saida saida = new Saida
                {
                    DataHoraSaida = DateTime.Now,
                    Observacao = $"Ajuste de Estoque. {DateTime.Now.ToLongDateString()} {DateTime.Now.ToLongTimeString()}"
                };
                if (SaidasDAO.Gravar(saida, true))
                {
                    saida.CodigoSaida = Repository.Connection.RecuperarAutoIncrement();
                    SaidasDAO.GravarItem(new Saida.Item
                    {
                        Saida = saida,
                        Mercadoria = new Mercadoria { CodigoMercadoria = Mercadoria.CodigoMercadoria },
                        RegistroTamanho = cboTamanhoEstoque.Text,
                        Quantidade = (estoqueAtual - estoqueNovo),
                        Preco = TabelasPrecoDAO.RecuperarMercadoria(Parametros.Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco, Mercadoria.CodigoMercadoria, cboTamanhoEstoque.Text).Preco
                    }, true);
                    Auxiliar.ExibirMensagem($"Saída no estoque gerada com sucesso!\nCódigo da Saída: {saida.CodigoSaida}", Title, MessageBoxTipo.OK, MessageBoxImagem.Informacao);
                }
            }

            // The current stock box shows the new value in pt-BR format and the movement list is
            // reloaded by force, which also refreshes an open merchandise list window.
            txtEstoqueAtual.Text = estoqueNovo.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtEstoqueDesejado.Text = string.Empty;
            ListarEstoque(true);
        }

        /// <summary>
        /// Double-clicking a movement opens its source document: Tipo 1 opens an entry and any
        /// other type opens an exit, each using RegistroMercadoria as the document code. An already
        /// open window of that kind is closed first, and a blank PermissaoMenu is used when the
        /// user has no matching menu permission.
        /// </summary>
        private void dgEstoque_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dgEstoque.SelectedItem is not MercadoriaEstoque registro)
                return;

            switch (registro.Tipo)
            {
                case 1:
                    {
                        if (Auxiliar.IsAbertoWindow<EntradaWindow>())
                            Functions.Functions.ObterWindow<EntradaWindow>().Close();
                        PermissaoMenu permissao = Parametros.PermissoesMenu.FirstOrDefault(p => p.NomeMenu.Equals("Entradas"));
                        if (permissao == null)
                            permissao = new PermissaoMenu();
                        new EntradaWindow(permissao, new Entrada { CodigoEntrada = registro.RegistroMercadoria }).Show();
                    }
                    break;
                default:
                    {
                        if (Auxiliar.IsAbertoWindow<SaidaWindow>())
                            Functions.Functions.ObterWindow<SaidaWindow>().Close();
                        PermissaoMenu permissao = Parametros.PermissoesMenu.FirstOrDefault(p => p.NomeMenu.Equals("Histórico de Vendas"));
                        if (permissao == null)
                            permissao = new PermissaoMenu();
                        new SaidaWindow(permissao, new Saida { CodigoSaida = registro.RegistroMercadoria }).Show();
                    }
                    break;
            }
        }

        /// <summary>
        /// Selecting a stock size clears both stock boxes, then loads that size's stock in pt-BR
        /// format and recomputes the projected values.
        /// </summary>
        private void cboTamanhoEstoque_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txtEstoqueAtual.Text = txtEstoqueDesejado.Text = string.Empty;

            if (cboTamanhoEstoque.SelectedValue is not Mercadoria.Tamanho info)
                return;

            txtEstoqueAtual.Text = MercadoriasDAO.RecuperarEstoquePorMercadoria(Mercadoria.CodigoMercadoria, info.CodigoTamanho).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            CalcularLucroPrevisto();
        }

        /// <summary>
        /// Markup is a percentage over cost. With cost 10 and markup 50 the price becomes 10 + (10
        /// × 50) / 100 = 15. With markup 0 and both price and cost set, markup is derived instead:
        /// price 15 and cost 10 give (15 × 100) / 10 − 100 = 50.
        /// </summary>
        private void txtPrecoCusto_LostFocus(object sender, RoutedEventArgs e)
        {
            if (dgPrecos.SelectedItem is not Mercadoria mercadoria)
                return;

            if (!mercadoria.Markup.Equals(0))
            {
                mercadoria.Preco = mercadoria.PrecoCusto + ((mercadoria.PrecoCusto * mercadoria.Markup) / 100);
                // Items.Refresh redraws the rows so the values set in code appear in the grid.
                dgPrecos.Items.Refresh();
            }

            if (mercadoria.Markup.Equals(0))
            {
                if (!mercadoria.Preco.Equals(0))
                {
                    if (!mercadoria.PrecoCusto.Equals(0))
                    {
                        mercadoria.Markup = (((mercadoria.Preco * 100) / mercadoria.PrecoCusto) - 100);
                        dgPrecos.Items.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// A new markup is turned into a price with the same formula; with zero cost nothing is
        /// recalculated.
        /// </summary>
        private void txtMarkup_LostFocus(object sender, RoutedEventArgs e)
        {
            if (dgPrecos.SelectedItem is not Mercadoria mercadoria)
                return;

            if (!mercadoria.PrecoCusto.Equals(0))
            {
                mercadoria.Preco = mercadoria.PrecoCusto + ((mercadoria.PrecoCusto * mercadoria.Markup) / 100);
                dgPrecos.Items.Refresh();
            }
        }

        /// <summary>
        /// A new price is turned back into a markup only when cost and price are both nonzero,
        /// which also keeps the division away from a zero cost.
        /// </summary>
        private void txtPrecoVenda_LostFocus(object sender, RoutedEventArgs e)
        {
            if (dgPrecos.SelectedItem is not Mercadoria mercadoria)
                return;

            if (!mercadoria.PrecoCusto.Equals(0))
            {
                if (!mercadoria.Preco.Equals(0))
                {
                    mercadoria.Markup = (((mercadoria.Preco * 100) / mercadoria.PrecoCusto) - 100);
                    dgPrecos.Items.Refresh();
                }
            }
        }

        private void chkBloquearEmissaoNFCe_Checked(object sender, RoutedEventArgs e)
        {
            VerificarInsumoFiscal();
        }

        private void chkBloquearEmissaoNFCe_Unchecked(object sender, RoutedEventArgs e)
        {
            VerificarInsumoFiscal();
        }

        /// <summary>
        /// Inactivation only applies to a size that is still active; after a successful call sizes,
        /// prices and an open merchandise list window are refreshed.
        /// </summary>
        private void btnExcluirTamanho_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgTamanhos.SelectedItem is not Mercadoria.Tamanho info)
                    return;

                if (info.IsExcluido)
                    return;

                if (!Auxiliar.ExibirMensagem($"Confirma {Parametros.ACAO_INATIVAR} o tamanho {info.CodigoTamanho}?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao))
                    return;

                if (MercadoriasDAO.ExcluirMercadoriaTamanho(Mercadoria, info))
                {
                    ListarTamanhos();
                    ListarPrecos();
                    if (Auxiliar.IsAbertoWindow<MercadoriasWindow>())
                        Functions.Functions.ObterWindow<MercadoriasWindow>().ListarRegistros();
                }
                else
                {
                    Auxiliar.ExibirMensagem("Erro ao excluir tamanho", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                }

            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
        }

        /// <summary>
        /// Reactivation only applies to a size already marked as excluded.
        /// </summary>
        private void btnLiberarTamanho_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgTamanhos.SelectedItem is not Mercadoria.Tamanho info)
                    return;

                if (!info.IsExcluido)
                    return;

                if (!Auxiliar.ExibirMensagem($"Confirma {Parametros.ACAO_ATIVAR} o tamanho {info.CodigoTamanho}?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao))
                    return;

                MercadoriasDAO.LiberarMercadoriaTamanho(Mercadoria, info);
                ListarTamanhos();
                ListarPrecos();

                if (Auxiliar.IsAbertoWindow<MercadoriasWindow>())
                    Functions.Functions.ObterWindow<MercadoriasWindow>().ListarRegistros();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
        }

        /// <summary>
        /// Removes the selected input from the technical sheet after confirmation and reloads the
        /// sheet.
        /// </summary>
        private void btnExcluirInsumo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgFichaTecnica.SelectedItem is not Mercadoria insumo)
                    return;

                if (!Auxiliar.ExibirMensagem($"Confirma excluir o insumo {insumo.NomeMercadoria}?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao))
                    return;

                MercadoriasDAO.ExcluirMercadoriaInsumo(Mercadoria.CodigoMercadoria, insumo);
                ListarFichaTecnica();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
        }

        /// <summary>
        /// Same pattern as the category combo: the code box is reset to "0" and filled only from a
        /// selected CFOP.
        /// </summary>
        private void cboCFOPEntrada_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txtRegistroCFOPEntrada.Text = "0";
            if (cboCFOPEntrada.SelectedValue is not CFOP info)
                return;
            txtRegistroCFOPEntrada.Text = info.CodigoCFOP.ToString();
        }

        /// <summary>
        /// A nonzero result from Auxiliar.IsInt selects the CFOP with that code; with no selection
        /// left, the text and code box are cleared.
        /// </summary>
        private void cboCFOPEntrada_LostFocus(object sender, RoutedEventArgs e)
        {
            int codigo = Auxiliar.IsInt(cboCFOPEntrada.Text);
            if (!codigo.Equals(0))
            {
                List<CFOP> listaItens = cboCFOPEntrada.Items.Cast<CFOP>().ToList();
                cboCFOPEntrada.SelectedIndex = listaItens.FindIndex(i => i.CodigoCFOP.Equals(codigo));
            }
            if (cboCFOPEntrada.SelectedIndex.Equals(-1))
                cboCFOPEntrada.Text = txtRegistroCFOPEntrada.Text = string.Empty;
        }

        /// <summary>
        /// Saves silently first so Mercadoria.CFOPEntrada holds the combo's CFOP, then writes that
        /// CFOP to the entries containing this merchandise. Nothing is updated without a code or
        /// with CFOP 0.
        /// </summary>
        private void btnAtualizarCFOPEntrada_Click(object sender, RoutedEventArgs e)
        {
            GravarRegistro(false);
            if (Mercadoria.CodigoMercadoria.Equals(0) || Mercadoria.CFOPEntrada.CodigoCFOP.Equals(0))
                return;

            EntradasDAO.AtualizarCFOPMercadoria(Mercadoria.CodigoMercadoria, Mercadoria.CFOPEntrada.CodigoCFOP);
            ListarEstoque(true);
            Auxiliar.ExibirMensagem("CFOP das entradas com a mercadoria foi atualizado com sucesso!", Title, MessageBoxTipo.OK, default(MessageBoxImagem));
        }

        /// <summary>
        /// After the first ignored change, a size with text in the combo clears both grids, becomes
        /// the current Tamanho and reloads its complements and observations.
        /// </summary>
        private void cboTamanhos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Modified)
            {
                if (cboTamanhos.SelectedItem is not MercadoriaTamanho tamanho || string.IsNullOrEmpty(cboTamanhos.Text))
                    return;

                //Resetando os datagrids antes de carregar os outros dados
                dgComplementos.ItemsSource = dgObservacoes.ItemsSource = null;

                Tamanho = tamanho.CodigoTamanho;
                CarregarListaComplementos();
                dgObservacoes.ItemsSource = MercadoriasDAO.ListarObservacoesPorMercadoria(tamanho.CodigoMercadoria, tamanho.CodigoTamanho);
            }
            Modified = true;
        }

        /// <summary>
        /// At least one of a complement type or an observation must be chosen; both are linked when
        /// both are chosen. Links use the size text currently shown in cboTamanhos.
        /// </summary>
        private void btnAdicionarCompsObs_Click(object sender, RoutedEventArgs e)
        {
            if (cboComplementos.SelectedValue is not TipoComplemento && cboObservacoes.SelectedValue is not Observacao)
            {
                Auxiliar.ExibirMensagem("Selecione um complemento ou observação", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }
            string tamanho = cboTamanhos.Text;
            TipoComplemento comp = cboComplementos.SelectedValue as TipoComplemento;
            Observacao obs = cboObservacoes.SelectedValue as Observacao;

            if (comp != null && obs != null)
            {
                MercadoriasDAO.GravarOberservacao(Mercadoria.CodigoMercadoria, tamanho, obs.CodigoObservacao);
                MercadoriasDAO.GravarComplemento(Mercadoria.CodigoMercadoria, tamanho, comp.CodigoTipoComplemento);
            }
            else
            {
                if (comp == null)
                    MercadoriasDAO.GravarOberservacao(Mercadoria.CodigoMercadoria, tamanho, obs.CodigoObservacao);
                else
                    MercadoriasDAO.GravarComplemento(Mercadoria.CodigoMercadoria, tamanho, comp.CodigoTipoComplemento);
            }

            Auxiliar.ExibirMensagem("Registro Salvo com sucesso!", Title, MessageBoxTipo.OK, default(MessageBoxImagem), 5);

            var complementos = MercadoriasDAO.ListarComplementosPorMercadoria(Mercadoria.CodigoMercadoria, tamanho);
            CarregarListaComplementos();
            dgObservacoes.ItemsSource = MercadoriasDAO.ListarObservacoesPorMercadoria(Mercadoria.CodigoMercadoria, tamanho);
            // Both pickers are cleared after saving so the next addition starts from nothing
            // selected.
            cboComplementos.SelectedIndex = cboObservacoes.SelectedIndex = -1;
            cboComplementos.Text = cboObservacoes.Text = string.Empty;
        }

        /// <summary>
        /// Removes every complement of the selected type for the current size. The type code is
        /// found by going through the complements list to the matching complement type and then
        /// through the full list of types.
        /// </summary>
        private void btnExcluirComps_Click(object sender, RoutedEventArgs e)
        {
            string tamanho = cboTamanhos.Text;
            MercadoriaComps merComplemento = dgTiposComplementos.SelectedValue as MercadoriaComps;
            if (merComplemento == null)
                return;

            var lstTiposComplemento = TiposComplementosDAO.Listar();
            var complemento = ComplementosDAO.Listar().FirstOrDefault(x => x.TipoComplemento.CodigoTipoComplemento == merComplemento.CodigoTipo);
            int codigoTipoComps = lstTiposComplemento.FirstOrDefault(obs => obs.CodigoTipoComplemento == complemento.TipoComplemento.CodigoTipoComplemento).CodigoTipoComplemento;

            if (!Auxiliar.ExibirMensagem($"Remover os complementos do tipo {merComplemento.Tipo}?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao))
                return;

            MercadoriasDAO.ExcluirComplemento(Mercadoria.CodigoMercadoria, codigoTipoComps, tamanho);
            CarregarListaComplementos();
        }

        /// <summary>
        /// The observation to remove is found by comparing names, since the grid row carries the
        /// observation name; the grid is emptied and refilled with the current links.
        /// </summary>
        private void btnExcluirObs_Click(object sender, RoutedEventArgs e)
        {
            string tamanho = cboTamanhos.Text;
            MercadoriaObs merComplemento = dgObservacoes.SelectedValue as MercadoriaObs;
            if (merComplemento == null)
                return;

            var lstObs = ObservacoesDAO.Listar();
            var obs = lstObs.FirstOrDefault(obs => obs.NomeObservacao == merComplemento.Observacao);

            if (!Auxiliar.ExibirMensagem($"Remover observação {merComplemento.Observacao}?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao))
                return;

            MercadoriasDAO.ExcluirObservacao(Mercadoria.CodigoMercadoria, obs.CodigoObservacao, tamanho);
            dgObservacoes.ItemsSource = null;
            dgObservacoes.ItemsSource = MercadoriasDAO.ListarObservacoesPorMercadoria(Mercadoria.CodigoMercadoria, tamanho);
        }

        /// <summary>
        /// The complements and observations tab is shown only while the box is checked.
        /// </summary>
        private void chkConsiderarComplementoMerc_Checked(object sender, RoutedEventArgs e)
        {
            tbCompsObs.Visibility = Visibility.Visible;
        }

        private void chkConsiderarComplementoMerc_Unchecked(object sender, RoutedEventArgs e)
        {
            tbCompsObs.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Resets every field and replaces Mercadoria with a new object, so the next save inserts a
        /// new row; the state check at the end resets buttons and field locks for the blank record.
        /// </summary>
        private void LimparCampos()
        {
            Title = "Nova Mercadoria";
            txtCodigoMercadoria.Text = txtNomeMercadoria.Text = txtCodigoPesquisa.Text = txtDescricao.Text = txtCodigoBarras.Text = txtNCM.Text = txtCEST.Text = StrImagem = string.Empty;
            cboOrigemMercadoria.SelectedIndex = cboTipoMercadoria.SelectedIndex = 0;
            cboCategoria.SelectedIndex = cboUnidade.SelectedIndex = cboGrupoFiscal.SelectedIndex = cboCFOPEntrada.SelectedIndex = -1;
            chkAlterarPrecoManualmente.IsChecked = chkInsumo.IsChecked = chkBebidaAlcoolica.IsChecked = chkProdutoMonofasico.IsChecked = chkPesavel.IsChecked = false;
            chkControlarEstoque.IsChecked = true;
            dgTamanhos.ItemsSource = dgPrecos.ItemsSource = cboTamanhoFichaTecnica.ItemsSource = dgFichaTecnica.ItemsSource = null;
            imgImagem.Source = null;
            Mercadoria = new Mercadoria();
            chkFavorita.IsChecked = chkBloquearEmissaoNFCe.IsChecked = chkComercializavelDelivery.IsChecked = chkExibirCardapio.IsChecked = chkConsiderarComplementoMerc.IsChecked = false;

            VerificarExclusaoLiberacao();
        }

        /// <summary>
        /// One price row with no size is created per price table, so a new record shows every table
        /// in the price grid before its first save.
        /// </summary>
        private void NovoRegistro()
        {
            LimparCampos();

            List<Mercadoria> lstMercadoria = new List<Mercadoria>();
            foreach (TabelaPrecoMin tabela in TabelasPrecoDAO.ListarMin())
                lstMercadoria.Add(new Mercadoria { TabelaPreco = tabela });
            dgPrecos.ItemsSource = lstMercadoria;

            txtNomeMercadoria.Focus();
        }

        /// <summary>
        /// Enables both buttons and removes the excluded badge first, then disables saving without
        /// change permission and deleting without delete permission or for an unsaved record.
        /// </summary>
        private void VerificarPermissoesUsuario()
        {
            btnGravar.IsEnabled = btnExcluir.IsEnabled = true;
            if (leftCommands.Items.Contains(btnRegistroExcluido))
                leftCommands.Items.Remove(btnRegistroExcluido);
            if (!Permissao.isAlterar) btnGravar.IsEnabled = false;
            if (!Permissao.isExcluir || Mercadoria.CodigoMercadoria.Equals(0)) btnExcluir.IsEnabled = false;
        }

        /// <summary>
        /// Replaces the passed Mercadoria with a full copy read from the database and copies it
        /// into the controls.
        /// </summary>
        private void ExibirRegistro()
        {
            Mercadoria = MercadoriasDAO.Recuperar(Mercadoria.CodigoMercadoria.ToString());
            Title = $"Mercadoria #{Mercadoria.CodigoMercadoria}";

            txtCodigoMercadoria.Text = Mercadoria.CodigoMercadoria.ToString();
            txtNomeMercadoria.Text = Mercadoria.NomeMercadoria;
            chkAlterarPrecoManualmente.IsChecked = Mercadoria.isAlterarPrecoManualmente;
            chkControlarEstoque.IsChecked = Mercadoria.isControlarEstoque;
            txtCodigoPesquisa.Text = Mercadoria.CodigoPesquisa;
            cboCategoria.Text = Mercadoria.Categoria.NomeCategoria;
            txtRegistroCategoria.Text = Mercadoria.Categoria.CodigoCategoria.ToString();
            txtDescricao.Text = Mercadoria.DescricaoMercadoria;
            txtCodigoBarras.Text = Mercadoria.CodigoBarra;
            cboOrigemMercadoria.SelectedIndex = Mercadoria.OrigemMercadoria;
            // The type combo is matched by the number before the first '-' in each item's text,
            // passed through Auxiliar.IsInt and compared with Mercadoria.TipoMercadoria.
            cboTipoMercadoria.SelectedIndex = cboTipoMercadoria.Items.Cast<ComboBoxItem>().ToList().FindIndex(t => Auxiliar.IsInt(t.Content.ToString().Split('-')[0]).Equals(Mercadoria.TipoMercadoria));
            txtNCM.Text = Mercadoria.NCM;
            txtCEST.Text = Mercadoria.CEST;
            cboUnidadeMercadoria.Text = cboUnidade.Text = Mercadoria.Unidade.NomeUnidade;
            txtRegistroUnidade.Text = Mercadoria.Unidade.CodigoUnidade;
            cboGrupoFiscal.Text = Mercadoria.GrupoFiscal.NomeGrupoFiscal;
            txtRegistroGrupoFiscal.Text = Mercadoria.GrupoFiscal.CodigoGrupoFiscal.ToString();
            cboCFOPEntrada.Text = Mercadoria.CFOPEntrada.NomeCFOP;
            txtRegistroCFOPEntrada.Text = Mercadoria.CFOPEntrada.CodigoCFOP.ToString();
            chkInsumo.IsChecked = Mercadoria.isInsumo;
            chkBloquearEmissaoNFCe.IsChecked = Mercadoria.isBloquearEmissaoNFCe;
            chkBebidaAlcoolica.IsChecked = Mercadoria.isBebidaAlcoolica;
            chkProdutoMonofasico.IsChecked = Mercadoria.isMonofasico;
            chkPesavel.IsChecked = Mercadoria.IsPesavel;
            chkFavorita.IsChecked = Mercadoria.Favorita;
            chkComercializavelDelivery.IsChecked = Mercadoria.ComercializavelDelivery;
            chkExibirCardapio.IsChecked = Mercadoria.ExibirCardapio;
            chkConsiderarComplementoMerc.IsChecked = Mercadoria.ConsiderarComplementosMerc;

            // The image is read separately and kept as Base64 in both the entity and StrImagem, so
            // an unchanged image is not converted again on save. When present it is decoded into a
            // BitmapImage through a memory stream for the preview.
            string imagem = MercadoriasDAO.RecuperarImagem(Mercadoria.CodigoMercadoria);
            Mercadoria.ImagemMercadoria = imagem;
            StrImagem = Mercadoria.ImagemMercadoria;

            if (!string.IsNullOrWhiteSpace(Mercadoria.ImagemMercadoria))
            {
                byte[] bytes = Convert.FromBase64String(Mercadoria.ImagemMercadoria);
                var image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = new MemoryStream(bytes);
                image.EndInit();
                imgImagem.BeginInit();
                imgImagem.Source = image;
                imgImagem.EndInit();
            }

            // Sizes must be listed before ToggleOptions, since it decides from the sizes grid
            // count whether the delivery and menu checkboxes are shown.
            ListarTamanhos();
            ListarPrecos();
            ListarFichaTecnica();
            ToggleOptions();

            VerificarExclusaoLiberacao();
        }

        /// <summary>
        /// Works as a toggle: btnExcluir.Tag decides the action, inactivating when it equals
        /// Parametros.ACAO_INATIVAR and reactivating otherwise, while VerificarExclusaoLiberacao
        /// switches the button's style between the two states.
        /// </summary>
        private void ExcluirRegistro()
        {
            if (Mercadoria.CodigoMercadoria == 0 || !btnExcluir.IsEnabled)
                return;

            string acao = btnExcluir.Tag.ToString() ?? string.Empty;

            if (!Auxiliar.ExibirMensagem($"Confirma " + acao.ToLower() + " o registro?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao))
                return;

            if (acao == Parametros.ACAO_INATIVAR)
                MercadoriasDAO.Excluir(Mercadoria);
            else
                MercadoriasDAO.Liberar(Mercadoria);

            VerificarExclusaoLiberacao();

            if (Auxiliar.IsAbertoWindow<MercadoriasWindow>())
                Functions.Functions.ObterWindow<MercadoriasWindow>().ListarRegistros();
        }

        /// <summary>
        /// With isExibirMensagem false this runs as a silent save for actions that need a stored
        /// code; callers detect failure by the code still being 0. Nothing is saved while the save
        /// button is disabled.
        /// </summary>
        private void GravarRegistro(bool isExibirMensagem = true)
        {
            if (!btnGravar.IsEnabled)
                return;

            // A new record with a category takes that category's defaults: origin and type always,
            // and group, unit, NCM and CEST only when their fields are still empty. The defaults
            // fill both the entity and the controls, which are read back below.
            if (Mercadoria.CodigoMercadoria.Equals(0) && Auxiliar.IsInt(txtRegistroCategoria.Text) > 0)
            {
                Categoria configFiscal = CategoriasDAO.Recuperar(Auxiliar.IsInt(txtRegistroCategoria.Text));
                cboOrigemMercadoria.SelectedIndex = Mercadoria.OrigemMercadoria = configFiscal.OrigemMercadoria;
                cboTipoMercadoria.SelectedIndex = cboTipoMercadoria.Items.Cast<ComboBoxItem>().ToList().FindIndex(t => Auxiliar.IsInt(t.Content.ToString().Split('-')[0]).Equals(configFiscal.TipoMercadoria));
                Mercadoria.TipoMercadoria = Auxiliar.IsInt(cboTipoMercadoria.Text.Split('-')[0]);
                if (configFiscal.GrupoFiscal.CodigoGrupoFiscal > 0)
                {
                    if (Auxiliar.IsInt(txtRegistroGrupoFiscal.Text).Equals(0))
                    {
                        Mercadoria.GrupoFiscal.CodigoGrupoFiscal = configFiscal.GrupoFiscal.CodigoGrupoFiscal;
                        cboGrupoFiscal.Text = configFiscal.GrupoFiscal.NomeGrupoFiscal;
                        txtRegistroGrupoFiscal.Text = configFiscal.GrupoFiscal.CodigoGrupoFiscal.ToString();
                    }
                }
                if (!configFiscal.Unidade.CodigoUnidade.Equals(string.Empty) && (txtRegistroUnidade.Text.Trim().Equals(string.Empty) || txtRegistroUnidade.Text.Equals("0")))
                {
                    Mercadoria.Unidade.CodigoUnidade = configFiscal.Unidade.CodigoUnidade;
                    cboUnidade.Text = configFiscal.Unidade.NomeUnidade;
                    txtRegistroUnidade.Text = configFiscal.Unidade.CodigoUnidade;
                }
                if (!configFiscal.NCM.Equals(string.Empty) && txtNCM.Text.Trim().Equals(string.Empty))
                    Mercadoria.NCM = txtNCM.Text = configFiscal.NCM;
                if (!configFiscal.CEST.Equals(string.Empty) && txtCEST.Text.Trim().Equals(string.Empty))
                    Mercadoria.CEST = txtCEST.Text = configFiscal.CEST;
            }

            // Validation runs after the category defaults, so fields filled from the category
            // count as filled.
            if (!ValidarCampos())
                return;
            btnGravar.Focus();
            // A barcode already used by another merchandise blocks the save and names that
            // merchandise's code; a match with this record's own code is accepted.
            if (!txtCodigoBarras.Text.Trim().Equals(string.Empty))
            {
                int mercadoria = Repository.Connection.VerificarExistenciaRegistro(MercadoriasDAO.NomeTabela, "CodigoMercadoria", new Dictionary<string, object> { { "CodigoBarra", txtCodigoBarras.Text } }, false);
                if (!mercadoria.Equals(0) && !mercadoria.Equals(Mercadoria.CodigoMercadoria))
                {
                    Auxiliar.ExibirMensagem($"Já existe uma mercadoria cadastrada com este código de barras. O código da mercadoria é: {mercadoria}", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                    return;
                }
            }

            Mercadoria.NomeMercadoria = txtNomeMercadoria.Text;
            Mercadoria.isControlarEstoque = Auxiliar.IsBool(chkControlarEstoque.IsChecked.ToString());
            Mercadoria.isAlterarPrecoManualmente = Auxiliar.IsBool(chkAlterarPrecoManualmente.IsChecked.ToString());
            Mercadoria.CodigoPesquisa = txtCodigoPesquisa.Text;
            Mercadoria.Categoria.CodigoCategoria = Auxiliar.IsInt(txtRegistroCategoria.Text);
            Mercadoria.DescricaoMercadoria = txtDescricao.Text;
            Mercadoria.CodigoBarra = txtCodigoBarras.Text;
            Mercadoria.OrigemMercadoria = cboOrigemMercadoria.SelectedIndex;
            Mercadoria.TipoMercadoria = Auxiliar.IsInt(cboTipoMercadoria.Text.Split('-')[0]);
            Mercadoria.NCM = txtNCM.Text;
            Mercadoria.CEST = txtCEST.Text;
            // The unit code comes from whichever unit combo is in use for the current fiscal
            // setting.
            Mercadoria.Unidade.CodigoUnidade = Parametros.Configuracao.isPodeUtilizarFiscal ? txtRegistroUnidade.Text : txtRegistroUnidadeMercadoria.Text;
            Mercadoria.GrupoFiscal.CodigoGrupoFiscal = Auxiliar.IsInt(txtRegistroGrupoFiscal.Text);
            Mercadoria.CFOPEntrada.CodigoCFOP = Auxiliar.IsInt(txtRegistroCFOPEntrada.Text);
            Mercadoria.isInsumo = Auxiliar.IsBool(chkInsumo.IsChecked.ToString());
            Mercadoria.isBloquearEmissaoNFCe = Auxiliar.IsBool(chkBloquearEmissaoNFCe.IsChecked.ToString());
            Mercadoria.isBebidaAlcoolica = Auxiliar.IsBool(chkBebidaAlcoolica.IsChecked.ToString());
            Mercadoria.isMonofasico = Auxiliar.IsBool(chkProdutoMonofasico.IsChecked.ToString());
            Mercadoria.IsPesavel = Auxiliar.IsBool(chkPesavel.IsChecked.ToString());
            Mercadoria.Favorita = chkFavorita.IsChecked ?? false;
            Mercadoria.ComercializavelDelivery = chkComercializavelDelivery.IsChecked ?? false;
            Mercadoria.ExibirCardapio = chkExibirCardapio.IsChecked ?? false;
            Mercadoria.ConsiderarComplementosMerc = chkConsiderarComplementoMerc.IsChecked ?? false;

            // The image is encoded only when StrImagem differs from the stored value. A readable
            // path is loaded and saved to Base64 in its original format; a path that no longer
            // exists yields an empty string. StrImagem then holds the same text as the entity, so
            // the next save sees no change.
            if (StrImagem != Mercadoria.ImagemMercadoria)
            {
                string img = string.Empty;
                if (!StrImagem.Trim().Equals(string.Empty))
                {
                    if (File.Exists(StrImagem))
                    {
                        using (System.Drawing.Image image = System.Drawing.Image.FromFile(StrImagem))
                        {
                            using (MemoryStream memoryStream = new MemoryStream())
                            {
                                image.Save(memoryStream, image.RawFormat);
                                img = Convert.ToBase64String(memoryStream.ToArray());
                            }
                        }
                    }
                    Mercadoria.ImagemMercadoria = StrImagem = img;
                }
            }

            // A new record gets its code from RecuperarAutoIncrement right after the insert; the
            // title and code box switch to it and the rest of this block treats the record as new.
            if (MercadoriasDAO.Gravar(Mercadoria))
            {
                bool isNovoRegistro = false;
                if (Mercadoria.CodigoMercadoria.Equals(0))
                {
                    Mercadoria.CodigoMercadoria = Repository.Connection.RecuperarAutoIncrement();
                    txtCodigoMercadoria.Text = Mercadoria.CodigoMercadoria.ToString();
                    Title = $"Mercadoria #{Mercadoria.CodigoMercadoria}";
                    isNovoRegistro = true;
                }

                // Sizes come from the active rows of the sizes grid; for a new record with a
                // category, that category's sizes are added as well.
                List<Mercadoria.Tamanho> listaTamanhosAtivos = dgTamanhos.Items.Cast<Mercadoria.Tamanho>().ToList().Where(t => !t.IsExcluido).ToList();

                if (Mercadoria.Categoria.CodigoCategoria != 0 && isNovoRegistro)
                {
                    var listaTamanhosCategoria = CategoriasDAO.ListarTamanhosPorCategoria(new Categoria { CodigoCategoria = Mercadoria.Categoria.CodigoCategoria });
                    listaTamanhosAtivos.AddRange(listaTamanhosCategoria);
                }

                if (listaTamanhosAtivos.Count > 0)
                {
                    // For each price table, a new record first gets one price row per size. Then
                    // TamanhoPadrao is reset to a blank size before ExcluirMercadoria, so the call
                    // is made for the entry without a size and TamanhoPadrao is not left on the
                    // last size.
                    foreach (TabelaPrecoMin tabela in TabelasPrecoDAO.ListarMin())
                    {
                        TabelaPreco infoTabelaPreco = new TabelaPreco { CodigoTabelaPreco = tabela.CodigoTabelaPreco };
                        if (isNovoRegistro)
                        {
                            foreach (var tamanho in listaTamanhosAtivos)
                            {
                                Mercadoria.TamanhoPadrao = tamanho;
                                TabelasPrecoDAO.GravarMercadoria(infoTabelaPreco, Mercadoria, true);
                            }
                        }
                        Mercadoria.TamanhoPadrao = new Mercadoria.Tamanho();
                        TabelasPrecoDAO.ExcluirMercadoria(infoTabelaPreco, Mercadoria);
                    }
                    // Every size gets a zero stock row and its size row; a size carrying an
                    // exclusion timestamp is written and then excluded again.
                    foreach (var tamanho in listaTamanhosAtivos)
                    {
                        MercadoriasDAO.GravarEstoque(new MercadoriaEstoque { RegistroMercadoria = Mercadoria.CodigoMercadoria, RegistroTamanho = tamanho.CodigoTamanho, Estoque = 0 });
                        MercadoriasDAO.GravarMercadoriaTamanho(Mercadoria, tamanho, true);
                        if (tamanho.DataHoraExclusao != DateTime.MinValue)
                        {
                            MercadoriasDAO.ExcluirMercadoriaTamanho(Mercadoria, tamanho);
                        }
                    }
                }

                // A zero stock row with an empty size is written on every successful save, with or
                // without sizes.
                MercadoriasDAO.GravarEstoque(new MercadoriaEstoque { RegistroMercadoria = Mercadoria.CodigoMercadoria, RegistroTamanho = "", Estoque = 0 });
                List<Mercadoria> itensPadrao = dgPrecos.Items.Cast<Mercadoria>().ToList();
                // When sizes exist only sized price rows from the grid are saved, so the blank
                // rows NovoRegistro made per table are dropped; without sizes every grid row is
                // saved under the merchandise code.
                if (listaTamanhosAtivos.Count > 0)
                    itensPadrao = itensPadrao.Where(p => !p.TamanhoPadrao.CodigoTamanho.Equals(string.Empty)).ToList();
                foreach (Mercadoria preco in itensPadrao)
                {
                    preco.CodigoMercadoria = Mercadoria.CodigoMercadoria;
                    TabelaPreco infoTabelaPreco = new TabelaPreco { CodigoTabelaPreco = preco.TabelaPreco.CodigoTabelaPreco };
                    TabelasPrecoDAO.GravarMercadoria(infoTabelaPreco, preco, true);
                }

                ListarTamanhos();
                // Prices are reloaded only for a new record with sizes, to show the per-size rows
                // created above.
                if (isNovoRegistro && listaTamanhosAtivos.Count > 0)
                    ListarPrecos();

                // Each input row shown in the technical sheet is written again under the
                // merchandise code.
                foreach (Mercadoria item in dgFichaTecnica.Items.Cast<Mercadoria>().ToList())
                    MercadoriasDAO.GravarMercadoriaInsumo(Mercadoria.CodigoMercadoria, item);

                if (Auxiliar.IsAbertoWindow<MercadoriasWindow>())
                    Functions.Functions.ObterWindow<MercadoriasWindow>().ListarRegistros();

                VerificarExclusaoLiberacao();

                if (isExibirMensagem)
                    Auxiliar.ExibirMensagem("Registro gravado com sucesso.", Title, MessageBoxTipo.OK, MessageBoxImagem.Informacao, 2);
            }
        }

        /// <summary>
        /// A DataHoraExclusao equal to DateTime.MinValue means the record is active: fields are
        /// unlocked and saving follows the change permission. Otherwise fields are locked, saving
        /// is off and a badge tooltip names the user and time of exclusion.
        /// </summary>
        private void VerificarExclusaoLiberacao()

        {
            VerificarPermissoesUsuario();
            if (Mercadoria.DataHoraExclusao.Equals(DateTime.MinValue))
            {
                AlterarBloqueioCampos(true);
                if (leftCommands.Items.Contains(btnRegistroExcluido))
                    leftCommands.Items.Remove(btnRegistroExcluido);
                btnExcluir.Style = (Style)FindResource("BotaoExcluir");
                if (Permissao.isAlterar)
                    btnGravar.IsEnabled = true;
            }
            else
            {
                AlterarBloqueioCampos(false);
                btnGravar.IsEnabled = false;
                if (!leftCommands.Items.Contains(btnRegistroExcluido))
                    leftCommands.Items.Add(btnRegistroExcluido);
                btnRegistroExcluido.ToolTip = "REGISTRO EXCLUÍDO POR " + Mercadoria.UsuarioExclusao.NomeUsuario + " EM " + Mercadoria.DataHoraExclusao.ToString();
                btnExcluir.Style = (Style)FindResource("BotaoLiberar");
            }
        }

        /// <summary>
        /// Locks or unlocks the editable controls together; size controls are handled only outside
        /// PDV mode. The size combos are then recomputed by VerificarInsumoFiscal and
        /// VerificarEstoque, which enable them from the sizes grid count.
        /// </summary>
        private void AlterarBloqueioCampos(bool isLiberado)
        {
            btnPesquisarNCMCESTUnidade.IsEnabled = btnAlterarEstoque.IsEnabled = isLiberado;
            txtNomeMercadoria.IsEnabled = chkControlarEstoque.IsEnabled = chkAlterarPrecoManualmente.IsEnabled = cboCategoria.IsEnabled = txtCodigoPesquisa.IsEnabled = dgPrecos.IsEnabled = txtDescricao.IsEnabled = btnSelecionarImagem.IsEnabled = btnRemoverImagem.IsEnabled = isLiberado;
            chkExibirCardapio.IsEnabled = chkComercializavelDelivery.IsEnabled = chkConsiderarComplementoMerc.IsEnabled = chkPesavel.IsEnabled = chkFavorita.IsEnabled = cboOrigemMercadoria.IsEnabled = cboTipoMercadoria.IsEnabled = txtNCM.IsEnabled = txtCEST.IsEnabled = cboUnidade.IsEnabled = cboGrupoFiscal.IsEnabled = chkInsumo.IsEnabled = btnAdicionarInsumo.IsEnabled = cboTamanhoFichaTecnica.IsEnabled = txtCodigoBarras.IsEnabled = cboTamanhoEstoque.IsEnabled = dgEstoque.IsEnabled = chkBebidaAlcoolica.IsEnabled = chkProdutoMonofasico.IsEnabled = chkBloquearEmissaoNFCe.IsEnabled = txtEstoqueDesejado.IsEnabled = isLiberado;
            if (!Parametros.Configuracao.isUtilizarPDV) btnCriarTamanho.IsEnabled = dgTamanhos.IsEnabled = isLiberado;
            VerificarInsumoFiscal();
            VerificarEstoque();
        }

        /// <summary>
        /// Sizes are read ordered by Indice and shared by the stock size combo, the technical sheet
        /// size combo and the sizes grid, so every size change must go through here to keep them in
        /// step.
        /// </summary>
        private void ListarTamanhos()
        {
            var tamanhos = MercadoriasDAO.ListarTamanhosPorMercadoria(Mercadoria.CodigoMercadoria, 0).OrderBy(t => t.Indice).ToList();
            cboTamanhoEstoque.ItemsSource = cboTamanhoFichaTecnica.ItemsSource = dgTamanhos.ItemsSource = tamanhos;
            VerificarInsumoFiscal();
            VerificarEstoque();
        }

        /// <summary>
        /// The sheet is grouped by size only when at least one row has a size; otherwise the plain
        /// list is shown.
        /// </summary>
        private void ListarFichaTecnica()
        {
            var ficha = MercadoriasDAO.ListarFichaTecnicaPorMercadoria(Mercadoria.CodigoMercadoria, "");
            if (ficha.Where(p => !p.TamanhoPadrao.CodigoTamanho.Equals(string.Empty)).ToList().Count > 0)
            {
                var collectionRegistro = new ListCollectionView(ficha);
                collectionRegistro.GroupDescriptions.Add(new PropertyGroupDescription("TamanhoPadrao.CodigoTamanho"));
                dgFichaTecnica.ItemsSource = collectionRegistro;
            }
            else
                dgFichaTecnica.ItemsSource = ficha;
        }

        /// <summary>
        /// Prices follow the same rule: grouped by size when any row has a size, shown plainly
        /// otherwise.
        /// </summary>
        private void ListarPrecos()
        {
            var precos = MercadoriasDAO.ListarPrecosPorMercadoria(Mercadoria.CodigoMercadoria, false);
            if (precos.Where(p => !p.TamanhoPadrao.CodigoTamanho.Equals(string.Empty)).ToList().Count > 0)
            {
                var collectionRegistro = new ListCollectionView(precos);
                collectionRegistro.GroupDescriptions.Add(new PropertyGroupDescription("TamanhoPadrao.CodigoTamanho"));
                dgPrecos.ItemsSource = collectionRegistro;
            }
            else
                dgPrecos.ItemsSource = precos;
        }

        /// <summary>
        /// Missing fields are gathered into one message. The name is always required; in fiscal
        /// mode without the NFC-e block, NCM and unit are required, and the fiscal group is
        /// required only when a category is set.
        /// </summary>
        private bool ValidarCampos()
        {
            string textoValidacao = string.Empty;
            bool isValidado = true;

            if (txtNomeMercadoria.Text.Trim().Equals(string.Empty))
                textoValidacao += "\n• Nome da Mercadoria";

            if (Parametros.Configuracao.isPodeUtilizarFiscal)
            {
                if (!Auxiliar.IsBool(chkBloquearEmissaoNFCe.IsChecked.ToString()))
                {
                    if (Auxiliar.IsInt(txtRegistroGrupoFiscal.Text).Equals(0) && Auxiliar.IsInt(txtRegistroCategoria.Text) > 0)
                        textoValidacao += "\n• Grupo Fiscal";
                    if (txtNCM.Text.Trim().Equals(string.Empty))
                        textoValidacao += "\n• NCM";
                    if (txtRegistroUnidade.Text.Trim().Equals(string.Empty))
                        textoValidacao += "\n• Unidade";
                }
            }

            if (!textoValidacao.Equals(string.Empty))
            {
                Auxiliar.ExibirMensagem($"Os campos obrigátórios abaixo não foram preenchidos:{textoValidacao}", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                isValidado = false;
            }

            return isValidado;
        }

        /// <summary>
        /// Lays out the technical sheet and fiscal tab. The tab is added back first because an
        /// earlier call may have removed it. The fiscal group is hidden without fiscal use or when
        /// NFC-e is blocked.
        /// </summary>
        private void VerificarInsumoFiscal()
        {
            if (!tabControl.Items.Contains(tabFichaTecnicaFiscal))
                tabControl.Items.Add(tabFichaTecnicaFiscal);

            if (!Parametros.Configuracao.isPodeUtilizarFiscal || Auxiliar.IsBool(chkBloquearEmissaoNFCe.IsChecked.ToString()))
            {
                gpbFiscal.Visibility = Visibility.Hidden;
                tabFichaTecnicaFiscal.Header = "Ficha Técnica";
            }
            else
                gpbFiscal.Visibility = Visibility.Visible;

            // For an input merchandise the technical sheet is hidden: the tab is removed entirely
            // if fiscal is hidden too, otherwise it becomes a Fiscal tab with the fiscal group at
            // the top. For other merchandise the sheet is shown and, with fiscal visible, shares
            // the tab above the fiscal group.
            if (Auxiliar.IsBool(chkInsumo.IsChecked.ToString()))
            {
                if (!gpbFiscal.Visibility.Equals(Visibility.Visible))
                {
                    if (tabControl.Items.Contains(tabFichaTecnicaFiscal))
                        tabControl.Items.Remove(tabFichaTecnicaFiscal);
                }
                else
                {
                    gpbFichaTecnica.Visibility = Visibility.Hidden;
                    tabFichaTecnicaFiscal.Header = "Fiscal";
                    Canvas.SetTop(gpbFiscal, 10);
                }
            }
            else
            {
                gpbFichaTecnica.Visibility = Visibility.Visible;
                gpbFichaTecnica.Height = 505;
                if (gpbFiscal.Visibility.Equals(Visibility.Visible))
                {
                    tabFichaTecnicaFiscal.Header = "Ficha Técnica e Fiscal";
                    gpbFiscal.Height = 206;
                    Canvas.SetTop(gpbFiscal, 309);
                    gpbFichaTecnica.Height = 294;
                }
            }

            // The sheet's size picker is enabled and set to the first size only when sizes exist
            // and the merchandise is not an input.
            if (dgTamanhos.Items.Count > 0 && !Auxiliar.IsBool(chkInsumo.IsChecked.ToString()))
            {
                cboTamanhoFichaTecnica.IsEnabled = true;
                cboTamanhoFichaTecnica.SelectedIndex = 0;
            }
            else
                cboTamanhoFichaTecnica.IsEnabled = false;
        }

        /// <summary>
        /// Selecting the first size raises cboTamanhoEstoque_SelectionChanged, which loads that
        /// size's stock and projected values.
        /// </summary>
        private void VerificarEstoque()
        {
            if (dgTamanhos.Items.Count > 0)
            {
                cboTamanhoEstoque.IsEnabled = true;
                cboTamanhoEstoque.SelectedIndex = 0;
            }
            else
                cboTamanhoEstoque.IsEnabled = false;
        }

        /// <summary>
        /// Projected values use the default price table for the selected stock size, or for no size
        /// when none is selected. With stock 4, price 15 and cost 10, cost over stock is 40, sale
        /// over stock 60 and projected profit 4 × (15 − 10) = 20.
        /// </summary>
        private void CalcularLucroPrevisto()
        {
            try
            {
                Mercadoria info = new Mercadoria();
                if (cboTamanhoEstoque.SelectedValue is not Mercadoria.Tamanho tamanho)
                    info = TabelasPrecoDAO.RecuperarMercadoria(Parametros.Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco, Mercadoria.CodigoMercadoria, string.Empty);
                else
                    info = TabelasPrecoDAO.RecuperarMercadoria(Parametros.Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco, Mercadoria.CodigoMercadoria, tamanho.CodigoTamanho);

                decimal estoque = Auxiliar.IsDecimal(txtEstoqueAtual.Text);
                lblPrecoCustoSobreEstoque.Content = (info.PrecoCusto * estoque).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                lblPrecoVendaSobreEstoque.Content = (info.Preco * estoque).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                lblLucroPrevisto.Content = (estoque * (info.Preco - info.PrecoCusto)).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
        }

        /// <summary>
        /// Queries only while the movement grid is empty unless forced; without sizes the record is
        /// reloaded to show its total stock, which replaces the Mercadoria field. Movements are
        /// grouped by size when any movement has one, and a forced refresh also refreshes an open
        /// merchandise list window.
        /// </summary>
        public void ListarEstoque(bool isListarForcado = false)
        {
            if (dgEstoque.Items.Count.Equals(0) | isListarForcado)
            {
                if (cboTamanhoEstoque.Items.Count.Equals(0))
                {
                    Mercadoria = MercadoriasDAO.Recuperar(Mercadoria.CodigoMercadoria.ToString());
                    txtEstoqueAtual.Text = Mercadoria.Estoque.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                }
                var lstEstoque = MercadoriasDAO.ListarMovimentacoesEstoquePorMercadoria(Mercadoria.CodigoMercadoria);
                if (lstEstoque.Where(p => !p.RegistroTamanho.Equals(string.Empty)).ToList().Count > 0)
                {
                    var collectionRegistro = new ListCollectionView(lstEstoque);
                    collectionRegistro.GroupDescriptions.Add(new PropertyGroupDescription("RegistroTamanho"));
                    dgEstoque.ItemsSource = collectionRegistro;
                }
                else
                    dgEstoque.ItemsSource = lstEstoque;
            }
            CalcularLucroPrevisto();
            if (Auxiliar.IsAbertoWindow<MercadoriasWindow>() && isListarForcado)
                Functions.Functions.ObterWindow<MercadoriasWindow>().ListarRegistros();
        }

        /// <summary>
        /// Shows the complements and observations tab according to the flag of the current
        /// Mercadoria object.
        /// </summary>
        public void ToggleCompsObs()
        {
            if (Mercadoria.ConsiderarComplementosMerc)
            {
                tbCompsObs.Visibility = Visibility.Visible;
            }
            else
            {
                tbCompsObs.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Runs only for a stored record. The listed size is the default size of Mercadoria, or
        /// else the first size not marked as excluded; without any size the size combo is disabled,
        /// otherwise it is filled with this merchandise's size rows and shows that size.
        /// </summary>
        public void CarregarCompsObs()
        {
            if (Mercadoria?.CodigoMercadoria > 0)
            {
                Tamanho = Mercadoria?.TamanhoPadrao?.CodigoTamanho ?? string.Empty;
                if (string.IsNullOrEmpty(Tamanho))
                    Tamanho = MercadoriasDAO.ListarTamanhosPorMercadoria(Mercadoria.CodigoMercadoria).FirstOrDefault(t => !t.IsExcluido)?.CodigoTamanho ?? string.Empty;

                if (string.IsNullOrEmpty(Tamanho))
                {
                    cboTamanhos.IsEnabled = false;
                    cboTamanhos.Cursor = Cursors.No;
                }
                else
                {
                    cboTamanhos.IsEnabled = true;
                    cboTamanhos.ItemsSource = MercadoriasDAO.ListarMercadoriasTamanhos().Where(m => m.CodigoMercadoria == Mercadoria.CodigoMercadoria).ToList();
                    cboTamanhos.Cursor = Cursors.Arrow;
                    cboTamanhos.Text = Tamanho;
                }
                CarregarListaComplementos();
                dgObservacoes.ItemsSource = MercadoriasDAO.ListarObservacoesPorMercadoria(Mercadoria.CodigoMercadoria, Tamanho);
            }
        }

        /// <summary>
        /// The complements grid lists every complement for the current size, and the types grid
        /// lists each distinct type and code pair; the anonymous type gives Distinct value equality
        /// over both fields.
        /// </summary>
        private void CarregarListaComplementos()
        {
            var complementos = MercadoriasDAO.ListarComplementosPorMercadoria(Mercadoria.CodigoMercadoria, Tamanho);
            dgComplementos.ItemsSource = complementos;

            var tipos = complementos.Select(c => new { c.Tipo, c.CodigoTipo }).Distinct().Select(a => new MercadoriaComps
            {
                Tipo = a.Tipo,
                CodigoTipo = a.CodigoTipo
            }).ToList();

            dgTiposComplementos.ItemsSource = tipos;
        }

        /// <summary>
        /// Without fiscal use the fiscal controls and a stock grid column are hidden and the
        /// separate merchandise unit combo is shown; with fiscal use the fiscal group and CFOP
        /// lists are loaded and that combo is hidden.
        /// </summary>
        public void ToggleFichaTecnica()
        {
            if (!Parametros.Configuracao.isPodeUtilizarFiscal)
            {
                tabFichaTecnicaFiscal.Header = "Ficha Técnica";
                chkProdutoMonofasico.Visibility = gpbFiscal.Visibility = lblProdutoMonofasico.Visibility = lblBloquearEmissaoNFCe.Visibility = chkBloquearEmissaoNFCe.Visibility = Visibility.Hidden;
                gpbFichaTecnica.Height = 505;
                dgEstoque.Columns[2].Visibility = Visibility.Hidden;
                cboUnidadeMercadoria.Visibility = lblUnidadeMercadoria.Visibility = txtRegistroUnidadeMercadoria.Visibility = Visibility.Visible;
            }
            else
            {
                cboGrupoFiscal.ItemsSource = GruposFiscaisDAO.ListarMin();
                cboCFOPEntrada.ItemsSource = CFOPsDAO.Listar();
                cboUnidadeMercadoria.Visibility = lblUnidadeMercadoria.Visibility = txtRegistroUnidadeMercadoria.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The delivery and menu checkboxes are hidden while the merchandise has sizes and shown
        /// when it has none.
        /// </summary>
        private void ToggleOptions()
        {
            if (dgTamanhos.Items.Count > 0)
            {
                chkComercializavelDelivery.Visibility = chkExibirCardapio.Visibility = lblComercializavelDelivery.Visibility = lblExibirCardapio.Visibility = Visibility.Hidden;
            }
            else
            {
                chkComercializavelDelivery.Visibility = chkExibirCardapio.Visibility = lblComercializavelDelivery.Visibility = lblExibirCardapio.Visibility = Visibility.Visible;
            }
        }
    }
}
