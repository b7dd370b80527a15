/*
 * Reads and writes neighbourhood rows in the Bairros table through the static Connection helper.
 * Listar and RecuperarPorNome build SELECT text joined to Cidades and turn each row into a Bairro
 * through Definir. When an exception occurs, they pass it to Auxiliar.RecuperarErro and return an
 * empty result. The single-item Gravar saves one neighbourhood keyed by its trimmed name and city.
 * The bulk Gravar empties the table and then calls the single-item Gravar in import mode for each
 * incoming item.
 */
using System.Data;
using Advanced.Domain.Entities.Cadastros;
using static Advanced.Domain.Entities.Parametros;
using Advanced.Domain.Entities.VellaVik;
using Advanced.Functions;
using Advanced.Repository.Contracts.Cadastros;

namespace Advanced.Repository.Cadastros;

public class BairrosDAO
{
    /// <summary>
    /// Maps one row to a Bairro and expects the four aliased columns that both queries select. The
    /// city is filled only with its code, which comes from the RegistroCidade alias.
    /// </summary>
    private static Bairro Definir(DataRow dr) => new(dr["NomeBairro"].ToString(),
        Auxiliar.IsDecimal(dr["ValorTaxaEntregaDelivery"].ToString()), Auxiliar.IsBool(dr["isHabilitado"].ToString()), new Cidade{ CodigoCidade = Auxiliar.IsInt(dr["RegistroCidade"].ToString()) });

    #region Bairro
    public static List<Bairro> Listar()
    {
        try
        {
            var dataTable = (DataTable)Connection.ExecutarComando(string.Format(@"SELECT {0} FROM Bairros AS b  
                                       LEFT JOIN Cidades AS c ON b.RegistroCidade = c.CodigoCidade 
                                       ORDER BY b.NomeBairro ASC;", "b.NomeBairro, b.ValorTaxaEntregaDelivery, b.isHabilitado, c.CodigoCidade AS RegistroCidade"), Connection.TipoComando.ExecuteDataTable, false);
            return (from DataRow dr in dataTable.Rows select Definir(dr)).ToList();
        }
        catch (Exception e)
        {
            Auxiliar.RecuperarErro(e);
            // Failures and an empty table both reach the caller as an empty list.
            return new List<Bairro>();
        }
    }

    public static Bairro RecuperarPorNome(string nome, int registroCidade)
    {
        // An empty name or a zero city code returns an empty Bairro without running any query.
        if (string.IsNullOrEmpty(nome) || registroCidade == 0)
        {
            return new Bairro();
        }
        try
        {
            // Doubles backslashes and single quotes so that the name can sit inside the quoted
            // literal at {1}.
            var nomeSeguro = nome.Replace("\\", "\\\\").Replace("'", "''");
            var dataTable = (DataTable)Connection.ExecutarComando(string.Format(@"SELECT {0} 
                                         FROM Bairros AS b
                                         LEFT JOIN Cidades AS c ON b.RegistroCidade = c.CodigoCidade
                                         WHERE b.NomeBairro = '{1}' AND c.CodigoCidade = {2} 
                                         ORDER BY b.NomeBairro ASC
                                         LIMIT 1", "b.NomeBairro, b.ValorTaxaEntregaDelivery, b.isHabilitado, c.CodigoCidade AS RegistroCidade",
                nomeSeguro, registroCidade), Connection.TipoComando.ExecuteDataTable, false);
            // When no row matches, the result is an empty Bairro rather than null.
            return dataTable.Rows.Count <= 0 ? new Bairro() : Definir(dataTable.Rows[0]);
        }
        catch (Exception e)
        {
            Auxiliar.RecuperarErro(e);
            return new Bairro();
        }
    }

    public static bool Gravar(Bairro model, bool isImportacao = false)
    {
        // The trimmed name plus the city code are the keys used to match an existing row.
        var whereCondition = new Dictionary<string, object>()
        {
            { "NomeBairro", model.NomeBairro.Trim() },
            { "RegistroCidade", model.Cidade.CodigoCidade },
        };

        var parametros = new Dictionary<string, object>()
        {
            { "NomeBairro", model.NomeBairro.Trim() },
            { "RegistroCidade", model.Cidade.CodigoCidade },
            { "ValorTaxaEntregaDelivery", model.ValorTaxaEntregaDelivery },
            { "isHabilitado", model.isHabilitado },
        };
        // In import mode, a nonzero result from the existence check returns true and skips the
        // write.
        if (isImportacao)
        {
            var exists = Connection.VerificarExistenciaRegistro("Bairros", "RegistroCidade",
                whereCondition);
            if (!exists.Equals(0))
            {
                return true;
            }
        }
        return Connection.GravarRegistro("Bairros", whereCondition,
            parametros);
    }

    public static bool Gravar(IEnumerable<BairroVellaVik> bairros)
    {
        if (bairros == null || !bairros.Any())
        {
            return false;
        }
        var count = 0;
        // The table is emptied before any insert, so the import replaces every existing
        // neighbourhood. Every item is assigned the configured default city.
        Connection.ExecutarComando("TRUNCATE TABLE Bairros", Connection.TipoComando.ExecuteNonQuery, false);
        foreach (var item in bairros)
        {
            if (Gravar(new Bairro
            {
                NomeBairro = item.NomeBairro, ValorTaxaEntregaDelivery = item.ValorTaxaEntregaDelivery, isHabilitado =  item.isHabilitado, Cidade = new Cidade{CodigoCidade = Configuracao.CidadePadrao.CodigoCidade}
            }, isImportacao: true))
            {
                count++;
            }
        }
        // Returns true only when every item reported success; for example, 3 items with 2
        // successes give false.
        return count.Equals(bairros.Count());
    }
    #endregion
}
