/*
 * Maps rows of the EnvioDocumentosFiscais table to InfoEnvioFiscal objects and writes them back
 * through the shared Connection helper. Definir is the one row-to-object mapping, and both
 * ObterPorMes and Listar reuse it. Gravar builds key and value dictionaries for
 * Connection.GravarRegistro, then copies the generated identifier into the model. The read methods
 * report failures through Auxiliar.RecuperarErro and return a fallback value instead of throwing.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Utils.Extensions;
using Advanced.Functions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


namespace Advanced.Repository;

public class EnvioDocumentosFiscaisDAO
{

    #region Variáveis da Class

    /// <summary>
    /// Table name used in every query and passed to GravarRegistro, so all three data methods
    /// depend on it.
    /// </summary>
    private static string NomeTabela = "EnvioDocumentosFiscais";

    #endregion

    /// <summary>
    /// Reads each column by name through GetDataRowProperty. The two dates are nullable, the
    /// counters are int and the totals are decimal, so a row must carry every one of these columns
    /// with compatible types.
    /// </summary>
    public static InfoEnvioFiscal Definir(DataRow dr) =>
        new InfoEnvioFiscal
        {
            CodigoEnvioFiscal = dr.GetDataRowProperty<int>("CodigoEnvioFiscal"),
            EnviadoEm = dr.GetDataRowProperty<DateTime?>("EnviadoEm"),
            GeradoEm = dr.GetDataRowProperty<DateTime?>("GeradoEm"),
            MesReferencia = dr.GetDataRowProperty<int>("MesReferencia"),
            QuantidadesNFCeAutorizadas = dr.GetDataRowProperty<int>("QuantidadesNFCeAutorizadas"),
            QuantidadesNFeAutorizadas = dr.GetDataRowProperty<int>("QuantidadesNFeAutorizadas"),
            QuantidadesNFCeCanceladas = dr.GetDataRowProperty<int>("QuantidadesNFCeCanceladas"),
            QuantidadesNFeCanceladas = dr.GetDataRowProperty<int>("QuantidadesNFeCanceladas"),
            QuantidadesNFCeInutilizadas = dr.GetDataRowProperty<int>("QuantidadesNFCeInutilizadas"),
            QuantidadesNFeInutilizadas = dr.GetDataRowProperty<int>("QuantidadesNFeInutilizadas"),
            QuantidadesXmlsNFCe = dr.GetDataRowProperty<int>("QuantidadesXmlsNFCe"),
            QuantidadesXmlsNFe = dr.GetDataRowProperty<int>("QuantidadesXmlsNFe"),
            QuantidadesXmlsFornecedor = dr.GetDataRowProperty<int>("QuantidadesXmlsFornecedor"),
            TotalNFCe = dr.GetDataRowProperty<decimal>("TotalNFCe"),
            TotalNFe = dr.GetDataRowProperty<decimal>("TotalNFe")
        };

    public static void Gravar(InfoEnvioFiscal model)
    {
        // The record is identified by CodigoEnvioFiscal alone.
        var keys = new Dictionary<string, object>
            {
                { "CodigoEnvioFiscal", model.CodigoEnvioFiscal }
            };

        var values = new Dictionary<string, object>
            {
                { "CodigoEnvioFiscal", model.CodigoEnvioFiscal },
                { "EnviadoEm", model.EnviadoEm ?? DateTime.MinValue },
                { "GeradoEm", model.GeradoEm ?? DateTime.MinValue },
                { "MesReferencia", model.MesReferencia },
                { "QuantidadesNFCeAutorizadas", model.QuantidadesNFCeAutorizadas},
                { "QuantidadesNFeAutorizadas", model.QuantidadesNFeAutorizadas },
                { "QuantidadesNFCeCanceladas", model.QuantidadesNFCeCanceladas },
                { "QuantidadesNFeCanceladas", model.QuantidadesNFeCanceladas },
                { "QuantidadesNFCeInutilizadas", model.QuantidadesNFCeInutilizadas },
                { "QuantidadesNFeInutilizadas", model.QuantidadesNFeInutilizadas },
                { "QuantidadesXmlsNFCe", model.QuantidadesXmlsNFCe },
                { "QuantidadesXmlsNFe", model.QuantidadesXmlsNFe },
                { "QuantidadesXmlsFornecedor", model.QuantidadesXmlsFornecedor },
                { "TotalNFCe", model.TotalNFCe },
                { "TotalNFe", model.TotalNFe }
            };

        // The key is replaced with the value from RecuperarAutoIncrement only when GravarRegistro
        // reports success. On failure the model is left unchanged.
        if (Connection.GravarRegistro(NomeTabela, keys, values, false))
        {
            model.CodigoEnvioFiscal = Connection.RecuperarAutoIncrement();
        }
    }

    public static InfoEnvioFiscal ObterPorMes(int mesReferencia)
    {
        try
        {
            // Only sent records, those with EnviadoEm filled, are considered. If several rows
            // match the month, the first row returned is used.
            var dt = (DataTable)Connection.ExecutarComando($"SELECT * FROM {NomeTabela} WHERE MesReferencia = {mesReferencia} and EnviadoEm IS NOT NULL", Connection.TipoComando.ExecuteDataTable, false);
            // No matching row yields null.
            return dt.Rows.Count == 0
                ? null
                : Definir(dt.Rows[0]);
        }
        catch (Exception ex)
        {
            Auxiliar.RecuperarErro(ex, true);
            // A failure yields a default-constructed object rather than null, so callers see null
            // for "not found" and an empty instance for an error.
            return new InfoEnvioFiscal();
        }
    }

    public static IEnumerable<InfoEnvioFiscal> Listar()
    {
        try
        {
            var sql = $"SELECT * FROM {NomeTabela}";
            var dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable, false);

            // Select is deferred, so Definir runs only when the caller enumerates the result,
            // after this try block has already returned.
            return dt.Rows.Cast<DataRow>().Select(Definir) ?? [];
        }
        catch (Exception ex)
        {
            Auxiliar.RecuperarErro(ex, true);
            return [];
        }
    }

}
