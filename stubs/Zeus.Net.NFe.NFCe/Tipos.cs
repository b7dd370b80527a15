// Stand-in for the Zeus NFe/DFe libraries (Zeus.Net.NFe.NFCe; not served by NuGet here): the enums and settings
// EnvioFiscal names. Values follow the NF-e manual (IBGE state codes, model 55/65, event codes).
namespace DFe.Classes.Entidades
{
    public enum Estado
    {
        RO = 11, AC = 12, AM = 13, RR = 14, PA = 15, AP = 16, TO = 17, MA = 21, PI = 22, CE = 23, RN = 24, PB = 25, PE = 26, AL = 27,
        SE = 28, BA = 29, MG = 31, ES = 32, RJ = 33, SP = 35, PR = 41, SC = 42, RS = 43, MS = 50, MT = 51, GO = 52, DF = 53
    }
}

namespace DFe.Classes.Flags
{
    public enum TipoAmbiente { Producao = 1, Homologacao = 2 }
    public enum ModeloDocumento { NFe = 55, NFCe = 65 }
    /// <summary>
    /// Only the 4.00 layout value is declared in this stub, whereas the Zeus library's
    /// VersaoServico also carries older service versions, such as Versao100, which the library uses
    /// for event services.
    /// </summary>
    public enum VersaoServico { Versao400 }
}

namespace DFe.Utils
{
    public enum TipoCertificado { A1Repositorio, A3 }

    public class ConfiguracaoCertificado
    {
        public TipoCertificado TipoCertificado { get; set; }
        public string Serial { get; set; }
    }
}

namespace NFe.Classes.Informacoes.Identificacao.Tipos
{
    public enum TipoEmissao { teNormal = 1, teFSIA = 2, teSCAN = 3, teEPEC = 4, teFSDA = 5, teSVCAN = 6, teSVCRS = 7, teOffLine = 9 }
}

namespace NFe.Classes.Servicos.Tipos
{
    public enum IndicadorSincronizacao { Assincrono = 0, Sincrono = 1 }

    public enum NFeTipoEvento
    {
        TeNfeCartaCorrecao = 110110, TeNfeCancelamento = 110111, TeNfeCancelamentoSubstituicao = 110112, TeNfeEpec = 110140,
        TeNfeInsucessoNaEntregadaNFe = 110192, TeNfeCancInsucessoNaEntregadaNFe = 110193, TeNfeConfirmacaoDaOperacao = 210200,
        TeNfeCienciaDaOperacao = 210210, TeNfeDesconhecimentoDaOperacao = 210220, TeNfeOperacaoNaoRealizada = 210240,
        TeNfeComprovanteDeEntregaCTe = 610130, TeNfeCancComprovanteDeEntregaCTe = 610131, TeNfeAverbacaoParaExportacao = 790700
    }
}

namespace NFe.Utils
{
    using DFe.Classes.Entidades;
    using DFe.Classes.Flags;
    using DFe.Utils;

    public class ConfiguracaoServico
    {
        public TipoAmbiente tpAmb { get; set; }
        public bool RemoverAcentos { get; set; }
        public global::NFe.Classes.Informacoes.Identificacao.Tipos.TipoEmissao tpEmis { get; set; }
        public System.Net.SecurityProtocolType ProtocoloDeSeguranca { get; set; }
        public ConfiguracaoCertificado Certificado { get; set; } = new ConfiguracaoCertificado();
        public bool ValidarSchemas { get; set; }
        public string DiretorioSchemas { get; set; }
        public VersaoServico VersaoLayout { get; set; }
        public VersaoServico VersaoNFeAutorizacao { get; set; }
        public VersaoServico VersaoNFeRetAutorizacao { get; set; }
        public VersaoServico VersaoNfeInutilizacao { get; set; }
        public VersaoServico VersaoNfeRecepcao { get; set; }
        public VersaoServico VersaoNfeConsultaProtocolo { get; set; }
        public Estado cUF { get; set; }
        public ModeloDocumento ModeloDocumento { get; set; }
        public int TimeOut { get; set; } = 20000;
    }
}
