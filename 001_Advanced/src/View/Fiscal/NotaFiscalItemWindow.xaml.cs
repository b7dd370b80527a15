/*
 * Edits one line item of a fiscal note in a WPF window. The constructor receives the permission
 * set, the note and the item, binds the code lists to the combo boxes and reloads the note's
 * operation; the Loaded handler then either shows the item or clears the form for a new one.
 * Choosing a product fills its price from the default price table and, when a tax rule matches,
 * fills the CFOP, CSTs and rates, after which the LostFocus handlers keep each tax group's
 * percentage, base value and tax value in step with the subtotal. Hidden txtRegistro text boxes
 * carry the selected codes, and the Verificar methods read them to enable only the fields each CST
 * allows. Saving, deleting and restoring go through NotasFiscaisDAO, then refresh the item list of
 * an open NotaFiscalWindow.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Fiscal;
using MahApps.Metro.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Advanced.View.Fiscal
{
    using static global::Advanced.Domain.Entities.Parametros;
    /// <summary>
    ///     Lógica interna para NotaFiscalItemWindow.xaml
    /// </summary>
    public partial class NotaFiscalItemWindow : MetroWindow
    {
        /// <summary>
        /// Menu permissions for the user. isAlterar gates the save button and isExcluir gates the
        /// delete button in VerificarPermissoesUsuario and VerificarExclusaoLiberacao. The
        /// initializer keeps the property non-null before the constructor assigns it.
        /// </summary>
        private PermissaoMenu Permissao { get; set; } = new();
        /// <summary>
        /// Parent note. A Status of 100, 101 or 102 blocks new, save and delete; the messages name
        /// these authorized, cancelled and unused notes. Its Entidade, Modelo and Operacao feed the
        /// tax-rule lookup.
        /// </summary>
        private NotaFiscal NotaFiscal { get; set; } = new();
        /// <summary>
        /// Item being edited. A CodigoItem of zero marks an unsaved item. GravarRegistro copies
        /// every form value into this same object before handing it to NotasFiscaisDAO.
        /// </summary>
        private NotaFiscal.Item Item { get; set; } = new();
        /// <summary>
        /// Full operation record loaded in the constructor. Its FinalidadeNF decides whether the
        /// IPI and ICMS return fields are active, and its CFOP pre-fills new items.
        /// </summary>
        private Operacao Operacao { get; set; } = new();

        /// <summary>
        /// Stores the caller's objects, builds the controls, then fills every combo box from its
        /// DAO. Nothing is written into the fields until the Loaded event, and that step relies on
        /// these lists already being bound.
        /// </summary>
        public NotaFiscalItemWindow(PermissaoMenu permissao, NotaFiscal notaFiscal, NotaFiscal.Item item)
        {
            Permissao = permissao;
            NotaFiscal = notaFiscal;
            Item = item;

            InitializeComponent();

            // When Configuracao.CRT is 1, the ICMS list keeps only CST codes three characters
            // long. For any other value it keeps all codes of other lengths, so the user is
            // offered only one of the two code families handled in VerificarCamposICMS.
            if (Configuracao.CRT.Equals(1))
                cboICMSCST.ItemsSource = CSTsDAO.Listar(CST.Tipo.ICMS).Where(x => x.CodigoCST.Length.Equals(3));
            else
                cboICMSCST.ItemsSource = CSTsDAO.Listar(CST.Tipo.ICMS).Where(x => !x.CodigoCST.Length.Equals(3));

            // The PIS, COFINS and IPI lists are not filtered by configuration.
            cboPISCST.ItemsSource = CSTsDAO.Listar(CST.Tipo.PIS);
            cboCOFINSCST.ItemsSource = CSTsDAO.Listar(CST.Tipo.COFINS);
            cboIPICST.ItemsSource = CSTsDAO.Listar(CST.Tipo.IPI);
            cboCFOP.ItemsSource = CFOPsDAO.Listar();

            // Products are listed per size. Each entry carries both CodigoMercadoria and
            // CodigoTamanho; the size code is what GravarRegistro stores in RegistroTamanho.
            cboMercadoria.ItemsSource = MercadoriasDAO.ListarMercadoriasTamanhos();

            // Looked up again by the note's operation code, so the window has the full record with
            // FinalidadeNF and the default CFOP.
            Operacao = OperacoesDAO.Recuperar(NotaFiscal.Operacao.CodigoOperacao.ToString());
        }

        /// <summary>
        /// Resolves what was typed in the product box, prices it and pulls tax defaults. Typing a
        /// number selects the product with that CodigoMercadoria. If no product matches, FindIndex
        /// gives -1, and both the box and the hidden code are cleared.
        /// </summary>
        private void cboMercadoria_LostFocus(object sender, RoutedEventArgs e)
        {
            var arrayMercadorias = cboMercadoria.Items.Cast<MercadoriaTamanho>().ToList();
            // A numeric entry is treated as a product code. A zero result leaves the current
            // selection as it is, so picking an entry from the list still works.
            var codigo = Auxiliar.IsInt(cboMercadoria.Text);

            if (!codigo.Equals(0))
                cboMercadoria.SelectedIndex = arrayMercadorias.FindIndex(i => i.CodigoMercadoria.Equals(codigo));

            // Index -1 means no product was resolved. Clearing txtRegistroMercadoria makes the tax
            // lookup below stop at its early return.
            if (cboMercadoria.SelectedIndex.Equals(-1))
            {
                cboMercadoria.Text = txtRegistroMercadoria.Text = string.Empty;
            }
            else
            {
                // The price comes from the default price table for this product and size, not from
                // any stored item value, so leaving the box replaces whatever price was shown.
                var result = arrayMercadorias[cboMercadoria.SelectedIndex];
                var preco = TabelasPrecoDAO
                    .RecuperarMercadoria(Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco, result.CodigoMercadoria, result.CodigoTamanho).Preco;

                txtPreco.Text = preco.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                // Here the subtotal is only quantity times the new price, e.g. 3 × 12,50 = 37,50.
                // Discount, freight, insurance and other charges are applied only when
                // Valor_LostFocus next runs. The step is skipped while the quantity is zero.
                if (!Auxiliar.IsDecimal(txtQuantidade.Text).Equals(0))
                    txtSubtotal.Text = (Auxiliar.IsDecimal(txtQuantidade.Text) * Auxiliar.IsDecimal(txtPreco.Text)).ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            }

            // Tax defaults need a product code in the hidden field. cboMercadoria_SelectionChanged
            // keeps that field in step with the selection; with a zero code the method returns
            // here.
            if (Auxiliar.IsInt(txtRegistroMercadoria.Text).Equals(0)) return;
            var registroGrupoFiscal = MercadoriasDAO.Recuperar(Auxiliar.IsInt(txtRegistroMercadoria.Text).ToString()).GrupoFiscal.CodigoGrupoFiscal;
            // Recipient category passed to the lookup: 2 when the CpfCnpj text is 14 characters
            // long, and 1 for any other length.
            var cpfcnpj = NotaFiscal.Entidade.CpfCnpj.Length.Equals(14) ? 2 : 1;
            var estado = NotaFiscal.Entidade.Endereco.Cidade.Estado;
            // When the recipient has no state and the note's Modelo is 65, the configured default
            // city's state is used. With an empty state and any other model, the empty string goes
            // to the lookup.
            if (estado.Equals(string.Empty))
                if (NotaFiscal.Modelo.Equals(65))
                    estado = Configuracao.CidadePadrao.Estado;

            // The tax rule is chosen by fiscal group, recipient category, state and operation. A
            // CodigoImposto of zero or less means no rule matched, and the form keeps its current
            // tax values.
            var imposto = ImpostosDAO.RecuperarPorParametros(registroGrupoFiscal, cpfcnpj, estado, NotaFiscal.Operacao.CodigoOperacao);

            if (imposto.CodigoImposto > 0)
            {
                // The CST and CFOP boxes always take the rule's codes. The hidden txtRegistro CST
                // fields are written directly alongside the combo text, because those fields are
                // what the save and the Verificar methods read.
                cboCFOP.Text = $"{imposto.CFOP.CodigoCFOP}-{imposto.CFOP.NomeCFOP}";
                cboCOFINSCST.Text = imposto.COFINSCST.CodigoCST + "-" + imposto.COFINSCST.NomeCST;
                txtRegistroCOFINSCST.Text = imposto.COFINSCST.CodigoCST;
                // Rates and bases are written only into fields whose current value is zero, so
                // figures the user already typed survive a product change. The two modality combos
                // and the ST rate are always overwritten.
                if (Auxiliar.IsDecimal(txtCOFINSAliquota.Text).Equals(0)) txtCOFINSAliquota.Text = imposto.COFINSAliquota.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                if (Auxiliar.IsDecimal(txtCOFINSBaseCalculo.Text).Equals(0)) txtCOFINSBaseCalculo.Text = imposto.COFINSBaseCalculo.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                cboPISCST.Text = imposto.PISCST.CodigoCST + "-" + imposto.PISCST.NomeCST;
                txtRegistroPISCST.Text = imposto.PISCST.CodigoCST;
                if (Auxiliar.IsDecimal(txtPISAliquota.Text).Equals(0)) txtPISAliquota.Text = imposto.PISAliquota.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                if (Auxiliar.IsDecimal(txtPISBaseCalculo.Text).Equals(0)) txtPISBaseCalculo.Text = imposto.PISBaseCalculo.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                cboIPICST.Text = imposto.IPICST.CodigoCST + "-" + imposto.IPICST.NomeCST;
                txtRegistroIPICST.Text = imposto.IPICST.CodigoCST;
                if (Auxiliar.IsDecimal(txtIPIAliquota.Text).Equals(0)) txtIPIAliquota.Text = imposto.IPIAliquota.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                if (Auxiliar.IsDecimal(txtIPIBaseCalculo.Text).Equals(0)) txtIPIBaseCalculo.Text = imposto.IPIBaseCalculo.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                cboICMSCST.Text = imposto.ICMSCST.CodigoCST + "-" + imposto.ICMSCST.NomeCST;
                txtRegistroICMSCST.Text = imposto.ICMSCST.CodigoCST;
                // The modality is applied as a list index, so the order of items in
                // cboICMSModalidade must match the numbering stored in the rule; GravarRegistro
                // saves it back as an index.
                cboICMSModalidade.SelectedIndex = imposto.ICMSModalidade;
                if (Auxiliar.IsDecimal(txtICMSAliquota.Text).Equals(0)) txtICMSAliquota.Text = imposto.ICMSAliquota.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                if (Auxiliar.IsDecimal(txtICMSBaseCalculo.Text).Equals(0)) txtICMSBaseCalculo.Text = imposto.ICMSBaseCalculo.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                if (Auxiliar.IsDecimal(txtICMSBaseCalculoReducao.Text).Equals(0)) txtICMSBaseCalculoReducao.Text = imposto.ICMSBaseCalculoReducao.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                if (Auxiliar.IsDecimal(txtICMSAliquotaCredito.Text).Equals(0)) txtICMSAliquotaCredito.Text = imposto.ICMSAliquotaCredito.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                if (Auxiliar.IsDecimal(txtICMSDiferimento.Text).Equals(0)) txtICMSDiferimento.Text = imposto.ICMSAliquotaDiferimento.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                cboICMSSTModalidade.SelectedIndex = imposto.ICMSSTModalidade;
                txtICMSSTAliquota.Text = imposto.ICMSSTAliquota.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                if (Auxiliar.IsDecimal(txtICMSSTBaseCalculo.Text).Equals(0)) txtICMSSTBaseCalculo.Text = imposto.ICMSSTBaseCalculo.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                if (Auxiliar.IsDecimal(txtICMSSTBaseCalculoReducao.Text).Equals(0)) txtICMSSTBaseCalculoReducao.Text = imposto.ICMSSTBaseCalculoReducao.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                if (Auxiliar.IsDecimal(txtICMSSTMVA.Text).Equals(0)) txtICMSSTMVA.Text = imposto.ICMSSTMVA.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                if (Auxiliar.IsDecimal(txtICMSSTBaseCalculoRetido.Text).Equals(0)) txtICMSSTBaseCalculoRetido.Text = imposto.ICMSSTBaseCalculoRetido.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));

                // Replays the tax LostFocus handlers so that base values and tax values are
                // recomputed from the defaults just filled in.
                ExecutarLostFocus();
            }


        }

        /// <summary>
        /// Mirrors the selected product's code into the hidden field. The field is reset to "0"
        /// first, so a cleared or non-product selection leaves zero instead of the previous code.
        /// </summary>
        private void cboMercadoria_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txtRegistroMercadoria.Text = "0";

            if (cboMercadoria.SelectedValue is not MercadoriaTamanho result) return;
            txtRegistroMercadoria.Text = result.CodigoMercadoria.ToString();
        }

        /// <summary>
        /// Same mirroring pattern as the product box, for the CFOP code that GravarRegistro reads.
        /// </summary>
        private void cboCFOP_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txtRegistroCFOP.Text = "0";

            if (cboCFOP.SelectedValue is not CFOP result) return;
            txtRegistroCFOP.Text = result.CodigoCFOP.ToString();
        }

        /// <summary>
        /// A typed number is matched against CodigoCFOP as an integer. No match gives index -1,
        /// which clears both the box text and the hidden code, so the save does not pick up a stale
        /// CFOP.
        /// </summary>
        private void cboCFOP_LostFocus(object sender, RoutedEventArgs e)
        {
            var codigo = Auxiliar.IsInt(cboCFOP.Text);

            if (!codigo.Equals(0))
            {
                var arrayCFOPs = cboCFOP.Items.Cast<CFOP>().ToList();
                cboCFOP.SelectedIndex = arrayCFOPs.FindIndex(i => i.CodigoCFOP.Equals(codigo));
            }

            if (cboCFOP.SelectedIndex.Equals(-1))
            {
                cboCFOP.Text = txtRegistroCFOP.Text = string.Empty;
            }
        }

        /// <summary>
        /// The toolbar buttons and the F2, F3 and F4 keys in MetroWindow_KeyDown call the same
        /// three methods. For that reason each method repeats its own enabled and status checks
        /// instead of relying on the button state.
        /// </summary>
        private void btnNovo_Click(object sender, RoutedEventArgs e)
        {
            NovoRegistro();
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
        /// Same mirroring pattern as the product box. VerificarCamposICMS compares against the
        /// hidden ICMS CST text, not the combo text.
        /// </summary>
        private void cboICMSCST_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txtRegistroICMSCST.Text = "0";

            if (cboICMSCST.SelectedValue is not CST result) return;
            txtRegistroICMSCST.Text = result.CodigoCST.ToString();
        }

        /// <summary>
        /// Unlike the CFOP box, the typed text is compared to CodigoCST as a string, so it must
        /// equal the stored code exactly, including any leading zeros. The integer parse only
        /// decides whether a search runs at all.
        /// </summary>
        private void cboICMSCST_LostFocus(object sender, RoutedEventArgs e)
        {
            string codigo = cboICMSCST.Text;

            if (!Auxiliar.IsInt(codigo).Equals(0))
            {
                var arrayCSTs = cboICMSCST.Items.Cast<CST>().ToList();
                cboICMSCST.SelectedIndex = arrayCSTs.FindIndex(i => i.CodigoCST.Equals(codigo));
            }

            if (cboICMSCST.SelectedIndex.Equals(-1))
            {
                cboICMSCST.Text = txtRegistroICMSCST.Text = string.Empty;
            }

            // Runs after the clearing step, so an unresolved CST leaves an empty code, and
            // VerificarCamposICMS then disables every ICMS and ST field.
            VerificarCamposICMS();
        }
        /// <summary>
        /// Keeps the hidden PIS CST code in step with the selection, using "0" when nothing valid
        /// is selected.
        /// </summary>
        private void cboPISCST_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txtRegistroPISCST.Text = "0";

            if (cboPISCST.SelectedValue is not CST result) return;
            txtRegistroPISCST.Text = result.CodigoCST.ToString();
        }

        /// <summary>
        /// Same exact-string lookup as the ICMS CST box. Afterwards VerificarCamposPIS works out
        /// again which PIS fields are editable.
        /// </summary>
        private void cboPISCST_LostFocus(object sender, RoutedEventArgs e)
        {
            string codigo = cboPISCST.Text;

            if (!Auxiliar.IsInt(codigo).Equals(0))
            {
                var arrayCSTs = cboPISCST.Items.Cast<CST>().ToList();
                cboPISCST.SelectedIndex = arrayCSTs.FindIndex(i => i.CodigoCST.Equals(codigo));
            }

            if (cboPISCST.SelectedIndex.Equals(-1))
            {
                cboPISCST.Text = txtRegistroPISCST.Text = string.Empty;
            }

            // When the hidden code has been cleared to empty, VerificarCamposPIS enables the PIS
            // fields, because only codes 04 to 09 switch them off.
            VerificarCamposPIS();
        }

        /// <summary>
        /// Keeps the hidden COFINS CST code in step with the selection, using "0" when nothing
        /// valid is selected.
        /// </summary>
        private void cboCOFINSCST_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txtRegistroCOFINSCST.Text = "0";

            if (cboCOFINSCST.SelectedValue is not CST result) return;
            txtRegistroCOFINSCST.Text = result.CodigoCST.ToString();
        }

        /// <summary>
        /// Same exact-string lookup as the other CST boxes, applied to COFINS.
        /// </summary>
        private void cboCOFINSCST_LostFocus(object sender, RoutedEventArgs e)
        {
            string codigo = cboCOFINSCST.Text;

            if (!Auxiliar.IsInt(codigo).Equals(0))
            {
                var arrayCSTs = cboCOFINSCST.Items.Cast<CST>().ToList();
                cboCOFINSCST.SelectedIndex = arrayCSTs.FindIndex(i => i.CodigoCST.Equals(codigo));
            }

            if (cboCOFINSCST.SelectedIndex.Equals(-1))
            {
                cboCOFINSCST.Text = txtRegistroCOFINSCST.Text = string.Empty;
            }

            // As with PIS, an empty code enables the COFINS fields, since only 04 to 09 disable
            // them.
            VerificarCamposCOFINS();
        }

        /// <summary>
        /// Esc closes the window, F2 starts a new item, F3 saves and F4 deletes. Each branch
        /// returns, so one key press triggers exactly one action.
        /// </summary>
        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                Close();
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
            }
        }

        /// <summary>
        /// Permissions are applied first, then CodigoItem decides the path. A nonzero code displays
        /// the item that was passed in. Zero starts a blank item through NovoRegistro, which also
        /// applies the note-status checks.
        /// </summary>
        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            VerificarPermissoesUsuario();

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
        /// Shared handler for the value text boxes; the sender's Name picks the branch. It
        /// reformats the box that lost focus and always ends by recomputing the subtotal from
        /// quantity, price, discount and charges.
        /// </summary>
        private void Valor_LostFocus(object sender, RoutedEventArgs e)
        {
            // Boxes other than quantity and price get two-decimal pt-BR formatting. Quantity keeps
            // up to four decimals and price up to eight, through custom patterns that format with
            // the current culture rather than pt-BR.
            if (sender is TextBox && !(sender as TextBox)!.Name.Equals(txtQuantidade.Name)
                                  && !(sender as TextBox)!.Name.Equals(txtPreco.Name))
                (sender as TextBox)!.Text = Auxiliar.IsDecimal((sender as TextBox)!.Text).ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));

            if ((sender as TextBox)!.Name.Equals(txtQuantidade.Name))
                txtQuantidade.Text = $"{Auxiliar.IsDecimal(txtQuantidade.Text):#,0.00##}";
            else if ((sender as TextBox)!.Name.Equals(txtPreco.Name))
                txtPreco.Text = $"{Auxiliar.IsDecimal(txtPreco.Text):#,0.00######}";
            else if ((sender as TextBox)!.Name.Equals(txtSubtotal.Name))
            {
                // Editing the subtotal works the unit price back out: price = (subtotal + discount
                // − other − insurance − freight) / quantity. With subtotal 21,50, discount 1,
                // other 0,50, freight 2 and quantity 2, price = 20 / 2 = 10. The step is skipped
                // when quantity or subtotal is zero, so there is no division by zero.
                if (!Auxiliar.IsDecimal(txtQuantidade.Text).Equals(0))
                {
                    if (!Auxiliar.IsDecimal(txtSubtotal.Text).Equals(0))
                    {
                        txtPreco.Text = $"{((Auxiliar.IsDecimal(txtSubtotal.Text) + Auxiliar.IsDecimal(txtDesconto.Text) - Auxiliar.IsDecimal(txtOutros.Text) -
                                                  Auxiliar.IsDecimal(txtSeguro.Text) - Auxiliar.IsDecimal(txtFrete.Text)) /
                                                 Auxiliar.IsDecimal(txtQuantidade.Text)):#,0.00######}";
                    }
                }
            }

            // Calcular Subtotal
            txtSubtotal.Text = (Auxiliar.IsDecimal(txtQuantidade.Text) * Auxiliar.IsDecimal(txtPreco.Text)
                                                                       - Auxiliar.IsDecimal(txtDesconto.Text) +
                                                                       Auxiliar.IsDecimal(txtOutros.Text) +
                                                                       Auxiliar.IsDecimal(txtSeguro.Text) +
                                                                       Auxiliar.IsDecimal(txtFrete.Text)).ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
        }

        /// <summary>
        /// Keeps the ICMS percentage, base value and tax value consistent. Editing the base
        /// percentage sets base value = subtotal × % / 100. Editing the base value sets the
        /// percentage back from it. Every edit that passes the range checks ends with tax value =
        /// base value × rate / 100.
        /// </summary>
        private void ICMS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
                (sender as TextBox)!.Text = Auxiliar.IsDecimal((sender as TextBox)!.Text).ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));

            // The sender is matched by its control name string. A text box whose name matches no
            // branch still gets reformatted and triggers the final tax-value recomputation.
            if ((sender as TextBox)!.Name.Equals("txtICMSBaseCalculo"))
            {
                // Out-of-range input shows a message and returns before any recomputation, so the
                // other fields keep their previous values; the rejected value stays in the box,
                // already reformatted.
                if (Auxiliar.IsDecimal(txtICMSBaseCalculo.Text) < 0 || Auxiliar.IsDecimal(txtICMSBaseCalculo.Text) > 100)
                {
                    Auxiliar.ExibirMensagem("Valor da base de cálculo (%) do ICMS não pode ser menor que 0 ou maior que 100.", Title);
                    return;
                }

                txtICMSBaseCalculo.Text = Auxiliar.IsDecimal(txtICMSBaseCalculo.Text)
                    .ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                // Example: a subtotal of 200,00 and a base of 60% give a base value of 120,00.
                txtICMSBaseValor.Text = (Auxiliar.IsDecimal(txtSubtotal.Text) * Auxiliar.IsDecimal(txtICMSBaseCalculo.Text) / 100).ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            }
            else if ((sender as TextBox)!.Name.Equals("txtICMSBaseValor"))
            {
                // A base value above the subtotal is rejected. Otherwise a nonzero base value is
                // turned back into a percentage, e.g. 150,00 of 200,00 gives 75,00%. A zero base
                // value keeps the old percentage.
                if (Auxiliar.IsDecimal(txtICMSBaseValor.Text) > Auxiliar.IsDecimal(txtSubtotal.Text))
                {
                    Auxiliar.ExibirMensagem("Valor da base (R$) do ICMS não pode ser maior que o subtotal do produto.", Title);
                    return;
                }

                if (!Auxiliar.IsDecimal(txtICMSBaseValor.Text).Equals(0))
                {
                    txtICMSBaseCalculo.Text = (Auxiliar.IsDecimal(txtICMSBaseValor.Text) / Auxiliar.IsDecimal(txtSubtotal.Text) * 100).ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                }
            }
            else if ((sender as TextBox)!.Name.Equals("txtICMSAliquota"))
            {
                if (Auxiliar.IsDecimal(txtICMSAliquota.Text) < 0 || Auxiliar.IsDecimal(txtICMSAliquota.Text) > 100)
                {
                    Auxiliar.ExibirMensagem("Valor da alíquota (%) do ICMS não pode ser menor que 0 ou maior que 100.", Title);
                    return;
                }
            }

            // Final step for every accepted edit, including senders that match no branch. Example:
            // a base value of 120,00 at an 18% rate gives 21,60.
            txtICMSValor.Text = (Auxiliar.IsDecimal(txtICMSBaseValor.Text) * Auxiliar.IsDecimal(txtICMSAliquota.Text) / 100)
                .ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
        }

        /// <summary>
        /// Same three-way logic as ICMS_LostFocus, applied to the substitution fields with their
        /// own messages. The ST base value is also derived from the item subtotal, not from the
        /// ICMS base value.
        /// </summary>
        private void ICMSST_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
                (sender as TextBox)!.Text = Auxiliar.IsDecimal((sender as TextBox)!.Text).ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));

            if ((sender as TextBox)!.Name.Equals("txtICMSSTBaseCalculo"))
            {
                if (Auxiliar.IsDecimal(txtICMSSTBaseCalculo.Text) < 0 || Auxiliar.IsDecimal(txtICMSSTBaseCalculo.Text) > 100)
                {
                    Auxiliar.ExibirMensagem("Valor da base de cálculo (%) do ICMS Substituição não pode ser menor que 0 ou maior que 100.", Title);
                    return;
                }

                txtICMSSTBaseCalculo.Text = Auxiliar.IsDecimal(txtICMSSTBaseCalculo.Text)
                    .ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                txtICMSSTBaseValor.Text = (Auxiliar.IsDecimal(txtSubtotal.Text) * Auxiliar.IsDecimal(txtICMSSTBaseCalculo.Text) / 100).ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            }
            else if ((sender as TextBox)!.Name.Equals("txtICMSSTBaseValor"))
            {
                if (Auxiliar.IsDecimal(txtICMSSTBaseValor.Text) > Auxiliar.IsDecimal(txtSubtotal.Text))
                {
                    Auxiliar.ExibirMensagem("Valor da base (R$) do ICMS Substituição não pode ser maior que o subtotal do produto.", Title);
                    return;
                }

                if (!Auxiliar.IsDecimal(txtICMSSTBaseValor.Text).Equals(0))
                {
                    txtICMSSTBaseCalculo.Text = (Auxiliar.IsDecimal(txtICMSSTBaseValor.Text) / Auxiliar.IsDecimal(txtSubtotal.Text) * 100).ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                }
            }
            else if ((sender as TextBox)!.Name.Equals("txtICMSSTAliquota"))
            {
                if (Auxiliar.IsDecimal(txtICMSSTAliquota.Text) < 0 || Auxiliar.IsDecimal(txtICMSSTAliquota.Text) > 100)
                {
                    Auxiliar.ExibirMensagem("Valor da alíquota (%) do ICMS Substituição não pode ser menor que 0 ou maior que 100.", Title);
                    return;
                }
            }

            // The MVA and base-reduction fields play no part in this calculation; only the ST base
            // value and the ST rate produce the ST tax value.
            txtICMSSTValor.Text = (Auxiliar.IsDecimal(txtICMSSTBaseValor.Text) * Auxiliar.IsDecimal(txtICMSSTAliquota.Text) / 100)
                .ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
        }

        /// <summary>
        /// Same logic as ICMS_LostFocus for the PIS fields. Percentage and base value are derived
        /// from each other against the subtotal, and the PIS value is base value × rate / 100.
        /// </summary>
        private void PIS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
                (sender as TextBox)!.Text = Auxiliar.IsDecimal((sender as TextBox)!.Text).ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));

            if ((sender as TextBox)!.Name.Equals("txtPISBaseCalculo"))
            {
                if (Auxiliar.IsDecimal(txtPISBaseCalculo.Text) < 0 || Auxiliar.IsDecimal(txtPISBaseCalculo.Text) > 100)
                {
                    Auxiliar.ExibirMensagem("Valor da base de cálculo (%) do PIS não pode ser menor que 0 ou maior que 100.", Title);
                    return;
                }

                txtPISBaseCalculo.Text = Auxiliar.IsDecimal(txtPISBaseCalculo.Text)
                    .ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                txtPISBaseValor.Text = (Auxiliar.IsDecimal(txtSubtotal.Text) * Auxiliar.IsDecimal(txtPISBaseCalculo.Text) / 100).ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            }
            else if ((sender as TextBox)!.Name.Equals("txtPISBaseValor"))
            {
                if (Auxiliar.IsDecimal(txtPISBaseValor.Text) > Auxiliar.IsDecimal(txtSubtotal.Text))
                {
                    Auxiliar.ExibirMensagem("Valor da base (R$) do PIS não pode ser maior que o subtotal do produto.", Title);
                    return;
                }

                if (!Auxiliar.IsDecimal(txtPISBaseValor.Text).Equals(0))
                {
                    txtPISBaseCalculo.Text = (Auxiliar.IsDecimal(txtPISBaseValor.Text) / Auxiliar.IsDecimal(txtSubtotal.Text) * 100).ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                }
            }
            else if ((sender as TextBox)!.Name.Equals("txtPISAliquota"))
            {
                if (Auxiliar.IsDecimal(txtPISAliquota.Text) < 0 || Auxiliar.IsDecimal(txtPISAliquota.Text) > 100)
                {
                    Auxiliar.ExibirMensagem("Valor da alíquota (%) do PIS não pode ser menor que 0 ou maior que 100.", Title);
                    return;
                }
            }

            txtPISValor.Text = (Auxiliar.IsDecimal(txtPISBaseValor.Text) * Auxiliar.IsDecimal(txtPISAliquota.Text) / 100)
                .ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
        }

        /// <summary>
        /// Same logic as ICMS_LostFocus for the COFINS fields, with the same 0–100 limits and the
        /// same check that the base value does not exceed the subtotal.
        /// </summary>
        private void COFINS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
                (sender as TextBox)!.Text = Auxiliar.IsDecimal((sender as TextBox)!.Text).ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));

            if ((sender as TextBox)!.Name.Equals("txtCOFINSBaseCalculo"))
            {
                if (Auxiliar.IsDecimal(txtCOFINSBaseCalculo.Text) < 0 || Auxiliar.IsDecimal(txtCOFINSBaseCalculo.Text) > 100)
                {
                    Auxiliar.ExibirMensagem("Valor da base de cálculo (%) do COFINS não pode ser menor que 0 ou maior que 100.", Title);
                    return;
                }

                txtCOFINSBaseCalculo.Text = Auxiliar.IsDecimal(txtCOFINSBaseCalculo.Text)
                    .ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                txtCOFINSBaseValor.Text = (Auxiliar.IsDecimal(txtSubtotal.Text) * Auxiliar.IsDecimal(txtCOFINSBaseCalculo.Text) / 100).ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            }
            else if ((sender as TextBox)!.Name.Equals("txtCOFINSBaseValor"))
            {
                if (Auxiliar.IsDecimal(txtCOFINSBaseValor.Text) > Auxiliar.IsDecimal(txtSubtotal.Text))
                {
                    Auxiliar.ExibirMensagem("Valor da base (R$) do COFINS não pode ser maior que o subtotal do produto.", Title);
                    return;
                }

                if (!Auxiliar.IsDecimal(txtCOFINSBaseValor.Text).Equals(0))
                {
                    txtCOFINSBaseCalculo.Text = (Auxiliar.IsDecimal(txtCOFINSBaseValor.Text) / Auxiliar.IsDecimal(txtSubtotal.Text) * 100).ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                }
            }
            else if ((sender as TextBox)!.Name.Equals("txtCOFINSAliquota"))
            {
                if (Auxiliar.IsDecimal(txtCOFINSAliquota.Text) < 0 || Auxiliar.IsDecimal(txtCOFINSAliquota.Text) > 100)
                {
                    Auxiliar.ExibirMensagem("Valor da alíquota (%) do COFINS não pode ser menor que 0 ou maior que 100.", Title);
                    return;
                }
            }

            txtCOFINSValor.Text = (Auxiliar.IsDecimal(txtCOFINSBaseValor.Text) * Auxiliar.IsDecimal(txtCOFINSAliquota.Text) / 100)
                .ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
        }
        /// <summary>
        /// Keeps the hidden IPI CST code in step with the selection, using "0" when nothing valid
        /// is selected.
        /// </summary>
        private void cboIPICST_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txtRegistroIPICST.Text = "0";

            if (cboIPICST.SelectedValue is not CST result) return;
            txtRegistroIPICST.Text = result.CodigoCST.ToString();
        }

        /// <summary>
        /// Same exact-string CST lookup as the other tax boxes, followed by VerificarCamposIPI to
        /// enable or disable the IPI fields.
        /// </summary>
        private void cbIPICST_LostFocus(object sender, RoutedEventArgs e)
        {
            string codigo = cboIPICST.Text;

            if (!Auxiliar.IsInt(codigo).Equals(0))
            {
                var arrayCSTs = cboIPICST.Items.Cast<CST>().ToList();
                cboIPICST.SelectedIndex = arrayCSTs.FindIndex(i => i.CodigoCST.Equals(codigo));
            }

            if (cboIPICST.SelectedIndex.Equals(-1))
            {
                cboIPICST.Text = txtRegistroIPICST.Text = string.Empty;
            }

            VerificarCamposIPI();
        }

        /// <summary>
        /// Same calculation as the other tax groups, applied to IPI. Example: a subtotal of 500,00
        /// with a 100% base and a 10% rate gives an IPI value of 50,00.
        /// </summary>
        private void IPI_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
                (sender as TextBox)!.Text = Auxiliar.IsDecimal((sender as TextBox)!.Text).ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));

            if ((sender as TextBox)!.Name.Equals("txtIPIBaseCalculo"))
            {
                if (Auxiliar.IsDecimal(txtIPIBaseCalculo.Text) < 0 || Auxiliar.IsDecimal(txtIPIBaseCalculo.Text) > 100)
                {
                    Auxiliar.ExibirMensagem("Valor da base de cálculo (%) do IPI não pode ser menor que 0 ou maior que 100.", Title);
                    return;
                }

                txtIPIBaseCalculo.Text = Auxiliar.IsDecimal(txtIPIBaseCalculo.Text)
                    .ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                txtIPIBaseValor.Text = (Auxiliar.IsDecimal(txtSubtotal.Text) * Auxiliar.IsDecimal(txtIPIBaseCalculo.Text) / 100).ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            }
            else if ((sender as TextBox)!.Name.Equals("txtIPIBaseValor"))
            {
                if (Auxiliar.IsDecimal(txtIPIBaseValor.Text) > Auxiliar.IsDecimal(txtSubtotal.Text))
                {
                    Auxiliar.ExibirMensagem("Valor da base (R$) do IPI não pode ser maior que o subtotal do produto.", Title);
                    return;
                }

                if (!Auxiliar.IsDecimal(txtIPIBaseValor.Text).Equals(0))
                {
                    txtIPIBaseCalculo.Text = (Auxiliar.IsDecimal(txtIPIBaseValor.Text) / Auxiliar.IsDecimal(txtSubtotal.Text) * 100).ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                }
            }
            else if ((sender as TextBox)!.Name.Equals("txtIPIAliquota"))
            {
                if (Auxiliar.IsDecimal(txtIPIAliquota.Text) < 0 || Auxiliar.IsDecimal(txtIPIAliquota.Text) > 100)
                {
                    Auxiliar.ExibirMensagem("Valor da alíquota (%) do IPI não pode ser menor que 0 ou maior que 100.", Title);
                    return;
                }
            }

            txtIPIValor.Text = (Auxiliar.IsDecimal(txtIPIBaseValor.Text) * Auxiliar.IsDecimal(txtIPIAliquota.Text) / 100)
                .ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
        }


        /// <summary>
        /// Converts a return percentage into the returned IPI amount. It does nothing unless the
        /// operation's purpose is Devolucao and the sender is the percentage box, which also turns
        /// the replay from ExecutarLostFocus into a no-op for other operations.
        /// </summary>
        private void IPIDevolucaoPercentual_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Operacao.FinalidadeNF != Operacao.Finalidade.Devolucao)
                return;

            if (sender is not TextBox textBox || textBox.Name != "txtIPIDevolucaoPercentual")
                return;

            var totalIPI = Auxiliar.Normalize(Auxiliar.IsDecimal(txtIPIDevolucaoTotal.Text));

            // The percentage must be within 0–100 and the total must not be negative. A failed
            // check shows the message and leaves the typed text unformatted.
            if (Auxiliar.IsDecimal(txtIPIDevolucaoPercentual.Text) < 0 || Auxiliar.IsDecimal(txtIPIDevolucaoPercentual.Text) > 100 || totalIPI < 0)
            {
                Auxiliar.ExibirMensagem("Valor do percentual (%) de devolução do IPI não pode ser menor que 0 ou maior que 100, E o total do IPI deve ser preenchido.", Title);
                return;
            }

            var percentual = Auxiliar.Normalize(Auxiliar.IsDecimal((sender as TextBox)!.Text));
            textBox.Text = percentual.ToString("N2", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));

            // Amount = percentage × total / 100, rounded to two places, so 40% of 50,00 gives
            // 20,00. With a total of zero, the amount box is not touched.
            if (totalIPI > 0)
            {
                var valorDevolvido = Auxiliar.Normalize(Math.Round((percentual * totalIPI) / 100, 2));
                txtIPIDevolucaoValor.Text = valorDevolvido.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            }
        }

        /// <summary>
        /// Reverse of the percentage handler: a returned IPI amount gives back its percentage of
        /// the total. It runs only for Devolucao operations, and only when the sender is the amount
        /// box.
        /// </summary>
        private void IPIDevolucaoValor_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Operacao.FinalidadeNF != Operacao.Finalidade.Devolucao)
                return;

            if (sender is not TextBox textBox || textBox.Name != "txtIPIDevolucaoValor")
                return;

            // The upper bound uses the Preco and Quantidade stored on the Item object, which
            // GravarRegistro updates only on save, not the values currently typed in the form. An
            // empty total box also fails the check.
            var temErroValorIPI = Auxiliar.IsDecimal(txtIPIDevolucaoValor.Text) < 0 ||
                                  Auxiliar.IsDecimal(txtIPIDevolucaoValor.Text) > Item.Preco * Item.Quantidade ||
                                  string.IsNullOrEmpty(txtIPIDevolucaoTotal.Text);

            if (temErroValorIPI)
            {
                Auxiliar.ExibirMensagem(
                    "Valor de devolução do IPI não pode ser menor que 0 ou maior que o Valor do IPI descrito, E o total do IPI deve ser preenchido.",
                    Title
                );
                return;
            }

            var valorDevolvido = Auxiliar.Normalize(Auxiliar.IsDecimal(textBox.Text));
            var totalIPI = Auxiliar.Normalize(Auxiliar.IsDecimal(txtIPIDevolucaoTotal.Text));

            // Both values must be positive: 20,00 returned out of a 50,00 total gives 40,00%.
            // Otherwise the typed amount is left as entered and the percentage is not changed.
            if (valorDevolvido > 0 && totalIPI > 0)
            {
                textBox.Text = valorDevolvido.ToString("N2", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
                var percentual = Auxiliar.Normalize(Math.Round((valorDevolvido / Auxiliar.Normalize(Auxiliar.IsDecimal(txtIPIDevolucaoTotal.Text))) * 100, 2));
                txtIPIDevolucaoPercentual.Text = percentual.ToString("N2", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            }
        }



        /// <summary>
        /// Only reformats the return total to two pt-BR decimals. Blank or whitespace-only text is
        /// left untouched.
        /// </summary>
        private void TotalIPIDevolucao_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is not TextBox textBox || string.IsNullOrWhiteSpace(textBox.Text))
                return;

            var valorNormalizado = Auxiliar.Normalize(Auxiliar.IsDecimal(textBox.Text));
            textBox.Text = valorNormalizado.ToString("N2", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
        }


        #region METODOS

        ///****************************************************************************
        /// '\\CAMPOS||'
        ///****************************************************************************

        private void VerificarCamposICMS()
        {
            // Every ICMS and ICMS ST field starts disabled, then the CST held in
            // txtRegistroICMSCST enables only its subset. Codes 40, 41, 50 and 102, and any code
            // not listed, leave all of them disabled.
            cboICMSModalidade.IsEnabled = txtICMSAliquota.IsEnabled = txtICMSBaseCalculo.IsEnabled = txtICMSBaseCalculoReducao.IsEnabled
                = txtICMSValor.IsEnabled = txtICMSBaseValor.IsEnabled = txtICMSAliquotaCredito.IsEnabled = txtICMSDiferimento.IsEnabled
                    = cboICMSSTModalidade.IsEnabled = txtICMSSTBaseCalculo.IsEnabled = txtICMSSTAliquota.IsEnabled = txtICMSSTBaseCalculoReducao.IsEnabled
                        = txtICMSSTMVA.IsEnabled = txtICMSSTValor.IsEnabled = txtICMSSTBaseValor.IsEnabled = txtICMSSTBaseCalculoRetido.IsEnabled = false;

            // Two-digit codes go through this chain and three-digit codes through the separate
            // chain below. Because the codes are compared as whole strings, a code can match at
            // most one branch across both chains.
            if (txtRegistroICMSCST.Text.Equals("00"))
            {
                cboICMSModalidade.IsEnabled = true; //Modalidade de determinação da BC do ICMS
                txtICMSAliquota.IsEnabled = true; //Alíquota do imposto
                txtICMSBaseCalculo.IsEnabled = true; //Percentual BC do ICMS
            }
            else if (txtRegistroICMSCST.Text.Equals("10"))
            {
                cboICMSModalidade.IsEnabled = true; //Modalidade de determinação da BC do ICMS
                txtICMSBaseCalculo.IsEnabled = true; //Percentual BC do ICMS
                txtICMSAliquota.IsEnabled = true; //Alíquota do imposto
                cboICMSSTModalidade.IsEnabled = true; //Modalidade de determinação da BC do ICMS (ST)
                txtICMSSTAliquota.IsEnabled = true; //Alíquota do imposto do ICMS (ST)
                txtICMSSTBaseCalculo.IsEnabled = true; //Percentual BC do ICMS (ST)
                txtICMSSTBaseCalculoReducao.IsEnabled = true; //Percentual de redução BC do ICMS (ST)
                txtICMSSTMVA.IsEnabled = true; //Percentual MVA ajustado no ICMS (ST)
            }
            else if (txtRegistroICMSCST.Text.Equals("20"))
            {
                cboICMSModalidade.IsEnabled = true; //Modalidade de determinação da BC do ICMS
                txtICMSBaseCalculo.IsEnabled = true; //Percentual BC do ICMS
                txtICMSAliquota.IsEnabled = true; //Alíquota do imposto
                txtICMSValor.IsEnabled = true; //Valor do ICMS
                txtICMSBaseValor.IsEnabled = true; //Valor BC do ICMS
                txtICMSBaseCalculoReducao.IsEnabled = true; //Percentual de redução da BC
            }
            else if (txtRegistroICMSCST.Text.Equals("30"))
            {
                // Code 30 enables only the substitution fields, none of the plain ICMS ones.
                cboICMSSTModalidade.IsEnabled = true; //Modalidade de determinação da BC do ICMS (ST)
                txtICMSSTAliquota.IsEnabled = true; //Alíquota do imposto do ICMS (ST)
                txtICMSSTBaseCalculo.IsEnabled = true; //Percentual BC do ICMS (ST)
                txtICMSSTBaseCalculoReducao.IsEnabled = true; //Percentual de redução BC do ICMS (ST)
                txtICMSSTMVA.IsEnabled = true; //Percentual MVA ajustado no ICMS (ST)
            }
            else if (txtRegistroICMSCST.Text.Equals("40") || txtRegistroICMSCST.Text.Equals("41") || txtRegistroICMSCST.Text.Equals("50"))
            {
            }
            else if (txtRegistroICMSCST.Text.Equals("51"))
            {
                cboICMSModalidade.IsEnabled = true; //Modalidade de determinação da BC do ICMS
                txtICMSAliquota.IsEnabled = true; //Alíquota do imposto
                txtICMSBaseCalculo.IsEnabled = true; //Percentual BC do ICMS
                txtICMSBaseCalculoReducao.IsEnabled = true; //Percentual de redução da BC
                txtICMSValor.IsEnabled = true; //Valor do ICMS
                txtICMSBaseValor.IsEnabled = true; //Valor BC do ICMS
                txtICMSDiferimento.IsEnabled = true; //Percentual do ICMS Diferido
            }
            else if (txtRegistroICMSCST.Text.Equals("60"))
            {
                // Codes 60 and 500 enable only the retained ST base field.
                txtICMSSTBaseCalculoRetido.IsEnabled = true; //Valor da BC do ICMS Retido
            }
            else if (txtRegistroICMSCST.Text.Equals("70"))
            {
                cboICMSModalidade.IsEnabled = true; //Modalidade de determinação da BC do ICMS
                txtICMSAliquota.IsEnabled = true; //Alíquota do imposto
                txtICMSBaseCalculo.IsEnabled = true; //Percentual BC do ICMS
                txtICMSBaseCalculoReducao.IsEnabled = true; //Percentual de redução da BC
                txtICMSValor.IsEnabled = true; //Valor do ICMS
                txtICMSBaseValor.IsEnabled = true; //Valor BC do ICMS
                cboICMSSTModalidade.IsEnabled = true; //Modalidade de determinação da BC do ICMS (ST)
                txtICMSSTBaseCalculo.IsEnabled = true; //Percentual BC do ICMS (ST)
                txtICMSSTAliquota.IsEnabled = true; //Alíquota do imposto do ICMS (ST)
                txtICMSSTBaseCalculoReducao.IsEnabled = true; //Percentual de redução BC do ICMS (ST)
                txtICMSSTMVA.IsEnabled = true; //Percentual MVA ajustado no ICMS (ST)
            }
            else if (txtRegistroICMSCST.Text.Equals("90"))
            {
                cboICMSModalidade.IsEnabled = true; //Modalidade de determinação da BC do ICMS
                txtICMSAliquota.IsEnabled = true; //Alíquota do imposto
                txtICMSBaseCalculo.IsEnabled = true; //Percentual BC do ICMS
                txtICMSBaseCalculoReducao.IsEnabled = true; //Percentual de redução da BC
                txtICMSValor.IsEnabled = true; //Valor do ICMS
                txtICMSBaseValor.IsEnabled = true; //Valor BC do ICMS
                cboICMSSTModalidade.IsEnabled = true; //Modalidade de determinação da BC do ICMS (ST)
                txtICMSSTBaseCalculo.IsEnabled = true; //Percentual BC do ICMS (ST)
                txtICMSSTAliquota.IsEnabled = true; //Alíquota do imposto do ICMS (ST)
                txtICMSSTBaseCalculoReducao.IsEnabled = true; //Percentual de redução BC do ICMS (ST)
                txtICMSSTMVA.IsEnabled = true; //Percentual MVA ajustado no ICMS (ST)
            }

            // Chain for the three-digit codes. The credit-rate field is enabled only for 101, 201
            // and 900.
            if (txtRegistroICMSCST.Text.Equals("101"))
            {
                txtICMSAliquotaCredito.IsEnabled = true;
            }
            else if (txtRegistroICMSCST.Text.Equals("102"))
            {
            }
            else if (txtRegistroICMSCST.Text.Equals("201"))
            {
                cboICMSSTModalidade.IsEnabled = true; //Modalidade de determinação da BC do ICMS (ST)
                txtICMSSTBaseCalculo.IsEnabled = true; //Percentual BC do ICMS (ST)
                txtICMSSTAliquota.IsEnabled = true; //Alíquota do imposto do ICMS (ST)
                txtICMSSTBaseCalculoReducao.IsEnabled = true; //Percentual de redução BC do ICMS (ST)
                txtICMSSTMVA.IsEnabled = true; //Percentual MVA ajustado no ICMS (ST)
                txtICMSAliquotaCredito.IsEnabled = true;
            }
            else if (txtRegistroICMSCST.Text.Equals("202"))
            {
                cboICMSSTModalidade.IsEnabled = true; //Modalidade de determinação da BC do ICMS (ST)
                txtICMSSTBaseCalculo.IsEnabled = true; //Percentual BC do ICMS (ST)
                txtICMSSTAliquota.IsEnabled = true; //Alíquota do imposto do ICMS (ST)
                txtICMSSTBaseCalculoReducao.IsEnabled = true; //Percentual de redução BC do ICMS (ST)
                txtICMSSTMVA.IsEnabled = true; //Percentual MVA ajustado no ICMS (ST)
            }
            else if (txtRegistroICMSCST.Text.Equals("500"))
            {
                txtICMSSTBaseCalculoRetido.IsEnabled = true; //Valor da BC do ICMS Retido
            }
            else if (txtRegistroICMSCST.Text.Equals("900"))
            {
                cboICMSModalidade.IsEnabled = true; //Modalidade de determinação da BC do ICMS
                txtICMSAliquota.IsEnabled = true; //Alíquota do imposto
                txtICMSBaseCalculo.IsEnabled = true; //Percentual BC do ICMS
                txtICMSBaseCalculoReducao.IsEnabled = true; //Percentual de redução da BC
                txtICMSValor.IsEnabled = true; //Valor do ICMS
                txtICMSBaseValor.IsEnabled = true; //Valor BC do ICMS
                cboICMSSTModalidade.IsEnabled = true; //Modalidade de determinação da BC do ICMS (ST)
                txtICMSSTBaseCalculo.IsEnabled = true; //Percentual BC do ICMS (ST)
                txtICMSSTAliquota.IsEnabled = true; //Alíquota do imposto do ICMS (ST)
                txtICMSSTBaseCalculoReducao.IsEnabled = true; //Percentual de redução BC do ICMS (ST)
                txtICMSSTMVA.IsEnabled = true; //Percentual MVA ajustado no ICMS (ST)
                txtICMSAliquotaCredito.IsEnabled = true;
            }
        }

        /// <summary>
        /// The IPI fields are editable only for CST 00, 49, 50 and 99. Any other code, including an
        /// empty one, disables all four.
        /// </summary>
        private void VerificarCamposIPI()
        {
            txtIPIValor.IsEnabled = txtIPIBaseValor.IsEnabled = txtIPIAliquota.IsEnabled = txtIPIBaseCalculo.IsEnabled = false;
            if (txtRegistroIPICST.Text.Equals("00") || txtRegistroIPICST.Text.Equals("49") ||
                txtRegistroIPICST.Text.Equals("50") || txtRegistroIPICST.Text.Equals("99"))
            {
                txtIPIValor.IsEnabled = txtIPIBaseValor.IsEnabled = txtIPIAliquota.IsEnabled = txtIPIBaseCalculo.IsEnabled = true;
            }
        }

        /// <summary>
        /// The PIS fields are enabled for 01 and 02, and for every code outside 04 to 09, including
        /// an empty code. Only 04 to 09 leave them disabled.
        /// </summary>
        private void VerificarCamposPIS()
        {
            txtPISValor.IsEnabled = txtPISBaseValor.IsEnabled = txtPISAliquota.IsEnabled = txtPISBaseCalculo.IsEnabled = false;
            if (txtRegistroPISCST.Text.Equals("01") || txtRegistroPISCST.Text.Equals("02"))
            {
                txtPISValor.IsEnabled = txtPISBaseValor.IsEnabled = txtPISAliquota.IsEnabled = txtPISBaseCalculo.IsEnabled = true;
            }
            else if (!txtRegistroPISCST.Text.Equals("04")
                     && !txtRegistroPISCST.Text.Equals("05")
                     && !txtRegistroPISCST.Text.Equals("06")
                     && !txtRegistroPISCST.Text.Equals("07")
                     && !txtRegistroPISCST.Text.Equals("08")
                     && !txtRegistroPISCST.Text.Equals("09"))
            {
                txtPISValor.IsEnabled = txtPISBaseValor.IsEnabled = txtPISAliquota.IsEnabled = txtPISBaseCalculo.IsEnabled = true;
            }
        }

        /// <summary>
        /// Same rule as VerificarCamposPIS, applied to the COFINS fields.
        /// </summary>
        private void VerificarCamposCOFINS()
        {
            txtCOFINSValor.IsEnabled = txtCOFINSBaseValor.IsEnabled = txtCOFINSAliquota.IsEnabled = txtCOFINSBaseCalculo.IsEnabled = false;
            if (txtRegistroCOFINSCST.Text.Equals("01") || txtRegistroCOFINSCST.Text.Equals("02"))
            {
                txtCOFINSValor.IsEnabled = txtCOFINSBaseValor.IsEnabled = txtCOFINSAliquota.IsEnabled = txtCOFINSBaseCalculo.IsEnabled = true;
            }
            else if (!txtRegistroCOFINSCST.Text.Equals("04")
                     && !txtRegistroCOFINSCST.Text.Equals("05")
                     && !txtRegistroCOFINSCST.Text.Equals("06")
                     && !txtRegistroCOFINSCST.Text.Equals("07")
                     && !txtRegistroCOFINSCST.Text.Equals("08")
                     && !txtRegistroCOFINSCST.Text.Equals("09"))
            {
                txtCOFINSValor.IsEnabled = txtCOFINSBaseValor.IsEnabled = txtCOFINSAliquota.IsEnabled = txtCOFINSBaseCalculo.IsEnabled = true;
            }
        }

        /// <summary>
        /// The IPI and ICMS return fields are editable only when the operation's FinalidadeNF is
        /// Devolucao. The chained assignments copy that single boolean to all of them.
        /// </summary>
        private void VerificarDevolucao()
        {
            txtIPIDevolucaoValor.IsEnabled = txtIPIDevolucaoTotal.IsEnabled = Operacao.FinalidadeNF == Operacao.Finalidade.Devolucao;
            txtIPIDevolucaoPercentual.IsEnabled = txtIPIDevolucaoValor.IsEnabled;
            txtICMSValorDevolucao.IsEnabled = txtIPIDevolucaoValor.IsEnabled;
            txtICMSBaseValorDevolucao.IsEnabled = txtICMSValorDevolucao.IsEnabled;
            txtICMSAliquotaDevolucao.IsEnabled = txtICMSValorDevolucao.IsEnabled;
            txtICMSBaseCalculoDevolucao.IsEnabled = txtICMSValorDevolucao.IsEnabled;
        }

        /// <summary>
        /// Resets both buttons to enabled and removes the deleted-record badge. It then disables
        /// save when isAlterar is missing, and disables delete when isExcluir is missing or the
        /// item's CodigoItem is zero.
        /// </summary>
        private void VerificarPermissoesUsuario()
        {
            btnGravar.IsEnabled = btnExcluir.IsEnabled = true;
            if (leftCommands.Items.Contains(btnRegistroExcluido)) leftCommands.Items.Remove(btnRegistroExcluido);

            // Gravar novos ou atualizar
            if (!Permissao.isAlterar) btnGravar.IsEnabled = false;
            if (!Permissao.isExcluir || Item.CodigoItem.Equals(0)) btnExcluir.IsEnabled = false;
        }

        /// <summary>
        /// Prepares the form for a new item: sets the title, clears the value fields and drops
        /// every combo selection.
        /// </summary>
        private void LimparCampos()
        {
            Title = "Novo Item";
            txtCodigoItem.Text = txtRegistroMercadoria.Text = txtQuantidade.Text = txtPreco.Text = txtSubtotal.Text
                = txtICMSBaseCalculo.Text = txtICMSBaseValor.Text = txtICMSAliquota.Text = txtICMSValor.Text
                    = txtICMSSTBaseCalculo.Text = txtICMSSTBaseValor.Text = txtICMSSTAliquota.Text = txtICMSSTValor.Text
                        = txtPISBaseCalculo.Text = txtPISBaseValor.Text = txtPISAliquota.Text = txtPISValor.Text
                            = txtCOFINSBaseCalculo.Text = txtCOFINSBaseValor.Text = txtCOFINSAliquota.Text = txtCOFINSValor.Text
                                = txtIPIBaseCalculo.Text = txtIPIBaseValor.Text = txtIPIAliquota.Text = txtIPIValor.Text = txtIPIDevolucaoValor.Text = txtIPIDevolucaoPercentual.Text
                                    = txtDesconto.Text = txtFrete.Text = txtSeguro.Text = txtOutros.Text = txtICMSBaseCalculoReducao.Text = txtICMSAliquotaCredito.Text
                                        = txtICMSDiferimento.Text = txtICMSSTBaseCalculoReducao.Text = txtICMSSTMVA.Text = txtICMSSTBaseCalculoRetido.Text = string.Empty;
            // When a box had a selection, setting -1 raises its SelectionChanged handler, which
            // writes "0" into the matching hidden code field.
            cboMercadoria.SelectedIndex = cboCFOP.SelectedIndex = cboICMSCST.SelectedIndex = cboPISCST.SelectedIndex
                = cboCOFINSCST.SelectedIndex = cboIPICST.SelectedIndex = -1;

            // A nonzero CFOP on the operation pre-fills the CFOP box and its hidden code, so new
            // items start with the operation's CFOP.
            if (!Operacao.CFOP.CodigoCFOP.Equals(0))
            {
                cboCFOP.Text = $"{Operacao.CFOP.CodigoCFOP}-{Operacao.CFOP.NomeCFOP}";
                txtRegistroCFOP.Text = Operacao.CFOP.CodigoCFOP.ToString();
            }

            // Replaced with a fresh Item so the form no longer refers to the item shown before.
            // VerificarExclusaoLiberacao then applies permissions and field rules again for the
            // blank item.
            Item = new();
            VerificarExclusaoLiberacao();
        }

        /// <summary>
        /// Refuses to start a new item when the note status is 100, 101 or 102. Otherwise it clears
        /// the form and puts focus on the product box.
        /// </summary>
        private void NovoRegistro()
        {
            if (NotaFiscal.Status.Equals(100))
            {
                Auxiliar.ExibirMensagem("Não é possível criar novo item em nota fiscal altorizada.");
                return;
            }

            if (NotaFiscal.Status.Equals(101))
            {
                Auxiliar.ExibirMensagem("Não é possível criar novo item em nota fiscal cancelada.");
                return;
            }

            if (NotaFiscal.Status.Equals(102))
            {
                Auxiliar.ExibirMensagem("Não é possível criar novo item em nota fiscal inutilizada.");
                return;
            }

            LimparCampos();
            cboMercadoria.Focus();
        }


        /// <summary>
        /// The checks run in this order: save button enabled (covering permissions and deleted
        /// items, and also guarding the F3 key), then required fields, then note status. Only after
        /// all of them are the form values copied into Item.
        /// </summary>
        private void GravarRegistro(bool isExibirMensagem = true)
        {
            if (!btnGravar.IsEnabled) return;
            if (!ValidarCampos()) return;
            if (NotaFiscal.Status.Equals(100))
            {
                Auxiliar.ExibirMensagem("Não é possível alterar item de nota fiscal altorizada.");
                return;
            }

            if (NotaFiscal.Status.Equals(101))
            {
                Auxiliar.ExibirMensagem("Não é possível alterar item de nota fiscal cancelada.");
                return;
            }

            if (NotaFiscal.Status.Equals(102))
            {
                Auxiliar.ExibirMensagem("Não é possível alterar item de nota fiscal inutilizada.");
                return;
            }


            // Starts from an empty MercadoriaTamanho so RegistroTamanho has a value even when no
            // product code is set. With a code, the selected list entry supplies the size.
            var mercadoria = new  MercadoriaTamanho();
            if (Auxiliar.IsInt(txtRegistroMercadoria.Text) > 0) mercadoria = cboMercadoria.SelectedItem as MercadoriaTamanho;

            // Codes come from the hidden txtRegistro fields, not from the combo texts. That is why
            // every SelectionChanged and LostFocus handler keeps those fields in step.
            Item.RegistroNotaFiscal = NotaFiscal.CodigoNotaFiscal;
            Item.Quantidade = Auxiliar.IsDecimal(txtQuantidade.Text);
            Item.Preco = Auxiliar.IsDecimal(txtPreco.Text);
            Item.Desconto = Auxiliar.IsDecimal(txtDesconto.Text);
            Item.Subtotal = Auxiliar.IsDecimal(txtSubtotal.Text);
            Item.Frete = Auxiliar.IsDecimal(txtFrete.Text);
            Item.Seguro = Auxiliar.IsDecimal(txtSeguro.Text);
            Item.Outro = Auxiliar.IsDecimal(txtOutros.Text);
            // SubtotalBruto is quantity × price before discount and charges, e.g. 2 × 10,00 =
            // 20,00. Subtotal keeps the adjusted figure from the subtotal box.
            Item.SubtotalBruto = Item.Quantidade * Item.Preco;
            Item.RegistroTamanho = mercadoria.CodigoTamanho;
            Item.CFOP.CodigoCFOP = Auxiliar.IsInt(txtRegistroCFOP.Text);
            Item.Mercadoria.CodigoMercadoria = Auxiliar.IsInt(txtRegistroMercadoria.Text);

            Item.Imp.ICMSCST.CodigoCST = txtRegistroICMSCST.Text;
            Item.Imp.ICMSBaseCalculo = Auxiliar.IsDecimal(txtICMSBaseCalculo.Text);
            Item.Imp.ICMSAliquota = Auxiliar.IsDecimal(txtICMSAliquota.Text);
            Item.Imp.ICMSValor = Auxiliar.IsDecimal(txtICMSValor.Text);
            Item.Imp.ICMSBaseCalculoReducao = Auxiliar.IsDecimal(txtICMSBaseCalculoReducao.Text);
            Item.Imp.ICMSAliquotaCredito = Auxiliar.IsDecimal(txtICMSAliquotaCredito.Text);
            Item.Imp.ICMSAliquotaDiferimento = Auxiliar.IsDecimal(txtICMSDiferimento.Text);
            // Modalities are saved as the combo's SelectedIndex, the same number that
            // ExibirRegistro and the tax defaults write back as an index.
            Item.Imp.ICMSModalidade = cboICMSModalidade.SelectedIndex;
            Item.Imp.ICMSSTBaseCalculo = Auxiliar.IsDecimal(txtICMSSTBaseCalculo.Text);
            Item.Imp.ICMSSTAliquota = Auxiliar.IsDecimal(txtICMSSTAliquota.Text);
            Item.Imp.ICMSSTValor = Auxiliar.IsDecimal(txtICMSSTValor.Text);
            Item.Imp.ICMSSTModalidade = cboICMSSTModalidade.SelectedIndex;
            Item.Imp.ICMSSTBaseCalculoReducao = Auxiliar.IsDecimal(txtICMSSTBaseCalculoReducao.Text);
            Item.Imp.ICMSSTMVA = Auxiliar.IsDecimal(txtICMSSTMVA.Text);
            Item.Imp.ICMSSTBaseCalculoRetido = Auxiliar.IsDecimal(txtICMSSTBaseCalculoRetido.Text);

            Item.Imp.COFINSCST.CodigoCST = txtRegistroCOFINSCST.Text;
            Item.Imp.COFINSBaseCalculo = Auxiliar.IsDecimal(txtCOFINSBaseCalculo.Text);
            Item.Imp.COFINSAliquota = Auxiliar.IsDecimal(txtCOFINSAliquota.Text);
            Item.Imp.COFINSValor = Auxiliar.IsDecimal(txtCOFINSValor.Text);

            Item.Imp.PISCST.CodigoCST = txtRegistroPISCST.Text;
            Item.Imp.PISBaseCalculo = Auxiliar.IsDecimal(txtPISBaseCalculo.Text);
            Item.Imp.PISAliquota = Auxiliar.IsDecimal(txtPISAliquota.Text);
            Item.Imp.PISValor = Auxiliar.IsDecimal(txtPISValor.Text);

            Item.Imp.IPICST.CodigoCST = txtRegistroIPICST.Text;
            Item.Imp.IPIBaseCalculo = Auxiliar.IsDecimal(txtIPIBaseCalculo.Text);
            Item.Imp.IPIAliquota = Auxiliar.IsDecimal(txtIPIAliquota.Text);
            Item.Imp.IPIValor = Auxiliar.IsDecimal(txtIPIValor.Text);

            Item.Imp.IPIDevolucaoPercentual = Auxiliar.IsDecimal(txtIPIDevolucaoPercentual.Text);
            Item.Imp.IPIDevolucaoTotal = Auxiliar.IsDecimal(txtIPIDevolucaoTotal.Text);

            // Only a true result from GravarItem updates the title and code box from
            // Item.CodigoItem and refreshes the item list of an open NotaFiscalWindow. It also
            // runs the deleted-item and permission checks again, which re-evaluates the delete
            // button against the current CodigoItem.
            if (NotasFiscaisDAO.GravarItem(Item, true))
            {
                txtCodigoItem.Text = Item.CodigoItem.ToString();
                Title = $"Item #{Item.CodigoItem}";

                if (Auxiliar.IsAbertoWindow<NotaFiscalWindow>())
                    Application.Current.Windows.OfType<NotaFiscalWindow>().FirstOrDefault()!.ListarItens();

                VerificarExclusaoLiberacao();
                if (isExibirMensagem)
                    Auxiliar.ExibirMensagem("Registro gravado com sucesso.", Title, imagem: MessageBoxImagem.Sucesso);
            }
        }

        /// <summary>
        /// Uses the same guards as saving, and also requires a saved item. The delete button's Tag
        /// builds the confirmation text and picks the action: a Tag equal to ACAO_INATIVAR calls
        /// ExcluirItem, and any other value calls LiberarItem.
        /// </summary>
        private void ExcluirRegistro()
        {
            if (!btnExcluir.IsEnabled) return;
            if (Item.CodigoItem.Equals(0)) return;
            if (NotaFiscal.Status.Equals(100))
            {
                Auxiliar.ExibirMensagem("Não é possível excluir item de nota fiscal altorizada.");
                return;
            }

            if (NotaFiscal.Status.Equals(101))
            {
                Auxiliar.ExibirMensagem("Não é possível excluir item de nota fiscal cancelada.");
                return;
            }

            if (NotaFiscal.Status.Equals(102))
            {
                Auxiliar.ExibirMensagem("Não é possível excluir item de nota fiscal inutilizada.");
                return;
            }

            var acao = btnExcluir.Tag.ToString();
            if (!Auxiliar.ExibirMensagem("Confirma " + acao?.ToLower() + " o registro?",
                    Title, retorno: MessageBoxTipo.YesNo))
                return;

            if (acao!.Equals(Parametros.ACAO_INATIVAR)) NotasFiscaisDAO.ExcluirItem(Item);
            else NotasFiscaisDAO.LiberarItem(Item);

            // Reads Item's deletion date again to set the field locks, the badge and the button
            // style, then refreshes the parent list.
            VerificarExclusaoLiberacao();

            if (Auxiliar.IsAbertoWindow<NotaFiscalWindow>())
                Application.Current.Windows.OfType<NotaFiscalWindow>().FirstOrDefault()!.ListarItens();
        }

        /// <summary>
        /// Copies the stored item into the form. Quantity and price use the same custom patterns as
        /// Valor_LostFocus, so a quantity like 1,2345 keeps all four decimals.
        /// </summary>
        private void ExibirRegistro()
        {
            Title = $"Item #{Item.CodigoItem}";
            txtCodigoItem.Text = Item.CodigoItem.ToString();
            txtQuantidade.Text = $"{Item.Quantidade:#,0.00##}";
            txtPreco.Text = $"{Item.Preco:#,0.00######}";
            txtDesconto.Text = Item.Desconto.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            txtOutros.Text = Item.Outro.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            txtFrete.Text = Item.Frete.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            txtSeguro.Text = Item.Seguro.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            txtSubtotal.Text = Item.Subtotal.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));

            // The product box receives the stored display name and the hidden field receives the
            // code. The price and tax lookup in cboMercadoria_LostFocus does not run here, so
            // stored prices and rates are shown as saved.
            cboMercadoria.Text = Item.NomeMercadoriaAgrupamento;
            txtRegistroMercadoria.Text = Item.Mercadoria.CodigoMercadoria.ToString();

            if (!Item.CFOP.CodigoCFOP.Equals(0))
                cboCFOP.Text = $"{Item.CFOP.CodigoCFOP}-{Item.CFOP.NomeCFOP}";
            txtRegistroCFOP.Text = Item.CFOP.CodigoCFOP.ToString();

            // An empty CST leaves its combo text as it was, while the hidden field still receives
            // the empty code.
            if (!Item.Imp.ICMSCST.CodigoCST.Equals(string.Empty))
                cboICMSCST.Text = Item.Imp.ICMSCST.CodigoCST + "-" + Item.Imp.ICMSCST.NomeCST;
            txtRegistroICMSCST.Text = Item.Imp.ICMSCST.CodigoCST;
            txtICMSBaseValor.Text = Item.Imp.ICMSBaseValor.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            txtICMSBaseCalculo.Text = Item.Imp.ICMSBaseCalculo.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            txtICMSAliquota.Text = Item.Imp.ICMSAliquota.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            txtICMSValor.Text = Item.Imp.ICMSValor.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            cboICMSModalidade.SelectedIndex = Item.Imp.ICMSModalidade;
            txtICMSAliquotaCredito.Text = Item.Imp.ICMSAliquotaCredito.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            txtICMSDiferimento.Text = Item.Imp.ICMSAliquotaDiferimento.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            txtICMSBaseCalculoReducao.Text = Item.Imp.ICMSBaseCalculoReducao.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));

            txtICMSSTBaseCalculo.Text = Item.Imp.ICMSSTBaseCalculo.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            // The ST base value is computed from subtotal × ST percentage rather than read from
            // Item; 200,00 at 40% shows 80,00.
            txtICMSSTBaseValor.Text = (Item.Subtotal * Item.Imp.ICMSSTBaseCalculo / 100).ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            txtICMSSTAliquota.Text = Item.Imp.ICMSSTAliquota.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            txtICMSSTValor.Text = Item.Imp.ICMSSTValor.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            cboICMSSTModalidade.SelectedIndex = Item.Imp.ICMSSTModalidade;
            txtICMSSTBaseCalculoReducao.Text = Item.Imp.ICMSSTBaseCalculoReducao.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            txtICMSSTMVA.Text = Item.Imp.ICMSSTMVA.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            txtICMSSTBaseCalculoRetido.Text = Item.Imp.ICMSSTBaseCalculoRetido.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));

            if (!Item.Imp.PISCST.CodigoCST.Equals(string.Empty))
                cboPISCST.Text = Item.Imp.PISCST.CodigoCST + "-" + Item.Imp.PISCST.NomeCST;
            txtRegistroPISCST.Text = Item.Imp.PISCST.CodigoCST;
            txtPISBaseCalculo.Text = Item.Imp.PISBaseCalculo.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            txtPISBaseValor.Text = Item.Imp.PISBaseValor.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            txtPISAliquota.Text = Item.Imp.PISAliquota.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            txtPISValor.Text = Item.Imp.PISValor.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));

            if (!Item.Imp.COFINSCST.CodigoCST.Equals(string.Empty))
                cboCOFINSCST.Text = Item.Imp.COFINSCST.CodigoCST + "-" + Item.Imp.COFINSCST.NomeCST;
            txtRegistroCOFINSCST.Text = Item.Imp.COFINSCST.CodigoCST;
            txtCOFINSBaseCalculo.Text = Item.Imp.COFINSBaseCalculo.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            txtCOFINSBaseValor.Text = Item.Imp.COFINSBaseValor.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            txtCOFINSAliquota.Text = Item.Imp.COFINSAliquota.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            txtCOFINSValor.Text = Item.Imp.COFINSValor.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));

            if (!Item.Imp.IPICST.CodigoCST.Equals(string.Empty))
                cboIPICST.Text = Item.Imp.IPICST.CodigoCST + "-" + Item.Imp.IPICST.NomeCST;
            txtRegistroIPICST.Text = Item.Imp.IPICST.CodigoCST.ToString();
            txtIPIBaseCalculo.Text = Item.Imp.IPIBaseCalculo.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            txtIPIBaseValor.Text = Item.Imp.IPIBaseValor.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            txtIPIAliquota.Text = Item.Imp.IPIAliquota.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            txtIPIValor.Text = Item.Imp.IPIValor.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));

            txtIPIDevolucaoPercentual.Text = Item.Imp.IPIDevolucaoPercentual.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            txtIPIDevolucaoValor.Text = Item.Imp.IPIDevolucaoValor.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            txtIPIDevolucaoTotal.Text = Item.Imp.IPIDevolucaoTotal.ToString("N", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));

            // Notes with status 100, 101 or 102 lock every field and skip
            // VerificarExclusaoLiberacao, so no CST rule re-enables anything. Notes with other
            // statuses go through the deleted-item and CST checks.
            if (NotaFiscal.Status.Equals(100) ||
                NotaFiscal.Status.Equals(102) ||
                NotaFiscal.Status.Equals(101))
                AlterarBloqueioCampos(false);
            else VerificarExclusaoLiberacao();
        }

        /// <summary>
        /// Replays the tax handlers with controls as senders and a null event argument, which none
        /// of them reads. Base-value senders take the base-value branch; value senders match no
        /// branch and only reformat and recompute the tax value. Example: an ICMS base value of 0
        /// keeps the percentage and gives a value of 0, while 120 on a subtotal of 200 sets the
        /// percentage to 60.
        /// </summary>
        private void ExecutarLostFocus()
        {
            ICMS_LostFocus(txtICMSBaseValor, null);
            ICMS_LostFocus(txtICMSValor, null);
            ICMSST_LostFocus(txtICMSSTBaseValor, null);
            ICMSST_LostFocus(txtICMSSTValor, null);
            PIS_LostFocus(txtPISBaseValor, null);
            PIS_LostFocus(txtPISValor, null);
            COFINS_LostFocus(txtCOFINSBaseValor, null);
            COFINS_LostFocus(txtCOFINSValor, null);
            IPI_LostFocus(txtIPIBaseValor, null);
            IPI_LostFocus(txtIPIValor, null);
            IPIDevolucaoPercentual_LostFocus(txtIPIDevolucaoPercentual, null);
            IPIDevolucaoValor_LostFocus(txtIPIDevolucaoValor, null);
            TotalIPIDevolucao_LostFocus(txtIPIDevolucaoTotal, null);
        }

        /// <summary>
        /// Deletion state comes from Item.DataHoraExclusao. DateTime.MinValue means the item is
        /// active: fields unlock, the badge is removed and delete takes the BotaoExcluir style. Any
        /// other date locks the fields, disables save, shows the badge with the user and time, and
        /// switches delete to BotaoLiberar.
        /// </summary>
        private void VerificarExclusaoLiberacao()
        {
            VerificarPermissoesUsuario();
            if (Item.DataHoraExclusao.Equals(DateTime.MinValue))
            {
                AlterarBloqueioCampos(true);

                if (leftCommands.Items.Contains(btnRegistroExcluido))
                    leftCommands.Items.Remove(btnRegistroExcluido);

                btnExcluir.Style = (Style)FindResource("BotaoExcluir");
                if (Permissao.isAlterar) btnGravar.IsEnabled = true;
            }
            else
            {
                AlterarBloqueioCampos(false);
                btnGravar.IsEnabled = false;

                if (!leftCommands.Items.Contains(btnRegistroExcluido))
                    leftCommands.Items.Add(btnRegistroExcluido);
                btnRegistroExcluido.ToolTip = "REGISTRO EXCLUÍDO POR " + Item.UsuarioExclusao.NomeUsuario + " EM " + Item.DataHoraExclusao;

                btnExcluir.Style = (Style)FindResource("BotaoLiberar");
            }

            // These run after either branch, so the CST and operation rules have the final say
            // over the fields they manage, on a deleted item too.
            VerificarCamposCOFINS();
            VerificarCamposICMS();
            VerificarCamposIPI();
            VerificarDevolucao();
            VerificarCamposPIS();
        }

        /// <summary>
        /// Enables or disables all editable inputs at once, the return fields included. It ignores
        /// CST and operation, so callers that need those rules run the Verificar methods
        /// afterwards.
        /// </summary>
        private void AlterarBloqueioCampos(bool isLiberado)
        {
            cboMercadoria.IsEnabled = txtQuantidade.IsEnabled = txtPreco.IsEnabled = cboCFOP.IsEnabled
                = cboICMSCST.IsEnabled = cboICMSCST.IsEnabled = cboPISCST.IsEnabled = cboCOFINSCST.IsEnabled
                    = txtICMSBaseCalculo.IsEnabled = txtICMSBaseValor.IsEnabled = txtICMSAliquota.IsEnabled = txtICMSValor.IsEnabled
                        = txtICMSSTBaseCalculo.IsEnabled = txtICMSSTBaseValor.IsEnabled = txtICMSSTAliquota.IsEnabled = txtICMSSTValor.IsEnabled
                            = txtPISBaseCalculo.IsEnabled = txtPISBaseValor.IsEnabled = txtPISAliquota.IsEnabled = txtPISValor.IsEnabled
                                = txtCOFINSBaseCalculo.IsEnabled = txtCOFINSBaseValor.IsEnabled = txtCOFINSAliquota.IsEnabled = txtCOFINSValor.IsEnabled
                                    = txtICMSBaseCalculoReducao.IsEnabled = cboICMSModalidade.IsEnabled = txtICMSAliquotaCredito.IsEnabled = txtICMSDiferimento.IsEnabled
                                        = cboICMSSTModalidade.IsEnabled = txtICMSSTMVA.IsEnabled = txtICMSSTBaseCalculoReducao.IsEnabled = txtICMSSTBaseCalculoRetido.IsEnabled
                                            = cboIPICST.IsEnabled = txtIPIBaseCalculo.IsEnabled = txtIPIBaseValor.IsEnabled = txtIPIAliquota.IsEnabled = txtIPIValor.IsEnabled
                                                = txtDesconto.IsEnabled = txtSubtotal.IsEnabled = txtFrete.IsEnabled = txtSeguro.IsEnabled = txtOutros.IsEnabled = isLiberado;

            txtIPIDevolucaoTotal.IsEnabled = isLiberado;
            txtICMSValorDevolucao.IsEnabled = isLiberado;
            txtICMSBaseCalculoDevolucao.IsEnabled = isLiberado;
            txtICMSAliquotaDevolucao.IsEnabled = isLiberado;
            txtICMSBaseValorDevolucao.IsEnabled = isLiberado;
            txtICMSValorDevolucao.IsEnabled = isLiberado;
            txtIPIDevolucaoValor.IsEnabled = isLiberado;
            txtIPIDevolucaoPercentual.IsEnabled = isLiberado;

        }

        /// <summary>
        /// Only quantity and price are required. Each zero value adds a bullet line, so all missing
        /// fields appear in one message; with quantity 0 and price 5, only Quantidade is listed.
        /// </summary>
        private bool ValidarCampos()
        {
            var mensagem = string.Empty;
            var isValido = true;

            if (Auxiliar.IsDecimal(txtQuantidade.Text).Equals(0)) mensagem += "\n• Quantidade";
            if (Auxiliar.IsDecimal(txtPreco.Text).Equals(0)) mensagem += "\n• Preco";
            if (!mensagem.Equals(string.Empty))
            {
                Auxiliar.ExibirMensagem("Os campos obrigátórios abaixo não foram preenchidos:" + mensagem, Title);
                isValido = false;
            }

            return isValido;
        }
        #endregion
    }
}
