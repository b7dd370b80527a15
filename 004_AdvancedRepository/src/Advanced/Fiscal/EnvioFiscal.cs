using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Estoque;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Functions;
using Advanced.Functions.Impressao;
using Advanced.Repository.Fiscal;
using DFe.Classes.Entidades;
using DFe.Classes.Flags;
using DFe.Utils;
using NFe.Classes;
using NFe.Classes.Servicos.Evento;
using NFe.Classes.Servicos.Tipos;
using NFe.Servicos;
using NFe.Servicos.Retorno;
using NFe.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml;
using NFe.Utils.Consulta;
using NFe.Utils.InformacoesSuplementares;
using NFe.Utils.NFe;

namespace Advanced.Repository.Advanced.Fiscal;

/// <summary>
/// Static class, so its three properties are shared by every caller in the process, and two
/// operations running at once would overwrite each other's current note.
/// </summary>
public static class EnvioFiscal
{
    #region Propriedades

    /// <summary>
    /// Current note for the operation in progress. ObterConfiguracao reads its TipoEmissao,
    /// ImprimirDanfe reads its Modelo and CodigoNotaFiscal, and EnviarAsync, ConsultarAsync,
    /// Cancelar and Inutilizar replace it at their start.
    /// </summary>
    public static NotaFiscal NotaFiscal { get; set; } = new NotaFiscal();
    /// <summary>
    /// Items of the note being sent. EnviarAsync sets this from its parameters, and ImprimirDanfe
    /// passes it to the printer in its non-PDF branch.
    /// </summary>
    public static List<NotaFiscal.Item> Itens { get; set; } = new List<NotaFiscal.Item>();
    /// <summary>
    /// Payments of the note being sent. EnviarAsync assigns this together with Itens, and
    /// ImprimirDanfe prints from it when the conference printer is not a PDF printer.
    /// </summary>
    public static List<NotaFiscal.Pagamento> Pagamentos { get; set; } = new List<NotaFiscal.Pagamento>();

    #endregion

    #region --> SelecionarCertificadoDigital

    /// <summary>
    /// Exibe a janela de seleção de certificado digital
    /// </summary>
    /// <returns></returns>
    public static Tuple<string,string,DateTime> SelecionarCertificadoDigital()
    {
        // Stays null when the user closes the dialog without choosing, which leaves the default
        // return value in place.
        X509Certificate2 certificado = null;
        // Default result: empty subject, empty serial and DateTime.MinValue. Callers can tell
        // "nothing selected" apart by the empty serial.
        Tuple<string,string,DateTime> retornoFuncao = new Tuple<string, string,DateTime>(string.Empty,string.Empty,DateTime.MinValue);
        try
        {
            // "MY" is the personal certificate store of the current Windows user.
            X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
            // OpenExistingOnly makes Open throw when the store does not exist; that exception
            // lands in the catch below and the default tuple is returned.
            store.Open(OpenFlags.OpenExistingOnly);
            // The dialog offers only certificates that are valid right now and whose key usage
            // includes digital signature; the true argument of each Find keeps only valid matches.
            // SingleSelection limits the returned collection to at most one entry.
            X509Certificate2Collection collection = X509Certificate2UI.SelectFromCollection(
                store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, true)
                    .Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, true), 
                    "Certificados Digitais", 
                    "Selecione o Certificado Digital para uso no aplicativo", 
                    X509SelectionFlag.SingleSelection);
            
            // An empty collection means the dialog was cancelled.
            if (collection.Any())
                certificado = collection[0];

            // The store is closed before the tuple is built because the chosen certificate object
            // stays usable after Close.
            store.Close();

            // Returns subject, serial number and expiry date. The serial is the value
            // ObterConfiguracao later reads from Parametros.Configuracao.NumeroCertificado to find
            // the A3 certificate.
            if (certificado != null) 
                retornoFuncao = new Tuple<string, string, DateTime>(certificado.Subject, certificado.SerialNumber, certificado.NotAfter);
        }
        catch(Exception ex)
        {
            // The error is handed to RecuperarErro with true and the method still returns the
            // default tuple instead of throwing.
            ex.RecuperarErro(true);
        }

        // Also reached after an exception, so callers always get a tuple and never null.
        return retornoFuncao;
    }

    #endregion

    #region --> Configuração de Envio (Método Privado)

    /// <summary>
    /// Método para customizar as configurações necessárias para realizar as operações de envio, cancelamento e inutilização conforme o seu modelo de documento
    /// </summary>
    /// <param name="modelo">O modelo da nota fiscal (65 para NFC-e, 55 para NF-e)</param>
    /// <returns></returns>
    private static ConfiguracaoServico ObterConfiguracao(int modelo)
    {
        // Converts the company's state abbreviation text into the library's Estado enum, ignoring
        // case. If the text does not parse, estado keeps its default value and no error is raised,
        // so a wrong state setting shows up only when SEFAZ is contacted.
        Enum.TryParse(Parametros.Configuracao.CidadePadrao.Estado, true, out Estado estado);

        // In debug builds the XSD schemas are read from a schemas\NFe folder under the working
        // directory; otherwise a fixed absolute folder is used. ValidarSchemas is on, so Valida
        // needs these files at one of these paths.
        string diretorioSchemas = Parametros.IsDebug ? $"{Environment.CurrentDirectory}\\schemas\\NFe" : "C:\\AlveTra\\bin\\schemas\\NFe";

        // Builds a fresh configuration on every call, so changes to Parametros.Configuracao or to
        // the current NotaFiscal take effect on the next service call. tpEmis is a direct cast of
        // NotaFiscal.TipoEmissao, which relies on both enums sharing numeric values. Every value
        // of modelo other than 65 selects NF-e, and TimeOut is in milliseconds, so a SEFAZ call
        // waits up to 20 seconds.
        return new ConfiguracaoServico()
        {
            tpAmb = Parametros.Configuracao.AmbienteNF == Configuracao.Ambiente.Homologacao ? TipoAmbiente.Homologacao : TipoAmbiente.Producao, //Tipo de ambiente que ira enviar a NF-e
            RemoverAcentos = true, //Remover os acentos do XML
            tpEmis = (NFe.Classes.Informacoes.Identificacao.Tipos.TipoEmissao)NotaFiscal.TipoEmissao,//Forma de emissão da NF-e
            ProtocoloDeSeguranca = ServicePointManager.SecurityProtocol, //Versão do TLS utilizado

            #region Certificado

            Certificado = new ConfiguracaoCertificado()
            {
                TipoCertificado = TipoCertificado.A3,
                Serial = Parametros.Configuracao.NumeroCertificado,
            },

            #endregion

            ValidarSchemas = true, //Validar os XML pelo DFe.Utils de Schema e caso seja necessário as propriedades customizada pelo utilizador
            DiretorioSchemas = diretorioSchemas, //Local onde contem os arquivos XSD

            #region Definição das versões (você tera que alterar as versões abaixo por versões ainda validas e suportadas pela SEFAZ)

            VersaoLayout = VersaoServico.Versao400,
            VersaoNFeAutorizacao = VersaoServico.Versao400,
            VersaoNFeRetAutorizacao = VersaoServico.Versao400,
            VersaoNfeInutilizacao = VersaoServico.Versao400,
            VersaoNfeRecepcao = VersaoServico.Versao400,
            VersaoNfeConsultaProtocolo = VersaoServico.Versao400,

            #endregion

            cUF = estado, //Codigo do estado da empresa
            ModeloDocumento = modelo == 65 ? ModeloDocumento.NFCe : ModeloDocumento.NFe, //Modelo de documento fiscal eletrônico
            TimeOut = 20000 //Timeout para comunicação com a SEFAZ
        };
    }

    #endregion

    #region --> ConfigurarServicosNFe (Método Público)

    /// <summary>
    /// Método que retorna uma instância de ServicosNFe, serviço principal utilizado para a comunicação com a SEFAZ
    /// </summary>
    /// <param name="modelo">O modelo da nota fiscal (65 para NFC-e, 55 para NF-e)</param>
    /// <returns></returns>
    public static ServicosNFe ConfigurarServicosNFe(int modelo)
    {
        // Reads the static NotaFiscal through ObterConfiguracao, so the caller must assign the
        // note first or the previous note's emission type is used.
        var configuracao = ObterConfiguracao(modelo);

        //O certificado é localizado pelo serial informado na configuração
        return new ServicosNFe(configuracao, null);
    }

    #endregion

    #region --> Fluxo de Envio Principal e Métodos Auxiliares

    /// <summary>
    /// Realiza o envio da nota fiscal para a SEFAZ
    /// </summary>
    /// <param name="param">Parâmetros do envio da nota fiscal</param>
    public static async Task<Tuple<int, string>> EnviarAsync(ParametrosEnvioNotaFiscal param)
    {
        // Default result (0, empty). The offline path returns (0, "A Enviar"), and the SEFAZ paths
        // return the final status code and message.
        Tuple<int, string> retornoFuncao = new Tuple<int, string>(0, string.Empty);
        // Filled only for model 65; it stays empty for NF-e and is passed on to the printing and
        // contingency helpers either way.
        string qrCodeNFCe = string.Empty;

        // Any exception in the steps below is saved as status 0 with its message, and for NFC-e it
        // triggers the contingency fallback in the catch block.
        try
        {
            // 1 - Configurar
            if (!param.IsChamouDoMobile)
                Auxiliar.IniciarLoading("Configurando...", true, true);

            // The emission time is taken at send time, not when the note was created, and is saved
            // before the XML is built.
            param.NotaFiscal.DataHoraEmissao = DateTime.Now;

            // Offline emission marks the note as contingency right away, with the same timestamp
            // as the emission.
            if (param.NotaFiscal.TipoEmissao == TipoEmissao.OffLine)
            {
                param.NotaFiscal.DataHoraContingencia = DateTime.Now;
                param.NotaFiscal.IsContingencia = true;
            }

            // Stored before XML creation, so even if a later step throws, the database keeps the
            // emission date that went into the XML.
            NotasFiscaisDAO.GravarDataEmissao(param.NotaFiscal.Modelo, param.NotaFiscal.Serie, param.NotaFiscal.Numero, param.NotaFiscal.DataHoraEmissao);

            // The static properties must point at this note before CriarXml and ObterConfiguracao
            // run, because ObterConfiguracao reads NotaFiscal.TipoEmissao and ImprimirDanfe later
            // prints from Itens and Pagamentos.
            NotaFiscal = param.NotaFiscal;
            Itens = param.Itens;
            Pagamentos = param.Pagamentos;

            if (!param.IsChamouDoMobile)
                Auxiliar.AtualizarLoading("Configurando...", TipoLoading.Final, false);

            // 2 - Criar XML
            if (!param.IsChamouDoMobile)
                Auxiliar.AtualizarLoading("Criando XML...", TipoLoading.Inicio, false);
            // The key is read and saved only after CriarXml returns, and the NotaFiscal.XML parsed
            // in step 3 is the text present at that point.
            ServicoNFe.CriarXml();
            // Persists the access key immediately, so a note that fails later in the flow can
            // still be found by its key.
            NotasFiscaisDAO.GravarChave(NotaFiscal.CodigoNotaFiscal, NotaFiscal.Chave);
            if (!param.IsChamouDoMobile)
                Auxiliar.AtualizarLoading("Criando XML...", TipoLoading.Final, false);

            // 3 - Construir, Assinar e Validar
            NFe.Utils.ConfiguracaoServico configuracao = ObterConfiguracao(NotaFiscal.Modelo);
            // Turns the XML string into the library's NFe object so that the supplement, signature
            // and validation can be applied to it.
            var nfeClasse = DFe.Utils.FuncoesXml.XmlStringParaClasse<NFe.Classes.NFe>(NotaFiscal.XML);

            // NFC-e: informações suplementares (URL de consulta e QR Code)
            if (NotaFiscal.Modelo == 65)
            {
                // The NFC-e supplement (consultation URL and QR code) is filled before Assina and
                // Valida, so schema validation sees the complete document.
                nfeClasse.infNFeSupl = new infNFeSupl();

                // ObterConfiguracao always sets VersaoLayout to 4.00, so with the current
                // configuration this branch always runs.
                if (configuracao.VersaoLayout == VersaoServico.Versao400)
                    nfeClasse.infNFeSupl.urlChave = ExtinfNFeSupl.ObterUrlConsulta(nfeClasse.infNFeSupl, nfeClasse, VersaoQrCode.QrCodeVersao2);

                // The QR code URL is built with version 2 of the QR format, using the token id and
                // CSC token from the configuration.
                nfeClasse.infNFeSupl.qrCode = ExtinfNFeSupl.ObterUrlQrCode(nfeClasse.infNFeSupl, nfeClasse, VersaoQrCode.QrCodeVersao2,
                    Parametros.Configuracao.IDToken, Parametros.Configuracao.CSCToken);
            }

            // Signing must come before validation; ObterXmlString later serialises the signed
            // object.
            nfeClasse.Assina(configuracao);
            nfeClasse.Valida(configuracao);

            // NFC-e: Gerar QR Code
            if (NotaFiscal.Modelo == 65)
            {
                // The library wraps the QR code text in CDATA markers; these are removed so the
                // printers receive the plain URL.
                qrCodeNFCe = nfeClasse.infNFeSupl.qrCode.Replace("<![CDATA[", string.Empty).Replace("]]>", string.Empty);
            }

            // 4 - Modo contingência => retorna cedo
            if (NotaFiscal.TipoEmissao == TipoEmissao.OffLine)
            {
                // In offline mode the signed XML is saved and nothing is sent to SEFAZ. The note
                // keeps the contingency flags set in step 1.
                NotaFiscal.XML = nfeClasse.ObterXmlString();
                retornoFuncao = new Tuple<int, string>(0, "A Enviar");
                NotasFiscaisDAO.GravarXML(NotaFiscal.CodigoNotaFiscal, NotaFiscal.XML);

                // Without DANFE printing the method returns here, and the finally block still
                // runs.
                if (!param.IsImprimirDanfeNFCe)
                    return retornoFuncao;

                if (!param.IsChamouDoMobile)
                    Auxiliar.AtualizarLoading("Imprimindo DANFCE...", TipoLoading.Inicio, false);

                // Prints offline notes with the conference printer code even when that code is 0;
                // this path does not check for an unset printer.
                global::Advanced.Functions.Impressao.Impressao.ImprimirDanfeNFCe(param.NotaFiscal, param.Itens, param.Pagamentos, qrCodeNFCe, true,
                    Parametros.Configuracao.ImpressoraConferencia.CodigoImpressora, param.IsChamouDoMobile);

                if (!param.IsChamouDoMobile)
                    Auxiliar.AtualizarLoading("Imprimindo DANFCE...", TipoLoading.Final, false);

                return retornoFuncao;
            }

            // 5 - Enviar à SEFAZ
            var servicosNFe = ConfigurarServicosNFe(NotaFiscal.Modelo);

            // NFC-e e BA são síncronas
            var indicador = IndicadorSincronizacao.Assincrono;
            // The comparison ignores case, so "BA", "Ba" or "ba" all make the call synchronous.
            // NF-e from every other state is sent asynchronously and answered with a receipt
            // number.
            if (Parametros.Configuracao.CidadePadrao.Estado.Equals("ba", StringComparison.InvariantCultureIgnoreCase) || NotaFiscal.Modelo == 65)
                indicador = IndicadorSincronizacao.Sincrono;

            // Sends a batch with id 1 that holds only this note.
            var retornoEnvio = servicosNFe.NFeAutorizacao(1, indicador, new List<NFe.Classes.NFe> { nfeClasse }, false);

            // Starts from the batch-level status. The two branches below can replace it with the
            // status of the note itself.
            int codigoResposta = retornoEnvio.Retorno.cStat;
            string motivo = retornoEnvio.Retorno.xMotivo;
            string protocolo = string.Empty;
            string numeroRecibo = string.Empty;

            // When the batch reply is 104, the outcome of the note is in protNFe. Each access uses
            // ?., so a missing node gives status 0, a null motive and no protocol instead of an
            // exception.
            if (codigoResposta == 104)
            {
                codigoResposta = retornoEnvio.Retorno.protNFe?.infProt?.cStat ?? 0;
                motivo = retornoEnvio.Retorno.protNFe?.infProt?.xMotivo;
                protocolo = retornoEnvio.Retorno.protNFe?.infProt?.nProt;
                numeroRecibo = retornoEnvio.Retorno.infRec?.nRec;
            }

            // A 103 reply carries only a receipt number, so a second call, NFeRetAutorizacao, is
            // made with it to get the note's protocol. There is a single call with no retry loop.
            if (codigoResposta == 103)
            {
                numeroRecibo = retornoEnvio.Retorno.infRec?.nRec;

                // Blocks the thread on this call; the method awaits only when ConsultarAsync is
                // called later.
                var retornoRecibo = servicosNFe.NFeRetAutorizacao(numeroRecibo);

                var protNFe = retornoRecibo.Retorno.protNFe;
                // Only the first protocol is read, which matches a batch of one note.
                var protNFeFirst = protNFe.FirstOrDefault();

                // If the receipt query has no infProt, the 103 status and the batch message stay
                // as the result and protocolo stays empty.
                var infProt = protNFeFirst?.infProt;
                if (infProt is not null)
                {
                    codigoResposta = infProt.cStat;
                    motivo = infProt.xMotivo;
                    protocolo = infProt.nProt;
                }
            }

            // The status is saved for every SEFAZ outcome, rejections included, before any
            // branching.
            NotasFiscaisDAO.GravarStatusMensagem(param.NotaFiscal.CodigoNotaFiscal, codigoResposta, motivo);

            // Only non-blank protocols are stored, so a rejected note keeps whatever protocol it
            // already had.
            if (!string.IsNullOrWhiteSpace(protocolo))
            {
                if (!param.IsChamouDoMobile)
                    Auxiliar.AtualizarLoading("Recuperando Protocolo...", TipoLoading.Inicio, false);
                NotasFiscaisDAO.GravarProtocoloAutorizacao(param.NotaFiscal.CodigoNotaFiscal, protocolo);
                if (!param.IsChamouDoMobile)
                    Auxiliar.AtualizarLoading("Recuperando Protocolo...", TipoLoading.Final, false);
            }

            // Saves EnvioStr, the XML text that was sent, with CDATA markers removed. For
            // authorised notes and for 204, ConsultarAsync later replaces it with the merged XML.
            param.NotaFiscal.XML = retornoEnvio.EnvioStr.Replace("<![CDATA[", string.Empty).Replace("]]>", string.Empty);
            // A synchronous reply has no receipt, so null becomes an empty string before it is
            // stored.
            param.NotaFiscal.NumeroRecibo = numeroRecibo ?? string.Empty;

            NotasFiscaisDAO.GravarXML(param.NotaFiscal.CodigoNotaFiscal, param.NotaFiscal.XML);

            // This is the value returned from here on, even when ConsultarAsync below produces a
            // different status.
            retornoFuncao = new Tuple<int, string>(codigoResposta, motivo);

            // NFC-e com rejeição => fallback contingência
            var isNFeSemSucesso = codigoResposta != 100 && param.NotaFiscal.Modelo == 65;
            // Any NFC-e status other than 100 (for example a rejection) switches the note to
            // contingency; GravarContingenciaNFCe handles its printing, so ImprimirDanfe is
            // skipped.
            if (isNFeSemSucesso)
            {
                param.NotaFiscal.Status = codigoResposta;
                param.NotaFiscal.Mensagem = motivo;
                // Status and message are copied onto the note first so that anything reading the
                // note during the contingency step sees them.
                GravarContingenciaNFCe(param, qrCodeNFCe);
                return retornoFuncao;
            }

            // NFe ou NFC-e com autorização (100)
            var isSucesso = codigoResposta == 100;
            // An NF-e that is neither 100 nor 204 skips both queries and only reaches
            // ImprimirDanfe, which never prints model 55.
            if (isSucesso)
            {
                // Writes the same status a second time and calls the single-argument
                // GravarContingencia, the same call ConsultarAsync pairs with clearing the note's
                // contingency fields.
                NotasFiscaisDAO.GravarStatusMensagem(NotaFiscal.CodigoNotaFiscal, codigoResposta, motivo);
                NotasFiscaisDAO.GravarContingencia(NotaFiscal.CodigoNotaFiscal);

                // Passes the static NotaFiscal, which is param.NotaFiscal since step 1.
                // ConsultarAsync rebuilds and saves the XML merged with the protocol, and its own
                // result tuple is discarded here.
                await ConsultarAsync(NotaFiscal);
            }
            else if (codigoResposta == 204)
            {
                // Duplicidade: a nota já foi autorizada, a consulta recupera o protocolo
                await ConsultarAsync(NotaFiscal);
            }

            // Reached by authorised notes, duplicates and NF-e rejections; ImprimirDanfe decides
            // by itself whether anything is printed.
            ImprimirDanfe(qrCodeNFCe, param);

            return retornoFuncao;
        }
        catch (Exception ex)
        {
            // The tuple returned after an exception has code 0, which is also the code of the
            // offline path, so only the message distinguishes them.
            ex.RecuperarErro();
            retornoFuncao = new Tuple<int, string>(0, ex.Message.ToString());
            // The exception message replaces any status saved earlier for this note.
            NotasFiscaisDAO.GravarStatusMensagem(param.NotaFiscal.CodigoNotaFiscal, 0, ex.Message);

            // Contingência NFC-e em caso de erro
            if (param.NotaFiscal.Modelo == 65)
            {
                param.NotaFiscal.Status = 0;
                param.NotaFiscal.Mensagem = ex.Message;
                GravarContingenciaNFCe(param, qrCodeNFCe);
            }
        }
        finally
        {
            // The loading overlay is closed only when the caller asked for it and the call came
            // from the desktop, so a caller can chain several sends under one overlay.
            if (param.IsFinalizarLoading && !param.IsChamouDoMobile)
                Auxiliar.FinalizarLoading();
        }

        return retornoFuncao;
    }

    /// <summary>
    /// Imprime o DANFC-e em caso de envio fora do modo contingência.
    /// </summary>
    private static void ImprimirDanfe(string qrCodeNFCe, ParametrosEnvioNotaFiscal param)
    {
        // Each condition below can only add a reason to skip: printing not requested, no
        // conference printer configured (code 0), DANFCE already printed for this note, or a model
        // 55 note.
        var condicaoNaoImprimir = !param.IsImprimirDanfeNFCe;
        // A printer code of 0 means no conference printer is configured.
        condicaoNaoImprimir |= Parametros.Configuracao.ImpressoraConferencia.CodigoImpressora == 0;
        // Asks the database whether this note's DANFCE was printed before, so an earlier print
        // from the contingency path is not repeated.
        condicaoNaoImprimir |= NotasFiscaisDAO.VerificarImpressaoDanfce(NotaFiscal.CodigoNotaFiscal);
        // NF-e notes never print here; their DANFE goes through Imprimir instead.
        condicaoNaoImprimir |= NotaFiscal.Modelo == 55; // nunca deveria ser NFE

        if (condicaoNaoImprimir)
            return;

        if (!param.IsChamouDoMobile)
            Auxiliar.AtualizarLoading("Imprimindo DANFCE...", TipoLoading.Inicio, false);

        // É pdf? ou PRINTER? (Nunca deveria ser PDF, mas caso seja verificamos)
        if (Parametros.Configuracao.ImpressoraConferencia.IsPdf)
        {
            // The PDF branch prints from param's lists and returns right away, so it does not post
            // the final loading step below.
            global::Advanced.Functions.Impressao.Impressao.ImprimirDanfeNFCe(param.NotaFiscal, param.Itens, param.Pagamentos, qrCodeNFCe, true,
                Parametros.Configuracao.ImpressoraConferencia.CodigoImpressora, param.IsChamouDoMobile);
            return;
        }
        else
        {
            // The printer branch uses the static note, items and payments, which EnviarAsync set
            // from param in step 1.
            global::Advanced.Functions.Impressao.Impressao.ImprimirDanfeNFCe(NotaFiscal, Itens, Pagamentos, qrCodeNFCe, true,
                Parametros.Configuracao.ImpressoraConferencia.CodigoImpressora, param.IsChamouDoMobile);
        }

        // Posts the final loading step only in the printer branch.
        if (!param.IsChamouDoMobile)
            Auxiliar.AtualizarLoading("Imprimindo DANFCE...", TipoLoading.Final, false);
    }

    #endregion

    #region --> ConsultarAsync (Método Público)

    /// <summary>
    /// Consulta a nota fiscal
    /// </summary>
    /// <param name="notaFiscal">Referência da nota fiscal</param>
    public static async Task<Tuple<int, string>> ConsultarAsync(NotaFiscal notaFiscal)
    {
        // Default (0, empty); an exception changes it to (1, message).
        Tuple<int, string> retornoFuncao = new Tuple<int, string>(0, string.Empty);

        try
        {
            // The loading call is made without IniciarLoading, so it assumes an overlay opened by
            // the caller, as in EnviarAsync.
            Auxiliar.AtualizarLoading($"Consultando nota #{notaFiscal.Numero}...", TipoLoading.Inicio, false);
            // Assigned before ConfigurarServicosNFe so that ObterConfiguracao reads this note's
            // emission type.
            NotaFiscal = notaFiscal;

            // The services object and the configuration are built separately, because the
            // configuration is needed again to sign and validate the rebuilt XML.
            ServicosNFe servicosNFe = ConfigurarServicosNFe(notaFiscal.Modelo);
            NFe.Utils.ConfiguracaoServico configuracao = ObterConfiguracao(notaFiscal.Modelo);
            // Asks SEFAZ for the note's current situation by access key, so the key must already
            // be set.
            RetornoNfeConsultaProtocolo retornoConsulta = servicosNFe.NfeConsultaProtocolo(notaFiscal.Chave);
            int codigoResposta = retornoConsulta.Retorno.cStat;
            string motivoRetorno = retornoConsulta.Retorno.xMotivo;
            // Uses the protocol in the reply when there is one, otherwise keeps the protocol
            // already stored on the note, which may also be empty.
            string protocoloAutorizacao = retornoConsulta.Retorno.protNFe?.infProt?.nProt ?? notaFiscal.ProtocoloAutorizacao;
            // The XML is rebuilt from the note's data instead of reusing the stored text.
            ServicoNFe.ReconstruirXml(notaFiscal);
            // Parses the rebuilt XML so it can be signed, given its NFC-e supplement and validated
            // before the merge.
            var nfeClasse = DFe.Utils.FuncoesXml.XmlStringParaClasse<NFe.Classes.NFe>(notaFiscal.XML);
            // Signs only when the rebuilt XML has no signature, so an existing signature is kept.
            if (nfeClasse.Signature is null)
                nfeClasse.Assina(configuracao);

            // Reads the static NotaFiscal, which is the same object as notaFiscal since the
            // assignment above. Unlike EnviarAsync, the supplement is rebuilt here after signing.
            if (NotaFiscal.Modelo == 65)
            {
                nfeClasse.infNFeSupl = new infNFeSupl();
                nfeClasse.infNFeSupl.urlChave = ExtinfNFeSupl.ObterUrlConsulta(nfeClasse.infNFeSupl, nfeClasse, VersaoQrCode.QrCodeVersao2);
                nfeClasse.infNFeSupl.qrCode = ExtinfNFeSupl.ObterUrlQrCode(nfeClasse.infNFeSupl, nfeClasse, VersaoQrCode.QrCodeVersao2,
                    Parametros.Configuracao.IDToken, Parametros.Configuracao.CSCToken);
            }

            // Schema validation failures throw and end up as (1, message), before anything is
            // saved.
            nfeClasse.Valida(configuracao);
            // Merges the SEFAZ reply with the rebuilt note, CDATA removed, into one XML string.
            // The result holds the protocol, which GerarDataTableNfe later reads for printing.
            notaFiscal.XML = Util.MesclarXmls(TipoServico.PedidoConsultaSituacaoNFe, retornoConsulta.Retorno.ObterXmlString(), nfeClasse.ObterXmlString().Replace("<![CDATA[", string.Empty).Replace("]]>", string.Empty), "NF", protocoloAutorizacao);

            NotasFiscaisDAO.GravarXML(notaFiscal.CodigoNotaFiscal, notaFiscal.XML);
            NotasFiscaisDAO.GravarStatusMensagem(notaFiscal.CodigoNotaFiscal, codigoResposta, motivoRetorno);

            // Only status 100 clears the contingency data, both in the database and on the
            // in-memory note.
            if (codigoResposta == 100)
            {
                NotasFiscaisDAO.GravarContingencia(notaFiscal.CodigoNotaFiscal);
                notaFiscal.IsContingencia = false;
                notaFiscal.DataHoraContingencia = DateTime.MinValue;
                notaFiscal.MotivoContingencia = string.Empty;
            }

            // A blank protocol is never written, so an existing stored protocol is never
            // overwritten with empty text.
            if (!string.IsNullOrWhiteSpace(protocoloAutorizacao))
                NotasFiscaisDAO.GravarProtocoloAutorizacao(NotaFiscal.CodigoNotaFiscal, protocoloAutorizacao);

            retornoFuncao = new Tuple<int, string>(codigoResposta, motivoRetorno);
        }
        catch (Exception ex)
        {
            Auxiliar.AtualizarLoading($"Consultando nota #{notaFiscal.Numero}...", TipoLoading.Erro, false);
            ex.RecuperarErro();
            retornoFuncao = new Tuple<int, string>(1, ex.Message.ToString());
        }

        // This is the only await in the method; everything before it runs synchronously on the
        // caller's thread.
        await Task.Delay(1);
        Auxiliar.AtualizarLoading($"Consultando nota #{notaFiscal.Numero}...", TipoLoading.Final, false);

        return retornoFuncao;
    }

    #endregion

    #region --> GravarContingenciaNFCe

    /// <summary>
    /// Grava a NFCe como contingência
    /// </summary>
    private static void GravarContingenciaNFCe(ParametrosEnvioNotaFiscal param, string qrCodeNFCe)
    {
        // Contingency time is set when the fallback happens, not when the note was emitted.
        param.NotaFiscal.DataHoraContingencia = DateTime.Now;
        param.NotaFiscal.MotivoContingencia = "Problema técnico";
        NotasFiscaisDAO.GravarContingencia(param.NotaFiscal.CodigoNotaFiscal, param.NotaFiscal.DataHoraContingencia,
            param.NotaFiscal.MotivoContingencia);

        // Printing needs a configured printer, a DANFCE not already printed, the "print nothing in
        // NFC-e contingency" setting off, and the caller's print flag; the message below is shown
        // even when none of that holds.
        if (Parametros.Configuracao.ImpressoraConferencia.CodigoImpressora != 0 && !NotasFiscaisDAO.VerificarImpressaoDanfce(param.NotaFiscal.CodigoNotaFiscal) &&!Parametros.Configuracao.isNaoImprimirNadaNFCeContingencia)
        {
            if (param.IsImprimirDanfeNFCe)
            {
                // Prints twice, once with the fifth argument true and once with false, so two
                // copies come out of the same printer.
                global::Advanced.Functions.Impressao.Impressao.ImprimirDanfeNFCe(param.NotaFiscal, param.Itens, param.Pagamentos, qrCodeNFCe, true,
                    Parametros.Configuracao.ImpressoraConferencia.CodigoImpressora, param.IsChamouDoMobile);
                global::Advanced.Functions.Impressao.Impressao.ImprimirDanfeNFCe(param.NotaFiscal, param.Itens, param.Pagamentos, qrCodeNFCe, false,
                    Parametros.Configuracao.ImpressoraConferencia.CodigoImpressora, param.IsChamouDoMobile);
            }
        }

        // Desktop callers are told that the note is in contingency and must be resent; mobile
        // callers only get the status in the returned tuple.
        if (!param.IsChamouDoMobile)
            Auxiliar.ExibirMensagem("ATENÇÃO!!! Foi detectado problema técnico ao emitir a NFC-e. Devido a isso, a NFC-e foi emitida" +
                                    " em contingência, verifique as notas fiscais em contingência e tente reenviá-las novamente."
                , "NFC-e em Contingência", MessageBoxTipo.OK, MessageBoxImagem.Atencao, 0, true, MessageBoxTamanho.Normal, true, false);
    }

    #endregion

    #region --> Cancelar

    /// <summary>
    /// Cancels an authorised note via a SEFAZ cancellation event and returns the status and
    /// message, or (1, message) on error.
    /// </summary>
    public static Tuple<int, string> Cancelar(NotaFiscal notaFiscal, string motivoCancelamento)
    {
        Tuple<int, string> retornoFuncao = new Tuple<int, string>(0, string.Empty);

        try
        {
            // Without an access key nothing can be cancelled, so (0, empty) is returned. The
            // finally block still runs and calls FinalizarLoading, though no overlay was started.
            if (string.IsNullOrWhiteSpace(notaFiscal.Chave))
                return retornoFuncao;

            // NotaFiscal is assigned before ConfigurarServicosNFe so that the configuration uses
            // this note's emission type.
            Auxiliar.IniciarLoading("Configurando...", true, true);
            NotaFiscal = notaFiscal;

            var servicosNFe = ConfigurarServicosNFe(NotaFiscal.Modelo);

            Auxiliar.AtualizarLoading("Configurando...", TipoLoading.Final, false);

            Auxiliar.AtualizarLoading("Cancelando nota...", TipoLoading.Inicio, false);

            // Sends a lot id of 1 and a sequence of 1, together with the authorisation protocol,
            // the key, the reason text and the company CPF/CNPJ.
            RetornoRecepcaoEvento retornoRecepcao = servicosNFe.RecepcaoEventoCancelamento(1, 1,
                notaFiscal.ProtocoloAutorizacao, notaFiscal.Chave, motivoCancelamento, Parametros.Configuracao.CpfCnpjCliente);

            // Reads the first event reply; an empty list throws and the catch returns (1,
            // message).
            int codigoResposta = retornoRecepcao.Retorno.retEvento[0].infEvento.cStat;
            string motivoRetorno = retornoRecepcao.Retorno.retEvento[0].infEvento.xMotivo;
            string protocolo = retornoRecepcao.Retorno.retEvento[0].infEvento.nProt;

            retornoFuncao = new Tuple<int, string>(codigoResposta, motivoRetorno);

            // Both 135 and 573 are treated as a successful cancellation and mapped to 101, the
            // status the rest of the code checks for cancelled notes; every other status is
            // returned unchanged and nothing is saved.
            if (retornoFuncao.Item1 is 135 or 573)
            {
                retornoFuncao = new Tuple<int, string>(101, "Cancelamento de NF-e homologado");
                NotasFiscaisDAO.GravarStatusMensagem(notaFiscal.CodigoNotaFiscal, 101, "Cancelamento de NF-e homologado");
                NotasFiscaisDAO.GravarCancelamento(notaFiscal.CodigoNotaFiscal, protocolo, retornoRecepcao.EnvioStr);
                // Clears the stored XML after saving the event request; the note then has an empty
                // XML, which GerarDataTableNfe rebuilds through ServicoNFe.ReconstruirXml before
                // printing.
                NotasFiscaisDAO.GravarXML(notaFiscal.CodigoNotaFiscal, string.Empty);
            }

            Auxiliar.AtualizarLoading("Cancelando nota...", TipoLoading.Final, false);

        }
        catch (Exception ex)
        {
            // Unlike EnviarAsync, errors are not written to the database here.
            retornoFuncao = new Tuple<int, string>(1, ex.Message.ToString());
        }
        finally
        {
            // Always closes the overlay, including after the early return for a missing key.
            Auxiliar.FinalizarLoading();
        }

        return retornoFuncao;
    }
    #endregion

    #region --> Inutilizar

    /// <summary>
    /// Voids a range of numbers at SEFAZ and, when the reply matches one of the listed codes, marks
    /// every number in the range in the database.
    /// </summary>
    public static Tuple<int, string> Inutilizar(int modelo, string serie, int numeroInicial, int numeroFinal, string justificativa)
    {
        Tuple<int, string> retornoFuncao = new Tuple<int, string>(0, string.Empty);

        try
        {
            Auxiliar.IniciarLoading("Configurando...", true, true);
            // Replaces the static note with one that has only the environment and model set, so
            // ObterConfiguracao reads the TipoEmissao of a freshly created NotaFiscal.
            NotaFiscal = new NotaFiscal()
            {
                Ambiente = Parametros.Configuracao.AmbienteNF,
                Modelo = modelo
            };

            // The model passed in chooses NF-e or NFC-e services; any value other than 65 means
            // NF-e.
            var servicosNFe = ConfigurarServicosNFe(modelo);

            Auxiliar.AtualizarLoading("Configurando...", TipoLoading.Final, false);
            Auxiliar.AtualizarLoading("Enviando XML...", TipoLoading.Inicio, false);

            // The year is the last two digits of the current date, and the series text is
            // converted with IsInt. The model is cast straight to ModeloDocumento, which relies on
            // the enum's numeric values.
            RetornoNfeInutilizacao retornoInutilizacao = servicosNFe.NfeInutilizacao(Parametros.Configuracao.CpfCnpjCliente,
                Convert.ToInt32(DateTime.Now.ToString("yy")), (ModeloDocumento)modelo, serie.IsInt(), numeroInicial,
                numeroFinal, justificativa);

            int codigoResposta = retornoInutilizacao.Retorno.infInut.cStat;
            string motivoRetorno = retornoInutilizacao.Retorno.infInut.xMotivo;
            string protocolo = retornoInutilizacao.Retorno.infInut.nProt;
            retornoFuncao = new Tuple<int, string>(codigoResposta, motivoRetorno);

            // Only the four listed codes update the database; any other reply is returned without
            // recording anything.
            switch (codigoResposta)
            {
                case 102:
                case 563:
                case 206:
                case 256:

                    // The range is inclusive, so 10 to 12 records three notes; if the start is
                    // greater than the end, nothing is recorded.
                    for (int i = numeroInicial; i <= numeroFinal; i++)
                    {
                        // The code expects an object back for every number and treats
                        // CodigoNotaFiscal 0 as "no such note yet".
                        NotaFiscal notaFiscal = NotasFiscaisDAO.RecuperarPorNumero(modelo, serie, i);

                        // Numbers that were never used get a placeholder note first so that the
                        // voiding can be attached to a row.
                        if (notaFiscal.CodigoNotaFiscal is 0)
                        {
                            NotasFiscaisDAO.Gravar(new NotaFiscal()
                            {
                                Modelo = modelo,
                                Serie = serie,
                                Numero = i
                            }, true);

                            // The new id is read from the connection right after the insert, so
                            // nothing else may insert in between.
                            notaFiscal.CodigoNotaFiscal = Connection.RecuperarAutoIncrement();
                        }

                        // Every number in the range gets the same status, protocol and request
                        // XML.
                        NotasFiscaisDAO.GravarStatusMensagem(notaFiscal.CodigoNotaFiscal, codigoResposta, motivoRetorno);
                        NotasFiscaisDAO.GravarInutilizacao(notaFiscal.CodigoNotaFiscal, protocolo, retornoInutilizacao.EnvioStr);
                        NotasFiscaisDAO.GravarContingencia(notaFiscal.CodigoNotaFiscal);
                    }

                    break;
            }

            Auxiliar.AtualizarLoading("Enviando XML...", TipoLoading.Final, false);
        }
        catch (Exception ex)
        {
            retornoFuncao = new Tuple<int, string>(1, ex.Message.ToString());
        }
        finally
        {
            Auxiliar.FinalizarLoading();
        }

        return retornoFuncao;
    }
    #endregion

    #region --> BaixarNotasFiscais

    /// <summary>
    /// Requests the distribution of documents for the company from SEFAZ and returns the raw reply
    /// text without parsing it.
    /// </summary>
    public static string BaixarNotasFiscais()
    {
        // Always uses the NF-e model, but still reads whatever note is current in NotaFiscal for
        // the emission type.
        var servicosNFe = ConfigurarServicosNFe(55);

        //Codigo do Estado
        var uf = Parametros.Configuracao.CidadePadrao.Estado;

        // Passes the state as text together with the company CPF/CNPJ and "0" for both of the last
        // two arguments.
        var retornoDistribuicao = servicosNFe.NfeDistDFeInteresse(uf, Parametros.Configuracao.CpfCnpjCliente, "0", "0");

        // Returns the complete reply string; the caller does any parsing.
        return retornoDistribuicao.RetornoCompletoStr;
    }

    #endregion

    #region --> DecompactarNFe

    /// <summary>
    /// Decompresses a GZip byte array and decodes the result as UTF-8 text.
    /// </summary>
    public static string DescompactarNFs(byte[] buffer)
    {
        byte[] decompressedData = null;

        // The leaveOpen flag of GZipStream is true, but the outer using still disposes the source
        // stream.
        using (MemoryStream resultStream = new MemoryStream(buffer))
        using (GZipStream decompress = new GZipStream(resultStream, CompressionMode.Decompress, true))
        using (MemoryStream decompressedStream = new MemoryStream())
        {
            // Reads the whole decompressed content into memory, so the size of the text is bounded
            // only by available memory.
            decompress.CopyTo(decompressedStream);
            decompressedData = decompressedStream.ToArray();
        }

        // Decodes as UTF-8, so a document stored in another encoding would not read correctly.
        return System.Text.Encoding.UTF8.GetString(decompressedData);
    }

    #endregion

    #region ManifestarNfe

    /// <summary>
    /// Realiza a ocorrência na NFE
    /// </summary>
    /// <param name="manifestoNFe"></param>
    /// <returns>O status e o motivo que a SEFAZ devolveu para o evento</returns>
    public static Tuple<int, string> ManifestarNFeEmitida(Manifestacao manifestoNFe)
    {
        // Manifestation always goes through the NF-e (model 55) services, and no exception is
        // caught here.
        var servicosNFe = ConfigurarServicosNFe(55);

        // Unsupported event types throw InvalidOperationException before anything is sent.
        var evento = ConverterTipoEvento(manifestoNFe.TipoEvento);

        var retorno = servicosNFe.RecepcaoEventoManifestacaoDestinatario(
            manifestoNFe.IdLote,
            manifestoNFe.SequenciaEnvio,
            manifestoNFe.Chave,
            evento,
            Parametros.Configuracao.CpfCnpjCliente,
            manifestoNFe.Motivo);

        // Uses the first event reply when there is one.
        var infEvento = retorno.Retorno.retEvento.FirstOrDefault()?.infEvento;
        // The event's own status and motive take priority; if there is no event reply, the
        // batch-level status and motive are returned instead.
        return new Tuple<int, string>(infEvento?.cStat ?? retorno.Retorno.cStat, infEvento?.xMotivo ?? retorno.Retorno.xMotivo);
    }

    #region => ConverterTipoEvento

    /// <summary>
    /// Converter o tipo de evento recebido no aplicativo para o evento da manifestação
    /// </summary>
    /// <param name="tipoEvento"></param>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException"></exception>
    private static NFeTipoEvento ConverterTipoEvento(TipoEvento tipoEvento) => 
        tipoEvento switch
        {
            TipoEvento.CCE => NFeTipoEvento.TeNfeCartaCorrecao,
            TipoEvento.EPEC => NFeTipoEvento.TeNfeEpec,
            TipoEvento.CANCELAMENTO => NFeTipoEvento.TeNfeCancelamento,
            TipoEvento.CANCELAMENTOSUBSTITUICAO => NFeTipoEvento.TeNfeCancelamentoSubstituicao,
            TipoEvento.INSUCESSOENTREGA => NFeTipoEvento.TeNfeInsucessoNaEntregadaNFe,
            TipoEvento.CANCELAMENTOINSUCESSOENTREGA => NFeTipoEvento.TeNfeCancInsucessoNaEntregadaNFe,
            TipoEvento.CONFIRMAÇÃO => NFeTipoEvento.TeNfeConfirmacaoDaOperacao,
            TipoEvento.CIEOP => NFeTipoEvento.TeNfeCienciaDaOperacao,
            TipoEvento.DESCONHECIMENTO => NFeTipoEvento.TeNfeDesconhecimentoDaOperacao,
            TipoEvento.OPERACAONAOREALIZADA => NFeTipoEvento.TeNfeOperacaoNaoRealizada,
            TipoEvento.COMPROVANTEENTREGACTE => NFeTipoEvento.TeNfeComprovanteDeEntregaCTe,
            TipoEvento.CANCELAMENTOCOMPROVANTEENTREGACTE => NFeTipoEvento.TeNfeCancComprovanteDeEntregaCTe,
            TipoEvento.AVERBACAOEXPORTACAO => NFeTipoEvento.TeNfeAverbacaoParaExportacao,
            _ => throw new InvalidOperationException($"Tipo Envento Invalido ${tipoEvento}")
        };
    #endregion

    #endregion

    #region --> GerarDataTableNfe

    /// <summary>
    /// GerarDataTableNfe writes to these columns by name, so renaming one here requires the same
    /// change there. Every column is text except CRT, which is an int.
    /// </summary>
    private static DataTable CriarDataTableNfe()
    {
        DataTable dtFiscal = new DataTable();
        try
        {
            // The column set holds the whole NF-e row, header, parties, transport, totals and one
            // item, because NF-e items are written as separate rows of this same table.
            dtFiscal.Columns.Add(new DataColumn("Codigo", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("Serie", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("ChaveNFe", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("ProtocoloAut", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("TipoOp", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("NaturezaOp", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("DataEmissao", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("DataSaida", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("HoraSaida", typeof(string)));
            //Emitente
            dtFiscal.Columns.Add(new DataColumn("EmitNome", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("EmitCPFCNPJ", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("EmitEndereco", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("EmitNumeroImovel", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("EmitBairro", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("EmitIE", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("EmitIEST", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("EmitNomeCidade", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("EmitUF", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("EmitCEP", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("EmitFone", typeof(string)));
            //Destinatario
            dtFiscal.Columns.Add(new DataColumn("DestNome", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("DestCPFCNPJ", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("DestEndereco", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("DestBairro", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("DestCEP", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("DestNomeCidade", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("DestUF", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("DestFone", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("DestIE", typeof(string)));
            // Transportadora
            dtFiscal.Columns.Add(new DataColumn("TranspNome", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("TranspTipoFrete", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("TranspVeiculoANTT", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("TranspVeiculoPlaca", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("TranspVeiculoUF", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("TranspCPFCNPJ", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("TranspEndereco", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("TranspNomeCidade", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("TranspUF", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("TranspIE", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("TranspQuantidade", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("TranspEspecie", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("TranspMarca", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("TranspNumero", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("TranspPesoBruto", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("TranspPesoLiquido", typeof(string)));
            // ICMS
            dtFiscal.Columns.Add(new DataColumn("TotalBCIcms", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("TotalValorIcms", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("TotalBCIcmsST", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("TotalValorIcmsST", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("TotalFrete", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("TotalSeguro", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("TotalDesconto", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("TotalOutros", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("TotalIPI", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("TotalValorBruto", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("TotalValorLiquido", typeof(string)));
            // Itens da Nota
            dtFiscal.Columns.Add(new DataColumn("ItemCodigo", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("ItemNome", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("ItemNCM", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("ItemCST", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("ItemCFOP", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("ItemUnidade", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("ItemQuantidade", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("ItemPreco", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("ItemDesconto", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("ItemValorTotal", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("ItemBCIcms", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("ItemValorIcms", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("ItemValorIPI", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("ItemAliquotaIcms", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("ItemAliquotaIPI", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("CompletaNomeProduto", typeof(string)));
            // Grupo Adicionais
            dtFiscal.Columns.Add(new DataColumn("InfoC", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("Obs", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("InfoAdFisco", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("ViaConsumidor", typeof(string)));
            //outras informações
            dtFiscal.Columns.Add(new DataColumn("Ambiente", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("StatusNFe", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("QntTotalItens", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("ImgCodigoBarra", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("ImgLogomarca", typeof(string)));
            //Assinatura dos Produtos e Serviços
            dtFiscal.Columns.Add(new DataColumn("Conferencia", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("Recebemos", typeof(string)));
            // NFCE 
            dtFiscal.Columns.Add(new DataColumn("CRT", typeof(int)));
        }
        catch(Exception ex)
        {
            ex.RecuperarErro(true);
        }

        return dtFiscal;
    }

    /// <summary>
    /// Item table used only for NFC-e notes; NF-e items go into the Item columns of the main table
    /// instead.
    /// </summary>
    private static DataTable CriarDataTableNfeItens()
    {
        DataTable dtFiscal = new DataTable();
        try
        {
            dtFiscal.Columns.Add(new DataColumn("Codigo", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("Nome", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("NCM", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("CST", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("CFOP", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("Unidade", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("Quantidade", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("Preco", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("Desconto", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("ValorTotalItem", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("BCIcms", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("ValorIcms", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("ValorIPI", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("AliquotaIcms", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("AliquotaIPI", typeof(string)));
            dtFiscal.Columns.Add(new DataColumn("CompletaNomeProdutoItem", typeof(string)));
        }
        catch (Exception ex)
        {
            ex.RecuperarErro(true);
        }

        return dtFiscal;
    }

    /// <summary>
    /// Two text columns, filled from the grouped payments with the change already subtracted.
    /// </summary>
    private static DataTable CriarDataTableNfePagamentos()
    {
        DataTable dtPagamentos = new DataTable();
        try
        {
            dtPagamentos.Columns.Add(new DataColumn("FormaPagamento", typeof(string)));
            dtPagamentos.Columns.Add(new DataColumn("ValorPagamento", typeof(string)));
        }
        catch (Exception ex)
        {
            ex.RecuperarErro(true);
        }

        return dtPagamentos;
    }

    /// <summary>
    /// Flattens the note's XML into a header/item table, an NFC-e item table and a payment table
    /// for the reports. Returns null if any step throws, and Imprimir's access to Item1 then fails
    /// inside its own handler.
    /// </summary>
    public static Tuple<DataTable, DataTable, DataTable> GerarDataTableNfe(NotaFiscal nfe, string qrCode = "")
    {
        // Stays null when an exception is caught below.
        Tuple<DataTable, DataTable, DataTable> retornoFuncao = null;
        try
        {
            // The three tables are returned in the order fiscal, items, payments.
            DataTable dtFiscal = CriarDataTableNfe();
            DataTable dtPagamentos = CriarDataTableNfePagamentos();
            DataTable dtItens = CriarDataTableNfeItens();

            // Model defaults to 55 and is overwritten from the ide element. The branches below
            // decide between the NF-e and NFC-e layouts using this value.
            int modelo = 55;
            int ambiente = 0;
            DataRow dr = dtFiscal.NewRow();
            DataRow drPagamentos = dtPagamentos.NewRow();
            DataRow drItens = dtItens.NewRow();

            // CRT comes from the configuration, not from the XML.
            dr["CRT"] = Parametros.Configuracao.CRT;

            XmlDocument doc = new XmlDocument();

            // An empty stored XML, as after a cancellation, is rebuilt from the note's data before
            // parsing.
            if (string.IsNullOrWhiteSpace(nfe.XML))
                ServicoNFe.ReconstruirXml(nfe);

            // An empty key is replaced with a fixed placeholder text.
            if (string.IsNullOrWhiteSpace(nfe.Chave))
                nfe.Chave = "notafiscal";

            // LoadXml throws on malformed text, which ends in the catch and a null result.
            doc.LoadXml(nfe.XML);
            XmlNodeList dadosNFe = doc.GetElementsByTagName("infNFe");

            // A cancelled note (status 101) is marked so the report can show its cancelled state.
            if (nfe.Status.Equals(101))
                dr["StatusNFe"] = 101;

            // Everything below runs once per infNFe element, and most lookups search the whole
            // document instead of the current node.
            foreach (XmlNode no in dadosNFe)
            {
                #region Seção Detalhes (Chave e data de emissão)
                if (doc.GetElementsByTagName("protNFe") != null)
                {
                    // Every infProt in the document overwrites ProtocoloAut, so the last one wins.
                    // The value is the protocol number, then the short date, then the long time
                    // parsed from dhRecbto.
                    foreach (XmlNode xn in doc.GetElementsByTagName("protNFe"))
                    {
                        foreach (XmlNode xnProt in doc.GetElementsByTagName("infProt"))
                        {
                            dr["ProtocoloAut"] = xnProt["nProt"]?.InnerText + " " + DateTime.Parse(xnProt["dhRecbto"]?.InnerText).ToShortDateString() + " " + DateTime.Parse(xnProt["dhRecbto"]?.InnerText).ToLongTimeString();
                        }
                    }
                }

                // The Id attribute holds a prefix before the 44-digit key; the first three
                // characters are skipped and the key is split into 11 groups of four digits.
                if(no.Attributes["Id"].InnerText.Length > 44)
                    dr["ChaveNFe"] = Formata("#### #### #### #### #### #### #### #### #### #### ####", no.Attributes["Id"].InnerText.Substring(3, 44));

                // With several ide elements, the last one sets the model and the other header
                // fields.
                foreach (XmlNode xn in doc.GetElementsByTagName("ide"))
                {
                    // This model value decides the barcode or QR code choice and the item layout
                    // below.
                    modelo = (xn["mod"]?.InnerText).IsInt();
                    int codigo = (xn["nNF"]?.InnerText).IsInt();
                    // The invoice number is padded to nine digits and masked, so "123" becomes
                    // "000.000.123".
                    dr["Codigo"] = Formata("###.###.###", xn["nNF"]?.InnerText.PadLeft(9, '0'));
                    dr["Serie"] = xn["serie"]?.InnerText;
                    dr["TipoOp"] = xn["tpNF"]?.InnerText;
                    dr["NaturezaOp"] = xn["natOp"]?.InnerText;

                    // Only the date part of the emission timestamp is shown.
                    if (xn["dhEmi"]?.InnerText != null)
                        dr["DataEmissao"] = DateTime.Parse(xn["dhEmi"]?.InnerText).ToShortDateString();

                    if (xn["dhEmi"]?.InnerText != null)
                    {
                        // The exit date and time are shown only for NF-e, and only when dhSaiEnt
                        // is present.
                        if (!string.IsNullOrEmpty(xn["dhSaiEnt"]?.InnerText) && modelo.Equals(55))
                        {
                            dr["DataSaida"] = DateTime.Parse(xn["dhSaiEnt"]?.InnerText).ToShortDateString();
                            dr["HoraSaida"] = DateTime.Parse(xn["dhSaiEnt"]?.InnerText).ToShortTimeString();
                        }
                    }

                    // tpAmb 1 is labelled normal emission and 2 homologation in the branches
                    // below.
                    ambiente = (xn["tpAmb"].InnerText).IsInt();
                    int isContigencia = (xn["tpEmis"]?.InnerText).IsInt();
                    // tpEmis 9, or a document without any protNFe, is treated as unauthorised.
                    // Such a note is labelled contingency unless its stored status is 100, in
                    // which case the environment label is used.
                    if (isContigencia.Equals(9) || doc.GetElementsByTagName("protNFe").Count == 0)
                    {
                        if (nfe.Status != 100)
                            dr["Ambiente"] = "EM CONTINGÊNCIA";
                        else
                        {
                            if (ambiente.Equals(1))
                                dr["Ambiente"] = "EMISSÃO NORMAL";
                            else if (ambiente.Equals(2))
                                dr["Ambiente"] = "HOMOLOGAÇÃO";
                        }
                    }
                    else
                    {
                        ambiente = (xn["tpAmb"]?.InnerText).IsInt();
                        if (ambiente.Equals(1))
                            dr["Ambiente"] = "EMISSÃO NORMAL";
                        else if (ambiente.Equals(2))
                            dr["Ambiente"] = "HOMOLOGAÇÃO";
                    }
                }

                // NF-e gets a Code 128 barcode of the key; NFC-e gets a QR code image.
                if (modelo == 55)
                {
                    if (!string.IsNullOrWhiteSpace(no.Attributes["Id"].InnerText))
                    {
                        if (no.Attributes["Id"].InnerText.Length >= 44)
                        {
                            // The barcode is written to barra.bmp in the working directory, so
                            // each call overwrites the previous image. The report loads it through
                            // a file URL, which needs EnableExternalImages.
                            Barra128.CriarCodigoBarra(no.Attributes["Id"].InnerText.Substring(3, 44)).Save("barra.bmp");
                            dr["ImgCodigoBarra"] = "file:////" + Environment.CurrentDirectory + "\\barra.bmp";
                        }
                    }

                    // Conferencia is "OK" for homologation (tpAmb 2) and "Nao" otherwise.
                    if (ambiente == 2)
                        dr["Conferencia"] = "OK";
                    else
                        dr["Conferencia"] = "Nao";
                }
                else
                {
                    // A QR code passed by the caller is preferred, for example the one EnviarAsync
                    // just built.
                    if (!string.IsNullOrWhiteSpace(qrCode))
                    {
                        Util.GerarQRCode(qrCode, Environment.CurrentDirectory + "\\qrCode.bmp");
                        dr["ImgCodigoBarra"] = "file:////" + Environment.CurrentDirectory + "\\qrCode.bmp";
                    }
                    else
                    {
                        // Otherwise the QR code text is read from infNFeSupl in the stored XML.
                        // RecValueXML returns an empty string when that element is missing.
                        Util.GerarQRCode(RecValueXML("infNFeSupl", "qrCode", string.Empty, nfe.XML), Environment.CurrentDirectory + "\\qrCode.bmp");
                        dr["ImgCodigoBarra"] = "file:////" + Environment.CurrentDirectory + "\\qrCode.bmp";
                    }
                }

                var imagem = string.Empty;

                if (File.Exists(imagem))
                    dr["ImgLogomarca"] = "file:////" + imagem;
                else
                    dr["ImgLogomarca"] = string.Empty;

                // Emitter data comes from emit and its enderEmit address.
                foreach (XmlNode xn in doc.GetElementsByTagName("emit"))
                {
                    dr["EmitNome"] = xn["xNome"]?.InnerText;
                    dr["EmitIE"] = xn["IE"]?.InnerText;
                    dr["EmitIEST"] = xn["IEST"]?.InnerText;
                    // If a CPF is present it is masked as a CPF; otherwise the CNPJ is masked, and
                    // a missing CNPJ gives an empty string because Formata returns empty for null.
                    dr["EmitCPFCNPJ"] = xn["CPF"]?.InnerText == null ? Formata("##.###.###/####-##", xn["CNPJ"]?.InnerText) : Formata("###.###.###-##", xn["CPF"]?.InnerText);

                    foreach (XmlNode xnError in doc.GetElementsByTagName("enderEmit"))
                    {
                        dr["EmitEndereco"] = xnError["xLgr"]?.InnerText;
                        dr["EmitNumeroImovel"] = xnError["nro"]?.InnerText;
                        dr["EmitBairro"] = xnError["xBairro"]?.InnerText;
                        dr["EmitNomeCidade"] = xnError["xMun"]?.InnerText;
                        dr["EmitUF"] = xnError["UF"]?.InnerText;
                        dr["EmitCEP"] = xnError["CEP"]?.InnerText;
                        dr["EmitFone"] = xnError["fone"]?.InnerText;
                    }
                }

                // Default text for an NFC-e without a recipient; any dest element replaces it
                // below.
                dr["ViaConsumidor"] = "Consumidor não identificado";
                // Recipient data is filled only when a dest element exists.
                foreach (XmlNode xn in doc.GetElementsByTagName("dest"))
                {
                    dr["ViaConsumidor"] = "Via Consumidor";
                    dr["DestNome"] = xn["xNome"]?.InnerText;
                    dr["DestCPFCNPJ"] = xn["CPF"]?.InnerText == null ? Formata("##.###.###/####-##", xn["CNPJ"]?.InnerText) : Formata("###.###.###-##", xn["CPF"]?.InnerText);

                    foreach (XmlNode xnError in doc.GetElementsByTagName("enderDest"))
                    {
                        dr["DestEndereco"] = xnError["xLgr"]?.InnerText;
                        dr["DestBairro"] = xnError["xBairro"]?.InnerText;
                        // The postal code is masked, so "12345678" becomes "12345-678".
                        dr["DestCEP"] = Formata("#####-###", xnError["CEP"]?.InnerText);
                        dr["DestNomeCidade"] = xnError["xMun"]?.InnerText;
                        dr["DestUF"] = xnError["UF"]?.InnerText;
                        dr["DestFone"] = xnError["fone"]?.InnerText;
                    }
                    dr["DestIE"] = xn["IE"]?.InnerText;
                }

                foreach (XmlNode xn in doc.GetElementsByTagName("transp"))
                {
                    // Maps the freight mode code to its label; any value other than 0, 1, 2 or 9,
                    // or a missing one, also shows "9 - Sem frete".
                    dr["TranspTipoFrete"] = xn["modFrete"]?.InnerText == "0" ? "0 - Por Conta do emitente" :
                        xn["modFrete"]?.InnerText == "1" ? "1 - Por conta do destinatário/remetente" :
                        xn["modFrete"]?.InnerText == "2" ? "2 - Por conta de terceiros" :
                        xn["modFrete"]?.InnerText == "9" ? "9 - Sem frete" : "9 - Sem frete";

                    // Carrier, vehicle and volume details are read only when the document has a
                    // transp element; for repeated elements the last one wins.
                    foreach (XmlNode xnError in doc.GetElementsByTagName("transporta"))
                    {
                        dr["TranspCPFCNPJ"] = xnError["CPF"]?.InnerText == null ? Formata("##.###.###/####-##", xnError["CNPJ"]?.InnerText) : Formata("###.###.###-##", xnError["CPF"]?.InnerText);
                        dr["TranspNome"] = xnError["xNome"]?.InnerText;
                        dr["TranspIE"] = xnError["IE"]?.InnerText;
                        dr["TranspEndereco"] = xnError["xEnder"]?.InnerText;
                        dr["TranspNomeCidade"] = xnError["xMun"]?.InnerText;
                        dr["TranspUF"] = xnError["UF"]?.InnerText;
                    }

                    foreach (XmlNode xnError in doc.GetElementsByTagName("veicTransp"))
                    {
                        dr["TranspVeiculoPlaca"] = xnError["placa"]?.InnerText;
                        dr["TranspVeiculoUF"] = xnError["UF"]?.InnerText;
                        dr["TranspVeiculoANTT"] = xnError["RNTC"]?.InnerText;
                    }

                    foreach (XmlNode xnError in doc.GetElementsByTagName("vol"))
                    {
                        dr["TranspQuantidade"] = xnError["qVol"]?.InnerText;
                        dr["TranspEspecie"] = xnError["esp"]?.InnerText;
                        dr["TranspMarca"] = xnError["marca"]?.InnerText;
                        dr["TranspNumero"] = xnError["nVol"]?.InnerText;
                        dr["TranspPesoLiquido"] = xnError["pesoL"]?.InnerText;
                        dr["TranspPesoBruto"] = xnError["pesoB"]?.InnerText;
                    }
                }

                // The dot decimal separator in the XML is swapped for a comma before IsDecimal,
                // and the value is then formatted with the N format of the current culture.
                foreach (XmlNode xn in doc.GetElementsByTagName("total"))
                {
                    foreach (XmlNode xnError in doc.GetElementsByTagName("ICMSTot"))
                    {
                        // All totals come from the ICMSTot element and use the same conversion.
                        dr["TotalBCIcms"] = $"{(xnError["vBC"]?.InnerText.Replace(".", ",")).IsDecimal():N}";
                        dr["TotalValorIcms"] = $"{(xnError["vICMS"]?.InnerText.Replace(".", ",")).IsDecimal():N}";
                        dr["TotalBCIcmsST"] = $"{(xnError["vBCST"]?.InnerText.Replace(".", ",")).IsDecimal():N}";
                        dr["TotalValorIcmsST"] = $"{(xnError["vST"]?.InnerText.Replace(".", ",")).IsDecimal():N}";
                        dr["TotalValorBruto"] = $"{(xnError["vProd"]?.InnerText.Replace(".", ",")).IsDecimal():N}";
                        dr["TotalFrete"] = $"{(xnError["vFrete"]?.InnerText.Replace(".", ",")).IsDecimal():N}";
                        dr["TotalSeguro"] = $"{(xnError["vSeg"]?.InnerText.Replace(".", ",")).IsDecimal():N}";
                        dr["TotalDesconto"] = $"{(xnError["vDesc"]?.InnerText.Replace(".", ",")).IsDecimal():N}";
                        dr["TotalIPI"] = $"{(xnError["vIPI"]?.InnerText.Replace(".", ",")).IsDecimal():N}";
                        dr["TotalOutros"] = $"{(xnError["vOutro"]?.InnerText.Replace(".", ",")).IsDecimal():N}";
                        dr["TotalValorLiquido"] = $"{(xnError["vNF"]?.InnerText.Replace(".", ",")).IsDecimal():N}";
                    }
                }

                // The tax total text comes from the note object, not from the XML; infAdic below
                // prepends infCpl to it when present.
                dr["InfoC"] = "Valor total dos tributos: " + nfe.InformacoesFisco;
                foreach (XmlNode xn in doc.GetElementsByTagName("infAdic"))
                {
                    dr["InfoAdFisco"] = xn["infAdFisco"]?.InnerText;
                    // infCpl is joined directly to the tax text with no separator.
                    dr["InfoC"] = xn["infCpl"]?.InnerText + "Valor total dos tributos: " + nfe.InformacoesFisco;
                }
                // Counts every det element in the document.
                dr["QntTotalItens"] = doc.GetElementsByTagName("det").Count;

                // For NFC-e each item becomes a row in the separate item table; NF-e items become
                // rows in the main table below.
                if (modelo == 65) // NFC-e
                {
                    foreach (XmlNode xn in doc.GetElementsByTagName("det"))
                    {
                        // Item children are read by position: the first is taken as the product,
                        // the second as the tax group, and the text of the third is appended to
                        // the name.
                        XmlNode xncatega = xn.ChildNodes[0];
                        drItens["Codigo"] = xncatega["cProd"]?.InnerText;
                        drItens["NCM"] = xncatega["NCM"]?.InnerText;
                        drItens["CFOP"] = xncatega["CFOP"]?.InnerText;
                        drItens["Unidade"] = xncatega["uCom"]?.InnerText;
                        drItens["Quantidade"] = xncatega["qCom"]?.InnerText;
                        drItens["Preco"] = $"{(xncatega["vUnCom"]?.InnerText.Replace(".", ",")).IsDecimal():N}";
                        drItens["Desconto"] = $"{(xncatega["vDesc"]?.InnerText.Replace(".", ",")).IsDecimal():N}";
                        drItens["ValorTotalItem"] = $"{(xncatega["vProd"]?.InnerText.Replace(".", ",")).IsDecimal():N}";
                        // ChildNodes indexing returns null past the end, so an item without a
                        // third child just keeps its product name.
                        string compProd = xn.ChildNodes[2]?.InnerText;
                        if (!string.IsNullOrWhiteSpace(compProd))
                            drItens["Nome"] = xncatega["xProd"]?.InnerText + " " + compProd;
                        else
                            drItens["Nome"] = xncatega["xProd"]?.InnerText;

                        // Walks the tax groups of the item; only the ICMS and IPI elements are
                        // used.
                        foreach (XmlNode imposto in xn.ChildNodes[1].ChildNodes)
                        {
                            if (imposto.Name.Equals("ICMS"))
                            {
                                foreach (XmlNode icms in imposto.ChildNodes[0])
                                {
                                    if (icms.Name.Equals("CST"))
                                        drItens["CST"] = icms.InnerText;

                                    if (icms.Name.Equals("vBC"))
                                        drItens["BCIcms"] = $"{(icms["vBC"]?.InnerText.Replace(".", ",")).IsDecimal():N}";

                                    if (icms.Name.Equals("vICMS"))
                                        drItens["ValorIcms"] = $"{(icms["vICMS"]?.InnerText.Replace(".", ",")).IsDecimal():N}";

                                    if (icms.Name.Equals("pICMS"))
                                        drItens["AliquotaIcms"] = $"{(icms["pICMS"]?.InnerText.Replace(".", ",")).IsDecimal():N}";

                                    // A CSOSN value is shown in the CST column with a leading
                                    // zero, so "102" becomes "0102".
                                    if (icms.Name.Equals("CSOSN"))
                                        drItens["CST"] = "0" + icms.InnerText;
                                }
                            }

                            if (imposto.Name.Equals("IPI"))
                            {
                                foreach (XmlNode IPI in imposto.ChildNodes[0])
                                {
                                    if (IPI.Name.Equals("vICMS"))
                                        drItens["ValorIPI"] = IPI["vICMS"]?.InnerText;

                                    if (IPI.Name.Equals("pICMS"))
                                        drItens["AliquotaIPI"] = IPI["pICMS"]?.InnerText;
                                }
                            }
                        }

                        // The filled row is added and a fresh row is created for the next item.
                        dtItens.Rows.Add(drItens);
                        drItens = dtItens.NewRow();
                    }
                }
                else // NF-e
                {
                    // Each NF-e item writes its values into the current main row, which is then
                    // added. The header values are copied to the next row only where they are
                    // written again in this same pass, so only the first item row carries the full
                    // header.
                    foreach (XmlNode xn in doc.GetElementsByTagName("det"))
                    {
                        XmlNode xncatega = xn.ChildNodes[0];
                        dr["ItemCodigo"] = xncatega["cProd"]?.InnerText;
                        dr["ItemNCM"] = xncatega["NCM"]?.InnerText;
                        dr["ItemCFOP"] = xncatega["CFOP"]?.InnerText;
                        dr["ItemUnidade"] = xncatega["uCom"]?.InnerText;
                        dr["ItemQuantidade"] = xncatega["qCom"]?.InnerText;
                        dr["ItemPreco"] = $"{(xncatega["vUnCom"]?.InnerText.Replace(".", ",")).IsDecimal():N}";
                        dr["ItemDesconto"] = $"{(xncatega["vDesc"]?.InnerText.Replace(".", ",")).IsDecimal():N}";
                        dr["ItemValorTotal"] = $"{(xncatega["vProd"]?.InnerText.Replace(".", ",")).IsDecimal():N}";
                        // Same positional reading as the NFC-e branch: a third child is appended
                        // to the product name.
                        string compProd = xn.ChildNodes[2]?.InnerText;
                        if (!string.IsNullOrWhiteSpace(compProd))
                            dr["ItemNome"] = xncatega["xProd"]?.InnerText + " " + compProd;
                        else
                            dr["ItemNome"] = xncatega["xProd"]?.InnerText;

                        // The second child is taken as the item's tax group.
                        XmlNode xnmpoisImposto = xn.ChildNodes[1];
                        // Items without IPI show "0,00" for the IPI value and rate.
                        if (xnmpoisImposto["IPI"] == null)
                        {
                            dr["ItemValorIPI"] = "0,00";
                            dr["ItemAliquotaIPI"] = "0,00";
                        }

                        foreach (XmlNode imposto in xnmpoisImposto.ChildNodes)
                        {
                            if (imposto.Name.Equals("ICMS"))
                            {
                                string orig = string.Empty;
                                string cst = string.Empty;

                                // First pass takes only the origin digit, so it can be placed in
                                // front of the CST whatever the child order is.
                                foreach (XmlNode icms in imposto.ChildNodes[0])
                                {
                                    if (icms.Name.Equals("orig", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        orig = icms.InnerText;
                                        break;
                                    }
                                }

                                // Second pass reads CST or CSOSN, base, value and rate of ICMS.
                                foreach (XmlNode icms in imposto.ChildNodes[0])
                                {
                                    if (icms.Name.Equals("CST") || icms.Name.Equals("CSOSN"))
                                        cst = icms.InnerText;

                                    if (icms.Name.Equals("vBC"))
                                        dr["ItemBCIcms"] = $"{(icms?.InnerText.Replace(".", ",")).IsDecimal():N}";

                                    if (icms.Name.Equals("vICMS"))
                                        dr["ItemValorIcms"] = $"{(icms?.InnerText.Replace(".", ",")).IsDecimal():N}";

                                    if (icms.Name.Equals("pICMS"))
                                        dr["ItemAliquotaIcms"] = $"{(icms?.InnerText.Replace(".", ",")).IsDecimal():N}";
                                }

                                // Origin followed by CST, so origin "0" and CST "00" give "000".
                                dr["ItemCST"] = orig + cst;
                            }

                            if (imposto.Name.Equals("IPI"))
                            {
                                foreach (XmlNode IPI in imposto.ChildNodes[0])
                                {
                                    if (IPI.Name.Equals("vICMS"))
                                        dr["ItemValorIPI"] = IPI?.InnerText;

                                    if (IPI.Name.Equals("pICMS"))
                                        dr["ItemAliquotaIPI"] = IPI?.InnerText;
                                }
                            }
                        }

                        // The receipt text is built from the fields already in this row. On the
                        // first item row those fields hold the header values; on later rows only
                        // the values set again in this pass are present.
                        string msgRecebemos = "RECEBEMOS DE ";
                        msgRecebemos += dr["EmitNome"].ToString();
                        msgRecebemos += " OS PRODUTOS E/OU SERVIÇOS CONSTANTES DA NOTA FISCAL ELETRÔNICA INDICADA AO LADO EMISSÃO:";
                        msgRecebemos += dr["DataEmissao"].ToString();
                        msgRecebemos += " VALOR: ";
                        msgRecebemos += dr["TotalValorLiquido"].ToString();
                        msgRecebemos += " DESTINATÁRIO: ";
                        msgRecebemos += dr["DestNome"].ToString();
                        dr["Recebemos"] = msgRecebemos;
                        // Adds the item row and starts a new one for the next det.
                        dtFiscal.Rows.Add(dr);
                        dr = dtFiscal.NewRow();
                    }
                }
                #endregion

                // Payments come from the database, grouped by NotasFiscaisDAO, and not from the
                // XML; this runs once per infNFe element.
                foreach (NotaFiscal.Pagamento pag in NotasFiscaisDAO.ListarPagamentosAgrupado(nfe.CodigoNotaFiscal))
                {
                    drPagamentos["FormaPagamento"] = pag.FormaPagamento.NomeFormaPagamento;
                    // The amount shown is the payment minus its change, so 50.00 paid with 7.50
                    // change shows 42.50 in the current culture's number format.
                    drPagamentos["ValorPagamento"] = $"{(pag.Valor - pag.ValorTroco):N2}";

                    dtPagamentos.Rows.Add(drPagamentos);
                    drPagamentos = dtPagamentos.NewRow();
                }
            }

            // After the loop, the current row receives the receipt text and is added. For NFC-e
            // this is the single header row; for NF-e it is one more row after the item rows.
            string msgRecebemos2 = "RECEBEMOS DE ";
            msgRecebemos2 += dr["EmitNome"].ToString();
            msgRecebemos2 += " OS PRODUTOS E/OU SERVIÇOS CONSTANTES DA NOTA FISCAL ELETRÔNICA INDICADA AO LADO EMISSÃO:";
            msgRecebemos2 += dr["DataEmissao"].ToString();
            msgRecebemos2 += " VALOR: ";
            msgRecebemos2 += dr["TotalValorLiquido"].ToString();
            msgRecebemos2 += " DESTINATÁRIO: ";
            msgRecebemos2 += dr["DestNome"].ToString();
            dr["Recebemos"] = msgRecebemos2;
            dtFiscal.Rows.Add(dr);

            // Returned in the order fiscal, items, payments; Imprimir unpacks them in that order.
            retornoFuncao = new Tuple<DataTable, DataTable, DataTable>(dtFiscal, dtItens, dtPagamentos);
        }
        catch (Exception ex)
        {
            ex.RecuperarErro(true);
        }

        // Null when an exception was caught.
        return retornoFuncao;
    }
    #endregion

    #region --> Imprimir NFE

    /// <summary>
    /// Builds the data tables and hands them to the report renderer. The returned message is the
    /// PDF path, an empty string after thermal printing, or the error text with code 1.
    /// </summary>
    public static Tuple<int, string> Imprimir(NotaFiscal notaFiscal, bool isAbrirPDF = true, string diretorio = "", int codigoImpressoraConferencia = 0, string qrCode = "")
    {
        Tuple<int, string> retornoFuncao = new Tuple<int, string>(0, string.Empty);

        try
        {
            Auxiliar.IniciarLoading("Preparando a impressão...", true, true);
            int modelo = notaFiscal.Modelo;

            // The qrCode argument, when given, is used for the NFC-e image instead of the one
            // stored in the XML.
            var dataTables = GerarDataTableNfe(notaFiscal, qrCode);
            var dtFiscal = dataTables.Item1;
            var dtItens = dataTables.Item2;
            var dtPagamentos = dataTables.Item3;

            var nomeImpressora = string.Empty;

            // A printer code above 0 looks up the printer's port name; with a name set, an NFC-e
            // is printed directly instead of rendered to PDF.
            if (codigoImpressoraConferencia > 0)
                nomeImpressora = ImpressorasDAO.Recuperar(codigoImpressoraConferencia).PortaImpressora;

            // The status selects the cancelled NF-e layout when it is 101.
            diretorio = ObterReportNotaFiscalAdvanced(dtFiscal, dtPagamentos, dtItens, modelo, notaFiscal.Status, nomeImpressora, diretorio, notaFiscal.Chave, isAbrirPDF);
            retornoFuncao = new Tuple<int, string>(0, diretorio);
        }
        catch (Exception ex)
        {
            // Code 1 marks an error; the loading overlay is closed in finally either way.
            retornoFuncao = new Tuple<int, string>(1, ex.Message.ToString());
            ex.RecuperarErro();
        }
        finally
        {
            Auxiliar.FinalizarLoading();
        }

        return retornoFuncao;
    }
    #endregion

    #region --> Formata

    /// <summary>
    /// Formata string usando uma mascara.
    /// </summary>
    /// <param name="mascara">Mascara para formatação</param>
    /// <param name="valor">Valor para formatar</param>
    /// <returns></returns>
    internal static string Formata(string mascara, string valor)
    {
        // A null value gives an empty string; an empty value also gives an empty string, because
        // the loop stops at the first position.
        if (valor == null) return string.Empty;
        string resultado = string.Empty;
        int contValor = 0;
        // Each '#' in the mask takes the next character of the value, and any other mask character
        // is copied as it is. Example: mask "###.###" and value "123456" give "123.456".
        for (int contMascara = 0; mascara.Length > contMascara; contMascara++)
            if (mascara[contMascara].ToString() == "#")
            {
                // Formatting stops once the value is used up, so a short value gives a short
                // result: "12" with "###.###" gives "12".
                if (valor.Length <= contValor) break;
                resultado += valor[contValor];
                contValor++;
            }
            else
            {
                // A literal is added only while value characters remain, so no separator ever
                // trails the result: "123" with "###.###" gives "123", not "123.".
                if (valor.Length <= contValor) break;
                resultado += mascara[contMascara];
            }
        return resultado;
    }
    #endregion

    #region --> RecValueXML
    /// <summary>
    /// Returns the text of the first child element named valueTag under the first element named
    /// elementTag, or an empty string when either is missing.
    /// </summary>
    internal static string RecValueXML(string elementTag, string valueTag, string arqXML, string arqXMLStr = "")
    {
        var retorno = "";
        var doc = new XmlDocument();
        // Loads from the file path arqXML only when no XML text is given; GerarDataTableNfe always
        // passes the text.
        if (arqXMLStr.Equals(string.Empty))
            doc.Load(arqXML);
        else
            doc.LoadXml(arqXMLStr);
        // Only the first matching element is searched, and only its direct child elements.
        var nodes = doc.GetElementsByTagName(elementTag);
        if (nodes.Count > 0)
            foreach (XmlNode xnValue in nodes[0])
                if (xnValue.NodeType == XmlNodeType.Element)
                    if (xnValue.Name.Equals(valueTag))
                    {
                        // Name matching is case-sensitive, and the first match ends the search.
                        retorno = xnValue.InnerText;
                        break;
                    }
        return retorno;
    }
    #endregion

    #region --> PreverDANFE

    /// <summary>
    /// Prever impressão em PDF do DANFE da nota fiscal que acabou de ser emitida. Nova aba será aberta.
    /// </summary>
    /// <param name="param"></param>
    /// <returns></returns>
    public static Tuple<int, string> PreverDANFE(ParametrosEnvioNotaFiscal param)
    {
        // Opens the generated PDF, because Imprimir's isAbrirPDF defaults to true.
        return EnvioFiscal.Imprimir(param.NotaFiscal);
    }

    #endregion

    #region --> GerarPDF
    /// <summary>
    /// Renders the PDF without opening it; the file path is in Item2 of the result.
    /// </summary>
    public static Tuple<int, string> GerarPDF(NotaFiscal notaFiscal)
    {
        return Imprimir(notaFiscal, false);
    }

    /// <summary>
    /// Merges the DANFE of every authorised note in the list into one PDF, using a temporary folder
    /// of single-note PDFs.
    /// </summary>
    public static string ImprimirModeloDetalhado(List<NotaFiscal> lista, string periodoInicial, string periodoFinal, string diretorio = "", bool abrirPDF = false)
    {
        string retorno = string.Empty;
        string path = string.Empty;
        string caminhoDestino = string.Empty;
        try
        {
            // The working directory is split into folder names so its parent folder can be
            // rebuilt.
            string[] diretorios = Environment.CurrentDirectory.Split('\\');
            // Removes every segment equal to the last one, so "C:\app\bin" becomes "C:\app"; a
            // folder sharing that last name higher up in the path would also be dropped.
            diretorios = diretorios.Where(val => val != diretorios[diretorios.Length - 1]).ToArray();

            foreach (string sDiretorio in diretorios) path = path + sDiretorio + "\\";
            path += @"fiscal\";

            // The temporary folder is emptied at the start and deleted again in finally, so files
            // from an earlier run are never merged.
            if (Directory.Exists(path + @"pdftemp"))
                Directory.Delete(path + @"pdftemp", true);

            Directory.CreateDirectory(path + @"pdftemp\");

            // A caller-supplied path is used as it is; otherwise the file name holds both period
            // texts with their slashes removed.
            caminhoDestino = !string.IsNullOrWhiteSpace(diretorio) ? diretorio : path + $@"Relatório notas fiscais detalhado ({periodoInicial.Replace("/", string.Empty)} - {periodoFinal.Replace("/", string.Empty)}).pdf";

            // An existing file at the target path is replaced.
            if (File.Exists(caminhoDestino))
                File.Delete(caminhoDestino);

            // Opens the merged document for writing; pages are copied into it below.
            iText.Kernel.Pdf.PdfDocument pdfDocument = new iText.Kernel.Pdf.PdfDocument(new iText.Kernel.Pdf.PdfWriter(caminhoDestino));

            foreach (NotaFiscal notaFiscal in lista)
            {
                // The index shown is zero-based, so the first of three notes shows "(0/3)".
                Auxiliar.AtualizarLoading($"Gerando Relatório Detalhado ({lista.IndexOf(notaFiscal)}/{lista.Count})...", TipoLoading.Inicio, false);

                // Only notes with status 100 and a stored XML are included; the others are skipped
                // without any message.
                if (notaFiscal.Status == 100 && !string.IsNullOrWhiteSpace(notaFiscal.XML))
                {
                    // Each note is rendered to a PDF named after its key in the temporary folder
                    // and is not opened.
                    EnvioFiscal.Imprimir(notaFiscal, false, path + @"pdftemp\" + notaFiscal.Chave + ".pdf");

                    using (iText.Kernel.Pdf.PdfDocument source = new iText.Kernel.Pdf.PdfDocument(new iText.Kernel.Pdf.PdfReader(path + @"pdftemp\" + notaFiscal.Chave + ".pdf")))
                    {
                        // Copies every page of the single-note PDF, in order, to the end of the
                        // merged document.
                        source.CopyPagesTo(1, source.GetNumberOfPages(), pdfDocument);
                        source.Close();
                    }
                }
            }

            iText.Layout.Document document = new iText.Layout.Document(pdfDocument, iText.Kernel.Geom.PageSize.A4);
            document.Close();
            // Closing the document writes the merged file to disk, which must happen before it can
            // be opened.
            pdfDocument.Close();

            // Opens the file with the program the system associates with it.
            if (abrirPDF)
                Auxiliar.StartProcess(caminhoDestino);
        }
        catch (Exception ex)
        {
            ex.RecuperarErro();
        }
        finally
        {
            // Cleanup runs even after an error, so the temporary PDFs never stay on disk.
            Auxiliar.FinalizarLoading();

            if (Directory.Exists(path + @"pdftemp"))
                Directory.Delete(path + @"pdftemp", true);

            // The destination path is returned even if generation failed partway, so a returned
            // path does not prove that the file exists.
            retorno = caminhoDestino;
        }

        return retorno;
    }
    #endregion

    #region --> ImprimirDanfeCancelamento
    /// <summary>
    /// Imprime o Danfe de Cancelamento
    /// </summary>
    /// <param name="notaFiscal"></param>
    /// <returns></returns>
    public static Tuple<int, string> ImprimirDanfeCancelamento(NotaFiscal notaFiscal)
    {
        // A cancelled note carries status 101, which makes the renderer choose the cancellation
        // layout for NF-e.
        return Imprimir(notaFiscal);
    }
    #endregion

    #region --> ObterReportNotaFiscalAdvanced

    /// <summary>
    /// Retorna le report da nota fiscal
    /// </summary>
    /// <param name="dtNF">Tabela da nota fiscal</param>
    /// <param name="dtPag">Tabela dos pagamentos</param>
    /// <param name="dtItens">Tabela de itens</param>
    /// <param name="modelo">Modelo da nota</param>
    /// <param name="status">Status da nota</param>
    /// <param name="nomeImpressora">Nome da impressora</param>
    /// <param name="diretorio">Diretório do PDF</param>
    /// <param name="chave">Chave da NF</param>
    /// <param name="isAbrirPDF">Booleano para abrir o PDF</param>
    /// <returns></returns>
    public static string ObterReportNotaFiscalAdvanced(DataTable dtNF, DataTable dtPag, DataTable dtItens, int modelo, int status, string nomeImpressora, string diretorio, string chave, bool isAbrirPDF)
    {
        // Any exception is rethrown unchanged to Imprimir, which turns it into an error tuple.
        try
        {
            // The report is not disposed on the PDF path; the thermal printing path creates its
            // own report inside a using block.
            Microsoft.Reporting.NETCore.LocalReport localReport = new Microsoft.Reporting.NETCore.LocalReport();

            #region --> DataSource data table
            // Every layout uses the main table under the data set name "NotaFiscal", which must
            // match the name in the RDLC files.
            Microsoft.Reporting.NETCore.ReportDataSource dsNotaFiscal = new Microsoft.Reporting.NETCore.ReportDataSource()
            {
                Name = "NotaFiscal",
                Value = dtNF
            };
            #endregion


            string div = string.Empty;
            // NF-e uses a single data source; a status of 101 switches to the cancellation layout.
            if (modelo == 55)
            {
                div = "Advanced.Repository.Advanced.Fiscal.Reports.rvDANFE.rdlc";
                // Only status 101 changes the layout; other statuses use the normal DANFE.
                if (status == 101)
                    div = "Advanced.Repository.Advanced.Fiscal.Reports.rDANFECANC.rdlc";

                localReport.ReportEmbeddedResource = div;
                localReport.DataSources.Add(dsNotaFiscal);
                localReport.EnableExternalImages = true;
            }
            else //Relatorio para impressao
            {
                #region --> DataSource data table
                // The item data set is named "dsNFCEItem" for the thermal report and "Itens" for
                // the embedded layout, matching the names each report expects.
                Microsoft.Reporting.NETCore.ReportDataSource dsItensNF = new Microsoft.Reporting.NETCore.ReportDataSource()
                {
                    Name = string.IsNullOrWhiteSpace(nomeImpressora) ? "Itens" : "dsNFCEItem",
                    Value = dtItens
                };

                Microsoft.Reporting.NETCore.ReportDataSource dtPagamentos = new Microsoft.Reporting.NETCore.ReportDataSource()
                {
                    Name = "Pagamentos",
                    Value = dtPag
                };
                #endregion

                div = "Advanced.Repository.Advanced.Fiscal.Reports.rvDANFCE.rdlc";

                // With a printer name, the NFC-e is printed directly and no PDF is produced.
                if (!string.IsNullOrWhiteSpace(nomeImpressora))
                {
                    using (Microsoft.Reporting.NETCore.LocalReport rImpressao = new Microsoft.Reporting.NETCore.LocalReport())
                    {
                        // The thermal layout is read as a file next to the executable, not as an
                        // embedded resource, so that file must ship with the application.
                        rImpressao.ReportPath = AppDomain.CurrentDomain.BaseDirectory + "DanfeTermico.rdlc";

                        rImpressao.DataSources.Add(dsNotaFiscal);
                        rImpressao.DataSources.Add(dtPagamentos);
                        rImpressao.DataSources.Add(dsItensNF);
                        rImpressao.EnableExternalImages = true;

                        // The print document is disposed right after Print; the printer name must
                        // match an installed printer.
                        using (PrintReportSample.ReportPrintDocument rpd = new PrintReportSample.ReportPrintDocument(rImpressao))
                        {
                            rpd.PrinterSettings.PrinterName = nomeImpressora;
                            rpd.Print();
                            // An empty string is returned instead of a file path, which Imprimir
                            // passes back as the message.
                            return string.Empty;
                        }
                    }
                }
                else
                {
                    // Without a printer, the NFC-e uses the embedded layout with all three data
                    // sources and is rendered to PDF like an NF-e.
                    localReport.ReportEmbeddedResource = div;
                    localReport.DataSources.Add(dsNotaFiscal);
                    localReport.DataSources.Add(dtPagamentos);
                    localReport.DataSources.Add(dsItensNF);
                    localReport.EnableExternalImages = true;
                }
            }

            // Default output folder under the application base directory; CreateDirectory does
            // nothing when it already exists.
            string path = AppDomain.CurrentDomain.BaseDirectory + "\\temp";

            Directory.CreateDirectory(path);

            // Without a target path, every render overwrites the same temp\nota.pdf file.
            if (string.IsNullOrWhiteSpace(diretorio))
                diretorio = path + $"\\nota.pdf";

            string mimeType, encoding, filenameExtension;
            string[] streamids;
            Microsoft.Reporting.NETCore.Warning[] warnings;

            // Renders to PDF bytes in memory; warnings are collected but not checked.
            byte[] bytes = localReport.Render("PDF", null, out mimeType, out encoding, out filenameExtension, out streamids, out warnings);

            // An existing file is deleted first, and FileMode.Create would also replace it.
            System.IO.FileInfo toDelete = new System.IO.FileInfo(diretorio);
            if (toDelete.Exists)
                toDelete.Delete();

            // The stream is closed right after the write; an exception during the write would
            // propagate before the Close call.
            System.IO.FileStream fs = new System.IO.FileStream(diretorio, System.IO.FileMode.Create);
            fs.Write(bytes, 0, bytes.Length);
            fs.Close();

            // Opens the written file when asked; GerarPDF and the detailed report pass false.
            if (isAbrirPDF)
                Auxiliar.StartProcess(diretorio);

            return diretorio;


        }
        catch (Exception)
        {
            // Rethrows the original exception with its stack trace unchanged.
            throw;
        }
    }
    #endregion
}
