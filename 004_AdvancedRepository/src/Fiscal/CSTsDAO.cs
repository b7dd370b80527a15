/*
 * Reads and writes the CSTs table. Definir maps a row to a CST, converting the stored integer type
 * to CST.Tipo. Listar returns the rows of one type, and Gravar saves a record through
 * Connection.GravarRegistro, keyed on code and type together.
 */
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using System;
using System.Collections.Generic;
using System.Data;

namespace Advanced.Repository.Fiscal
{
    public class CSTsDAO
    {
        static public string NomeTabela { get; } = "CSTs";

        static private string CamposMin { get; } = NomeTabela + ".* FROM " + NomeTabela;

        private static CST Definir(DataRow dr)
        {
            CST model = new();

            model.CodigoCST = dr[nameof(model.CodigoCST)].ToString();
            // The column holds the enum's integer value, the same cast that Gravar and Listar
            // write with.
            model.TipoCST = (CST.Tipo)Auxiliar.IsInt(dr[nameof(model.TipoCST)].ToString());
            model.NomeCST = dr[nameof(model.NomeCST)].ToString();
            // Code and name are joined with a dash, so code "00" with name "X" displays as "00-X".
            model.NomeExibicao = dr["CodigoCST"].ToString() + "-" + dr["NomeCST"].ToString();

            return model;
        }

        public static bool Gravar(CST model)
        {
            Dictionary<string, object> ParametrosWhere = new();
            ParametrosWhere.Add(nameof(model.CodigoCST), model.CodigoCST);
            // Code and type together form the WHERE key, so a record is matched by the pair, not
            // by the code alone.
            ParametrosWhere.Add(nameof(model.TipoCST), (int)model.TipoCST);

            Dictionary<string, object> ParametrosSet = new();
            ParametrosSet.Add(nameof(model.CodigoCST), model.CodigoCST);
            ParametrosSet.Add(nameof(model.TipoCST), (int)model.TipoCST);
            ParametrosSet.Add(nameof(model.NomeCST), model.NomeCST);

            return Connection.GravarRegistro(NomeTabela, ParametrosWhere, ParametrosSet, false);
        }

        public static List<CST> Listar(CST.Tipo tipo)
        {
            List<CST> lista = new();

            // Produces "SELECT CSTs.* FROM CSTs WHERE TipoCST=n", where n is the enum's integer
            // value.
            string sql = $"SELECT {CamposMin}" +
                          $" WHERE {nameof(CST.TipoCST)}={(int)tipo}";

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
                // On failure, the rows mapped before the error are still returned.
                Auxiliar.RecuperarErro(ex);
            }

            return lista;
        }
    }
}
