/*
 * Provides a WPF window for editing one address of an entity. It reloads the record from the
 * database, fills the state, city and neighborhood combos, and writes the changes back. What
 * saving and deleting touch depends on which other window is open. With the delivery window open,
 * the address list in that window's grid is edited in memory and the delivery-fee fields are
 * shown. With the entity window open, a typed neighborhood not in the list is stored first, and
 * that window's address list is reloaded afterward. The selected city's code is kept in
 * txtRegistroCidade, and validation and saving read it there.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Enums;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using Advanced.View.Vendas;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

 

namespace Advanced.View.Cadastros
{
    using static global::Advanced.Domain.Entities.Parametros;

    /// <summary>
    /// Lógica interna para EnderecoWindow.xaml
    /// </summary>
    public partial class EnderecoWindow : MetroWindow
    {
        #region Propriedades      

        /// <summary>
        /// Stays false until the state combo's first SelectionChanged has run. That first change
        /// only sets the flag, and every later change reloads the city list.
        /// </summary>
        private bool isModified { get; set; }
        private bool isNewAddress { get; set; }
        private decimal TaxaEntregaInicial { get; set; }
        private PermissaoMenu Permissao { get; set; } = new PermissaoMenu();
        private Entidade Entidade { get; set; } = new Entidade();
        /// <summary>
        /// Replaced by the repository copy in the constructor and by a fresh object in
        /// LimparCampos, so a save after "new" writes a different record.
        /// </summary>
        private Endereco Endereco { get; set; } = new Endereco();
        /// <summary>
        /// Names of the Estados enum. They serve both as the state combo's items and as the set a
        /// stored state must match in ExibirRegistro.
        /// </summary>
        private IEnumerable<string> UFs { get; set; } = new List<string>();
        /// <summary>
        /// Neighborhoods currently in cboBairro. acbLogradouro_LostFocus searches this list by
        /// name, so it must be refreshed whenever the combo's source changes.
        /// </summary>
        private List<Bairro> Bairros { get; set; } = new List<Bairro>();
        #endregion

 
        /// <summary>
        /// Only the code of the passed address is used; the record itself is read again through
        /// EnderecosDAO.Recuperar. The entity reference is kept, so the code and principal address
        /// written on save land on the caller's object.
        /// </summary>
        public EnderecoWindow(PermissaoMenu permissao, Entidade entidade, Endereco endereco)
        {
            InitializeComponent();

            this.Permissao = permissao;
            this.Entidade = entidade;
            this.Endereco = Repository.Cadastros.EnderecosDAO.Recuperar(endereco.CodigoEndereco);

            UFs = Enum.GetNames(typeof(Estados));
            cboEstado.ItemsSource = UFs;

        }

        /// <summary>
        /// Escape closes, F2 starts a new record, F3 saves and F4 deletes. Save and delete check
        /// their buttons' IsEnabled themselves, so the shortcuts obey the same permissions as the
        /// buttons.
        /// </summary>
        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                this.Close();
                return;
            }

            if (e.Key.Equals(Key.F2))
            {
                NovoRegistro();
                return;
            }

            if (e.Key.Equals(Key.F3))
            {
                GravarRegistro();
                return;
            }

            if (e.Key.Equals(Key.F4))
            {
                ExcluirRegistro();
                return;
            }
        }

        /// <summary>
        /// Permissions and fee-field visibility are applied before the record is shown. A positive
        /// address code displays the stored record, and anything else starts a blank one.
        /// </summary>
        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            VerificarPermissoesUsuario();
            ToggleTaxaEntrega();

            acbLogradouro.ItemsSource = Repository.Cadastros.EnderecosDAO.ListarLogradouros();

            if (this.Endereco.CodigoEndereco > 0)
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
            this.Close();
        }

        private void cboCidade_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Reset to "0" first so that a cleared selection leaves no stale code; ValidarCampos
            // treats code 0 as a missing city.
            txtRegistroCidade.Text = "0";

            var cidade = cboCidade.SelectedValue as Cidade;

            if (cidade is null)
            {
                return;
            }

            txtRegistroCidade.Text = cidade.CodigoCidade.ToString();
        }

        private void btnNovo_Click(object sender, RoutedEventArgs e)
        {
            NovoRegistro();
        }

        /// <summary>
        /// Lets the user type a city code. If the text converts through IsInt to a nonzero value,
        /// the city with that code is selected, and FindIndex gives -1 when none matches. Whenever
        /// nothing ends up selected, both the text and the stored code are cleared.
        /// </summary>
        private void cboCidade_LostFocus(object sender, RoutedEventArgs e)
        {
            int CodigoCidade = cboCidade.Text.IsInt();

            if (!CodigoCidade.Equals(0))
            {
                var lstCidades = cboCidade.Items.Cast<Cidade>().ToList();
                cboCidade.SelectedIndex = lstCidades.FindIndex(i => i.CodigoCidade.Equals(CodigoCidade));
            }

            if (cboCidade.SelectedIndex.Equals(-1))
            {
                cboCidade.Text = txtRegistroCidade.Text = string.Empty;
            }
        }

        /// <summary>
        /// Does nothing on a blank postal code. Otherwise it strips hyphens, so "12345-678" becomes
        /// "12345678", and reads the XML answer of URL_CEP + "/" + code + "/xml/" into a DataSet.
        /// </summary>
        private void btnPesquisarCEP_Click(object sender, RoutedEventArgs e)
        {
            if (txtCEP.Text.Trim().Equals(string.Empty))
            {
                return;
            }

            // Remover o hífen da cadeia de caracteres (string)
            txtCEP.Text = txtCEP.Text.Replace("-", "").Trim();

            try
            {
                // The wait cursor is restored in the finally block, also when the lookup throws;
                // errors are reported through RecuperarErro.
                Cursor = Cursors.Wait;

                // Leitura do XML por meio da internet para ser transformado em DataSet
                DataSet ds = new DataSet();
                ds.ReadXml(Parametros.URL_CEP.TrimEnd('/') + "/" + this.txtCEP.Text + "/xml/");

                // Validar o retorno dos dados
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    // Only the first row is used. Street, city and neighborhood are set as text
                    // (single quotes removed from the city), while the state is selected as an
                    // item from the "uf" column. txtRegistroCidade changes only through the city
                    // selection handlers.
                    acbLogradouro.Text = ds.Tables[0].Rows[0]["logradouro"].ToString().Trim();
                    cboCidade.Text = ds.Tables[0].Rows[0]["localidade"].ToString().Replace("'", string.Empty).Trim();
                    cboBairro.Text = ds.Tables[0].Rows[0]["bairro"].ToString().Trim();

                    // Selecionar a UF correspondente do CEP informado
                    cboEstado.SelectedItem = ds.Tables[0].Rows[0]["uf"].ToString();
                }
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Reloads the cities of the selected state when the state combo loses focus. If the stored
        /// city code is not among them, for example after switching to another state, the city text
        /// and code are cleared.
        /// </summary>
        private void cboEstado_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                var estado = cboEstado.SelectedItem?.ToString();

                if (string.IsNullOrEmpty(estado))
                {
                    return;
                }

                var cidades = CidadesDAO.Listar(estado);
                cboCidade.ItemsSource = cidades;

                if (cboCidade.Items.Cast<Cidade>().ToList().FirstOrDefault(x => x.CodigoCidade == txtRegistroCidade.Text.IsInt()) is null)
                {
                    cboCidade.Text = txtRegistroCidade.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
            }
        }

        private void cboEstado_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The cast assumes the state combo holds strings, which UFs guarantees.
            if (isModified && !string.IsNullOrEmpty((string)cboEstado.SelectedItem))
            {
                var cidades = CidadesDAO.Listar(cboEstado.SelectedItem.ToString());
                cboCidade.ItemsSource = cidades;
            }

            isModified = true;
        }

        /// <summary>
        /// Shows the selected neighborhood's delivery fee in the current culture's currency format.
        /// When no Bairro object is selected, as with typed text, the fee reads "0,00".
        /// </summary>
        private void cboBairro_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var bairro = cboBairro.SelectedItem as Bairro;

            if (bairro is null)
            {
                txtTaxaEntrega.Text = "0,00";
                return;
            }

            txtTaxaEntrega.Text = bairro.ValorTaxaEntregaDelivery.ToString("C2");
        }

        /// <summary>
        /// Both buttons are re-enabled and then disabled as needed. Save needs change permission,
        /// and delete also needs a nonzero CodigoVerificacao, so a record not yet saved cannot be
        /// deleted. This runs again after saving and clearing.
        /// </summary>
        private void VerificarPermissoesUsuario()
        {
            btnGravar.IsEnabled = btnExcluir.IsEnabled = true;

            if (!Permissao.isAlterar)
            {
                btnGravar.IsEnabled = false;
            }

            if (!Permissao.isExcluir || this.Endereco.CodigoVerificacao.Equals(0))
            {
                btnExcluir.IsEnabled = false;
            }
        }

        /// <summary>
        /// Text fields are filled first. Then all neighborhoods are loaded and the one whose name
        /// equals the stored neighborhood is selected.
        /// </summary>
        private void ExibirRegistro()
        {
            ToggleTaxaEntrega();

            Title = $"Endereço #{Endereco.CodigoEndereco}";

            txtCodigoEndereco.Text = Endereco.CodigoEndereco.ToString();
            acbLogradouro.Text = Endereco.NomeEndereco;
            cboBairro.Text = Endereco.Bairro;
            txtComplemento.Text = Endereco.Complemento;
            txtNumero.Text = Endereco.Numero;
            txtCEP.Text = Endereco.CEP;
            chkCobrarTaxa.IsChecked = Endereco.CobrarTaxaEntrega;

            Bairros = BairrosDAO.Listar();
            cboBairro.ItemsSource = Bairros;
            cboBairro.SelectedItem = Bairros.FirstOrDefault(b => b.NomeBairro == Endereco.Bairro);

            // Uses the stored state only if it is one of the enum names, otherwise it keeps
            // whatever the combo already shows. Selecting the city by code fires
            // cboCidade_SelectionChanged, which fills txtRegistroCidade.
            var UF = UFs.FirstOrDefault(x => x.Equals(Endereco.Cidade.Estado)) ?? cboEstado.SelectedItem?.ToString();

            if (!string.IsNullOrWhiteSpace(UF))
            {
                var cidades = CidadesDAO.Listar(UF);

                cboEstado.SelectedItem = UF;
                cboCidade.ItemsSource = cidades;

                var cidade = cidades.FirstOrDefault(x => x.CodigoCidade.Equals(Endereco.Cidade.CodigoCidade));

                if (cidade is not null)
                {
                    cboCidade.SelectedItem = cidade;
                }
            }
            
            // The fee is shown only when the delivery window is open, since the fee fields are
            // hidden otherwise.
            if (Auxiliar.IsAbertoWindow<DeliveryWindow>())
            {
                var bairro = cboBairro.SelectedItem as Bairro;

                if (bairro is not null)
                {
                    txtTaxaEntrega.Text = bairro.ValorTaxaEntregaDelivery.ToString("C2");
                }
                
            }
        }

        private void GravarRegistro(bool isExibirMensagem = true)
        {
            // Checking the button here keeps F3 from saving without change permission.
            if (!btnGravar.IsEnabled)
            {
                return;
            }

            if (!ValidarCampos())
            {
                return;
            }

            // Stays empty unless the delivery window is open, where it becomes a copy of that
            // window's grid items.
            List<Endereco> lstEndereco = new List<Endereco>();

            if (Auxiliar.IsAbertoWindow<DeliveryWindow>())
            {
                lstEndereco = Application.Current.Windows.OfType<DeliveryWindow>().FirstOrDefault()?.dgEnderecos.Items.Cast<Endereco>().ToList();
            }
            else if (Auxiliar.IsAbertoWindow<EntidadeWindow>())
            {
                // A neighborhood typed but not picked from the list is stored as a new Bairro. It
                // takes the current city code and the typed fee, and it is saved before the
                // address.
                if (!string.IsNullOrEmpty(cboBairro.Text) && cboBairro.SelectedItem is not Bairro)
                {
                    var bairro = new Bairro
                    {
                       NomeBairro = cboBairro.Text,
                       Cidade = Repository.Cadastros.CidadesDAO.Recuperar(txtRegistroCidade.Text.IsInt()),
                       ValorTaxaEntregaDelivery = txtTaxaEntrega.Text.IsDecimal()
                    };

                    Repository.Cadastros.BairrosDAO.Gravar(bairro, false);
                }
            }

            Endereco.NomeEndereco = acbLogradouro.Text.ToUpper();
            Endereco.Bairro = cboBairro.Text;
            Endereco.Complemento = txtComplemento.Text;
            Endereco.Numero = txtNumero.Text;
            Endereco.CEP = txtCEP.Text;
            Endereco.Cidade.CodigoCidade = txtRegistroCidade.Text.IsInt();
            Endereco.Entidade.CodigoEntidade = Entidade.CodigoEntidade;
            Endereco.CobrarTaxaEntrega = chkCobrarTaxa.IsChecked.GetValueOrDefault();

            // Gives a new address a verification code one above the highest in the list, so codes
            // 1 and 3 lead to 4. With an empty list, which is always the case outside the delivery
            // window, the code is 1.
            if (Endereco.CodigoVerificacao.Equals(0))
            {
                int code = 1;

                if (lstEndereco.Count > 0) {  code = lstEndereco.Max(e => e.CodigoVerificacao) + 1; }

                Endereco.CodigoVerificacao = code;
            }

            // An entity without a code is not written to the database. The address only goes into
            // the delivery grid's list, and the window closes with DialogResult true.
            if (Entidade.CodigoEntidade.Equals(0))
            {
                if (Auxiliar.IsAbertoWindow<DeliveryWindow>())
                {
                    // An entry with the same verification code is replaced in place. Otherwise the
                    // new address becomes the only principal one and is appended.
                    var endereco = lstEndereco.FirstOrDefault(e => e.CodigoVerificacao.Equals(Endereco.CodigoVerificacao));

                    if (endereco is not null)
                    {
                        lstEndereco[lstEndereco.IndexOf(endereco)] = Endereco;
                    }
                    else
                    {
                        lstEndereco.ForEach(e => e.isPrincipal = false);
                        Endereco.isPrincipal = true;
                        lstEndereco.Add(Endereco);
                    }

                    if (lstEndereco.Count > 0)
                    {
                        Application.Current.Windows.OfType<DeliveryWindow>().FirstOrDefault().dgEnderecos.ItemsSource = lstEndereco;
                        Application.Current.Windows.OfType<DeliveryWindow>().FirstOrDefault().dgEnderecos.Items.Refresh();
                        Application.Current.Windows.OfType<DeliveryWindow>().FirstOrDefault().txtCelular.Focus();
                    }
                    else
                    {
                        new Exception("Algo deu errado! Não Foi possível salvar endereço.").RecuperarErro(true);
                    }
                }

                this.DialogResult = true;
                this.Close();

                return;
            }
            else
            {
                // For a saved entity the delivery grid is updated the same way and the window is
                // closed. Execution still continues below, so the address is also written to the
                // database.
                if (Auxiliar.IsAbertoWindow<DeliveryWindow>())
                {
                    var endereco = lstEndereco.FirstOrDefault(e => e.CodigoVerificacao.Equals(Endereco.CodigoVerificacao));

                    if (endereco is not null)
                    {
                        lstEndereco[lstEndereco.IndexOf(endereco)] = Endereco;
                    }
                    else
                    {
                        lstEndereco.ForEach(e => e.isPrincipal = false);
                        Endereco.isPrincipal = true;
                        lstEndereco.Add(Endereco);
                    }

                    if (lstEndereco.Count > 0)
                    {
                        Application.Current.Windows.OfType<DeliveryWindow>().FirstOrDefault().dgEnderecos.ItemsSource = lstEndereco;
                        Application.Current.Windows.OfType<DeliveryWindow>().FirstOrDefault().dgEnderecos.Items.Refresh();
                        Application.Current.Windows.OfType<DeliveryWindow>().FirstOrDefault().txtCelular.Focus();
                    }

                    this.DialogResult = true;
                    this.Close();
                }

                // The first address added to an entity whose address grid is empty is made
                // principal.
                if (Auxiliar.IsAbertoWindow<EntidadeWindow>())
                {
                    if (Application.Current.Windows.OfType<EntidadeWindow>().FirstOrDefault().dgEnderecos.Items.Count.Equals(0))
                    {
                        Endereco.isPrincipal = true;
                    }
                }

                // For a new record the generated key is read through RecuperarAutoIncrement right
                // after the insert. It is then shown, set as the entity's address and, if
                // principal, registered as the entity's principal address.
                if (EnderecosDAO.Gravar(Endereco))
                {
                    if (Endereco.CodigoEndereco.Equals(0))
                    {
                        this.Endereco.CodigoEndereco = Repository.Connection.RecuperarAutoIncrement();
                        txtCodigoEndereco.Text = Endereco.CodigoEndereco.ToString();

                        Title = $"Endereço #{Endereco.CodigoEndereco}";

                        Entidade.Endereco = Endereco;

                        if (Endereco.isPrincipal)
                        {
                            EntidadesDAO.DefinirEnderecoPrincipalEntidade(Entidade);
                        }
                    }

                    // Reloads the entity window's address list so it includes what was just saved.
                    if (Auxiliar.IsAbertoWindow<EntidadeWindow>())
                    {
                        Application.Current.Windows.OfType<EntidadeWindow>().FirstOrDefault().ListarEnderecos();
                    }

                    // Runs again so that delete becomes available now that the address has a
                    // verification code.
                    VerificarPermissoesUsuario();

                    if (isExibirMensagem)
                    {
                        Auxiliar.ExibirMensagem("Registro gravado com sucesso.", Title, MessageBoxTipo.OK, MessageBoxImagem.Sucesso, 2);
                    }
                }
            }
        }

        /// <summary>
        /// The button check keeps F4 from bypassing permissions. The database row is removed only
        /// after the user confirms.
        /// </summary>
        private void ExcluirRegistro()
        {
            if (!btnExcluir.IsEnabled)
            {
                return;
            }

            if (!Auxiliar.ExibirMensagem("Confirma excluir o registro?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao))
            {
                return;
            }

            EnderecosDAO.Excluir(Endereco);

            if (Auxiliar.IsAbertoWindow<DeliveryWindow>())
            {
                var lstEndereco = Application.Current.Windows.OfType<DeliveryWindow>().FirstOrDefault()?.dgEnderecos.Items.Cast<Endereco>().ToList() ?? new List<Endereco>();

                // In the delivery grid, entries with the deleted record's code are dropped. A
                // single remaining address becomes principal, and if several remain without a
                // principal the first one is made principal. The delivery window's opacity is then
                // set back to 1.
                lstEndereco = lstEndereco.Where(e => !e.CodigoEndereco.Equals(Endereco.CodigoEndereco)).ToList();

                if (lstEndereco.Count == 1)
                {
                    lstEndereco.ForEach(e => e.isPrincipal = true);
                }

                if (!lstEndereco.Any(e => e.isPrincipal) && lstEndereco.Count > 1)
                {
                    lstEndereco[0].isPrincipal = true;
                }

                Application.Current.Windows.OfType<DeliveryWindow>().FirstOrDefault().dgEnderecos.ItemsSource = lstEndereco;
                Application.Current.Windows.OfType<DeliveryWindow>().FirstOrDefault().dgEnderecos.Items.Refresh();
                Application.Current.Windows.OfType<DeliveryWindow>().FirstOrDefault().Opacity = 1;

                this.Close();

                return;
            }

            // Without the delivery window, the entity window reloads its address list so the
            // deleted record disappears.
            if (Auxiliar.IsAbertoWindow<EntidadeWindow>())
            {
                Application.Current.Windows.OfType<EntidadeWindow>().FirstOrDefault().ListarEnderecos();
            }

            this.Close();
        }

        /// <summary>
        /// Starts from the neighborhood message and appends one bullet line per missing field, all
        /// shown in one message. Empty neighborhood and number give "Selecione um Bairro da
        /// lista\n• Número". The city check reads the stored code, not the combo text.
        /// </summary>
        private bool ValidarCampos()
        {
            string validacao;

            validarTelaDelivery(out validacao);

            if (string.IsNullOrWhiteSpace(cboEstado.SelectedItem?.ToString()))
            {
                validacao += "\n• Estado";
            }

            if (txtRegistroCidade.Text.IsInt().Equals(0))
            {
                validacao += "\n• Cidade";
            }

            if (acbLogradouro.Text.Trim().Equals(string.Empty))
            {
                validacao += "\n• Endereço";
            }

            if (txtNumero.Text.Trim().Equals(string.Empty))
            {
                validacao += "\n• Número";
            }

            if (!validacao.Equals(string.Empty))
            {
                Auxiliar.ExibirMensagem($"Os campos obrigátórios abaixo não foram preenchidos:{validacao}", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
            }

            return string.IsNullOrWhiteSpace(validacao);
        }

        /// <summary>
        /// Runs on every save, whichever window is open. It sets validacao to empty, or to the
        /// neighborhood message when no neighborhood text is present.
        /// </summary>
        private void validarTelaDelivery(out string validacao)
        {
            validacao= string.Empty;
            if (cboBairro.Text.Trim().Equals(string.Empty))
                validacao = "Selecione um Bairro da lista";
        }

        #region Gerenciamento da tela

        /// <summary>
        /// Clears the text fields and presets the location.
        /// </summary>
        private void LimparCampos()
        {
            Title = "Novo Endereço";

            txtCodigoEndereco.Text = acbLogradouro.Text = txtCEP.Text = cboBairro.Text = txtNumero.Text = txtComplemento.Text = string.Empty;

            // With a default city configured, the default state, city and code are preset and fee
            // charging is checked. With the delivery window open, only enabled neighborhoods are
            // listed. Without a default city, the first state and its cities are used, and the
            // neighborhood list is left as it was.
            if (Configuracao.CidadePadrao.CodigoCidade > 0)
            {
                if (Auxiliar.IsAbertoWindow<DeliveryWindow>())
                {
                    Bairros = BairrosDAO.Listar().Where(b => b.isHabilitado).ToList();
                    txtTaxaEntrega.Text = "0,00";
                }
                else
                {
                    Bairros = BairrosDAO.Listar();
                }

                cboBairro.ItemsSource = Bairros;

                // Selecting the state here can fire cboEstado_SelectionChanged. The city source is
                // then set explicitly anyway, so the result does not depend on isModified.
                cboEstado.SelectedItem = Configuracao.CidadePadrao.Estado;

                var cidades = CidadesDAO.Listar(Configuracao.CidadePadrao.Estado);

                cboCidade.ItemsSource = cidades;
                cboCidade.Text = Configuracao.CidadePadrao.NomeCidade;
                txtRegistroCidade.Text = Configuracao.CidadePadrao.CodigoCidade.ToString();
                chkCobrarTaxa.IsChecked = true;
            }
            else
            {
                cboEstado.SelectedIndex = 0;
                cboCidade.ItemsSource = CidadesDAO.Listar(UFs.First());
            }

            // A fresh object means the next save goes through the new-record path. Permissions are
            // then reapplied against it.
            Endereco = new Endereco();

            VerificarPermissoesUsuario();
        }

        private void NovoRegistro()
        {
            LimparCampos();
            acbLogradouro.Focus();
        }

        /// <summary>
        /// Fee fields are visible only while the delivery window is open. The complement box is
        /// narrowed from 675 to 444 to leave them room.
        /// </summary>
        private void ToggleTaxaEntrega()
        {
            if (Auxiliar.IsAbertoWindow<DeliveryWindow>())
            {
                txtComplemento.Width = 444;
                lblTaxaEntrega.Visibility = Visibility.Visible;
                txtTaxaEntrega.Visibility = Visibility.Visible;
                chkCobrarTaxa.Visibility = Visibility.Visible;
                lblCobrarTaxa.Visibility = Visibility.Visible;
            }
            else
            {
                txtComplemento.Width = 675;
                lblTaxaEntrega.Visibility = Visibility.Collapsed;
                txtTaxaEntrega.Visibility = Visibility.Collapsed;
                chkCobrarTaxa.Visibility = Visibility.Collapsed;
                lblCobrarTaxa.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Street suggestions are Endereco items. Picking one selects the neighborhood with the
        /// same name from Bairros. Free text instead moves focus to the neighborhood combo.
        /// </summary>
        private void acbLogradouro_LostFocus(object sender, RoutedEventArgs e)
        {
            var logradouroSelecionado = acbLogradouro.SelectedItem;

            if (logradouroSelecionado is not Endereco logradouro)
            {
                this.cboBairro.Focus();
                return;
            }

            cboBairro.SelectedItem = Bairros.FirstOrDefault(b => b.NomeBairro == logradouro.Bairro);

        }

        /// <summary>
        /// The fee box can be edited only while fee charging is checked.
        /// </summary>
        private void chkCobrarTaxa_Checked(object sender, RoutedEventArgs e)
        {
            this.txtTaxaEntrega.IsEnabled = true;
          
        }

        private void chkCobrarTaxa_Unchecked(object sender, RoutedEventArgs e)
        {
            this.txtTaxaEntrega.IsEnabled = false;
        }
        #endregion
    }
}
