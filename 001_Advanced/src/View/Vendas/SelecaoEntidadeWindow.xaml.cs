/*
 * Shows a WPF dialog where the user picks, creates or updates the customer for a sale, then hands
 * the result back through the public Entidade property. The constructor loads the customer list
 * and city list. On Loaded, the form is pre-filled from the order's CPF/CNPJ and may open the CNPJ
 * lookup. When the customer box loses focus, ExibirCliente loads the chosen record and its main
 * address into the form. SelecionarCliente validates the form, saves the customer and address
 * through the DAOs, and sets DialogResult to true; DesselecionarCliente also returns true, but
 * with a blank Entidade. The Pedido, Entidade and Endereco properties are the state these steps
 * share.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using MahApps.Metro.Controls;

namespace Advanced.View.Vendas
{
    using static global::Advanced.Domain.Entities.Parametros;
    /// <summary>
    /// Interação lógica para SelecaoEntidadeWindow.xaml
    /// </summary>
    public partial class SelecaoEntidadeWindow : MetroWindow
    {
        #region Propriedades
        /// <summary>
        /// Defaults to an empty order, so Loaded and ExibirCliente can read CPFCNPJCliente even
        /// when the constructor got null.
        /// </summary>
        private Pedido Pedido { get; set; } = new Pedido();
        /// <summary>
        /// The caller reads this after the dialog closes. ExibirCliente, SelecionarCliente and
        /// DesselecionarCliente each replace it.
        /// </summary>
        public Entidade Entidade { get; set; } = new Entidade();
        /// <summary>
        /// Holds the main address that ExibirCliente loaded, so SelecionarCliente saves changes
        /// onto that same address record. It is reset only when the customer code is 0.
        /// </summary>
        private Endereco Endereco { get; set; } = new Endereco();
        #endregion
        #region Construtores
        /// <summary>
        /// A null order keeps the default empty Pedido.
        /// </summary>
        public SelecaoEntidadeWindow(Pedido pedido = null)
        {
            this.InitializeComponent();

            // Loaded later casts these items to EntidadeMin to find a customer by code, so this
            // list must hold that type.
            this.acbEntidade.ItemsSource = EntidadesDAO.ListarMin(0);
            this.cboCidade.ItemsSource = CidadesDAO.Listar();

            if (pedido != null)
                this.Pedido = pedido;
        }
        #endregion

        #region Eventos
        /// <summary>
        /// Shortcuts: Esc closes, F2 clears, F3 confirms, F6 opens the CNPJ lookup, F7 returns no
        /// customer.
        /// </summary>
        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
            else if (e.Key == Key.F2)
                this.LimparCampos();
            else if (e.Key == Key.F3)
                this.SelecionarCliente();
            else if (e.Key == Key.F6)
                this.PesquisarCNPJ();
            else if (e.Key == Key.F7)
                this.DesselecionarCliente();
        }
        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!Configuracao.isUtilizarNFCe)
                this.lblDicaNFCe.Visibility = System.Windows.Visibility.Hidden;

            // A code of 0 means no default city is configured, so the city fields are left empty.
            if (Configuracao.CidadePadrao.CodigoCidade != 0)
            {
                this.cboCidade.Text = Configuracao.CidadePadrao.NomeCidade;
                this.txtRegistroCidade.Text = Configuracao.CidadePadrao.CodigoCidade.ToString();
            }

            // An order that already carries a CPF/CNPJ locks that field. ExibirCliente then keeps
            // it, and PesquisarCNPJ passes the lock on to the lookup window.
            if (!string.IsNullOrWhiteSpace(this.Pedido.CPFCNPJCliente))
            {
                this.txtCPFCNPJ.Text = this.Pedido.CPFCNPJCliente;
                this.txtCPFCNPJ.IsEnabled = false;

                // 11 and 14 are the digit counts of a CPF and a CNPJ. Only then is the customer
                // table searched on the CpfCnpj column.
                if (this.Pedido.CPFCNPJCliente.Length == 14 || this.Pedido.CPFCNPJCliente.Length == 11)
                {
                    var codEntidade = Connection.VerificarExistenciaRegistro(EntidadesDAO.NomeTabela, "CodigoEntidade", new Dictionary<string, object>() { { "CpfCnpj", this.Pedido.CPFCNPJCliente } });
                    // The code found in the database is matched against the list loaded in the
                    // constructor. A record missing from that list gives null.
                    var entidade = acbEntidade.ItemsSource.Cast<EntidadeMin>().ToList().FirstOrDefault(i => i.CodigoEntidade == codEntidade);

                    // A known customer is selected and the CNPJ lookup opens. Otherwise only the
                    // order's customer name is typed into the box.
                    if (entidade != null)
                    {
                        this.acbEntidade.SelectedItem = entidade;
                        this.PesquisarCNPJ();
                    }
                    else if (!string.IsNullOrWhiteSpace(this.Pedido.NomeCliente))
                        this.acbEntidade.Text = this.Pedido.NomeCliente;
                }
            }

            this.acbEntidade.Focus();
            this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }
        /// <summary>
        /// Resets the city to the default, then works out the customer code: first the selected
        /// item, then a number typed into the box, otherwise "0". For example, typing 25 with
        /// nothing selected puts 25 in txtRegistroEntidade, and ExibirCliente loads record 25.
        /// </summary>
        private void acbEntidade_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Configuracao.CidadePadrao.CodigoCidade != 0)
            {
                this.cboCidade.Text = Configuracao.CidadePadrao.NomeCidade;
                this.txtRegistroCidade.Text = Configuracao.CidadePadrao.CodigoCidade.ToString();
            }

            // Cleared first so that no code from an earlier selection survives.
            this.txtRegistroEntidade.Text = string.Empty;

            if (this.acbEntidade.SelectedItem != null)
            {
                this.txtRegistroEntidade.Text = (this.acbEntidade.SelectedItem as EntidadeMin).CodigoEntidade.ToString();
                this.ExibirCliente();
            }
            else if (Auxiliar.IsInt(this.acbEntidade.Text) > 0)
            {
                this.txtRegistroEntidade.Text = this.acbEntidade.Text;
                this.ExibirCliente();
            }
            else
                this.txtRegistroEntidade.Text = "0";
        }
        private void btnLimpar_Click(object sender, RoutedEventArgs e)
        {
            this.LimparCampos();
        }
        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void btnGravar_Click(object sender, RoutedEventArgs e)
        {
            this.SelecionarCliente();
        }
        private void cboCidade_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Set to "0" first, so clearing the selection leaves the city code at zero.
            this.txtRegistroCidade.Text = "0";

            var cidade = this.cboCidade.SelectedValue as Cidade;

            if (cidade == null) return;

            this.txtRegistroCidade.Text = cidade.CodigoCidade.ToString();
        }
        private void cboCidade_LostFocus(object sender, RoutedEventArgs e)
        {
            // A number typed into the city box is treated as a city code. Typing 42 selects the
            // city whose CodigoCidade is 42; FindIndex returns -1 when no city matches, which
            // clears the selection.
            int codigo = Auxiliar.IsInt(this.cboCidade.Text);

            if (codigo != 0)
            {
                var cidades = this.cboCidade.Items.Cast<Cidade>().ToList();
                this.cboCidade.SelectedIndex = cidades.FindIndex(i => i.CodigoCidade == codigo);
            }

            // With nothing selected, the city code is emptied, which the company check in
            // SelecionarCliente rejects.
            if (this.cboCidade.SelectedIndex == -1)
                this.txtRegistroCidade.Text = String.Empty;
        }
        private void btnPesquisarCEP_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is sent for an empty CEP.
            if (string.IsNullOrWhiteSpace(this.txtCEP.Text))
                return;

            // Hyphens are stripped, so "01001-000" is sent as "01001000".
            this.txtCEP.Text = this.txtCEP.Text.Replace("-", "").Trim();

            try
            {
                DataSet dados = new DataSet();

                // DTD processing is ignored and no resolver is set, so the reply cannot pull in
                // outside documents.
                var configuracoesXml = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (var leitor = XmlReader.Create(Parametros.URL_CEP_REPUBLICA_VIRTUAL + "?cep=" + this.txtCEP.Text + "&formato=xml", configuracoesXml))
                    dados.ReadXml(leitor);

                // ReadXml fills the DataSet from the reply. The first row of the first table
                // carries the result code and the address fields.
                if (dados != null && dados.Tables[0].Rows.Count > 0)
                {
                    // "1" fills street, city and district; "2" fills the city only. Any other code
                    // clears all three.
                    switch (dados.Tables[0].Rows[0]["resultado"].ToString())
                    {
                        case "1":
                            {
                                this.txtNomeEndereco.Text = dados.Tables[0].Rows[0]["logradouro"].ToString().Trim();
                                // Apostrophes are removed from the city name before it is written
                                // into the city box.
                                this.cboCidade.Text = dados.Tables[0].Rows[0]["cidade"].ToString().Replace("'", string.Empty).Trim();
                                this.txtBairro.Text = dados.Tables[0].Rows[0]["bairro"].ToString().Trim();
                                break;
                            }
                        case "2":
                            {
                                this.cboCidade.Text = dados.Tables[0].Rows[0]["cidade"].ToString().Replace("'", string.Empty).Trim();
                                break;
                            }
                        default:
                            {
                                this.txtNomeEndereco.Text = string.Empty;
                                this.cboCidade.Text = string.Empty;
                                this.txtBairro.Text = string.Empty;
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                // Network or parsing failures, and a reply with no table, end up here instead of
                // escaping the click handler.
                Auxiliar.RecuperarErro(ex);
            }
        }
        private void btnPesquisarCNPJ_Click(object sender, RoutedEventArgs e)
        {
            this.PesquisarCNPJ();
        }
        private void btnDesselecionarCliente_Click(object sender, RoutedEventArgs e)
        {
            this.DesselecionarCliente();
        }
        #endregion

        #region Metódos
        /// <summary>
        /// With the code emptied, ExibirCliente clears every detail field. It fills them again only
        /// if its lookup returns a positive code.
        /// </summary>
        private void LimparCampos()
        {
            this.acbEntidade.Text = this.txtRegistroEntidade.Text = string.Empty;
            this.ExibirCliente();
        }
        private void SelecionarCliente()
        {
            #region Validações
            // At least a name or a CPF/CNPJ is required.
            if (string.IsNullOrWhiteSpace(this.acbEntidade.Text) && string.IsNullOrWhiteSpace(this.txtCPFCNPJ.Text))
            {
                this.acbEntidade.Focus();
                Auxiliar.ExibirMensagem("É necessário informar o nome do cliente ou CPF/CNPJ.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }

            string cpfCnpj = this.txtCPFCNPJ.Text.Trim();

            // After trimming, a filled value must have exactly 11 (CPF) or 14 (CNPJ) characters.
            if (!string.IsNullOrEmpty(cpfCnpj) && cpfCnpj.Length != 11 && cpfCnpj.Length != 14)
            {
                Auxiliar.ExibirMensagem("O CPF ou CNPJ está incorreto.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                return;
            }

            //Validar pessoa jurídica.
            if (this.txtCPFCNPJ.Text.Length == 14)
            {
                // A 14-character value is a company, which needs name, legal name, city code,
                // street, district, number and CEP.
                if (string.IsNullOrWhiteSpace(this.acbEntidade.Text) || string.IsNullOrWhiteSpace(this.txtRazaoSocial.Text) ||
                    Auxiliar.IsInt(this.txtRegistroCidade.Text) == 0 || string.IsNullOrWhiteSpace(this.txtNomeEndereco.Text) ||
                    string.IsNullOrWhiteSpace(this.txtBairro.Text) || string.IsNullOrWhiteSpace(this.txtNumero.Text) ||
                    string.IsNullOrWhiteSpace(this.txtCEP.Text))
                {
                    this.txtRazaoSocial.Focus();
                    Auxiliar.ExibirMensagem("O nome do cliente, razão social, cidade, endereço, bairro, número e CEP são obrigatórios para " +
                                            "pessoa jurídica. Verifique se todos esses campos foram preenchidos corretamente.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                    return;
                }
            }
            #endregion

            //Inserir/Atualizar cliente. 
            this.Entidade = new Entidade()
            {
                CodigoEntidade = Auxiliar.IsInt(this.txtRegistroEntidade.Text),
                NomeEntidade = this.acbEntidade.Text,
                RazaoSocial = this.txtRazaoSocial.Text,
                CpfCnpj = this.txtCPFCNPJ.Text,
                Telefone = this.txtTelefone.Text,
                Celular = this.txtCelular.Text,
                Email = this.txtEmail.Text,
                TipoEntidade = Entidade.Tipo.Cliente
            };
            // For a new customer the address object is replaced, so the address of a customer
            // shown earlier is not reused.
            if (this.Entidade.CodigoEntidade == 0)
                this.Endereco = new Endereco();
            // The customer is saved only when it has a name. For an insert, the new key comes from
            // RecuperarAutoIncrement right after the write.
            if (!string.IsNullOrWhiteSpace(this.acbEntidade.Text) && EntidadesDAO.Gravar(this.Entidade, true))
            {
                if (this.Entidade.CodigoEntidade == 0) this.Entidade.CodigoEntidade = Connection.RecuperarAutoIncrement();
            }

            // The address is saved only when a street is given, and it is linked to the customer
            // code worked out above.
            if (!string.IsNullOrWhiteSpace(this.txtNomeEndereco.Text))
            {
                this.Endereco.Entidade.CodigoEntidade = this.Entidade.CodigoEntidade;
                this.Endereco.NomeEndereco = this.txtNomeEndereco.Text;
                this.Endereco.Bairro = this.txtBairro.Text;
                this.Endereco.Complemento = this.txtComplemento.Text;
                this.Endereco.Numero = this.txtNumero.Text;
                this.Endereco.CEP = this.txtCEP.Text;
                this.Endereco.Cidade = CidadesDAO.Recuperar(Auxiliar.IsInt(this.txtRegistroCidade.Text));

                if (EnderecosDAO.Gravar(this.Endereco))
                {
                    // A new address gets its generated key, then is set as the customer's main
                    // address.
                    if (this.Endereco.CodigoEndereco == 0) this.Endereco.CodigoEndereco = Connection.RecuperarAutoIncrement();

                    this.Entidade.Endereco = this.Endereco;
                    EntidadesDAO.DefinirEnderecoPrincipalEntidade(this.Entidade);
                }
            }

            // A true result closes the dialog; the caller then reads Entidade.
            this.DialogResult = true;
        }
        private void ExibirCliente()
        {
            // Every detail field is cleared first, so fields the loaded record lacks do not keep
            // old values.
            this.txtTelefone.Text = this.txtCelular.Text = this.txtComplemento.Text = this.txtNomeEndereco.Text = this.txtBairro.Text = this.txtNumero.Text =
                    this.txtComplemento.Text = this.txtCEP.Text = this.txtEmail.Text = this.txtRazaoSocial.Text = string.Empty;

            // A CPF/CNPJ fixed by the order is kept; otherwise it is cleared with the rest.
            if (string.IsNullOrWhiteSpace(this.Pedido.CPFCNPJCliente))
                this.txtCPFCNPJ.Text = string.Empty;

            this.cboCidade.SelectedIndex = -1;

            // Loads the customer by the code in txtRegistroEntidade. The form is filled only when
            // the returned record has a positive code.
            this.Entidade = EntidadesDAO.Recuperar(Auxiliar.IsInt(this.txtRegistroEntidade.Text));

            if (this.Entidade.CodigoEntidade > 0)
            {
                this.acbEntidade.Text = this.Entidade.NomeEntidade;
                this.txtRazaoSocial.Text = this.Entidade.RazaoSocial;
                this.txtTelefone.Text = this.Entidade.Telefone;
                this.txtCelular.Text = this.Entidade.Celular;
                this.txtEmail.Text = this.Entidade.Email;

                // Fills the address fields from the customer's main address, and keeps that
                // address for SelecionarCliente to update.
                this.Endereco = EnderecosDAO.RecuperarPrincipalPorEntidade(this.Entidade.CodigoEntidade);

                this.txtNomeEndereco.Text = this.Endereco.NomeEndereco;
                this.txtBairro.Text = this.Endereco.Bairro;
                this.txtNumero.Text = this.Endereco.Numero;
                this.txtCEP.Text = this.Endereco.CEP;

                this.cboCidade.Text = this.Endereco.Cidade.NomeCidade;
                this.txtRegistroCidade.Text = this.Endereco.Cidade.CodigoCidade.ToString();
                this.txtComplemento.Text = this.Endereco.Complemento;


                if (string.IsNullOrWhiteSpace(this.Pedido.CPFCNPJCliente))
                    this.txtCPFCNPJ.Text = this.Entidade.CpfCnpj;
            }
        }
        private void PesquisarCNPJ()
        {
            // Closes any lookup window already open, so only one exists at a time.
            if (Auxiliar.IsAbertoWindow<PesquisaCNPJWindow>())
                Application.Current.Windows.OfType<PesquisaCNPJWindow>().FirstOrDefault().Close();

            var pesquisa = new PesquisaCNPJWindow();
            string telefone = string.Empty;

            pesquisa.txtCNPJ.Text = this.txtCPFCNPJ.Text;
            // The lookup gets the same CNPJ and the same lock state as this form.
            pesquisa.txtCNPJ.IsEnabled = this.txtCPFCNPJ.IsEnabled;
            //Abre componente para pesquisar/exibir os dados do CNPJ.
            pesquisa.ShowDialog();

            // DialogResult is a nullable bool, so its text is "True", "False" or empty; only a
            // true result fills the form.
            if (Auxiliar.IsBool(pesquisa.DialogResult.ToString()))
            {
                // Name and code are cleared first, so a match on another state leaves no customer
                // selected.
                this.acbEntidade.Text = this.txtRegistroEntidade.Text = string.Empty;

                // A company from a different state than the configured default city is warned
                // about and not filled in.
                if (!string.IsNullOrWhiteSpace(pesquisa.Entidade.Endereco.Cidade.Estado) && pesquisa.Entidade.Endereco.Cidade.Estado != Configuracao.CidadePadrao.Estado)
                {
                    Auxiliar.ExibirMensagem("O estado da empresa do CNPJ obtido é diferente do estado do estabelecimento. A nota fiscal para emissão neste caso é a modelo 55 (NFe - Nota Fiscal Eleterônica)", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, false, MessageBoxTamanho.Normal);
                    return;
                }

                this.acbEntidade.Text = pesquisa.EmpresaInfo.Fantasia;
                this.txtRazaoSocial.Text = pesquisa.EmpresaInfo.Nome;
                this.txtNomeEndereco.Text = pesquisa.EmpresaInfo.Logradouro;
                this.txtNumero.Text = pesquisa.EmpresaInfo.Numero;
                this.txtBairro.Text = pesquisa.EmpresaInfo.Bairro;
                this.txtComplemento.Text = pesquisa.EmpresaInfo.Complemento;
                this.txtCEP.Text = Auxiliar.RemoverPontos(pesquisa.EmpresaInfo.Cep).Trim();

                // The phone number is cut to its first 14 characters before cleanup; a
                // 20-character value keeps only characters 0 to 13.
                if (pesquisa.EmpresaInfo.Telefone.Length > 14)
                    telefone = pesquisa.EmpresaInfo.Telefone.Substring(0, 14);
                else
                    telefone = pesquisa.EmpresaInfo.Telefone;

                this.txtTelefone.Text = Auxiliar.RemoverPontos(telefone).Replace(" ", "").Trim();

                this.txtEmail.Text = pesquisa.EmpresaInfo.Email;
                // The CPF/CNPJ is copied from the lookup only when this form's field is empty.
                if (string.IsNullOrWhiteSpace(this.txtCPFCNPJ.Text))
                    this.txtCPFCNPJ.Text = pesquisa.txtCNPJ.Text;

                var cidades = this.cboCidade.Items.Cast<Cidade>().ToList();
                // Cities are matched by name in lowercase with accents removed, and apostrophes
                // are also stripped from the municipality name. No match gives index -1 and clears
                // the selection.
                this.cboCidade.SelectedIndex = cidades.FindIndex(i => Auxiliar.RemoverAcentos(i.NomeCidade.ToLower()) == Auxiliar.RemoverAcentos(pesquisa.EmpresaInfo.Municipio).Replace("'", string.Empty).ToLower());
            }
        }
        private void DesselecionarCliente()
        {
            // Returns a blank customer with a true result, so the caller gets "no customer"
            // instead of a cancelled dialog.
            this.Entidade = new Entidade();
            this.DialogResult = true;
        }
        #endregion
    }
}
