/*
 * Stores and reads discount records (abatimentos) tied to a finalization code and type, using the
 * shared helpers from Connection and SQL text built by interpolating values into the query. Gravar
 * maps an Abatimento into column dictionaries for GravarRegistro. The read methods join payment
 * forms and users, and turn each row into an Abatimento through Definir. Delete, transfer and
 * finalize operations select rows by RegistroFinalizacao, sometimes narrowed by TipoFinalizacao,
 * payment form, amount or client name. AtualizarAbatimentosFinalizados adds a row to
 * abatimentosfinalizados, computing its key as the current maximum plus one.
 */
using Advanced.Functions;
using Advanced.Domain.Entities.Financeiro;
using static Advanced.Repository.Connection;
using static Advanced.Functions.Auxiliar;
using Advanced.Domain.Entities.Vendas;
using System.Globalization;
using System.Data;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Repository.Estoque;
using Advanced.Domain.Entities.Enums.Vendas;

namespace Advanced.Repository.Vendas
{
    /// <summary>
    /// Holds no state; every member is static and works directly against the database through
    /// ExecutarComando.
    /// </summary>
    public class AbatimentosDAO
    {
        /// <summary> GRAVAR ABATIMENTO </summary>
        public static bool Gravar(Abatimento model, bool isGravarLog = true, bool isUpdate = false)
        {
            // The key dictionary always carries CodigoAbatimento, even when it is 0.
            Dictionary<string, Object> pks = new Dictionary<string, object>
            {
                { "CodigoAbatimento", model.CodigoAbatimento }
            };

            Dictionary<string, Object> campos = new();

            // With code 0, no value is sent for the CodigoAbatimento column.
            if( model.CodigoAbatimento > 0)
                campos.Add("CodigoAbatimento", model.CodigoAbatimento);

            campos.Add("RegistroFinalizacao", model.RegistroFinalizacao);
            campos.Add("DataHoraAbatimento", model.DataHoraAbatimento);
            campos.Add("NomeCliente", model.NomeCliente);
            campos.Add("ValorAbatido", model.ValorAbatido);
            campos.Add("ValorTotalPedido", model.ValorTotalPedido);
            // FormaPagamento and Usuario must be non-null here, since their codes are read without
            // checks.
            campos.Add("RegistroFormaPagamento", model.FormaPagamento.CodigoFormaPagamento);
            campos.Add("RegistroUsuario", model.Usuario.CodigoUsuario);
            // The enum is stored as its underlying int value.
            campos.Add("TipoFinalizacao", (int)model.TipoFinalizacao);
            campos.Add("isRetirarNoLocal", model.isRetirarNoLocal);
            campos.Add("isConcluido", model.isConcluido);

            // DateTime.MinValue stands for "not finalized yet", so the column is left out rather
            // than written with that value.
            if (model.DataHoraFinalizacao != DateTime.MinValue)
                campos.Add("DataHoraFinalizacao", model.DataHoraFinalizacao);

            // Saida must be non-null, and a code of 0 means no linked exit, so RegistroSaida is
            // then left out.
            if(!model.Saida.CodigoSaida.Equals(0))
                campos.Add("RegistroSaida", model.Saida.CodigoSaida);

            // The table name, key and field dictionaries and both flags go to GravarRegistro, and
            // its bool result is returned unchanged.
            return GravarRegistro("Abatimentos", pks, campos, isGravarLog, isUpdate);            
        }

        /// <summary>
        /// IFNULL turns an empty table's NULL maximum into 0, and an error gives -1, so callers can
        /// get -1, 0 or the highest existing value.
        /// </summary>
        private static int VerificarPKAbatimento(string nomeTabela, string id)
        {
            try
            {
                return Convert.ToInt32(ExecutarComando($"SELECT IFNULL(MAX({id}), 0) FROM {nomeTabela};", TipoComando.ExecuteScalar));
            }
            catch (Exception x)
            {
                RecuperarErro(x);
                return -1;
            }
        }

        private static string EscaparTexto(string texto)
        {
            // Backslashes and single quotes are doubled so the text can sit inside a single-quoted
            // SQL literal, for example a\b'c becomes a\\b''c; null input returns null through the
            // ?. operator.
            return texto?.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary> DEFINIR PARAMETROS </summary>
        private static Abatimento Definir(DataRow dr)
        {
            // The row must contain the joined columns NomeFormaPagamento, TipoFormaPagamentoNF,
            // isConvenio and NomeUsuario. Saida is not filled here, so callers that need it load
            // it separately. The ! marks only silence nullable warnings.
            return new Abatimento
            {
                CodigoAbatimento = IsInt(dr["CodigoAbatimento"].ToString())!,
                RegistroFinalizacao = IsInt(dr["RegistroFinalizacao"].ToString())!,
                NomeCliente = dr["NomeCliente"].ToString()!,
                FormaPagamento = new Abatimento.FormaPagamentoAbatimento
                {
                    CodigoFormaPagamento = IsInt(dr["RegistroFormaPagamento"].ToString())!,
                    NomeFormaPagamento = dr["NomeFormaPagamento"].ToString()!,
                    TipoFormaPagamentoNF = dr["TipoFormaPagamentoNF"].ToString()!,
                    isConvenio = IsBool(dr["isConvenio"].ToString())!
                },
                ValorAbatido = IsDecimal(dr["ValorAbatido"].ToString())!,
                ValorTotalPedido = IsDecimal(dr["ValorTotalPedido"].ToString())!,
                DataHoraAbatimento = IsDate(dr["DataHoraAbatimento"].ToString())!,
                DataHoraFinalizacao = IsDate(dr["DataHoraFinalizacao"].ToString())!,
                TipoFinalizacao = (TipoFinalizacao)IsInt(dr["TipoFinalizacao"].ToString())!,
                Usuario = new UsuarioMin
                {
                    CodigoUsuario = IsInt(dr["RegistroUsuario"].ToString())!,
                    NomeUsuario = dr["NomeUsuario"].ToString()!
                },
                isConcluido = IsBool(dr["isConcluido"].ToString())!,
                isRetirarNoLocal = IsBool(dr["isRetirarNoLocal"].ToString())!
            };
        }

        /// <summary> LISTAR ABATIMENTOS </summary>
        public static List<Abatimento> ListaAbatimentos(int codigo, TipoFinalizacao tipoFinalizacao = default)
        {
            // On no matching rows or on an error the caller gets an empty list, not null.
            List<Abatimento> lstModel = new();
            try
            {
                // The INNER JOINs drop any abatimento whose payment form or user row is missing.
                // With the default argument, the filter uses the enum's zero value.
                foreach (DataRow dr in ((DataTable)ExecutarComando($@"SELECT ca.*, 
                fp.NomeFormaPagamento, fp.TipoFormaPagamentoNF, fp.isConvenio,
                u.NomeUsuario, 
                u.NomeUsuario as NomeUsuarioExclusao
                FROM Abatimentos ca 
                INNER JOIN FormasPagamento fp ON ca.RegistroFormaPagamento = fp.CodigoFormaPagamento
                INNER JOIN Usuarios u ON ca.RegistroUsuario = u.CodigoUsuario
                WHERE ca.RegistroFinalizacao = {codigo} AND ca.TipoFinalizacao = {(int)tipoFinalizacao}", TipoComando.ExecuteDataTable)).Rows)
                {
                    lstModel.Add(Definir(dr));
                }
            }
            catch (Exception x)
            {
                RecuperarErro(x);
            }
            return lstModel;
        }

        public static Abatimento ListaAbatimentoPorSaida(int codigoSaida)
        {
            // This empty instance is returned when nothing matches or the query fails.
            Abatimento abatimento = new Abatimento();
            try
            {
                DataTable dtAbatimento = ((DataTable)ExecutarComando($@"SELECT ca.*, 
                fp.NomeFormaPagamento, fp.TipoFormaPagamentoNF, fp.isConvenio,
                u.NomeUsuario, 
                u.NomeUsuario as NomeUsuarioExclusao
                FROM Abatimentos ca 
                INNER JOIN FormasPagamento fp ON ca.RegistroFormaPagamento = fp.CodigoFormaPagamento
                INNER JOIN Usuarios u ON ca.RegistroUsuario = u.CodigoUsuario
                INNER JOIN Saidas as s ON ca.RegistroSaida = s.CodigoSaida
                WHERE s.CodigoSaida = {codigoSaida}", TipoComando.ExecuteDataTable));
                // Only the first matching row is used, and its Saida is then loaded through
                // SaidasDAO.Recuperar with the same code.
                if (dtAbatimento.Rows.Count > 0)
                {
                    abatimento = Definir(dtAbatimento.Rows[0]);
                    abatimento.Saida = SaidasDAO.Recuperar(codigoSaida);
                }
            }
            catch (Exception x)
            {
                RecuperarErro(x);
            }
            return abatimento;
        }

        public static void IncluirSaida(int codigoAbatimento, int codigoSaida)
        {
            try
            {
                // The returned table is not read; only the update's effect on RegistroSaida
                // matters.
                DataTable dtAbatimento = ((DataTable)ExecutarComando($@"UPDATE Abatimentos set RegistroSaida = {codigoSaida} WHERE CodigoAbatimento = {codigoAbatimento}", TipoComando.ExecuteDataTable));                
            }
            catch (Exception x)
            {
                RecuperarErro(x);
            }
        }

        public static Abatimento ObterAbatimento(int registroFinalizacao, int registroFormaPagamento, decimal valor)
        {
            // An empty Abatimento is returned when no row matches the three criteria.
            Abatimento lstModel = new();
            try
            {
                // The LEFT JOINs keep abatimentos that have no payment form or user row. The
                // amount is written using the current culture with any comma turned into a dot, so
                // 12,50 becomes 12.50, and the match on the amount must be exact.
                DataTable dtAbatimento = ((DataTable)ExecutarComando($@"SELECT a.*, f.*, u.NomeUsuario 
                                    FROM Abatimentos AS a 
                                    LEFT JOIN formaspagamento AS f 
                                    on a.RegistroFormaPagamento = f.CodigoFormaPagamento
                                    LEFT JOIN usuarios AS u
                                    on a.RegistroUsuario = u.CodigoUsuario
                                    WHERE a.RegistroFinalizacao = {registroFinalizacao} 
                                        AND a.RegistroFormaPagamento = {registroFormaPagamento}
                                        AND a.ValorAbatido = {valor.ToString().Replace(',', '.')}
                                    LIMIT 1", TipoComando.ExecuteDataTable));
                if (dtAbatimento.Rows.Count > 0)
                {
                    lstModel = Definir(dtAbatimento.Rows[0]);
                }
            }
            catch (Exception x)
            {
                RecuperarErro(x);
            }
            return lstModel;
        }

        /// <summary>
        /// Removes every abatimento for the finalization code and type; the type is passed as a
        /// plain int, not as the enum.
        /// </summary>
        public static void Excluir(int registroFinalizacao, int tipoFinalizacao)
        {
            try
            {
                ExecutarComando($"DELETE FROM abatimentos WHERE RegistroFinalizacao = {registroFinalizacao} AND TipoFinalizacao = {tipoFinalizacao}", TipoComando.ExecuteNonQuery);
            }
            catch (Exception x)
            {
                RecuperarErro(x);
            }
        }

        public static void ExcluirPorPedido(int registroPedido)
        {
            try
            {
                // Filters on the finalization code only, so rows of every TipoFinalizacao with
                // that code are removed.
                ExecutarComando($"DELETE FROM abatimentos WHERE RegistroFinalizacao = {registroPedido}", TipoComando.ExecuteNonQuery);
            }
            catch (Exception x)
            {
                RecuperarErro(x);
            }
        }

        public static void Excluir(FormaPagamento pagamento, string nomeCliente = "")
        {
            try
            {
                // The en-US culture gives a dot decimal separator, for example 7.5m becomes 7.5,
                // so the number reads correctly in SQL.
                string valorParametro = pagamento.Valor.ToString(CultureInfo.CreateSpecificCulture("en-US"));
                // With the default nomeCliente of "", only rows whose client name is an empty
                // string match.
                ExecutarComando(@$"DELETE FROM abatimentos 
                                    WHERE RegistroFormaPagamento = {pagamento.CodigoFormaPagamento}
                                    AND ValorAbatido = {valorParametro}
                                    AND NomeCliente = '{EscaparTexto(nomeCliente)}'", TipoComando.ExecuteNonQuery);
            }
            catch (Exception x)
            {
                RecuperarErro(x);
            }
        }

        public static bool FinalizarAbatimento(Abatimento abatimento)
        {
            bool retornoOperacao = false;
            // The flag is turned into 1 or 0 for the SQL text.
            int isConcluido = abatimento.isConcluido ? 1 : 0;
            try
            {
                string nomeCliente = EscaparTexto(abatimento.NomeCliente);
                // LIKE treats any % or _ in the name as a wildcard. The scalar is the first column
                // of the first matching row, converted to int and used as the id.
                int? idAbatimento = Convert.ToInt32(ExecutarComando(@$"SELECT * FROM Abatimentos WHERE RegistroFinalizacao = {abatimento.RegistroFinalizacao} AND TipoFinalizacao = {(int)abatimento.TipoFinalizacao} AND NomeCliente LIKE '{nomeCliente}' LIMIT 1", TipoComando.ExecuteScalar));
                // The update runs only when a positive id came back; otherwise the method returns
                // false without changing anything.
                if (idAbatimento > 0)
                {
                    ExecutarComando($@"UPDATE Abatimentos
                                        SET NomeCliente = '{nomeCliente}', 
                                            RegistroFormaPagamento = {abatimento.FormaPagamento.CodigoFormaPagamento},
                                            isConcluido = {isConcluido},
                                            DataHoraFinalizacao = {Adth(abatimento.DataHoraFinalizacao)}
                                        WHERE CodigoAbatimento = {idAbatimento}", TipoComando.ExecuteNonQuery);
                    // True means the UPDATE was issued; a failure inside it is passed to
                    // RecuperarErro before this line, so the method then returns false.
                    retornoOperacao = true;
                }
            }
            catch (Exception x)
            {
                RecuperarErro(x);
            }
            return retornoOperacao;
        }

        public static void AtualizarAbatimentosFinalizados(Abatimento abatimento)
        {
            Abatimento.AbatimentoFinalizado abatimentoFinalizado = new Abatimento.AbatimentoFinalizado();
            // A null abatimento or one with code 0 is skipped silently, and nothing is inserted.
            if (abatimento != null && abatimento.CodigoAbatimento != 0)
            {
                // The new key is the maximum plus one: a maximum of 41 gives 42, an empty table
                // (0) gives 1, and an error (-1) gives 0, which the next check raises to 1.
                int codigoIncremental = VerificarPKAbatimento("abatimentosfinalizados", "CodigoAbatimentoFinalizado");
                codigoIncremental = ++codigoIncremental;
                int pk = codigoIncremental >= 1 ? codigoIncremental : 1;

                abatimentoFinalizado.RegistroAbatimento = abatimento.CodigoAbatimento;
                // Saida must be non-null here, because its code is read outside the try block.
                abatimentoFinalizado.RegistroSaida = abatimento.Saida.CodigoSaida;
                // Only a concluded discount records a payment, equal to the total minus the
                // discount, so 100 total with 30 abated gives 70; otherwise 0 is stored.
                abatimentoFinalizado.ValorPago = abatimento.isConcluido ? abatimento.ValorTotalPedido - abatimento.ValorAbatido : 0;
                abatimentoFinalizado.isConcluido = abatimento.isConcluido;

                try
                {                    
                    ExecutarComando($@"INSERT INTO abatimentosfinalizados
                                            (CodigoAbatimentoFinalizado, 
                                             RegistroAbatimento, 
                                             RegistroSaida, 
                                             ValorPago, 
                                             isConcluido) 
                                            VALUES( {pk},  
                                                    {abatimentoFinalizado.RegistroAbatimento},  
                                                    {abatimentoFinalizado.RegistroSaida},  
                                                    {abatimentoFinalizado.ValorPago.ToString(CultureInfo.CreateSpecificCulture("en-US"))},  
                                                    {(abatimentoFinalizado.isConcluido ? 1 : 0)})", TipoComando.ExecuteNonQuery);
                }
                catch (Exception x)
                {
                    RecuperarErro(x);
                }
            }
        }

        /// <summary>
        /// Returns every abatimento with no filter, or an empty list on error.
        /// </summary>
        public static List<Abatimento> ListarAbatimentos()
        {
            List<Abatimento> lstModel = new();
            try
            {
                DataTable dtAbatimento = ((DataTable)ExecutarComando(@$"SELECT a.*, f.*, u.NomeUsuario 
                                    FROM Abatimentos AS a 
                                    LEFT JOIN formaspagamento AS f 
                                    on a.RegistroFormaPagamento = f.CodigoFormaPagamento
                                    LEFT JOIN usuarios AS u
                                    on a.RegistroUsuario = u.CodigoUsuario", TipoComando.ExecuteDataTable));
                if (dtAbatimento.Rows.Count > 0)
                {
                    foreach (DataRow dr in dtAbatimento.Rows)
                    {
                        lstModel.Add(Definir(dr));
                    }
                }
            }
            catch (Exception x)
            {
                RecuperarErro(x);
            }
            return lstModel;
        }

        public static void TransferirAbatimento(int registroFinalizacao, int numeroComanda)
        {
            try
            {
                // Only rows with TipoFinalizacao 0 move from the old finalization code to
                // numeroComanda; rows of other types keep their code.
                ExecutarComando(@$"UPDATE abatimentos SET RegistroFinalizacao = {numeroComanda} 
                WHERE RegistroFinalizacao = {registroFinalizacao} AND TipoFinalizacao = 0 ", TipoComando.ExecuteNonQuery);
            }
            catch (Exception x)
            {
                RecuperarErro(x);
            }
        }
    }
}
