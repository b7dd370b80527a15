/*
 * Maps the CFOPs table to CFOP objects. Definir turns one DataRow into a model. Listar and
 * Recuperar build SELECT text from CamposMin, run it through Connection.ExecutarComando and pass
 * each row to Definir, while Gravar hands key and value dictionaries to Connection.GravarRegistro.
 * Read errors go to Auxiliar.RecuperarErro, so readers get an empty list or a blank model instead
 * of an exception.
 */
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using System;
using System.Collections.Generic;
using System.Data;

namespace Advanced.Repository.Fiscal
{
    public class CFOPsDAO
    {
        static public string NomeTabela { get; } = "CFOPs";

        /// <summary>
        /// Expands to "CFOPs.* FROM CFOPs", so callers prefix "SELECT " and may append a WHERE
        /// clause.
        /// </summary>
        static private string CamposMin { get; } = NomeTabela + ".* FROM " + NomeTabela;

        private static CFOP Definir(DataRow dr)
        {
            CFOP model = new();

            model.CodigoCFOP = Auxiliar.IsInt(dr[nameof(model.CodigoCFOP)].ToString());
            model.NomeCFOP = dr[nameof(model.NomeCFOP)].ToString();
            // Display text joins code and name with a dash: code 5102 and name "Venda" become
            // "5102-Venda".
            model.NomeExibicao = dr[nameof(model.CodigoCFOP)].ToString() + "-" + dr[nameof(model.NomeCFOP)].ToString();

            return model;
        }

        public static bool Gravar(CFOP model)
        {
            Dictionary<string, object> ParametrosWhere = new();
            ParametrosWhere.Add(nameof(model.CodigoCFOP), model.CodigoCFOP);

            Dictionary<string, object> ParametrosSet = new();
            ParametrosSet.Add(nameof(model.CodigoCFOP), model.CodigoCFOP);
            ParametrosSet.Add(nameof(model.NomeCFOP), model.NomeCFOP);

            return Connection.GravarRegistro(NomeTabela, ParametrosWhere, ParametrosSet, false);
        }

        public static List<CFOP> Listar()
        {
            List<CFOP> lista = new List<CFOP>();

            string sql = "SELECT " + CamposMin;
            try
            {
                DataTable dTable = (DataTable)Connection.ExecutarComando(sql);

                foreach (DataRow row in dTable.Rows)
                {
                    lista.Add(Definir(row));
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return lista;
        }

        public static CFOP Recuperar(string valor)
        {
            CFOP model = new CFOP();

            string sql = $"SELECT {CamposMin} WHERE {NomeTabela}.";
            // A value that IsInt turns into 0 is searched by name, and anything else by numeric
            // code: "5102" gives WHERE CFOPs.CodigoCFOP=5102.
            if (Auxiliar.IsInt(valor).Equals(0))
            {
                sql += nameof(model.NomeCFOP) + $"={Connection.At(valor)}";
            }
            else
            {
                sql += nameof(model.CodigoCFOP) + "=" + Auxiliar.IsInt(valor);
            }

            try
            {
                DataTable dTable = (DataTable)Connection.ExecutarComando(sql);
                // When no row matches, the blank model created above is returned.
                if (dTable.Rows.Count > 0)
                {
                    model = Definir(dTable.Rows[0]);
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return model;
        }
    }
}
