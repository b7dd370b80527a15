/*
 * Runs a window that imports a purchase invoice XML file as a stock entry. Picking a file calls
 * AbrirXML, which loads an Entrada through EntradasDAO and asks before keeping a note addressed to
 * another CNPJ. It then copies the header, supplier and totals into text boxes and binds the item
 * list to the dgItens grid. The row buttons edit the selected Entrada.Item in place (mercadoria,
 * tamanho, unidade, tipo, unit conversion) and refresh the grid. GravarRegistro runs from the
 * Gravar button or F3. It rechecks the file and the access key, finds or creates the supplier,
 * saves the items and stores the new code in CodigoEntrada.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Estoque;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Estoque;
using Advanced.Repository.Fiscal;
using MahApps.Metro.Controls;
using Microsoft.Win32;

namespace Advanced.View.Estoque
{
    /// <summary>
    /// Lógica interna para EntradaXMLWindow.xaml
    /// </summary>
    public partial class EntradaXMLWindow : MetroWindow
    {
        /// <summary>
        /// Code of the entry saved by GravarRegistro. It stays 0 until a save returns a positive
        /// code, so code that reads it after the window closes can tell whether anything was
        /// imported.
        /// </summary>
        public int CodigoEntrada { get; set; } = 0;

        /// <summary>
        /// Invoice being imported. AbrirXML replaces it with the loaded one, and GravarRegistro
        /// sets Operacao, Entidade and Itens on it before saving.
        /// </summary>
        private Entrada Entrada { get; set; } = new();

        public EntradaXMLWindow() => InitializeComponent();

        #region Eventos

        private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>
        /// Same path as the F3 key in MetroWindow_KeyDown.
        /// </summary>
        private void btnGravar_Click(object sender, RoutedEventArgs e) => GravarRegistro();

        private void btnSelecionarDiretorioXML_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from the dialog or the XML load goes to RecuperarErro and does not
            // escape the handler.
            try
            {
                var arquivoDialogo = new OpenFileDialog
                {
                    Filter = "Arquivos XML (*.xml)|*.xml",
                    FilterIndex = 0,
                    DefaultExt = "xml",
                };

                // ShowDialog returns bool?, so comparing to true treats both cancel and null as no
                // selection and leaves the form untouched.
                if (arquivoDialogo.ShowDialog() == true)
                {
                    txtDiretorioXML.Text = arquivoDialogo.FileName;
                    // AbrirXML reads the path from txtDiretorioXML, so the text box must be set
                    // first.
                    AbrirXML();
                }
            }
            catch (Exception ex) { ex.RecuperarErro(); }
        }

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the window without saving, and F3 saves as the Gravar button does.
            if (e.Key.Equals(Key.Escape))
                Close();
            else if (e.Key.Equals(Key.F3))
                GravarRegistro();
        }

        private void txtQuantidade_LostFocus(object sender, RoutedEventArgs e)
        {
            // Every row handler acts on the grid's selected row and does nothing when no row is
            // selected.
            if (dgItens.SelectedItem is not Entrada.Item item) return;

            // Recomputes the row total after the quantity is edited, e.g. preco 2.50 × quantidade
            // 4 gives subtotal 10.00. Refresh makes the grid redraw the new value.
            item.Subtotal = item.Preco * item.Quantidade;
            dgItens.Items.Refresh();
        }

        #region Mercadorias

        private void btnSelecionarMercadoria_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgItens.SelectedItem is not Entrada.Item item) return;

                // Lista de mercadorias
                List<MercadoriaMin> mercadorias = MercadoriasDAO.ListarMin(true, true);

                // With no mercadorias to choose from, the search window is not opened.
                if (mercadorias.Count.Equals(0))
                {
                    "Não há mercadorias cadastradas no banco de dados!".ExibirMensagem(Title);
                    return;
                }

                // Exibe a tela de mercadorias
                var pesquisa = new PesquisaWindow(typeof(MercadoriaMin), "Mercadorias", mercadorias);
                pesquisa.ShowDialog();

                // Preenche com os dados da mercadoria selecionada
                if (pesquisa.RegistroSelecionado.Equals(string.Empty)) return;

                // A tamanho chosen earlier belonged to the previous mercadoria, so it is cleared
                // before the new one is set.
                item.RegistroTamanho = string.Empty;

                // The search window returns the selected key as text, so it goes through IsInt
                // before it is compared with the integer CodigoMercadoria.
                var mercadoria = mercadorias.FirstOrDefault(x => x.CodigoMercadoria.Equals(pesquisa.RegistroSelecionado.IsInt()));

                // Only code and name are replaced, and the item keeps its other mercadoria fields
                // from the XML.
                item.Mercadoria.CodigoMercadoria = mercadoria.CodigoMercadoria;
                item.Mercadoria.NomeMercadoria = mercadoria.NomeMercadoria;

                dgItens.Items.Refresh();

            }
            catch (Exception ex) { ex.RecuperarErro(); }
        }

        private void btnNovaMercadoria_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgItens.SelectedItem is not Entrada.Item item) return;

                // Exibe para digitar o nome da mercadoria
                (bool Validacao, string Resultado) = Functions.Functions.ExibirInput("Digite o nome da mercadoria:", "Criar nova mercadoria", false, item.Mercadoria.NomeMercadoria, 100);

                // Blank or cancelled input leaves the item as it was.
                if (string.IsNullOrWhiteSpace(Resultado)) return;

                item.RegistroTamanho = string.Empty;
                // Code 0 marks the mercadoria as new, and btnSelecionarTamanho checks for it
                // before listing sizes.
                item.Mercadoria.CodigoMercadoria = 0;
                item.Mercadoria.NomeMercadoria = Resultado;

                dgItens.Items.Refresh();
            }
            catch (Exception ex) { ex.RecuperarErro(); }
        }

        #endregion Mercadorias

        #region Tamanhos

        private void btnSelecionarTamanho_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgItens.SelectedItem is not Entrada.Item item) return;

                // Sizes can only be listed for a stored mercadoria. A new one (code 0, set by
                // btnNovaMercadoria) gets its size through btnNovoTamanho.
                if (item.Mercadoria.CodigoMercadoria == 0)
                {
                    "Não é possível selecionar os tamanhos de uma mercadoria nova, para criar um tamanho utilize o botão verde de adicionar!".ExibirMensagem(Title);
                    return;
                }

                // Lista de Tamanhos
                var tamanhos = MercadoriasDAO.ListarTamanhosPorMercadoria(item.Mercadoria.CodigoMercadoria, 0);

                // A stored mercadoria with no sizes shows its name and code in the message and
                // opens no search.
                if (tamanhos.Count == 0)
                {
                    $"A mercadoria {item.Mercadoria.NomeMercadoria} (Código: {item.Mercadoria.CodigoMercadoria}) não possui nenhum tamanho para seleção!".ExibirMensagem(Title);
                    return;
                }

                // Exibe a tela de Tamanhos
                var pesquisa = new PesquisaWindow(typeof(MercadoriaTamanho), "Tamanhos", tamanhos);
                pesquisa.ShowDialog();

                // Preenche com os dados do tamanho selecionado
                if (string.IsNullOrWhiteSpace(pesquisa.RegistroSelecionado)) return;

                // RegistroTamanho holds the text returned by the search, the same field that
                // btnNovoTamanho fills with typed text.
                item.RegistroTamanho = pesquisa.RegistroSelecionado;
                dgItens.Items.Refresh();
            }
            catch (Exception ex) { ex.RecuperarErro(); }
        }

        private void btnNovoTamanho_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgItens.SelectedItem is not Entrada.Item item) return;

                // Cleared before asking, so cancelling the input leaves the row with no tamanho
                // rather than the old one.
                item.RegistroTamanho = string.Empty;

                // Solicita o tamanho
                var descricaoTamanho = string.Empty;
                (bool Validacao, string Resultado) = Functions.Functions.ExibirInput("Digite o nome do tamanho:", "Criar novo tamanho", false, descricaoTamanho, "10".IsInt());
                // Only a non-empty answer is stored.
                if (!Resultado.Equals(string.Empty))
                    item.RegistroTamanho = Resultado;

                dgItens.Items.Refresh();
            }
            catch (Exception ex) { ex.RecuperarErro(); }
        }

        #endregion Tamanhos

        #region Unidades

        private void btnSelecionarUnidade_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgItens.SelectedItem is not Entrada.Item item) return;

                // Lista de unidades
                var unidades = UnidadesDAO.Listar().Where(x => !x.IsExcluido).ToList();

                // Only units not flagged IsExcluido are offered, and an empty result stops here.
                if (unidades.Count.Equals(0))
                {
                    "Não há unidades cadastradas no banco de dados!".ExibirMensagem(Title);
                    return;
                }

                // Exibe a tela de unidades
                var pesquisa = new PesquisaWindow(typeof(Unidade), "Unidades", unidades);
                pesquisa.ShowDialog();

                // Preenche com os dados da unidade selecionada
                if (pesquisa.RegistroSelecionado.Equals(string.Empty)) return;

                // Unit codes are compared as text, unlike the integer mercadoria codes above.
                var unidade = unidades.FirstOrDefault(x => x.CodigoUnidade.Equals(pesquisa.RegistroSelecionado));

                // Code and name both come from the stored unit picked in the search.
                item.Mercadoria.Unidade.CodigoUnidade = unidade.CodigoUnidade;
                item.Mercadoria.Unidade.NomeUnidade = unidade.NomeUnidade;

                dgItens.Items.Refresh();
            }
            catch (Exception ex) { ex.RecuperarErro(); }
        }

        private void btnNovaUnidade_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgItens.SelectedItem is not Entrada.Item item) return;

                // Solicita a descrição da unidade
                // Exibe para digitar o nome da unidade
                (bool Validacao, string Resultado) = Functions.Functions.ExibirInput("Digite o nome da unidade:", "Criar nova unidade", false, string.Empty, 6);
                if (Resultado.Equals(string.Empty)) return;

                // A typed unit has no separate code, so the same text is used as both code and
                // name.
                item.Mercadoria.Unidade.CodigoUnidade = Resultado;
                item.Mercadoria.Unidade.NomeUnidade = Resultado;

                dgItens.Items.Refresh();
            }
            catch (Exception ex) { ex.RecuperarErro(); }
        }

        #endregion Unidades

        private void btnConverterUnidade_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgItens.SelectedItem is not Entrada.Item item) return;

                // The conversion window gets the current item so it can show its unit, price and
                // quantity.
                var unidade = new ConverterUnidadeEstoqueWindow(item);
                unidade.ShowDialog();

                // On cancel nothing is changed, but the grid is still refreshed.
                if (unidade.DialogResult == true)
                {
                    item.Mercadoria.Unidade.CodigoUnidade = unidade.Unidade.CodigoUnidade;
                    // Turns the purchase unit into stock units by dividing the price and
                    // multiplying the quantity by TotalUnidadeConvertida. Example: a box at 24.00
                    // holding 12 units, quantity 2, becomes preco 2.00, quantidade 24, subtotal
                    // 48.00, the same total as before. The price is read from the item held by the
                    // conversion window.
                    item.Preco = unidade.Item.Preco / unidade.TotalUnidadeConvertida;
                    item.Quantidade = item.Quantidade * unidade.TotalUnidadeConvertida;
                    item.Subtotal = item.Preco * item.Quantidade;
                }

                dgItens.Items.Refresh();
            }
            catch (Exception ex) { ex.RecuperarErro(); }
        }

        private void btnSelecionarTipoProduto_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgItens.SelectedItem is not Entrada.Item item) return;

                // Lista de mercadorias
                var mercadorias = Auxiliar.ListarTiposMercadorias();

                // Exibe a tela de mercadorias
                var pesquisa = new PesquisaWindow(typeof(MercadoriaMin), "Tipos do Produto", mercadorias);
                pesquisa.ShowDialog();

                // Preenche com os dados da mercadoria selecionada
                if (pesquisa.RegistroSelecionado.Equals(string.Empty)) return;

                // The tipo list reuses MercadoriaMin, so CodigoMercadoria holds the tipo code and
                // NomeMercadoria its name. Both are looked up in the same list that was shown.
                item.Mercadoria.TipoMercadoria = pesquisa.RegistroSelecionado.IsInt();
                item.Mercadoria.NomeTipoMercadoria = mercadorias.FirstOrDefault(x => x.CodigoMercadoria.Equals(item.Mercadoria.TipoMercadoria)).NomeMercadoria;

                dgItens.Items.Refresh();
            }
            catch (Exception ex) { ex.RecuperarErro(); }
        }

        #endregion

        #region Funções

        private void GravarRegistro()
        {
            // Verdifica o diretório
            if (!File.Exists(txtDiretorioXML.Text))
            {
                "Arquivo inválido ou inexistente!".ExibirMensagem(Title);
                // The file must still exist at save time, even though it was read when selected.
                return;
            }

            // Verifica se a nota fiscal já foi importada
            if (!txtChave.Text.Trim().Equals(string.Empty))
            {
                // Checked again at save time because AbrirXML only shows a warning label. Here an
                // existing entry with the same Chave blocks the import. An empty key skips the
                // check.
                int codigoEntrada = Connection.VerificarExistenciaRegistro(EntradasDAO.NomeTabela, "CodigoEntrada", new()
                { { "Chave", txtChave.Text } });

                // A positive code is the earlier entry that holds this note, and it is shown in
                // the message.
                if (codigoEntrada > 0)
                {
                    $"Esta nota fiscal já foi vinculada na entrada #{codigoEntrada}!\nNão é possivel importá-la novamente.".ExibirMensagem(Title);
                    return;
                }
            }

            // Confirmação da importação
            if (!"Confirma importar a nota fiscal?".ExibirMensagem(Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao))
                return;

            // Nota Fiscal
            Entrada.Operacao = Parametros.Configuracao.OperacaoPadraoCompra;

            // Verifica se a entidade já existe cadastrado, caso contrário, cadastra
            if (!txtCPFCNPJ.Text.Trim().Equals(string.Empty))
            {
                // Dots, dashes and slashes are stripped, so a formatted CNPJ such as
                // 11.222.333/0001-44 is searched as 11222333000144.
                Dictionary<string, object?> parametros = new() { { "CpfCnpj", txtCPFCNPJ.Text.Replace(".", string.Empty).Replace("-", string.Empty).Replace("/", string.Empty) } };

                // 0 means no entity has that document. CriarFornecedorXML then creates one from
                // the loaded Entrada, and its code is used.
                Entrada.Entidade.CodigoEntidade = Connection.VerificarExistenciaRegistro(EntidadesDAO.NomeTabela, "CodigoEntidade", parametros);

                if (Entrada.Entidade.CodigoEntidade.Equals(0))
                    Entrada.Entidade.CodigoEntidade = EntradasDAO.CriarFornecedorXML(Entrada);
            }

            // Items are taken from the grid rows, so the edits made by the row buttons are what
            // gets saved.
            Entrada.Itens = dgItens.Items.Cast<Entrada.Item>().ToList();
            // Operacao, Entidade and Itens must be set on Entrada before this call, which returns
            // the new entry's code.
            CodigoEntrada = EntradasDAO.GravarImportacaoXML(Entrada);

            // Only a positive code counts as success and closes the window. Otherwise the form
            // stays open with its data.
            if (CodigoEntrada > 0)
            {
                "A nota fiscal foi importada com sucesso.".ExibirMensagem(Title, imagem: MessageBoxImagem.Erro);
                Close();
            }
        }

        /// <summary>
        /// Importa o xml da entrada, preenchendo os fornecedores e mercadorias.
        /// </summary>
        private void AbrirXML()
        {
            // Abre o XML a ser importado
            Entrada = EntradasDAO.AbrirXMLEntrada(txtDiretorioXML.Text);

            // When the loaded entry has CodigoEntrada 0, the method stops before filling the form.
            if (Entrada.CodigoEntrada.Equals(0)) return;

            // Verifica se a NF pertence ao cliente (Destinatário)
            if (Entrada.CnpjDestinatario != Parametros.Configuracao.CpfCnpjCliente &&
                !"Essa Nota fiscal não Pertence ao seu CNPJ. Deseja importar a nota mesmo assim ?".ExibirMensagem(
                    "A NOTA FISCAL NÃO PERTENCE AO SEU CNPJ",
                    MessageBoxTipo.YesNo,
                    MessageBoxImagem.Interrogacao))
            {
                // Declining empties every field and unbinds the grid instead of keeping the
                // foreign note on screen.
                LimparDados();
                return;
            }

            // Preenche os dados do XML
            txtNumero.Text = Entrada.NF.Numero.ToString();
            txtModelo.Text = Entrada.NF.Modelo.ToString();
            txtSerie.Text = Entrada.NF.Serie;
            txtDataEmissao.Text = Entrada.NF.DataHoraEmissao.ToString();
            txtNaturezaOperacao.Text = Entrada.NF.Operacao.NomeOperacao;
            txtChave.Text = Entrada.NF.Chave;
            txtVersao.Text = Entrada.NF.Mensagem;
            txtProtocolo.Text = Entrada.NF.ProtocoloAutorizacao;
            txtAmbiente.Text = Entrada.NF.Especie;
            txtRazaoSocial.Text = Entrada.NF.Entidade.RazaoSocial;
            txtNomeFantasia.Text = Entrada.NF.Entidade.NomeEntidade;
            txtIE.Text = Entrada.NF.Entidade.RGIE;
            txtCPFCNPJ.Text = Entrada.NF.Entidade.CpfCnpj;
            txtEndereco.Text = Entrada.NF.Entidade.Endereco.NomeEndereco;
            txtNumeroEndereco.Text = Entrada.NF.Entidade.Endereco.Numero;
            txtBairro.Text = Entrada.NF.Entidade.Endereco.Bairro;
            txtCEP.Text = Entrada.NF.Entidade.Endereco.CEP;
            txtCidade.Text = Entrada.NF.Entidade.Endereco.Cidade.NomeCidade;
            txtEstado.Text = Entrada.NF.Entidade.Endereco.Cidade.Estado;
            txtCodigoIBGE.Text = Entrada.NF.Entidade.Endereco.Cidade.CodigoIBGE.ToString();
            txtTelefone.Text = Entrada.NF.Entidade.Telefone;
            // Amounts use format N in pt-BR, e.g. 1234.5 shows as 1.234,50.
            txtValorICMS.Text = Entrada.NF.ValorICMS.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtValorICMSBaseCalculo.Text = Entrada.NF.ValorICMSBaseCalculo.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtValorICMSSubstituicao.Text = Entrada.NF.ValorICMSSubstituicao.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtValorICMSSubstituicaoBaseCalculo.Text = Entrada.NF.ValorICMSSubstituicaoBaseCalculo.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtValorIPI.Text = Entrada.NF.ValorIPI.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtValorProdutos.Text = Entrada.NF.ValorMercadorias.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtValorFrete.Text = Entrada.NF.ValorFrete.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtValorSeguro.Text = Entrada.NF.ValorSeguro.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtValorOutros.Text = Entrada.NF.ValorOutros.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtValorTotal.Text = Entrada.NF.ValorTotal.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));
            txtValorDesconto.Text = Entrada.NF.ValorDesconto.ToString("N", CultureInfo.CreateSpecificCulture("pt-BR"));

            // The list itself is bound, so edits in the grid change Entrada.Itens directly.
            dgItens.ItemsSource = Entrada.Itens;
            // Clears the warning left by a previously opened file.
            lblEntrada.Content = string.Empty;

            // Verifica se a NF já foi importada
            if (!txtChave.Text.Trim().Equals(string.Empty))
            {
                // Here a match only sets the warning label, and GravarRegistro refuses the save
                // later.
                int codigoEntrada = Connection.VerificarExistenciaRegistro(EntradasDAO.NomeTabela, "CodigoEntrada", new()
                { { "Chave", txtChave.Text } });

                if (!codigoEntrada.Equals(0))
                    lblEntrada.Content = $"A nota fiscal selecionada já foi importada. Código da Entrada: {codigoEntrada}";
            }

        }

        private void LimparDados()
        {
            // Chained assignment sets every header, supplier and total box to empty in one
            // statement.
            txtNumero.Text =
                txtModelo.Text =
                txtSerie.Text =
                txtDataEmissao.Text =
                txtNaturezaOperacao.Text =
                txtChave.Text =
                txtVersao.Text =
                txtProtocolo.Text =
                txtAmbiente.Text =
                txtRazaoSocial.Text =
                txtNomeFantasia.Text =
                txtIE.Text =
                txtCPFCNPJ.Text =
                txtEndereco.Text =
                txtNumeroEndereco.Text =
                txtBairro.Text =
                txtCEP.Text =
                txtCidade.Text =
                txtEstado.Text =
                txtCodigoIBGE.Text =
                txtTelefone.Text =
                txtValorICMS.Text =
                txtValorICMSBaseCalculo.Text =
                txtValorICMSSubstituicao.Text =
                txtValorICMSSubstituicaoBaseCalculo.Text =
                txtValorIPI.Text =
                txtValorProdutos.Text =
                txtValorFrete.Text =
                txtValorSeguro.Text =
                txtValorOutros.Text =
                txtValorTotal.Text =
                txtValorDesconto.Text = string.Empty;

            // Unbinding empties the grid. Entrada itself is not reset here.
            dgItens.ItemsSource = null;
        }
        #endregion
    }
}
