using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Estoque;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Estoque;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Fiscal;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Advanced.View.Estoque
{
    public partial class EntradaItemWindow
    {
        #region Campos de Classe
        /// <summary>
        /// Menu permissions passed by the caller; isAlterar gates saving and isExcluir gates
        /// deleting, both applied in VerificarPermissoesUsuario and VerificarExclusaoLiberacao.
        /// </summary>
        private PermissaoMenu Permissao { get; set; } = new PermissaoMenu();
        /// <summary>
        /// Parent entry. Its CodigoEntrada is stamped on the item when saving, its Operacao selects
        /// the fiscal defaults, and its NF.Chave decides in ExecutarLostFocus whether tax values
        /// are recalculated or kept as read.
        /// </summary>
        private Entrada Entrada { get; set; } = new Entrada();
        /// <summary>
        /// Item being edited. GravarRegistro fills it from the form, ExibirRegistro reads it, and
        /// LimparCampos replaces it with a fresh instance, so no handler should hold on to an
        /// earlier Item reference.
        /// </summary>
        private Entrada.Item Item { get; set; } = new Entrada.Item();
        /// <summary>
        /// Operation record, loaded only when fiscal mode is on; LimparCampos uses its CFOP as the
        /// default for a new item. In non-fiscal mode it stays the empty instance created here.
        /// </summary>
        private Operacao Operacao { get; set; } = new Operacao();
        #endregion

        #region Construtor
        /// <summary>
        /// Receives the permission set, the parent entry and the item to edit; the Loaded handler
        /// treats an item whose CodigoItem is 0 as new. Only the layout and the lookup lists are
        /// prepared here, and the form is filled later, in MetroWindow_Loaded.
        /// </summary>
        public EntradaItemWindow(PermissaoMenu permissao, Entrada entrada, Entrada.Item item)
        {
            // Creates the XAML controls; every line below touches them, so this call has to come
            // first.
            InitializeComponent();
            Permissao = permissao;
            Entrada = entrada;
            Item = item;
            // The merchandise list is loaded in both modes; cboMercadoria_LostFocus searches these
            // same items when a code is typed.
            cboMercadoria.ItemsSource = MercadoriasDAO.ListarMercadoriasTamanhos();
            // Without fiscal use the window is made smaller and quantity, price and subtotal are
            // moved up into the first rows, because the CFOP and ICMS area is hidden.
            if (!Parametros.Configuracao.isPodeUtilizarFiscal)
            {
                this.Width = 410;
                this.Height = 302;
                cboMercadoria.Width = 247;
                Canvas.SetLeft(txtRegistroMercadoria, 322);
                Canvas.SetTop(lblQuantidade, 57);
                Canvas.SetLeft(lblQuantidade, 0);
                Canvas.SetTop(txtQuantidade, 83);
                Canvas.SetLeft(txtQuantidade, 0);
                Canvas.SetTop(lblPreco, 57);
                Canvas.SetLeft(lblPreco, 86);
                Canvas.SetTop(txtPreco, 83);
                Canvas.SetLeft(txtPreco, 86);
                Canvas.SetTop(lblSubtotal, 57);
                Canvas.SetLeft(lblSubtotal, 163);
                Canvas.SetTop(txtSubtotal, 83);
                Canvas.SetLeft(txtSubtotal, 163);
                txtSubtotal.Width = 209;
                gpbPrincipal.Width = 384;
                gpbPrincipal.Height = 145;
                Canvas.SetLeft(btnFechar, 338);
                lblCFOP.Visibility = cboCFOP.Visibility = gpbICMS.Visibility = Visibility.Hidden;
                // Disables every fiscal input plus discount, surcharge, freight and insurance.
                // AlterarBloqueioCampos touches this group only in fiscal mode, so here the boxes
                // stay disabled for the window's lifetime, and GravarRegistro still copies
                // whatever text they hold.
                cboCFOP.IsEnabled = cboICMSCST.IsEnabled = cboICMSModalidade.IsEnabled = cboCOFINSCST.IsEnabled = cboPISCST.IsEnabled = cboIPICST.IsEnabled = cboICMSSTModalidade.IsEnabled = txtICMSBaseCalculo.IsEnabled = txtICMSBaseValor.IsEnabled = txtICMSAliquota.IsEnabled = txtICMSValor.IsEnabled = txtICMSBaseCalculoReducao.IsEnabled = txtICMSAliquotaCredito.IsEnabled = txtICMSDiferimento.IsEnabled = txtICMSSTBaseCalculo.IsEnabled = txtICMSSTBaseValor.IsEnabled = txtICMSSTAliquota.IsEnabled = txtICMSSTValor.IsEnabled = txtICMSSTBaseCalculoReducao.IsEnabled = txtICMSSTMVA.IsEnabled = txtICMSSTBaseCalculoRetido.IsEnabled = txtPISBaseCalculo.IsEnabled = txtPISBaseValor.IsEnabled = txtPISAliquota.IsEnabled = txtPISValor.IsEnabled = txtCOFINSBaseCalculo.IsEnabled = txtCOFINSBaseValor.IsEnabled = txtCOFINSAliquota.IsEnabled = txtCOFINSValor.IsEnabled = txtIPIBaseCalculo.IsEnabled = txtIPIBaseValor.IsEnabled = txtIPIAliquota.IsEnabled = txtIPIValor.IsEnabled = txtAcrescimo.IsEnabled = txtDesconto.IsEnabled = txtFrete.IsEnabled = txtSeguro.IsEnabled = false;
            }
            else
            {
                // Each CST combo receives only the codes of its own tax type; the matching
                // lost-focus handler later compares typed text with CodigoCST from this list.
                cboICMSCST.ItemsSource = CSTsDAO.Listar(CST.Tipo.ICMS);
                cboPISCST.ItemsSource = CSTsDAO.Listar(CST.Tipo.PIS);
                cboCOFINSCST.ItemsSource = CSTsDAO.Listar(CST.Tipo.COFINS);
                cboIPICST.ItemsSource = CSTsDAO.Listar(CST.Tipo.IPI);
                cboCFOP.ItemsSource = CFOPsDAO.Listar();
                // Loads the entry's operation by its code so that LimparCampos can pre-fill the
                // operation's CFOP for new items.
                Operacao = OperacoesDAO.Recuperar(Entrada.Operacao.CodigoOperacao.ToString());
            }
        }
        #endregion

        #region Eventos de Tela
        /// <summary>
        /// Esc closes, F2 starts a new item, F3 saves and F4 deletes or releases. GravarRegistro
        /// and ExcluirRegistro each check their own button's IsEnabled, so the shortcuts obey the
        /// same permissions and lock state as the buttons.
        /// </summary>
        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Atalhos do usuário.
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
        /// Permissions are applied first so both buttons start in a known state. A non-zero
        /// CodigoItem means an existing item to display, and zero means a blank form.
        /// </summary>
        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            VerificarPermissoesUsuario();
            // Caso esteja visualizando, exibe os dados.
            if (!Item.CodigoItem.Equals(0))
            {
                ExibirRegistro();
            }
            else
            {
                NovoRegistro();
            }
        }
        /// <summary>
        /// Keeps the hidden txtRegistroMercadoria in step with the combo. It is set to 0 first, so
        /// clearing the selection leaves 0 instead of the last code, and then to the selected
        /// CodigoMercadoria. ValidarCampos and GravarRegistro read the code from this box, not from
        /// the combo.
        /// </summary>
        private void cboMercadoria_SelectionChanged(object sender, RoutedEventArgs e)
        {
            txtRegistroMercadoria.Text = "0";
            MercadoriaTamanho mercadoria = cboMercadoria.SelectedValue as MercadoriaTamanho;
            if (mercadoria == null) { return; }
            txtRegistroMercadoria.Text = mercadoria.CodigoMercadoria.ToString();
        }
        /// <summary>
        /// Same pattern as the merchandise combo: txtRegistroCFOP holds 0 with no selection and the
        /// selected CodigoCFOP otherwise, and that box is what GravarRegistro saves.
        /// </summary>
        private void cboCFOP_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txtRegistroCFOP.Text = "0";
            CFOP cfop = cboCFOP.SelectedValue as CFOP;
            if (cfop == null) { return; }
            txtRegistroCFOP.Text = cfop.CodigoCFOP.ToString();
        }
        /// <summary>
        /// Lets the user type a CFOP code instead of picking one. A typed number that
        /// Auxiliar.IsInt reads as non-zero is searched among the loaded CFOPs; List.FindIndex
        /// returns -1 when no code matches, and any -1 selection clears both the combo text and the
        /// hidden code. A listed code therefore selects its entry, and an unlisted one leaves the
        /// field empty.
        /// </summary>
        private void cboCFOP_LostFocus(object sender, RoutedEventArgs e)
        {
            int codigo = Auxiliar.IsInt(cboCFOP.Text);
            // Caso tenha digitado ao invés de selecionar da lista.
            if (!codigo.Equals(0))
            {
                List<CFOP> itens = cboCFOP.Items.Cast<CFOP>().ToList();
                cboCFOP.SelectedIndex = itens.FindIndex(i => i.CodigoCFOP.Equals(codigo));
            }
            // Caso o item não seja encontrado, limpo o campo.
            if (cboCFOP.SelectedIndex.Equals(-1))
            {
                cboCFOP.Text = txtRegistroCFOP.Text = string.Empty;
            }
        }
        /// <summary>
        /// Same path as the F3 shortcut.
        /// </summary>
        private void btnGravar_Click(object sender, RoutedEventArgs e)
        {
            GravarRegistro();
        }
        /// <summary>
        /// Same path as the F4 shortcut; the button's Tag decides whether it deletes or releases.
        /// </summary>
        private void btnExcluir_Click(object sender, RoutedEventArgs e)
        {
            ExcluirRegistro();
        }
        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Shared lost-focus handler for the value boxes. Boxes other than quantity and price are
        /// first rewritten with three decimals in pt-BR; quantity and price get their own patterns
        /// below. Leaving the subtotal solves the unit price backwards, and the handler ends with
        /// AtualizarSubtotal, so the subtotal shown is recomputed from quantity, price, discount
        /// and surcharge.
        /// </summary>
        private void Valor_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
            {
                // Quantity and price are excluded because N3 would cut their extra decimals; the
                // patterns below keep up to five and eight places.
                if (!(sender as TextBox).Name.Equals(txtQuantidade.Name) && !(sender as TextBox).Name.Equals(txtPreco.Name))
                {
                    (sender as TextBox).Text = Auxiliar.IsDecimal((sender as TextBox).Text).ToString("N3", CultureInfo.CreateSpecificCulture("pt-BR"));
                }
            }
            if ((sender as TextBox).Name.Equals(txtQuantidade.Name))
            {
                // String interpolation formats with the current culture rather than pt-BR, and the
                // pattern keeps at least three and at most five decimals.
                txtQuantidade.Text = $"{Auxiliar.IsDecimal(txtQuantidade.Text):#,0.000##}";
            }
            else if ((sender as TextBox).Name.Equals(txtPreco.Name))
            {
                // Price keeps three to eight decimals, so small unit costs are not rounded to
                // cents.
                txtPreco.Text = $"{Auxiliar.IsDecimal(txtPreco.Text):#,0.000#####}";
            }
            else if ((sender as TextBox).Name.Equals(txtSubtotal.Name))
            {
                // A typed subtotal is turned into a price by solving subtotal = quantity × price −
                // discount + surcharge. Both quantity and subtotal must be non-zero, which also
                // keeps the division off zero. Example: quantity 2, subtotal 110, discount 10 and
                // surcharge 0 give price (110 + 10 − 0) / 2 = 60, and AtualizarSubtotal then
                // returns 2 × 60 − 10 = 110.
                if (!Auxiliar.IsDecimal(txtQuantidade.Text).Equals(0))
                {
                    if (!Auxiliar.IsDecimal(txtSubtotal.Text).Equals(0))
                    {
                        txtPreco.Text = $"{(Auxiliar.IsDecimal(txtSubtotal.Text) + Auxiliar.IsDecimal(txtDesconto.Text) - Auxiliar.IsDecimal(txtAcrescimo.Text)) / Auxiliar.IsDecimal(txtQuantidade.Text):#,0.000#####}";
                    }
                }
            }
            // Runs for every sender, including the subtotal box itself. A typed subtotal is
            // therefore replaced by the one rebuilt from the price as rounded by its pattern.
            AtualizarSubtotal();
        }
        private void btnNovo_Click(object sender, RoutedEventArgs e)
        {
            NovoRegistro();
        }
        /// <summary>
        /// Resolves the merchandise when the user leaves the combo, then fills in price and tax
        /// defaults. A typed non-zero code is looked up in the loaded list, and a failed lookup
        /// clears the field. With a match, the cost price from the default price table is used if
        /// it is non-zero. The tax rule is then looked up from the merchandise's fiscal group, the
        /// default city's state and the entry's operation, using the code left in
        /// txtRegistroMercadoria.
        /// </summary>
        private void cboMercadoria_LostFocus(object sender, RoutedEventArgs e)
        {
            // The list copy is in the same order as the combo items, which is why
            // itens[SelectedIndex] further down is the selected entry.
            List<MercadoriaTamanho> itens = cboMercadoria.Items.Cast<MercadoriaTamanho>().ToList();
            int codigo = Auxiliar.IsInt(cboMercadoria.Text);
            if (!codigo.Equals(0))
            {
                cboMercadoria.SelectedIndex = itens.FindIndex(i => i.CodigoMercadoria.Equals(codigo));
            }
            if (cboMercadoria.SelectedIndex.Equals(-1))
            {
                cboMercadoria.Text = txtRegistroMercadoria.Text = string.Empty;
            }
            else
            {
                // Atribuo o preço de custo da mercadoria pela tabela de preço padrão.
                MercadoriaTamanho mercadoria = itens[cboMercadoria.SelectedIndex];
                // Reads this merchandise and size from the default price table; a zero cost leaves
                // price and subtotal as they were.
                decimal preco = TabelasPrecoDAO.RecuperarMercadoria(Parametros.Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco, mercadoria.CodigoMercadoria, mercadoria.CodigoTamanho).PrecoCusto;
                if (!preco.Equals(0))
                {
                    // The N format writes the price with two decimals in pt-BR, unlike the longer
                    // price pattern used in Valor_LostFocus.
                    txtPreco.Text = preco.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                    if (!Auxiliar.IsDecimal(txtQuantidade.Text).Equals(0))
                    {
                        // The prefill is quantity × price only; discount and surcharge are applied
                        // the next time Valor_LostFocus calls AtualizarSubtotal.
                        txtSubtotal.Text = (Auxiliar.IsDecimal(txtQuantidade.Text) * Auxiliar.IsDecimal(txtPreco.Text)).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                    }
                }
            }
            // Aplico a configuração fiscal padrão.
            Imposto imp = ImpostosDAO.RecuperarPorParametros(MercadoriasDAO.Recuperar(Auxiliar.IsInt(txtRegistroMercadoria.Text).ToString()).GrupoFiscal.CodigoGrupoFiscal, 2, Parametros.Configuracao.CidadePadrao.Estado, Entrada.Operacao.CodigoOperacao);
            // Caso encontre uma instância padrão de imposto, preenche os campos.
            if (!imp.CodigoImposto.Equals(0))
            {
                // A non-zero CodigoImposto means a rule was found. CFOP and CSTs are overwritten
                // in every case, both as "code-name" combo text and in the hidden code boxes,
                // because GravarRegistro and the VerificarCampos methods read those boxes.
                cboCFOP.Text = $"{imp.CFOP.CodigoCFOP}-{imp.CFOP.NomeCFOP}";
                txtRegistroCFOP.Text = imp.CFOP.CodigoCFOP.ToString();
                cboCOFINSCST.Text = $"{imp.COFINSCST.CodigoCST}-{imp.COFINSCST.NomeCST}";
                txtRegistroCOFINSCST.Text = imp.COFINSCST.CodigoCST;
                // Rates and bases are taken from the rule only while the field still reads 0, so
                // values the user already typed are kept.
                if (Auxiliar.IsDecimal(txtCOFINSAliquota.Text).Equals(0))
                {
                    txtCOFINSAliquota.Text = imp.COFINSAliquota.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                }
                if (Auxiliar.IsDecimal(txtCOFINSBaseCalculo.Text).Equals(0))
                {
                    txtCOFINSBaseCalculo.Text = imp.COFINSBaseCalculo.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                }
                cboPISCST.Text = $"{imp.PISCST.CodigoCST}-{imp.PISCST.NomeCST}";
                txtRegistroPISCST.Text = imp.PISCST.CodigoCST;
                if (Auxiliar.IsDecimal(txtPISAliquota.Text).Equals(0))
                {
                    txtPISAliquota.Text = imp.PISAliquota.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                }
                if (Auxiliar.IsDecimal(txtPISBaseCalculo.Text).Equals(0))
                {
                    txtPISBaseCalculo.Text = imp.PISBaseCalculo.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                }
                cboIPICST.Text = $"{imp.IPICST.CodigoCST}-{imp.IPICST.NomeCST}";
                txtRegistroIPICST.Text = imp.IPICST.CodigoCST;
                if (Auxiliar.IsDecimal(txtIPIAliquota.Text).Equals(0))
                {
                    txtIPIAliquota.Text = imp.IPIAliquota.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                }
                if (Auxiliar.IsDecimal(txtIPIBaseCalculo.Text).Equals(0))
                {
                    txtIPIBaseCalculo.Text = imp.IPIBaseCalculo.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                }
                cboICMSCST.Text = $"{imp.ICMSCST.CodigoCST}-{imp.ICMSCST.NomeCST}";
                txtRegistroICMSCST.Text = imp.ICMSCST.CodigoCST;
                // Modality is applied as a list index, so the rule's ICMSModalidade must follow
                // the order of the combo's items; the ST modality below works the same way.
                cboICMSModalidade.SelectedIndex = imp.ICMSModalidade;
                if (Auxiliar.IsDecimal(txtICMSAliquota.Text).Equals(0))
                {
                    txtICMSAliquota.Text = imp.ICMSAliquota.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                }
                if (Auxiliar.IsDecimal(txtICMSBaseCalculo.Text).Equals(0))
                {
                    txtICMSBaseCalculo.Text = imp.ICMSBaseCalculo.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                }
                if (Auxiliar.IsDecimal(txtICMSBaseCalculoReducao.Text).Equals(0))
                {
                    txtICMSBaseCalculoReducao.Text = imp.ICMSBaseCalculoReducao.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                }
                if (Auxiliar.IsDecimal(txtICMSAliquotaCredito.Text).Equals(0))
                {
                    txtICMSAliquotaCredito.Text = imp.ICMSAliquotaCredito.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                }
                if (Auxiliar.IsDecimal(txtICMSDiferimento.Text).Equals(0))
                {
                    txtICMSDiferimento.Text = imp.ICMSAliquotaDiferimento.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                }
                cboICMSSTModalidade.SelectedIndex = imp.ICMSSTModalidade;
                // Unlike the other rates, the ICMS ST rate is overwritten even when the field
                // already holds a value.
                txtICMSSTAliquota.Text = imp.ICMSSTAliquota.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                if (Auxiliar.IsDecimal(txtICMSSTBaseCalculo.Text).Equals(0))
                {
                    txtICMSSTBaseCalculo.Text = imp.ICMSSTBaseCalculo.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                }
                if (Auxiliar.IsDecimal(txtICMSSTBaseCalculoReducao.Text).Equals(0))
                {
                    txtICMSSTBaseCalculoReducao.Text = imp.ICMSSTBaseCalculoReducao.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                }
                if (Auxiliar.IsDecimal(txtICMSSTMVA.Text).Equals(0))
                {
                    txtICMSSTMVA.Text = imp.ICMSSTMVA.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                }
                if (Auxiliar.IsDecimal(txtICMSSTBaseCalculoRetido.Text).Equals(0))
                {
                    txtICMSSTBaseCalculoRetido.Text = imp.ICMSSTBaseCalculoRetido.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                }
                // Recomputes base values and tax values from the new rates and the current
                // subtotal. Field enabling per CST is not refreshed here; it follows the CST
                // combos' own lost-focus handlers.
                ExecutarLostFocus();
            }
        }
        /// <summary>
        /// Stores the selected ICMS CST code as text in txtRegistroICMSCST, or 0 with no selection.
        /// VerificarCamposICMS compares that text with fixed codes such as "00" or "101", and 0
        /// matches none of them.
        /// </summary>
        private void cboICMSCST_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txtRegistroICMSCST.Text = "0";
            CST cst = cboICMSCST.SelectedValue as CST;
            if (cst == null) { return; }
            txtRegistroICMSCST.Text = cst.CodigoCST.ToString();
        }
        /// <summary>
        /// Typed-code lookup for the ICMS CST. The search runs only when Auxiliar.IsInt reads the
        /// text as non-zero, and it compares the raw text with CodigoCST as strings, so the text
        /// must equal the stored code exactly, leading zeros included. With no selection the field
        /// and the hidden code are cleared, and VerificarCamposICMS then sets field access for
        /// whatever code remains.
        /// </summary>
        private void cboICMSCST_LostFocus(object sender, RoutedEventArgs e)
        {
            string codigo = cboICMSCST.Text;
            if (!Auxiliar.IsInt(codigo).Equals(0))
            {
                List<CST> itens = cboICMSCST.Items.Cast<CST>().ToList();
                cboICMSCST.SelectedIndex = itens.FindIndex(i => i.CodigoCST.Equals(codigo));
            }
            if (cboICMSCST.SelectedIndex.Equals(-1))
            {
                cboICMSCST.Text = txtRegistroICMSCST.Text = string.Empty;
            }
            VerificarCamposICMS();
        }
        /// <summary>
        /// Same pattern as the ICMS CST: the hidden txtRegistroPISCST holds 0 or the selected code.
        /// </summary>
        private void cboPISCST_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txtRegistroPISCST.Text = "0";
            CST cst = cboPISCST.SelectedValue as CST;
            if (cst == null) { return; }
            txtRegistroPISCST.Text = cst.CodigoCST.ToString();
        }
        /// <summary>
        /// Same typed-code lookup as the ICMS CST, ending with VerificarCamposPIS. A cleared code
        /// is empty text, which VerificarCamposPIS treats as an open case.
        /// </summary>
        private void cboPISCST_LostFocus(object sender, RoutedEventArgs e)
        {
            string codigo = cboPISCST.Text;
            if (!Auxiliar.IsInt(codigo).Equals(0))
            {
                List<CST> itens = cboPISCST.Items.Cast<CST>().ToList();
                cboPISCST.SelectedIndex = itens.FindIndex(i => i.CodigoCST.Equals(codigo));
            }
            if (cboPISCST.SelectedIndex.Equals(-1))
            {
                cboPISCST.Text = txtRegistroPISCST.Text = string.Empty;
            }
            VerificarCamposPIS();
        }
        /// <summary>
        /// Same pattern for COFINS; the hidden box feeds both VerificarCamposCOFINS and
        /// GravarRegistro.
        /// </summary>
        private void cboCOFINSCST_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txtRegistroCOFINSCST.Text = "0";
            CST cst = cboCOFINSCST.SelectedValue as CST;
            if (cst == null) { return; }
            txtRegistroCOFINSCST.Text = cst.CodigoCST.ToString();
        }
        /// <summary>
        /// Same typed-code lookup for COFINS, ending with VerificarCamposCOFINS.
        /// </summary>
        private void cboCOFINSCST_LostFocus(object sender, RoutedEventArgs e)
        {
            string codigo = cboCOFINSCST.Text;
            if (!Auxiliar.IsInt(codigo).Equals(0))
            {
                List<CST> itens = cboCOFINSCST.Items.Cast<CST>().ToList();
                cboCOFINSCST.SelectedIndex = itens.FindIndex(i => i.CodigoCST.Equals(codigo));
            }
            if (cboCOFINSCST.SelectedIndex.Equals(-1))
            {
                cboCOFINSCST.Text = txtRegistroCOFINSCST.Text = string.Empty;
            }
            VerificarCamposCOFINS();
        }
        /// <summary>
        /// Shared lost-focus handler for the ICMS boxes; the sender's Name selects the branch,
        /// after the box has been rewritten in N format. Leaving the base percentage sets base
        /// value = subtotal × % / 100, and leaving the base value sets % = base / subtotal × 100;
        /// both branches return before the tax value is touched. Any other sender, including the
        /// rate and the value box, ends by recomputing value = base value × rate / 100.
        /// </summary>
        private void ICMS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
            {
                (sender as TextBox).Text = Auxiliar.IsDecimal((sender as TextBox).Text).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            }
            if ((sender as TextBox).Name.Equals(txtICMSBaseCalculo.Name))
            {
                // An out-of-range percentage only shows a warning and returns; the box keeps the
                // number and nothing is derived from it.
                if (Auxiliar.IsDecimal(txtICMSBaseCalculo.Text) < 0 || Auxiliar.IsDecimal(txtICMSBaseCalculo.Text) > 100)
                {
                    Auxiliar.ExibirMensagem("Valor da base de cálculo (%) do ICMS não pode ser menor que 0 ou maior que 100.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                    return;
                }
                txtICMSBaseCalculo.Text = Auxiliar.IsDecimal(txtICMSBaseCalculo.Text).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                // Example: subtotal 200,00 with a 60% base gives a base value of 120,00.
                txtICMSBaseValor.Text = (Auxiliar.IsDecimal(txtSubtotal.Text) * Auxiliar.IsDecimal(txtICMSBaseCalculo.Text) / 100).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                return;
            }
            else if ((sender as TextBox).Name.Equals(txtICMSBaseValor.Name))
            {
                // A base above the subtotal is rejected with a warning. A base of 0 leaves the
                // percentage as it was.
                if (Auxiliar.IsDecimal(txtICMSBaseValor.Text) > Auxiliar.IsDecimal(txtSubtotal.Text))
                {
                    Auxiliar.ExibirMensagem("Valor da base (R$) do ICMS não pode ser maior que o subtotal do produto.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                    return;
                }
                if (!Auxiliar.IsDecimal(txtICMSBaseValor.Text).Equals(0))
                {
                    // Example: a base of 50,00 on a subtotal of 200,00 gives 25,00%.
                    txtICMSBaseCalculo.Text = (Auxiliar.IsDecimal(txtICMSBaseValor.Text) / Auxiliar.IsDecimal(txtSubtotal.Text) * 100).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                }
                return;
            }
            else if ((sender as TextBox).Name.Equals(txtICMSAliquota.Name))
            {
                if (Auxiliar.IsDecimal(txtICMSAliquota.Text) < 0 || Auxiliar.IsDecimal(txtICMSAliquota.Text) > 100)
                {
                    Auxiliar.ExibirMensagem("Valor da alíquota (%) do ICMS não pode ser menor que 0 ou maior que 100.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                    return;
                }
            }
            // Example: base 120,00 at a rate of 18% gives 21,60. ExecutarLostFocus reaches this
            // line by passing txtICMSValor as the sender.
            txtICMSValor.Text = (Auxiliar.IsDecimal(txtICMSBaseValor.Text) * Auxiliar.IsDecimal(txtICMSAliquota.Text) / 100).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
        }
        /// <summary>
        /// Same three branches as ICMS_LostFocus, applied to the ST base percentage, ST base value
        /// and ST rate and measured against txtSubtotal. MVA, ST reduction and the retained base
        /// play no part in these calculations.
        /// </summary>
        private void ICMSST_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
            {
                (sender as TextBox).Text = Auxiliar.IsDecimal((sender as TextBox).Text).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            }
            if ((sender as TextBox).Name.Equals(txtICMSSTBaseCalculo.Name))
            {
                if (Auxiliar.IsDecimal(txtICMSSTBaseCalculo.Text) < 0 || Auxiliar.IsDecimal(txtICMSSTBaseCalculo.Text) > 100)
                {
                    Auxiliar.ExibirMensagem("Valor da base de cálculo (%) do ICMS Substituição não pode ser menor que 0 ou maior que 100.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                    return;
                }
                txtICMSSTBaseCalculo.Text = Auxiliar.IsDecimal(txtICMSSTBaseCalculo.Text).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                txtICMSSTBaseValor.Text = (Auxiliar.IsDecimal(txtSubtotal.Text) * Auxiliar.IsDecimal(txtICMSSTBaseCalculo.Text) / 100).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                return;
            }
            else if ((sender as TextBox).Name.Equals(txtICMSSTBaseValor.Name))
            {
                if (Auxiliar.IsDecimal(txtICMSSTBaseValor.Text) > Auxiliar.IsDecimal(txtSubtotal.Text))
                {
                    Auxiliar.ExibirMensagem("Valor da base (R$) do ICMS Substituição não pode ser maior que o subtotal do produto.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                    return;
                }
                if (!Auxiliar.IsDecimal(txtICMSSTBaseValor.Text).Equals(0))
                {
                    txtICMSSTBaseCalculo.Text = (Auxiliar.IsDecimal(txtICMSSTBaseValor.Text) / Auxiliar.IsDecimal(txtSubtotal.Text) * 100).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                }
                return;
            }
            else if ((sender as TextBox).Name.Equals(txtICMSSTAliquota.Name))
            {
                if (Auxiliar.IsDecimal(txtICMSSTAliquota.Text) < 0 || Auxiliar.IsDecimal(txtICMSSTAliquota.Text) > 100)
                {
                    Auxiliar.ExibirMensagem("Valor da alíquota (%) do ICMS Substituição não pode ser menor que 0 ou maior que 100.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                    return;
                }
            }
            txtICMSSTValor.Text = (Auxiliar.IsDecimal(txtICMSSTBaseValor.Text) * Auxiliar.IsDecimal(txtICMSSTAliquota.Text) / 100).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
        }
        /// <summary>
        /// Same calculation for PIS. The rate must stay between 0 and 100, and each derived figure
        /// is written with two decimals before the next step reads it.
        /// </summary>
        private void PIS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
            {
                (sender as TextBox).Text = Auxiliar.IsDecimal((sender as TextBox).Text).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            }
            if ((sender as TextBox).Name.Equals(txtPISBaseCalculo.Name))
            {
                if (Auxiliar.IsDecimal(txtPISBaseCalculo.Text) < 0 || Auxiliar.IsDecimal(txtPISBaseCalculo.Text) > 100)
                {
                    Auxiliar.ExibirMensagem("Valor da base de cálculo (%) do PIS não pode ser menor que 0 ou maior que 100.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                    return;
                }
                txtPISBaseCalculo.Text = Auxiliar.IsDecimal(txtPISBaseCalculo.Text).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                txtPISBaseValor.Text = (Auxiliar.IsDecimal(txtSubtotal.Text) * Auxiliar.IsDecimal(txtPISBaseCalculo.Text) / 100).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                return;
            }
            else if ((sender as TextBox).Name.Equals(txtPISBaseValor.Name))
            {
                if (Auxiliar.IsDecimal(txtPISBaseValor.Text) > Auxiliar.IsDecimal(txtSubtotal.Text))
                {
                    Auxiliar.ExibirMensagem("Valor da base (R$) do PIS não pode ser maior que o subtotal do produto.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                    return;
                }
                if (!Auxiliar.IsDecimal(txtPISBaseValor.Text).Equals(0))
                {
                    txtPISBaseCalculo.Text = (Auxiliar.IsDecimal(txtPISBaseValor.Text) / Auxiliar.IsDecimal(txtSubtotal.Text) * 100).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                }
                return;
            }
            else if ((sender as TextBox).Name.Equals(txtPISAliquota.Name))
            {
                if (Auxiliar.IsDecimal(txtPISAliquota.Text) < 0 || Auxiliar.IsDecimal(txtPISAliquota.Text) > 100)
                {
                    Auxiliar.ExibirMensagem("Valor da alíquota (%) do PIS não pode ser menor que 0 ou maior que 100.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                    return;
                }
            }
            txtPISValor.Text = (Auxiliar.IsDecimal(txtPISBaseValor.Text) * Auxiliar.IsDecimal(txtPISAliquota.Text) / 100).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
        }
        /// <summary>
        /// Same calculation for COFINS. Because every result is written back as text and read
        /// again, chained steps use rounded figures: a base percentage of 33,333 is written as
        /// 33,33, and a subtotal of 100,00 then gives a base value of 33,33.
        /// </summary>
        private void COFINS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
            {
                (sender as TextBox).Text = Auxiliar.IsDecimal((sender as TextBox).Text).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            }
            if ((sender as TextBox).Name.Equals(txtCOFINSBaseCalculo.Name))
            {
                if (Auxiliar.IsDecimal(txtCOFINSBaseCalculo.Text) < 0 || Auxiliar.IsDecimal(txtCOFINSBaseCalculo.Text) > 100)
                {
                    Auxiliar.ExibirMensagem("Valor da base de cálculo (%) do COFINS não pode ser menor que 0 ou maior que 100.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                    return;
                }
                txtCOFINSBaseCalculo.Text = Auxiliar.IsDecimal(txtCOFINSBaseCalculo.Text).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                txtCOFINSBaseValor.Text = (Auxiliar.IsDecimal(txtSubtotal.Text) * Auxiliar.IsDecimal(txtCOFINSBaseCalculo.Text) / 100).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                return;
            }
            else if ((sender as TextBox).Name.Equals(txtCOFINSBaseValor.Name))
            {
                if (Auxiliar.IsDecimal(txtCOFINSBaseValor.Text) > Auxiliar.IsDecimal(txtSubtotal.Text))
                {
                    Auxiliar.ExibirMensagem("Valor da base (R$) do COFINS não pode ser maior que o subtotal do produto.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                    return;
                }
                if (!Auxiliar.IsDecimal(txtCOFINSBaseValor.Text).Equals(0))
                {
                    txtCOFINSBaseCalculo.Text = (Auxiliar.IsDecimal(txtCOFINSBaseValor.Text) / Auxiliar.IsDecimal(txtSubtotal.Text) * 100).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                }
                return;
            }
            else if ((sender as TextBox).Name.Equals(txtCOFINSAliquota.Name))
            {
                if (Auxiliar.IsDecimal(txtCOFINSAliquota.Text) < 0 || Auxiliar.IsDecimal(txtCOFINSAliquota.Text) > 100)
                {
                    Auxiliar.ExibirMensagem("Valor da alíquota (%) do COFINS não pode ser menor que 0 ou maior que 100.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                    return;
                }
            }
            txtCOFINSValor.Text = (Auxiliar.IsDecimal(txtCOFINSBaseValor.Text) * Auxiliar.IsDecimal(txtCOFINSAliquota.Text) / 100).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
        }
        /// <summary>
        /// Same pattern for IPI: the hidden txtRegistroIPICST holds 0 or the selected code.
        /// </summary>
        private void cboIPICST_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txtRegistroIPICST.Text = "0";
            CST cst = cboIPICST.SelectedValue as CST;
            if (cst == null) { return; }
            txtRegistroIPICST.Text = cst.CodigoCST.ToString();
        }
        /// <summary>
        /// Same typed-code lookup for the IPI CST, ending with VerificarCamposIPI.
        /// </summary>
        private void cbIPICST_LostFocus(object sender, RoutedEventArgs e)
        {
            string codigo = cboIPICST.Text;
            if (!Auxiliar.IsInt(codigo).Equals(0))
            {
                List<CST> itens = cboIPICST.Items.Cast<CST>().ToList();
                cboIPICST.SelectedIndex = itens.FindIndex(i => i.CodigoCST.Equals(codigo));
            }
            if (cboIPICST.SelectedIndex.Equals(-1))
            {
                cboIPICST.Text = txtRegistroIPICST.Text = string.Empty;
            }
            VerificarCamposIPI();
        }
        /// <summary>
        /// Same base, percentage and value derivation for IPI, also against the subtotal.
        /// </summary>
        private void IPI_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
            {
                (sender as TextBox).Text = Auxiliar.IsDecimal((sender as TextBox).Text).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            }
            if ((sender as TextBox).Name.Equals(txtIPIBaseCalculo.Name))
            {
                if (Auxiliar.IsDecimal(txtIPIBaseCalculo.Text) < 0 || Auxiliar.IsDecimal(txtIPIBaseCalculo.Text) > 100)
                {
                    Auxiliar.ExibirMensagem("Valor da base de cálculo (%) do IPI não pode ser menor que 0 ou maior que 100.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                    return;
                }
                txtIPIBaseCalculo.Text = Auxiliar.IsDecimal(txtIPIBaseCalculo.Text).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                txtIPIBaseValor.Text = (Auxiliar.IsDecimal(txtSubtotal.Text) * Auxiliar.IsDecimal(txtIPIBaseCalculo.Text) / 100).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                return;
            }
            else if ((sender as TextBox).Name.Equals(txtIPIBaseValor.Name))
            {
                if (Auxiliar.IsDecimal(txtIPIBaseValor.Text) > Auxiliar.IsDecimal(txtSubtotal.Text))
                {
                    Auxiliar.ExibirMensagem("Valor da base (R$) do IPI não pode ser maior que o subtotal do produto.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                    return;
                }
                if (!Auxiliar.IsDecimal(txtIPIBaseValor.Text).Equals(0))
                {
                    txtIPIBaseCalculo.Text = (Auxiliar.IsDecimal(txtIPIBaseValor.Text) / Auxiliar.IsDecimal(txtSubtotal.Text) * 100).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
                }
                return;
            }
            else if ((sender as TextBox).Name.Equals(txtIPIAliquota.Name))
            {
                if (Auxiliar.IsDecimal(txtIPIAliquota.Text) < 0 || Auxiliar.IsDecimal(txtIPIAliquota.Text) > 100)
                {
                    Auxiliar.ExibirMensagem("Valor da alíquota (%) do IPI não pode ser menor que 0 ou maior que 100.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                    return;
                }
            }
            txtIPIValor.Text = (Auxiliar.IsDecimal(txtIPIBaseValor.Text) * Auxiliar.IsDecimal(txtIPIAliquota.Text) / 100).ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
        }
        #endregion

        #region Métodos Privados
        /// <summary>
        /// Disables every ICMS and ICMS ST input, then enables the set that belongs to the code in
        /// txtRegistroICMSCST. Two separate chains are tested, the two-digit codes first and then
        /// the three-digit Simples Nacional codes, and a code matches at most one of them. An
        /// unknown, empty or 0 code leaves everything disabled; the CST combo itself is never
        /// disabled, so another code can always be chosen.
        /// </summary>
        private void VerificarCamposICMS()
        {
            txtICMSValor.IsEnabled = txtICMSBaseValor.IsEnabled = txtICMSAliquotaCredito.IsEnabled = txtICMSDiferimento.IsEnabled = cboICMSSTModalidade.IsEnabled = txtICMSSTBaseCalculo.IsEnabled = txtICMSSTAliquota.IsEnabled = txtICMSSTBaseCalculoReducao.IsEnabled = txtICMSSTMVA.IsEnabled = txtICMSSTValor.IsEnabled = txtICMSSTBaseValor.IsEnabled = txtICMSBaseCalculoReducao.IsEnabled = txtICMSAliquota.IsEnabled = txtICMSBaseCalculo.IsEnabled = cboICMSModalidade.IsEnabled = txtICMSSTBaseCalculoRetido.IsEnabled = false;
            if (txtRegistroICMSCST.Text.Equals("00"))
            {
                txtICMSBaseCalculo.IsEnabled = txtICMSAliquota.IsEnabled = txtICMSBaseValor.IsEnabled = txtICMSValor.IsEnabled = cboICMSModalidade.IsEnabled = true;
            }
            else if (txtRegistroICMSCST.Text.Equals("10"))
            {
                // Code 10 opens the ICMS fields and the ST inputs, but not the ST base value or ST
                // value boxes; codes 70 and 90 below follow the same rule, while code 30 also
                // opens those two boxes.
                cboICMSModalidade.IsEnabled = txtICMSBaseCalculo.IsEnabled = txtICMSAliquota.IsEnabled = txtICMSBaseValor.IsEnabled = txtICMSValor.IsEnabled = cboICMSSTModalidade.IsEnabled = txtICMSSTAliquota.IsEnabled = txtICMSSTBaseCalculo.IsEnabled = txtICMSSTBaseCalculoReducao.IsEnabled = txtICMSSTMVA.IsEnabled = true;
            }
            else if (txtRegistroICMSCST.Text.Equals("20"))
            {
                cboICMSModalidade.IsEnabled = txtICMSBaseCalculo.IsEnabled = txtICMSAliquota.IsEnabled = txtICMSValor.IsEnabled = txtICMSBaseValor.IsEnabled = txtICMSBaseCalculoReducao.IsEnabled = true;
            }
            else if (txtRegistroICMSCST.Text.Equals("30"))
            {
                cboICMSSTModalidade.IsEnabled = txtICMSSTBaseCalculo.IsEnabled = txtICMSSTAliquota.IsEnabled = txtICMSSTBaseValor.IsEnabled = txtICMSSTValor.IsEnabled = txtICMSSTBaseCalculoReducao.IsEnabled = txtICMSSTMVA.IsEnabled = true;
            }
            else if (txtRegistroICMSCST.Text.Equals("40") || txtRegistroICMSCST.Text.Equals("41") || txtRegistroICMSCST.Text.Equals("50"))
            {
                // Nada a fazer
            }
            else if (txtRegistroICMSCST.Text.Equals("51"))
            {
                cboICMSModalidade.IsEnabled = txtICMSAliquota.IsEnabled = txtICMSBaseCalculo.IsEnabled = txtICMSBaseCalculoReducao.IsEnabled = txtICMSValor.IsEnabled = txtICMSBaseValor.IsEnabled = txtICMSDiferimento.IsEnabled = true;
            }
            else if (txtRegistroICMSCST.Text.Equals("60"))
            {
                // Code 60, like 500 below, opens only the retained ST base.
                txtICMSSTBaseCalculoRetido.IsEnabled = true;
            }
            else if (txtRegistroICMSCST.Text.Equals("70"))
            {
                cboICMSModalidade.IsEnabled = txtICMSAliquota.IsEnabled = txtICMSBaseCalculo.IsEnabled = txtICMSBaseCalculoReducao.IsEnabled = txtICMSValor.IsEnabled = txtICMSBaseValor.IsEnabled = cboICMSSTModalidade.IsEnabled = txtICMSSTBaseCalculo.IsEnabled = txtICMSSTAliquota.IsEnabled = txtICMSSTBaseCalculoReducao.IsEnabled = txtICMSSTMVA.IsEnabled = true;
            }
            else if (txtRegistroICMSCST.Text.Equals("90"))
            {
                cboICMSModalidade.IsEnabled = txtICMSAliquota.IsEnabled = txtICMSBaseCalculo.IsEnabled = txtICMSBaseCalculoReducao.IsEnabled = txtICMSValor.IsEnabled = txtICMSBaseValor.IsEnabled = cboICMSSTModalidade.IsEnabled = txtICMSSTBaseCalculo.IsEnabled = txtICMSSTAliquota.IsEnabled = txtICMSSTBaseCalculoReducao.IsEnabled = txtICMSSTMVA.IsEnabled = true;
            }
            // Simples Nacional
            if (txtRegistroICMSCST.Text.Equals("101"))
            {
                // Code 101 opens only the credit rate; 201 and 900 open it together with the ST
                // fields.
                txtICMSAliquotaCredito.IsEnabled = true;
            }
            else if (txtRegistroICMSCST.Text.Equals("102"))
            {
                // Nada
            }
            else if (txtRegistroICMSCST.Text.Equals("201"))
            {
                cboICMSSTModalidade.IsEnabled = txtICMSSTBaseCalculo.IsEnabled = txtICMSSTAliquota.IsEnabled = txtICMSSTBaseCalculoReducao.IsEnabled = txtICMSSTMVA.IsEnabled = txtICMSAliquotaCredito.IsEnabled = true;
            }
            else if (txtRegistroICMSCST.Text.Equals("202"))
            {
                cboICMSSTModalidade.IsEnabled = txtICMSSTBaseCalculo.IsEnabled = txtICMSSTAliquota.IsEnabled = txtICMSSTBaseCalculoReducao.IsEnabled = txtICMSSTMVA.IsEnabled = true;
            }
            else if (txtRegistroICMSCST.Text.Equals("500"))
            {
                txtICMSSTBaseCalculoRetido.IsEnabled = true;
            }
            else if (txtRegistroICMSCST.Text.Equals("900"))
            {
                cboICMSModalidade.IsEnabled = txtICMSAliquota.IsEnabled = txtICMSBaseCalculo.IsEnabled = txtICMSBaseCalculoReducao.IsEnabled = txtICMSValor.IsEnabled = txtICMSBaseValor.IsEnabled = cboICMSSTModalidade.IsEnabled = txtICMSSTBaseCalculo.IsEnabled = txtICMSSTAliquota.IsEnabled = txtICMSSTBaseCalculoReducao.IsEnabled = txtICMSSTMVA.IsEnabled = txtICMSAliquotaCredito.IsEnabled = true;
            }
        }
        /// <summary>
        /// IPI fields are editable only for codes 00, 49, 50 and 99; any other or empty code keeps
        /// them disabled.
        /// </summary>
        private void VerificarCamposIPI()
        {
            txtIPIValor.IsEnabled = txtIPIBaseValor.IsEnabled = txtIPIAliquota.IsEnabled = txtIPIBaseCalculo.IsEnabled = false;
            if (txtRegistroIPICST.Text.Equals("00") || txtRegistroIPICST.Text.Equals("49") || txtRegistroIPICST.Text.Equals("50") || txtRegistroIPICST.Text.Equals("99"))
            {
                txtIPIValor.IsEnabled = txtIPIBaseValor.IsEnabled = txtIPIAliquota.IsEnabled = txtIPIBaseCalculo.IsEnabled = true;
            }
        }
        /// <summary>
        /// Codes 01 and 02 open the PIS fields and 04 to 09 keep them closed. Every other value,
        /// including an empty or unmatched code, opens them again through the final else.
        /// </summary>
        private void VerificarCamposPIS()
        {
            txtPISValor.IsEnabled = txtPISBaseValor.IsEnabled = txtPISAliquota.IsEnabled = txtPISBaseCalculo.IsEnabled = false;
            if (txtRegistroPISCST.Text.Equals("01") || txtRegistroPISCST.Text.Equals("02"))
            {
                txtPISBaseCalculo.IsEnabled = txtPISValor.IsEnabled = txtPISBaseValor.IsEnabled = txtPISAliquota.IsEnabled = true;
            }
            else if (txtRegistroPISCST.Text.Equals("04") || txtRegistroPISCST.Text.Equals("05") || txtRegistroPISCST.Text.Equals("06") || txtRegistroPISCST.Text.Equals("07") || txtRegistroPISCST.Text.Equals("08") || txtRegistroPISCST.Text.Equals("09"))
            {
                // Nada a fazer.
            }
            else
            {
                txtPISBaseCalculo.IsEnabled = txtPISValor.IsEnabled = txtPISBaseValor.IsEnabled = txtPISAliquota.IsEnabled = true;
            }
        }
        /// <summary>
        /// Same rule as PIS: 01 and 02 open, 04 to 09 stay closed, and anything else, empty text
        /// included, opens.
        /// </summary>
        private void VerificarCamposCOFINS()
        {
            txtCOFINSValor.IsEnabled = txtCOFINSBaseValor.IsEnabled = txtCOFINSAliquota.IsEnabled = txtCOFINSBaseCalculo.IsEnabled = false;
            if (txtRegistroCOFINSCST.Text.Equals("01") || txtRegistroCOFINSCST.Text.Equals("02"))
            {
                txtCOFINSBaseCalculo.IsEnabled = txtCOFINSValor.IsEnabled = txtCOFINSBaseValor.IsEnabled = txtCOFINSAliquota.IsEnabled = true;
            }
            else if (txtRegistroCOFINSCST.Text.Equals("04") || txtRegistroCOFINSCST.Text.Equals("05") || txtRegistroCOFINSCST.Text.Equals("06") || txtRegistroCOFINSCST.Text.Equals("07") || txtRegistroCOFINSCST.Text.Equals("08") || txtRegistroCOFINSCST.Text.Equals("09"))
            {
                // Nada a fazer
            }
            else
            {
                txtCOFINSBaseCalculo.IsEnabled = txtCOFINSValor.IsEnabled = txtCOFINSBaseValor.IsEnabled = txtCOFINSAliquota.IsEnabled = true;
            }
        }
        /// <summary>
        /// Sets the baseline for both buttons: saving needs isAlterar, and deleting needs isExcluir
        /// plus a saved item with a non-zero CodigoItem. VerificarExclusaoLiberacao may then
        /// disable saving again for a deleted item.
        /// </summary>
        private void VerificarPermissoesUsuario()
        {
            this.btnGravar.IsEnabled = this.btnExcluir.IsEnabled = true;
            if (!Permissao.isAlterar) { this.btnGravar.IsEnabled = false; };
            if (!Permissao.isExcluir || Item.CodigoItem.Equals(0)) { this.btnExcluir.IsEnabled = false; };
        }
        /// <summary>
        /// Example: quantity 3, price 10,50, discount 1,50 and surcharge 0,25 give 31,50 − 1,50 +
        /// 0,25 = 30,25, shown as 30,250.
        /// </summary>
        private void AtualizarSubtotal()
        {
            txtSubtotal.Text = (Auxiliar.IsDecimal(txtQuantidade.Text) * Auxiliar.IsDecimal(txtPreco.Text) - Auxiliar.IsDecimal(txtDesconto.Text) + Auxiliar.IsDecimal(txtAcrescimo.Text)).ToString("N3", CultureInfo.CreateSpecificCulture("pt-BR")); // N3 para que não tenha arredondamento de casas decimais.
        }
        /// <summary>
        /// Deletes or releases the current item after confirmation. The IsEnabled check applies
        /// permissions to the F4 shortcut as well, and an unsaved item with CodigoItem 0 is
        /// ignored.
        /// </summary>
        private void ExcluirRegistro()
        {
            // Valida permissão do usuário para esta operação.
            if (!btnExcluir.IsEnabled) { return; }
            if (Item.CodigoItem.Equals(0)) { return; }
            // The DAO call receives the item with its parent entry attached.
            Item.Entrada = this.Entrada;
            // The button's Tag holds the action text. It appears in the confirmation question and
            // is compared with Parametros.ACAO_INATIVAR to choose between EntradasDAO.ExcluirItem
            // and EntradasDAO.LiberarItem.
            string acao = this.btnExcluir.Tag.ToString();
            // Solicita confirmação do usuário.
            if (!Auxiliar.ExibirMensagem($"Confirma {acao.ToLower()} o registro?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao))
            {
                return;
            }
            if (acao.Equals(Parametros.ACAO_INATIVAR))
            {
                EntradasDAO.ExcluirItem(Item);
            }
            else
            {
                EntradasDAO.LiberarItem(Item);
            }
            // Rebuilds locks, buttons and the deleted badge from Item.DataHoraExclusao as it
            // stands after the DAO call, then has an open entry window reload its record.
            VerificarExclusaoLiberacao();
            if (Auxiliar.IsAbertoWindow<EntradaWindow>())
            {
                Functions.Functions.ObterWindow<EntradaWindow>().ExibirRegistro();
            }
        }
        /// <summary>
        /// Copies the whole form into Item and saves it through EntradasDAO.GravarItem. It returns
        /// silently when btnGravar is disabled, which covers missing permission and deleted items,
        /// and with a message when ValidarCampos fails. Fiscal fields are copied in both modes,
        /// using whatever text the boxes hold.
        /// </summary>
        private void GravarRegistro(bool isExibirMensagem = true)
        {
            // Validação para ignorar quando as teclas de atalho forem pressionadas, quando o usuário não tiver permissão.
            if (!btnGravar.IsEnabled) { return; }
            // Valida se todos os campos obrigátorios foram preenchidos.
            if (!ValidarCampos()) { return; }
            // The default instance supplies the size code when no merchandise code is set; with a
            // code, the selected combo item provides CodigoTamanho, which pairs the merchandise
            // with its size.
            MercadoriaTamanho mercadoria = new MercadoriaTamanho();
            if (Auxiliar.IsInt(txtRegistroMercadoria.Text) > 0)
            {
                mercadoria = cboMercadoria.SelectedItem as MercadoriaTamanho;
            }
            // Codes come from the hidden txtRegistro boxes rather than from the combos' text.
            Item.Entrada.CodigoEntrada = Entrada.CodigoEntrada;
            Item.Mercadoria.CodigoMercadoria = Auxiliar.IsInt(txtRegistroMercadoria.Text);
            Item.RegistroTamanho = mercadoria.CodigoTamanho;
            Item.Quantidade = Auxiliar.IsDecimal(txtQuantidade.Text);
            Item.Preco = Auxiliar.IsDecimal(txtPreco.Text);
            Item.Desconto = Auxiliar.IsDecimal(txtDesconto.Text);
            Item.Acrescimo = Auxiliar.IsDecimal(txtAcrescimo.Text);
            Item.Frete = Auxiliar.IsDecimal(txtFrete.Text);
            Item.Seguro = Auxiliar.IsDecimal(txtSeguro.Text);
            Item.Subtotal = Auxiliar.IsDecimal(txtSubtotal.Text);
            Item.CFOP.CodigoCFOP = Auxiliar.IsInt(txtRegistroCFOP.Text);
            Item.Mercadoria.CodigoMercadoria = Auxiliar.IsInt(txtRegistroMercadoria.Text);
            Item.Imp.ICMSCST.CodigoCST = txtRegistroICMSCST.Text;
            Item.Imp.ICMSBaseCalculo = Auxiliar.IsDecimal(txtICMSBaseCalculo.Text);
            Item.Imp.ICMSBaseValor = Auxiliar.IsDecimal(txtICMSBaseValor.Text);
            Item.Imp.ICMSAliquota = Auxiliar.IsDecimal(txtICMSAliquota.Text);
            Item.Imp.ICMSValor = Auxiliar.IsDecimal(txtICMSValor.Text);
            Item.Imp.ICMSBaseCalculoReducao = Auxiliar.IsDecimal(txtICMSBaseCalculoReducao.Text);
            Item.Imp.ICMSAliquotaCredito = Auxiliar.IsDecimal(txtICMSAliquotaCredito.Text);
            Item.Imp.ICMSAliquotaDiferimento = Auxiliar.IsDecimal(txtICMSDiferimento.Text);
            // Modalities are stored as combo indexes, so -1 is stored when nothing is selected.
            Item.Imp.ICMSModalidade = cboICMSModalidade.SelectedIndex;
            Item.Imp.ICMSSTBaseCalculo = Auxiliar.IsDecimal(txtICMSSTBaseCalculo.Text);
            Item.Imp.ICMSSTBaseValor = Auxiliar.IsDecimal(txtICMSSTBaseValor.Text);
            Item.Imp.ICMSSTAliquota = Auxiliar.IsDecimal(txtICMSSTAliquota.Text);
            Item.Imp.ICMSSTValor = Auxiliar.IsDecimal(txtICMSSTValor.Text);
            Item.Imp.ICMSSTModalidade = cboICMSSTModalidade.SelectedIndex;
            Item.Imp.ICMSSTBaseCalculoReducao = Auxiliar.IsDecimal(txtICMSSTBaseCalculoReducao.Text);
            Item.Imp.ICMSSTMVA = Auxiliar.IsDecimal(txtICMSSTMVA.Text);
            Item.Imp.ICMSSTBaseCalculoRetido = Auxiliar.IsDecimal(txtICMSSTBaseCalculoRetido.Text);
            Item.Imp.COFINSCST.CodigoCST = txtRegistroCOFINSCST.Text;
            Item.Imp.COFINSBaseCalculo = Auxiliar.IsDecimal(txtCOFINSBaseCalculo.Text);
            Item.Imp.COFINSBaseValor = Auxiliar.IsDecimal(txtCOFINSBaseValor.Text);
            Item.Imp.COFINSAliquota = Auxiliar.IsDecimal(txtCOFINSAliquota.Text);
            Item.Imp.COFINSValor = Auxiliar.IsDecimal(txtCOFINSValor.Text);
            Item.Imp.PISCST.CodigoCST = txtRegistroPISCST.Text;
            Item.Imp.PISBaseCalculo = Auxiliar.IsDecimal(txtPISBaseCalculo.Text);
            Item.Imp.PISBaseValor = Auxiliar.IsDecimal(txtPISBaseValor.Text);
            Item.Imp.PISAliquota = Auxiliar.IsDecimal(txtPISAliquota.Text);
            Item.Imp.PISValor = Auxiliar.IsDecimal(txtPISValor.Text);
            Item.Imp.IPICST.CodigoCST = txtRegistroIPICST.Text;
            Item.Imp.IPIBaseCalculo = Auxiliar.IsDecimal(txtIPIBaseCalculo.Text);
            Item.Imp.IPIBaseValor = Auxiliar.IsDecimal(txtIPIBaseValor.Text);
            Item.Imp.IPIAliquota = Auxiliar.IsDecimal(txtIPIAliquota.Text);
            Item.Imp.IPIValor = Auxiliar.IsDecimal(txtIPIValor.Text);
            // Tenta gravar o registro.
            if (EntradasDAO.GravarItem(Item, true))
            {
                // On success, CodigoItem is read back from Item for the code box and the title, so
                // a newly saved item shows whatever code the save left in Item.
                txtCodigoItem.Text = Item.CodigoItem.ToString();
                this.Title = $"Item #{Item.CodigoItem}";
                // An open entry window redisplays its record so that it reflects the saved item.
                if (Auxiliar.IsAbertoWindow<EntradaWindow>())
                {
                    Functions.Functions.ObterWindow<EntradaWindow>().ExibirRegistro();
                }
                // isExibirMensagem defaults to true, and every call in this window uses the
                // default.
                if (isExibirMensagem)
                {
                    Auxiliar.ExibirMensagem("Registro gravado com sucesso.", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Sucesso, 2);
                }
            }
        }
        /// <summary>
        /// Fills the form from Item. Combos get "code-name" text only when a code exists, but the
        /// hidden code boxes are always written, since saving and CST-based enabling read them.
        /// Quantity and price use culture-dependent patterns with two to four and two to eight
        /// decimals, while money and tax fields use N in pt-BR.
        /// </summary>
        private void ExibirRegistro()
        {
            this.Title = $"Item #{Item.CodigoItem}";
            txtCodigoItem.Text = Item.CodigoItem.ToString();
            cboMercadoria.Text = Item.NomeMercadoriaAgrupamento;
            // The merchandise code goes to the hidden box separately from the combo text, because
            // saving and validation read it from there.
            txtRegistroMercadoria.Text = Item.Mercadoria.CodigoMercadoria.ToString();
            txtQuantidade.Text = $"{Item.Quantidade:#,0.00##}";
            txtPreco.Text = $"{Item.Preco:#,0.00######}";
            txtDesconto.Text = Item.Desconto.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtAcrescimo.Text = Item.Acrescimo.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtFrete.Text = Item.Frete.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtSeguro.Text = Item.Seguro.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtSubtotal.Text = Item.Subtotal.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            if (!Item.CFOP.CodigoCFOP.Equals(0))
            {
                cboCFOP.Text = $"{Item.CFOP.CodigoCFOP}-{Item.CFOP.NomeCFOP}";
            }
            txtRegistroCFOP.Text = Item.CFOP.CodigoCFOP.ToString();
            // An empty CST code leaves the combo text as it was; the CFOP above is tested against
            // 0 instead, being numeric.
            if (!Item.Imp.ICMSCST.CodigoCST.Equals(string.Empty))
            {
                cboICMSCST.Text = $"{Item.Imp.ICMSCST.CodigoCST}-{Item.Imp.ICMSCST.NomeCST}";
            }
            txtRegistroICMSCST.Text = Item.Imp.ICMSCST.CodigoCST;
            txtICMSBaseValor.Text = Item.Imp.ICMSBaseValor.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtICMSBaseCalculo.Text = Item.Imp.ICMSBaseCalculo.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtICMSAliquota.Text = Item.Imp.ICMSAliquota.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtICMSValor.Text = Item.Imp.ICMSValor.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            cboICMSModalidade.SelectedIndex = Item.Imp.ICMSModalidade;
            txtICMSAliquotaCredito.Text = Item.Imp.ICMSAliquotaCredito.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtICMSDiferimento.Text = Item.Imp.ICMSAliquotaDiferimento.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtICMSBaseCalculoReducao.Text = Item.Imp.ICMSBaseCalculoReducao.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtICMSSTBaseValor.Text = Item.Imp.ICMSSTBaseValor.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtICMSSTBaseCalculo.Text = Item.Imp.ICMSSTBaseCalculo.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtICMSSTAliquota.Text = Item.Imp.ICMSSTAliquota.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtICMSSTValor.Text = Item.Imp.ICMSSTValor.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            cboICMSSTModalidade.SelectedIndex = Item.Imp.ICMSSTModalidade;
            txtICMSSTBaseCalculoReducao.Text = Item.Imp.ICMSSTBaseCalculoReducao.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtICMSSTMVA.Text = Item.Imp.ICMSSTMVA.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtICMSSTBaseCalculoRetido.Text = Item.Imp.ICMSSTBaseCalculoRetido.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            if (!Item.Imp.PISCST.CodigoCST.Equals(string.Empty))
            {
                cboPISCST.Text = $"{Item.Imp.PISCST.CodigoCST}-{Item.Imp.PISCST.NomeCST}";
            }
            txtRegistroPISCST.Text = Item.Imp.PISCST.CodigoCST;
            txtPISBaseValor.Text = Item.Imp.PISBaseValor.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtPISBaseCalculo.Text = Item.Imp.PISBaseCalculo.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtPISAliquota.Text = Item.Imp.PISAliquota.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtPISValor.Text = Item.Imp.PISValor.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            if (!Item.Imp.COFINSCST.CodigoCST.Equals(string.Empty))
            {
                cboCOFINSCST.Text = $"{Item.Imp.COFINSCST.CodigoCST}-{Item.Imp.COFINSCST.NomeCST}";
            }
            txtRegistroCOFINSCST.Text = Item.Imp.COFINSCST.CodigoCST;
            txtCOFINSBaseValor.Text = Item.Imp.COFINSBaseValor.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtCOFINSBaseCalculo.Text = Item.Imp.COFINSBaseCalculo.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtCOFINSAliquota.Text = Item.Imp.COFINSAliquota.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtCOFINSValor.Text = Item.Imp.COFINSValor.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            if (!Item.Imp.IPICST.CodigoCST.Equals(string.Empty))
            {
                cboIPICST.Text = $"{Item.Imp.IPICST.CodigoCST}-{Item.Imp.IPICST.NomeCST}";
            }
            txtRegistroIPICST.Text = Item.Imp.IPICST.CodigoCST;
            txtIPIBaseValor.Text = Item.Imp.IPIBaseValor.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtIPIBaseCalculo.Text = Item.Imp.IPIBaseCalculo.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtIPIAliquota.Text = Item.Imp.IPIAliquota.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtIPIValor.Text = Item.Imp.IPIValor.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            // Recalculation comes before the lock state. Per-CST enabling is not applied on
            // display; VerificarExclusaoLiberacao puts all fiscal boxes into a single locked or
            // unlocked state.
            ExecutarLostFocus();
            VerificarExclusaoLiberacao();
        }
        /// <summary>
        /// Drives the tax lost-focus handlers from code, with a null event argument. With no NF-e
        /// key, each handler is first called with its value box, which falls through to value =
        /// base value × rate / 100. Each handler is then called with its base value box, which
        /// derives the base percentage from the subtotal, e.g. a base of 120,00 on a subtotal of
        /// 200,00 gives 60,00%. A stored base above the subtotal makes that second call show its
        /// warning.
        /// </summary>
        private void ExecutarLostFocus()
        {
            // Os valores dos impostos só são recalculados quando a entrada não possui chave de NF-e.
            // Caso não entre nesta regra os valores já estão no campo, dado leitura.
            if (Entrada.NF.Chave.Equals(string.Empty))
            {
                ICMS_LostFocus(txtICMSValor, null);
                ICMSST_LostFocus(txtICMSSTValor, null);
                PIS_LostFocus(txtPISValor, null);
                COFINS_LostFocus(txtCOFINSValor, null);
                IPI_LostFocus(txtIPIValor, null);
            }
            ICMS_LostFocus(txtICMSBaseValor, null);
            ICMSST_LostFocus(txtICMSSTBaseValor, null);
            PIS_LostFocus(txtPISBaseValor, null);
            COFINS_LostFocus(txtCOFINSBaseValor, null);
            IPI_LostFocus(txtIPIBaseValor, null);
        }
        /// <summary>
        /// A DataHoraExclusao equal to DateTime.MinValue marks an item that is not deleted. Such an
        /// item gets unlocked fields, no deleted badge, the delete button style, and saving when
        /// isAlterar allows. A deleted item gets locked fields, saving disabled, the badge with
        /// user and time in its tooltip, and the release style.
        /// </summary>
        private void VerificarExclusaoLiberacao()
        {
            // Resets both buttons from permissions first, so the branches below only adjust that
            // state.
            VerificarPermissoesUsuario();
            if (Item.DataHoraExclusao.Equals(DateTime.MinValue))
            {
                AlterarBloqueioCampos(true);
                // The Contains checks keep the badge in leftCommands at most once, however often
                // this method runs.
                if (leftCommands.Items.Contains(btnRegistroExcluido))
                {
                    leftCommands.Items.Remove(btnRegistroExcluido);
                }
                // FindResource throws when the style key is not found in the resources in scope.
                this.btnExcluir.Style = (Style)(FindResource("BotaoExcluir"));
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
                // DateTime.ToString uses the current culture's date and time format.
                btnRegistroExcluido.ToolTip = $"REGISTRO EXCLUÍDO POR {Item.UsuarioExclusao.NomeUsuario} EM {Item.DataHoraExclusao.ToString()}";
                this.btnExcluir.Style = (Style)(FindResource("BotaoLiberar"));
            }
        }
        /// <summary>
        /// isLiberado true unlocks and false locks. Merchandise, price and quantity follow it in
        /// both modes, but the fiscal and extra value fields only in fiscal mode, so the
        /// constructor's disabled state persists otherwise. Every fiscal box gets the same state
        /// regardless of CST, and the VerificarCampos methods narrow it again only when a CST combo
        /// loses focus.
        /// </summary>
        private void AlterarBloqueioCampos(bool isLiberado)
        {
            cboMercadoria.IsEnabled = txtPreco.IsEnabled = txtQuantidade.IsEnabled = isLiberado;
            if (Parametros.Configuracao.isPodeUtilizarFiscal)
            {
                cboCFOP.IsEnabled = cboICMSCST.IsEnabled = cboICMSModalidade.IsEnabled = cboCOFINSCST.IsEnabled = cboPISCST.IsEnabled = cboIPICST.IsEnabled = cboICMSSTModalidade.IsEnabled = txtICMSBaseCalculo.IsEnabled = txtICMSBaseValor.IsEnabled = txtICMSAliquota.IsEnabled = txtICMSValor.IsEnabled = txtICMSBaseCalculoReducao.IsEnabled = txtICMSAliquotaCredito.IsEnabled = txtICMSDiferimento.IsEnabled = txtICMSSTBaseCalculo.IsEnabled = txtICMSSTBaseValor.IsEnabled = txtICMSSTAliquota.IsEnabled = txtICMSSTValor.IsEnabled = txtICMSSTBaseCalculoReducao.IsEnabled = txtICMSSTMVA.IsEnabled = txtICMSSTBaseCalculoRetido.IsEnabled = txtPISBaseCalculo.IsEnabled = txtPISBaseValor.IsEnabled = txtPISAliquota.IsEnabled = txtPISValor.IsEnabled = txtCOFINSBaseCalculo.IsEnabled = txtCOFINSBaseValor.IsEnabled = txtCOFINSAliquota.IsEnabled = txtCOFINSValor.IsEnabled = txtIPIBaseCalculo.IsEnabled = txtIPIBaseValor.IsEnabled = txtIPIAliquota.IsEnabled = txtIPIValor.IsEnabled = txtAcrescimo.IsEnabled = txtDesconto.IsEnabled = txtFrete.IsEnabled = txtSeguro.IsEnabled = txtSubtotal.IsEnabled = isLiberado;
            }
        }
        /// <summary>
        /// Collects every missing required field into one message instead of stopping at the first.
        /// Example: no merchandise code and price 0 give a message listing Mercadoria and Preço on
        /// separate lines, and false is returned. Quantity and price count as missing whenever they
        /// read as 0.
        /// </summary>
        private bool ValidarCampos()
        {
            string msg = string.Empty;
            bool isValido = true;
            // Validação mercadoria.
            if (Auxiliar.IsInt(txtRegistroMercadoria.Text).Equals(0))
            {
                msg += "\n• Mercadoria";
            }
            // Validação quantidade.
            if (Auxiliar.IsDecimal(txtQuantidade.Text).Equals(0))
            {
                msg += "\n• Quantidade";
            }
            // Validação preco.
            if (Auxiliar.IsDecimal(txtPreco.Text).Equals(0))
            {
                msg += "\n• Preço";
            }
            if (!msg.Equals(string.Empty))
            {
                Auxiliar.ExibirMensagem($"Os campos obrigátórios abaixo não foram preenchidos:{msg}", this.Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                isValido = false;
            }
            return isValido;
        }
        /// <summary>
        /// Blanks the form for a new item. Resetting the combos to -1 fires their SelectionChanged
        /// handlers when something was selected, which writes 0 into the hidden code boxes.
        /// </summary>
        private void LimparCampos()
        {
            this.Title = "Novo Item";
            txtCodigoItem.Text = txtQuantidade.Text = txtPreco.Text = txtSubtotal.Text = txtSeguro.Text = txtFrete.Text = txtICMSBaseValor.Text = txtICMSAliquota.Text = txtICMSValor.Text = txtICMSSTBaseValor.Text = txtICMSSTAliquota.Text = txtICMSSTValor.Text = txtPISBaseValor.Text = txtPISAliquota.Text = txtPISValor.Text = txtCOFINSBaseValor.Text = txtCOFINSAliquota.Text = txtCOFINSValor.Text = string.Empty;
            txtDesconto.Text = txtAcrescimo.Text = txtICMSBaseCalculo.Text = txtICMSSTBaseCalculo.Text = txtPISBaseCalculo.Text = txtCOFINSBaseCalculo.Text = txtIPIBaseCalculo.Text = txtIPIBaseValor.Text = txtIPIAliquota.Text = txtIPIValor.Text = string.Empty;
            cboMercadoria.SelectedIndex = cboCFOP.SelectedIndex = cboICMSCST.SelectedIndex = cboCOFINSCST.SelectedIndex = cboPISCST.SelectedIndex = cboIPICST.SelectedIndex = -1;
            // A new item starts with the operation's CFOP when it has one, written both as combo
            // text and as the hidden code.
            if (Operacao.CFOP.CodigoCFOP > 0)
            {
                cboCFOP.Text = $"{Operacao.CFOP.CodigoCFOP}-{Operacao.CFOP.NomeCFOP}";
                txtRegistroCFOP.Text = Operacao.CFOP.CodigoCFOP.ToString();
            }
            // The form is no longer tied to the record that was on screen; buttons and locks are
            // then recomputed from the fresh item.
            Item = new Entrada.Item();
            VerificarExclusaoLiberacao();
        }
        /// <summary>
        /// Clears the form and puts the cursor in the merchandise combo, whose lost focus fills in
        /// price and tax defaults.
        /// </summary>
        private void NovoRegistro()
        {
            LimparCampos();
            cboMercadoria.Focus();
        }
        #endregion
    }
}
