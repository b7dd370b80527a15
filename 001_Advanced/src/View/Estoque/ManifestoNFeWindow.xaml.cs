/*
 * Lists the fiscal documents found in the most recently stored distribution response and lets the
 * user mark them, send recipient events for them, and save their XML to disk. Loading the window
 * or searching again runs ListarRegistros, which decodes each docZip payload, picks a parser by
 * the schema named in the node's second attribute, keeps one entry per key, applies the NFe/CTe
 * checkboxes and binds the result to dgManifesto. The grid columns are rebuilt on each listing
 * according to TagAtual. The marks live in each item's IsMarcado flag, which is changed by the
 * checkbox column or a double-click. ObterMarcados reads those flags for both Manifestar and
 * btnBaixarNFe_Click.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Estoque;
using Advanced.Domain.Entities.Utils.Extensions;
using Advanced.Functions;
using Advanced.Repository.Advanced.Fiscal;
using Advanced.Repository.Estoque;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;

namespace Advanced.View.Estoque
{
    public partial class ManifestoNFeWindow : MetroWindow
    {
        public string TagAtual { get; set; } = "todos";

        public ManifestoNFeWindow()
        {
            InitializeComponent();
        }

        private void btnFavoritar_Click(object sender, RoutedEventArgs e)
        {
            // The brush's ToString yields its ARGB hex, so white means not favourited; a click
            // switches between white and yellow.
            if (iconFavoritar.Foreground.ToString().Equals("#FFFFFFFF"))
            {
                iconFavoritar.Foreground = Functions.Functions.DefinirHexColor("#FFFFFF00");
            }
            else
            {
                iconFavoritar.Foreground = Functions.Functions.DefinirHexColor("#FFFFFFFF");
            }

            // The main window's menu is rebuilt only when that window is open, so the new
            // favourite state appears there without touching a closed window.
            if (Auxiliar.IsAbertoWindow<MainWindow>())
            {
                Functions.Functions.ObterWindow<MainWindow>().CarregarMenu();
            }
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The first listing waits for Loaded because it fills dgManifesto, which is usable
            // only after InitializeComponent; a failure here is not caught, unlike the search
            // button.
            ListarRegistros();
        }

        private void DefinirCabecalho()
        {
            // Columns are cleared first because each CriarCabecalho method only appends, and
            // repeated listings would otherwise stack duplicate columns.
            dgManifesto.Columns.Clear();

            // A single Style instance is shared as ElementStyle by every column of one layout, so
            // a setter added later (as in CriarCabecalhoTodos) affects all of them; it is created
            // fresh on each call so setters do not pile up.
            var style = new Style();
            style.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));

            switch (TagAtual)
            {
                case "aguardando":
                case "importados":
                    CriarCabecalhoDetalhado(style);
                    break;

                case "abertos":
                case "desconhecido":
                case "não realizado":
                case "cancelado":
                    CriarCabecalhoResumido(style);
                    break;

                default:
                    CriarCabecalhoTodos(style);
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the grid from stored data only: it reads the latest saved response, turns each
        /// docZip into a Manifesto, removes duplicate keys, applies the type checkboxes and
        /// replaces ItemsSource, which drops any marks set earlier.
        /// </summary>
        public void ListarRegistros()
        {
            // The record with the highest CodigoManifestacao is taken as the current one; sorting
            // ascending and taking the last gives that, or null when nothing has been stored.
            var consulta = ManifestosDestinatarioDAO.Listar().OrderBy(m => m.CodigoManifestacao).LastOrDefault();

            if (consulta == null)
            {
                // With no stored response the method exits before DefinirCabecalho, so the grid
                // keeps whatever columns and rows it already had.
                return;
            }

            var document = new XmlDocument();
            // LoadXml runs before the columns are cleared, so a malformed Retorno throws while the
            // grid still shows its previous content.
            document.LoadXml(consulta.Retorno);

            DefinirCabecalho();

            // Every docZip element is visited, wherever it sits in the response, in document
            // order; that order decides which duplicate FiltrarManifestos keeps.
            var nodeResultado = document.GetElementsByTagName("docZip");
            var manifestos = new List<Manifesto>();

            foreach (XmlNode node in nodeResultado)
            {

                var gZipBase64 = node.InnerText;
                // The NSU is read by attribute name and may be null if the attribute is missing;
                // it is copied onto whichever Manifesto the node produces.
                var nsu = node.Attributes?["NSU"]?.InnerText;

                // The element text is Base64; the decoded bytes are passed to DescompactarNFs, and
                // the string it returns is the XML that the Obter parsers load.
                var xmlg = EnvioFiscal.DescompactarNFs(Convert.FromBase64String(gZipBase64));

                // The second attribute's markup names the payload schema, and a substring test
                // picks the parser. A summary (resNFe) is not yet manifested and carries no XML,
                // so it cannot be saved by btnBaixarNFe_Click. A node matching none of the four
                // names produces no entry.
                if (node.Attributes?[1].OuterXml.Contains("resNFe") == true)
                {
                    var manifesto = ObterManifestoNFe(xmlg);
                    manifesto.Nsu = nsu;
                    manifesto.IsManifestado = false;

                    manifestos.Add(manifesto);
                }
                else if (node.Attributes?[1].OuterXml.Contains("procCTe") == true)
                {
                    // CT-e payloads keep their full XML for saving; IsManifestado is left at the
                    // Manifesto default because no recipient event applies here.
                    var manifesto = ObterManifestoCTe(xmlg);
                    manifesto.Nsu = nsu;
                    manifesto.XML = xmlg;

                    manifestos.Add(manifesto);
                }
                else if (node.Attributes?[1].OuterXml.Contains("procNFe") == true)
                {
                    // A full NF-e payload is marked as manifested and keeps its XML, which is what
                    // btnBaixarNFe_Click writes to disk.
                    var manifesto = ObterManifestoEventoNfe(xmlg);
                    manifesto.Nsu = nsu;
                    manifesto.IsManifestado = true;
                    manifesto.XML = xmlg;

                    manifestos.Add(manifesto);
                }
                else if (node.Attributes?[1].OuterXml.Contains("procEventoNFe") == true)
                {
                    var manifesto = ObterManifestoEvento(xmlg);
                    manifesto.Nsu = nsu;
                    manifesto.IsManifestado = true;

                    manifestos.Add(manifesto);
                }
            }

            // The checkboxes act as exclusive filters: NFe checked keeps only NFe, CTe checked
            // keeps only CTe, both checked leaves an empty list, and neither keeps everything.
            var filtrado = FiltrarManifestos(manifestos).Cast<Manifesto>()
                .Where(m => chkNFeDoc.IsChecked != true || m.Tipo == TipoNF.NFe)
                .Where(m => chkCTeDoc.IsChecked != true || m.Tipo == TipoNF.CTe)
                .ToList();

            dgManifesto.ItemsSource = filtrado;
        }

        /// <summary>
        /// Keeps one Manifesto per Chave, placed at the key's first position but taking its last
        /// occurrence; for input A1, B, A2 (A1 and A2 sharing a key) the result is A2, B. Because
        /// the list is in docZip order, a later document for the same key, such as a full NF-e
        /// after its summary, replaces the earlier one.
        /// </summary>
        private IEnumerable<object> FiltrarManifestos(IEnumerable<Manifesto> manifestos)
        {
            var temp = new List<Manifesto>();

            foreach (var item in manifestos)
            {
                // The count is recomputed against the whole input for each item, so the work grows
                // with the square of the number of documents.
                var count = manifestos.Count(x => item.Chave == x.Chave);

                // A key already in temp was settled at its first occurrence, so later copies are
                // skipped here.
                if (!temp.Any(x => x.Chave == item.Chave))
                {
                    if (count > 1)
                    {
                        temp.Add(manifestos.Last(x => x.Chave == item.Chave));
                    }
                    else
                    {
                        temp.Add(item);
                    }
                }
            }

            return temp;
        }

        /// <summary>
        /// Parses a full authorized NF-e (procNFe): emitter data come from emit, the date from ide,
        /// the total from ICMSTot and the receipt from infProt. The first element of each name
        /// found anywhere in the document is used.
        /// </summary>
        private ManifestoNFe ObterManifestoEventoNfe(string xml)
        {
            var documento = new XmlDocument();
            documento.LoadXml(xml);

            // The key is the infNFe Id with its "NFe" prefix removed, for example "NFe3519…"
            // becomes "3519…", matching the bare keys read from resNFe and events so that
            // FiltrarManifestos can pair them.
            var infNfeId = documento.GetElementsByTagName("infNFe")[0]?.Attributes?["Id"]?.Value?.Replace("NFe", string.Empty);
            var infNfe = documento.GetElementsByTagName("ide")[0];
            var infEmit = documento.GetElementsByTagName("emit")[0];
            var infNfTotalizadorIcms = documento.GetElementsByTagName("ICMSTot")[0];
            var infProtocolo = documento.GetElementsByTagName("infProt")[0];

            // The key is not part of this check; a missing infNFe Id leaves Chave null instead of
            // throwing.
            if (infEmit == null || infNfe == null || infProtocolo == null || infNfTotalizadorIcms == null)
            {
                throw new ArgumentNullException("Nó não encontrado.");
            }

            // Only cStat 100 is shown as "Autorizada"; any other protocol code leaves Status
            // empty.
            var status = infProtocolo.GetXmlDataProperty<int>("cStat") == 100 ? "Autorizada" : string.Empty;

            var manifestoNfe = new ManifestoNFe
            {
                Chave = infNfeId,
                Emitente = infEmit.GetXmlDataProperty<string>("xNome"),
                Cnpj = infEmit.GetXmlDataProperty<string>("CNPJ"),
                InscricaoEstadual = infEmit.GetXmlDataProperty<string>("IE"),
                DataHoraEmissao = infNfe.GetXmlDataProperty<DateTime>("dhEmi"),
                DataHoraRecibo = infProtocolo.GetXmlDataProperty<DateTime>("dhRecbto"),
                NumeroProtocolo = infProtocolo.GetXmlDataProperty<string>("nProt"),
                Valor = infNfTotalizadorIcms.GetXmlDataProperty<decimal>("vNF"),
                Status = status,
                Tipo = TipoNF.NFe
            };

            return manifestoNfe;
        }

        /// <summary>
        /// Parses a recipient or issuer event (procEventoNFe). infEvento is required, while
        /// detEvento is optional and its description, protocol and justification fall back to empty
        /// strings. The first infEvento in the document is the one read.
        /// </summary>
        private ManifestoNfeEvento ObterManifestoEvento(string xml)
        {
            var documento = new XmlDocument();
            documento.LoadXml(xml);

            var infEvento = documento.GetElementsByTagName("infEvento")[0] ?? throw (new ArgumentNullException("Nó não encontrado."));
            var detEvento = documento.GetElementsByTagName("detEvento")[0];

            // Events are typed as NFe so that the NFe checkbox filter keeps them. Their Chave
            // equals the note's key, so an event can replace the note's row in FiltrarManifestos
            // when it comes later.
            var manifesto = new ManifestoNfeEvento
            {
                Chave = infEvento.GetXmlDataProperty<string>("chNFe"),
                Cnpj = infEvento.GetXmlDataProperty<string>("CNPJ"),
                DataHoraEvento = infEvento.GetXmlDataProperty<DateTime>("dhEvento"),
                Descricao = detEvento?.GetXmlDataProperty<string>("descEvento") ?? string.Empty,
                NumeroProtocolo = detEvento?.GetXmlDataProperty<string>("nProt") ?? string.Empty,
                TipoEvento = infEvento.GetXmlDataProperty<int>("tpEvento"),
                SequenciaEvento = infEvento.GetXmlDataProperty<int>("nSeqEvento"),
                Justificativa = detEvento?.GetXmlDataProperty<string>("xJust") ?? string.Empty,
                Tipo = TipoNF.NFe
            };

            return manifesto;
        }

        /// <summary>
        /// Parses an NF-e summary (resNFe), where every field sits directly under the one resNFe
        /// element. The situation code is kept both raw in CodigoSituacaoNf and as text in Status.
        /// </summary>
        private ManifestoNFe ObterManifestoNFe(string xml)
        {
            var documento = new XmlDocument();
            documento.LoadXml(xml);

            var infNfe = documento.GetElementsByTagName("resNFe")[0];

            if (infNfe == null)
            {
                throw new ArgumentNullException("Nó não encontrado.");
            }

            // cSitNFe 1, 2 and 3 become "Autorizada", "Denegada" and "Cancelada"; any other value
            // gives an empty status.
            var status = infNfe.GetXmlDataProperty<int>("cSitNFe") switch
            {
                1 => "Autorizada",
                2 => "Denegada",
                3 => "Cancelada",
                _ => string.Empty
            };

            var manifestoNfe = new ManifestoNFe
            {
                Chave = infNfe.GetXmlDataProperty<string>("chNFe"),
                Emitente = infNfe.GetXmlDataProperty<string>("xNome"),
                Cnpj = infNfe.GetXmlDataProperty<string>("CNPJ"),
                InscricaoEstadual = infNfe.GetXmlDataProperty<string>("IE"),
                DataHoraEmissao = infNfe.GetXmlDataProperty<DateTime>("dhEmi"),
                DataHoraRecibo = infNfe.GetXmlDataProperty<DateTime>("dhRecbto"),
                NumeroProtocolo = infNfe.GetXmlDataProperty<string>("nProt"),
                Valor = infNfe.GetXmlDataProperty<decimal>("vNF"),
                CodigoSituacaoNf = infNfe.GetXmlDataProperty<int>("cSitNFe"),
                Status = status,
                Tipo = TipoNF.NFe
            };

            return manifestoNfe;
        }

        /// <summary>
        /// Parses an authorized CT-e into a ManifestoNFe tagged TipoNF.CTe, so CT-es and NF-es
        /// share one grid row type and one XML save path.
        /// </summary>
        private ManifestoNFe ObterManifestoCTe(string xml)
        {
            var documento = new XmlDocument();
            documento.LoadXml(xml);

            // The key is the infCte Id minus its "CTe" prefix; the total value is vTPrest under
            // vPrest, not vNF.
            var infCteId = documento.GetElementsByTagName("infCte")[0]?.Attributes?["Id"]?.Value?.Replace("CTe", string.Empty);
            var infCte = documento.GetElementsByTagName("ide")[0];
            var infEmit = documento.GetElementsByTagName("emit")[0];
            var infPrestacao = documento.GetElementsByTagName("vPrest")[0];
            var infProtocolo = documento.GetElementsByTagName("infProt")[0];

            if (infEmit == null || infCte == null || infProtocolo == null || infPrestacao == null)
            {
                throw new ArgumentNullException("Nó não encontrado.");
            }

            return new ManifestoNFe
            {
                Chave = infCteId,
                Emitente = infEmit.GetXmlDataProperty<string>("xNome"),
                Cnpj = infEmit.GetXmlDataProperty<string>("CNPJ"),
                InscricaoEstadual = infEmit.GetXmlDataProperty<string>("IE"),
                DataHoraEmissao = infCte.GetXmlDataProperty<DateTime>("dhEmi"),
                DataHoraRecibo = infProtocolo.GetXmlDataProperty<DateTime>("dhRecbto"),
                NumeroProtocolo = infProtocolo.GetXmlDataProperty<string>("nProt"),
                Valor = infPrestacao.GetXmlDataProperty<decimal>("vTPrest"),
                Status = infProtocolo.GetXmlDataProperty<int>("cStat") == 100 ? "Autorizada" : string.Empty,
                Tipo = TipoNF.CTe
            };
        }

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void dgNFeExcluídas_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            // Only a row bound to a Manifesto can be toggled, and double-clicking empty space or a
            // header does nothing.
            if (dgManifesto.SelectedItem is not Manifesto manifesto) return;

            manifesto.IsMarcado = !manifesto.IsMarcado;
            // Refresh redraws the rows so the checkbox column shows the flag just changed in code.
            dgManifesto.Items.Refresh();
        }

        private void btnBuscarNFe_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The raw response is saved before listing because ListarRegistros reads only from
                // storage. A failed download or save is reported in a message box and leaves the
                // grid as it was.
                ManifestosDestinatarioDAO.Gravar(new ManifestoDestinatario { Retorno = EnvioFiscal.BaixarNotasFiscais(), DataHoraConsulta = DateTime.Now });
                ListarRegistros();
            }
            catch (Exception ex)
            {
                Auxiliar.ExibirMensagem(ex.Message, Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while the XAML is still being loaded; the IsLoaded guard keeps the
            // listing from running before the window's Loaded handler.
            if (IsLoaded) ListarRegistros();
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Returns the rows whose IsMarcado is set and warns the user when there are none. Callers
        /// still have to test for an empty list, since a warning alone does not stop them.
        /// </summary>
        private List<Manifesto> ObterMarcados()
        {
            // When ItemsSource is not a Manifesto sequence (for example before any listing), this
            // yields an empty list instead of null.
            var marcados = (dgManifesto.ItemsSource as IEnumerable<Manifesto>)?.Where(m => m.IsMarcado).ToList() ?? new List<Manifesto>();

            if (!marcados.Any())
                Auxiliar.ExibirMensagem("Marque ao menos um documento.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);

            return marcados;
        }

        /// <summary>
        /// Envia o evento do destinatário para cada documento marcado e mostra a resposta da SEFAZ
        /// </summary>
        private void Manifestar(TipoEvento tipoEvento, bool isExigirJustificativa = false)
        {
            var marcados = ObterMarcados();
            if (!marcados.Any()) return;

            var justificativa = string.Empty;
            if (isExigirJustificativa)
            {
                // Cancelling the input dialog aborts before any document is sent; a confirmed but
                // blank entry is still sent as the justification.
                var input = Functions.Functions.ExibirInput("Digite a justificativa:", Title);
                if (!input.Confirmado) return;
                justificativa = input.Valor;
            }

            var respostas = new List<string>();
            // Each document is sent on its own, and an exception is recorded as that document's
            // line without stopping the rest, so one response line is collected per marked
            // document.
            foreach (var manifesto in marcados)
            {
                try
                {
                    var retorno = EnvioFiscal.ManifestarNFeEmitida(new Manifestacao { Chave = manifesto.Chave, IdLote = 1, SequenciaEnvio = 1, TipoEvento = tipoEvento, Motivo = justificativa });
                    // Item1 and Item2 of the returned pair are shown as "code - text" after the
                    // document number.
                    respostas.Add($"{manifesto.NumeroNf}: {retorno.Item1} - {retorno.Item2}");
                }
                catch (Exception ex)
                {
                    respostas.Add($"{manifesto.NumeroNf}: {ex.Message}");
                }
            }

            Auxiliar.ExibirMensagem(string.Join("\n", respostas), Title, MessageBoxTipo.OK);
        }

        private void cboManifesto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Ciência, confirmação and desconhecimento are sent without a justification; the two
        /// handlers below ask for one.
        /// </summary>
        private void btnCiencia_Click(object sender, RoutedEventArgs e) => Manifestar(TipoEvento.CIEOP);

        private void btnConfirmacao_Click(object sender, RoutedEventArgs e) => Manifestar(TipoEvento.CONFIRMAÇÃO);

        private void btnDesconhecer_Click(object sender, RoutedEventArgs e) => Manifestar(TipoEvento.DESCONHECIMENTO);

        private void btnOpCancelada_Click(object sender, RoutedEventArgs e) => Manifestar(TipoEvento.OPERACAONAOREALIZADA, true);

        private void btnpDesacordo_Click(object sender, RoutedEventArgs e) => Manifestar(TipoEvento.DESACORDOCTE, true);

        private void btnBaixarNFe_Click(object sender, RoutedEventArgs e)
        {
            var marcados = ObterMarcados();
            if (!marcados.Any()) return;

            var diretorio = @"C:\AlveTra\fiscal\manifestos";
            // CreateDirectory does nothing when the folder already exists, so it is safe to call
            // on every click.
            System.IO.Directory.CreateDirectory(diretorio);

            var respostas = new List<string>();
            foreach (var manifesto in marcados)
            {
                // Only a ManifestoNFe with non-empty XML can be saved, which here means a full
                // NF-e or a CT-e; summaries and events get the "not available" line instead.
                if (manifesto is ManifestoNFe { XML.Length: > 0 } documento)
                {
                    // Files are named key-type.xml, so saving the same document again overwrites
                    // its earlier file.
                    var arquivo = System.IO.Path.Combine(diretorio, $"{documento.Chave}-{documento.TipoStr}.xml");
                    System.IO.File.WriteAllText(arquivo, documento.XML);
                    respostas.Add($"{documento.NumeroNf}: {arquivo}");
                }
                else
                {
                    respostas.Add($"{manifesto.NumeroNf}: XML ainda não disponível, manifeste a ciência e busque novamente.");
                }
            }

            Auxiliar.ExibirMensagem(string.Join("\n", respostas), Title, MessageBoxTipo.OK);
        }

        private void BotaoFiltroHandler(object sender, RoutedEventArgs e)
        {
            if (sender is not Button button) return;

            // Requires the button's Tag to be set, because ToString is called on it directly.
            DefinirListaPorTag(button.Tag.ToString());
        }

        private void DefinirListaPorTag(string tag)
        {
            switch (tag)
            {
                case "importados":
                    break;
                case "abertos":
                    break;
                case "aguardando":
                    break;
                case "desconhecido":
                    break;
                case "não realizado":
                    break;
                case "cancelado":
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Default layout: mark, type, number, series, CNPJ and status. It adds a side margin to
        /// the shared style, which this layout alone uses.
        /// </summary>
        private void CriarCabecalhoTodos(Style style)
        {
            style.Setters.Add(new Setter(MarginProperty, new Thickness(10, 0, 10, 0)));

            // The mark column binds IsMarcado two-way with PropertyChanged so that ticking a cell
            // updates the item at once, before ObterMarcados reads it.
            var marquedColum = new DataGridCheckBoxColumn()
            {
                Header = "",
                Binding = new Binding("IsMarcado")
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                },
                Width = new DataGridLength(1, DataGridLengthUnitType.Auto),
                ElementStyle = style
            };

            var tipoColum = new DataGridTextColumn()
            {
                Header = "Tipo",
                Binding = new Binding("TipoStr"),
                Width = new DataGridLength(1, DataGridLengthUnitType.Auto),
                ElementStyle = style
            };

            var numNfeColum = new DataGridTextColumn()
            {
                Header = "Número",
                Binding = new Binding("NumeroNf"),
                Width = new DataGridLength(1, DataGridLengthUnitType.Auto),
                ElementStyle = style
            };

            var serieNfeColum = new DataGridTextColumn()
            {
                Header = "Série",
                Binding = new Binding("Serie"),
                Width = new DataGridLength(1, DataGridLengthUnitType.Auto),
                ElementStyle = style
            };

            var cnpjNfeColum = new DataGridTextColumn()
            {
                Header = "CNPJ",
                Binding = new Binding("Cnpj") { StringFormat = "00.000.000/0000-00" },
                Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells),
                ElementStyle = style
            };

            var statusColum = new DataGridTextColumn()
            {
                Header = "Status",
                Binding = new Binding("Status"),
                Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                ElementStyle = style
            };

            dgManifesto.Columns.Add(marquedColum);
            dgManifesto.Columns.Add(tipoColum);
            dgManifesto.Columns.Add(numNfeColum);
            dgManifesto.Columns.Add(serieNfeColum);
            dgManifesto.Columns.Add(cnpjNfeColum);
            dgManifesto.Columns.Add(statusColum);
        }

        /// <summary>
        /// Layout for the abertos, desconhecido, não realizado and cancelado tags: the default
        /// columns plus Descricao, which sits before Status and shares the remaining width with it.
        /// </summary>
        private void CriarCabecalhoResumido(Style style)
        {
            var marquedColum = new DataGridCheckBoxColumn()
            {
                Header = "",
                Binding = new Binding("IsMarcado")
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                },
                Width = new DataGridLength(1, DataGridLengthUnitType.Auto),
                ElementStyle = style
            };

            var tipoColum = new DataGridTextColumn()
            {
                Header = "Tipo",
                Binding = new Binding("TipoStr"),
                Width = new DataGridLength(1, DataGridLengthUnitType.Auto),
                ElementStyle = style
            };

            var numNfeColum = new DataGridTextColumn()
            {
                Header = "Número",
                Binding = new Binding("NumeroNf"),
                Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells),
                ElementStyle = style
            };

            var serieNfeColum = new DataGridTextColumn()
            {
                Header = "Série",
                Binding = new Binding("Serie"),
                Width = new DataGridLength(1, DataGridLengthUnitType.Auto),
                ElementStyle = style
            };

            var cnpjNfeColum = new DataGridTextColumn()
            {
                Header = "CNPJ",
                Binding = new Binding("Cnpj") { StringFormat = "00.000.000/0000-00" },
                Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells),
                ElementStyle = style
            };

            var descricaoColum = new DataGridTextColumn()
            {
                Header = "Descricao",
                Binding = new Binding("Descricao"),
                Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                ElementStyle = style
            };

            var statusColum = new DataGridTextColumn()
            {
                Header = "Status",
                Binding = new Binding("Status"),
                Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                ElementStyle = style
            };

            dgManifesto.Columns.Add(marquedColum);
            dgManifesto.Columns.Add(tipoColum);
            dgManifesto.Columns.Add(numNfeColum);
            dgManifesto.Columns.Add(serieNfeColum);
            dgManifesto.Columns.Add(cnpjNfeColum);
            dgManifesto.Columns.Add(descricaoColum);
            dgManifesto.Columns.Add(statusColum);
        }

        /// <summary>
        /// Layout for the aguardando and importados tags: the default columns plus state
        /// registration and emission date, the date shown as day/month/year with seconds.
        /// </summary>
        private void CriarCabecalhoDetalhado(Style style)
        {
            var marquedColum = new DataGridCheckBoxColumn()
            {
                Header = "",
                Binding = new Binding("IsMarcado")
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                },
                Width = new DataGridLength(1, DataGridLengthUnitType.Auto),
                ElementStyle = style
            };

            var tipoColum = new DataGridTextColumn()
            {
                Header = "Tipo",
                Binding = new Binding("TipoStr"),
                Width = new DataGridLength(1, DataGridLengthUnitType.Auto),
                ElementStyle = style
            };

            var numNfeColum = new DataGridTextColumn()
            {
                Header = "Número",
                Binding = new Binding("NumeroNf"),
                Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells),
                ElementStyle = style
            };

            var serieNfeColum = new DataGridTextColumn()
            {
                Header = "Série",
                Binding = new Binding("Serie"),
                Width = new DataGridLength(1, DataGridLengthUnitType.Auto),
                ElementStyle = style
            };

            var cnpjNfeColum = new DataGridTextColumn()
            {
                Header = "CNPJ",
                Binding = new Binding("Cnpj") { StringFormat = "00.000.000/0000-00" },
                Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells),
                ElementStyle = style
            };

            var ieNfeColum = new DataGridTextColumn()
            {
                Header = "IE",
                Binding = new Binding("InscricaoEstadual"),
                Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells),
                ElementStyle = style
            };

            var dataEmissaoNfeColum = new DataGridTextColumn()
            {
                Header = "Emitida Em",
                Binding = new Binding("DataHoraEmissao") { StringFormat = "dd/MM/yyyy HH:mm:ss" },
                Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells),
                ElementStyle = style
            };

            var statusColum = new DataGridTextColumn()
            {
                Header = "Status",
                Binding = new Binding("Status"),
                Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                ElementStyle = style
            };

            dgManifesto.Columns.Add(marquedColum);
            dgManifesto.Columns.Add(tipoColum);
            dgManifesto.Columns.Add(numNfeColum);
            dgManifesto.Columns.Add(serieNfeColum);
            dgManifesto.Columns.Add(cnpjNfeColum);
            dgManifesto.Columns.Add(ieNfeColum);
            dgManifesto.Columns.Add(dataEmissaoNfeColum);
            dgManifesto.Columns.Add(statusColum);
        }
    }
}
