/*
 * Reads and writes printer records in the Impressoras table by building SQL strings, running them
 * through Connection and turning each returned DataRow into an Impressora or a lighter
 * ImpressoraMin. Full reads use Campos and Definir, which also carry the deleting user's name;
 * ListarMin uses CamposMin and DefinirMin and skips the user join. Deleted rows are told apart by
 * DataHoraExclusao: Listar returns them, while ListarMin and Recuperar filter them out with "is
 * null". Excluir and Liberar change the passed model in place and leave the row change to
 * Connection.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using MySqlConnector;
using System;
using System.Collections.Generic;

namespace Advanced.Repository;

public class ImpressorasDAO
{
    public static string NomeTabela { get; } = "Impressoras";
    public const string _CodigoImpressora = "CodigoImpressora";

    /// <summary>
    /// Holds everything after SELECT, from the column list through FROM and the join, so callers
    /// only prepend "SELECT " and append WHERE or ORDER BY; the user table is aliased
    /// UsuarioExclusao and its name column renamed NomeUsuarioExclusao, the key Definir reads, and
    /// the LEFT JOIN keeps printers that have no deleting user.
    /// </summary>
    private static string Campos { get; } = $@"{NomeTabela}.*, UsuarioExclusao.NomeUsuario NomeUsuarioExclusao FROM {NomeTabela}
        LEFT JOIN {UsuariosDAO.NomeTabela} UsuarioExclusao ON UsuarioExclusao.CodigoUsuario = {NomeTabela}.RegistroUsuarioExclusao";

    /// <summary>
    /// Same shape as Campos but with no join, so rows read with it carry no NomeUsuarioExclusao
    /// column and can only go through DefinirMin.
    /// </summary>
    private static string CamposMin { get; } = $@"{NomeTabela}.* FROM {NomeTabela}";

    /// <summary>
    /// Realiza a definição das propriedades para o Model
    /// </summary>
    /// <param name="dr">Linha do Datatable</param>
    /// <returns></returns>
    private static ImpressoraMin DefinirMin(System.Data.DataRow dr)
    {
        ImpressoraMin model = new ImpressoraMin
        {
            //Campos
            CodigoImpressora = Auxiliar.IsInt(dr["CodigoImpressora"].ToString()!),
            NomeImpressora = dr["NomeImpressora"].ToString()!,
            IP = dr["IP"].ToString()!,
            PortaImpressora = dr["PortaImpressora"].ToString()!,
        };
        // Printers whose port text contains "pdf" in any case are flagged as PDF output:
        // "PDF-Saida" gives true, "COM1" or an empty port gives false, and a null port falls
        // through to false via ?? false.
        model.IsPdf = model.PortaImpressora?.ToString()?.Contains("pdf", System.StringComparison.InvariantCultureIgnoreCase) ?? false;
        return model;
    }

    /// <summary>
    /// Realiza a definição das propriedades para o Model
    /// </summary>
    /// <param name="dr">Linha do Datatable</param>
    /// <returns></returns>
    private static Impressora Definir(System.Data.DataRow dr)
    {
        Impressora model = new Impressora
        {
            //Campos
            CodigoImpressora = Auxiliar.IsInt(dr["CodigoImpressora"].ToString()!),
            NomeImpressora = dr["NomeImpressora"].ToString()!,
            IP = dr["IP"].ToString()!,
            QuantidadeColunas = Auxiliar.IsInt(dr["QuantidadeColunas"].ToString()!),
            isEmitirSinalSonoro = Auxiliar.IsBool(dr["isEmitirSinalSonoro"].ToString()!),
            ModeloImpressora = (Impressora.Modelo)Auxiliar.IsInt(dr["ModeloImpressora"].ToString()!),
            isAgruparCategorias = Auxiliar.IsBool(dr["isAgruparCategorias"].ToString()!),
            isAgruparPedidos = Auxiliar.IsBool(dr["isAgruparPedidos"].ToString()!),
            ImprimirPedidoPorQuantidade = Auxiliar.IsBool(dr["ImprimirPedidoPorQuantidade"].ToString()!),
            PortaImpressora = dr["PortaImpressora"].ToString()!,
            QuantidadeSaltoLinhas = Auxiliar.IsInt(dr["QuantidadeSaltoLinhas"].ToString()!),
            TamanhoFonte = Auxiliar.IsInt(dr["TamanhoFonte"].ToString()!),
            Fonte = dr["Fonte"].ToString()!,

            DataHoraExclusao = Auxiliar.IsDate(dr["DataHoraExclusao"].ToString()!),
            UsuarioExclusao = new UsuarioMin
            {
                CodigoUsuario = Auxiliar.IsInt(dr["RegistroUsuarioExclusao"].ToString()!),
                NomeUsuario = dr["NomeUsuarioExclusao"].ToString()!,
            },
            ModeloImpressao = (Impressora.TipoImpressao)Auxiliar.IsInt(dr["ModeloImpressao"].ToString()!),

        };
        // A DataHoraExclusao other than DateTime.MinValue marks the record as excluded; Liberar
        // writes MinValue back into the model so this test reads it as active again.
        if (!model.DataHoraExclusao.Equals(DateTime.MinValue))
            model.IsExcluido = true;
        // Same PDF test as DefinirMin, so both model shapes agree on IsPdf for the same port text.
        model.IsPdf = model.PortaImpressora?.ToString()?.Contains("pdf", System.StringComparison.InvariantCultureIgnoreCase) ?? false;
        return model;
    }

    /// <summary>
    /// Realiza a exclusão lógica
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    public static bool Excluir(Impressora model)
    {
        // The row to delete is matched on CodigoImpressora alone.
        Dictionary<string, object> comparar = new Dictionary<string, object>
        {
            { "CodigoImpressora", model.CodigoImpressora },
        };
        // The model is updated in place before the call, with the current time and the session
        // user from Parametros.Usuario; the returned bool comes only from
        // Connection.ExcluirRegistro.
        model.DataHoraExclusao = DateTime.Now;
        model.UsuarioExclusao.NomeUsuario = Parametros.Usuario.NomeUsuario;
        model.IsExcluido = true;
        return Connection.ExcluirRegistro(NomeTabela, comparar);
    }

    /// <summary>
    /// Desfaz a exclusão lógica
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    public static bool Liberar(Impressora model)
    {
        Dictionary<string, object> comparar = new Dictionary<string, object>
        {
            { "CodigoImpressora", model.CodigoImpressora },
        };
        // Puts the model back into the not-excluded state DefinirMin and Definir would produce,
        // MinValue date and empty user name, before handing the key to Connection.LiberarRegistro.
        model.DataHoraExclusao = DateTime.MinValue;
        model.UsuarioExclusao.NomeUsuario = string.Empty;
        model.IsExcluido = false;
        return Connection.LiberarRegistro(NomeTabela, comparar);
    }

    /// <summary>
    /// Realiza a gravação de um novo registro
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    public static bool Gravar(Impressora model)
    {
        // The key goes in comparar and the data fields in valores; the deletion fields are not
        // among them, so saving never touches the exclusion state.
        Dictionary<string, object> comparar = new Dictionary<string, object>
        {
            { "CodigoImpressora", model.CodigoImpressora },
        };
        Dictionary<string, object> valores = new Dictionary<string, object>
        {
            //Campos
            { "NomeImpressora", model.NomeImpressora },
            { "IP", model.IP },
            { "QuantidadeColunas", model.QuantidadeColunas },
            { "isEmitirSinalSonoro", model.isEmitirSinalSonoro },
            { "ModeloImpressora", (int)model.ModeloImpressora },
            { "isAgruparCategorias", model.isAgruparCategorias },
            { "isAgruparPedidos", model.isAgruparPedidos },
            { "ImprimirPedidoPorQuantidade", model.ImprimirPedidoPorQuantidade },
            { "PortaImpressora", model.PortaImpressora },
            { "QuantidadeSaltoLinhas", model.QuantidadeSaltoLinhas },
            { "TamanhoFonte", model.TamanhoFonte },
            { "Fonte", model.Fonte },
            { "ModeloImpressao", (int)model.ModeloImpressao },
        };
        return Connection.GravarRegistro(NomeTabela, comparar, valores);
    }

    /// <summary>
    /// Realiza a recuperação de uma lista de registros
    /// </summary>
    /// <returns></returns>
    public static List<Impressora> Listar()
    {
        List<Impressora> models = new List<Impressora>();
        // No deletion filter here, so excluded printers are included, ordered from highest code
        // down.
        string SQL = $"SELECT {Campos} ORDER BY {NomeTabela}.CodigoImpressora DESC";
        try
        {
            var listaJson = Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable) as System.Data.DataTable;
            foreach (System.Data.DataRow linha in listaJson!.Rows)
                models.Add(Definir(linha));
        }
        catch (Exception erro)
        {
            // On an error the exception goes to Auxiliar.RecuperarErro and the method still
            // returns the list, holding whatever rows were mapped before the failure.
            Auxiliar.RecuperarErro(erro, true);
        }
        return models;
    }

    /// <summary>
    /// Realiza a recuperação de uma lista de registros
    /// </summary>
    /// <returns></returns>
    public static List<ImpressoraMin> ListarMin()
    {
        List<ImpressoraMin> models = new List<ImpressoraMin>();
        // Only non-deleted printers, with no ORDER BY, so the order is whatever the database
        // returns.
        string SQL = $"SELECT {CamposMin} WHERE {NomeTabela}.DataHoraExclusao is null";
        try
        {
            var listaJson = Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable) as System.Data.DataTable;
            foreach (System.Data.DataRow linha in listaJson!.Rows)
                models.Add(DefinirMin(linha));
        }
        catch (Exception erro)
        {
            Auxiliar.RecuperarErro(erro, true);
        }
        return models;
    }

    /// <summary>
    /// Realiza a recuperação de um registro
    /// </summary>
    /// <param name="codigoImpressora"></param>
    /// <returns></returns>
    public static Impressora Recuperar(int codigoImpressora)
    {
        Impressora model = new Impressora();
        // The int is written straight into the SQL text; a deleted printer or an unknown code
        // yields no row.
        string SQL = $"SELECT {Campos} WHERE {NomeTabela}.CodigoImpressora = {codigoImpressora} AND {NomeTabela}.DataHoraExclusao is null";
        try
        {
            var listaJson = Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable) as System.Data.DataTable;
            // With no row the caller gets the blank Impressora created above rather than null, so
            // callers must check its fields, for example a zero CodigoImpressora.
            if (listaJson!.Rows.Count > 0)
                model = Definir(listaJson.Rows[0]!);
        }
        catch (Exception erro)
        {
            Auxiliar.RecuperarErro(erro, true);
        }
        return model;
    }
}
