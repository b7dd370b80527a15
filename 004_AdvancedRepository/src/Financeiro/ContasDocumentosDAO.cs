/*
 * Stores and reads the payment documents recorded against a Conta. ContasDAO subtracts the sum of
 * their non-deleted Valor from the account value to get the remaining balance. Gravar takes a new
 * code when the model has none and writes the row. ListarPorConta joins the payment form and the
 * deleting user's names, and maps each row through Definir. Excluir and Liberar mark or unmark
 * deletion both in the database and on the passed model.
 */
using Advanced.Functions;
using System;
using System.Collections.Generic;
using System.Data;

namespace Advanced.Repository.Financeiro
{
    public class ContasDocumentosDAO
    {
        #region Geral
        public static string NomeTabela { get; } = "ContasDocumentos";

        /// <summary>
        /// Uses the aliases c, f and u, which must match the FROM and JOIN aliases in
        /// ListarPorConta. NomeUsuario is renamed NomeUsuarioExclusao, the name Definir reads.
        /// </summary>
        public static readonly string COLUNAS_CONTAS_DOCUMENTOS = @"c.CodigoDocumento,
                                                                    c.RegistroConta,
                                                                    c.RegistroFormaPagamento,
                                                                    c.DataHoraDocumento,
                                                                    c.Desconto,
                                                                    c.Acrescimo,
                                                                    c.Valor,
                                                                    c.isCobrado,
                                                                    c.DataHoraExclusao,
                                                                    c.RegistroUsuarioExclusao,
                                                                    f.NomeFormaPagamento,
                                                                    u.NomeUsuario as NomeUsuarioExclusao";

        /// <summary>
        /// A DBNull isCobrado becomes false, and any other value goes through Convert.ToBoolean.
        /// IsExcluido is set when the parsed exclusion date is not DateTime.MinValue.
        /// </summary>
        private static Domain.Entities.Financeiro.Conta.Documento Definir(DataRow dr)
        {
            Domain.Entities.Financeiro.Conta.Documento documento = new Domain.Entities.Financeiro.Conta.Documento()
            {
                CodigoDocumento = Auxiliar.IsInt(dr["CodigoDocumento"].ToString()),
                DataHoraDocumento = Auxiliar.IsDate(dr["DataHoraDocumento"].ToString()),
                Conta = new Domain.Entities.Financeiro.ContaMin()
                {
                    CodigoConta = Auxiliar.IsInt(dr["RegistroConta"].ToString()),
                },
                FormaPagamento = new Domain.Entities.Financeiro.FormaPagamentoMin()
                {
                    CodigoFormaPagamento = Auxiliar.IsInt(dr["RegistroFormaPagamento"].ToString()),
                    NomeFormaPagamento = dr["NomeFormaPagamento"].ToString()
                },
                Desconto = Auxiliar.IsDecimal(dr["Desconto"].ToString()),
                Acrescimo = Auxiliar.IsDecimal(dr["Acrescimo"].ToString()),
                Valor = Auxiliar.IsDecimal(dr["Valor"].ToString()),
                isCobrado = !(dr["isCobrado"] is DBNull) && Convert.ToBoolean(dr["isCobrado"]),
                DataHoraExclusao = Auxiliar.IsDate(dr["DataHoraExclusao"].ToString()),
                UsuarioExclusao = new Domain.Entities.Cadastros.UsuarioMin()
                {
                    CodigoUsuario = Auxiliar.IsInt(dr["RegistroUsuarioExclusao"].ToString()),
                    NomeUsuario = dr["NomeUsuarioExclusao"].ToString()
                }
            };

            if (!documento.DataHoraExclusao.Equals(DateTime.MinValue))
                documento.IsExcluido = true;

            return documento;
        }
        #endregion

        #region CRUD

        /// <summary>
        /// A zero code is replaced by Connection.RecuperarNovoCodigo and written back into the
        /// model, so the caller sees the assigned code. The exclusion fields are not part of the
        /// write.
        /// </summary>
        public static bool Gravar(Domain.Entities.Financeiro.Conta.Documento model)
        {
            if (model.CodigoDocumento.Equals(0))
                model.CodigoDocumento = Connection.RecuperarNovoCodigo(NomeTabela, "CodigoDocumento", "");

            Dictionary<string, object> dadosGravacao = new()
            {
                { "CodigoDocumento", model.CodigoDocumento },
                { "RegistroConta", model.Conta.CodigoConta },
                { "RegistroFormaPagamento", model.FormaPagamento.CodigoFormaPagamento },
                { "DataHoraDocumento", model.DataHoraDocumento },
                { "Desconto", model.Desconto },
                { "Acrescimo", model.Acrescimo },
                { "Valor", model.Valor },
                { "isCobrado", model.isCobrado },
            };

            // Passes an empty where dictionary, so the record is identified only by the
            // CodigoDocumento inside the values.
            return Connection.GravarRegistro(NomeTabela, new(), dadosGravacao, false);
        }

        /// <summary>
        /// Has no DataHoraExclusao filter, so deleted documents are returned too, marked through
        /// IsExcluido. Joins are left joins, so a document with no payment form or deleting user
        /// still appears.
        /// </summary>
        public static List<Domain.Entities.Financeiro.Conta.Documento> ListarPorConta(int codigoConta)
        {
            List<Domain.Entities.Financeiro.Conta.Documento> l = new List<Domain.Entities.Financeiro.Conta.Documento>();

            string sql = $@"SELECT {COLUNAS_CONTAS_DOCUMENTOS} 
                            FROM {NomeTabela} AS c
                            LEFT JOIN FormasPagamento AS f 
                                ON c.RegistroFormaPagamento = f.CodigoFormaPagamento
                            LEFT JOIN Usuarios AS u 
                                ON c.RegistroUsuarioExclusao = u.CodigoUsuario
                            WHERE c.RegistroConta = {codigoConta}";

            try
            {
                foreach (DataRow dr in ((DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable)).Rows)
                {
                    l.Add(Definir(dr));
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return l;
        }

        /// <summary>
        /// Copies both the code and the name of the current user into the model, stamps the local
        /// time and sets IsExcluido before calling ExcluirRegistro.
        /// </summary>
        public static bool Excluir(Domain.Entities.Financeiro.Conta.Documento model)
        {
            Dictionary<string, object> dadosWhere = new()
            {
                { "CodigoDocumento", model.CodigoDocumento },
            };
            model.UsuarioExclusao.CodigoUsuario = ((Domain.Entities.Cadastros.UsuarioMin)Domain.Entities.Parametros.Usuario).CodigoUsuario;
            model.UsuarioExclusao.NomeUsuario = ((Domain.Entities.Cadastros.UsuarioMin)Domain.Entities.Parametros.Usuario).NomeUsuario;
            model.DataHoraExclusao = DateTime.Now;
            model.IsExcluido = true;
            return Connection.ExcluirRegistro(NomeTabela, dadosWhere);
        }

        /// <summary>
        /// Resets the user code, the exclusion date and IsExcluido on the model, then calls
        /// LiberarRegistro for the same document code.
        /// </summary>
        public static bool Liberar(Domain.Entities.Financeiro.Conta.Documento model)
        {
            Dictionary<string, object> dadosWhere = new()
            {
                { "CodigoDocumento", model.CodigoDocumento },
            };
            model.UsuarioExclusao.CodigoUsuario = 0;
            model.DataHoraExclusao = DateTime.MinValue;
            model.IsExcluido = false;
            return Connection.LiberarRegistro(NomeTabela, dadosWhere);
        }

        #endregion
    }
}
