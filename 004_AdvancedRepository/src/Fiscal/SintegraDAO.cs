/*
 * Builds the record lists of a Sintegra fiscal export from the database: types 50, 51, 53, 54, 61,
 * 61R, 74 and 75, each held as objects whose fields are mostly strings. Callers first set the
 * static period strings, and for type 74 the inventory date. Each document query reads the period
 * through IsDate and compares the DataHoraParaDataSQL form of a document timestamp with >= start
 * and <= end. Most methods run one query for issued notes (NotasFiscais), then one for received
 * entries (Entradas) or for a second document group, and append both results to one list. Types
 * 54, 61R and 74 also push product codes into the shared ListaMercadorias, which type 75 reads, so
 * type 75 has to be built last.
 */
using Advanced.Domain.Entities.Estoque;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Domain.Entities.Fiscal.Sintegra;
using static Advanced.Domain.Entities.Parametros;
using Advanced.Functions;
using Advanced.Repository.Estoque;
using Advanced.Repository.Financeiro;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Advanced.Repository.Fiscal
{
    /// <summary>
    /// Holds no instance state, so every setting lives in the static properties below and is shared
    /// by every caller in the process. Each Recuperar method builds its SQL text, runs it through
    /// Connection.ExecutarComando as a DataTable, and copies each row field by field into a record
    /// object, turning numbers into formatted strings along the way.
    /// </summary>
    public class SintegraDAO
    {
        #region "Propriedades"
        /// <summary>
        /// Start of the export period, as text. Each document query parses it with IsDate and uses
        /// it as an inclusive lower bound, and type 75 copies the raw text into DataInicial, so it
        /// has to be set before any Recuperar method that filters by period.
        /// </summary>
        public static string PeriodoInicial { get; set; } = string.Empty;

        /// <summary>
        /// End of the export period, as text. It is the inclusive upper bound of every period
        /// filter, and type 75 copies it unchanged into DataFinal.
        /// </summary>
        public static string PeriodoFinal { get; set; } = string.Empty;

        /// <summary>
        /// Cut-off date for the type 74 inventory, parsed once with IsDate at the start of
        /// RecuperarRegistroTipo74. Entries and exits on or before it are all counted, with no
        /// lower bound, so the period properties do not affect the stock balance.
        /// </summary>
        public static string DataInventario { get; set; } = string.Empty;

        /// <summary>
        /// Product codes gathered while building types 54, 61R and 74. These methods append a code
        /// only if it is absent. RecuperarRegistroTipo75 turns the list into an IN clause, so a
        /// product appears in type 75 only if one of those methods ran first. The class never
        /// removes entries, so codes stay until a caller replaces or clears the list.
        /// </summary>
        public static List<int> ListaMercadorias { get; set; } = new List<int>();
        #endregion
        #region "Métodos"
        /// <summary>
        /// Returns one record per document, CFOP and ICMS rate: issued notes first, flagged
        /// Emitente P, then received entries, flagged T. Both queries run in one try block, so a
        /// failure in the first query skips the second.
        /// </summary>
        public static List<Tipo50> RecuperarRegistroTipo50()
        {
            List<Tipo50> model = new List<Tipo50>();

            // Takes issued notes of models 1, 6, 21, 22 and 55 with Status 100 inside the period.
            // Item values are summed per note, CFOP and rate, so a note whose items carry two
            // CFOPs gives two rows. The header totals listed in GROUP BY have one value per note,
            // so they do not split a single note's rows any further.
            string consultaSaida = $@"SELECT Entidades.NomeEntidade, Entidades.CpfCnpj, Entidades.RGIE, Cidades.Estado, NotasFiscais.DataHoraEmissao, NotasFiscais.Modelo, 
                            NotasFiscais.Serie, NotasFiscais.Numero, NotasFiscaisItens.RegistroCFOP, SUM(NotasFiscaisItens.SubTotal) ValorMercadorias, 
                            SUM(NotasFiscaisItens.ICMSBaseValor) ValorICMSBaseCalculo, SUM(NotasFiscaisItens.ICMSValor) ValorICMS, NotasFiscaisItens.ICMSAliquota 
                            FROM
                            NotasFiscais
                            LEFT JOIN Entidades ON Entidades.CodigoEntidade = NotasFiscais.RegistroEntidade
                            LEFT JOIN Enderecos ON Enderecos.CodigoEndereco = Entidades.RegistroEndereco
                            LEFT JOIN Cidades ON Cidades.CodigoCidade = Enderecos.RegistroCidade
                            LEFT JOIN Operacoes ON Operacoes.CodigoOperacao = NotasFiscais.RegistroOperacao
                            LEFT JOIN NotasFiscaisItens ON NotasFiscaisItens.RegistroNotaFiscal = NotasFiscais.CodigoNotaFiscal
                            WHERE {Connection.DataHoraParaDataSQL("NotasFiscais.DataHoraEmissao")} >= {Connection.Adt(SintegraDAO.PeriodoInicial.IsDate())} AND {Connection.DataHoraParaDataSQL("NotasFiscais.DataHoraEmissao")} <= {Connection.Adt(SintegraDAO.PeriodoFinal.IsDate())} 
                            AND (NotasFiscais.Modelo = 1 OR NotasFiscais.Modelo = 6 OR NotasFiscais.Modelo = 21 OR 
                            NotasFiscais.Modelo = 22 OR NotasFiscais.Modelo = 55) AND NotasFiscais.Status = 100
                            GROUP BY 
                            Entidades.NomeEntidade, Entidades.CpfCnpj, Entidades.RGIE, Cidades.Estado, NotasFiscais.DataHoraEmissao, NotasFiscais.Modelo, 
                            NotasFiscais.Serie, NotasFiscais.Numero, NotasFiscais.ValorMercadorias, 
                            NotasFiscais.ValorICMSBaseCalculo, NotasFiscais.ValorICMS, NotasFiscaisItens.RegistroCFOP, NotasFiscaisItens.ICMSAliquota";

            // Takes received entries of the same models, skipping those with an empty Numero or
            // with a deletion timestamp. The goods value is rebuilt per item as quantity times
            // price, plus surcharge, minus discount, plus ICMS ST and IPI, then summed per entry,
            // CFOP and rate. For example 2 × 10.00 + 1.00 − 3.00 + 0.50 + 1.50 gives 20.00.
            string consultaEntrada = $@"SELECT 
                                        Entidades.NomeEntidade
                                        , Entidades.CpfCnpj
                                        , Entidades.RGIE
                                        , Cidades.Estado
                                        , Entradas.DataHoraEntrada
                                        , Entradas.Modelo
                                        , Entradas.Serie
                                        , Entradas.Numero
                                        , EntradasItens.RegistroCFOP
                                        , SUM(EntradasItens.Quantidade * EntradasItens.Preco + EntradasItens.Acrescimo - EntradasItens.Desconto + EntradasItens.ICMSSTValor + EntradasItens.IPIValor) AS ValorMercadorias
                                        , SUM(EntradasItens.ICMSBaseValor) AS ValorICMSBaseCalculo
                                        , SUM(EntradasItens.ICMSValor) AS ValorICMS
                                        , EntradasItens.ICMSAliquota 
                            FROM Entradas
                            LEFT JOIN Entidades ON Entidades.CodigoEntidade = Entradas.RegistroEntidade
                            LEFT JOIN Enderecos ON Enderecos.CodigoEndereco = Entidades.RegistroEndereco
                            LEFT JOIN Cidades ON Cidades.CodigoCidade = Enderecos.RegistroCidade
                            LEFT JOIN Operacoes ON Operacoes.CodigoOperacao = Entradas.RegistroOperacao
                            LEFT JOIN EntradasItens ON EntradasItens.RegistroEntrada = Entradas.CodigoEntrada
                            WHERE {Connection.DataHoraParaDataSQL("Entradas.DataHoraEntrada")} >= {Connection.Adt(SintegraDAO.PeriodoInicial.IsDate())} AND {Connection.DataHoraParaDataSQL("Entradas.DataHoraEntrada")} <= {Connection.Adt(SintegraDAO.PeriodoFinal.IsDate())} 
                            AND (Entradas.Modelo = 1 OR Entradas.Modelo = 6 OR Entradas.Modelo = 21 OR 
                            Entradas.Modelo = 22 OR Entradas.Modelo = 55) AND Entradas.Numero != '' 
                            AND Entradas.DataHoraExclusao is null
                            GROUP BY 
                            Entidades.CpfCnpj, Entidades.RGIE, Entidades.NomeEntidade, Cidades.Estado, Entradas.DataHoraEntrada, Entradas.Modelo, 
                            Entradas.Serie, Entradas.Numero, Entradas.ValorMercadorias, 
                            EntradasItens.RegistroCFOP, EntradasItens.ICMSAliquota ";

            try
            {
                // The result is cast straight to DataTable, so the ExecuteDataTable mode must be
                // passed for the cast to hold. The same pattern, with false as the third argument,
                // is used for every query in the class.
                DataTable consultaSaidaResult = (DataTable)Connection.ExecutarComando(consultaSaida, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow linhaSaida in consultaSaidaResult.Rows)
                {
                    // An empty state registration (RGIE) becomes the literal ISENTO. Amounts go
                    // through IsDecimal and the N2 format, which follows the current culture:
                    // 1234.5 prints as 1,234.50 under en-US and as 1.234,50 under pt-BR. The
                    // record therefore holds these strings, not numbers.
                    var saida = new Tipo50()
                    {
                        NomeEntidade = linhaSaida["NomeEntidade"].ToString(),
                        CNPJ = linhaSaida["CpfCnpj"].ToString(),
                        IE = linhaSaida["RGIE"].ToString().Equals(string.Empty) ? "ISENTO" : linhaSaida["RGIE"].ToString(),
                        UF = linhaSaida["Estado"].ToString(),
                        DataEmissao = linhaSaida["DataHoraEmissao"].ToString(),
                        Modelo = linhaSaida["Modelo"].ToString(),
                        Serie = linhaSaida["Serie"].ToString(),
                        Numero = linhaSaida["Numero"].ToString(),
                        CFOP = linhaSaida["RegistroCFOP"].ToString(),
                        ValorTotal = $"{linhaSaida["ValorMercadorias"].ToString().IsDecimal():N2}",
                        BaseCalculoICMS = $"{linhaSaida["ValorICMSBaseCalculo"].ToString().IsDecimal():N2}",
                        ValorICMS = $"{linhaSaida["ValorICMS"].ToString().IsDecimal():N2}",
                        Aliquota = $"{linhaSaida["ICMSAliquota"].ToString().IsDecimal():N2}",
                        Emitente = "P",
                        Situacao = "N"
                    };
                    model.Add(saida);
                }

                // Runs only after every issued-note row has been added, so in the returned list
                // issued records come before received ones.
                DataTable consultaEntradaResult = (DataTable)Connection.ExecutarComando(consultaEntrada, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow linhaEntrada in consultaEntradaResult.Rows)
                {
                    // Mapped like the issued branch, except that the date comes from
                    // DataHoraEntrada and Emitente is T. DataEmissao holds whatever ToString gives
                    // for the stored value.
                    var entrada = new Tipo50()
                    {
                        NomeEntidade = linhaEntrada["NomeEntidade"].ToString(),
                        CNPJ = linhaEntrada["CpfCnpj"].ToString(),
                        IE = linhaEntrada["RGIE"].ToString().Equals(string.Empty) ? "ISENTO" : linhaEntrada["RGIE"].ToString(),
                        UF = linhaEntrada["Estado"].ToString(),
                        DataEmissao = linhaEntrada["DataHoraEntrada"].ToString(),
                        Modelo = linhaEntrada["Modelo"].ToString(),
                        Serie = linhaEntrada["Serie"].ToString(),
                        Numero = linhaEntrada["Numero"].ToString(),
                        CFOP = linhaEntrada["RegistroCFOP"].ToString(),
                        ValorTotal = $"{linhaEntrada["ValorMercadorias"].ToString().IsDecimal():N2}",
                        BaseCalculoICMS = $"{linhaEntrada["ValorICMSBaseCalculo"].ToString().IsDecimal():N2}",
                        ValorICMS = $"{linhaEntrada["ValorICMS"].ToString().IsDecimal():N2}",
                        Aliquota = $"{linhaEntrada["ICMSAliquota"].ToString().IsDecimal():N2}",
                        Emitente = "T",
                        Situacao = "N"
                    };
                    model.Add(entrada);
                }
            }
            catch (Exception ex)
            {
                // The exception goes to RecuperarErro with true. If that call returns, the method
                // still returns the records added before the failure, so the list can be partial.
                ex.RecuperarErro(true);
            }
            // An empty list, not null, when no row matches.
            return model;
        }
        /// <summary>
        /// Returns one record per document whose IPI is above zero. The values come from header
        /// totals rather than from items, so no grouping is needed. CFOP comes from the operation
        /// linked to the document; the LEFT JOIN leaves it empty when no operation is linked,
        /// because DBNull turns into an empty string.
        /// </summary>
        public static List<Tipo51> RecuperarRegistroTipo51()
        {
            List<Tipo51> model = new List<Tipo51>();

            // Takes issued notes of models 1, 6, 21, 22 and 55 with Status 100, inside the period
            // and with ValorIpi > 0, giving one row per note.
            string consultaSaida = $@"SELECT Entidades.NomeEntidade, Entidades.CpfCnpj, Entidades.RGIE, Cidades.Estado, NotasFiscais.DataHoraEmissao,  
                            NotasFiscais.Serie, NotasFiscais.Numero, Operacoes.RegistroCFOP,
                            NotasFiscais.ValorIPI, NotasFiscais.ValorTotal
                            FROM
                            NotasFiscais
                            LEFT JOIN Entidades ON Entidades.CodigoEntidade = NotasFiscais.RegistroEntidade
                            LEFT JOIN Enderecos ON Enderecos.CodigoEndereco = Entidades.RegistroEndereco
                            LEFT JOIN Cidades ON Cidades.CodigoCidade = Enderecos.RegistroCidade
                            LEFT JOIN Operacoes ON Operacoes.CodigoOperacao = NotasFiscais.RegistroOperacao
                            WHERE {Connection.DataHoraParaDataSQL("NotasFiscais.DataHoraEmissao")} >= {Connection.Adt(SintegraDAO.PeriodoInicial.IsDate())} AND {Connection.DataHoraParaDataSQL("NotasFiscais.DataHoraEmissao")} <= {Connection.Adt(SintegraDAO.PeriodoFinal.IsDate())} 
                            AND (NotasFiscais.Modelo = 1 OR NotasFiscais.Modelo = 6 OR NotasFiscais.Modelo = 21 OR 
                            NotasFiscais.Modelo = 22 OR NotasFiscais.Modelo = 55) AND NotasFiscais.Status = 100 AND NotasFiscais.ValorIpi > 0";

            // Received entries are filtered as in type 50 (non-empty Numero, not deleted) and must
            // also have ValorIPI > 0.
            string consultaEntrada = $@"SELECT Entidades.NomeEntidade, Entidades.CpfCnpj, Entidades.RGIE, Cidades.Estado, Entradas.DataHoraEntrada,
                            Entradas.Serie, Entradas.Numero, Operacoes.RegistroCFOP, 
                            Entradas.ValorIPI, Entradas.ValorTotal 
                            FROM
                            Entradas
                            LEFT JOIN Entidades ON Entidades.CodigoEntidade = Entradas.RegistroEntidade
                            LEFT JOIN Enderecos ON Enderecos.CodigoEndereco = Entidades.RegistroEndereco
                            LEFT JOIN Cidades ON Cidades.CodigoCidade = Enderecos.RegistroCidade
                            LEFT JOIN Operacoes ON Operacoes.CodigoOperacao = Entradas.RegistroOperacao
                            WHERE {Connection.DataHoraParaDataSQL("Entradas.DataHoraEntrada")} >= {Connection.Adt(SintegraDAO.PeriodoInicial.IsDate())} AND {Connection.DataHoraParaDataSQL("Entradas.DataHoraEntrada")} <= {Connection.Adt(SintegraDAO.PeriodoFinal.IsDate())}
                            AND (Entradas.Modelo = 1 OR Entradas.Modelo = 6 OR Entradas.Modelo = 21 OR 
                            Entradas.Modelo = 22 OR Entradas.Modelo = 55) AND Entradas.Numero != '' AND Entradas.ValorIPI > 0
                            AND Entradas.DataHoraExclusao is null";

            try
            {
                DataTable consultaSaidaResult = (DataTable)Connection.ExecutarComando(consultaSaida, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow linhaSaida in consultaSaidaResult.Rows)
                {
                    // IsentaIPI and OutrasIPI are always empty strings here, and
                    // SituacaoNotaFiscal is fixed to N. The rule for an empty RGIE is the same as
                    // in type 50.
                    var saida = new Tipo51()
                    {
                        NomeEntidade = linhaSaida["NomeEntidade"].ToString(),
                        CNPJ = linhaSaida["CpfCnpj"].ToString(),
                        InscricaoEstadual = linhaSaida["RGIE"].ToString().Equals(string.Empty) ? "ISENTO" : linhaSaida["RGIE"].ToString(),
                        DataEmissao = linhaSaida["DataHoraEmissao"].ToString(),
                        UF = linhaSaida["Estado"].ToString(),
                        Serie = linhaSaida["Serie"].ToString(),
                        Numero = linhaSaida["Numero"].ToString(),
                        CFOP = linhaSaida["RegistroCFOP"].ToString(),
                        ValorTotal = $"{linhaSaida["ValorTotal"].ToString().IsDecimal():N2}",
                        ValorIPI = $"{linhaSaida["ValorIPI"].ToString().IsDecimal():N2}",
                        IsentaIPI = string.Empty,
                        OutrasIPI = string.Empty,
                        SituacaoNotaFiscal = "N"
                    };
                    model.Add(saida);
                }

                DataTable consultaEntradaResult = (DataTable)Connection.ExecutarComando(consultaEntrada, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow linhaEntrada in consultaEntradaResult.Rows)
                {
                    // Entries use DataHoraEntrada as the emission date, as in type 50.
                    var entrada = new Tipo51()
                    {
                        NomeEntidade = linhaEntrada["NomeEntidade"].ToString(),
                        CNPJ = linhaEntrada["CpfCnpj"].ToString(),
                        InscricaoEstadual = linhaEntrada["RGIE"].ToString().Equals(string.Empty) ? "ISENTO" : linhaEntrada["RGIE"].ToString(),
                        DataEmissao = linhaEntrada["DataHoraEntrada"].ToString(),
                        UF = linhaEntrada["Estado"].ToString(),
                        Serie = linhaEntrada["Serie"].ToString(),
                        Numero = linhaEntrada["Numero"].ToString(),
                        CFOP = linhaEntrada["RegistroCFOP"].ToString(),
                        ValorTotal = $"{linhaEntrada["ValorTotal"].ToString().IsDecimal():N2}",
                        ValorIPI = $"{linhaEntrada["ValorIPI"].ToString().IsDecimal():N2}",
                        IsentaIPI = string.Empty,
                        OutrasIPI = string.Empty,
                        SituacaoNotaFiscal = "N"
                    };
                    model.Add(entrada);
                }
            }
            catch (Exception ex)
            {
                // Failure handling is the same as in type 50: if RecuperarErro returns, the
                // records built so far are returned.
                ex.RecuperarErro(true);
            }
            return model;
        }
        /// <summary>
        /// Returns ICMS substitution records for documents whose ValorICMSSubstituicao is above
        /// zero. Accessory expenses are the header's other costs plus freight plus insurance; for
        /// example 5.00 + 12.00 + 3.00 gives 20.00.
        /// </summary>
        public static List<Tipo53> RecuperarRegistroTipo53()
        {
            List<Tipo53> model = new List<Tipo53>();

            // Issued notes give one row each, with CFOP taken from the operation. NomeEntidade is
            // not selected here, and neither branch maps it.
            string consultaSaida = $@"SELECT Entidades.CpfCnpj, Entidades.RGIE, Cidades.Estado, NotasFiscais.DataHoraEmissao, NotasFiscais.Modelo, 
                            NotasFiscais.Serie, NotasFiscais.Numero, Operacoes.RegistroCFOP,  
                            NotasFiscais.ValorICMSSubstituicaoBaseCalculo, NotasFiscais.ValorICMSSubstituicao, (NotasFiscais.ValorOutros + NotasFiscais.ValorFrete + NotasFiscais.ValorSeguro) as DespesasAcessorias 
                            FROM
                            NotasFiscais
                            LEFT JOIN Entidades ON Entidades.CodigoEntidade = NotasFiscais.RegistroEntidade
                            LEFT JOIN Enderecos ON Enderecos.CodigoEndereco = Entidades.RegistroEndereco
                            LEFT JOIN Cidades ON Cidades.CodigoCidade = Enderecos.RegistroCidade
                            LEFT JOIN Operacoes ON Operacoes.CodigoOperacao = NotasFiscais.RegistroOperacao
                            WHERE {Connection.DataHoraParaDataSQL("NotasFiscais.DataHoraEmissao")} >= {Connection.Adt(SintegraDAO.PeriodoInicial.IsDate())} AND {Connection.DataHoraParaDataSQL("NotasFiscais.DataHoraEmissao")} <= {Connection.Adt(SintegraDAO.PeriodoFinal.IsDate())} 
                            AND (NotasFiscais.Modelo = 1 OR NotasFiscais.Modelo = 6 OR NotasFiscais.Modelo = 21 OR 
                            NotasFiscais.Modelo = 22 OR NotasFiscais.Modelo = 55) AND NotasFiscais.Status = 100 AND NotasFiscais.ValorICMSSubstituicao > 0";

            // Entries join their items only to read each item's CFOP. Grouping by entry code and
            // CFOP returns one row per distinct CFOP, and each row repeats the entry's header ST
            // base, ST value and expenses. An entry whose items use two CFOPs therefore produces
            // two records carrying the same totals.
            string consultaEntrada = $@"SELECT Entidades.NomeEntidade, Entidades.CpfCnpj, Entidades.RGIE, Cidades.Estado, Entradas.DataHoraEntrada, Entradas.Modelo,
                            Entradas.Serie, Entradas.Numero, EntradasItens.RegistroCFOP, 
                            Entradas.ValorICMSSubstituicaoBaseCalculo, Entradas.ValorICMSSubstituicao, (Entradas.ValorOutros + Entradas.ValorFrete + Entradas.ValorSeguro) as DespesasAcessorias 
                            FROM
                            Entradas
                            LEFT JOIN Entidades ON Entidades.CodigoEntidade = Entradas.RegistroEntidade
                            LEFT JOIN Enderecos ON Enderecos.CodigoEndereco = Entidades.RegistroEndereco
                            LEFT JOIN Cidades ON Cidades.CodigoCidade = Enderecos.RegistroCidade
                            LEFT JOIN EntradasItens ON EntradasItens.RegistroEntrada = Entradas.CodigoEntrada
                            WHERE {Connection.DataHoraParaDataSQL("Entradas.DataHoraEntrada")} >= {Connection.Adt(SintegraDAO.PeriodoInicial.IsDate())} AND {Connection.DataHoraParaDataSQL("Entradas.DataHoraEntrada")} <= {Connection.Adt(SintegraDAO.PeriodoFinal.IsDate())}
                            AND (Entradas.Modelo = 1 OR Entradas.Modelo = 6 OR Entradas.Modelo = 21 OR 
                            Entradas.Modelo = 22 OR Entradas.Modelo = 55) AND Entradas.Numero != '' AND Entradas.ValorICMSSubstituicao > 0
                            AND Entradas.DataHoraExclusao is null
                            GROUP BY Entradas.CodigoEntrada, EntradasItens.RegistroCFOP";

            try
            {
                DataTable consultaSaidaResult = (DataTable)Connection.ExecutarComando(consultaSaida, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow linhaSaida in consultaSaidaResult.Rows)
                {
                    // Emitente P marks issued notes. Every value goes through IsDecimal and N2.
                    var saida = new Tipo53()
                    {
                        CNPJ = linhaSaida["CpfCnpj"].ToString(),
                        InscricaoEstadual = linhaSaida["RGIE"].ToString().Equals(string.Empty) ? "ISENTO" : linhaSaida["RGIE"].ToString(),
                        DataEmissao = linhaSaida["DataHoraEmissao"].ToString(),
                        UF = linhaSaida["Estado"].ToString(),
                        Modelo = linhaSaida["Modelo"].ToString(),
                        Serie = linhaSaida["Serie"].ToString(),
                        Numero = linhaSaida["Numero"].ToString(),
                        CFOP = linhaSaida["RegistroCFOP"].ToString(),
                        Emitente = "P",
                        BaseCalculoICMSSubstituicaoTributaria = $"{linhaSaida["ValorICMSSubstituicaoBaseCalculo"].ToString().IsDecimal():N2}",
                        ICMSRetido = $"{linhaSaida["ValorICMSSubstituicao"].ToString().IsDecimal():N2}",
                        DespesasAcessorias = $"{linhaSaida["DespesasAcessorias"].ToString().IsDecimal():N2}",
                        Situacao = "N"
                    };
                    model.Add(saida);
                }

                DataTable consultaEntradaResult = (DataTable)Connection.ExecutarComando(consultaEntrada, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow linhaEntrada in consultaEntradaResult.Rows)
                {
                    // Emitente T marks received entries; the rest is mapped like the issued
                    // branch.
                    var entrada = new Tipo53()
                    {
                        CNPJ = linhaEntrada["CpfCnpj"].ToString(),
                        InscricaoEstadual = linhaEntrada["RGIE"].ToString().Equals(string.Empty) ? "ISENTO" : linhaEntrada["RGIE"].ToString(),
                        DataEmissao = linhaEntrada["DataHoraEntrada"].ToString(),
                        UF = linhaEntrada["Estado"].ToString(),
                        Modelo = linhaEntrada["Modelo"].ToString(),
                        Serie = linhaEntrada["Serie"].ToString(),
                        Numero = linhaEntrada["Numero"].ToString(),
                        CFOP = linhaEntrada["RegistroCFOP"].ToString(),
                        Emitente = "T",
                        BaseCalculoICMSSubstituicaoTributaria = $"{linhaEntrada["ValorICMSSubstituicaoBaseCalculo"].ToString().IsDecimal():N2}",
                        ICMSRetido = $"{linhaEntrada["ValorICMSSubstituicao"].ToString().IsDecimal():N2}",
                        DespesasAcessorias = $"{linhaEntrada["DespesasAcessorias"].ToString().IsDecimal():N2}",
                        Situacao = "N"
                    };
                    model.Add(entrada);
                }
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
            }
            return model;
        }
        /// <summary>
        /// Returns one record per document item: issued notes first, then received entries, with
        /// model 4 accepted in addition to the type 50 models. Each query is ordered by date,
        /// number and item code. Every product code read is also registered in ListaMercadorias for
        /// type 75.
        /// </summary>
        public static List<Tipo54> RecuperarRegistroTipo54()
        {
            List<Tipo54> model = new List<Tipo54>();

            // Deleted items are excluded inside the LEFT JOIN condition rather than in WHERE, so a
            // note whose items are all deleted still returns one row with null item columns.
            // ValorProduto spreads the item's Outro over its quantity and multiplies back, which
            // equals price × quantity + Outro. With price 10.00, Outro 3.00 and quantity 2, the
            // result is (10 + 1.5) × 2 = 23.00.
            string consultaSaida = $@"SELECT Entidades.CpfCnpj, NotasFiscais.Modelo, NotasFiscais.Serie, NotasFiscais.Numero, NotasFiscaisItens.RegistroCFOP, 
                            NotasFiscaisItens.RegistroICMSCST, NotasFiscaisItens.CodigoItem, NotasFiscaisItens.RegistroMercadoria,  NotasFiscaisItens.Quantidade, 
                            ((NotasFiscaisItens.Preco + (NotasFiscaisItens.Outro / NotasFiscaisItens.Quantidade)) * NotasFiscaisItens.Quantidade) as ValorProduto, NotasFiscaisItens.Desconto, NotasFiscaisItens.ICMSBaseCalculo, 
                            NotasFiscaisItens.ICMSSTBaseCalculo, NotasFiscaisItens.ICMSAliquota 
                            FROM
                            NotasFiscais
                            LEFT JOIN Entidades ON Entidades.CodigoEntidade = NotasFiscais.RegistroEntidade
                            LEFT JOIN Enderecos ON Enderecos.CodigoEndereco = Entidades.RegistroEndereco
                            LEFT JOIN Cidades ON Cidades.CodigoCidade = Enderecos.RegistroCidade
                            LEFT JOIN NotasFiscaisItens ON NotasFiscaisItens.RegistroNotaFiscal = NotasFiscais.CodigoNotaFiscal AND NotasFiscaisItens.DataHoraExclusao is null
                            WHERE {Connection.DataHoraParaDataSQL("NotasFiscais.DataHoraEmissao")} >= {Connection.Adt(SintegraDAO.PeriodoInicial.IsDate())} AND {Connection.DataHoraParaDataSQL("NotasFiscais.DataHoraEmissao")} <= {Connection.Adt(SintegraDAO.PeriodoFinal.IsDate())} 
                            AND (NotasFiscais.Modelo = 1 OR NotasFiscais.Modelo = 4 OR NotasFiscais.Modelo = 6 OR NotasFiscais.Modelo = 21 OR 
                            NotasFiscais.Modelo = 22 OR NotasFiscais.Modelo = 55) AND NotasFiscais.Status = 100
                            GROUP BY 
                            Entidades.CpfCnpj, NotasFiscais.Modelo, NotasFiscais.Serie, NotasFiscais.Numero, NotasFiscaisItens.RegistroCFOP, 
                            NotasFiscaisItens.RegistroICMSCST, NotasFiscaisItens.CodigoItem, NotasFiscaisItens.RegistroMercadoria, NotasFiscaisItens.Quantidade, 
                            NotasFiscaisItens.Preco, NotasFiscaisItens.Outro, NotasFiscais.DataHoraEmissao,  
                            NotasFiscaisItens.Desconto, NotasFiscaisItens.ICMSBaseCalculo, NotasFiscaisItens.ICMSSTBaseCalculo, 
                            NotasFiscaisItens.ICMSAliquota
                            ORDER BY NotasFiscais.DataHoraEmissao, NotasFiscais.Numero, NotasFiscaisItens.CodigoItem";

            // Entry items use Acrescimo in place of Outro in the same formula. Deleted entries and
            // deleted items are excluded, and the model list matches the issued query, including
            // 4.
            string consultaEntrada = $@"SELECT Entidades.CpfCnpj, Entradas.Modelo, Entradas.Serie, Entradas.Numero, EntradasItens.RegistroCFOP, 
                            EntradasItens.RegistroICMSCST, EntradasItens.CodigoItem, EntradasItens.RegistroMercadoria,  EntradasItens.Quantidade, 
                            ((EntradasItens.Preco + (EntradasItens.Acrescimo / EntradasItens.Quantidade)) * EntradasItens.Quantidade) as ValorProduto, EntradasItens.Desconto, EntradasItens.ICMSBaseCalculo, 
                            EntradasItens.ICMSSTBaseCalculo, EntradasItens.ICMSAliquota 
                            FROM
                            Entradas
                            LEFT JOIN Entidades ON Entidades.CodigoEntidade = Entradas.RegistroEntidade
                            LEFT JOIN Enderecos ON Enderecos.CodigoEndereco = Entidades.RegistroEndereco
                            LEFT JOIN Cidades ON Cidades.CodigoCidade = Enderecos.RegistroCidade
                            LEFT JOIN EntradasItens ON EntradasItens.RegistroEntrada = Entradas.CodigoEntrada AND EntradasItens.DataHoraExclusao is null 
                            WHERE {Connection.DataHoraParaDataSQL("Entradas.DataHoraEntrada")} >= {Connection.Adt(SintegraDAO.PeriodoInicial.IsDate())} AND {Connection.DataHoraParaDataSQL("Entradas.DataHoraEntrada")} <= {Connection.Adt(SintegraDAO.PeriodoFinal.IsDate())} 
                            AND (Entradas.Modelo = 1 OR Entradas.Modelo = 4 OR Entradas.Modelo = 6 OR Entradas.Modelo = 21 OR 
                            Entradas.Modelo = 22 OR Entradas.Modelo = 55) AND Entradas.Numero != ''
                            AND Entradas.DataHoraExclusao is null
                            GROUP BY 
                            Entidades.CpfCnpj, Entradas.Modelo, Entradas.Serie, Entradas.Numero, EntradasItens.RegistroCFOP, 
                            EntradasItens.RegistroICMSCST, EntradasItens.CodigoItem, EntradasItens.RegistroMercadoria,  EntradasItens.Quantidade, EntradasItens.Preco, EntradasItens.Acrescimo,
                            EntradasItens.Desconto, EntradasItens.ICMSBaseCalculo, EntradasItens.ICMSSTBaseCalculo, EntradasItens.ICMSAliquota, Entradas.DataHoraEntrada
                            ORDER BY Entradas.DataHoraEntrada, Entradas.Numero, EntradasItens.CodigoItem";

            try
            {
                DataTable consultaSaidaResult = (DataTable)Connection.ExecutarComando(consultaSaida, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow linhaSaida in consultaSaidaResult.Rows)
                {
                    // CST is parsed to an integer and padded to three digits, so 60 becomes 060
                    // and 0 becomes 000. Quantity keeps three decimals (N3); money values keep
                    // two.
                    Tipo54 saida = new Tipo54()
                    {
                        CNPJ = linhaSaida["CpfCnpj"].ToString(),
                        Modelo = linhaSaida["Modelo"].ToString(),
                        Serie = linhaSaida["Serie"].ToString(),
                        Numero = linhaSaida["Numero"].ToString(),
                        CFOP = linhaSaida["RegistroCFOP"].ToString(),
                        CST = linhaSaida["RegistroICMSCST"].ToString().IsInt().ToString("000"),
                        NumeroItem = linhaSaida["CodigoItem"].ToString(),
                        CodigoProduto = linhaSaida["RegistroMercadoria"].ToString(),
                        Quantidade = $"{linhaSaida["Quantidade"].ToString().IsDecimal():N3}",
                        ValorProduto = $"{linhaSaida["ValorProduto"].ToString().IsDecimal():N2}",
                        ValorDesconto = $"{linhaSaida["Desconto"].ToString().IsDecimal():N2}",
                        BaseCalculoICMS = $"{linhaSaida["ICMSBaseCalculo"].ToString().IsDecimal():N2}",
                        BaseCalculoICMSSubstituicao = $"{linhaSaida["ICMSSTBaseCalculo"].ToString().IsDecimal():N2}",
                        AliquotaICMS = $"{linhaSaida["ICMSAliquota"].ToString().IsDecimal():N2}"
                    };
                    model.Add(saida);
                    // Registers the product code for type 75, skipping codes that are already
                    // present.
                    if (!ListaMercadorias.Contains(saida.CodigoProduto.IsInt()))
                    {
                        ListaMercadorias.Add(saida.CodigoProduto.IsInt());
                    }
                }

                DataTable consultaEntradaResult = (DataTable)Connection.ExecutarComando(consultaEntrada, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow linhaEntrada in consultaEntradaResult.Rows)
                {
                    Tipo54 entrada = new Tipo54()
                    {
                        CNPJ = linhaEntrada["CpfCnpj"].ToString(),
                        Modelo = linhaEntrada["Modelo"].ToString(),
                        Serie = linhaEntrada["Serie"].ToString(),
                        Numero = linhaEntrada["Numero"].ToString(),
                        CFOP = linhaEntrada["RegistroCFOP"].ToString(),
                        CST = linhaEntrada["RegistroICMSCST"].ToString().IsInt().ToString("000"),
                        NumeroItem = linhaEntrada["CodigoItem"].ToString(),
                        CodigoProduto = linhaEntrada["RegistroMercadoria"].ToString(),
                        Quantidade = $"{linhaEntrada["Quantidade"].ToString().IsDecimal():N3}",
                        ValorProduto = $"{linhaEntrada["ValorProduto"].ToString().IsDecimal():N2}",
                        ValorDesconto = $"{linhaEntrada["Desconto"].ToString().IsDecimal():N2}",
                        BaseCalculoICMS = $"{linhaEntrada["ICMSBaseCalculo"].ToString().IsDecimal():N2}",
                        BaseCalculoICMSSubstituicao = $"{linhaEntrada["ICMSSTBaseCalculo"].ToString().IsDecimal():N2}",
                        AliquotaICMS = $"{linhaEntrada["ICMSAliquota"].ToString().IsDecimal():N2}"
                    };
                    model.Add(entrada);
                    // Uses the same registration for entry items, so a product seen in both
                    // branches is listed once.
                    if (!ListaMercadorias.Contains(entrada.CodigoProduto.IsInt()))
                    {
                        ListaMercadorias.Add(entrada.CodigoProduto.IsInt());
                    }
                }
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
            }
            return model;
        }
        /// <summary>
        /// Returns daily summary records for two groups of documents. When isExportarNFCe is true,
        /// model 65 notes are added first, with their series written as U. The model 2, series D
        /// query always runs, and its rows follow with series D.
        /// </summary>
        public static List<Tipo61> RecuperarRegistroTipo61(bool isExportarNFCe)
        {
            List<Tipo61> model = new List<Tipo61>();

            // Groups by day, model, series and ICMS rate, returning the first and last note
            // numbers plus item totals. The item value is quantity × price − discount + other +
            // freight + insurance, so 3 × 4.00 − 1.00 + 0.50 + 0 + 0 gives 11.50. DATE_FORMAT
            // writes the day as year-month-day text.
            string consultaNFCe = $@"SELECT DATE_FORMAT(NotasFiscais.DataHoraEmissao, '%Y-%m-%d') DataHoraEmissao, NotasFiscais.Modelo, NotasFiscais.Serie, MIN(notasfiscais.Numero) as NumeroInicial, MAX(NotasFiscais.Numero) as NumeroFinal, 
                            sum(NotasFiscaisItens.Quantidade * NotasFiscaisItens.Preco - NotasFiscaisItens.Desconto + NotasFiscaisItens.Outro + NotasFiscaisItens.Frete + NotasFiscaisItens.Seguro) ValorTotal, sum(NotasFiscaisItens.ICMSBaseValor) ValorICMSBaseCalculo, SUM(NotasFiscaisItens.ICMSValor) ValorICMS, NotasFiscaisItens.ICMSAliquota
                            FROM
                            NotasFiscais
                            LEFT JOIN NotasFiscaisItens ON NotasFiscaisItens.RegistroNotaFiscal = NotasFiscais.CodigoNotaFiscal
                            WHERE {Connection.DataHoraParaDataSQL("NotasFiscais.DataHoraEmissao")} >= {Connection.Adt(SintegraDAO.PeriodoInicial.IsDate())} AND {Connection.DataHoraParaDataSQL("NotasFiscais.DataHoraEmissao")} <= {Connection.Adt(SintegraDAO.PeriodoFinal.IsDate())}
                            AND NotasFiscais.Modelo = 65 AND NotasFiscais.Status = 100
                            GROUP BY 
                            DATE_FORMAT(NotasFiscais.DataHoraEmissao, '%Y-%m-%d'), NotasFiscais.Modelo, 
                            NotasFiscais.Serie, NotasFiscaisItens.ICMSAliquota";

            // The two query names differ only in letter case: this one reads model 2, series D
            // documents that are not deleted, and both filters and groups by DataMovimentacao. It
            // takes header totals instead of summing items. Because those totals are in the GROUP
            // BY, documents of the same day with different totals form separate rows, each with
            // its own first and last number.
            string consultaNFCE = $@"SELECT NotasFiscais.DataMovimentacao, NotasFiscais.Modelo, NotasFiscais.Serie, MIN(notasfiscais.Numero) as NumeroInicial, MAX(NotasFiscais.Numero) as NumeroFinal, 
                            NotasFiscais.ValorTotal, NotasFiscais.ValorICMSBaseCalculo, NotasFiscais.ValorICMS, NotasFiscaisItens.ICMSAliquota 
                            FROM
                            NotasFiscais
                            LEFT JOIN NotasFiscaisItens ON NotasFiscaisItens.RegistroNotaFiscal = NotasFiscais.CodigoNotaFiscal
                            WHERE {Connection.DataHoraParaDataSQL("NotasFiscais.DataMovimentacao")} >= {Connection.Adt(SintegraDAO.PeriodoInicial.IsDate())} AND {Connection.DataHoraParaDataSQL("NotasFiscais.DataMovimentacao")} <= {Connection.Adt(SintegraDAO.PeriodoFinal.IsDate())}
                            AND NotasFiscais.Modelo = 2 AND NotasFiscais.Serie = 'D' AND NotasFiscais.DataHoraExclusao is null
                            GROUP BY 
                            NotasFiscais.DataMovimentacao, NotasFiscais.Modelo, 
                            NotasFiscais.Serie, NotasFiscais.ValorTotal, NotasFiscais.ValorICMSBaseCalculo, NotasFiscais.ValorICMS, NotasFiscaisItens.ICMSAliquota";

            try
            {
                // The model 65 query runs only when the flag is set; the query after this block
                // runs either way.
                if (isExportarNFCe)
                {
                    DataTable consultaNFCeResult = (DataTable)Connection.ExecutarComando(consultaNFCe, Connection.TipoComando.ExecuteDataTable, false);
                    foreach (DataRow linhaNFCX in consultaNFCeResult.Rows)
                    {
                        // ValorOutras is the total minus the ICMS base, computed before N2
                        // formatting; for example 150.00 − 120.00 gives 30.00. The series is
                        // written as U whatever the stored series is.
                        var nfcx = new Tipo61()
                        {
                            DataEmissao = linhaNFCX["DataHoraEmissao"].ToString(),
                            Modelo = linhaNFCX["Modelo"].ToString(),
                            Serie = "U",
                            NumeroInicial = linhaNFCX["NumeroInicial"].ToString(),
                            NumeroFinal = linhaNFCX["NumeroFinal"].ToString(),
                            ValorTotal = $"{linhaNFCX["ValorTotal"].ToString().IsDecimal():N2}",
                            BaseCalculoICMS = $"{linhaNFCX["ValorICMSBaseCalculo"].ToString().IsDecimal():N2}",
                            ValorICMS = $"{linhaNFCX["ValorICMS"].ToString().IsDecimal():N2}",
                            Aliquota = $"{linhaNFCX["ICMSAliquota"].ToString().IsDecimal():N2}",
                            ValorOutras = $"{linhaNFCX["ValorTotal"].ToString().IsDecimal() - linhaNFCX["ValorICMSBaseCalculo"].ToString().IsDecimal():N2}"
                        };
                        model.Add(nfcx);
                    }
                }

                DataTable consultaNFCeResult2 = (DataTable)Connection.ExecutarComando(consultaNFCE, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow linhaNFCE in consultaNFCeResult2.Rows)
                {
                    // The series is written as D. ValorOutras is not set in this branch, so it
                    // keeps whatever default Tipo61 gives it.
                    var nfce = new Tipo61()
                    {
                        DataEmissao = linhaNFCE["DataMovimentacao"].ToString(),
                        Modelo = linhaNFCE["Modelo"].ToString(),
                        Serie = "D",
                        NumeroInicial = linhaNFCE["NumeroInicial"].ToString(),
                        NumeroFinal = linhaNFCE["NumeroFinal"].ToString(),
                        ValorTotal = $"{linhaNFCE["ValorTotal"].ToString().IsDecimal():N2}",
                        BaseCalculoICMS = $"{linhaNFCE["ValorICMSBaseCalculo"].ToString().IsDecimal():N2}",
                        ValorICMS = $"{linhaNFCE["ValorICMS"].ToString().IsDecimal():N2}",
                        Aliquota = $"{linhaNFCE["ICMSAliquota"].ToString().IsDecimal():N2}"
                    };
                    model.Add(nfce);
                }
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
            }
            return model;
        }
        /// <summary>
        /// Returns monthly totals per product for the same two document groups as type 61, and
        /// registers every product code in ListaMercadorias.
        /// </summary>
        public static List<Tipo61R> RecuperarRegistroTipo61R(bool isExportarNFCe)
        {
            List<Tipo61R> model = new List<Tipo61R>();

            // Groups model 65 items by product, ICMS rate and month, summing quantity, gross
            // subtotal and ICMS base. The month comes from DATE_FORMAT '%m%Y': a two-digit month
            // followed by a four-digit year. Items whose product reference is null or zero are
            // dropped through IFNULL, so lines without a product never reach type 75.
            string consultaNFCe = $@"SELECT DATE_FORMAT(NotasFiscais.DataHoraEmissao, '%m%Y') DataHoraEmissao, NotasFiscaisItens.RegistroMercadoria, SUM(NotasFiscaisItens.Quantidade) as Quantidade, SUM(NotasFiscaisItens.SubTotalBruto) as ValorTotalBruto, 
                            SUM(NotasFiscaisItens.ICMSBaseValor) as ICMSBaseCalculo, NotasFiscaisItens.ICMSAliquota
                            FROM
                            NotasFiscais
                            LEFT JOIN NotasFiscaisItens ON NotasFiscaisItens.RegistroNotaFiscal = NotasFiscais.CodigoNotaFiscal
                            WHERE {Connection.DataHoraParaDataSQL("NotasFiscais.DataHoraEmissao")} >= {Connection.Adt(SintegraDAO.PeriodoInicial.IsDate())} AND {Connection.DataHoraParaDataSQL("NotasFiscais.DataHoraEmissao")} <= {Connection.Adt(SintegraDAO.PeriodoFinal.IsDate())}
                            AND NotasFiscais.Modelo = 65 AND NotasFiscais.Status = 100 AND IFNULL(NotasFiscaisItens.RegistroMercadoria, 0) != 0
                            GROUP BY 
                            NotasFiscaisItens.RegistroMercadoria, NotasFiscaisItens.ICMSAliquota, DATE_FORMAT(NotasFiscais.DataHoraEmissao, '%m%Y')";

            // Applies the same grouping to model 2, series D documents that are not deleted, using
            // DataMovimentacao both for the period filter and for the month.
            string consultaNFCE = $@"SELECT DATE_FORMAT(NotasFiscais.DataMovimentacao, '%m%Y') DataMovimentacao, NotasFiscaisItens.RegistroMercadoria, SUM(NotasFiscaisItens.Quantidade) as Quantidade, SUM(NotasFiscaisItens.SubTotalBruto) as ValorTotalBruto, 
                            SUM(NotasFiscaisItens.ICMSBaseValor) as ICMSBaseCalculo, NotasFiscaisItens.ICMSAliquota
                            FROM
                            NotasFiscais
                            LEFT JOIN NotasFiscaisItens ON NotasFiscaisItens.RegistroNotaFiscal = NotasFiscais.CodigoNotaFiscal
                            WHERE {Connection.DataHoraParaDataSQL("NotasFiscais.DataMovimentacao")} >= {Connection.Adt(SintegraDAO.PeriodoInicial.IsDate())} AND {Connection.DataHoraParaDataSQL("NotasFiscais.DataMovimentacao")} <= {Connection.Adt(SintegraDAO.PeriodoFinal.IsDate())}
                            AND NotasFiscais.Modelo = 2 AND NotasFiscais.Serie = 'D' AND IFNULL(NotasFiscaisItens.RegistroMercadoria, 0) != 0 AND NotasFiscais.DataHoraExclusao is null
                            GROUP BY 
                            NotasFiscaisItens.RegistroMercadoria, NotasFiscaisItens.ICMSAliquota, DATE_FORMAT(NotasFiscais.DataMovimentacao, '%m%Y')";

            try
            {
                // As in type 61, only the model 65 part depends on the flag.
                if (isExportarNFCe)
                {
                    DataTable consultaNFCeResult = (DataTable)Connection.ExecutarComando(consultaNFCe, Connection.TipoComando.ExecuteDataTable, false);
                    foreach (DataRow linhaNFCX in consultaNFCeResult.Rows)
                    {
                        var nfcx = new Tipo61R()
                        {
                            MesAnoEmissao = linhaNFCX["DataHoraEmissao"].ToString(),
                            CodigoProduto = linhaNFCX["RegistroMercadoria"].ToString(),
                            Quantidade = $"{linhaNFCX["Quantidade"].ToString().IsDecimal():N3}",
                            ValorBruto = $"{linhaNFCX["ValorTotalBruto"].ToString().IsDecimal():N2}",
                            BaseCalculoICMS = $"{linhaNFCX["ICMSBaseCalculo"].ToString().IsDecimal():N2}",
                            AliquotaProduto = $"{linhaNFCX["ICMSAliquota"].ToString().IsDecimal():N2}"
                        };
                        model.Add(nfcx);
                        // Product codes from either branch are registered only if absent.
                        if (!ListaMercadorias.Contains(nfcx.CodigoProduto.IsInt()))
                        {
                            ListaMercadorias.Add(nfcx.CodigoProduto.IsInt());
                        }
                    }
                }

                DataTable consultaNFCeResult2 = (DataTable)Connection.ExecutarComando(consultaNFCE, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow linhaNFCE in consultaNFCeResult2.Rows)
                {
                    var nfce = new Tipo61R()
                    {
                        MesAnoEmissao = linhaNFCE["DataMovimentacao"].ToString(),
                        CodigoProduto = linhaNFCE["RegistroMercadoria"].ToString(),
                        Quantidade = $"{linhaNFCE["Quantidade"].ToString().IsDecimal():N3}",
                        ValorBruto = $"{linhaNFCE["ValorTotalBruto"].ToString().IsDecimal():N2}",
                        BaseCalculoICMS = $"{linhaNFCE["ICMSBaseCalculo"].ToString().IsDecimal():N2}",
                        AliquotaProduto = $"{linhaNFCE["ICMSAliquota"].ToString().IsDecimal():N2}"
                    };
                    model.Add(nfce);
                    if (!ListaMercadorias.Contains(nfce.CodigoProduto.IsInt()))
                    {
                        ListaMercadorias.Add(nfce.CodigoProduto.IsInt());
                    }
                }
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
            }
            return model;
        }
        /// <summary>
        /// Builds inventory records as of DataInventario. For each eligible product, stock is the
        /// total quantity entered minus the total quantity exited up to that date, valued at the
        /// cost price from the default price table. Only products with a positive quantity and a
        /// positive cost are returned and registered in ListaMercadorias.
        /// </summary>
        public static List<Tipo74> RecuperarRegistroTipo74()
        {
            List<Tipo74> model = new List<Tipo74>();
            // Per-product entry and exit totals, loaded once and then scanned for each product.
            List<InventarioEstoque> listaEntrada = new List<InventarioEstoque>();
            List<InventarioEstoque> listaSaida = new List<InventarioEstoque>();

            // Eligible products are stock-controlled, not deleted, have a non-empty NCM, and have
            // isBloquearEmissaoNFCe equal to 0.
            string consultaMercadorias = $@"SELECT m.CodigoMercadoria, m.NomeMercadoria, m.NCM, m.RegistroUnidade FROM Mercadorias m WHERE m.isControlarEstoque = 1 AND m.DataHoraExclusao is null AND m.NCM != '' AND isBloquearEmissaoNFCe = 0 GROUP BY m.CodigoMercadoria";

            // Parsed before the try block, so any exception raised here reaches the caller instead
            // of RecuperarErro.
            DateTime dataInventario = SintegraDAO.DataInventario.IsDate();

            try
            {
                // Exit totals per product for every non-deleted exit and item dated on or before
                // the inventory date, with no start date.
                string consultaSaidas = $@"SELECT si.RegistroMercadoria, sum(si.Quantidade) Quantidade, sum(si.Quantidade * si.Preco - si.Acrescimo + si.Desconto) Valor, sum(si.PrecoCusto * si.Quantidade) FROM SaidasItens si
            INNER JOIN Saidas s ON s.CodigoSaida = si.RegistroSaida AND {Connection.DataHoraParaDataSQL("s.DataHoraSaida")} <= {Connection.Adt(dataInventario)} AND si.DataHoraExclusao is null AND s.DataHoraExclusao is null
            GROUP BY si.RegistroMercadoria";

                DataTable consultaSaidasResult = (DataTable)Connection.ExecutarComando(consultaSaidas, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow linhaS in consultaSaidasResult.Rows)
                {
                    var mercadoriaS = new InventarioEstoque
                    {
                        Quantidade = linhaS["Quantidade"].ToString().IsDecimal(),
                        ValorTotal = linhaS["Valor"].ToString().IsDecimal(),
                        CodigoMercadoria = linhaS["RegistroMercadoria"].ToString().IsInt()
                    };
                    listaSaida.Add(mercadoriaS);
                }

                // Entry totals per product, using the same cut-off and deletion rules as exits.
                string consultaEntradas = $@"SELECT ei.RegistroMercadoria, sum(ei.Quantidade) Quantidade, sum(ei.Quantidade * ei.Preco) Valor FROM EntradasItens ei
            INNER JOIN Entradas e ON e.CodigoEntrada = ei.RegistroEntrada AND {Connection.DataHoraParaDataSQL("e.DataHoraEntrada")} <= {Connection.Adt(dataInventario)} AND ei.DataHoraExclusao is null AND e.DataHoraExclusao is null 
            GROUP BY ei.RegistroMercadoria";

                DataTable consultaEntradasResult = (DataTable)Connection.ExecutarComando(consultaEntradas, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow linhaE in consultaEntradasResult.Rows)
                {
                    InventarioEstoque mercadoriaE = new InventarioEstoque
                    {
                        CodigoMercadoria = linhaE["RegistroMercadoria"].ToString().IsInt(),
                        Quantidade = linhaE["Quantidade"].ToString().IsDecimal(),
                        ValorTotal = linhaE["Valor"].ToString().IsDecimal()
                    };
                    listaEntrada.Add(mercadoriaE);
                }

                // The product list is loaded after both sets of totals, and each product is
                // processed in turn.
                DataTable consultaMercadoriasResult = (DataTable)Connection.ExecutarComando(consultaMercadorias, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow linhaMercadoria in consultaMercadoriasResult.Rows)
                {
                    var item = new Tipo74()
                    {
                        CodigoProduto = linhaMercadoria["CodigoMercadoria"].ToString()
                    };
                    // Stored with ToShortDateString, whose format follows the current culture.
                    item.DataInventario = dataInventario.ToShortDateString();
                    // Quantity on hand is entries minus exits: entries of 10 + 5 = 15 minus exits
                    // of 4 gives 11. A product with no movement gets 0 from both sums and is
                    // dropped by the check below.
                    var quantidadeMercadoria = listaEntrada.Where(e => e.CodigoMercadoria.Equals(item.CodigoProduto.IsInt())).Sum(m => m.Quantidade) - listaSaida.Where(e => e.CodigoMercadoria.Equals(item.CodigoProduto.IsInt())).Sum(m => m.Quantidade);
                    item.Quantidade = $"{quantidadeMercadoria:N3}";
                    // Cost comes from the product's entry in the default price table held in
                    // Configuracao. It is fetched for every product, before the positive-quantity
                    // check.
                    var produto = TabelasPrecoDAO.RecuperarMercadoria(Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco, item.CodigoProduto.IsInt(), string.Empty);
                    decimal precoCustoPadrao = produto.PrecoCusto;
                    // The value is quantity × cost: 11 × 2.50 gives 27.50, formatted as N2.
                    decimal totalMercadoria = quantidadeMercadoria * precoCustoPadrao;
                    item.ValorProduto = $"{totalMercadoria:N2}";
                    // Zero or negative balances, and products without a positive cost, are left
                    // out of both the result and ListaMercadorias.
                    if (quantidadeMercadoria > 0 && precoCustoPadrao > 0)
                    {
                        model.Add(item);
                        if (!ListaMercadorias.Contains(item.CodigoProduto.IsInt()))
                        {
                            ListaMercadorias.Add(item.CodigoProduto.IsInt());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
            }
            return model;
        }
        /// <summary>
        /// Returns product description records for each code in ListaMercadorias, with the export
        /// period copied as raw text. With an empty list no query runs and an empty list is
        /// returned, so this has to be called after the methods that fill the list.
        /// </summary>
        public static List<Tipo75> RecuperarRegistroTipo75()
        {
            List<Tipo75> model = new List<Tipo75>();
            string listaMercadorias = string.Empty;
            if (ListaMercadorias.Count > 0)
            {
                // Joins the codes with a comma and a space: 7, 12 and 30 give "7, 12, 30". The
                // last element is found with IndexOf, which returns the first match, so this
                // depends on each code appearing once, as the adding methods ensure.
                foreach (int item in SintegraDAO.ListaMercadorias)
                {
                    if (ListaMercadorias.IndexOf(item).Equals(ListaMercadorias.Count - 1))
                    {
                        listaMercadorias += item.ToString();
                    }
                    else
                    {
                        listaMercadorias += $"{item}, ";
                    }
                }
                // The codes are integers turned into text, so the IN list holds only digits,
                // commas and spaces. Rows come back in no order set by the query.
                string consulta = @"SELECT Mercadorias.CodigoMercadoria, Mercadorias.NCM, Mercadorias.NomeMercadoria, Mercadorias.RegistroUnidade
                            FROM
                            Mercadorias
                            WHERE Mercadorias.CodigoMercadoria IN (" + listaMercadorias + ")";
                try
                {
                    DataTable consultaResult = (DataTable)Connection.ExecutarComando(consulta, Connection.TipoComando.ExecuteDataTable, false);

                    foreach (DataRow linha in consultaResult.Rows)
                    {
                        // DataInicial and DataFinal take the period strings as the caller set
                        // them, without parsing them through IsDate.
                        var item = new Tipo75()
                        {
                            DataInicial = SintegraDAO.PeriodoInicial,
                            DataFinal = SintegraDAO.PeriodoFinal,
                            CodigoProduto = linha["CodigoMercadoria"].ToString(),
                            NCM = linha["NCM"].ToString(),
                            Descricao = linha["NomeMercadoria"].ToString(),
                            Unidade = linha["RegistroUnidade"].ToString()
                        };
                        model.Add(item);
                    }
                }
                catch (Exception ex)
                {
                    ex.RecuperarErro(true);
                }
            }
            // Empty when no codes were collected or when the query failed.
            return model;
        }
        #endregion
    }
}
