/*
 * Reads, saves and deletes tax rules for fiscal groups, moving each between a database row and an
 * Imposto entity. Campos holds the shared select list, FROM and joins, so lookups only prepend
 * SELECT and append a WHERE clause, and both single-row lookups pass the first row to Definir for
 * mapping. Gravar and Excluir build column-to-value dictionaries and hand them to the shared
 * Connection helpers. The listing method runs its own lighter query and fills only the code and a
 * composed display name.
 */
using Advanced.Domain.Entities.Fiscal;
using System;
using System.Collections.Generic;
using System.Data;
using Advanced.Functions;

namespace Advanced.Repository.Fiscal
{
    public class ImpostosDAO
    {
        /// <summary>
        /// Table name, also used by the other queries here and public for other DAOs to reference
        /// in their own SQL.
        /// </summary>
        public static string NomeTabela { get; } = "Impostos";
        /// <summary>
        /// Starts at the column list and already includes FROM and the joins, so callers must write
        /// "SELECT " before it and may only append WHERE. The CST table is joined four times under
        /// separate aliases, each limited by its TipoCST value, so the ICMS, IPI, PIS and COFINS
        /// codes resolve to the right names and surface as NomeICMSCST and the other aliased
        /// columns. All joins are LEFT, so a rule whose CFOP, operation or CST has no match is
        /// still returned, with null names.
        /// </summary>
        private static string Campos { get; } = $@"{NomeTabela}.*,
            {OperacoesDAO.NomeTabela}.NomeOperacao,
            {CFOPsDAO.NomeTabela}.NomeCFOP,
            ICMSCST.NomeCST NomeICMSCST,
            IPICST.NomeCST NomeIPICST,
            PISCST.NomeCST NomePISCST,
            COFINSCST.NomeCST NomeCOFINSCST
            FROM {NomeTabela}
            LEFT JOIN {CFOPsDAO.NomeTabela} 
                    ON {CFOPsDAO.NomeTabela}.CodigoCFOP = {NomeTabela}.RegistroCFOP
            LEFT JOIN {OperacoesDAO.NomeTabela} 
                    ON {OperacoesDAO.NomeTabela}.CodigoOperacao = {NomeTabela}.RegistroOperacao
            LEFT JOIN {CSTsDAO.NomeTabela} ICMSCST
                    ON ICMSCST.TipoCST = {(int)CST.Tipo.ICMS} AND ICMSCST.CodigoCST = {NomeTabela}.RegistroICMSCST
            LEFT JOIN {CSTsDAO.NomeTabela} IPICST
                    ON IPICST.TipoCST = {(int)CST.Tipo.IPI} AND IPICST.CodigoCST = {NomeTabela}.RegistroIPICST
            LEFT JOIN {CSTsDAO.NomeTabela} PISCST
                    ON PISCST.TipoCST = {(int)CST.Tipo.PIS} AND PISCST.CodigoCST = {NomeTabela}.RegistroPISCST
            LEFT JOIN {CSTsDAO.NomeTabela} COFINSCST
                    ON COFINSCST.TipoCST = {(int)CST.Tipo.COFINS} AND COFINSCST.CodigoCST = {NomeTabela}.RegistroCOFINSCST";

        /// <summary>
        /// Relies on the aliased name columns produced by Campos, so it only fits rows from that
        /// query. A null name from an unmatched LEFT JOIN is DBNull, whose ToString gives an empty
        /// string. CST codes are kept as text, while the other codes and rates go through IsInt or
        /// IsDecimal.
        /// </summary>
        private static Imposto Definir(DataRow dr)
        {
            return new Imposto
            {
                GrupoFiscal = new GrupoFiscal
                {
                    CodigoGrupoFiscal = dr["RegistroGrupoFiscal"].ToString().IsInt()
                },
                CodigoImposto = dr["CodigoImposto"].ToString().IsInt(),
                PessoaFisicaJuridica = (Imposto.Pessoa)dr["PessoaFisicaJuridica"].ToString().IsInt(),
                Estado = dr["Estado"].ToString(),
                Operacao = new OperacaoMin
                {
                    CodigoOperacao = dr["RegistroOperacao"].ToString().IsInt(),
                    NomeOperacao = dr["NomeOperacao"].ToString()
                },
                CFOP = new CFOP
                {
                    CodigoCFOP = dr["RegistroCFOP"].ToString().IsInt(),
                    NomeCFOP = dr["NomeCFOP"].ToString()
                },
                ICMSCST = new CST
                {
                    CodigoCST = dr["RegistroICMSCST"].ToString(),
                    NomeCST = dr["NomeICMSCST"].ToString()
                },
                ICMSModalidade = dr["ICMSModalidade"].ToString().IsInt(),
                ICMSAliquota = dr["ICMSAliquota"].ToString().IsDecimal(),
                ICMSAliquotaCredito = dr["ICMSAliquotaCredito"].ToString().IsDecimal(),
                ICMSBaseCalculo = dr["ICMSBaseCalculo"].ToString().IsDecimal(),
                ICMSBaseCalculoReducao = dr["ICMSBaseCalculoReducao"].ToString().IsDecimal(),
                ICMSAliquotaDiferimento = dr["ICMSAliquotaDiferimento"].ToString().IsDecimal(),
                ICMSSTModalidade = dr["ICMSSTModalidade"].ToString().IsInt(),
                ICMSSTAliquota = dr["ICMSSTAliquota"].ToString().IsDecimal(),
                ICMSSTBaseCalculo = dr["ICMSSTBaseCalculo"].ToString().IsDecimal(),
                ICMSSTBaseCalculoReducao = dr["ICMSSTBaseCalculoReducao"].ToString().IsDecimal(),
                ICMSSTMVA = dr["ICMSSTMVA"].ToString().IsDecimal(),
                ICMSSTBaseCalculoRetido = dr["ICMSSTBaseCalculoRetido"].ToString().IsDecimal(),
                IPICST = new CST
                {
                    CodigoCST = dr["RegistroIPICST"].ToString(),
                    NomeCST = dr["NomeIPICST"].ToString()
                },
                IPIAliquota = dr["IPIAliquota"].ToString().IsDecimal(),
                IPIBaseCalculo = dr["IPIBaseCalculo"].ToString().IsDecimal(),
                PISCST = new CST
                {
                    CodigoCST = dr["RegistroPISCST"].ToString(),
                    NomeCST = dr["NomePISCST"].ToString()
                },
                PISAliquota = dr["PISAliquota"].ToString().IsDecimal(),
                PISBaseCalculo = dr["PISBaseCalculo"].ToString().IsDecimal(),
                COFINSCST = new CST
                {
                    CodigoCST = dr["RegistroCOFINSCST"].ToString(),
                    NomeCST = dr["NomeCOFINSCST"].ToString()
                },
                COFINSAliquota = dr["COFINSAliquota"].ToString().IsDecimal(),
                COFINSBaseCalculo = dr["COFINSBaseCalculo"].ToString().IsDecimal()
            };
        }
        /// <summary>
        /// CodigoImposto goes only in dcValores, apart from the data columns in dcCampos, and the
        /// hasGravarLog flag is passed through unchanged. Operacao, GrupoFiscal, CFOP and all four
        /// CST objects must be non-null, or building the dictionary throws NullReferenceException.
        /// </summary>
        public static bool Gravar(Imposto model, bool hasGravarLog = true)
        {
            Dictionary<string, object> dcValores = new()
            {
                { "CodigoImposto", model.CodigoImposto }
            };

            // Keys must match the Impostos column names exactly. Related entities are stored by
            // their codes in the Registro* columns, and PessoaFisicaJuridica is saved as its
            // enum's integer value.
            Dictionary<string, object> dcCampos = new()
            {
                { "PessoaFisicaJuridica", (int)model.PessoaFisicaJuridica },
                { "Estado", model.Estado },
                { "RegistroOperacao", model.Operacao.CodigoOperacao },
                { "RegistroGrupoFiscal", model.GrupoFiscal.CodigoGrupoFiscal },
                { "RegistroCFOP", model.CFOP.CodigoCFOP },
                { "RegistroICMSCST", model.ICMSCST.CodigoCST },
                { "ICMSModalidade", model.ICMSModalidade },
                { "ICMSAliquota", model.ICMSAliquota },
                { "ICMSAliquotaCredito", model.ICMSAliquotaCredito },
                { "ICMSBaseCalculo", model.ICMSBaseCalculo },
                { "ICMSBaseCalculoReducao", model.ICMSBaseCalculoReducao },
                { "ICMSAliquotaDiferimento", model.ICMSAliquotaDiferimento },
                { "ICMSSTModalidade", model.ICMSSTModalidade },
                { "ICMSSTAliquota", model.ICMSSTAliquota },
                { "ICMSSTBaseCalculo", model.ICMSSTBaseCalculo },
                { "ICMSSTBaseCalculoReducao", model.ICMSSTBaseCalculoReducao },
                { "ICMSSTMVA", model.ICMSSTMVA },
                { "ICMSSTBaseCalculoRetido", model.ICMSSTBaseCalculoRetido },
                { "RegistroIPICST", model.IPICST.CodigoCST },
                { "IPIAliquota", model.IPIAliquota },
                { "IPIBaseCalculo", model.IPIBaseCalculo },
                { "RegistroPISCST", model.PISCST.CodigoCST },
                { "PISAliquota", model.PISAliquota },
                { "PISBaseCalculo", model.PISBaseCalculo },
                { "RegistroCOFINSCST", model.COFINSCST.CodigoCST },
                { "COFINSAliquota", model.COFINSAliquota },
                { "COFINSBaseCalculo", model.COFINSBaseCalculo }
            };

            return Connection.GravarRegistro(NomeTabela, dcValores, dcCampos, hasGravarLog);
        }
        /// <summary>
        /// Only CodigoImposto is sent as the match condition, so no other field of the model needs
        /// to be filled.
        /// </summary>
        public static bool Excluir(Imposto model)
        {
            Dictionary<string, object> param = new()
            {
                { "CodigoImposto", model.CodigoImposto }
            };
            return Connection.ExcluirRegistro(NomeTabela, param);
        }
        /// <summary>
        /// If the query returns no row or throws, the method returns a new empty Imposto instead of
        /// null. Callers therefore cannot tell "not found" from "failed" by the return value.
        /// </summary>
        public static Imposto Recuperar(int codigoImposto)
        {
            Imposto model = new();
            // nameof(model.CodigoImposto) yields "CodigoImposto", which is also the column name,
            // and the number is written straight into the SQL text.
            string sql = $@"SELECT {Campos} WHERE {NomeTabela}.{nameof(model.CodigoImposto)}={codigoImposto}";
            try
            {
                DataTable dtDados = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                if (dtDados.Rows.Count > 0)
                {
                    model = Definir(dtDados.Rows[0]);
                }
            }
            catch (Exception ex)
            {
                // The exception is passed to RecuperarErro and not rethrown, so control falls
                // through to return the empty model.
                Auxiliar.RecuperarErro(ex, true);
            }
            return model;
        }
        /// <summary>
        /// codigoMercadoria is compared with RegistroGrupoFiscal and indicadorNaturezaOperacao with
        /// PessoaFisicaJuridica. Each column name is built as "Registro" plus nameof of the
        /// property, so renaming those properties changes the SQL. When several rules match, only
        /// the first row returned is used.
        /// </summary>
        public static Imposto RecuperarPorParametros(int codigoMercadoria, int indicadorNaturezaOperacao, string estado, int codigoOperacao)
        {
            Imposto model = new();
            // The string estado goes through Connection.At before it is placed in the SQL, unlike
            // the integer arguments, which are written in directly.
            string sql = $@"SELECT {Campos} WHERE {NomeTabela}.Registro{nameof(model.GrupoFiscal)}={codigoMercadoria}
                AND {NomeTabela}.{nameof(model.PessoaFisicaJuridica)}={indicadorNaturezaOperacao}
                AND {NomeTabela}.{nameof(model.Estado)}={Connection.At(estado)}
                AND {NomeTabela}.Registro{nameof(model.Operacao)}={codigoOperacao}";
            try
            {
                DataTable dtDados = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                if (dtDados.Rows.Count > 0)
                {
                    model = Definir(dtDados.Rows[0]);
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
            return model;
        }
        /// <summary>
        /// Each Imposto comes back with only CodigoImposto and NomeExibicao filled. If an exception
        /// is raised partway through, the rows already added are still returned.
        /// </summary>
        public static List<Imposto> ListarImpostosGruposFiscais(GrupoFiscal grupoFiscal)
        {
            List<Imposto> dcDados = new();
            // nameof(Imposto.Operacao.NomeOperacao) gives just "NomeOperacao", the unqualified
            // column read back below. Only the operations table is joined, so no CFOP or CST names
            // are loaded.
            string sql = $@"SELECT {NomeTabela}.{nameof(Imposto.CodigoImposto)}, {NomeTabela}.Registro{nameof(Imposto.GrupoFiscal)}, {NomeTabela}.{nameof(Imposto.Estado)}, 
                    {NomeTabela}.{nameof(Imposto.PessoaFisicaJuridica)}, {nameof(Imposto.Operacao.NomeOperacao)}
            FROM {NomeTabela}  
                LEFT JOIN {OperacoesDAO.NomeTabela} ON {OperacoesDAO.NomeTabela}.{nameof(Imposto.Operacao.CodigoOperacao)} = {NomeTabela}.Registro{nameof(Imposto.Operacao)}
			WHERE {NomeTabela}.Registro{nameof(Imposto.GrupoFiscal)} = {grupoFiscal.CodigoGrupoFiscal}";
            try
            {
                DataTable dtDados = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow dr in dtDados.Rows)
                {
                    // NomeExibicao joins operation name, state and person type with dashes. For
                    // example, "Venda", "SP" and a value equal to Pessoa.Fisica give "Venda-SP-F",
                    // and any other value gives "J". A missing operation yields an empty first
                    // part, such as "-SP-J".
                    dcDados.Add(new Imposto {
                        CodigoImposto = dr[nameof(Imposto.CodigoImposto)].ToString().IsInt(),
                        NomeExibicao = dr[nameof(Imposto.Operacao.NomeOperacao)].ToString() + "-" + dr[nameof(Imposto.Estado)].ToString() + "-" + (dr[nameof(Imposto.PessoaFisicaJuridica)].ToString().IsInt().Equals((int)Imposto.Pessoa.Fisica) ? "F" : "J")
                    });
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
            return dcDados;
        }
    }
}
