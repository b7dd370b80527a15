/*
 * Maps rows of the ManifestosDestinatario table to ManifestoDestinatario objects and back. Listar
 * reads the whole table and builds one object per row through Definir. Gravar hands the key and
 * column values to Connection.GravarRegistro and, on success, copies
 * Connection.RecuperarAutoIncrement into the model.
 */
using Advanced.Domain.Entities.Estoque;
using Advanced.Functions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Advanced.Domain.Entities.Utils.Extensions.DataExtension;

namespace Advanced.Repository.Estoque
{
    public class ManifestosDestinatarioDAO
    {
        public static string NomeTabela = "ManifestosDestinatario";

        /// <summary>
        /// Reads the three columns by name, so the query result must contain these column names.
        /// </summary>
        private static ManifestoDestinatario Definir(DataRow dr)
        {
            return new ManifestoDestinatario
            {
                CodigoManifestacao = dr.GetDataRowProperty<int>("CodigoManifestacao"),
                Retorno = dr.GetDataRowProperty<string>("Retorno"),
                DataHoraConsulta = dr.GetDataRowProperty<DateTime>("DataHoraConsulta")
            };
        }

        public static IEnumerable<ManifestoDestinatario> Listar()
        {
            try
            {
                // Select maps rows lazily, so Definir runs only as the caller enumerates the
                // result.
                return ((DataTable)Connection.ExecutarComando($"SELECT * FROM {NomeTabela}", Connection.TipoComando.ExecuteDataTable, false)).Rows.Cast<DataRow>().Select(Definir) ?? Array.Empty<ManifestoDestinatario>();
            } catch (Exception ex)
            {
                // On any failure, the error goes to RecuperarErro and callers get an empty
                // sequence instead of an exception.
                Auxiliar.RecuperarErro(ex, true);
                return Array.Empty<ManifestoDestinatario>();
            }
        }

        public static bool Gravar(ManifestoDestinatario model, bool isGravarLog = true)
        {
            var where = new Dictionary<string, object>
            {
                { "CodigoManifestacao", model.CodigoManifestacao }
            };
            var values = new Dictionary<string, object>
            {
                { "Retorno", model.Retorno ?? string.Empty },
                { "DataHoraConsulta", model.DataHoraConsulta }
            };
            var registroGravado = Connection.GravarRegistro(NomeTabela, where, values, isGravarLog, false);
            if (registroGravado)
            {
                // The model's code is replaced only when the write succeeded.
                model.CodigoManifestacao = Connection.RecuperarAutoIncrement();
            }
            return registroGravado;
        }

        public static void Excluir(int codigoManifestacao)
        {
        }
    }
}
