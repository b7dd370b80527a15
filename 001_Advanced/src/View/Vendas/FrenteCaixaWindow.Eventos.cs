/*
 * Event handlers for the sales window's partial class. Most handlers pass button clicks and
 * checkbox toggles on to the window's other methods. The product-code box is filtered as the user
 * types: some letters and symbols are removed, and a number typed before "*" goes into the
 * quantity box. Clicking a category reloads the product list with decoded images. Clicking an
 * order shows it. ExecuteTaskAsync starts a callback and stores its task in one of three fields,
 * chosen by the callback's method name.
 */
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions;
using Advanced.Model;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Advanced.View.Vendas
{
    /// <summary>
    /// Interação lógica para FrenteCaixaWindow.xam
    /// </summary>
    public partial class FrenteCaixaWindow : Window
    {
        #region Eventos

        /// <summary>
        /// Only the first matching branch runs per call. Assigning Text raises TextChanged again
        /// whenever the value changes, so any remaining listed characters are removed by the nested
        /// calls. Removal is case-insensitive for the letters. The "+" branch also removes "=", and
        /// the "-" branch also removes "_".
        /// </summary>
        private void txtPDVCodigoMercadoria_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtPDVCodigoMercadoria.Text.ToUpper().Contains("M"))
            {
                txtPDVCodigoMercadoria.Text = txtPDVCodigoMercadoria.Text.Replace("m", string.Empty).Replace("M", string.Empty);
            }
            else if (txtPDVCodigoMercadoria.Text.ToUpper().Contains("F"))
            {
                txtPDVCodigoMercadoria.Text = txtPDVCodigoMercadoria.Text.Replace("f", string.Empty).Replace("F", string.Empty);
            }
            else if (txtPDVCodigoMercadoria.Text.ToUpper().Contains("Q"))
            {
                txtPDVCodigoMercadoria.Text = txtPDVCodigoMercadoria.Text.Replace("q", string.Empty).Replace("Q", string.Empty);
            }
            else if (txtPDVCodigoMercadoria.Text.ToUpper().Contains("I"))
            {
                txtPDVCodigoMercadoria.Text = txtPDVCodigoMercadoria.Text.Replace("i", string.Empty).Replace("I", string.Empty);
            }
            else if (txtPDVCodigoMercadoria.Text.ToUpper().Contains("T"))
            {
                txtPDVCodigoMercadoria.Text = txtPDVCodigoMercadoria.Text.Replace("t", string.Empty).Replace("T", string.Empty);
            }
            else if (txtPDVCodigoMercadoria.Text.ToUpper().Contains("P"))
            {
                txtPDVCodigoMercadoria.Text = txtPDVCodigoMercadoria.Text.Replace("p", string.Empty).Replace("P", string.Empty);
            }
            else if (txtPDVCodigoMercadoria.Text.ToUpper().Contains("G"))
            {
                txtPDVCodigoMercadoria.Text = txtPDVCodigoMercadoria.Text.Replace("g", string.Empty).Replace("G", string.Empty);
            }
            else if (txtPDVCodigoMercadoria.Text.ToUpper().Contains("L"))
            {
                txtPDVCodigoMercadoria.Text = txtPDVCodigoMercadoria.Text.Replace("l", string.Empty).Replace("L", string.Empty);
            }
            else if (txtPDVCodigoMercadoria.Text.ToUpper().Contains("+"))
            {
                txtPDVCodigoMercadoria.Text = txtPDVCodigoMercadoria.Text.Replace("+", string.Empty).Replace("=", string.Empty);
            }
            else if (txtPDVCodigoMercadoria.Text.ToUpper().Contains("-"))
            {
                txtPDVCodigoMercadoria.Text = txtPDVCodigoMercadoria.Text.Replace("-", string.Empty).Replace("_", string.Empty);
            }
            else if (txtPDVCodigoMercadoria.Text.Contains("*"))
            {
                // Split on "*": the first element is the text before the first "*", or the whole
                // text if it starts with "*".
                string[] vArrayParametrosSequenciais = txtPDVCodigoMercadoria.Text.Split('*');

                // IsDecimal() is an extension from Advanced.Functions, and only a positive result
                // is accepted here.
                if (vArrayParametrosSequenciais.First() != null
                    && !string.IsNullOrWhiteSpace(vArrayParametrosSequenciais.First())
                    && vArrayParametrosSequenciais.First().IsDecimal() > 0)
                {
                    // For "3*789", the split gives ["3","789"], so the quantity box becomes "3"
                    // and the code box is emptied, which drops "789".
                    txtPDVQuantidade.Text = vArrayParametrosSequenciais.First();
                    txtPDVCodigoMercadoria.Text = string.Empty;
                }
                else
                {
                    // When the prefix is not accepted, it is removed from the text. For "ab*12"
                    // this leaves "*12", and the "*" is then removed, giving "12".
                    if (!string.IsNullOrWhiteSpace(vArrayParametrosSequenciais.First()))
                    {
                        txtPDVCodigoMercadoria.Text = txtPDVCodigoMercadoria.Text.Replace(vArrayParametrosSequenciais.First(), string.Empty);
                    }

                    txtPDVCodigoMercadoria.Text = txtPDVCodigoMercadoria.Text.Replace("*", string.Empty);
                }
            }
        }

        private void txtPDVQuantidade_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all on focus means the next keystrokes replace the quantity instead of
            // appending to it.
            txtPDVQuantidade.SelectAll();
        }

        private void btnPDVLimparItem_Click(object sender, RoutedEventArgs e)
        {
            LimparValoresPDV();
        }

        private void btnPDVAlterarQuantidade_Click(object sender, RoutedEventArgs e)
        {
            SelecionarQuantidadePDV();
        }

        private void btnPDVDiminiuirQuantidade_Click(object sender, RoutedEventArgs e)
        {
            DiminuirQuantidadePDV();
        }

        private void btnPDVAumentarQuantidade_Click(object sender, RoutedEventArgs e)
        {
            AumentarQuantidadePDV();
        }

        private async void btnAceitarDelivery_Click(object sender, RoutedEventArgs e)
        {
            await AceitarDeliveryAsync();
        }

        private async void btnRejeitarDelivery_Click(object sender, RoutedEventArgs e)
        {
            await RejeitarDeliveryAsync();
        }

        private async void btnSaiuParaEntregaDelivery_Click(object sender, RoutedEventArgs e)
        {
            await SaiuParaEntregaDeliveryAsync();
        }

        private void btnMinimizar_Click(object sender, RoutedEventArgs e)
        {
            MinimizarTela();
        }

        private async void chkToggleComandasOcupadas_Checked(object sender, RoutedEventArgs e)
        {
            await ToggleComandasAsync();
        }

        private async void chkToggleComandasOcupadas_Unchecked(object sender, RoutedEventArgs e)
        {
            await ToggleComandasAsync();
        }
        #endregion

        /// <summary>
        /// Rebuilds the product list for the clicked category. Any selection that is not a
        /// CategoriaMin is ignored.
        /// </summary>
        private void dgCategoriasTickets_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var vSelectedItem = dgCategoriasTickets.SelectedItem;
                
                if (vSelectedItem is not CategoriaMin vCategoriaTick)
                    return;

                var vMercadorias = new List<Domain.Entities.Cadastros.Mercadoria>();

                // A category code of -1 lists the products marked Favorita instead of matching by
                // category.
                if(vCategoriaTick.CodigoCategoria == -1)
                {
                    vMercadorias = Mercadorias.Where(m => m.Favorita == true).ToList();
                }
                else
                {
                    vMercadorias = Mercadorias.Where(m => m.Categoria.CodigoCategoria == vCategoriaTick.CodigoCategoria).ToList();
                }
                var vListMercadoriaImagem = new List<MercadoriaImagem>();

                // Processando e convertendo a imagem da mercadoria
                foreach (var bFor in vMercadorias)
                {
                    // This resets Preco on the shared Mercadorias objects themselves, not only on
                    // the copies built below.
                    bFor.Preco = bFor.PrecoOriginal;

                    MercadoriaImagem imag = new()
                    {
                        CodigoMercadoria = bFor.CodigoMercadoria,
                        Preco = bFor.Preco,
                        NomeMercadoria = bFor.NomeMercadoria,
                        TamanhoPadrao = bFor.TamanhoPadrao,
                        Categoria = bFor.Categoria,
                        ImagemMercadoria = Repository.Cadastros.MercadoriasDAO.RecuperarImagem(bFor.CodigoMercadoria),
                        Imagem = new BitmapImage()
                    };

                    // A blank image string leaves an empty BitmapImage, so the product is still
                    // listed, just without a picture.
                    if (!string.IsNullOrWhiteSpace(imag.ImagemMercadoria))
                    {
                        // The stored image is base64 text. Its bytes become the bitmap's stream
                        // between BeginInit and EndInit.
                        byte[] bytes = Convert.FromBase64String(imag.ImagemMercadoria);
                        imag.Imagem.BeginInit();
                        imag.Imagem.StreamSource = new MemoryStream(bytes);
                        imag.Imagem.EndInit();
                    }

                    vListMercadoriaImagem.Add(imag);
                }

                // Sorting by name first and then by the size's Indice keeps the sizes of one
                // product together in size order.
                vListMercadoriaImagem = vListMercadoriaImagem
                    .OrderBy(m => m.NomeMercadoria)
                    .ThenBy(m => m.TamanhoPadrao.Indice).ToList();

                lvwMercadoriasTicket.ItemsSource = vListMercadoriaImagem;
            }
            catch (Exception ex)
            {
                // Any exception, including a bad base64 string, is passed to RecuperarErro with
                // true, and the list is left unchanged.
                ex.RecuperarErro(true);
            }
        }

        private async void dgVellaVik_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Any selection that is not a Pedido ends the handler without showing anything.
                var selectedItem = dgVellaVik.SelectedItem as Pedido;
                if (selectedItem is null)
                    return;
                var viewModePedido = selectedItem;
                Pedido pedido = viewModePedido;
                MostrarPedidoVellaVik(pedido);
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
            }
        }

        /// <summary>
        /// Calling callback() runs it at once up to its first await. The task is then kept in a
        /// field that matches the method's name.
        /// </summary>
        private Task ExecuteTaskAsync(Func<Task> callback)
        {
            Task ret = callback();

            // Only callbacks whose method has one of these three exact names are stored. A lambda
            // or any other method gets a different name, so its task is returned but not kept in
            // any field.
            if (callback.Method.Name == "ListarItensVellaVikAsync")
                ListarItensVellaVikTask = ret;
            else if(callback.Method.Name == "IniciarGerenciamento")
                GerenciamentoTask = ret;
            else if (callback.Method.Name == "EnviarStatusPedidoVellaVikAsync")
                StatusPedidoTask = ret;

            return ret;
        }
    }
}
