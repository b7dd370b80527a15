/*
 * Stores and lists NCM/CEST/unit combinations, mapping each NCMsCESTsUnidades row to an
 * NCMCESTUnidade through Definir. Gravar passes the three codes to Connection.GravarRegistro, and
 * Listar returns every row of the table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;

namespace Advanced.Repository.Fiscal
{
    public class NCMsCESTsUnidadesDAO
    {
        public static string NomeTabela { get; } = "NCMsCESTsUnidades";
        /// <summary>
        /// Already contains FROM, so it only works with "SELECT " written before it.
        /// </summary>
        private static string CamposMin { get; } = NomeTabela + ".* FROM " + NomeTabela;
        private static NCMCESTUnidade Definir(DataRow dr)
        {
            return new NCMCESTUnidade
            {
                CodigoNCM = dr["CodigoNCM"].ToString(),
                CodigoCEST = dr["CodigoCEST"].ToString(),
                CodigoUnidade = dr["CodigoUnidade"].ToString(),
                Descricao = dr["Descricao"].ToString(),
            };
        }

        /// <summary>
        /// The three codes are the key in dcValores and are also repeated in dcCampos with
        /// Descricao. This lets the same values be written as data while identifying the row.
        /// Logging is switched off by passing false.
        /// </summary>
        public static bool Gravar(NCMCESTUnidade model)
        {
            Dictionary<string, object> dcValores = new()
            {
                { "CodigoNCM", model.CodigoNCM },
                { "CodigoCEST", model.CodigoCEST },
                { "CodigoUnidade", model.CodigoUnidade }
            };

            Dictionary<string, object> dcCampos = new()
            {
                { "CodigoNCM", model.CodigoNCM },
                { "CodigoCEST", model.CodigoCEST },
                { "CodigoUnidade", model.CodigoUnidade },
                { "Descricao", model.Descricao }
            };

            return Connection.GravarRegistro(NomeTabela, dcValores, dcCampos, false);
        }

        /// <summary>
        /// Reads the whole table with no filter or ORDER BY, so row order is whatever the database
        /// returns. On an exception the error goes to RecuperarErro, and the rows mapped up to that
        /// point are still returned.
        /// </summary>
        public static List<NCMCESTUnidade> Listar()
        {
            List<NCMCESTUnidade> dcDados = new();
            string sql = "SELECT " + CamposMin;
            try
            {
                DataTable dtDados = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dtDados.Rows)
                {
                    dcDados.Add(Definir(dr));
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
