/*
 * Reads and writes price tables (TabelasPreco) and the per-item prices stored for each table
 * (TabelasPrecoMercadorias). Each read builds SQL text, runs it through ExecutarComando, and maps
 * the returned DataRows into domain objects, either itself or through Definir and DefinirMin.
 * Writes do not build SQL here: they fill key and value dictionaries and pass them to
 * GravarRegistro, ExcluirRegistro or LiberarRegistro from Connection. Query failures are caught
 * and handed to RecuperarErro, and the method then returns whatever it had built, such as an empty
 * object, an empty or partial list, or 0. Parametros supplies the current user and the default
 * markup.
 */
using System.Data;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using static Advanced.Repository.Connection;

namespace Advanced.Repository.Financeiro;
public static class TabelasPrecoDAO
{
    /// <summary>
    /// Nome da tabela
    /// </summary>
    public static string NomeTabela { get; } = "TabelasPreco";
    /// <summary>
    /// Campos do SELECT
    /// </summary>
    static string Campos { get; } =
            $@"{NomeTabela}.*, {nameof(TabelaPreco.UsuarioExclusao)}.{nameof(UsuarioMin.NomeUsuario)} Nome{nameof(TabelaPreco.UsuarioExclusao)}
                FROM {NomeTabela}
                LEFT JOIN {Repository.Cadastros.UsuariosDAO.NomeTabela} {nameof(TabelaPreco.UsuarioExclusao)} 
                    ON {nameof(TabelaPreco.UsuarioExclusao)}.{nameof(UsuarioMin.CodigoUsuario)} = {NomeTabela}.Registro{nameof(TabelaPreco.UsuarioExclusao)}";

    /// <summary>
    /// Selects only the code and name and ends at FROM, so callers append their own WHERE directly.
    /// Campos instead joins the users table under the alias UsuarioExclusao to add the name of the
    /// user who deleted the row. Definir needs the extra columns from Campos, while DefinirMin
    /// reads only what CamposMin returns.
    /// </summary>
    static string CamposMin { get; } =
        $@"{NomeTabela}.{TabelaPreco.Fields.CodigoTabelaPreco}, {NomeTabela}.{TabelaPreco.Fields.NomeTabelaPreco}
                FROM {NomeTabela}";

    #region Definir

    /// <summary>
    /// Recebe um datarow e retorna um objeto Tabela Preco com todos os campos populados
    /// </summary>
    /// <param name="dr"></param>
    /// <returns></returns>
    static TabelaPreco Definir(DataRow dr)
    {
        // Expects a row shaped by Campos, because RegistroUsuarioExclusao and NomeUsuarioExclusao
        // come from the column and the alias built there.
        TabelaPreco registro = new TabelaPreco
        {
            CodigoTabelaPreco = dr[TabelaPreco.Fields.CodigoTabelaPreco].ToString().IsInt(),
            NomeTabelaPreco = dr[TabelaPreco.Fields.NomeTabelaPreco].ToString(),
            DataHoraExclusao = dr[TabelaPreco.Fields.DataHoraExclusao].ToString().IsDate(),
            UsuarioExclusao = new UsuarioMin
            {
                CodigoUsuario = dr[$"Registro{nameof(TabelaPreco.UsuarioExclusao)}"].ToString().IsInt(),
                NomeUsuario = dr[$"Nome{nameof(TabelaPreco.UsuarioExclusao)}"].ToString(),
            },
        };
        // A row counts as deleted only when its parsed exclusion date differs from
        // DateTime.MinValue, the same value Liberar writes into the model when it restores a
        // table.
        if (!registro.DataHoraExclusao.Equals(DateTime.MinValue))
        {
            registro.IsExcluido = true;
        }
        return registro;
    }
    /// <summary>
    /// Recebe um datarow e retorna um objeto Tabela Preco Min com todos os campos populados
    /// </summary>
    /// <param name="dr"></param>
    /// <returns></returns>
    static TabelaPrecoMin DefinirMin(DataRow dr)
    {
        // Reads only the two columns that CamposMin selects.
        TabelaPrecoMin registro = new TabelaPrecoMin
        {
            CodigoTabelaPreco = dr[TabelaPreco.Fields.CodigoTabelaPreco].ToString().IsInt(),
            NomeTabelaPreco = dr[TabelaPreco.Fields.NomeTabelaPreco].ToString(),
        };

        return registro;
    }
    #endregion

    #region Métodos CRUD
    /// <summary>
    /// Gravar uma tabela preco na base de dados
    /// </summary>
    /// <param name="model">objeto a ser gravado</param>
    /// <param name="isGravarLog">Registrar no log essa operação</param>
    /// <returns>Se a operação foi sucessiva</returns>
    public static bool Gravar(TabelaPreco model, bool isGravarLog = true)
    {
        // The key is always sent as the where condition, even when it is 0.
        Dictionary<string, object> where = new Dictionary<string, object>
        {
            { TabelaPreco.Fields.CodigoTabelaPreco, model.CodigoTabelaPreco }
        };

        Dictionary<string, object> campos = new Dictionary<string, object>();
        // The key column goes into the written values only for a positive code. With code 0 only
        // the name is sent.
        if (model.CodigoTabelaPreco > 0)
        {
            campos.Add(TabelaPreco.Fields.CodigoTabelaPreco, model.CodigoTabelaPreco);
        }
        campos.Add(TabelaPreco.Fields.NomeTabelaPreco, model.NomeTabelaPreco);

        return GravarRegistro(NomeTabela, where, campos, isGravarLog, false);
    }
    /// <summary>
    /// Exclui logicamente uma tabela preco
    /// </summary>
    /// <param name="model">objeto a ser excluído</param>
    /// <returns></returns>
    public static bool Excluir(TabelaPreco model)
    {
        // Only the table name, this key and the two flags reach ExcluirRegistro. The values set on
        // the model below stay in the caller's object.
        Dictionary<string, object> where = new Dictionary<string, object>
        {
            { TabelaPreco.Fields.CodigoTabelaPreco, model.CodigoTabelaPreco }
        };


        // The model is updated in memory to match a logical deletion: the current time, the
        // current user's name and the flag. This happens before ExcluirRegistro runs and does not
        // depend on its result.
        model.DataHoraExclusao = DateTime.Now;
        model.UsuarioExclusao.NomeUsuario = Parametros.Usuario.NomeUsuario;
        model.IsExcluido = true;

        return ExcluirRegistro(NomeTabela, where, false, 0);
    }
    /// <summary>
    /// Libera uma Tabela de preço
    /// </summary>
    /// <param name="model">Objeto a ser liberado</param>
    /// <returns></returns>
    public static bool Liberar(TabelaPreco model)
    {
        Dictionary<string, object> where = new Dictionary<string, object>
        {
            { TabelaPreco.Fields.CodigoTabelaPreco, model.CodigoTabelaPreco }
        };
        // Reverses the in-memory deletion state. MinValue is the value Definir reads as not
        // deleted.
        model.DataHoraExclusao = DateTime.MinValue;
        model.UsuarioExclusao.NomeUsuario = string.Empty;
        model.IsExcluido = false;

        return LiberarRegistro(NomeTabela, where);
    }

    /// <summary>
    /// Recuperar uma Tabela Preco com campos resumidos pelo Codigo ou Nome 
    /// </summary>
    /// <param name="valor"></param>
    /// <returns></returns>
    public static TabelaPrecoMin RecuperarMin(string valor)
    {
        TabelaPrecoMin retorno = new TabelaPrecoMin();
        // Only tables that are not deleted are searched. The command ends with the table name and
        // a dot, so one of the branches below must append the column name to complete the
        // condition.
        string comando = $@"SELECT {CamposMin} WHERE {NomeTabela}.{TabelaPreco.Fields.DataHoraExclusao} is null AND {NomeTabela}.";
        // An input whose IsInt result is 0 is looked up by name. Any other input is looked up by
        // that integer, so "12" searches for code 12.
        if (valor.IsInt().Equals(0))
        {
            comando += $"{TabelaPreco.Fields.NomeTabelaPreco}=" + At(valor);
        }
        else
        {
            comando += $"{TabelaPreco.Fields.CodigoTabelaPreco}=" + valor.IsInt();
        }

        try
        {
            DataTable dt = (DataTable)ExecutarComando(comando, TipoComando.ExecuteDataTable, false);
            if (dt.Rows.Count > 0)
            {
                // Only the first matching row is used. With no match the new, empty TabelaPrecoMin
                // from above is returned.
                retorno = DefinirMin(dt.Rows[0]);
            }
        }
        catch (Exception ex)
        {
            ex.RecuperarErro(true);
        }

        return retorno;
    }

    /// <summary>
    /// Listar tabelas preco com todos os campos
    /// </summary>
    /// <returns></returns>
    public static List<TabelaPrecoMin> Listar()
    {
        List<TabelaPrecoMin> retorno = new List<TabelaPrecoMin>();
        // Uses Campos with no exclusion filter, so deleted tables are listed too, highest code
        // first. The cast to TabelaPrecoMin compiles only because TabelaPreco converts to that
        // type.
        string comando = $"SELECT {Campos} ORDER BY {NomeTabela}.{TabelaPreco.Fields.CodigoTabelaPreco} DESC";

        try
        {
            DataTable dt = (DataTable)ExecutarComando(comando, TipoComando.ExecuteDataTable, false);
            foreach (DataRow row in dt.Rows)
            {
                // If a later row throws, the rows already added stay in the list that is returned.
                retorno.Add((TabelaPrecoMin)Definir(row));
            }
        }
        catch (Exception ex)
        {
            ex.RecuperarErro(true);
        }
        return retorno;
    }

    /// <summary>
    /// Listar tabelas preco com campos resumidos
    /// </summary>
    /// <returns></returns>
    public static List<TabelaPrecoMin> ListarMin()
    {
        List<TabelaPrecoMin> retorno = new List<TabelaPrecoMin>();
        // Lists only tables that are not deleted, in no declared order.
        string comando = $@"SELECT {CamposMin} WHERE {NomeTabela}.{TabelaPreco.Fields.DataHoraExclusao} is null";

        try
        {
            DataTable dt = (DataTable)ExecutarComando(comando, TipoComando.ExecuteDataTable, false);
            foreach (DataRow row in dt.Rows)
            {
                retorno.Add(DefinirMin(row));
            }
        }
        catch (Exception ex)
        {
            ex.RecuperarErro(true);
        }
        return retorno;
    }
    #endregion

    #region Métodos

    /// <summary>
    /// Listar mercadorias que compõem a tabela de preço informada
    /// </summary>
    /// <param name="codigoTabelaPreco"></param>
    /// <param name="isAgrupar">Agrupar no resultado as mercadorias com preços zerados e os com alterações de preços</param>
    /// <returns></returns>
    public static List<Mercadoria> ListarMercadorias(int codigoTabelaPreco, bool isAgrupar = false)
    {
        List<Mercadoria> retorno = new List<Mercadoria>();

        // The first half of a UNION covers items with no row in MercadoriasTamanhos. For these
        // items the size is '' and the index is 0, and their price rows are matched on an empty
        // RegistroTamanho. The LEFT JOIN keeps items that have no price, with null price columns.
        // The INNER JOIN on Categorias drops items whose category is missing or deleted.
        string comando = $@"-- Mercadorias sem tamanho em seu cadastro | com ou sem preço
            SELECT Mercadorias.CodigoMercadoria, Mercadorias.CodigoPesquisa, '' RegistroTamanho, 0 Indice, TabelasPrecoMercadorias.Preco, Mercadorias.NomeMercadoria, 
                Mercadorias.RegistroCategoria, Categorias.NomeCategoria, TabelasPrecoMercadorias.PrecoCusto, TabelasPrecoMercadorias.Markup 
                FROM Mercadorias
                INNER JOIN Categorias ON Categorias.CodigoCategoria = Mercadorias.RegistroCategoria AND Categorias.DataHoraExclusao is null
                LEFT JOIN TabelasPrecoMercadorias ON TabelasPrecoMercadorias.RegistroMercadoria = Mercadorias.CodigoMercadoria AND TabelasPrecoMercadorias.RegistroTamanho = ''";
        // The table filter goes into the LEFT JOIN condition and not into WHERE, so unpriced items
        // still appear. With code 0 the join is not limited to one table, and an item can appear
        // once for each price row it has across all tables.
        if (!codigoTabelaPreco.Equals(0))
        {
            comando += $" AND TabelasPrecoMercadorias.RegistroTabelaPreco = {codigoTabelaPreco}";
        }
        // The second half returns one row per size that is not deleted, matching price rows by
        // size code. UNION removes identical rows, and the ORDER BY sorts the combined result by
        // name and then by size index.
        comando += $@" WHERE Mercadorias.CodigoMercadoria NOT IN (SELECT RegistroMercadoria FROM MercadoriasTamanhos GROUP BY RegistroMercadoria) AND Mercadorias.DataHoraExclusao is null
            UNION      
            -- Mercadorias com tamanho em seu cadastro | com ou sem preço   
            SELECT MercadoriasTamanhos.RegistroMercadoria, Mercadorias.CodigoPesquisa, MercadoriasTamanhos.CodigoTamanho, MercadoriasTamanhos.Indice, TabelasPrecoMercadorias.Preco, Mercadorias.NomeMercadoria, 
                Mercadorias.RegistroCategoria, Categorias.NomeCategoria, TabelasPrecoMercadorias.PrecoCusto, TabelasPrecoMercadorias.Markup 
                FROM MercadoriasTamanhos
			    INNER JOIN Mercadorias ON Mercadorias.CodigoMercadoria = MercadoriasTamanhos.RegistroMercadoria
                INNER JOIN Categorias ON Categorias.CodigoCategoria = Mercadorias.RegistroCategoria AND Categorias.DataHoraExclusao is null
                LEFT JOIN TabelasPrecoMercadorias ON TabelasPrecoMercadorias.RegistroMercadoria = Mercadorias.CodigoMercadoria AND TabelasPrecoMercadorias.RegistroTamanho = MercadoriasTamanhos.CodigoTamanho";
        if (!codigoTabelaPreco.Equals(0))
        {
            comando += $" AND TabelasPrecoMercadorias.RegistroTabelaPreco = {codigoTabelaPreco}";
        }
        comando += $@" WHERE Mercadorias.DataHoraExclusao is null AND MercadoriasTamanhos.DataHoraExclusao is null
            ORDER BY NomeMercadoria, Indice";

        // Grouped mode throws away the command built above and uses a different query.
        if (isAgrupar)
        {
            // Every price row of the item is joined. The size's Indice is looked up from the price
            // row's size code.
            comando = @" SELECT Mercadorias.CodigoMercadoria, Mercadorias.CodigoPesquisa, TabelasPrecoMercadorias.RegistroTamanho, TabelasPrecoMercadorias.Preco, 
                Mercadorias.NomeMercadoria, Mercadorias.RegistroCategoria, Categorias.NomeCategoria, MercadoriasTamanhos.Indice, TabelasPrecoMercadorias.PrecoCusto, TabelasPrecoMercadorias.Markup 
                FROM Mercadorias
                LEFT JOIN TabelasPrecoMercadorias ON TabelasPrecoMercadorias.RegistroMercadoria = Mercadorias.CodigoMercadoria
                INNER JOIN Categorias ON Categorias.CodigoCategoria = Mercadorias.RegistroCategoria AND Categorias.DataHoraExclusao is null";
            // At this point the string ends with the Categorias inner join, so the condition joins
            // that ON clause and filters rows as a WHERE clause would.
            if (!codigoTabelaPreco.Equals(0))
            {
                comando += $" AND TabelasPrecoMercadorias.RegistroTabelaPreco = {codigoTabelaPreco}";
            }
            // Preco <> 0 drops zero prices. It also drops items with no price row, because the
            // null price does not satisfy the comparison. GROUP BY leaves one row per item and
            // size.
            comando += @" LEFT JOIN MercadoriasTamanhos ON MercadoriasTamanhos.CodigoTamanho = TabelasPrecoMercadorias.RegistroTamanho AND MercadoriasTamanhos.RegistroMercadoria = Mercadorias.CodigoMercadoria
             WHERE TabelasPrecoMercadorias.Preco <> 0 AND Mercadorias.DataHoraExclusao is null
             GROUP BY TabelasPrecoMercadorias.RegistroMercadoria, MercadoriasTamanhos.CodigoTamanho
             ORDER BY Mercadorias.NomeMercadoria, MercadoriasTamanhos.Indice";
        }

        try
        {
            DataTable dt = (DataTable)ExecutarComando(comando, TipoComando.ExecuteDataTable, false);
            foreach (DataRow row in dt.Rows)
            {
                Mercadoria merc = new Mercadoria
                {
                    CodigoMercadoria = row[Mercadoria.Fields.CodigoMercadoria].ToString().IsInt(),
                    NomeMercadoria = row[Mercadoria.Fields.NomeMercadoria].ToString(),
                    CodigoPesquisa = row[Mercadoria.Fields.CodigoPesquisa].ToString(),
                    CodigoPesquisaInt = row[Mercadoria.Fields.CodigoPesquisa].ToString().IsInt(),
                    Preco = row["Preco"].ToString().IsDecimal(),
                    PrecoCusto = row["PrecoCusto"].ToString().IsDecimal(),
                    Markup = row["Markup"].ToString().IsDecimal(),
                    TamanhoPadrao = new Mercadoria.Tamanho
                    {
                        CodigoTamanho = row["RegistroTamanho"].ToString(),
                        Indice = row["Indice"].ToString().IsInt()
                    },
                    Categoria = new Categoria
                    {
                        CodigoCategoria = row[Mercadoria.Fields.RegistroCategoria].ToString().IsInt(),
                        NomeCategoria = row["NomeCategoria"].ToString()
                    },
                };
                // When both the sale price and the cost are 0, the markup is replaced by the
                // configured default. If either one is set, the stored markup is kept.
                if (merc.Preco.Equals(0m))
                {
                    if (merc.PrecoCusto.Equals(0))
                    {
                        merc.Markup = Parametros.Configuracao.MarkupPadrao;
                    }
                }
                // Sized rows get the size appended to the name, so an item "Shirt" with size "M"
                // becomes "Shirt (M)". Rows with an empty size keep their name.
                if (!merc.TamanhoPadrao.CodigoTamanho.Equals(string.Empty))
                {
                    merc.NomeMercadoria = merc.NomeMercadoria + $" ({merc.TamanhoPadrao.CodigoTamanho})";
                }

                retorno.Add(merc);
            }
        }
        catch (Exception ex)
        {
            ex.RecuperarErro(true);
        }
        return retorno;
    }

    /// <summary>
    /// Recuperar informações do preço da mercadoria
    /// </summary>
    /// <param name="registroTabelaPreco"></param>
    /// <param name="registroMercadoria"></param>
    /// <returns></returns>
    public static Mercadoria RecuperarMercadoria(int registroTabelaPreco, int registroMercadoria, string registroTamanho)
    {
        Mercadoria retorno = new Mercadoria();

        // Matches exactly one table, item and size. The size goes through At, while the two
        // integers are inserted as they are.
        string comando = $@"SELECT * FROM TabelasPrecoMercadorias 
                WHERE RegistroTabelaPreco={registroTabelaPreco} AND RegistroMercadoria={registroMercadoria} AND RegistroTamanho={At(registroTamanho)}";

        try
        {
            DataTable dt = (DataTable)ExecutarComando(comando, TipoComando.ExecuteDataTable, false);
            if (dt.Rows.Count > 0)
            {
                // Fills price, cost and markup from the first row. With no row the result stays an
                // empty Mercadoria.
                retorno = new Mercadoria
                {
                    CodigoMercadoria = registroMercadoria,
                    TamanhoPadrao = new Mercadoria.Tamanho { CodigoTamanho = registroTamanho },
                    Preco = dt.Rows[0]["Preco"].ToString().IsDecimal(),
                    PrecoCusto = dt.Rows[0]["PrecoCusto"].ToString().IsDecimal(),
                    Markup = dt.Rows[0]["Markup"].ToString().IsDecimal(),
                };
            }
        }
        catch (Exception ex)
        {
            ex.RecuperarErro(true);
        }
        return retorno;
    }

    /// <summary>
    /// Recuperar informações do preço da mercadoria
    /// </summary>
    /// <param name="registroTabelaPreco"></param>
    /// <param name="registroMercadoria"></param>
    /// <returns></returns>
    public static Mercadoria RecuperarMercadoriaComPromocao(int registroTabelaPreco, int registroMercadoria, string registroTamanho)
    {
        Mercadoria retorno = new Mercadoria();
        // A promotion takes priority over the table price, but only when it exists (non-zero code)
        // and its quantity is exactly 1. In that case the promotional price is returned and the
        // database is not queried for the table price.
        Promocao promocao = PromocoesDAO.Recuperar(registroMercadoria, registroTamanho);
        if (!promocao.CodigoPromocao.Equals(0))
        {
            if (promocao.Quantidade.Equals(1))
            {
                retorno.CodigoMercadoria = registroMercadoria;
                retorno.TamanhoPadrao = new Mercadoria.Tamanho { CodigoTamanho = registroTamanho };
                retorno.Preco = promocao.Preco;
                return retorno;
            }
        }

        // With no promotion, or a promotion for another quantity such as 3, the table price is
        // used as in RecuperarMercadoria.
        string comando = $@"SELECT * FROM TabelasPrecoMercadorias 
                WHERE RegistroTabelaPreco={registroTabelaPreco} AND RegistroMercadoria={registroMercadoria} AND RegistroTamanho={At(registroTamanho)}";

        try
        {
            DataTable dt = (DataTable)ExecutarComando(comando, TipoComando.ExecuteDataTable, false);
            if (dt.Rows.Count > 0)
            {
                // Only the sale price is filled. Cost and markup stay at their defaults.
                retorno = new Mercadoria
                {
                    CodigoMercadoria = registroMercadoria,
                    TamanhoPadrao = new Mercadoria.Tamanho { CodigoTamanho = registroTamanho },
                    Preco = dt.Rows[0]["Preco"].ToString().IsDecimal(),
                };
            }
        }
        catch (Exception ex)
        {
            ex.RecuperarErro(true);
        }
        return retorno;
    }

    /// <summary>
    /// Recuperar preço de custo da mercadoria
    /// </summary>
    /// <param name="registroTabelaPreco"></param>
    /// <param name="registroMercadoria"></param>
    /// <param name="registroTamanho"></param>
    /// <param name="preco">Caso seja passado o preco e nenhuma tabelaPreco o sistema buscará um que tenha o mesmo preço a venda informada</param>
    /// <returns></returns>
    public static decimal RecuperarPrecoCusto(int registroTabelaPreco, int registroMercadoria, string registroTamanho, decimal preco)
    {
        decimal retorno = 0m;

        // The trailing space in this string separates the size condition from the AND clause
        // appended next.
        string comando = $@"SELECT PrecoCusto FROM TabelasPrecoMercadorias
            WHERE RegistroMercadoria={registroMercadoria} AND RegistroTamanho={At(registroTamanho)} ";
        //Caso possua uma tabela de preco como referência utilizar ela na consulta
        if (registroTabelaPreco.Equals(0))
        {
            comando += $"AND Preco = " + ADec(preco);
        }
        else
        {
            comando += $"AND RegistroTabelaPreco = {registroTabelaPreco}";

        }

        try
        {
            DataTable dt = (DataTable)ExecutarComando(comando, TipoComando.ExecuteDataTable, false);
            if (dt.Rows.Count > 0)
            {
                // Returns the first matching row's cost, or 0 when nothing matches or the query
                // fails.
                retorno = dt.Rows[0]["PrecoCusto"].ToString().IsDecimal();
            }
        }
        catch (Exception ex)
        {
            ex.RecuperarErro(true);
        }
        return retorno;
    }


    /// <summary>
    /// Gravar a mercadoria com preço para a tabela informada
    /// </summary>
    /// <param name="tabelaPreco"></param>
    /// <param name="mercadoria"></param>
    /// <returns></returns>
    public static bool GravarMercadoria(TabelaPreco tabelaPreco, Mercadoria mercadoria, bool isAlterarPreco = true)
    {
        // Table, item and size together identify a price row. The same three values are written as
        // fields so the key columns always carry them.
        Dictionary<string, object> where = new Dictionary<string, object>
        {
            { "RegistroTabelaPreco", tabelaPreco.CodigoTabelaPreco },
            { "RegistroMercadoria", mercadoria.CodigoMercadoria },
            { "RegistroTamanho", mercadoria.TamanhoPadrao.CodigoTamanho },
        };
        Dictionary<string, object> campos = new Dictionary<string, object>
        {
            { "RegistroTabelaPreco", tabelaPreco.CodigoTabelaPreco },
            { "RegistroMercadoria", mercadoria.CodigoMercadoria },
            { "RegistroTamanho", mercadoria.TamanhoPadrao.CodigoTamanho },
        };
        // With isAlterarPreco false only the key columns are sent, and price, cost and markup are
        // left out of the write.
        if (isAlterarPreco)
        {
            campos.Add("Preco", mercadoria.Preco);
            campos.Add("PrecoCusto", mercadoria.PrecoCusto);
            campos.Add("Markup", mercadoria.Markup);
        }

        return GravarRegistro("TabelasPrecoMercadorias", where, campos, true, false);
    }

    /// <summary>
    /// Realiza a exclusão da mercadoria da tabela de preço
    /// </summary>
    /// <param name="tabelaPreco"></param>
    /// <param name="mercadoria"></param>
    /// <returns></returns>
    public static bool ExcluirMercadoria(TabelaPreco tabelaPreco, Mercadoria mercadoria)
    {
        // Removes the single price row identified by table, item and size.
        Dictionary<string, object> where = new Dictionary<string, object>
        {
            { "RegistroTabelaPreco", tabelaPreco.CodigoTabelaPreco },
            { "RegistroMercadoria", mercadoria.CodigoMercadoria },
            { "RegistroTamanho", mercadoria.TamanhoPadrao.CodigoTamanho },
        };

        return ExcluirRegistro("TabelasPrecoMercadorias", where, true, 0);
    }

    /// <summary>
    /// Copiar as mercadorias de uma tabela pra outra
    /// </summary>
    /// <param name="tabPreco1"></param>
    /// <param name="tabPreco2"></param>
    /// <returns></returns>
    public static bool CopiarMercadorias(TabelaPreco tabPreco1, TabelaPreco tabPreco2)
    {
        bool retorno = false;
        // A single INSERT...SELECT copies every price row of tabPreco1 into tabPreco2, keeping
        // item, size, price, cost and markup and replacing only the table code. The source rows
        // and any rows already in tabPreco2 are not changed by this statement.
        string comando = $@"INSERT INTO TabelasPrecoMercadorias (RegistroTabelaPreco, RegistroMercadoria, RegistroTamanho, Preco, PrecoCusto, Markup)
                SELECT {tabPreco2.CodigoTabelaPreco}, RegistroMercadoria, RegistroTamanho, Preco, PrecoCusto, Markup 
                FROM TabelasPrecoMercadorias
                WHERE RegistroTabelaPreco = {tabPreco1.CodigoTabelaPreco}";

        try
        {
            ExecutarComando(comando, TipoComando.ExecuteNonQuery, false);
            // Returns true only when the command raised no exception. The number of copied rows is
            // not checked.
            retorno = true;
        }
        catch (Exception ex)
        {
            ex.RecuperarErro(true);
        }
        return retorno;
    }
    #endregion
}
