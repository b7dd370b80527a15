/*
 * Builds the XML text of an electronic invoice (NF-e, layout version 4.00) by appending elements
 * one after another to a StringBuilder. CriarXml reads the note, its items and its payments from
 * the shared EnvioFiscal object, and the issuer data from Configuracao. It derives the 44-digit
 * access key, then stores both the XML and the key back on EnvioFiscal.NotaFiscal. ReconstruirXml
 * takes a stored NotaFiscal and reuses its saved key, loading items and payments through the DAO
 * classes; it writes only nf.XML. Both methods emit the same sections in the same order (ide,
 * emit, dest, det, total, transp, pag, infAdic), so a change to one section usually has to be
 * repeated in the other method.
 */
using Advanced.Domain.Entities.Cadastros;
using static Advanced.Domain.Entities.Configuracao;
using Advanced.Domain.Entities.Fiscal;
using static Advanced.Domain.Entities.Parametros;
using Advanced.Domain.Entities.Utils;
using Advanced.Functions;
using System;
using System.Linq;
using System.Text;

namespace Advanced.Repository.Advanced.Fiscal;

/// <summary>
/// Stateless static class: it returns nothing, and all of its output goes into properties of the
/// note objects it is given or reads.
/// </summary>
public static class ServicoNFe
{
    /// <summary>
    /// Precondition: EnvioFiscal.NotaFiscal, EnvioFiscal.Itens and EnvioFiscal.Pagamentos must
    /// already be filled, and Configuracao must hold the issuer data. Nothing is validated against
    /// the schema here; the text is only assembled and stored.
    /// </summary>
    public static void CriarXml()
    {
        StringBuilder stb = new StringBuilder();

        // The numeric code comes from Util.GerarCodigoNumerico with the series and number. This
        // single value feeds both the key below and the cNF element, so within one call the two
        // always agree.
        int codigo = Util.GerarCodigoNumerico(1, EnvioFiscal.NotaFiscal.Serie, EnvioFiscal.NotaFiscal.Numero);

        int uf = Util.RecuperarCodigoIBGE_UF();

        // Each part is padded to a fixed width: the document to 14, the series to 3, the number to
        // 9 and the code to 8. The yyMM format gives 4 digits, and the emission type is cast to
        // its integer value. The state code and the model are not padded. With a 2-digit state
        // code and model 55 or 65 the parts total 2+4+14+2+3+9+1+8 = 43 characters. An 11-digit
        // CPF is padded with three leading zeros to fill the 14 slots.
        string[] chave = { $"{uf}", $"{EnvioFiscal.NotaFiscal.DataHoraEmissao:yyMM}", $"{Configuracao.CpfCnpjCliente.PadLeft(14, '0')}", $"{EnvioFiscal.NotaFiscal.Modelo}", $"{EnvioFiscal.NotaFiscal.Serie.ToString().PadLeft(3, '0')}", $"{EnvioFiscal.NotaFiscal.Numero.ToString().PadLeft(9, '0')}", $"{(int)EnvioFiscal.NotaFiscal.TipoEmissao}", codigo.ToString().PadLeft(8, '0') };

        string aux_chave = string.Concat(chave);

        // The check digit is computed over the 43-character concatenation and appended, giving the
        // 44-character key. That key is used for the Id attribute, for cDV, and is stored in
        // NotaFiscal.Chave at the end.
        int digitoverificador = Util.GerarDigito(aux_chave);

        aux_chave += $"{digitoverificador}";


        #region xml
        // The document is one unbroken string with no whitespace between elements. The order of
        // the Append calls is exactly the element order in the output, so new elements must be
        // inserted at their layout position.
        stb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
        stb.Append("<NFe xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
        stb.Append($"<infNFe versao=\"4.00\" Id=\"NFe{aux_chave}\">");

        stb.Append("<ide>");
        stb.Append($"<cUF>{uf}</cUF>");
        stb.Append($"<cNF>{codigo.ToString().PadLeft(8, '0')}</cNF>");
        // The operation name goes through Auxiliar.RemoverAcentos, as do most free-text fields of
        // the issuer and recipient. Transport fields further down are only trimmed.
        stb.Append($"<natOp>{Auxiliar.RemoverAcentos(EnvioFiscal.NotaFiscal.Operacao.NomeOperacao)}</natOp>");
        stb.Append($"<mod>{EnvioFiscal.NotaFiscal.Modelo}</mod>");
        stb.Append($"<serie>{EnvioFiscal.NotaFiscal.Serie}</serie>");
        stb.Append($"<nNF>{EnvioFiscal.NotaFiscal.Numero}</nNF>");

        // Date and time are written as yyyy-MM-ddTHH:mm:ss, followed by an offset of -02:00 when
        // the machine's local time zone is in daylight saving time at that instant, and -03:00
        // otherwise. The offset therefore depends on the host's zone, not on the note's data.
        stb.Append($"<dhEmi>{EnvioFiscal.NotaFiscal.DataHoraEmissao:yyyy-MM-dd}" + $"T{EnvioFiscal.NotaFiscal.DataHoraEmissao:HH:mm:ss}" + (TimeZoneInfo.Local.IsDaylightSavingTime(EnvioFiscal.NotaFiscal.DataHoraEmissao) == true ? "-02:00" : "-03:00") + "</dhEmi>");
        if (EnvioFiscal.NotaFiscal.Modelo == 55)
        { 
            // Written only for model 55. The date comes from DataMovimentacao, but the time of day
            // is DateTime.Now at the moment the XML is built, so building the same note twice
            // gives different times.
            stb.Append($"<dhSaiEnt>{EnvioFiscal.NotaFiscal.DataMovimentacao:yyyy-MM-dd}" + $"T{DateTime.Now:HH:mm:ss}" + (TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now) == true ? "-02:00" : "-03:00") + "</dhSaiEnt>");
        }

        // tpNF is 0 only for an Entrada operation; every other operation type writes 1.
        stb.Append($"<tpNF>{(EnvioFiscal.NotaFiscal.Operacao.TipoOperacao == Domain.Entities.Fiscal.Operacao.Tipo.Entrada ? 0 : 1)}</tpNF>");
        // idDest is 1 when the recipient's state equals the issuer's configured state, or for
        // model 65 regardless of state; otherwise it is 2. For example, an issuer in SP and a
        // recipient in RJ on model 55 gives 2.
        stb.Append($"<idDest>{(EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == Configuracao.CidadePadrao.Estado || EnvioFiscal.NotaFiscal.Modelo == 65 ? 1 : 2)}</idDest>");
        stb.Append($"<cMunFG>{Configuracao.CidadePadrao.CodigoIBGE}</cMunFG>");
        // The print format is 4 for model 65 and 1 for any other model, including 55.
        stb.Append($"<tpImp>{(EnvioFiscal.NotaFiscal.Modelo == 65 ? 4 : 1)}</tpImp>");
        stb.Append($"<tpEmis>{(int)EnvioFiscal.NotaFiscal.TipoEmissao}</tpEmis>");

        // Index 43 is the 44th character, which is the digit appended above. This relies on the
        // key parts totalling exactly 43 characters.
        stb.Append($"<cDV>{aux_chave.Substring(43, 1)}</cDV>");
        stb.Append($"<tpAmb>{(int)EnvioFiscal.NotaFiscal.Ambiente}</tpAmb>");
        stb.Append($"<finNFe>{(int)EnvioFiscal.NotaFiscal.Operacao.FinalidadeNF}</finNFe>");

        // finalConsumidor is 1 for model 65, or when the recipient's state appears in the fixed
        // list of fourteen states; otherwise it is 0. For example, model 55 with a recipient in RJ
        // gives 0, and with a recipient in BA gives 1. The same list drives indIEDest further
        // down.
        int finalConsumidor = EnvioFiscal.NotaFiscal.Modelo == 65
                            || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "AM"
                            || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "BA"
                            || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "CE"
                            || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "GO"
                            || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "MG"
                            || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "MS"
                            || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "MT"
                            || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "PE"
                            || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "RN"
                            || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "PB"
                            || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "PA"
                            || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "AL"
                            || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "PI"
                            || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "SP" ? 1 : 0;

        stb.Append($"<indFinal>{finalConsumidor}</indFinal>");
        // These four ide values are constants and are written the same way for every note,
        // whatever its data.
        stb.Append($"<indPres>1</indPres>");
        stb.Append($"<indIntermed>0</indIntermed>");
        stb.Append($"<procEmi>0</procEmi>");
        stb.Append($"<verProc>1.0</verProc>");

        // NFref
        if(!string.IsNullOrWhiteSpace(EnvioFiscal.NotaFiscal.ChaveNotaFiscalReferenciada))
        {
            // The referenced-key block is emitted only when a referenced key is present, and it
            // holds exactly one refNFe. The key is written as stored, with no padding or check.
            stb.Append("<NFref>");
            stb.Append($"<refNFe>{EnvioFiscal.NotaFiscal.ChaveNotaFiscalReferenciada}</refNFe>");
            stb.Append("</NFref>");
        }

        if (EnvioFiscal.NotaFiscal.TipoEmissao == Domain.Entities.Fiscal.TipoEmissao.ContigenciaDuasPortas)
        {
            // This block is added only for the ContigenciaDuasPortas emission type. The
            // contingency timestamp uses the same daylight-saving offset rule as dhEmi. The
            // justification text is written raw, without accent removal or trimming.
            stb.Append($"<dhCont>{EnvioFiscal.NotaFiscal.DataHoraContingencia:yyyy-MM-dd}" + $"T{EnvioFiscal.NotaFiscal.DataHoraContingencia:HH:mm:ss}" + (TimeZoneInfo.Local.IsDaylightSavingTime(EnvioFiscal.NotaFiscal.DataHoraContingencia) == true ? "-02:00" : "-03:00") + "</dhCont>");
            stb.Append($"<xJust>{EnvioFiscal.NotaFiscal.MotivoContingencia}</xJust>");
        }

        stb.Append("</ide>");

        stb.Append("<emit>");

        // The issuer document is tagged as CNPJ only when it is exactly 14 characters long; every
        // other length, not just 11, falls into the CPF tag.
        if (Configuracao.CpfCnpjCliente.Length == 14)
        {
            stb.Append($"<CNPJ>{Configuracao.CpfCnpjCliente}</CNPJ>");
        }
        else
        {
            stb.Append($"<CPF>{Configuracao.CpfCnpjCliente}</CPF>");
        }
        // RazaoSocial, Endereco, Bairro and the city name are trimmed without a null check, so a
        // null value in any of them throws NullReferenceException. Fields such as NomeCliente,
        // Numero and Complemento are tested first and skipped when blank.
        stb.Append($"<xNome>{Auxiliar.RemoverAcentos(Configuracao.RazaoSocial.Trim())}</xNome>");
        if (!string.IsNullOrWhiteSpace(Configuracao.NomeCliente))
            stb.Append($"<xFant>{Auxiliar.RemoverAcentos(Configuracao.NomeCliente.Trim())}</xFant>");

        stb.Append("<enderEmit>");

        stb.Append($"<xLgr>{Auxiliar.RemoverAcentos(Configuracao.Endereco.Trim())}</xLgr>");
        if (!string.IsNullOrWhiteSpace(Configuracao.Numero))
            stb.Append($"<nro>{Configuracao.Numero}</nro>");
        if (!string.IsNullOrWhiteSpace(Configuracao.Complemento))
            stb.Append($"<xCpl>{Auxiliar.RemoverAcentos(Configuracao.Complemento.Trim())}</xCpl>");
        stb.Append($"<xBairro>{Auxiliar.RemoverAcentos(Configuracao.Bairro.Trim())}</xBairro>");
        stb.Append($"<cMun>{Configuracao.CidadePadrao.CodigoIBGE}</cMun>");
        stb.Append($"<xMun>{Auxiliar.RemoverAcentos(Configuracao.CidadePadrao.NomeCidade.Trim())}</xMun>");
        stb.Append($"<UF>{Configuracao.CidadePadrao.Estado}</UF>");
        stb.Append($"<CEP>{Configuracao.CEP}</CEP>");
        // Country code and country name are constants and are written for every issuer address.
        stb.Append($"<cPais>1058</cPais>");
        stb.Append($"<xPais>Brasil</xPais>");
        if (!string.IsNullOrWhiteSpace(Configuracao.Telefone))
            stb.Append($"<fone>{Auxiliar.RemoverPontos(Configuracao.Telefone)}</fone>");

        stb.Append("</enderEmit>");

        // A blank state registration is replaced by the literal ISENTO before RemoverPontos and
        // Trim run. A filled one is cleaned the same way, so the IE tag is always present.
        stb.Append($"<IE>{Auxiliar.RemoverPontos(string.IsNullOrWhiteSpace(Configuracao.InscricaoEstadual) ? "ISENTO" : Configuracao.InscricaoEstadual).Trim()}</IE>");
        // CNAE is nested inside the municipal-registration test, so a configured CNAE is dropped
        // whenever InscricaoMunicipal is blank.
        if (!string.IsNullOrWhiteSpace(Configuracao.InscricaoMunicipal))
        {
            stb.Append($"<IM>{Configuracao.InscricaoMunicipal.Trim()}</IM>");
            if (!string.IsNullOrWhiteSpace(Configuracao.CNAE))
                stb.Append($"<CNAE>{Configuracao.CNAE}</CNAE>");
        }
        // The CRT value written here is the same one that, further down, chooses between the
        // ICMSSN and ICMS tax groups for every item.
        stb.Append($"<CRT>{Configuracao.CRT}</CRT>");

        stb.Append("</emit>");

        #region destinatario
        // The whole dest group, including indIEDest, is emitted only when the recipient has a
        // non-blank CPF/CNPJ. A note without a recipient document has no dest element at all.
        if (!string.IsNullOrWhiteSpace(EnvioFiscal.NotaFiscal.Entidade.CpfCnpj))
        {
            stb.Append("<dest>");
            // In the homologation environment the recipient's identity is replaced by a fixed CNPJ
            // and a fixed name. The address, state registration and e-mail that follow still come
            // from the real recipient.
            if (EnvioFiscal.NotaFiscal.Ambiente == Ambiente.Homologacao)
            {
                stb.Append($"<CNPJ>99999999000191</CNPJ>");
                stb.Append($"<xNome>NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL</xNome>");
            }
            else
            {
                // A 14-character document becomes CNPJ and an 11-character one becomes CPF. Any
                // other length writes neither tag, but xNome is still appended.
                if (EnvioFiscal.NotaFiscal.Entidade.CpfCnpj.Length == 14)
                {
                    stb.Append($"<CNPJ>{EnvioFiscal.NotaFiscal.Entidade.CpfCnpj}</CNPJ>");
                }
                else if (EnvioFiscal.NotaFiscal.Entidade.CpfCnpj.Length == 11)
                {
                    stb.Append($"<CPF>{EnvioFiscal.NotaFiscal.Entidade.CpfCnpj}</CPF>");
                }
                stb.Append($"<xNome>{Auxiliar.RemoverAcentos(EnvioFiscal.NotaFiscal.Entidade.NomeEntidade.Trim())}</xNome>");
            }
            if (!string.IsNullOrWhiteSpace(EnvioFiscal.NotaFiscal.Entidade.Endereco.NomeEndereco))
            {
                // enderDest is written only when the street name is non-blank. Inside it, Numero,
                // Bairro, CEP and the city fields are written without further checks, and Bairro
                // and the city name are trimmed, so a null there throws.
                stb.Append("<enderDest>");

                stb.Append($"<xLgr>{Auxiliar.RemoverAcentos(EnvioFiscal.NotaFiscal.Entidade.Endereco.NomeEndereco.Trim())}</xLgr>");
                stb.Append($"<nro>{EnvioFiscal.NotaFiscal.Entidade.Endereco.Numero}</nro>");
                stb.Append($"<xBairro>{Auxiliar.RemoverAcentos(EnvioFiscal.NotaFiscal.Entidade.Endereco.Bairro.Trim())}</xBairro>");
                stb.Append($"<cMun>{EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.CodigoIBGE}</cMun>");
                stb.Append($"<xMun>{Auxiliar.RemoverAcentos(EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.NomeCidade.Trim())}</xMun>");
                stb.Append($"<UF>{EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado}</UF>");
                stb.Append($"<CEP>{EnvioFiscal.NotaFiscal.Entidade.Endereco.CEP}</CEP>");
                stb.Append($"<cPais>1058</cPais>");
                stb.Append($"<xPais>Brasil</xPais>");
                if (!string.IsNullOrWhiteSpace(EnvioFiscal.NotaFiscal.Entidade.Telefone))
                    stb.Append($"<fone>{Formatacao.RemoverCaracteresEspeciais(EnvioFiscal.NotaFiscal.Entidade.Telefone)}</fone>");
                stb.Append("</enderDest>");
            }

            // Tests run in order: model 65 gives 9; otherwise a non-blank RGIE gives 1; otherwise
            // a state in the fourteen-state list gives 9; otherwise the result is 2. Example:
            // model 55, no RGIE, state SP gives 9; the same with state RJ gives 2; any model 55
            // recipient with an RGIE gives 1.
            int indIEDest = EnvioFiscal.NotaFiscal.Modelo == 65 ? 9
                : !string.IsNullOrWhiteSpace(EnvioFiscal.NotaFiscal.Entidade.RGIE) ? 1
                : EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "AM"
                || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "BA"
                || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "CE"
                || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "GO"
                || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "MG"
                || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "MS"
                || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "MT"
                || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "PE"
                || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "RN"
                || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "PB"
                || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "PA"
                || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "AL"
                || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "PI"
                || EnvioFiscal.NotaFiscal.Entidade.Endereco.Cidade.Estado == "SP" ? 9 : 2;

            stb.Append($"<indIEDest>{indIEDest}</indIEDest>");

            if (!string.IsNullOrWhiteSpace(EnvioFiscal.NotaFiscal.Entidade.RGIE))
                stb.Append($"<IE>{Auxiliar.RemoverPontos(EnvioFiscal.NotaFiscal.Entidade.RGIE)}</IE>"); // destinatario

            if (!string.IsNullOrWhiteSpace(EnvioFiscal.NotaFiscal.Entidade.InscricaoMunicipal))
                stb.Append($"<IM>{Auxiliar.RemoverPontos(EnvioFiscal.NotaFiscal.Entidade.InscricaoMunicipal)}</IM>");

            if (!string.IsNullOrWhiteSpace(EnvioFiscal.NotaFiscal.Entidade.Email))
                stb.Append($"<email>{EnvioFiscal.NotaFiscal.Entidade.Email}</email>");

            stb.Append("</dest>");
        }
        #endregion
        #endregion

        #region itens

        // itens starts as the same list object as EnvioFiscal.Itens. For an MG issuer, a sorted
        // copy is made with ToList, which leaves the original list's order untouched; for any
        // other state, items keep their list order.
        var itens = EnvioFiscal.Itens;

        if (Configuracao.CidadePadrao.Estado == "MG") itens = EnvioFiscal.Itens.OrderBy(x => x.CodigoItem).ToList();

        foreach (var item in itens)
        {
            // nItem is the item's own CodigoItem, not the loop position. The numbering in the XML
            // is therefore whatever codes the items carry.
            stb.Append($"<det nItem=\"{item.CodigoItem}\">");

            stb.Append("<prod>");

            stb.Append($"<cProd>{item.Mercadoria.CodigoMercadoria}</cProd>");
            // A barcode is kept only when its length is 8, 12, 13 or 14; any other length,
            // including an empty code, becomes the literal SEM GTIN. For example, a 6-digit
            // internal code is replaced. The same value is reused for cEANTrib.
            string codBarraProduto = item.Mercadoria.CodigoBarra.Length == 8 || item.Mercadoria.CodigoBarra.Length == 12 || item.Mercadoria.CodigoBarra.Length == 13 || item.Mercadoria.CodigoBarra.Length == 14 ? item.Mercadoria.CodigoBarra : "SEM GTIN";
            stb.Append($"<cEAN>{codBarraProduto}</cEAN>");
            if (EnvioFiscal.NotaFiscal.Ambiente == Ambiente.Homologacao)
            {
                // In homologation every product description is replaced by the fixed test text,
                // while codes, NCM and values remain real.
                stb.Append($"<xProd>NOTA FISCAL EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL</xProd>");
            }
            else
            {
                stb.Append($"<xProd>{item.NomeMercadoriaAgrupamento.Trim()}</xProd>");
            }
            stb.Append($"<NCM>{item.Mercadoria.NCM}</NCM>");
            if (!string.IsNullOrWhiteSpace(item.Mercadoria.CEST))
                stb.Append($"<CEST>{item.Mercadoria.CEST}</CEST>");
            stb.Append($"<CFOP>{item.CFOP.CodigoCFOP}</CFOP>");
            stb.Append($"<uCom>{item.Mercadoria.Unidade.CodigoUnidade.Trim()}</uCom>");

            // Quantity and unit price are passed to FormatarValorNF with 4, and amounts with 2.
            // The taxable quantity and unit price below repeat the commercial ones, so the taxable
            // unit always equals the commercial unit.
            stb.Append($"<qCom>{Auxiliar.FormatarValorNF(item.Quantidade, 4)}</qCom>");
            stb.Append($"<vUnCom>{Auxiliar.FormatarValorNF(item.Preco, 4)}</vUnCom>");
            stb.Append($"<vProd>{Auxiliar.FormatarValorNF(item.SubtotalBruto, 2)}</vProd>");

            stb.Append($"<cEANTrib>{codBarraProduto}</cEANTrib>");
            stb.Append($"<uTrib>{item.Mercadoria.Unidade.CodigoUnidade.Trim()}</uTrib>");

            stb.Append($"<qTrib>{Auxiliar.FormatarValorNF(item.Quantidade, 4)}</qTrib>");
            stb.Append($"<vUnTrib>{Auxiliar.FormatarValorNF(item.Preco, 4)}</vUnTrib>");
            // The discount and other-charge tags are omitted when the value is exactly zero; any
            // non-zero value, negative included, is written.
            if (item.Desconto != 0)
                stb.Append($"<vDesc>{Auxiliar.FormatarValorNF(item.Desconto, 2)}</vDesc>");
            if (item.Outro != 0)
                stb.Append($"<vOutro>{Auxiliar.FormatarValorNF(item.Outro, 2)}</vOutro>");
            // indTot is the constant 1 for every item.
            stb.Append("<indTot>1</indTot>");
            stb.Append("</prod>");

            // origem is written into the orig tag of whichever ICMS group is chosen below.
            int origem = item.Mercadoria.OrigemMercadoria;

            stb.Append("<imposto>");

            stb.Append("<ICMS>");
            // cst is captured before the Simples Nacional branch strips the leading zero. Codes
            // that fail the later length test therefore keep this original value.
            string cst = item.Imp.ICMSCST.CodigoCST;

            // A CRT of 1 writes ICMSSN groups keyed by CSOSN; any other CRT writes ICMS groups
            // keyed by CST.
            if (Configuracao.CRT == 1)
            {
                // The leading zero is removed from the item's own CST object, not from a copy.
                // EnvioFiscal.Itens keeps the shortened code after this call returns.
                if (item.Imp.ICMSCST.CodigoCST.StartsWith("0"))
                    item.Imp.ICMSCST.CodigoCST = item.Imp.ICMSCST.CodigoCST.Remove(0, 1);

                // PadRight only lengthens, so the Length == 3 test fails only for codes still
                // longer than three characters. Traces: "0102" becomes "102"; "10" becomes "100";
                // "0103" becomes "103" and maps to 102; "0300" becomes "300" and maps to 102;
                // "203" maps to 202.
                string aux_cst = item.Imp.ICMSCST.CodigoCST.PadRight(3, '0');
                if (aux_cst.Length == 3)
                {
                    if (aux_cst == "103" || aux_cst == "300") cst = "102";
                    else if (aux_cst == "203") cst = "202";
                    else cst = aux_cst;
                }

                // The group name is built from cst, for example ICMSSN102, and the closing tag
                // uses the same variable, so the two always match.
                stb.Append($"<ICMSSN{cst}>");
                stb.Append($"<orig>{origem}</orig>");
                stb.Append($"<CSOSN>{cst}</CSOSN>");
                // CSOSN 101 and 900 carry credit fields, and those reuse ICMSAliquota and
                // ICMSValor. For 900, the modBC/vBC/pICMS/vICMS block is added first, only when
                // ICMSBaseCalculo is positive. Other CSOSN values write only orig and CSOSN, apart
                // from the 500 case below.
                if (cst == "101" || cst == "900")
                {
                    if (cst == "900" && item.Imp.ICMSBaseCalculo > 0)
                    {
                        stb.Append($"<modBC>{item.Imp.ICMSModalidade}</modBC>");
                        stb.Append($"<vBC>{Auxiliar.FormatarValorNF(item.Imp.ICMSBaseValor, 2)}</vBC>");
                        stb.Append($"<pICMS>{Auxiliar.FormatarValorNF(item.Imp.ICMSAliquota, 2)}</pICMS>");
                        stb.Append($"<vICMS>{Auxiliar.FormatarValorNF(item.Imp.ICMSValor, 2)}</vICMS>");
                    }
                    stb.Append($"<pCredSN>{Auxiliar.FormatarValorNF(item.Imp.ICMSAliquota, 2)}</pCredSN>");
                    stb.Append($"<vCredICMSSN>{Auxiliar.FormatarValorNF(item.Imp.ICMSValor, 2)}</vCredICMSSN>");
                }
                else if (cst == "500")
                {
                    // For CSOSN 500, retained ST values appear only on model 55 with a positive ST
                    // rate. The three retained FCP fields are always the constant 0.
                    if (EnvioFiscal.NotaFiscal.Modelo == 55 && item.Imp.ICMSSTAliquota > 0)
                    {
                        stb.Append($"<vBCSTRet>{Auxiliar.FormatarValorNF(item.Imp.ICMSSTBaseValor, 2)}</vBCSTRet>");
                        stb.Append($"<pST>{Auxiliar.FormatarValorNF(item.Imp.ICMSSTAliquota, 2)}</pST>");
                        stb.Append($"<vICMSSTRet>{Auxiliar.FormatarValorNF(item.Imp.ICMSSTValor, 2)}</vICMSSTRet>");
                        stb.Append("<vBCFCPSTRet>0</vBCFCPSTRet>");
                        stb.Append("<pFCPSTRet>0</pFCPSTRet>");
                        stb.Append("<vFCPSTRet>0</vFCPSTRet>");
                    }
                }
                stb.Append($"</ICMSSN{cst}>");
            }
            else
            {
                // Only two-character CSTs are remapped: 41 and 50 both become 40, and other
                // two-character codes pass through unchanged. Codes of any other length keep the
                // value captured at the top of the loop.
                if (item.Imp.ICMSCST.CodigoCST.Length == 2)
                {
                    if (item.Imp.ICMSCST.CodigoCST == "41" || item.Imp.ICMSCST.CodigoCST == "50")
                    {
                        cst = "40";
                    }
                    else
                    {
                        cst = item.Imp.ICMSCST.CodigoCST;
                    }
                }
                stb.Append($"<ICMS{cst}>");
                stb.Append($"<orig>{origem}</orig>");
                stb.Append($"<CST>{cst}</CST>");

                // CST 60 and 40 write only orig and CST. Every other CST gets modBC and the
                // base/rate/value fields.
                if (!(cst == "60" || cst == "40"))
                {
                    stb.Append($"<modBC>{item.Imp.ICMSModalidade}</modBC>");

                    if (cst == "20" || cst == "70" || cst == "51")
                    {
                        // The stored ICMSBaseCalculo is treated as the percentage of the base that
                        // is kept, and the reduction written is its complement. For example, 70 is
                        // written as a reduction of 30, and 100 is written as 0.
                        stb.Append($"<pRedBC>{Auxiliar.FormatarValorNF(100 - item.Imp.ICMSBaseCalculo, 2)}</pRedBC>");
                    }

                    if (cst == "51")
                    {
                        stb.Append($"<vBC>{Auxiliar.FormatarValorNF(item.Imp.ICMSBaseValor, 2)}</vBC>");

                        stb.Append($"<pICMS>{Auxiliar.FormatarValorNF(item.Imp.ICMSAliquota, 2)}</pICMS>");

                        if (item.Imp.ICMSValorOperacao != 0)
                            stb.Append($"<vICMSOp>{Auxiliar.FormatarValorNF(item.Imp.ICMSValorOperacao, 2)}</vICMSOp>");

                        if (item.Imp.ICMSAliquotaDiferimento != 0)
                            stb.Append($"<pDif>{Auxiliar.FormatarValorNF(item.Imp.ICMSAliquotaDiferimento, 2)}</pDif>");

                        if (item.Imp.ICMSValorDiferimento != 0)
                            stb.Append($"<vICMSDif>{Auxiliar.FormatarValorNF(item.Imp.ICMSValorDiferimento, 2)}</vICMSDif>");

                        if (item.Imp.ICMSValor != 0)
                            stb.Append($"<vICMS>{Auxiliar.FormatarValorNF(item.Imp.ICMSValor, 2)}</vICMS>");
                    }

                    if (cst != "51")
                    {
                        stb.Append($"<vBC>{Auxiliar.FormatarValorNF(item.Imp.ICMSBaseValor, 2)}</vBC>");
                        stb.Append($"<pICMS>{Auxiliar.FormatarValorNF(item.Imp.ICMSAliquota, 2)}</pICMS>");
                        stb.Append($"<vICMS>{Auxiliar.FormatarValorNF(item.Imp.ICMSValor, 2)}</vICMS>");
                    }
                    else
                    {
                        if(item.Imp.ICMSBaseValor != 0)
                        {
                            stb.Append($"<vBC>{Auxiliar.FormatarValorNF(item.Imp.ICMSBaseValor, 2)}</vBC>");
                            stb.Append($"<pICMS>{Auxiliar.FormatarValorNF(item.Imp.ICMSAliquota, 2)}</pICMS>");

                            stb.Append($"<vICMSOp>{Auxiliar.FormatarValorNF(item.Imp.ICMSValorOperacao, 2)}</vICMSOp>");
                            stb.Append($"<pDif>{Auxiliar.FormatarValorNF(item.Imp.ICMSAliquotaDiferimento, 2)}</pDif>");
                            stb.Append($"<vICMSDif>{Auxiliar.FormatarValorNF(item.Imp.ICMSValorDiferimento, 2)}</vICMSDif>");
                        }
                        if (item.Imp.ICMSValor != 0)
                            stb.Append($"<vICMS>{Auxiliar.FormatarValorNF(item.Imp.ICMSValor, 2)}</vICMS>");
                    }

                    // CST 10 and 70 add the ST block. pMVAST is written only when the ST modality
                    // equals 4. For CST 70, pRedBCST is written from ICMSSTBaseCalculoReducao, but
                    // only when ICMSSTBaseCalculo is non-zero.
                    if (cst == "10" || cst == "70")
                    {
                        stb.Append($"<modBCST>{item.Imp.ICMSSTModalidade}</modBCST>");
                        if (item.Imp.ICMSSTModalidade == 4)
                            stb.Append($"<pMVAST>{Auxiliar.FormatarValorNF(item.Imp.ICMSSTMVA, 2)}</pMVAST>");
                        if (cst == "70")
                        {
                            if (item.Imp.ICMSSTBaseCalculo != 0)
                                stb.Append($"<pRedBCST>{Auxiliar.FormatarValorNF(item.Imp.ICMSSTBaseCalculoReducao, 2)}</pRedBCST>");
                        }
                        stb.Append($"<vBCST>{Auxiliar.FormatarValorNF(item.Imp.ICMSSTBaseValor, 2)}</vBCST>");
                        stb.Append($"<pICMSST>{Auxiliar.FormatarValorNF(item.Imp.ICMSSTAliquota, 2)}</pICMSST>");
                        stb.Append($"<vICMSST>{Auxiliar.FormatarValorNF(item.Imp.ICMSSTValor, 2)}</vICMSST>");
                    }
                }
                // The closing tag is concatenated from the same cst used in the opening tag, for
                // example ICMS00.
                stb.Append("</ICMS" + cst + ">");
            }


            stb.Append("</ICMS>");

            // An IPI group is considered only when the item's CFOP code is not 3 and its IPI value
            // is non-zero.
            if (item.CFOP.CodigoCFOP != 3 && item.Imp.IPIValor != 0)
            {
                // Only the last two characters of the IPI CST are used; a code shorter than two
                // characters makes Substring throw ArgumentOutOfRangeException.
                string cstipi = item.Imp.IPICST.CodigoCST.Substring(item.Imp.IPICST.CodigoCST.Length - 2, 2);
                // Only the CSTs 00, 49, 50 and 99 produce an IPITrib group. Any other CST writes
                // no IPI element at all, even with a non-zero IPI value.
                if (cstipi == "00" || cstipi == "49" || cstipi == "50" || cstipi == "99")
                {
                    stb.Append("<IPI>");
                    stb.Append("<cEnq>999</cEnq>");
                    stb.Append("<IPITrib>");
                    stb.Append($"<CST>{cstipi}</CST>");
                    stb.Append($"<vBC>{Auxiliar.FormatarValorNF(item.Imp.IPIBaseValor, 2)}</vBC>");
                    stb.Append($"<pIPI>{Auxiliar.FormatarValorNF(item.Imp.IPIAliquota, 2)}</pIPI>");
                    stb.Append($"<vIPI>{Auxiliar.FormatarValorNF(item.Imp.IPIValor, 2)}</vIPI>");
                    stb.Append("</IPITrib>");
                    stb.Append("</IPI>");
                }
            }

            stb.Append("<PIS>");

            string cstPIS = "";
            // As with IPI, the last two characters of the PIS CST are taken, with no guard here.
            // An empty or one-character code throws.
            cstPIS = item.Imp.PISCST.CodigoCST.Substring(item.Imp.PISCST.CodigoCST.Length - 2, 2);

            // The group name is chosen as follows: 03 gives PISQtde; an IsInt result of 49 or more
            // gives PISOutr; 4 to 9 gives PISNT; everything else gives PISAliq. The same chain is
            // repeated for the closing tag, so a change to one chain must be made to both.
            if (cstPIS == "03")
            {
                stb.Append(string.Format("<{0}>", "PISQtde"));
            }
            else if (Auxiliar.IsInt(cstPIS) >= 49)
            {
                stb.Append(string.Format("<{0}>", "PISOutr"));
            }
            else if (Auxiliar.IsInt(cstPIS) >= 4 && Auxiliar.IsInt(cstPIS) <= 9)
            {
                stb.Append(string.Format("<{0}>", "PISNT"));
            }
            else
            {
                stb.Append(string.Format("<{0}>", "PISAliq"));
            }

            stb.Append($"<CST>{cstPIS}</CST>");

            // Inside PISQtde, each value tag appears only when its field is non-zero, and vPIS
            // appears when the base or the rate is non-zero. The second branch excludes 4 to 9, so
            // a PISNT group such as CST 06 holds only its CST element.
            if (cstPIS == "03")
            {
                if (item.Imp.PISBaseValor != 0)
                    stb.Append($"<qBCProd>{Auxiliar.FormatarValorNF(item.Imp.PISBaseValor, 2)}</qBCProd>");
                if (item.Imp.PISAliquota != 0)
                    stb.Append($"<vAliqProd>{Auxiliar.FormatarValorNF(item.Imp.PISAliquota, 2)}</vAliqProd>");
                if (item.Imp.PISBaseValor != 0 || item.Imp.PISAliquota != 0)
                    stb.Append($"<vPIS>{Auxiliar.FormatarValorNF(item.Imp.PISValor, 2)}</vPIS>");
            }
            else if (Auxiliar.IsInt(cstPIS) < 4 || Auxiliar.IsInt(cstPIS) > 9)
            {
                // Aliq and Outr groups always carry base, rate and value, even when all three are
                // zero.
                stb.Append($"<vBC>{Auxiliar.FormatarValorNF(item.Imp.PISBaseValor, 2)}</vBC>");
                stb.Append($"<pPIS>{Auxiliar.FormatarValorNF(item.Imp.PISAliquota, 2)}</pPIS>");
                stb.Append($"<vPIS>{Auxiliar.FormatarValorNF(item.Imp.PISValor, 2)}</vPIS>");
            }

            if (cstPIS == "03")
            {
                stb.Append($"</PISQtde>");
            }
            else if (Auxiliar.IsInt(cstPIS) >= 49)
            {
                stb.Append($"</PISOutr>");
            }
            else if (Auxiliar.IsInt(cstPIS) >= 4 && Auxiliar.IsInt(cstPIS) <= 9)
            {
                stb.Append($"</PISNT>");
            }
            else
            {
                stb.Append($"</PISAliq>");
            }

            stb.Append("</PIS>");

            stb.Append("<COFINS>");

            string cstCOFINS = "";
            // COFINS follows the same two-character extraction and group classification as PIS,
            // and throws the same way on a code shorter than two characters.
            cstCOFINS = item.Imp.COFINSCST.CodigoCST.Substring(item.Imp.COFINSCST.CodigoCST.Length - 2, 2);


            if (cstCOFINS == "03")
            {
                stb.Append(string.Format("<{0}>", "COFINSQtde"));
            }
            else if (Auxiliar.IsInt(cstCOFINS) >= 49)
            {
                stb.Append(string.Format("<{0}>", "COFINSOutr"));
            }
            else if (Auxiliar.IsInt(cstCOFINS) >= 4 && Auxiliar.IsInt(cstCOFINS) <= 9)
            {
                stb.Append(string.Format("<{0}>", "COFINSNT"));
            }
            else
            {
                stb.Append(string.Format("<{0}>", "COFINSAliq"));
            }

            stb.Append($"<CST>{cstCOFINS}</CST>");

            if (cstCOFINS == "03")
            {
                if (item.Imp.COFINSBaseValor != 0)
                    stb.Append($"<qBCProd>{Auxiliar.FormatarValorNF(item.Imp.COFINSBaseValor, 2)}</qBCProd>");
                if (item.Imp.COFINSAliquota != 0)
                    stb.Append($"<vAliqProd>{Auxiliar.FormatarValorNF(item.Imp.COFINSAliquota, 2)}</vAliqProd>");
                // Unlike the PIS branch, vCOFINS in the Qtde group is written when the COFINS
                // value or the rate is non-zero, rather than the base or the rate.
                if (item.Imp.COFINSValor != 0 || item.Imp.COFINSAliquota != 0)
                    stb.Append($"<vCOFINS>{Auxiliar.FormatarValorNF(item.Imp.COFINSValor, 2)}</vCOFINS>");
            }
            else if (Auxiliar.IsInt(cstCOFINS) < 4 || Auxiliar.IsInt(cstCOFINS) > 9)
            {
                // As with PIS, Aliq and Outr groups always get all three values, and NT groups get
                // only the CST.
                stb.Append($"<vBC>{Auxiliar.FormatarValorNF(item.Imp.COFINSBaseValor, 2)}</vBC>");
                stb.Append($"<pCOFINS>{Auxiliar.FormatarValorNF(item.Imp.COFINSAliquota, 2)}</pCOFINS>");
                stb.Append($"<vCOFINS>{Auxiliar.FormatarValorNF(item.Imp.COFINSValor, 2)}</vCOFINS>");
            }

            if (cstCOFINS == "03")
            {
                stb.Append($"</COFINSQtde>");
            }
            else if (Auxiliar.IsInt(cstCOFINS) >= 49)
            {
                stb.Append($"</COFINSOutr>");
            }
            else if (Auxiliar.IsInt(cstCOFINS) >= 4 && Auxiliar.IsInt(cstCOFINS) <= 9)
            {
                stb.Append($"</COFINSNT>");
            }
            else
            {
                stb.Append($"</COFINSAliq>");
            }

            stb.Append("</COFINS>");

            stb.Append("</imposto>");

            // The operation code is read from the note, so it is the same for every item of the
            // loop.
            int idOperacao = EnvioFiscal.NotaFiscal.Operacao.CodigoOperacao;

            //IMPOSTO DEVOLUCAO     
            if (Repository.Fiscal.OperacoesDAO.Recuperar(idOperacao.ToString()).FinalidadeNF == Domain.Entities.Fiscal.Operacao.Finalidade.Devolucao)
            {
                // The operation is looked up again through OperacoesDAO for each item, using its
                // code as a string. When the stored purpose is Devolucao, every item gets
                // impostoDevol with the returned-IPI percentage and value, even when they are
                // zero.
                stb.Append("<impostoDevol>");
                stb.Append($"<pDevol>{Auxiliar.FormatarValorNF(item.Imp.IPIDevolucaoPercentual, 2)}</pDevol>");
                stb.Append("<IPI>");
                stb.Append($"<vIPIDevol>{Auxiliar.FormatarValorNF(item.Imp.IPIDevolucaoValor, 2)}</vIPIDevol>");
                stb.Append("</IPI>");
                stb.Append("</impostoDevol>");
            }

            stb.Append("</det>");
        }

        #endregion

        #region totalizadores

        // The totals come from fields already stored on the note, not from sums over the det
        // values written above. Nothing in this method checks that the two agree.
        stb.Append("<total>");
        stb.Append("<ICMSTot>");
        stb.Append($"<vBC>{Auxiliar.FormatarValorNF(EnvioFiscal.NotaFiscal.ValorICMSBaseCalculo, 2)}</vBC>");
        stb.Append($"<vICMS>{Auxiliar.FormatarValorNF(EnvioFiscal.NotaFiscal.ValorICMS, 2)}</vICMS>");
        stb.Append("<vICMSDeson>0</vICMSDeson>");
        stb.Append("<vFCP>0</vFCP>");

        // The ST base and the ST value are both written from the note only when the ST value is
        // non-zero. Otherwise both are written as 0, even if a base is stored.
        if (EnvioFiscal.NotaFiscal.ValorICMSSubstituicao != 0)
        {
            stb.Append($"<vBCST>{Auxiliar.FormatarValorNF(EnvioFiscal.NotaFiscal.ValorICMSSubstituicaoBaseCalculo, 2)}</vBCST>");
            stb.Append($"<vST>{Auxiliar.FormatarValorNF(EnvioFiscal.NotaFiscal.ValorICMSSubstituicao, 2)}</vST>");
        }
        else
        {
            stb.Append("<vBCST>0</vBCST>");
            stb.Append("<vST>0</vST>");
        }

        // The FCP, FCP-ST, retained FCP-ST, import-tax and ICMS-exemption totals are always the
        // constant 0, matching the per-item groups, which never carry these values.
        stb.Append("<vFCPST>0</vFCPST>");
        stb.Append("<vFCPSTRet>0</vFCPSTRet>");
        stb.Append($"<vProd>{Auxiliar.FormatarValorNF(EnvioFiscal.NotaFiscal.ValorMercadorias, 2)}</vProd>");
        stb.Append($"<vFrete>{Auxiliar.FormatarValorNF(EnvioFiscal.NotaFiscal.ValorFrete, 2)}</vFrete>");
        stb.Append($"<vSeg>{Auxiliar.FormatarValorNF(EnvioFiscal.NotaFiscal.ValorSeguro, 2)}</vSeg>");
        stb.Append($"<vDesc>{Auxiliar.FormatarValorNF(EnvioFiscal.NotaFiscal.ValorDesconto, 2)}</vDesc>");
        stb.Append("<vII>0</vII>");
        stb.Append($"<vIPI>{Auxiliar.FormatarValorNF(EnvioFiscal.NotaFiscal.ValorIPI, 2)}</vIPI>");
        stb.Append($"<vIPIDevol>{Auxiliar.FormatarValorNF(EnvioFiscal.NotaFiscal.ValorIPIDevolucao, 2)}</vIPIDevol>");
        stb.Append($"<vPIS>{Auxiliar.FormatarValorNF(EnvioFiscal.NotaFiscal.ValorPIS, 2)}</vPIS>");
        stb.Append($"<vCOFINS>{Auxiliar.FormatarValorNF(EnvioFiscal.NotaFiscal.ValorCOFINS, 2)}</vCOFINS>");
        stb.Append($"<vOutro>{Auxiliar.FormatarValorNF(EnvioFiscal.NotaFiscal.ValorOutros, 2)}</vOutro>");
        stb.Append($"<vNF>{Auxiliar.FormatarValorNF(EnvioFiscal.NotaFiscal.ValorTotal, 2)}</vNF>");
        stb.Append("</ICMSTot>");
        stb.Append("</total>");

        #endregion

        stb.Append("<transp>");

        // modFrete is written as stored. The carrier group follows only when the mode is not 9 and
        // the carrier entity has a non-zero code.
        stb.Append($"<modFrete>{EnvioFiscal.NotaFiscal.ModalidadeFrete}</modFrete>");

        if (EnvioFiscal.NotaFiscal.ModalidadeFrete != 9 && EnvioFiscal.NotaFiscal.EntidadeTransportador.CodigoEntidade != 0)
        {
            stb.Append("<transporta>");
            // As with the issuer, only a 14-character document becomes CNPJ; every other length is
            // written as CPF.
            if (EnvioFiscal.NotaFiscal.EntidadeTransportador.CpfCnpj.Length == 14)
            {
                stb.Append($"<CNPJ>{EnvioFiscal.NotaFiscal.EntidadeTransportador.CpfCnpj}</CNPJ>");
            }
            else
            {
                stb.Append($"<CPF>{EnvioFiscal.NotaFiscal.EntidadeTransportador.CpfCnpj}</CPF>");
            }

            // Carrier fields are trimmed but, unlike the issuer and recipient, not passed through
            // RemoverAcentos. Each address part is optional on its own.
            stb.Append($"<xNome>{EnvioFiscal.NotaFiscal.EntidadeTransportador.NomeEntidade.Trim()}</xNome>");
            if (!string.IsNullOrWhiteSpace(EnvioFiscal.NotaFiscal.EntidadeTransportador.RGIE))
                stb.Append($"<IE>{EnvioFiscal.NotaFiscal.EntidadeTransportador.RGIE.Trim()}</IE>");
            if (!string.IsNullOrWhiteSpace(EnvioFiscal.NotaFiscal.EntidadeTransportador.Endereco.NomeEndereco))
                stb.Append($"<xEnder>{EnvioFiscal.NotaFiscal.EntidadeTransportador.Endereco.NomeEndereco.Trim()}</xEnder>");
            if (!string.IsNullOrWhiteSpace(EnvioFiscal.NotaFiscal.EntidadeTransportador.Endereco.Cidade.NomeCidade))
                stb.Append($"<xMun>{EnvioFiscal.NotaFiscal.EntidadeTransportador.Endereco.Cidade.NomeCidade.Trim()}</xMun>");
            if (!string.IsNullOrWhiteSpace(EnvioFiscal.NotaFiscal.EntidadeTransportador.Endereco.Cidade.Estado))
                stb.Append($"<UF>{EnvioFiscal.NotaFiscal.EntidadeTransportador.Endereco.Cidade.Estado}</UF>");
            stb.Append("</transporta>");
        }

        // The vol group is always present. qVol is added only for a non-zero count, and both
        // weights are always written, with precision 3.
        stb.Append("<vol>");
        if (EnvioFiscal.NotaFiscal.QuantidadeVolume != 0)
        {
            stb.Append($"<qVol>{Auxiliar.FormatarValorNF(EnvioFiscal.NotaFiscal.QuantidadeVolume, 3)}</qVol>");
        }
        if (!string.IsNullOrWhiteSpace(EnvioFiscal.NotaFiscal.Especie))
            stb.Append($"<esp>{EnvioFiscal.NotaFiscal.Especie.Trim()}</esp>");
        if (!string.IsNullOrWhiteSpace(EnvioFiscal.NotaFiscal.Marca))
            stb.Append($"<marca>{EnvioFiscal.NotaFiscal.Marca.Trim()}</marca>");

        stb.Append($"<pesoL>{Auxiliar.FormatarValorNF(EnvioFiscal.NotaFiscal.PesoLiquido, 3)}</pesoL>");
        stb.Append($"<pesoB>{Auxiliar.FormatarValorNF(EnvioFiscal.NotaFiscal.PesoBruto, 3)}</pesoB>");
        stb.Append("</vol>");

        stb.Append("</transp>");

        stb.Append("<pag>");
        // One detPag is written per payment in list order. An empty list leaves an empty pag
        // element.
        foreach (var pagamento in EnvioFiscal.Pagamentos)
        {
            stb.Append("<detPag>");
            // The payment type is left-padded to two characters, so "3" is written as "03". The
            // card test below compares the unpadded stored value, so a stored "3" writes tPag 03
            // but gets no card block.
            stb.Append($"<tPag>{pagamento.FormaPagamento.TipoFormaPagamentoNF.PadLeft(2, '0')}</tPag>");
            stb.Append($"<vPag>{Auxiliar.FormatarValorNF(pagamento.Valor, 2)}</vPag>");
            if (Configuracao.useNT2015_2)
            {
                // With the useNT2015_2 flag set, payment types 03 and 04 get a card block with
                // integration type 2, the acquirer CNPJ and the card-brand code, written as
                // stored.
                if (pagamento.FormaPagamento.TipoFormaPagamentoNF == "03" || pagamento.FormaPagamento.TipoFormaPagamentoNF == "04")
                {
                    stb.Append("<card>");
                    stb.Append("<tpIntegra>2</tpIntegra>");
                    stb.Append($"<CNPJ>{pagamento.CnpjCredenciadora}</CNPJ>");
                    stb.Append($"<tBand>{pagamento.BandeiraNF}</tBand>");
                    stb.Append("</card>");
                }
            }
            stb.Append("</detPag>");
        }
        stb.Append("</pag>");

        string informacoes = EnvioFiscal.NotaFiscal.InformacoesComplementares;

        if (!string.IsNullOrWhiteSpace(informacoes))
        {
            stb.Append("<infAdic>");
            // Double quotes are removed from the complementary information before trimming and
            // accent removal. The block is skipped when the text is blank.
            stb.Append($"<infCpl>{Auxiliar.RemoverAcentos(informacoes.Replace("\"", "").Trim())}</infCpl>");
            stb.Append("</infAdic>");
        }
        // This technical-contact block is made of constants and is written on every note built by
        // this method.
        stb.Append("<infRespTec>");
        stb.Append("<CNPJ>00000000000000</CNPJ>");
        stb.Append("<xContato>Responsavel Tecnico</xContato>");
        stb.Append("<email>suporte@software.example</email>");
        stb.Append("<fone>00000000000</fone>");
        stb.Append("</infRespTec>");

        stb.Append("</infNFe>");
        stb.Append("</NFe>");

        // Only the ampersand is escaped, and over the whole finished text. For example, a product
        // named "A & B" is stored as "A &amp; B". Other characters are left as they are.
        EnvioFiscal.NotaFiscal.XML = stb.ToString().Replace("&", "&amp;");
        // The XML and the key are assigned together at the very end. If any step above throws,
        // NotaFiscal keeps its previous XML and Chave.
        EnvioFiscal.NotaFiscal.Chave = aux_chave;

    }

    /// <summary>
    /// Rebuilds the XML of a note that was already saved. The key comes from nf.Chave instead of
    /// being derived, and items and payments are read through NotasFiscaisDAO by
    /// nf.CodigoNotaFiscal. Only nf.XML is assigned.
    /// </summary>
    public static void ReconstruirXml(NotaFiscal nf)
    {
        StringBuilder stb = new StringBuilder();

        // cNF is computed again from the series and number. It is not read from the stored key, so
        // the two match only if GerarCodigoNumerico returns the same value it returned when the
        // key was made.
        int codigo = Util.GerarCodigoNumerico(1, nf.Serie, nf.Numero);

        int uf = Util.RecuperarCodigoIBGE_UF();

        #region xml
        stb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
        stb.Append("<NFe xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
        // The stored key is placed into the Id attribute as it is, with no length or digit check.
        stb.Append($"<infNFe versao=\"4.00\" Id=\"NFe{nf.Chave}\">");

        stb.Append("<ide>");
        stb.Append($"<cUF>{uf}</cUF>");
        stb.Append($"<cNF>{codigo.ToString().PadLeft(8, '0')}</cNF>");
        stb.Append($"<natOp>{Auxiliar.RemoverAcentos(nf.Operacao.NomeOperacao)}</natOp>");
        stb.Append($"<mod>{nf.Modelo}</mod>");
        stb.Append($"<serie>{nf.Serie}</serie>");
        stb.Append($"<nNF>{nf.Numero}</nNF>");
        stb.Append($"<dhEmi>{nf.DataHoraEmissao:yyyy-MM-dd}" + $"T{nf.DataHoraEmissao:HH:mm:ss}" + (TimeZoneInfo.Local.IsDaylightSavingTime(nf.DataHoraEmissao) == true ? "-02:00" : "-03:00") + "</dhEmi>");

        if (nf.Modelo == 55)
        {
            // As in CriarXml, only the date comes from the note. The time and the daylight-saving
            // offset come from the moment of the rebuild.
            stb.Append($"<dhSaiEnt>{nf.DataMovimentacao:yyyy-MM-dd}" + $"T{DateTime.Now:HH:mm:ss}" + (TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now) == true ? "-02:00" : "-03:00") + "</dhSaiEnt>");
        }

        stb.Append($"<tpNF>{(nf.Operacao.TipoOperacao == Domain.Entities.Fiscal.Operacao.Tipo.Entrada ? 0 : 1)}</tpNF>");
        stb.Append($"<idDest>{(nf.Entidade.Endereco.Cidade.Estado == Configuracao.CidadePadrao.Estado || nf.Modelo == 65 ? 1 : 2)}</idDest>");
        stb.Append($"<cMunFG>{Configuracao.CidadePadrao.CodigoIBGE}</cMunFG>");
        stb.Append($"<tpImp>{(nf.Modelo == 65 ? 4 : 1)}</tpImp>");
        stb.Append($"<tpEmis>{(int)nf.TipoEmissao}</tpEmis>");

        // A key of 44 or more characters gives its 44th character as cDV. A shorter key, including
        // an empty one, is written whole into cDV.
        if (nf.Chave.Length > 43)
        {
            stb.Append($"<cDV>{nf.Chave.Substring(43, 1)}</cDV>");
        }
        else
        {
            stb.Append($"<cDV>{nf.Chave}</cDV>");
        }
        stb.Append($"<tpAmb>{(int)nf.Ambiente}</tpAmb>");
        stb.Append($"<finNFe>{(int)nf.Operacao.FinalidadeNF}</finNFe>");

        // Same model-65-or-state-list rule as in CriarXml; both lists must be kept identical for a
        // rebuilt note to match the original.
        int finalConsumidor = nf.Modelo == 65
                            || nf.Entidade.Endereco.Cidade.Estado == "AM"
                            || nf.Entidade.Endereco.Cidade.Estado == "BA"
                            || nf.Entidade.Endereco.Cidade.Estado == "CE"
                            || nf.Entidade.Endereco.Cidade.Estado == "GO"
                            || nf.Entidade.Endereco.Cidade.Estado == "MG"
                            || nf.Entidade.Endereco.Cidade.Estado == "MS"
                            || nf.Entidade.Endereco.Cidade.Estado == "MT"
                            || nf.Entidade.Endereco.Cidade.Estado == "PE"
                            || nf.Entidade.Endereco.Cidade.Estado == "RN"
                            || nf.Entidade.Endereco.Cidade.Estado == "PB"
                            || nf.Entidade.Endereco.Cidade.Estado == "PA"
                            || nf.Entidade.Endereco.Cidade.Estado == "AL"
                            || nf.Entidade.Endereco.Cidade.Estado == "PI"
                            || nf.Entidade.Endereco.Cidade.Estado == "SP" ? 1 : 0;

        stb.Append($"<indFinal>{finalConsumidor}</indFinal>");
        stb.Append($"<indPres>1</indPres>");
        stb.Append($"<indIntermed>0</indIntermed>");
        stb.Append($"<procEmi>0</procEmi>");
        stb.Append($"<verProc>1.0</verProc>");

        // NFref
        if (!string.IsNullOrWhiteSpace(nf.ChaveNotaFiscalReferenciada))
        {
            stb.Append("<NFref>");
            stb.Append($"<refNFe>{nf.ChaveNotaFiscalReferenciada}</refNFe>");
            stb.Append("</NFref>");
        }

        if (nf.TipoEmissao == Domain.Entities.Fiscal.TipoEmissao.ContigenciaDuasPortas)
        {
            stb.Append($"<dhCont>{nf.DataHoraContingencia:yyyy-MM-dd}" + $"T{nf.DataHoraContingencia:HH:mm:ss}" + (TimeZoneInfo.Local.IsDaylightSavingTime(nf.DataHoraContingencia) == true ? "-02:00" : "-03:00") + "</dhCont>");
            stb.Append($"<xJust>{nf.MotivoContingencia}</xJust>");
        }

        stb.Append("</ide>");

        stb.Append("<emit>");

        if (Configuracao.CpfCnpjCliente.Length == 14)
        {
            stb.Append($"<CNPJ>{Configuracao.CpfCnpjCliente}</CNPJ>");
        }
        else
        {
            stb.Append($"<CPF>{Configuracao.CpfCnpjCliente}</CPF>");
        }
        stb.Append($"<xNome>{Auxiliar.RemoverAcentos(Configuracao.RazaoSocial.Trim())}</xNome>");
        if (!string.IsNullOrWhiteSpace(Configuracao.NomeCliente))
            stb.Append($"<xFant>{Auxiliar.RemoverAcentos(Configuracao.NomeCliente.Trim())}</xFant>");

        stb.Append("<enderEmit>");

        stb.Append($"<xLgr>{Auxiliar.RemoverAcentos(Configuracao.Endereco.Trim())}</xLgr>");
        if (!string.IsNullOrWhiteSpace(Configuracao.Numero))
            stb.Append($"<nro>{Configuracao.Numero}</nro>");
        if (!string.IsNullOrWhiteSpace(Configuracao.Complemento))
            stb.Append($"<xCpl>{Auxiliar.RemoverAcentos(Configuracao.Complemento.Trim())}</xCpl>");
        stb.Append($"<xBairro>{Auxiliar.RemoverAcentos(Configuracao.Bairro.Trim())}</xBairro>");
        stb.Append($"<cMun>{Configuracao.CidadePadrao.CodigoIBGE}</cMun>");
        stb.Append($"<xMun>{Auxiliar.RemoverAcentos(Configuracao.CidadePadrao.NomeCidade.Trim())}</xMun>");
        stb.Append($"<UF>{Configuracao.CidadePadrao.Estado}</UF>");
        stb.Append($"<CEP>{Configuracao.CEP}</CEP>");
        stb.Append($"<cPais>1058</cPais>");
        stb.Append($"<xPais>Brasil</xPais>");
        if (!string.IsNullOrWhiteSpace(Configuracao.Telefone))
            stb.Append($"<fone>{Auxiliar.RemoverPontos(Configuracao.Telefone)}</fone>");

        stb.Append("</enderEmit>");

        // Same IE rule as the issuer block in CriarXml: a blank registration becomes ISENTO, and a
        // filled one is stripped by RemoverPontos and trimmed.
        stb.Append($"<IE>{Auxiliar.RemoverPontos(string.IsNullOrWhiteSpace(Configuracao.InscricaoEstadual) ? "ISENTO" : Configuracao.InscricaoEstadual).Trim()}</IE>");
        if (!string.IsNullOrWhiteSpace(Configuracao.InscricaoMunicipal))
        {
            stb.Append($"<IM>{Configuracao.InscricaoMunicipal.Trim()}</IM>");
            if (!string.IsNullOrWhiteSpace(Configuracao.CNAE))
                stb.Append($"<CNAE>{Configuracao.CNAE}</CNAE>");
        }
        stb.Append($"<CRT>{Configuracao.CRT}</CRT>");

        stb.Append("</emit>");

        #region destinatario
        if (!string.IsNullOrWhiteSpace(nf.Entidade.CpfCnpj))
        {
            stb.Append("<dest>");
            // The homologation override of the recipient's identity is decided by the stored
            // note's Ambiente, not by the current configuration.
            if (nf.Ambiente == Ambiente.Homologacao)
            {
                stb.Append($"<CNPJ>99999999000191</CNPJ>");
                stb.Append($"<xNome>NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL</xNome>");
            }
            else
            {
                if (nf.Entidade.CpfCnpj.Length == 14)
                {
                    stb.Append($"<CNPJ>{nf.Entidade.CpfCnpj}</CNPJ>");
                }
                else if (nf.Entidade.CpfCnpj.Length == 11)
                {
                    stb.Append($"<CPF>{nf.Entidade.CpfCnpj}</CPF>");
                }
                stb.Append($"<xNome>{Auxiliar.RemoverAcentos(nf.Entidade.NomeEntidade.Trim())}</xNome>");
            }
            if (!string.IsNullOrWhiteSpace(nf.Entidade.Endereco.NomeEndereco))
            {
                stb.Append("<enderDest>");

                stb.Append($"<xLgr>{Auxiliar.RemoverAcentos(nf.Entidade.Endereco.NomeEndereco.Trim())}</xLgr>");
                stb.Append($"<nro>{nf.Entidade.Endereco.Numero}</nro>");
                stb.Append($"<xBairro>{Auxiliar.RemoverAcentos(nf.Entidade.Endereco.Bairro.Trim())}</xBairro>");
                stb.Append($"<cMun>{nf.Entidade.Endereco.Cidade.CodigoIBGE}</cMun>");
                stb.Append($"<xMun>{Auxiliar.RemoverAcentos(nf.Entidade.Endereco.Cidade.NomeCidade.Trim())}</xMun>");
                stb.Append($"<UF>{nf.Entidade.Endereco.Cidade.Estado}</UF>");
                stb.Append($"<CEP>{nf.Entidade.Endereco.CEP}</CEP>");
                stb.Append($"<cPais>1058</cPais>");
                stb.Append($"<xPais>Brasil</xPais>");
                if (!string.IsNullOrWhiteSpace(nf.Entidade.Telefone))
                    stb.Append($"<fone>{Auxiliar.RemoverPontos(nf.Entidade.Telefone)}</fone>");
                stb.Append("</enderDest>");
            }

            // Same order of tests as in CriarXml. For example, model 55 with no RGIE and state MG
            // gives 9, while state PR gives 2.
            int indIEDest = nf.Modelo == 65 ? 9
                : !string.IsNullOrWhiteSpace(nf.Entidade.RGIE) ? 1
                : nf.Entidade.Endereco.Cidade.Estado == "AM"
                || nf.Entidade.Endereco.Cidade.Estado == "BA"
                || nf.Entidade.Endereco.Cidade.Estado == "CE"
                || nf.Entidade.Endereco.Cidade.Estado == "GO"
                || nf.Entidade.Endereco.Cidade.Estado == "MG"
                || nf.Entidade.Endereco.Cidade.Estado == "MS"
                || nf.Entidade.Endereco.Cidade.Estado == "MT"
                || nf.Entidade.Endereco.Cidade.Estado == "PE"
                || nf.Entidade.Endereco.Cidade.Estado == "RN"
                || nf.Entidade.Endereco.Cidade.Estado == "PB"
                || nf.Entidade.Endereco.Cidade.Estado == "PA"
                || nf.Entidade.Endereco.Cidade.Estado == "AL"
                || nf.Entidade.Endereco.Cidade.Estado == "PI"
                || nf.Entidade.Endereco.Cidade.Estado == "SP" ? 9 : 2;

            stb.Append($"<indIEDest>{indIEDest}</indIEDest>");

            if (!string.IsNullOrWhiteSpace(nf.Entidade.RGIE))
                stb.Append($"<IE>{Auxiliar.RemoverPontos(nf.Entidade.RGIE)}</IE>"); // destinatario

            if (!string.IsNullOrWhiteSpace(nf.Entidade.InscricaoMunicipal))
                stb.Append($"<IM>{Auxiliar.RemoverPontos(nf.Entidade.InscricaoMunicipal)}</IM>");

            if (!string.IsNullOrWhiteSpace(nf.Entidade.Email))
                stb.Append($"<email>{nf.Entidade.Email}</email>");

            stb.Append("</dest>");
        }
        #endregion
        #endregion

        #region itens

        // For an MG issuer the items are fetched a second time and that second list is sorted by
        // CodigoItem. For other states the DAO's order is used as is.
        var itens = Repository.Fiscal.NotasFiscaisDAO.ListarItensPorNotaFiscal(nf.CodigoNotaFiscal);

        if (Configuracao.CidadePadrao.Estado == "MG") itens = Repository.Fiscal.NotasFiscaisDAO.ListarItensPorNotaFiscal(nf.CodigoNotaFiscal).OrderBy(x => x.CodigoItem).ToList();

        foreach (var item in itens)
        {
            stb.Append($"<det nItem=\"{item.CodigoItem}\">");

            stb.Append("<prod>");

            stb.Append($"<cProd>{item.Mercadoria.CodigoMercadoria}</cProd>");
            string codBarraProduto = item.Mercadoria.CodigoBarra.Length == 8 || item.Mercadoria.CodigoBarra.Length == 12 || item.Mercadoria.CodigoBarra.Length == 13 || item.Mercadoria.CodigoBarra.Length == 14 ? item.Mercadoria.CodigoBarra : "SEM GTIN";
            stb.Append($"<cEAN>{codBarraProduto}</cEAN>");
            if (nf.Ambiente == Ambiente.Homologacao)
            {
                stb.Append($"<xProd>NOTA FISCAL EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL</xProd>");
            }
            else
            {
                stb.Append($"<xProd>{item.NomeMercadoriaAgrupamento.Trim()}</xProd>");
            }
            stb.Append($"<NCM>{item.Mercadoria.NCM}</NCM>");
            if (!string.IsNullOrWhiteSpace(item.Mercadoria.CEST))
                stb.Append($"<CEST>{item.Mercadoria.CEST}</CEST>");
            stb.Append($"<CFOP>{item.CFOP.CodigoCFOP}</CFOP>");
            stb.Append($"<uCom>{item.Mercadoria.Unidade.CodigoUnidade.Trim()}</uCom>");

            stb.Append($"<qCom>{Auxiliar.FormatarValorNF(item.Quantidade, 4)}</qCom>");
            stb.Append($"<vUnCom>{Auxiliar.FormatarValorNF(item.Preco, 4)}</vUnCom>");
            stb.Append($"<vProd>{Auxiliar.FormatarValorNF(item.SubtotalBruto, 2)}</vProd>");

            stb.Append($"<cEANTrib>{codBarraProduto}</cEANTrib>");
            stb.Append($"<uTrib>{item.Mercadoria.Unidade.CodigoUnidade.Trim()}</uTrib>");

            stb.Append($"<qTrib>{Auxiliar.FormatarValorNF(item.Quantidade, 4)}</qTrib>");
            stb.Append($"<vUnTrib>{Auxiliar.FormatarValorNF(item.Preco, 4)}</vUnTrib>");
            if (item.Desconto != 0)
                stb.Append($"<vDesc>{Auxiliar.FormatarValorNF(item.Desconto, 2)}</vDesc>");
            if (item.Outro != 0)
                stb.Append($"<vOutro>{Auxiliar.FormatarValorNF(item.Outro, 2)}</vOutro>");
            stb.Append("<indTot>1</indTot>");
            stb.Append("</prod>");

            int origem = item.Mercadoria.OrigemMercadoria;

            stb.Append("<imposto>");

            stb.Append("<ICMS>");
            string cst = item.Imp.ICMSCST.CodigoCST;

            if (Configuracao.CRT == 1)
            {
                // The leading zero is stripped from the objects returned by the DAO. The change
                // stays on those objects and is not written back through any call in this method.
                if (item.Imp.ICMSCST.CodigoCST.StartsWith("0"))
                    item.Imp.ICMSCST.CodigoCST = item.Imp.ICMSCST.CodigoCST.Remove(0, 1);

                string aux_cst = item.Imp.ICMSCST.CodigoCST.PadRight(3, '0');
                if (aux_cst.Length == 3)
                {
                    if (aux_cst == "103" || aux_cst == "300") cst = "102";
                    else if (aux_cst == "203") cst = "202";
                    else cst = aux_cst;
                }

                stb.Append($"<ICMSSN{cst}>");
                stb.Append($"<orig>{origem}</orig>");
                stb.Append($"<CSOSN>{cst}</CSOSN>");
                if (cst == "101" || cst == "900")
                {
                    if (cst == "900" && item.Imp.ICMSBaseCalculo > 0)
                    {
                        stb.Append($"<modBC>{item.Imp.ICMSModalidade}</modBC>");
                        stb.Append($"<vBC>{Auxiliar.FormatarValorNF(item.Imp.ICMSBaseValor, 2)}</vBC>");
                        stb.Append($"<pICMS>{Auxiliar.FormatarValorNF(item.Imp.ICMSAliquota, 2)}</pICMS>");
                        stb.Append($"<vICMS>{Auxiliar.FormatarValorNF(item.Imp.ICMSValor, 2)}</vICMS>");
                    }
                    stb.Append($"<pCredSN>{Auxiliar.FormatarValorNF(item.Imp.ICMSAliquota, 2)}</pCredSN>");
                    stb.Append($"<vCredICMSSN>{Auxiliar.FormatarValorNF(item.Imp.ICMSValor, 2)}</vCredICMSSN>");
                }
                else if (cst == "500")
                {
                    if (nf.Modelo == 55 && item.Imp.ICMSSTAliquota > 0)
                    {
                        stb.Append($"<vBCSTRet>{Auxiliar.FormatarValorNF(item.Imp.ICMSSTBaseValor, 2)}</vBCSTRet>");
                        stb.Append($"<pST>{Auxiliar.FormatarValorNF(item.Imp.ICMSSTAliquota, 2)}</pST>");
                        stb.Append($"<vICMSSTRet>{Auxiliar.FormatarValorNF(item.Imp.ICMSSTValor, 2)}</vICMSSTRet>");
                        stb.Append("<vBCFCPSTRet>0</vBCFCPSTRet>");
                        stb.Append("<pFCPSTRet>0</pFCPSTRet>");
                        stb.Append("<vFCPSTRet>0</vFCPSTRet>");
                    }
                }
                stb.Append($"</ICMSSN{cst}>");
            }
            else
            {
                if (item.Imp.ICMSCST.CodigoCST.Length == 2)
                {
                    if (item.Imp.ICMSCST.CodigoCST == "41" || item.Imp.ICMSCST.CodigoCST == "50")
                    {
                        cst = "40";
                    }
                    else
                    {
                        cst = item.Imp.ICMSCST.CodigoCST;
                    }
                }
                stb.Append($"<ICMS{cst}>");
                stb.Append($"<orig>{origem}</orig>");
                stb.Append($"<CST>{cst}</CST>");

                if (!(cst == "60" || cst == "40"))
                {
                    stb.Append($"<modBC>{item.Imp.ICMSModalidade}</modBC>");

                    if (cst == "20" || cst == "70" || cst == "51")
                    {
                        stb.Append($"<pRedBC>{Auxiliar.FormatarValorNF(100 - item.Imp.ICMSBaseCalculo, 2)}</pRedBC>");
                    }

                    if (cst == "51")
                    {
                        stb.Append($"<vBC>{Auxiliar.FormatarValorNF(item.Imp.ICMSBaseValor, 2)}</vBC>");

                        stb.Append($"<pICMS>{Auxiliar.FormatarValorNF(item.Imp.ICMSAliquota, 2)}</pICMS>");

                        if (item.Imp.ICMSValorOperacao != 0)
                            stb.Append($"<vICMSOp>{Auxiliar.FormatarValorNF(item.Imp.ICMSValorOperacao, 2)}</vICMSOp>");

                        if (item.Imp.ICMSAliquotaDiferimento != 0)
                            stb.Append($"<pDif>{Auxiliar.FormatarValorNF(item.Imp.ICMSAliquotaDiferimento, 2)}</pDif>");

                        if (item.Imp.ICMSValorDiferimento != 0)
                            stb.Append($"<vICMSDif>{Auxiliar.FormatarValorNF(item.Imp.ICMSValorDiferimento, 2)}</vICMSDif>");

                        if (item.Imp.ICMSValor != 0)
                            stb.Append($"<vICMS>{Auxiliar.FormatarValorNF(item.Imp.ICMSValor, 2)}</vICMS>");
                    }

                    if (cst != "51")
                    {
                        stb.Append($"<vBC>{Auxiliar.FormatarValorNF(item.Imp.ICMSBaseValor, 2)}</vBC>");
                        stb.Append($"<pICMS>{Auxiliar.FormatarValorNF(item.Imp.ICMSAliquota, 2)}</pICMS>");
                        stb.Append($"<vICMS>{Auxiliar.FormatarValorNF(item.Imp.ICMSValor, 2)}</vICMS>");
                    }
                    else
                    {
                        if (item.Imp.ICMSBaseValor != 0)
                        {
                            stb.Append($"<vBC>{Auxiliar.FormatarValorNF(item.Imp.ICMSBaseValor, 2)}</vBC>");
                            stb.Append($"<pICMS>{Auxiliar.FormatarValorNF(item.Imp.ICMSAliquota, 2)}</pICMS>");

                            stb.Append($"<vICMSOp>{Auxiliar.FormatarValorNF(item.Imp.ICMSValorOperacao, 2)}</vICMSOp>");
                            stb.Append($"<pDif>{Auxiliar.FormatarValorNF(item.Imp.ICMSAliquotaDiferimento, 2)}</pDif>");
                            stb.Append($"<vICMSDif>{Auxiliar.FormatarValorNF(item.Imp.ICMSValorDiferimento, 2)}</vICMSDif>");
                        }
                        if (item.Imp.ICMSValor != 0)
                            stb.Append($"<vICMS>{Auxiliar.FormatarValorNF(item.Imp.ICMSValor, 2)}</vICMS>");
                    }

                    if (cst == "10" || cst == "70")
                    {
                        stb.Append($"<modBCST>{item.Imp.ICMSSTModalidade}</modBCST>");
                        if (item.Imp.ICMSSTModalidade == 4)
                            stb.Append($"<pMVAST>{Auxiliar.FormatarValorNF(item.Imp.ICMSSTMVA, 2)}</pMVAST>");
                        if (cst == "70")
                        {
                            if (item.Imp.ICMSSTBaseCalculo != 0)
                                stb.Append($"<pRedBCST>{Auxiliar.FormatarValorNF(item.Imp.ICMSSTBaseCalculoReducao, 2)}</pRedBCST>");
                        }
                        stb.Append($"<vBCST>{Auxiliar.FormatarValorNF(item.Imp.ICMSSTBaseValor, 2)}</vBCST>");
                        stb.Append($"<pICMSST>{Auxiliar.FormatarValorNF(item.Imp.ICMSSTAliquota, 2)}</pICMSST>");
                        stb.Append($"<vICMSST>{Auxiliar.FormatarValorNF(item.Imp.ICMSSTValor, 2)}</vICMSST>");
                    }
                }
                stb.Append("</ICMS" + cst + ">");
            }


            stb.Append("</ICMS>");

            // Same IPI conditions as in CriarXml: the CFOP code must not be 3, the IPI value must
            // be non-zero, and the last two CST characters must be 00, 49, 50 or 99.
            if (item.CFOP.CodigoCFOP != 3 && item.Imp.IPIValor != 0)
            {
                string cstipi = item.Imp.IPICST.CodigoCST.Substring(item.Imp.IPICST.CodigoCST.Length - 2, 2);
                if (cstipi == "00" || cstipi == "49" || cstipi == "50" || cstipi == "99")
                {
                    stb.Append("<IPI>");
                    stb.Append("<cEnq>999</cEnq>");
                    stb.Append("<IPITrib>");
                    stb.Append($"<CST>{cstipi}</CST>");
                    stb.Append($"<vBC>{Auxiliar.FormatarValorNF(item.Imp.IPIBaseValor, 2)}</vBC>");
                    stb.Append($"<pIPI>{Auxiliar.FormatarValorNF(item.Imp.IPIAliquota, 2)}</pIPI>");
                    stb.Append($"<vIPI>{Auxiliar.FormatarValorNF(item.Imp.IPIValor, 2)}</vIPI>");
                    stb.Append("</IPITrib>");
                    stb.Append("</IPI>");
                }
            }

            stb.Append("<PIS>");

            string cstPIS = "";
            
            // Unlike CriarXml, a blank PIS CST is guarded: cstPIS stays empty, the empty string
            // goes through the same IsInt classification, and it is written as an empty CST
            // element.
            if(!string.IsNullOrWhiteSpace(item.Imp.PISCST.CodigoCST))
                cstPIS = item.Imp.PISCST.CodigoCST.Substring(item.Imp.PISCST.CodigoCST.Length - 2, 2);

            if (cstPIS == "03")
            {
                stb.Append(string.Format("<{0}>", "PISQtde"));
            }
            else if (Auxiliar.IsInt(cstPIS) >= 49)
            {
                stb.Append(string.Format("<{0}>", "PISOutr"));
            }
            else if (Auxiliar.IsInt(cstPIS) >= 4 && Auxiliar.IsInt(cstPIS) <= 9)
            {
                stb.Append(string.Format("<{0}>", "PISNT"));
            }
            else
            {
                stb.Append(string.Format("<{0}>", "PISAliq"));
            }

            stb.Append($"<CST>{cstPIS}</CST>");

            if (cstPIS == "03")
            {
                if (item.Imp.PISBaseValor != 0)
                    stb.Append($"<qBCProd>{Auxiliar.FormatarValorNF(item.Imp.PISBaseValor, 2)}</qBCProd>");
                if (item.Imp.PISAliquota != 0)
                    stb.Append($"<vAliqProd>{Auxiliar.FormatarValorNF(item.Imp.PISAliquota, 2)}</vAliqProd>");
                if (item.Imp.PISBaseValor != 0 || item.Imp.PISAliquota != 0)
                    stb.Append($"<vPIS>{Auxiliar.FormatarValorNF(item.Imp.PISValor, 2)}</vPIS>");
            }
            else if (Auxiliar.IsInt(cstPIS) < 4 || Auxiliar.IsInt(cstPIS) > 9)
            {
                stb.Append($"<vBC>{Auxiliar.FormatarValorNF(item.Imp.PISBaseValor, 2)}</vBC>");
                stb.Append($"<pPIS>{Auxiliar.FormatarValorNF(item.Imp.PISAliquota, 2)}</pPIS>");
                stb.Append($"<vPIS>{Auxiliar.FormatarValorNF(item.Imp.PISValor, 2)}</vPIS>");
            }

            if (cstPIS == "03")
            {
                stb.Append($"</PISQtde>");
            }
            else if (Auxiliar.IsInt(cstPIS) >= 49)
            {
                stb.Append($"</PISOutr>");
            }
            else if (Auxiliar.IsInt(cstPIS) >= 4 && Auxiliar.IsInt(cstPIS) <= 9)
            {
                stb.Append($"</PISNT>");
            }
            else
            {
                stb.Append($"</PISAliq>");
            }

            stb.Append("</PIS>");

            stb.Append("<COFINS>");

            string cstCOFINS = "";

            // The same guard applies to COFINS. A blank code leaves cstCOFINS empty instead of
            // making Substring throw.
            if (!string.IsNullOrWhiteSpace(item.Imp.COFINSCST.CodigoCST))
            
                cstCOFINS = item.Imp.COFINSCST.CodigoCST.Substring(item.Imp.COFINSCST.CodigoCST.Length - 2, 2);


            if (cstCOFINS == "03")
            {
                stb.Append(string.Format("<{0}>", "COFINSQtde"));
            }
            else if (Auxiliar.IsInt(cstCOFINS) >= 49)
            {
                stb.Append(string.Format("<{0}>", "COFINSOutr"));
            }
            else if (Auxiliar.IsInt(cstCOFINS) >= 4 && Auxiliar.IsInt(cstCOFINS) <= 9)
            {
                stb.Append(string.Format("<{0}>", "COFINSNT"));
            }
            else
            {
                stb.Append(string.Format("<{0}>", "COFINSAliq"));
            }

            stb.Append($"<CST>{cstCOFINS}</CST>");

            if (cstCOFINS == "03")
            {
                if (item.Imp.COFINSBaseValor != 0)
                    stb.Append($"<qBCProd>{Auxiliar.FormatarValorNF(item.Imp.COFINSBaseValor, 2)}</qBCProd>");
                if (item.Imp.COFINSAliquota != 0)
                    stb.Append($"<vAliqProd>{Auxiliar.FormatarValorNF(item.Imp.COFINSAliquota, 2)}</vAliqProd>");
                if (item.Imp.COFINSValor != 0 || item.Imp.COFINSAliquota != 0)
                    stb.Append($"<vCOFINS>{Auxiliar.FormatarValorNF(item.Imp.COFINSValor, 2)}</vCOFINS>");
            }
            else if (Auxiliar.IsInt(cstCOFINS) < 4 || Auxiliar.IsInt(cstCOFINS) > 9)
            {
                stb.Append($"<vBC>{Auxiliar.FormatarValorNF(item.Imp.COFINSBaseValor, 2)}</vBC>");
                stb.Append($"<pCOFINS>{Auxiliar.FormatarValorNF(item.Imp.COFINSAliquota, 2)}</pCOFINS>");
                stb.Append($"<vCOFINS>{Auxiliar.FormatarValorNF(item.Imp.COFINSValor, 2)}</vCOFINS>");
            }

            if (cstCOFINS == "03")
            {
                stb.Append($"</COFINSQtde>");
            }
            else if (Auxiliar.IsInt(cstCOFINS) >= 49)
            {
                stb.Append($"</COFINSOutr>");
            }
            else if (Auxiliar.IsInt(cstCOFINS) >= 4 && Auxiliar.IsInt(cstCOFINS) <= 9)
            {
                stb.Append($"</COFINSNT>");
            }
            else
            {
                stb.Append($"</COFINSAliq>");
            }

            stb.Append("</COFINS>");

            stb.Append("</imposto>");

            int idOperacao = nf.Operacao.CodigoOperacao;

            //IMPOSTO DEVOLUCAO     
            if (Repository.Fiscal.OperacoesDAO.Recuperar(idOperacao.ToString()).FinalidadeNF == Domain.Entities.Fiscal.Operacao.Finalidade.Devolucao)
            {
                // The stored operation is looked up for every item, exactly as in CriarXml. A
                // Devolucao purpose adds the returned-IPI block to each det.
                stb.Append("<impostoDevol>");
                stb.Append($"<pDevol>{Auxiliar.FormatarValorNF(item.Imp.IPIDevolucaoPercentual, 2)}</pDevol>");
                stb.Append("<IPI>");
                stb.Append($"<vIPIDevol>{Auxiliar.FormatarValorNF(item.Imp.IPIDevolucaoValor, 2)}</vIPIDevol>");
                stb.Append("</IPI>");
                stb.Append("</impostoDevol>");
            }

            stb.Append("</det>");
        }

        // Only a BA issuer, compared without regard to case, gets an autXML group with a fixed
        // CNPJ. It is placed after the last det and before total. The literal starts with a space,
        // which ends up between the autXML and CNPJ tags.
        if (Configuracao.CidadePadrao.Estado.Equals("ba", StringComparison.InvariantCultureIgnoreCase))
        {
            stb.Append($"<autXML>");
            stb.Append($" <CNPJ>13937073000156</CNPJ>");
            stb.Append($"</autXML>");
        }
        #endregion

        #region totalizadores

        stb.Append("<total>");
        stb.Append("<ICMSTot>");
        // Totals again come from the stored note fields, with the same fixed zeros and the same
        // rule that writes the ST base and value only when the ST value is non-zero.
        stb.Append($"<vBC>{Auxiliar.FormatarValorNF(nf.ValorICMSBaseCalculo, 2)}</vBC>");
        stb.Append($"<vICMS>{Auxiliar.FormatarValorNF(nf.ValorICMS, 2)}</vICMS>");
        stb.Append("<vICMSDeson>0</vICMSDeson>");
        stb.Append("<vFCP>0</vFCP>");

        if (nf.ValorICMSSubstituicao != 0)
        {
            stb.Append($"<vBCST>{Auxiliar.FormatarValorNF(nf.ValorICMSSubstituicaoBaseCalculo, 2)}</vBCST>");
            stb.Append($"<vST>{Auxiliar.FormatarValorNF(nf.ValorICMSSubstituicao, 2)}</vST>");
        }
        else
        {
            stb.Append("<vBCST>0</vBCST>");
            stb.Append("<vST>0</vST>");
        }

        stb.Append("<vFCPST>0</vFCPST>");
        stb.Append("<vFCPSTRet>0</vFCPSTRet>");
        stb.Append($"<vProd>{Auxiliar.FormatarValorNF(nf.ValorMercadorias, 2)}</vProd>");
        stb.Append($"<vFrete>{Auxiliar.FormatarValorNF(nf.ValorFrete, 2)}</vFrete>");
        stb.Append($"<vSeg>{Auxiliar.FormatarValorNF(nf.ValorSeguro, 2)}</vSeg>");
        stb.Append($"<vDesc>{Auxiliar.FormatarValorNF(nf.ValorDesconto, 2)}</vDesc>");
        stb.Append("<vII>0</vII>");
        stb.Append($"<vIPI>{Auxiliar.FormatarValorNF(nf.ValorIPI, 2)}</vIPI>");
        stb.Append($"<vIPIDevol>{Auxiliar.FormatarValorNF(nf.ValorIPIDevolucao, 2)}</vIPIDevol>");
        stb.Append($"<vPIS>{Auxiliar.FormatarValorNF(nf.ValorPIS, 2)}</vPIS>");
        stb.Append($"<vCOFINS>{Auxiliar.FormatarValorNF(nf.ValorCOFINS, 2)}</vCOFINS>");
        stb.Append($"<vOutro>{Auxiliar.FormatarValorNF(nf.ValorOutros, 2)}</vOutro>");
        stb.Append($"<vNF>{Auxiliar.FormatarValorNF(nf.ValorTotal, 2)}</vNF>");
        stb.Append("</ICMSTot>");
        stb.Append("</total>");

        #endregion

        stb.Append("<transp>");

        stb.Append($"<modFrete>{nf.ModalidadeFrete}</modFrete>");

        // The carrier group appears under the same condition as in CriarXml: a mode other than 9
        // and a non-zero carrier code.
        if (nf.ModalidadeFrete != 9 && nf.EntidadeTransportador.CodigoEntidade != 0)
        {
            stb.Append("<transporta>");
            if (nf.EntidadeTransportador.CpfCnpj.Length == 14)
            {
                stb.Append($"<CNPJ>{nf.EntidadeTransportador.CpfCnpj}</CNPJ>");
            }
            else
            {
                stb.Append($"<CPF>{nf.EntidadeTransportador.CpfCnpj}</CPF>");
            }

            stb.Append($"<xNome>{nf.EntidadeTransportador.NomeEntidade.Trim()}</xNome>");
            if (!string.IsNullOrWhiteSpace(nf.EntidadeTransportador.RGIE))
                stb.Append($"<IE>{nf.EntidadeTransportador.RGIE.Trim()}</IE>");
            if (!string.IsNullOrWhiteSpace(nf.EntidadeTransportador.Endereco.NomeEndereco))
                stb.Append($"<xEnder>{nf.EntidadeTransportador.Endereco.NomeEndereco.Trim()}</xEnder>");
            if (!string.IsNullOrWhiteSpace(nf.EntidadeTransportador.Endereco.Cidade.NomeCidade))
                stb.Append($"<xMun>{nf.EntidadeTransportador.Endereco.Cidade.NomeCidade.Trim()}</xMun>");
            if (!string.IsNullOrWhiteSpace(nf.EntidadeTransportador.Endereco.Cidade.Estado))
                stb.Append($"<UF>{nf.EntidadeTransportador.Endereco.Cidade.Estado}</UF>");
            stb.Append("</transporta>");
        }

        stb.Append("<vol>");
        if (nf.QuantidadeVolume != 0)
        {
            stb.Append($"<qVol>{Auxiliar.FormatarValorNF(nf.QuantidadeVolume, 3)}</qVol>");
        }
        if (!string.IsNullOrWhiteSpace(nf.Especie))
            stb.Append($"<esp>{nf.Especie.Trim()}</esp>");
        if (!string.IsNullOrWhiteSpace(nf.Marca))
            stb.Append($"<marca>{nf.Marca.Trim()}</marca>");

        stb.Append($"<pesoL>{Auxiliar.FormatarValorNF(nf.PesoLiquido, 3)}</pesoL>");
        stb.Append($"<pesoB>{Auxiliar.FormatarValorNF(nf.PesoBruto, 3)}</pesoB>");
        stb.Append("</vol>");

        stb.Append("</transp>");

        stb.Append("<pag>");
        // Payments are read through the DAO for this note. Padding and the card block follow the
        // same rules as in CriarXml, including the comparison against the unpadded type.
        foreach (var pagamento in Repository.Fiscal.NotasFiscaisDAO.ListarPagamentosPorNotaFiscal(nf.CodigoNotaFiscal))
        {
            stb.Append("<detPag>");
            stb.Append($"<tPag>{pagamento.FormaPagamento.TipoFormaPagamentoNF.PadLeft(2, '0')}</tPag>");
            stb.Append($"<vPag>{Auxiliar.FormatarValorNF(pagamento.Valor, 2)}</vPag>");
            if (Configuracao.useNT2015_2)
            {
                if (pagamento.FormaPagamento.TipoFormaPagamentoNF == "03" || pagamento.FormaPagamento.TipoFormaPagamentoNF == "04")
                {
                    stb.Append("<card>");
                    stb.Append("<tpIntegra>2</tpIntegra>");
                    stb.Append($"<CNPJ>{pagamento.CnpjCredenciadora}</CNPJ>");
                    stb.Append($"<tBand>{pagamento.BandeiraNF}</tBand>");
                    stb.Append("</card>");
                }
            }
            stb.Append("</detPag>");
        }
        stb.Append("</pag>");

        string informacoes = nf.InformacoesComplementares;

        if (!string.IsNullOrWhiteSpace(informacoes))
        {
            stb.Append("<infAdic>");
            stb.Append($"<infCpl>{Auxiliar.RemoverAcentos(informacoes.Replace("\"", "").Trim())}</infCpl>");
            stb.Append("</infAdic>");
        }

        // No infRespTec block is appended here, so a rebuilt XML ends right after infAdic, or
        // after pag when there is no complementary text.
        stb.Append("</infNFe>");
        stb.Append("</NFe>");

        // The same ampersand-only escaping is applied to the finished text. nf.Chave is left as it
        // was.
        nf.XML = stb.ToString().Replace("&", "&amp;");
    }
}
