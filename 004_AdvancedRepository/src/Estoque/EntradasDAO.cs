/*
 * Stores and reads purchase-entry headers with their invoice totals in the Entradas table, and
 * their items with a full tax breakdown in EntradasItens, and builds entries from NF-e XML files.
 * AbrirXMLEntrada parses a file into an unsaved Entrada with its items, and sets CodigoEntrada to
 * 1 only when the whole parse finished. CriarFornecedorXML registers the emitter read from that
 * file as a supplier. GravarImportacaoXML then writes the header, creates missing units and
 * merchandise, updates every price table and writes each item. Reads map joined rows through
 * Definir and DefinirItem, and excluding or releasing an entry cascades to each of its items. The
 * class keeps no state beyond constant SQL fragments, and many of its methods hand exceptions to
 * Auxiliar.RecuperarErro and return a default instead of throwing.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Estoque;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Fiscal;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using static Advanced.Domain.Entities.Fiscal.CST;
using static Advanced.Functions.Auxiliar.Enumerador;
using DocNFe = NFe.Classes.NFe;

namespace Advanced.Repository.Estoque
{
    using static global::Advanced.Domain.Entities.Parametros;
    /// <summary>
    /// Every member is static and works only on the models it is given. Item writes build their key
    /// from the item's Entrada back-reference, so that reference must be set before GravarItem,
    /// ExcluirItem or LiberarItem is called.
    /// </summary>
    public static class EntradasDAO
    {
        //Tabelas
        public static string NomeTabela { get; } = "Entradas";
        /// <summary>
        /// Item rows are keyed by RegistroEntrada together with CodigoItem, so the same item code
        /// repeats across different entries.
        /// </summary>
        public static string NomeTabelaItens { get; } = "EntradasItens";

        //Campos                                                                          
        private static string Campos { get; } = $@"{NomeTabela}.*, 
            {EntidadesDAO.NomeTabela}.Nome{nameof(Entidade)},
            {nameof(UsuarioExclusao)}.{nameof(Usuario.NomeUsuario)} Nome{nameof(UsuarioExclusao)},
            {OperacoesDAO.NomeTabela}.Nome{nameof(Operacao)}
        FROM {NomeTabela}
        LEFT JOIN {UsuariosDAO.NomeTabela} {nameof(UsuarioExclusao)} ON {nameof(UsuarioExclusao)}.{nameof(Usuario.CodigoUsuario)} = {NomeTabela}.Registro{nameof(UsuarioExclusao)}
        LEFT JOIN {EntidadesDAO.NomeTabela} ON {EntidadesDAO.NomeTabela}.{nameof(Entidade.CodigoEntidade)} = {NomeTabela}.Registro{nameof(Entidade)}
        LEFT JOIN {OperacoesDAO.NomeTabela} ON {OperacoesDAO.NomeTabela}.{nameof(Operacao.CodigoOperacao)} = {NomeTabela}.Registro{nameof(Operacao)}";
        /// <summary>
        /// Text that follows SELECT and already contains the FROM and every join, so callers only
        /// append a WHERE or ORDER BY. The CST table is joined four times under the aliases
        /// ICMSCST, PISCST, COFINSCST and IPICST, and each join also filters on TipoCST. This lets
        /// one code resolve to a different name for each tax. The unit join reads RegistroUnidade
        /// from the joined merchandise, so it yields a name only when the merchandise join matched.
        /// All joins are LEFT joins, so an item with no match still comes back with empty names.
        /// </summary>
        private static string CamposItens { get; } = $@"{NomeTabelaItens}.*,
            {MercadoriasDAO.NomeTabela}.{nameof(Mercadoria.NomeMercadoria)}, {MercadoriasDAO.NomeTabela}.{nameof(Mercadoria.NCM)}, {MercadoriasDAO.NomeTabela}.{nameof(Mercadoria.CEST)},
            {CFOPsDAO.NomeTabela}.{nameof(CFOP.NomeCFOP)},
            ICMSCST.{nameof(CST.NomeCST)} NomeICMSCST,
            PISCST.{nameof(CST.NomeCST)} NomePISCST,
            COFINSCST.{nameof(CST.NomeCST)} NomeCOFINSCST,
            IPICST.{nameof(CST.NomeCST)} NomeIPICST,
            {nameof(UsuarioExclusao)}.{nameof(Usuario.NomeUsuario)} Nome{nameof(UsuarioExclusao)},
            {UnidadesDAO.NomeTabela}.{nameof(Unidade.NomeUnidade)}
            FROM {NomeTabelaItens}
            LEFT JOIN {UsuariosDAO.NomeTabela} {nameof(UsuarioExclusao)} ON {nameof(UsuarioExclusao)}.{nameof(Usuario.CodigoUsuario)} = {NomeTabelaItens}.Registro{nameof(UsuarioExclusao)}
            LEFT JOIN {MercadoriasDAO.NomeTabela} ON {MercadoriasDAO.NomeTabela}.{nameof(Mercadoria.CodigoMercadoria)} = {NomeTabelaItens}.Registro{nameof(Mercadoria)}
            LEFT JOIN {CFOPsDAO.NomeTabela} ON {CFOPsDAO.NomeTabela}.{nameof(CFOP.CodigoCFOP)} = {NomeTabelaItens}.Registro{nameof(CFOP)}
            LEFT JOIN {CSTsDAO.NomeTabela} ICMSCST ON ICMSCST.{nameof(CST.CodigoCST)} = {NomeTabelaItens}.RegistroICMSCST AND ICMSCST.{nameof(CST.TipoCST)} = {(int)Tipo.ICMS}
            LEFT JOIN {CSTsDAO.NomeTabela} PISCST ON PISCST.{nameof(CST.CodigoCST)} = {NomeTabelaItens}.RegistroPISCST AND PISCST.{nameof(CST.TipoCST)} = {(int)Tipo.PIS}
            LEFT JOIN {CSTsDAO.NomeTabela} COFINSCST ON COFINSCST.{nameof(CST.CodigoCST)} = {NomeTabelaItens}.RegistroCOFINSCST AND COFINSCST.{nameof(CST.TipoCST)} = {(int)Tipo.COFINS}
            LEFT JOIN {CSTsDAO.NomeTabela} IPICST ON IPICST.{nameof(CST.CodigoCST)} = {NomeTabelaItens}.RegistroIPICST AND IPICST.{nameof(CST.TipoCST)} = {(int)Tipo.IPI}
            LEFT JOIN {UnidadesDAO.NomeTabela} ON {UnidadesDAO.NomeTabela}.{nameof(Unidade.CodigoUnidade)} = {MercadoriasDAO.NomeTabela}.Registro{nameof(Unidade)}";

        /// <summary>
        /// Maps one row from a query built on Campos, which selects Entradas.* plus joined names.
        /// Foreign keys are read from Registro&lt;Name&gt; columns and display names from
        /// Nome&lt;Name&gt; aliases, so renaming an entity property also changes the column name
        /// this code expects.
        /// </summary>
        private static Entrada Definir(DataRow dr)
        {
            // Each value goes through ToString first, so a DBNull column arrives as an empty
            // string, and Auxiliar.IsInt, IsDate and IsDecimal turn it into the typed value.
            Entrada retorno = new()
            {
                CodigoEntrada = Auxiliar.IsInt(dr[nameof(Entrada.CodigoEntrada)].ToString()),
                Entidade = new()
                {
                    CodigoEntidade = Auxiliar.IsInt(dr[$"Registro{nameof(Entrada.Entidade)}"].ToString()),
                    NomeEntidade = dr[$"Nome{nameof(Entrada.Entidade)}"].ToString()
                },
                DataHoraEntrada = Auxiliar.IsDate(dr[nameof(Entrada.DataHoraEntrada)].ToString()),
                Observacao = dr[nameof(Entrada.Observacao)].ToString(),
                DataHoraExclusao = Auxiliar.IsDate(dr[nameof(Entrada.DataHoraExclusao)].ToString()),
                XML = dr[nameof(Entrada.XML)].ToString(),
                UsuarioExclusao = new()
                {
                    CodigoUsuario = Auxiliar.IsInt(dr[$"Registro{nameof(Entrada.UsuarioExclusao)}"].ToString()),
                    NomeUsuario = dr[$"Nome{nameof(Entrada.UsuarioExclusao)}"].ToString(),
                },
                Operacao = new()
                {
                    CodigoOperacao = Auxiliar.IsInt(dr[$"Registro{nameof(Operacao)}"].ToString()),
                    NomeOperacao = dr[$"Nome{nameof(Operacao)}"].ToString()
                },
                NF = new()
                {
                    Chave = dr[nameof(NotaFiscal.Chave)].ToString(),
                    Serie = dr[nameof(NotaFiscal.Serie)].ToString(),
                    Modelo = Auxiliar.IsInt(dr[nameof(NotaFiscal.Modelo)].ToString()),
                    Numero = Auxiliar.IsInt(dr[nameof(NotaFiscal.Numero)].ToString()),
                    DataHoraEmissao = Auxiliar.IsDate(dr[nameof(NotaFiscal.DataHoraEmissao)].ToString()),
                    ValorMercadorias = Auxiliar.IsDecimal(dr[nameof(NotaFiscal.ValorMercadorias)].ToString()),
                    ValorTotal = Auxiliar.IsDecimal(dr[nameof(NotaFiscal.ValorTotal)].ToString()),
                    ValorICMSBaseCalculo = Auxiliar.IsDecimal(dr[nameof(NotaFiscal.ValorICMSBaseCalculo)].ToString()),
                    ValorICMS = Auxiliar.IsDecimal(dr[nameof(NotaFiscal.ValorICMS)].ToString()),
                    ValorICMSSubstituicaoBaseCalculo = Auxiliar.IsDecimal(dr[nameof(NotaFiscal.ValorICMSSubstituicaoBaseCalculo)].ToString()),
                    ValorICMSSubstituicao = Auxiliar.IsDecimal(dr[nameof(NotaFiscal.ValorICMSSubstituicao)].ToString()),
                    ValorOutros = Auxiliar.IsDecimal(dr[nameof(NotaFiscal.ValorOutros)].ToString()),
                    ValorSeguro = Auxiliar.IsDecimal(dr[nameof(NotaFiscal.ValorSeguro)].ToString()),
                    ValorFrete = Auxiliar.IsDecimal(dr[nameof(NotaFiscal.ValorFrete)].ToString()),
                    ValorIPI = Auxiliar.IsDecimal(dr[nameof(NotaFiscal.ValorIPI)].ToString()),
                    ValorDesconto = Auxiliar.IsDecimal(dr[nameof(NotaFiscal.ValorDesconto)].ToString())
                }
            };

            // IsExcluido is derived from the exclusion date rather than stored: any parsed value
            // other than DateTime.MinValue marks the entry as excluded.
            if (!retorno.DataHoraExclusao.Equals(DateTime.MinValue))
                retorno.IsExcluido = true;

            return retorno;
        }
        /// <summary>
        /// Writes only the header. Items are written separately through GravarItem, and exclusion
        /// fields are set by Excluir and Liberar, not here. isGravarLog is passed through to
        /// Connection.GravarRegistro, and GravarImportacaoXML passes false.
        /// </summary>
        public static bool Gravar(Entrada model, bool isGravarLog = true)
        {
            // The key holds just CodigoEntrada. GravarImportacaoXML zeroes it before calling this
            // method and then reads the generated code back through
            // Connection.RecuperarAutoIncrement.
            Dictionary<string, object> chave = new()
            {
                { nameof(Entrada.CodigoEntrada), model.CodigoEntrada }
            };
            // Column names come from nameof on the entity properties, so each key must match a
            // column in Entradas. ValorPIS and ValorCOFINS, which RecuperarValoresEntrada fills,
            // are not part of this write.
            Dictionary<string, object> parametros = new()
            {
                { $"Registro{nameof(Entrada.Entidade)}", model.Entidade.CodigoEntidade },
                { nameof(Entrada.DataHoraEntrada), model.DataHoraEntrada },
                { nameof(Entrada.Observacao), model.Observacao },
                { $"Registro{nameof(Entrada.Operacao)}", model.Operacao.CodigoOperacao },
                { nameof(NotaFiscal.Chave), model.NF.Chave },
                { nameof(NotaFiscal.DataHoraEmissao), model.NF.DataHoraEmissao },
                { nameof(NotaFiscal.Modelo), model.NF.Modelo },
                { nameof(NotaFiscal.Serie), model.NF.Serie },
                { nameof(NotaFiscal.Numero), model.NF.Numero },
                { nameof(NotaFiscal.ValorMercadorias), model.NF.ValorMercadorias },
                { nameof(NotaFiscal.ValorTotal), model.NF.ValorTotal },
                { nameof(NotaFiscal.ValorICMSBaseCalculo), model.NF.ValorICMSBaseCalculo },
                { nameof(NotaFiscal.ValorICMS), model.NF.ValorICMS },
                { nameof(NotaFiscal.ValorICMSSubstituicaoBaseCalculo), model.NF.ValorICMSSubstituicaoBaseCalculo },
                { nameof(NotaFiscal.ValorICMSSubstituicao), model.NF.ValorICMSSubstituicao },
                { nameof(NotaFiscal.ValorOutros), model.NF.ValorOutros },
                { nameof(NotaFiscal.ValorFrete), model.NF.ValorFrete },
                { nameof(NotaFiscal.ValorSeguro), model.NF.ValorSeguro },
                { nameof(NotaFiscal.ValorIPI), model.NF.ValorIPI },
                { nameof(NotaFiscal.ValorDesconto), model.NF.ValorDesconto },
                { nameof(Entrada.XML), model.XML }
            };

            // The result of Connection.GravarRegistro is returned as is, and any exception it
            // raises reaches the caller, because this method has no catch.
            return Connection.GravarRegistro(NomeTabela, chave, parametros, isGravarLog);
        }
        /// <summary>
        /// Marks the header as excluded, then each of its items. The model is updated in memory
        /// first, so the caller sees IsExcluido, the date and the user name at once.
        /// </summary>
        public static bool Excluir(Entrada model)
        {
            try
            {
                Dictionary<string, object> chave = new()
                {
                    { nameof(Entrada.CodigoEntrada), model.CodigoEntrada }
                };

                // These fields are set before the database call and stay set even when
                // Connection.ExcluirRegistro reports failure.
                model.DataHoraExclusao = DateTime.Now;
                model.UsuarioExclusao.NomeUsuario = Usuario.NomeUsuario;
                model.IsExcluido = true;

                // Items are touched only when the header call succeeds. ListarItens returns
                // excluded and active items alike, so every item of the entry goes through
                // ExcluirItem.
                if (Connection.ExcluirRegistro(NomeTabela, chave))
                {
                    List<Entrada.Item> produtos = ListarItens(model.CodigoEntrada);
                    foreach (Entrada.Item produto in produtos)
                    {
                        // ExcluirItem builds its key from produto.Entrada.CodigoEntrada, and
                        // ListarItens does not fill that back-reference, so it is set here first.
                        produto.Entrada = model;
                        ExcluirItem(produto);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the header or item calls ends up here, and the items processed
                // before the failure keep their new state.
                Auxiliar.RecuperarErro(ex, true);
            }

            return true;
        }
        /// <summary>
        /// Mirror of Excluir: clears the exclusion on the header and, when that succeeds, on each
        /// item listed by ListarItens.
        /// </summary>
        public static bool Liberar(Entrada model)
        {
            try
            {
                Dictionary<string, object> chave = new()
                {
                    { nameof(Entrada.CodigoEntrada), model.CodigoEntrada }
                };

                // DateTime.MinValue is the value Definir reads as not excluded, so resetting to it
                // keeps the in-memory model consistent with a later reload.
                model.DataHoraExclusao = DateTime.MinValue;
                // The header clears only the user name, while LiberarItem replaces the whole
                // UsuarioExclusao object on each item.
                model.UsuarioExclusao.NomeUsuario = string.Empty;
                model.IsExcluido = false;

                if (Connection.LiberarRegistro(NomeTabela, chave))
                {
                    List<Entrada.Item> produtos = ListarItens(model.CodigoEntrada);
                    foreach (Entrada.Item produto in produtos)
                    {
                        produto.Entrada = model;
                        LiberarItem(produto);
                    }
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }

            return true;
        }
        /// <summary>
        /// Returns a fresh, empty Entrada when no row matches or the query fails, so callers cannot
        /// tell a missing entry from an error by the result alone.
        /// </summary>
        public static Entrada Recuperar(int codigoEntrada)
        {
            Entrada entrada = new();
            // The code is interpolated as an int, and Campos supplies the FROM and joins ahead of
            // this WHERE.
            string sql = $"SELECT {Campos} WHERE {NomeTabela}.{nameof(Entrada.CodigoEntrada)}={codigoEntrada}";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                // Only the first row is mapped. The joins in Campos are on single keys, so one
                // entry code is expected to produce one row.
                if (dt.Rows.Count > 0)
                {
                    entrada = Definir(dt.Rows[0]);
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }

            return entrada;

        }
        /// <summary>
        /// Lighter listing for browsing: it reads the header columns and the entity name, skips the
        /// user and operation joins, and fills only three invoice fields. Excluded entries are
        /// included and flagged.
        /// </summary>
        public static List<Entrada> Listar()
        {
            List<Entrada> retorno = [];
            // When RegistroEntidade is 0 the CASE shows Observacao in place of the entity name.
            // For example, an entry with no entity and the observation "Ajuste" lists with
            // "Ajuste" as its name. Rows are ordered with the highest CodigoEntrada first.
            string sql = $@"SELECT {NomeTabela}.*,
                            CASE {NomeTabela}.Registro{nameof(Entrada.Entidade)}
                                WHEN 0 THEN {NomeTabela}.{nameof(Entrada.Observacao)}
                                ELSE {EntidadesDAO.NomeTabela}.Nome{nameof(Entrada.Entidade)}
                                END as Nome{nameof(Entrada.Entidade)}
                            FROM {NomeTabela}
                            LEFT JOIN {EntidadesDAO.NomeTabela} ON {EntidadesDAO.NomeTabela}.{nameof(Entidade.CodigoEntidade)} = {NomeTabela}.Registro{nameof(Entrada.Entidade)}
                            ORDER BY {NomeTabela}.{nameof(Entrada.CodigoEntrada)} DESC";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    Entrada produto = new()
                    {
                        CodigoEntrada = Auxiliar.IsInt(dr[nameof(Entrada.CodigoEntrada)].ToString()),
                        Entidade = new()
                        {
                            CodigoEntidade = Auxiliar.IsInt(dr[$"Registro{nameof(Entrada.Entidade)}"].ToString()),
                            NomeEntidade = dr[$"Nome{nameof(Entrada.Entidade)}"].ToString()
                        },
                        DataHoraEntrada = Auxiliar.IsDate(dr[nameof(Entrada.DataHoraEntrada)].ToString()),
                        DataHoraExclusao = Auxiliar.IsDate(dr[nameof(NotaFiscal.DataHoraExclusao)].ToString()),
                        Observacao = dr[nameof(Entrada.Observacao)].ToString(),
                        NF = new()
                        {
                            ValorTotal = Auxiliar.IsDecimal(dr[nameof(NotaFiscal.ValorTotal)].ToString()),
                            DataHoraEmissao = Auxiliar.IsDate(dr[nameof(NotaFiscal.DataHoraEmissao)].ToString()),
                            Numero = Auxiliar.IsInt(dr[nameof(NotaFiscal.Numero)].ToString())
                        }
                    };

                    // Same rule as Definir: any exclusion date other than DateTime.MinValue sets
                    // IsExcluido.
                    if (!produto.DataHoraExclusao.Equals(DateTime.MinValue))
                        produto.IsExcluido = true;

                    retorno.Add(produto);
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }

            return retorno;
        }
        /// <summary>
        /// Recomputes the header totals from the entry's active items and returns the same instance
        /// it was given. An entry whose CodigoEntrada is 0 is returned untouched, since it has no
        /// stored items to read.
        /// </summary>
        public static Entrada RecuperarValoresEntrada(Entrada entrada)
        {
            if (entrada.CodigoEntrada != 0)
            {
                // These eight totals restart from zero because the loop adds into them.
                // ValorFrete, ValorSeguro and both base-of-calculation totals are not reset and
                // keep their current header values.
                entrada.NF.ValorICMS = entrada.NF.ValorICMSSubstituicao = entrada.NF.ValorIPI = entrada.NF.ValorPIS = entrada.NF.ValorCOFINS =
                    entrada.NF.ValorOutros = entrada.NF.ValorDesconto = entrada.NF.ValorMercadorias = 0;
                // Items with IsExcluido set are dropped, so excluded items do not count toward any
                // total.
                List<Entrada.Item> produtos = ListarItens(entrada.CodigoEntrada).Where(e => !e.IsExcluido).ToList();
                foreach (Entrada.Item registro in produtos)
                {
                    // An item whose ICMS CST code is "60" or "500" adds no ST value to the header,
                    // while its ICMS, IPI, PIS and COFINS values still count.
                    if (!registro.Imp.ICMSCST.CodigoCST.Equals("60") && !registro.Imp.ICMSCST.CodigoCST.Equals("500"))
                        entrada.NF.ValorICMSSubstituicao += registro.Imp.ICMSSTValor;
                    entrada.NF.ValorICMS += registro.Imp.ICMSValor;
                    entrada.NF.ValorIPI += registro.Imp.IPIValor;
                    entrada.NF.ValorPIS += registro.Imp.PISValor;
                    entrada.NF.ValorCOFINS += registro.Imp.COFINSValor;
                    entrada.NF.ValorOutros += registro.Acrescimo;
                    entrada.NF.ValorDesconto += registro.Desconto;
                    entrada.NF.ValorMercadorias += registro.Preco * registro.Quantidade;
                }
                // Worked example: item A has Preco 10, Quantidade 2, ST 3, CST "10" and Desconto
                // 1, and item B has Preco 5, Quantidade 4, ST 2, CST "60". With header Frete 5
                // this gives 40 + 3 + 5 + 0 + 0 - 1 + 0 = 47. PIS and COFINS are summed above but
                // are not part of this total.
                entrada.NF.ValorTotal = entrada.NF.ValorMercadorias + entrada.NF.ValorICMSSubstituicao + entrada.NF.ValorFrete +
                                        entrada.NF.ValorSeguro + entrada.NF.ValorOutros - entrada.NF.ValorDesconto + entrada.NF.ValorIPI;
            }

            return entrada;
        }
        /// <summary>
        /// Runs one query per entry in the list and returns one row per entry and CFOP pair, in the
        /// order of the input list. An error stops the loop, and the rows gathered before it are
        /// returned.
        /// </summary>
        public static List<Entrada.AgrupamentoCFOP> AgruparCFOPEntradas(List<Entrada> listaEntradas)
        {
            List<Entrada.AgrupamentoCFOP> retorno = [];
            try
            {
                foreach (Entrada nota in listaEntradas)
                {
                    // Each item's Preco times Quantidade is rounded to two places before the other
                    // values are added. For example, 3.333 × 3 = 9.999 rounds to 10.00, and with
                    // ST 1, IPI 0.5 and Desconto 0.5 the item adds 11.00. The LEFT JOIN returns
                    // one row with an empty CFOP for an entry that has no items.
                    string sql = $@"SELECT Entradas.Modelo, Entradas.Serie, Entradas.DataHoraEmissao DataEmissao, 
                                        Entradas.Numero, Entradas.Chave, EntradasItens.RegistroCFOP, 
                                        SUM( Round((EntradasItens.Preco * EntradasItens.Quantidade), 2) + EntradasItens.ICMSSTValor +
                                             EntradasItens.Acrescimo + EntradasItens.IPIValor - EntradasItens.Desconto) AS Valor 
                                    FROM Entradas
                                    LEFT JOIN EntradasItens ON EntradasItens.RegistroEntrada = Entradas.CodigoEntrada
                                    WHERE Entradas.CodigoEntrada = {nota.CodigoEntrada}
                                    GROUP BY
                                    Entradas.Modelo, Entradas.Serie, Entradas.DataHoraEmissao, Entradas.Numero, Entradas.Chave, EntradasItens.RegistroCFOP";
                    DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                    // DataEmissao is read through its alias in the SELECT, and RegistroCFOP is
                    // kept as text rather than parsed to an int.
                    foreach (DataRow dr in dt.Rows)
                    {
                        retorno.Add(new()
                        {
                            Modelo = Auxiliar.IsInt(dr[nameof(NotaFiscal.Modelo)].ToString()),
                            Serie = dr[nameof(NotaFiscal.Serie)].ToString(),
                            DataEmissao = Auxiliar.IsDate(dr[nameof(Entrada.AgrupamentoCFOP.DataEmissao)].ToString()),
                            Numero = Auxiliar.IsInt(dr[nameof(NotaFiscal.Numero)].ToString()),
                            Chave = dr[nameof(NotaFiscal.Chave)].ToString(),
                            RegistroCFOP = dr[$"Registro{nameof(CFOP)}"].ToString(),
                            Valor = Auxiliar.IsDecimal(dr[nameof(Entrada.AgrupamentoCFOP.Valor)].ToString()),
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
            return retorno;
        }
        /// <summary>
        /// Returns the stored XML of each entry whose DataHoraEntrada falls within the range, keyed
        /// by CodigoEntrada.
        /// </summary>
        public static Dictionary<int, string> ObterXmls(DateTime inicio, DateTime fim)
        {
            Dictionary<int, string> retorno = [];
            try
            {
                // Both bounds are inclusive and compared as full date-times, so a fim at midnight
                // excludes entries made later on that day. ListarNotasEntradas extends its end
                // bound for that reason.
                DataTable dt = (DataTable)Connection.ExecutarComando($@"SELECT {nameof(Entrada.CodigoEntrada)}, XML FROM {NomeTabela} WHERE DataHoraEntrada >= {Connection.Adt(inicio)} AND DataHoraEntrada <= {Connection.Adt(fim)}", Connection.TipoComando.ExecuteDataTable);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        int codigo = Auxiliar.IsInt(dr[nameof(Entrada.CodigoEntrada)].ToString());
                        string xml = dr[nameof(Entrada.XML)].ToString();
                        // Entries without XML, such as ones typed in by hand, are left out of the
                        // result.
                        if (!string.IsNullOrWhiteSpace(xml))
                            retorno.Add(codigo, xml);
                    }
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }

            return retorno;
        }

        //Itens
        private static Entrada.Item DefinirItem(DataRow dr)
        {
            // Maps one row from a query built on CamposItens. The unit carries only its name, and
            // NomeMercadoriaAgrupamento is set again below.
            Entrada.Item produto = new()
            {
                CodigoItem = Auxiliar.IsInt(dr[nameof(Entrada.Item.CodigoItem)].ToString()),
                Mercadoria = new()
                {
                    CodigoMercadoria = Auxiliar.IsInt(dr[$"Registro{nameof(Mercadoria)}"].ToString()),
                    NomeMercadoria = dr[nameof(Mercadoria.NomeMercadoria)].ToString(),
                    Unidade = new()
                    {
                        NomeUnidade = dr[nameof(Unidade.NomeUnidade)].ToString()
                    }
                },
                RegistroTamanho = dr[$"Registro{nameof(Tamanho)}"].ToString(),
                Quantidade = Auxiliar.IsDecimal(dr[nameof(Entrada.Item.Quantidade)].ToString()),
                Preco = Auxiliar.IsDecimal(dr[nameof(Entrada.Item.Preco)].ToString()),
                Desconto = Auxiliar.IsDecimal(dr[nameof(Entrada.Item.Desconto)].ToString()),
                Acrescimo = Auxiliar.IsDecimal(dr[nameof(Entrada.Item.Acrescimo)].ToString()),
                Seguro = Auxiliar.IsDecimal(dr[nameof(Entrada.Item.Seguro)].ToString()),
                Frete = Auxiliar.IsDecimal(dr[nameof(Entrada.Item.Frete)].ToString()),
                CFOP = new()
                {
                    CodigoCFOP = Auxiliar.IsInt(dr[$"Registro{nameof(CFOP)}"].ToString()),
                    NomeCFOP = dr[$"Nome{nameof(CFOP)}"].ToString()
                },
                NomeMercadoriaAgrupamento = dr[nameof(Mercadoria.NomeMercadoria)].ToString(),
                Imp = new()
                {
                    ICMSCST = new()
                    {
                        CodigoCST = dr[$"RegistroICMS{nameof(CST)}"].ToString(),
                        NomeCST = dr[$"NomeICMS{nameof(CST)}"].ToString()
                    },
                    ICMSBaseCalculo = Auxiliar.IsDecimal(dr[nameof(Imposto.ICMSBaseCalculo)].ToString()),
                    ICMSBaseValor = Auxiliar.IsDecimal(dr[nameof(Imposto.ICMSBaseValor)].ToString()),
                    ICMSAliquota = Auxiliar.IsDecimal(dr[nameof(Imposto.ICMSAliquota)].ToString()),
                    ICMSValor = Auxiliar.IsDecimal(dr[nameof(Imposto.ICMSValor)].ToString()),
                    ICMSModalidade = Auxiliar.IsInt(dr[nameof(Imposto.ICMSModalidade)].ToString()),
                    ICMSBaseCalculoReducao = Auxiliar.IsDecimal(dr[nameof(Imposto.ICMSBaseCalculoReducao)].ToString()),
                    ICMSAliquotaCredito = Auxiliar.IsDecimal(dr[nameof(Imposto.ICMSAliquotaCredito)].ToString()),
                    ICMSAliquotaDiferimento = Auxiliar.IsDecimal(dr[nameof(Imposto.ICMSAliquotaDiferimento)].ToString()),
                    ICMSSTBaseCalculo = Auxiliar.IsDecimal(dr[nameof(Imposto.ICMSSTBaseCalculo)].ToString()),
                    ICMSSTBaseValor = Auxiliar.IsDecimal(dr[nameof(Imposto.ICMSSTBaseValor)].ToString()),
                    ICMSSTAliquota = Auxiliar.IsDecimal(dr[nameof(Imposto.ICMSSTAliquota)].ToString()),
                    ICMSSTValor = Auxiliar.IsDecimal(dr[nameof(Imposto.ICMSSTValor)].ToString()),
                    ICMSSTModalidade = Auxiliar.IsInt(dr[nameof(Imposto.ICMSSTModalidade)].ToString()),
                    ICMSSTBaseCalculoReducao = Auxiliar.IsDecimal(dr[nameof(Imposto.ICMSSTBaseCalculoReducao)].ToString()),
                    ICMSSTMVA = Auxiliar.IsDecimal(dr[nameof(Imposto.ICMSSTMVA)].ToString()),
                    ICMSSTBaseCalculoRetido = Auxiliar.IsDecimal(dr[nameof(Imposto.ICMSSTBaseCalculoRetido)].ToString()),
                    PISCST = new()
                    {
                        CodigoCST = dr[$"RegistroPIS{nameof(CST)}"].ToString(),
                        NomeCST = dr[$"NomePIS{nameof(CST)}"].ToString()
                    },
                    PISBaseCalculo = Auxiliar.IsDecimal(dr[nameof(Imposto.PISBaseCalculo)].ToString()),
                    PISBaseValor = Auxiliar.IsDecimal(dr[nameof(Imposto.PISBaseValor)].ToString()),
                    PISAliquota = Auxiliar.IsDecimal(dr[nameof(Imposto.PISAliquota)].ToString()),
                    PISValor = Auxiliar.IsDecimal(dr[nameof(Imposto.PISValor)].ToString()),
                    COFINSCST = new()
                    {
                        CodigoCST = dr[$"RegistroCOFINS{nameof(CST)}"].ToString(),
                        NomeCST = dr[$"NomeCOFINS{nameof(CST)}"].ToString()
                    },
                    COFINSBaseCalculo = Auxiliar.IsDecimal(dr[nameof(Imposto.COFINSBaseCalculo)].ToString()),
                    COFINSBaseValor = Auxiliar.IsDecimal(dr[nameof(Imposto.COFINSBaseValor)].ToString()),
                    COFINSAliquota = Auxiliar.IsDecimal(dr[nameof(Imposto.COFINSAliquota)].ToString()),
                    COFINSValor = Auxiliar.IsDecimal(dr[nameof(Imposto.COFINSValor)].ToString()),
                    IPICST = new()
                    {
                        CodigoCST = dr[$"RegistroIPI{nameof(CST)}"].ToString(),
                        NomeCST= dr[$"NomeIPI{nameof(CST)}"].ToString(),
                    },
                    IPIBaseCalculo = Auxiliar.IsDecimal(dr[nameof(Imposto.IPIBaseCalculo)].ToString()),
                    IPIBaseValor = Auxiliar.IsDecimal(dr[nameof(Imposto.IPIBaseValor)].ToString()),
                    IPIAliquota = Auxiliar.IsDecimal(dr[nameof(Imposto.IPIAliquota)].ToString()),
                    IPIValor = Auxiliar.IsDecimal(dr[nameof(Imposto.IPIValor)].ToString()),
                },
                DataHoraExclusao = Auxiliar.IsDate(dr[nameof(Entrada.Item.DataHoraExclusao)].ToString()),
                UsuarioExclusao = new()
                {
                    CodigoUsuario = Auxiliar.IsInt(dr[$"Registro{nameof(Entrada.Item.UsuarioExclusao)}"].ToString()),
                    NomeUsuario = dr[$"Nome{nameof(Entrada.Item.UsuarioExclusao)}"].ToString(),
                }
            };

            // Subtotal is recomputed here rather than read from its stored column. For example,
            // Quantidade 3, Preco 10, Desconto 2, Acrescimo 1, Frete 4 and Seguro 0.5 give 30 - 2
            // + 1 + 4 + 0.5 = 33.5.
            produto.Subtotal = (produto.Quantidade * produto.Preco) - produto.Desconto + produto.Acrescimo + produto.Frete + produto.Seguro;
            produto.NomeMercadoriaAgrupamento = produto.Mercadoria.NomeMercadoria;

            // A size code is appended to the grouping name, so "Camisa" with size "M" becomes
            // "Camisa (M)". RegistroTamanho comes from ToString and is never null, so Trim is safe
            // to call.
            if (!produto.RegistroTamanho.Trim().Equals(string.Empty))
                produto.NomeMercadoriaAgrupamento += $" ({produto.RegistroTamanho})";

            // An item counts as excluded once its exclusion date differs from DateTime.MinValue,
            // the same rule Definir uses for the header.
            if (!produto.DataHoraExclusao.Equals(DateTime.MinValue))
                produto.IsExcluido = true;

            return produto;
        }
        /// <summary>
        /// Requires model.Entrada to be set. A new item (CodigoItem 0) receives the next code
        /// within its entry before the write, and that code stays on the model for the caller.
        /// </summary>
        public static bool GravarItem(Entrada.Item model, bool isGravarLog = true)
        {
            // The key is built before the new code is assigned below, so for a new item it carries
            // 0 and only the parameters carry the new code.
            Dictionary<string, object> chave = new()
            {
                { $"Registro{nameof(Entrada)}", model.Entrada.CodigoEntrada },
                {nameof(Entrada.Item.CodigoItem), model.CodigoItem }
            };

            if (model.CodigoItem.Equals(0))
            {
                // The WHERE limits Connection.RecuperarNovoCodigo to rows of this entry, so item
                // numbering runs per entry.
                model.CodigoItem = Connection.RecuperarNovoCodigo(NomeTabelaItens, nameof(Entrada.Item.CodigoItem),
                    $"WHERE Registro{nameof(Entrada)} = {model.Entrada.CodigoEntrada}"
                );
            }

            // Subtotal is written as the model holds it. DefinirItem ignores the stored value and
            // recomputes it on every read. Exclusion fields are not written here.
            Dictionary<string, object> parametros = new()
            {
                { $"Registro{nameof(Entrada)}", model.Entrada.CodigoEntrada },
                { nameof(Entrada.Item.CodigoItem), model.CodigoItem },
                { $"Registro{nameof(Mercadoria)}", model.Mercadoria.CodigoMercadoria },
                { $"Registro{nameof(Tamanho)}", model.RegistroTamanho },
                { nameof(Entrada.Item.Quantidade), model.Quantidade },
                { nameof(Entrada.Item.Preco), model.Preco },
                { nameof(Entrada.Item.Desconto), model.Desconto },
                { nameof(Entrada.Item.Acrescimo), model.Acrescimo },
                { nameof(Entrada.Item.Frete), model.Frete },
                { nameof(Entrada.Item.Seguro), model.Seguro},
                { nameof(Entrada.Item.Subtotal), model.Subtotal},
                { $"Registro{nameof(CFOP)}", model.CFOP.CodigoCFOP },
                { $"RegistroICMS{nameof(CST)}", model.Imp.ICMSCST.CodigoCST },
                { nameof(Imposto.ICMSBaseCalculo), model.Imp.ICMSBaseCalculo },
                { nameof(Imposto.ICMSBaseValor), model.Imp.ICMSBaseValor },
                { nameof(Imposto.ICMSAliquota), model.Imp.ICMSAliquota },
                { nameof(Imposto.ICMSValor), model.Imp.ICMSValor },
                { nameof(Imposto.ICMSModalidade), model.Imp.ICMSModalidade },
                { nameof(Imposto.ICMSBaseCalculoReducao), model.Imp.ICMSBaseCalculoReducao },
                { nameof(Imposto.ICMSAliquotaCredito), model.Imp.ICMSAliquotaCredito },
                { nameof(Imposto.ICMSAliquotaDiferimento), model.Imp.ICMSAliquotaDiferimento },
                { nameof(Imposto.ICMSSTBaseCalculo), model.Imp.ICMSSTBaseCalculo },
                { nameof(Imposto.ICMSSTBaseValor), model.Imp.ICMSSTBaseValor },
                { nameof(Imposto.ICMSSTAliquota), model.Imp.ICMSSTAliquota },
                { nameof(Imposto.ICMSSTValor), model.Imp.ICMSSTValor },
                { nameof(Imposto.ICMSSTModalidade), model.Imp.ICMSSTModalidade },
                { nameof(Imposto.ICMSSTBaseCalculoReducao), model.Imp.ICMSSTBaseCalculoReducao },
                { nameof(Imposto.ICMSSTMVA), model.Imp.ICMSSTMVA },
                { nameof(Imposto.ICMSSTBaseCalculoRetido), model.Imp.ICMSSTBaseCalculoRetido },
                { $"RegistroCOFINS{nameof(CST)}", model.Imp.COFINSCST.CodigoCST },
                { nameof(Imposto.COFINSBaseCalculo), model.Imp.COFINSBaseCalculo },
                { nameof(Imposto.COFINSBaseValor), model.Imp.COFINSBaseValor },
                { nameof(Imposto.COFINSAliquota), model.Imp.COFINSAliquota },
                { nameof(Imposto.COFINSValor), model.Imp.COFINSValor },
                { $"RegistroPIS{nameof(CST)}", model.Imp.PISCST.CodigoCST },
                { nameof(Imposto.PISBaseCalculo), model.Imp.PISBaseCalculo },
                { nameof(Imposto.PISBaseValor), model.Imp.PISBaseValor },
                { nameof(Imposto.PISAliquota), model.Imp.PISAliquota },
                { nameof(Imposto.PISValor), model.Imp.PISValor },
                { $"RegistroIPI{nameof(CST)}", model.Imp.IPICST.CodigoCST },
                { nameof(Imposto.IPIBaseCalculo), model.Imp.IPIBaseCalculo },
                { nameof(Imposto.IPIBaseValor), model.Imp.IPIBaseValor },
                { nameof(Imposto.IPIAliquota), model.Imp.IPIAliquota },
                { nameof(Imposto.IPIValor), model.Imp.IPIValor }
            };

            // The result of Connection.GravarRegistro is returned, and exceptions reach the caller
            // because there is no catch.
            return Connection.GravarRegistro(NomeTabelaItens, chave, parametros, isGravarLog);
        }
        public static List<Entrada.Item> ListarItens(int codigoEntrada)
        {
            List<Entrada.Item> retorno = [];
            // Excluded items are included, and callers filter on IsExcluido when they need only
            // active ones. Rows come highest CodigoItem first.
            string sql = $"SELECT {CamposItens} WHERE {NomeTabelaItens}.Registro{nameof(Entrada)} = {codigoEntrada} ORDER BY {NomeTabelaItens}.{nameof(Entrada.Item.CodigoItem)} DESC";
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    retorno.Add(DefinirItem(dr));
                }
            }
            catch (Exception ex)
            {
                // On a failure the items mapped before it are still returned.
                Auxiliar.RecuperarErro(ex, true);
            }

            return retorno;

        }
        /// <summary>
        /// Sets the in-memory exclusion date, user and flag, then asks Connection to mark the row.
        /// The model changes whatever the call returns.
        /// </summary>
        public static bool ExcluirItem(Entrada.Item model)
        {
            Dictionary<string, object> chave = new()
            {
                { $"Registro{nameof(Entrada)}", model.Entrada.CodigoEntrada },
                { nameof(Entrada.Item.CodigoItem), model.CodigoItem }
            };

            model.DataHoraExclusao = DateTime.Now;
            model.UsuarioExclusao.NomeUsuario = Usuario.NomeUsuario;
            model.IsExcluido = true;

            return Connection.ExcluirRegistro(NomeTabelaItens, chave);
        }
        /// <summary>
        /// Clears the in-memory exclusion, then asks Connection to release the row. Liberar calls
        /// it once for each item of an entry.
        /// </summary>
        public static bool LiberarItem(Entrada.Item model)
        {
            Dictionary<string, object> chave = new()
            {
                { $"Registro{nameof(Entrada)}", model.Entrada.CodigoEntrada },
                { nameof(Entrada.Item.CodigoItem), model.CodigoItem }
            };

            model.DataHoraExclusao = DateTime.MinValue;
            // A new object replaces the user, so its code and name both return to defaults. The
            // header version only empties the name.
            model.UsuarioExclusao = new();
            model.IsExcluido = false;

            return Connection.LiberarRegistro(NomeTabelaItens, chave);
        }

        /// <returns>Código da entrada ou 0 caso tenha ocorrido falha ao salvar</returns>
        public static int GravarImportacaoXML(Entrada entrada)
        {
            // Persists an Entrada built by AbrirXMLEntrada. It writes the header, then for each
            // item it makes sure the unit and merchandise exist, refreshes the cost and price in
            // every price table, and writes the item. It returns the new entry code, or 0 when the
            // header write fails or any step throws. Items written before a failure stay in the
            // database.
            try
            {
                // True when the configuration does not ask to disregard cost price. Existing
                // merchandise gets its price recalculated from markup only when this holds.
                bool isIgnorarPrecoCompra = !Configuracao.DesconsiderarPrecoCusto;
                // Zeroing the code discards the 1 that AbrirXMLEntrada uses as a success marker,
                // so the header is saved as a new row and a failed Gravar returns 0.
                entrada.CodigoEntrada = 0;
                entrada.DataHoraEntrada = DateTime.Now;

                //Gravar a nota
                if (Gravar(entrada, false))
                {
                    // The generated code is read right after the header write and before any other
                    // write in this method. Every later RecuperarAutoIncrement call likewise
                    // directly follows the write whose code it takes.
                    entrada.CodigoEntrada = Connection.RecuperarAutoIncrement();

                    //Gravar os itens
                    foreach (Entrada.Item item in entrada.Itens)
                    {
                        // A unit that is not found comes back with an empty code. It is then
                        // created with the XML unit code as both its code and its name, so the
                        // merchandise can reference it.
                        Unidade unidade = UnidadesDAO.Recuperar(item.Mercadoria.Unidade.CodigoUnidade);
                        if (unidade.CodigoUnidade.Equals(string.Empty))
                        {
                            unidade.CodigoUnidade = item.Mercadoria.Unidade.CodigoUnidade;
                            unidade.NomeUnidade = item.Mercadoria.Unidade.CodigoUnidade;
                            UnidadesDAO.Gravar(unidade);
                        }

                        bool isMercadoriaNova = false;
                        item.Entrada = entrada;
                        // Merchandise code 0 means AbrirXMLEntrada found no match. The merchandise
                        // is created with the invoice unit price as its cost, and the generated
                        // code is read back before the item uses it.
                        if (item.Mercadoria.CodigoMercadoria.Equals(0))
                        {
                            item.Mercadoria.TamanhoPadrao.CodigoTamanho = item.RegistroTamanho;
                            item.Mercadoria.PrecoCusto = item.Preco;
                            MercadoriasDAO.Gravar(item.Mercadoria);
                            item.Mercadoria.CodigoMercadoria = Connection.RecuperarAutoIncrement();
                            isMercadoriaNova = true;
                        }
                        else
                        {
                            // Existing merchandise is reloaded from the database and overwritten
                            // with the unit, cost and the type taken from the parsed item. The
                            // type is saved first because the reload would otherwise replace it.
                            int tipoMercadoria = item.Mercadoria.TipoMercadoria;
                            item.Mercadoria = MercadoriasDAO.Recuperar(item.Mercadoria.CodigoMercadoria.ToString());
                            //Não atualizar o tipo de mercadoria, isso é feito somente na se recuperar as informações dos XML's
                            item.Mercadoria.Unidade.CodigoUnidade = unidade.CodigoUnidade;
                            item.Mercadoria.TipoMercadoria = tipoMercadoria;
                            item.Mercadoria.PrecoCusto = item.Preco;
                            MercadoriasDAO.Gravar(item.Mercadoria);
                            // The size is set after the save, so it is not written to the
                            // merchandise. It is used only to pick the price-table row below.
                            item.Mercadoria.TamanhoPadrao.CodigoTamanho = item.RegistroTamanho;
                            // When the merchandise has an entry CFOP configured, it replaces the
                            // CFOP derived from the XML for this item.
                            if (item.Mercadoria.CFOPEntrada.CodigoCFOP > 0)
                                item.CFOP = item.Mercadoria.CFOPEntrada;
                        }

                        //Gravar os valores
                        foreach (TabelaPrecoMin tabela in TabelasPrecoDAO.ListarMin())
                        {
                            // One row per price table, looked up by merchandise and size. The
                            // returned object is given the item's identity, size and the invoice
                            // cost before it is saved.
                            Mercadoria mercadoriaTabela = TabelasPrecoDAO.RecuperarMercadoria(tabela.CodigoTabelaPreco, item.Mercadoria.CodigoMercadoria, item.Mercadoria.TamanhoPadrao.CodigoTamanho);
                            mercadoriaTabela.CodigoMercadoria = item.Mercadoria.CodigoMercadoria;
                            mercadoriaTabela.TamanhoPadrao = item.Mercadoria.TamanhoPadrao;
                            mercadoriaTabela.PrecoCusto = item.Preco;
                            if (isMercadoriaNova)
                            {
                                if (Configuracao.MarkupPadrao > 0)
                                {
                                    // New merchandise gets a price from the default markup when
                                    // that markup is positive. For example, cost 20 with markup 50
                                    // gives 20 + 20 × 50 / 100 = 30. With no default markup the
                                    // price from the table lookup is kept.
                                    mercadoriaTabela.Preco = mercadoriaTabela.PrecoCusto + (mercadoriaTabela.PrecoCusto * Configuracao.MarkupPadrao / 100);
                                    mercadoriaTabela.Markup = Configuracao.MarkupPadrao;
                                }
                            }
                            else
                            {
                                // Existing merchandise keeps its own markup and is repriced from
                                // the new cost only when that markup is positive and
                                // isIgnorarPrecoCompra is true. Otherwise only its cost changes.
                                if (mercadoriaTabela.Markup > 0 && isIgnorarPrecoCompra)
                                    mercadoriaTabela.Preco = mercadoriaTabela.PrecoCusto + (mercadoriaTabela.PrecoCusto * mercadoriaTabela.Markup / 100);
                            }
                            // The table is passed as a new object carrying only its code.
                            TabelasPrecoDAO.GravarMercadoria(new TabelaPreco { CodigoTabelaPreco = tabela.CodigoTabelaPreco }, mercadoriaTabela);
                        }

                        //Gravar o item
                        GravarItem(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
                // Resetting the code here makes any exception return 0, even when the header was
                // already written.
                entrada.CodigoEntrada = 0;
            }

            return entrada.CodigoEntrada;
        }
        /// <returns>Código da entidade ou 0 caso tenha ocorrido falha ao salvar</returns>
        public static int CriarFornecedorXML(Entrada entrada)
        {
            // Registers the emitter parsed by AbrirXMLEntrada as a supplier, together with its
            // address. The returned code is the generated one when the entity save succeeds, and
            // otherwise the code the entity already held.
            Entidade fornecedor = entrada.NF.Entidade;
            // Only '.', '-' and '/' are removed, so "12.345/6-7" becomes "1234567". Other
            // characters stay.
            fornecedor.CpfCnpj = fornecedor.CpfCnpj.Replace(".", string.Empty).Replace("-", string.Empty).Replace("/", string.Empty);
            fornecedor.Observacao = "Importado da NF " + entrada.NF.Numero.ToString();
            fornecedor.TipoEntidade = Entidade.Tipo.Fornecedor;
            // Falls back to the legal name when the XML had no trade name, since AbrirXMLEntrada
            // sets NomeEntidade only from xFant.
            if (fornecedor.NomeEntidade.Equals(string.Empty))
            {
                fornecedor.NomeEntidade = fornecedor.RazaoSocial;
            }

            // The address and city steps run only when the entity write succeeds, because the
            // address needs the generated entity code.
            if (EntidadesDAO.Gravar(fornecedor, true, false))
            {
                fornecedor.CodigoEntidade = Connection.RecuperarAutoIncrement();
                fornecedor.Endereco.Entidade.CodigoEntidade = fornecedor.CodigoEntidade;
                // The city is matched by its IBGE code. A code of 0 afterwards means no city was
                // found, and one is created from the XML name, code and state.
                fornecedor.Endereco.Cidade.CodigoCidade = CidadesDAO.RecuperarMinPorCodigoIBGE(fornecedor.Endereco.Cidade.CodigoIBGE).CodigoCidade;
                if (fornecedor.Endereco.Cidade.CodigoCidade.Equals(0))
                {
                    Cidade cidade = new()
                    {
                        NomeCidade = fornecedor.Endereco.Cidade.NomeCidade,
                        CodigoIBGE = fornecedor.Endereco.Cidade.CodigoIBGE,
                        Estado = fornecedor.Endereco.Cidade.Estado
                    };

                    if (CidadesDAO.Gravar(cidade))
                    {
                        fornecedor.Endereco.Cidade.CodigoCidade = Connection.RecuperarAutoIncrement();
                    }
                }

                // The generated address code is stored on the model so that
                // EntidadesDAO.DefinirEnderecoPrincipalEntidade can use it next. If this write
                // fails the code is left as it was.
                if (EnderecosDAO.Gravar(fornecedor.Endereco))
                {
                    fornecedor.Endereco.CodigoEndereco = Connection.RecuperarAutoIncrement();
                }

                //Definir endereço principal para a entidade
                EntidadesDAO.DefinirEnderecoPrincipalEntidade(fornecedor);
            }
            return fornecedor.CodigoEntidade;
        }
        //Executar Arquivos
        public static Entrada AbrirXMLEntrada(string diretorio)
        {
            // Returns an Entrada whose CodigoEntrada stays at its default when the file is missing
            // or parsing throws, and is 1 when every step completed. Elements are looked up by tag
            // name anywhere in the document, so when a tag repeats, the last occurrence wins for
            // single-valued fields.
            Entrada entrada = new();
            try
            {
                // A missing file returns the empty model without reporting an error.
                if (!File.Exists(diretorio))
                    return entrada;

                // With XmlResolver set to null, external DTDs and entities referenced by the file
                // are not fetched while loading.
                XmlDocument xmlDoc = new() { XmlResolver = null };
                xmlDoc.Load(diretorio);
                // The raw XML is kept on the entry so that Gravar stores it in the XML column.
                // ObterXmls and ListarNotasEntradas later read it back from there.
                entrada.XML = xmlDoc.InnerXml;

                XmlNodeList ide = xmlDoc.GetElementsByTagName("ide");
                XmlNodeList dest = xmlDoc.GetElementsByTagName("dest");

                // Dados da NF-e
                foreach (XmlNode nodeIde in ide)
                {
                    // nNF, mod, serie and natOp are read without null checks. If any is missing,
                    // the exception jumps to the catch and the success marker is never set.
                    entrada.NF.Numero = Auxiliar.IsInt(nodeIde["nNF"].InnerText);
                    entrada.NF.Modelo = Auxiliar.IsInt(nodeIde["mod"].InnerText);
                    entrada.NF.Serie = nodeIde["serie"].InnerText;
                    if (nodeIde["dhEmi"]?.InnerText != null)
                    {
                        entrada.NF.DataHoraEmissao = Auxiliar.IsDate(nodeIde["dhEmi"].InnerText);
                    }
                    // When dhSaiEnt is present it overwrites the value taken from dhEmi, so the
                    // exit or entry date takes precedence.
                    if (nodeIde["dhSaiEnt"]?.InnerText != null)
                    {
                        entrada.NF.DataHoraEmissao = Auxiliar.IsDate(nodeIde["dhSaiEnt"].InnerText);
                    }
                    entrada.NF.Operacao.NomeOperacao = nodeIde["natOp"].InnerText;
                }

                //Obter o cnpj de destinatário/remetente na tag dest
                foreach (XmlNode nodeDest in dest)
                {
                    // The recipient CNPJ is stored only when Auxiliar.IsCnpj accepts it, and is
                    // left unset otherwise.
                    string cnpjDestNFe = nodeDest["CNPJ"].InnerText.Trim();
                    if (Auxiliar.IsCnpj(cnpjDestNFe))
                        entrada.CnpjDestinatario = cnpjDestNFe;
                }

                //infNFe
                foreach (XmlNode infNFe in xmlDoc.GetElementsByTagName("infNFe"))
                {
                    // The Id attribute carries an "NFe" prefix before the access key. Removing it
                    // leaves only the key stored in Chave.
                    entrada.NF.Chave = infNFe.Attributes["Id"].Value.Replace("NFe", "");
                    entrada.NF.Mensagem = infNFe.Attributes["versao"].Value;
                }

                //dados do protNFe
                foreach (XmlNode infProt in xmlDoc.GetElementsByTagName("infProt"))
                {
                    entrada.NF.ProtocoloAutorizacao = infProt["nProt"].InnerText;
                    // tpAmb "1" is stored as "Produção", and any other value as "Homologação".
                    entrada.NF.Especie = infProt["tpAmb"].InnerText.Equals("1") ? "Produção" : "Homologação";
                }

                // Set when the emitter's state equals the state of the configured default city. It
                // decides below whether each CFOP is rewritten with a leading 1 or 2.
                bool isNotaFiscalInterna = false;
                // Dados do emitente
                foreach (XmlNode emit in xmlDoc.GetElementsByTagName("emit"))
                {
                    entrada.NF.Entidade.RazaoSocial = emit["xNome"].InnerText;
                    if (emit["xFant"] != null)
                    {
                        entrada.NF.Entidade.NomeEntidade = emit["xFant"].InnerText;
                    }

                    entrada.NF.Entidade.RGIE = emit["IE"].InnerText;

                    // CPF is checked first, so an emitter carrying both keeps the CPF.
                    if (emit["CPF"]?.InnerText != null)
                    {
                        entrada.NF.Entidade.CpfCnpj = emit["CPF"].InnerText;
                    }
                    else if (emit["CNPJ"]?.InnerText != null)
                    {
                        entrada.NF.Entidade.CpfCnpj = emit["CNPJ"].InnerText;
                    }

                    // This inner loop scans every enderEmit in the document rather than only those
                    // under the current emit. With a single emitter both loops run once.
                    foreach (XmlNode enderEmit in xmlDoc.GetElementsByTagName("enderEmit"))
                    {
                        entrada.NF.Entidade.Endereco.NomeEndereco = enderEmit["xLgr"].InnerText;
                        entrada.NF.Entidade.Endereco.Numero = enderEmit["nro"].InnerText;
                        entrada.NF.Entidade.Endereco.Bairro = enderEmit["xBairro"].InnerText;
                        entrada.NF.Entidade.Endereco.CEP = enderEmit["CEP"].InnerText;
                        entrada.NF.Entidade.Endereco.Cidade.NomeCidade = enderEmit["xMun"].InnerText;
                        entrada.NF.Entidade.Endereco.Cidade.Estado = enderEmit["UF"].InnerText;
                        entrada.NF.Entidade.Endereco.Cidade.CodigoIBGE = Auxiliar.IsInt(enderEmit["cMun"].InnerText);
                        if (enderEmit["fone"]?.InnerText != null)
                        {
                            entrada.NF.Entidade.Telefone = enderEmit["fone"].InnerText;
                        }

                        // The interstate flag compares the two state codes as exact strings.
                        if (enderEmit["UF"].InnerText == Configuracao.CidadePadrao.Estado)
                        {
                            isNotaFiscalInterna = true;
                        }
                    }
                }

                // Totais
                foreach (XmlNode total in xmlDoc.GetElementsByTagName("ICMSTot"))
                {
                    // XML decimals use a dot, and every decimal read in this file swaps it for a
                    // comma before Auxiliar.IsDecimal, so "1234.56" is passed as "1234,56". A
                    // missing total tag throws and ends the parse.
                    entrada.NF.ValorICMS = Auxiliar.IsDecimal(total["vICMS"].InnerText.Replace(".", ","));
                    entrada.NF.ValorICMSBaseCalculo = Auxiliar.IsDecimal(total["vBC"].InnerText.Replace(".", ","));
                    entrada.NF.ValorICMSSubstituicao = Auxiliar.IsDecimal(total["vST"].InnerText.Replace(".", ","));
                    entrada.NF.ValorICMSSubstituicaoBaseCalculo = Auxiliar.IsDecimal(total["vBCST"].InnerText.Replace(".", ","));
                    entrada.NF.ValorIPI = Auxiliar.IsDecimal(total["vIPI"].InnerText.Replace(".", ","));
                    entrada.NF.ValorMercadorias = Auxiliar.IsDecimal(total["vProd"].InnerText.Replace(".", ","));
                    entrada.NF.ValorFrete = Auxiliar.IsDecimal(total["vFrete"].InnerText.Replace(".", ","));
                    entrada.NF.ValorSeguro = Auxiliar.IsDecimal(total["vSeg"].InnerText.Replace(".", ","));
                    entrada.NF.ValorOutros = Auxiliar.IsDecimal(total["vOutro"].InnerText.Replace(".", ","));
                    entrada.NF.ValorDesconto = Auxiliar.IsDecimal(total["vDesc"].InnerText.Replace(".", ","));
                    entrada.NF.ValorTotal = Auxiliar.IsDecimal(total["vNF"].InnerText.Replace(".", ","));
                }

                List<Unidade> unidades = UnidadesDAO.Listar().Where(u => !u.IsExcluido).ToList();

                // Lookup list used to name the merchandise type of each product below.
                List<MercadoriaMin> tipoMercadorias = Auxiliar.ListarTiposMercadorias();

                // Produtos
                foreach (XmlNode det in xmlDoc.GetElementsByTagName("det"))
                {
                    // nItem from the XML becomes the item code, and the merchandise is looked up
                    // by passing the product description xProd.
                    Entrada.Item produto = new()
                    {
                        CodigoItem = Auxiliar.IsInt(det.Attributes["nItem"].Value),
                        Mercadoria = MercadoriasDAO.Recuperar(det["prod"]["xProd"].InnerText),
                    };
                    // Code 0 means nothing matched. The item then carries a new merchandise named
                    // after xProd, with a unit from uCom that GravarImportacaoXML creates when it
                    // does not yet exist.
                    if (produto.Mercadoria.CodigoMercadoria == 0)
                    {
                        produto.Mercadoria.NomeMercadoria = det["prod"]["xProd"].InnerText;
                        if (det["prod"]["uCom"]?.InnerText != null)
                        {
                            Unidade unidade = UnidadesDAO.Recuperar(det["prod"]["uCom"].InnerText);
                            // A unit that is not found comes back with an empty code. The XML code
                            // is put on it so the later save can create it under that code.
                            if (unidade.CodigoUnidade.Trim().Equals(string.Empty))
                            {
                                unidade.CodigoUnidade = det["prod"]["uCom"].InnerText;
                            }

                            produto.Mercadoria.Unidade = unidade;
                        }
                    }
                    produto.Mercadoria.NomeTipoMercadoria = tipoMercadorias.FirstOrDefault(x => x.CodigoMercadoria
                        .Equals(produto.Mercadoria.TipoMercadoria)).NomeMercadoria;

                    // Per-item freight, insurance, other charges and discount are optional in the
                    // XML and stay at their defaults when absent.
                    if (det["prod"]["vFrete"]?.InnerText != null)
                    {
                        produto.Frete = Auxiliar.IsDecimal(det["prod"]["vFrete"].InnerText.Replace(".", ","));
                    }
                    if (det["prod"]["vSeg"]?.InnerText != null)
                    {
                        produto.Seguro = Auxiliar.IsDecimal(det["prod"]["vSeg"].InnerText.Replace(".", ","));
                    }
                    if (det["prod"]["vOutro"]?.InnerText != null)
                    {
                        produto.Acrescimo = Auxiliar.IsDecimal(det["prod"]["vOutro"].InnerText.Replace(".", ","));
                    }
                    if (det["prod"]["vDesc"]?.InnerText != null)
                    {
                        produto.Desconto = Auxiliar.IsDecimal(det["prod"]["vDesc"].InnerText.Replace(".", ","));
                    }
                    // Preco and Quantidade come from the commercial unit fields, and Subtotal is
                    // taken from vProd as written in the XML rather than computed here.
                    produto.Preco = Auxiliar.IsDecimal(det["prod"]["vUnCom"].InnerText.Replace(".", ","));
                    produto.Quantidade = Auxiliar.IsDecimal(det["prod"]["qCom"].InnerText.Replace(".", ","));
                    produto.Subtotal = Auxiliar.IsDecimal(det["prod"]["vProd"].InnerText.Replace(".", ","));

                    // The first digit of the CFOP is replaced by 1 for an emitter in the same
                    // state and by 2 otherwise. For example, "5102" becomes 1102 or 2102.
                    string cfop = det["prod"]["CFOP"].InnerText;
                    if (cfop.Length > 0)
                    {
                        produto.CFOP.CodigoCFOP = isNotaFiscalInterna
                            ? Auxiliar.IsInt("1" + cfop.Remove(0, 1))
                            : Auxiliar.IsInt("2" + cfop.Remove(0, 1));
                    }
                    //Converter CFOP de bonificação para comercialização
                    if (produto.CFOP.CodigoCFOP.Equals(1405))
                        produto.CFOP.CodigoCFOP = 1403;
                    else if (produto.CFOP.CodigoCFOP.Equals(2405))
                        produto.CFOP.CodigoCFOP = 2403;

                    // Every imported product is flagged for stock control, whether it is new or
                    // existing.
                    produto.Mercadoria.isControlarEstoque = true;

                    if (det["prod"]["NCM"]?.InnerText != null)
                    {
                        produto.Mercadoria.NCM = det["prod"]["NCM"].InnerText;
                    }
                    if (det["prod"]["cEAN"]?.InnerText != null)
                    {
                        produto.Mercadoria.CodigoBarra = det["prod"]["cEAN"].InnerText;
                    }
                    if (det["prod"]["CEST"]?.InnerText != null)
                    {
                        produto.Mercadoria.CEST = det["prod"]["CEST"].InnerText;
                    }

                    // The ICMS group holds a single variant element, and FirstChild takes it
                    // whatever its name, so one set of checks covers every variant.
                    XmlNode icmsNode = det["imposto"]["ICMS"].FirstChild;
                    if (icmsNode != null)
                    {
                        if (icmsNode["CST"]?.InnerText != null)
                        {
                            produto.Imp.ICMSCST.CodigoCST = icmsNode["CST"].InnerText;
                        }
                        // CSOSN is read after CST, so it wins when a variant carries both.
                        if (icmsNode["CSOSN"]?.InnerText != null)
                        {
                            produto.Imp.ICMSCST.CodigoCST = icmsNode["CSOSN"].InnerText;
                        }
                        if (icmsNode["modBC"]?.InnerText != null)
                        {
                            produto.Imp.ICMSModalidade = Auxiliar.IsInt(icmsNode["modBC"].InnerText);
                        }
                        if (icmsNode["vBC"]?.InnerText != null)
                        {
                            // vBC is stored in ICMSBaseValor. ICMSBaseCalculo is not filled from
                            // the XML.
                            produto.Imp.ICMSBaseValor = Auxiliar.IsDecimal(icmsNode["vBC"].InnerText.Replace(".", ","));
                        }
                        if (icmsNode["pICMS"]?.InnerText != null)
                        {
                            produto.Imp.ICMSAliquota = Auxiliar.IsDecimal(icmsNode["pICMS"].InnerText.Replace(".", ","));
                        }
                        if (icmsNode["vICMS"]?.InnerText != null)
                        {
                            produto.Imp.ICMSValor = Auxiliar.IsDecimal(icmsNode["vICMS"].InnerText.Replace(".", ","));
                        }
                        if (icmsNode["pRedBC"]?.InnerText != null)
                        {
                            produto.Imp.ICMSBaseCalculoReducao = Auxiliar.IsDecimal(icmsNode["pRedBC"].InnerText.Replace(".", ","));
                        }
                        if (icmsNode["orig"]?.InnerText != null)
                        {
                            produto.Mercadoria.OrigemMercadoria = Auxiliar.IsInt(icmsNode["orig"].InnerText);
                        }
                        if (icmsNode["pICMSST"]?.InnerText != null)
                        {
                            produto.Imp.ICMSSTAliquota = Auxiliar.IsDecimal(icmsNode["pICMSST"].InnerText.Replace(".", ","));
                        }
                        if (icmsNode["vICMSST"]?.InnerText != null)
                        {
                            produto.Imp.ICMSSTValor = Auxiliar.IsDecimal(icmsNode["vICMSST"].InnerText.Replace(".", ","));
                        }
                        if (icmsNode["modBCST"]?.InnerText != null)
                        {
                            produto.Imp.ICMSSTModalidade = Auxiliar.IsInt(icmsNode["modBCST"].InnerText.Replace(".", ","));
                        }
                        if (icmsNode["vBCST"]?.InnerText != null)
                        {
                            produto.Imp.ICMSSTBaseValor = Auxiliar.IsDecimal(icmsNode["vBCST"].InnerText.Replace(".", ","));
                        }
                        if (icmsNode["pMVAST"]?.InnerText != null)
                        {
                            produto.Imp.ICMSSTMVA = Auxiliar.IsDecimal(icmsNode["pMVAST"].InnerText.Replace(".", ","));
                        }
                        if (icmsNode["pRedBCST"]?.InnerText != null)
                        {
                            produto.Imp.ICMSSTBaseCalculoReducao = Auxiliar.IsDecimal(icmsNode["pRedBCST"].InnerText.Replace(".", ","));
                        }
                    }
                    // COFINS can appear under one of four variants. Each is checked in turn, and a
                    // later one overwrites values set by an earlier one.
                    XmlElement cofinsAliqNode = (XmlElement)det["imposto"]["COFINS"]["COFINSAliq"];
                    if (cofinsAliqNode != null)
                    {
                        if (cofinsAliqNode["CST"]?.InnerText != null)
                        {
                            produto.Imp.COFINSCST.CodigoCST = cofinsAliqNode["CST"].InnerText;
                        }
                        if (cofinsAliqNode["vBC"]?.InnerText != null)
                        {
                            produto.Imp.COFINSBaseValor = Auxiliar.IsDecimal(cofinsAliqNode["vBC"].InnerText.Replace(".", ","));
                        }
                        if (cofinsAliqNode["pCOFINS"]?.InnerText != null)
                        {
                            produto.Imp.COFINSAliquota = Auxiliar.IsDecimal(cofinsAliqNode["pCOFINS"].InnerText.Replace(".", ","));
                        }
                        if (cofinsAliqNode["vCOFINS"]?.InnerText != null)
                        {
                            produto.Imp.COFINSValor = Auxiliar.IsDecimal(cofinsAliqNode["vCOFINS"].InnerText.Replace(".", ","));
                        }
                    }
                    // In the quantity-based variant the quantity base qBCProd fills
                    // COFINSBaseValor and the per-unit amount vAliqProd fills COFINSAliquota.
                    XmlElement cofinsQtdeNode = (XmlElement)det["imposto"]["COFINS"]["COFINSQtde"];
                    if (cofinsQtdeNode != null)
                    {
                        if (cofinsQtdeNode["CST"]?.InnerText != null)
                        {
                            produto.Imp.COFINSCST.CodigoCST = cofinsQtdeNode["CST"].InnerText;
                        }
                        if (cofinsQtdeNode["qBCProd"]?.InnerText != null)
                        {
                            produto.Imp.COFINSBaseValor = Auxiliar.IsDecimal(cofinsQtdeNode["qBCProd"].InnerText.Replace(".", ","));
                        }
                        if (cofinsQtdeNode["vAliqProd"]?.InnerText != null)
                        {
                            produto.Imp.COFINSAliquota = Auxiliar.IsDecimal(cofinsQtdeNode["vAliqProd"].InnerText.Replace(".", ","));
                        }
                        if (cofinsQtdeNode["vCOFINS"]?.InnerText != null)
                        {
                            produto.Imp.COFINSValor = Auxiliar.IsDecimal(cofinsQtdeNode["vCOFINS"].InnerText.Replace(".", ","));
                        }
                    }
                    XmlElement cofinsOutrNode = (XmlElement)det["imposto"]["COFINS"]["COFINSOutr"];
                    if (cofinsOutrNode != null)
                    {
                        if (cofinsOutrNode["CST"]?.InnerText != null)
                        {
                            produto.Imp.COFINSCST.CodigoCST = cofinsOutrNode["CST"].InnerText;
                        }
                        if (cofinsOutrNode["vBC"]?.InnerText != null)
                        {
                            produto.Imp.COFINSBaseValor = Auxiliar.IsDecimal(cofinsOutrNode["vBC"].InnerText.Replace(".", ","));
                        }
                        if (cofinsOutrNode["pCOFINS"]?.InnerText != null)
                        {
                            produto.Imp.COFINSAliquota = Auxiliar.IsDecimal(cofinsOutrNode["pCOFINS"].InnerText.Replace(".", ","));
                        }
                        if (cofinsOutrNode["vCOFINS"]?.InnerText != null)
                        {
                            produto.Imp.COFINSValor = Auxiliar.IsDecimal(cofinsOutrNode["vCOFINS"].InnerText.Replace(".", ","));
                        }
                    }
                    // The non-taxed variant carries only a CST, so the values stay at their
                    // defaults.
                    XmlElement cofinsNtNode = (XmlElement)det["imposto"]["COFINS"]["COFINSNT"];
                    if (cofinsNtNode != null)
                    {
                        if (cofinsNtNode["CST"]?.InnerText != null)
                        {
                            produto.Imp.COFINSCST.CodigoCST = cofinsNtNode["CST"].InnerText;
                        }
                    }

                    // PIS follows the same four-variant pattern as COFINS, including the
                    // quantity-based mapping of qBCProd and vAliqProd.
                    XmlElement pisAliqNode = (XmlElement)det["imposto"]["PIS"]["PISAliq"];
                    if (pisAliqNode != null)
                    {
                        if (pisAliqNode["CST"]?.InnerText != null)
                        {
                            produto.Imp.PISCST.CodigoCST = pisAliqNode["CST"].InnerText;
                        }
                        if (pisAliqNode["vBC"]?.InnerText != null)
                        {
                            produto.Imp.PISBaseValor = Auxiliar.IsDecimal(pisAliqNode["vBC"].InnerText.Replace(".", ","));
                        }
                        if (pisAliqNode["pPIS"]?.InnerText != null)
                        {
                            produto.Imp.PISAliquota = Auxiliar.IsDecimal(pisAliqNode["pPIS"].InnerText.Replace(".", ","));
                        }
                        if (pisAliqNode["vPIS"]?.InnerText != null)
                        {
                            produto.Imp.PISValor = Auxiliar.IsDecimal(pisAliqNode["vPIS"].InnerText.Replace(".", ","));
                        }
                    }
                    XmlElement pisQtdeNode = (XmlElement)det["imposto"]["PIS"]["PISQtde"];
                    if (pisQtdeNode != null)
                    {
                        if (pisQtdeNode["CST"]?.InnerText != null)
                        {
                            produto.Imp.PISCST.CodigoCST = pisQtdeNode["CST"].InnerText;
                        }
                        if (pisQtdeNode["qBCProd"]?.InnerText != null)
                        {
                            produto.Imp.PISBaseValor = Auxiliar.IsDecimal(pisQtdeNode["qBCProd"].InnerText.Replace(".", ","));
                        }
                        if (pisQtdeNode["vAliqProd"]?.InnerText != null)
                        {
                            produto.Imp.PISAliquota = Auxiliar.IsDecimal(pisQtdeNode["vAliqProd"].InnerText.Replace(".", ","));
                        }
                        if (pisQtdeNode["vPIS"]?.InnerText != null)
                        {
                            produto.Imp.PISValor = Auxiliar.IsDecimal(pisQtdeNode["vPIS"].InnerText.Replace(".", ","));
                        }
                    }
                    XmlElement pisOutrNode = (XmlElement)det["imposto"]["PIS"]["PISOutr"];
                    if (pisOutrNode != null)
                    {
                        if (pisOutrNode["CST"]?.InnerText != null)
                        {
                            produto.Imp.PISCST.CodigoCST = pisOutrNode["CST"].InnerText;
                        }
                        if (pisOutrNode["vBC"]?.InnerText != null)
                        {
                            produto.Imp.PISBaseValor = Auxiliar.IsDecimal(pisOutrNode["vBC"].InnerText.Replace(".", ","));
                        }
                        if (pisOutrNode["pPIS"]?.InnerText != null)
                        {
                            produto.Imp.PISAliquota = Auxiliar.IsDecimal(pisOutrNode["pPIS"].InnerText.Replace(".", ","));
                        }
                        if (pisOutrNode["vPIS"]?.InnerText != null)
                        {
                            produto.Imp.PISValor = Auxiliar.IsDecimal(pisOutrNode["vPIS"].InnerText.Replace(".", ","));
                        }
                    }
                    XmlElement pisNtNode = (XmlElement)det["imposto"]["PIS"]["PISNT"];
                    if (pisNtNode != null)
                    {
                        if (pisNtNode["CST"]?.InnerText != null)
                        {
                            produto.Imp.PISCST.CodigoCST = pisNtNode["CST"].InnerText;
                        }
                    }

                    // The IPI group is optional, so it is checked before its children are read,
                    // unlike the ICMS, COFINS and PIS groups.
                    if (det["imposto"]["IPI"] != null)
                    {
                        XmlElement iPITribNode = (XmlElement)det["imposto"]["IPI"]["IPITrib"];
                        if (iPITribNode != null)
                        {
                            if (iPITribNode["CST"]?.InnerText != null)
                            {
                                produto.Imp.IPICST.CodigoCST = iPITribNode["CST"].InnerText;
                            }
                            if (iPITribNode["vBC"]?.InnerText != null)
                            {
                                produto.Imp.IPIBaseValor = Auxiliar.IsDecimal(iPITribNode["vBC"].InnerText.Replace(".", ","));
                            }
                            if (iPITribNode["pIPI"]?.InnerText != null)
                            {
                                produto.Imp.IPIAliquota = Auxiliar.IsDecimal(iPITribNode["pIPI"].InnerText.Replace(".", ","));
                            }
                            if (iPITribNode["vIPI"]?.InnerText != null)
                            {
                                produto.Imp.IPIValor = Auxiliar.IsDecimal(iPITribNode["vIPI"].InnerText.Replace(".", ","));
                            }
                        }

                        XmlElement iPINTNode = (XmlElement)det["imposto"]["IPI"]["IPINT"];
                        if (iPINTNode != null)
                        {
                            if (iPINTNode["CST"]?.InnerText != null)
                            {
                                produto.Imp.IPICST.CodigoCST = iPINTNode["CST"].InnerText;
                            }
                        }
                    }
                    // Every det element becomes one item, including products not yet registered.
                    // Nothing is written to the database here apart from what the lookups
                    // themselves do.
                    entrada.Itens.Add(produto);
                }
                // Success marker: reached only when every step above completed.
                // GravarImportacaoXML sets the code back to 0 before saving.
                entrada.CodigoEntrada = 1;
            }
            catch (Exception ex)
            {
                // On any parse error the partly filled entry is returned with CodigoEntrada still
                // at its default.
                Auxiliar.RecuperarErro(ex, true);
            }
            return entrada;
        }
        /// <summary>
        /// Maps the access key to the stored XML for entries dated within the day range, skipping
        /// entries with an empty XML column.
        /// </summary>
        public static Dictionary<string, string> ListarNotasEntradas(DateTime periodoInicial, DateTime periodoFinal)
        {
            Dictionary<string, string> retorno = [];
            try
            {
                // The end date is pushed to 23:59:59 of the same day, so an end date at midnight
                // still covers that whole day. The column passes through
                // Connection.DataHoraParaDataSQL before the comparison.
                string sql = $@"SELECT e.CodigoEntrada,e.Chave, e.Xml as Xml 
                                    FROM {NomeTabela} AS e 
                                    WHERE {Connection.DataHoraParaDataSQL("e.DataHoraEntrada")} >= {Connection.Adt(periodoInicial)} 
                                        AND {Connection.DataHoraParaDataSQL("e.DataHoraEntrada")} <= {Connection.Adt(periodoFinal.AddHours(23).AddMinutes(59).AddSeconds(59))} 
                                        AND e.{nameof(Entrada.XML)} <> ''";
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    // Keys are access keys. A second entry with the same key makes Add throw, and
                    // the catch then returns only the pairs added before it.
                    retorno.Add(dr[nameof(NotaFiscal.Chave)].ToString(), dr[nameof(Entrada.XML)].ToString());
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
            return retorno;
        }

        /// <summary>
        /// Sets the CFOP on every item row of the given merchandise across all entries, excluded
        /// ones included. Errors go to Auxiliar.RecuperarErro and are not returned.
        /// </summary>
        public static void AtualizarCFOPMercadoria(int registroMercadoria, int registroCFOP)
        {
            try
            {
                Connection.ExecutarComando($"UPDATE {NomeTabelaItens} SET Registro{nameof(CFOP)} = {registroCFOP} WHERE Registro{nameof(Mercadoria)}={registroMercadoria}", Connection.TipoComando.ExecuteNonQuery);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
        }

    }
}
