/*
 * Backs the settings window with helpers for resetting stored configuration, toggling the
 * social-media fields, converting chosen logo and cover files to Base64, filling grids from DAO
 * lists, checking fiscal-document export and e-mail, and rendering numbered QR-code table cards as
 * image files. ExportarDocumentos stores the period texts in PeriodoInicialFiscal and
 * PeriodoFinalFiscal, and EnviarDocumentosFiscaisPorEmail later reads PeriodoInicialFiscal, so
 * export must run before e-mailing. GerarQRCode draws each card onto one reused bitmap. It takes
 * the logo from CarregarLogoMarca, which decodes the Base64 that ConfigurarLogomarca wrote into
 * Parametros.Configuracao, and the QR image from GerarImagemQRCode.
 */
using LiveCharts.Events;
using MahApps.Metro.Controls;
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Shapes;
using Advanced.Functions;
using Advanced.Functions.ObrigacaoFiscal;
using Advanced.Domain.Entities;
using Advanced.Repository;
using Advanced.Domain.Entities.Utils;
using Advanced.Domain.Entities.Cadastros;
using System.Text.Json;
using Advanced.Domain.Entities.Fiscal;
using System.Runtime.InteropServices.ComTypes;
using MessagingToolkit.QRCode.Codec;
using System.Windows.Media.Animation;
using Color = System.Drawing.Color;
using Point = System.Windows.Point;
using Image = System.Drawing.Image;
using Rectangle = System.Drawing.Rectangle;
using FontFamily = System.Drawing.FontFamily;
using FontStyle = System.Drawing.FontStyle;
using Brushes = System.Drawing.Brushes;
using Application = System.Windows.Application;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Fiscal;
using Microsoft.Win32;

namespace Advanced.View;

public partial class ConfiguracoesWindow
{
    /// <summary>
    /// User code 1 skips the permission prompt. Any other user must pick an administrator through
    /// the login dialog, and a result of 0 aborts the reset. Exceptions go to RecuperarErro and are
    /// not rethrown.
    /// </summary>
    private void ResetarConfiguracoes()
    {
        try
        {
            if (Parametros.Usuario.CodigoUsuario != 1)
            {
                var usuario =
                    Functions.Functions.ExibirPermissaoLogin(
                        "Você não possui permissão para limpar as configurações.", UsuariosDAO.ListarUsuarioAdmin());
                if (usuario == 0)
                {
                    Auxiliar.ExibirMensagem("Nenhum usuário com a permissão necessária foi selecionado.", Title,
                        MessageBoxTipo.OK, MessageBoxImagem.Exclamacao);
                    return;
                }
            }

            if (
                !Auxiliar.ExibirMensagem("Confirma resetar as configurações?", Title, MessageBoxTipo.YesNo,
                    MessageBoxImagem.Interrogacao))
                return;

            // Shutdown follows the registry wipe right away, so the window never keeps running
            // with its settings cleared.
            Auxiliar.LimparConfiguracoesRegistro();
            Application.Current.Shutdown();
        }
        catch (Exception err)
        {
            Auxiliar.RecuperarErro(err);
        }
    }

    /// <summary>
    /// Hidden, unlike Collapsed, keeps the layout space of the six controls, so neighbouring fields
    /// do not move when the social block is toggled.
    /// </summary>
    private void OcultarRedeSocial()
    {
        iconIg.Visibility = Visibility.Hidden;
        lbIg.Visibility = Visibility.Hidden;
        txtInstagram.Visibility = Visibility.Hidden;
        iconFb.Visibility = Visibility.Hidden;
        lbFb.Visibility = Visibility.Hidden;
        txtFacebook.Visibility = Visibility.Hidden;
    }

    private void ExibirRedeSocial()
    {
        iconIg.Visibility = Visibility.Visible;
        lbIg.Visibility = Visibility.Visible;
        txtInstagram.Visibility = Visibility.Visible;
        iconFb.Visibility = Visibility.Visible;
        lbFb.Visibility = Visibility.Visible;
        txtFacebook.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Each image is processed only when its field differs from the stored value. An existing file
    /// is loaded and re-saved in its own RawFormat to a byte array, and the bytes become Base64.
    /// After the assignment the field holds that Base64 text, not a path, so a second call finds
    /// both sides equal and does nothing.
    /// </summary>
    private void ConfigurarLogomarca()
    {
        if (StrLogomarca != Parametros.Configuracao.Logomarca)
        {
            var logomarca = string.Empty;

            // A blank or whitespace-only logo path skips the branch and leaves the stored logo
            // unchanged.
            if (!string.IsNullOrWhiteSpace(StrLogomarca))
            {
                if (File.Exists(StrLogomarca))
                    using (var image = Image.FromFile(StrLogomarca))
                    {
                        using (var m = new MemoryStream())
                        {
                            image.Save(m, image.RawFormat);
                            var imageBytes = m.ToArray();

                            logomarca = Convert.ToBase64String(imageBytes);
                        }
                    }

                // When the path points to no file, logomarca stays empty, so both the field and
                // the stored logo are cleared.
                Parametros.Configuracao.Logomarca = StrLogomarca = logomarca;
            }
        }

        if (StrCapa != Parametros.Configuracao.Capa)
        {
            var capa = string.Empty;

            // The cover test uses IsNullOrEmpty, so a whitespace-only path enters the branch.
            // File.Exists then fails, and the stored cover is cleared.
            if (!string.IsNullOrEmpty(StrCapa))
            {
                if (File.Exists(StrCapa))
                    using (var image = Image.FromFile(StrCapa))
                    {
                        using (var m = new MemoryStream())
                        {
                            image.Save(m, image.RawFormat);
                            var imageBytes = m.ToArray();

                            capa = Convert.ToBase64String(imageBytes);
                        }
                    }

                Parametros.Configuracao.Capa = StrCapa = capa;
            }
        }
    }

    public void ListarBalancas()
    {
        dgBalancas.ItemsSource = BalancasDAO.Listar();
    }

    private void ExportarDocumentos()
    {
        try
        {
            // The period texts are kept in fields because EnviarDocumentosFiscaisPorEmail reads
            // PeriodoInicialFiscal instead of the date picker.
            RetornoEnvioDocumentosFiscal = string.Empty;
            PeriodoInicialFiscal = dtpPeriodoInicial.Text;
            PeriodoFinalFiscal = dtpPeriodoFinal.Text;

            if (dgDocumentos.Items.Cast<ModelExibicao>().Where(x => x.IsMarcado).ToList().Count == 0)
            {
                Auxiliar.ExibirMensagem("Nenhum documento foi marcado para exportação.", "Exportar Documentos",
                    MessageBoxTipo.OK, MessageBoxImagem.Exclamacao);
                return;
            }

            // Export requires WinRAR at this fixed install path; a missing executable stops the
            // export before any loading indicator appears.
            if (!File.Exists(@"C:\Program Files\WinRAR\winrar.exe"))
            {
                Auxiliar.ExibirMensagem("O arquivo 'winrar.exe' não foi encontrado.", "Exportar Documentos",
                    MessageBoxTipo.OK, MessageBoxImagem.Exclamacao);
                return;
            }

            // The loading indicator opened here is not closed in this method.
            Auxiliar.IniciarLoading("Aguarde...");

            // Settings are saved with the false argument before the documents are sent.
            GravarConfiguracoes(false);
            EnviarDocumentosFiscais();
        }
        catch (Exception err)
        {
            Auxiliar.RecuperarErro(err);
        }
    }

    private void EnviarDocumentosFiscaisPorEmail()
    {
        try
        {
            // The selected date is formatted as day/month/year and split into three parts: index 0
            // is the day, 1 the month and 2 the year. With no date selected, the empty array makes
            // the indexing throw, and the catch below reports it.
            var dataSelecionada = dtpPeriodoInicial.SelectedDate?.ToString("dd/MM/yyyy")?.Split('/');
            if (dataSelecionada == null) dataSelecionada = Array.Empty<string>();

            // The rebuilt date only feeds the month name, which uses Portuguese culture in upper
            // case. Month 3, for example, yields MARÇO.
            var nomeMes = new DateTime(Auxiliar.IsInt(dataSelecionada[2]), Auxiliar.IsInt(dataSelecionada[1]),
                    Auxiliar.IsInt(dataSelecionada[0])).ToString("MMMM", CultureInfo.CreateSpecificCulture("pt"))
                .ToUpper();
            // The archive is expected at this path plus ".zip". The name is built from the month
            // name, the year part and the configured client name.
            var diretorioArquivo = $@"C:\AlveTra\fiscal\Documentos Fiscais ({nomeMes}-{dataSelecionada[2]}) - {Parametros.Configuracao.NomeCliente}";
            if (!File.Exists(diretorioArquivo + ".zip"))
            {
                Auxiliar.ExibirMensagem("O arquivo compactado diretório fiscal não foi encontrado.",
                    "Enviar Documentos Por Email", MessageBoxTipo.OK, MessageBoxImagem.Exclamacao);
                return;
            }

            // The accountant address must be non-blank and pass Auxiliar.IsEmail; one message
            // covers both failures.
            if (string.IsNullOrWhiteSpace(txtEmailContador.Text) || !Auxiliar.IsEmail(txtEmailContador.Text))
            {
                Auxiliar.ExibirMensagem("O e-mail do contador não foi preenchido.", "Enviar Documentos Por Email",
                    MessageBoxTipo.OK, MessageBoxImagem.Exclamacao);
                return;
            }

            Auxiliar.AtualizarLoading("Preparando Envio do E-mail...");
            var envioDocumento = new EnvioDocumentoFiscal();
            // The period passed here comes from PeriodoInicialFiscal, not from the picker read
            // above.
            envioDocumento.EnviarDocumentosPorEmail(Auxiliar.IsDate(PeriodoInicialFiscal), diretorioArquivo,
                txtEmailContador.Text);
            Auxiliar.FinalizarLoading();

            Auxiliar.ExibirMensagem("Os documentos foram enviados com sucesso. Notifique seu contador.", Title,
                MessageBoxTipo.OK, MessageBoxImagem.Informacao);
        }
        catch (Exception err)
        {
            Auxiliar.RecuperarErro(err);
        }
    }

    public void ListarCredenciadoras()
    {
        dgCredenciadoras.ItemsSource = CredenciadorasDAO.Listar(true);
    }

    public void ListarImpressoras()
    {
        dgImpressoras.ItemsSource = ImpressorasDAO.Listar();
    }

    /// <summary>
    /// One 2364×3367 white canvas is reused for every card. Each pass draws the template, then the
    /// logo, the social handles, the QR code and the table number, saves the card, then clears the
    /// canvas and redraws the template. The do-while always renders card 1, so a count of 0 or less
    /// still writes one file.
    /// </summary>
    private void GerarQRCode()
    {
        var codigoMesa = 1;
        var imagemQrcode = new Bitmap(2364, 3367);

        var graphicsQrCode = Graphics.FromImage(imagemQrcode);
        graphicsQrCode.Clear(Color.White);

        var quantidadeComanda = Conversores.ToInteger(numComandas.Value);
        var assinaturaFonts = $@"{AppDomain.CurrentDomain.BaseDirectory}";
        // Logomarca starts as an alias of the canvas and acts as a marker for "no logo". The
        // ReferenceEquals check below skips drawing it, and the final Dispose then releases the
        // canvas.
        Image Logomarca = imagemQrcode;

        var imagemTemplate = Image.FromFile(assinaturaFonts + @"\Resources\qrcode_pedido.jpg");
        var socialImg1 = Image.FromFile(assinaturaFonts + @"\Resources\img-ig.png");
        var socialImg2 = Image.FromFile(assinaturaFonts + @"\Resources\img-fb.png");

        if (!string.IsNullOrWhiteSpace(Parametros.Configuracao.Logomarca))
            Logomarca = CarregarLogoMarca() ?? imagemQrcode;

        var rectangle1 = new Rectangle(0, 0, imagemTemplate.Width, imagemTemplate.Height);
        var rectangle2 = new Rectangle(0, 0, imagemTemplate.Width, imagemTemplate.Height);

        // The QR image is scaled into a fixed 480×480 box, whatever size the encoder produced.
        var rectangle3 = new Rectangle(1620, 1420, 480, 480);

        var rectangle4 = new Rectangle(0, 0, Logomarca.Width, Logomarca.Height);
        // The logo is drawn at its native pixel size from offset 180,80 without scaling.
        var rectangle5 = new Rectangle(180, 80, Logomarca.Width, Logomarca.Height);

        var fontChakraRegular = assinaturaFonts + @"\Resources\fonts\ChakraPetch-SemiBold.ttf";
        var fontChakraNormal = assinaturaFonts + @"\Resources\fonts\ChakraPetch-Regular.ttf";

        var regular = new PrivateFontCollection();
        regular.AddFontFile(fontChakraRegular);

        var normal = new PrivateFontCollection();
        normal.AddFontFile(fontChakraNormal);

        // Each private collection holds a single font file, so its first family is the loaded one.
        var zeFontFamilyRegular = new FontFamily(regular.Families.First().Name, regular);
        var zeFontFamilyNormal = new FontFamily(normal.Families.First().Name, normal);

        var laranjaDesign = Color.FromArgb(255, 91, 3);
        var primaryColor = Color.FromArgb(26, 26, 26);
        var brushLaranjaDesign = new SolidBrush(laranjaDesign);
        var brushPrimaryColor = new SolidBrush(primaryColor);
        // Sizes are given in pixels, so the text size is fixed on the canvas whatever the screen
        // resolution.
        var fontMesa = new Font(zeFontFamilyRegular, 200, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel);
        var fontEmpresa = new Font(zeFontFamilyNormal, 70, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel);

        graphicsQrCode.DrawImage(imagemTemplate, rectangle2, rectangle1, GraphicsUnit.Pixel);

        try
        {
            do
            {
                //Configurar imagem
                Auxiliar.AtualizarLoading($"Gerando QR code {codigoMesa}...");
                var qrcodeImagem = GerarImagemQRCode(codigoMesa);
                var rectangle6 = new Rectangle(0, 0, qrcodeImagem.Width, qrcodeImagem.Height);

                //Montar layout
                if (Logomarca != null && !ReferenceEquals(Logomarca, imagemQrcode))
                    graphicsQrCode.DrawImage(Logomarca, rectangle5, rectangle4, GraphicsUnit.Pixel);

                // This white box blanks part of the template just above and behind where the table
                // number is drawn.
                graphicsQrCode.FillRectangle(Brushes.White, new Rectangle(1640, 1190, 380, 220));

                var numeroPedido = string.Empty;

                // The Instagram and Facebook rows are drawn only when their text boxes are
                // non-empty, whether or not the fields are visible.
                if (!string.IsNullOrEmpty(txtInstagram.Text))
                {
                    var respostaIg = txtInstagram.Text;
                    graphicsQrCode.DrawImage(socialImg1, new Rectangle(1280, 160, 80, 80), new Rectangle(0, 0, socialImg1.Width, socialImg1.Height), GraphicsUnit.Pixel);
                    graphicsQrCode.DrawString(respostaIg, fontEmpresa, brushPrimaryColor, new Rectangle(1360, 155, 1100, 80));
                }

                if (!string.IsNullOrEmpty(txtFacebook.Text))
                {
                    var respostaFb = txtFacebook.Text;
                    graphicsQrCode.DrawImage(socialImg2, new Rectangle(1280, 320, 80, 80), new Rectangle(0, 0, socialImg1.Width, socialImg1.Height), GraphicsUnit.Pixel);
                    graphicsQrCode.DrawString(respostaFb, fontEmpresa, brushPrimaryColor, new Rectangle(1360, 315, 1100, 80));
                }

                graphicsQrCode.DrawImage(qrcodeImagem, rectangle3, rectangle6, GraphicsUnit.Pixel);

                // Numbers 1 to 9 get a leading zero, so 5 prints as "05" and 12 prints as "12".
                // Both branches centre the text in the same rectangle.
                if (codigoMesa <= 9)
                {
                    numeroPedido = "0" + codigoMesa;
                    var customerRectangleMesa = new Rectangle(1675, 1155, 380, 220);
                    graphicsQrCode.DrawString(numeroPedido, fontMesa, brushLaranjaDesign, customerRectangleMesa, new StringFormat() { Alignment = StringAlignment.Center });
                }
                else
                {
                    numeroPedido = codigoMesa.ToString();
                    var customerRectangleMesa = new Rectangle(1675, 1155, 380, 220);
                    graphicsQrCode.DrawString(numeroPedido, fontMesa, brushLaranjaDesign, customerRectangleMesa, new StringFormat() { Alignment = StringAlignment.Center });
                }

                // Each card goes to txtQrCodeDir as comanda-N.jpg, with N being the current table
                // number.
                imagemQrcode.Save($@"{txtQrCodeDir.Text}\comanda-{codigoMesa}.jpg");

                codigoMesa++;

                //Preparar para próximo loop
                graphicsQrCode.Clear(Color.White);
                // Redrawing the template after Clear gives the next pass a fresh canvas, so the
                // previous QR code and number do not carry over.
                graphicsQrCode.DrawImage(imagemTemplate, rectangle2, rectangle1, GraphicsUnit.Pixel);
            } while (codigoMesa <= quantidadeComanda);

            Auxiliar.FinalizarLoading();
            Auxiliar.ExibirMensagem($@"{quantidadeComanda} QR Code foram gerados com sucesso.", "QR Code gerado",
                MessageBoxTipo.OK, MessageBoxImagem.Informacao, 2);
        }
        catch (Exception err)
        {
            Auxiliar.RecuperarErro(err);
        }

        // Cleanup sits after the catch, so it also runs after an error that RecuperarErro handled.
        graphicsQrCode.Dispose();
        fontMesa.Dispose();
        fontEmpresa.Dispose();
        brushLaranjaDesign.Dispose();
        brushPrimaryColor.Dispose();
        regular.Dispose();
        Logomarca?.Dispose();
    }

    /// <summary>
    /// The encoder uses byte mode in UTF-8, error-correction level Q and a scale of 20 pixels per
    /// module. The encoded text is a URL whose query carries the configured company code and the
    /// table number.
    /// </summary>
    private Image GerarImagemQRCode(int mesa)
    {
        var encoder = new QRCodeEncoder();
        encoder.QRCodeBackgroundColor = Color.White;
        encoder.QRCodeForegroundColor = Color.Black;
        encoder.CharacterSet = "UTF-8";
        encoder.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
        encoder.QRCodeScale = 20;
        encoder.QRCodeVersion = 0;
        encoder.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.Q;

        var codigoEmpresa = Parametros.Configuracao.CodigoEmpresaAlimentare.ToString();
        var codigo = $"https://pedidos.example/FazerPedido/Liberacao?id={codigoEmpresa}&mesa={mesa}";

        return encoder.Encode(codigo);
    }

    /// <summary>
    /// Decodes the stored Base64 logo and copies it into a new Bitmap. Images read with
    /// Image.FromStream need their stream kept open, so the copy lets the stream and the temporary
    /// image be disposed on return. Any failure is reported, and null lets the caller fall back to
    /// no logo.
    /// </summary>
    private Image? CarregarLogoMarca()
    {
        try
        {
            using var ms = new MemoryStream(Convert.FromBase64String(Parametros.Configuracao.Logomarca));
            using var imagem = Image.FromStream(ms);
            return new Bitmap(imagem);
        }
        catch (Exception err)
        {
            Auxiliar.RecuperarErro(err);
            return null;
        }
    }
}
