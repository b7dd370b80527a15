using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Enums.Financeiro;
using Advanced.Domain.Entities.VellaVik;
using Advanced.Functions;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Fiscal;
using System.Data;

namespace Advanced.Repository.Cadastros
{
    /// <summary>
    /// Data access for goods, their sizes, stock, technical sheets, complements, observations,
    /// add-on items and the VellaVik export. Reads build SQL text and hand it to the private
    /// Listar, which runs it through Connection as a DataTable and maps each row with a
    /// Definir-style function; single-record lookups take the first result or a new empty object,
    /// never null. Writes pass key and data dictionaries to Connection.GravarRegistro,
    /// ExcluirRegistro and LiberarRegistro. A row whose DataHoraExclusao is set counts as excluded,
    /// and many queries keep only rows where it is null.
    /// </summary>
    public class MercadoriasDAO
    {
        public static string NomeTabela { get; } = "Mercadorias";

        /// <summary>
        /// Holds everything after SELECT up to the last join, so callers write SELECT {Campos}
        /// WHERE …. The LEFT JOINs keep goods whose category, unit, fiscal group, CFOP or exclusion
        /// user is missing, and those names then read as empty. The Usuarios alias supplies
        /// NomeUsuarioExclusao. Stock comes only from the row with an empty RegistroTamanho, and
        /// IFNULL makes it 0 when there is none.
        /// </summary>
        private static string Campos { get; } =
            $"{NomeTabela}.*, {CategoriasDAO.NomeTabela}.NomeCategoria, {CategoriasDAO.NomeTabela}.isPrevisaoEstoque,\r\n" +
            $"                {UnidadesDAO.NomeTabela}.NomeUnidade, {GruposFiscaisDAO.NomeTabela}.NomeGrupoFiscal, {CFOPsDAO.NomeTabela}.NomeCFOP,\r\n" +
            $"                UsuarioExclusao.NomeUsuario NomeUsuarioExclusao, IFNULL(MercadoriasEstoque.Estoque, 0) Estoque\r\n" +
            $"                FROM {NomeTabela}\r\n" +
            $"                LEFT JOIN {CategoriasDAO.NomeTabela} ON {CategoriasDAO.NomeTabela}.CodigoCategoria = {NomeTabela}.RegistroCategoria\r\n" +
            $"                LEFT JOIN {UnidadesDAO.NomeTabela} ON {UnidadesDAO.NomeTabela}.CodigoUnidade = {NomeTabela}.RegistroUnidade\r\n" +
            $"                LEFT JOIN {GruposFiscaisDAO.NomeTabela} ON {GruposFiscaisDAO.NomeTabela}.CodigoGrupoFiscal = {NomeTabela}.RegistroGrupoFiscal\r\n" +
            $"                LEFT JOIN {CFOPsDAO.NomeTabela} ON {CFOPsDAO.NomeTabela}.CodigoCFOP = {NomeTabela}.RegistroCFOPEntrada\r\n" +
            $"                LEFT JOIN {UsuariosDAO.NomeTabela} UsuarioExclusao ON UsuarioExclusao.CodigoUsuario = {NomeTabela}.RegistroUsuarioExclusao\r\n" +
            $"                LEFT JOIN MercadoriasEstoque ON MercadoriasEstoque.RegistroMercadoria = {NomeTabela}.CodigoMercadoria AND MercadoriasEstoque.RegistroTamanho = ''";

        /// <summary>
        /// Maps a row from a Campos query. Numbers, flags and dates go through the Auxiliar
        /// converters on their text, and DBNull's text is empty, so NULL columns become 0, false or
        /// MinValue. A column missing from the row makes the DataRow indexer throw
        /// ArgumentException, which Listar's catch handles.
        /// </summary>
        private static Mercadoria Definir(DataRow dr)
        {
            Mercadoria model = new()
            {
                CodigoMercadoria = Auxiliar.IsInt(dr["CodigoMercadoria"].ToString()),
                NomeMercadoria = dr["NomeMercadoria"].ToString(),
                Categoria = new Categoria
                {
                    CodigoCategoria = Auxiliar.IsInt(dr["RegistroCategoria"].ToString()),
                    NomeCategoria = dr["NomeCategoria"].ToString(),
                    isPrevisaoEstoque = Auxiliar.IsBool(dr["isPrevisaoEstoque"].ToString())
                },
                CodigoPesquisa = dr["CodigoPesquisa"].ToString(),
                DescricaoMercadoria = dr["DescricaoMercadoria"].ToString(),
                TamanhoPadrao = new Mercadoria.Tamanho { CodigoTamanho = dr["TamanhoPadrao"].ToString() },
                Unidade = new() { CodigoUnidade = dr["RegistroUnidade"].ToString(), NomeUnidade = dr["NomeUnidade"].ToString() },
                Preco = Auxiliar.IsDecimal(dr["Preco"].ToString()),
                PrecoCusto = Auxiliar.IsDecimal(dr["PrecoCusto"].ToString()),
                Markup = Auxiliar.IsDecimal(dr["Markup"].ToString()),
                NCM = dr["NCM"].ToString(),
                CEST = dr["CEST"].ToString(),
                CodigoBarra = dr["CodigoBarra"].ToString(),
                OrigemMercadoria = Auxiliar.IsInt(dr["OrigemMercadoria"].ToString()),
                CFOPEntrada = new() { CodigoCFOP = Auxiliar.IsInt(dr["RegistroCFOPEntrada"].ToString()), NomeCFOP = dr["NomeCFOP"].ToString() },
                GrupoFiscal = new() { CodigoGrupoFiscal = Auxiliar.IsInt(dr["RegistroGrupoFiscal"].ToString()), NomeGrupoFiscal = dr["NomeGrupoFiscal"].ToString() },
                TipoMercadoria = Auxiliar.IsInt(dr["TipoMercadoria"].ToString()),
                isControlarEstoque = Auxiliar.IsBool(dr["isControlarEstoque"].ToString()),
                isBloquearEmissaoNFCe = Auxiliar.IsBool(dr["isBloquearEmissaoNFCe"].ToString()),
                ConsiderarComplementosMerc = Auxiliar.IsBool(dr["ConsiderarComplementosMerc"].ToString()),
                ExibirCardapio = Auxiliar.IsBool(dr["ExibirCardapio"].ToString()),
                ComercializavelDelivery = Auxiliar.IsBool(dr["ComercializavelDelivery"].ToString()),
                isAlterarPrecoManualmente = Auxiliar.IsBool(dr["isAlterarPrecoManualmente"].ToString()),
                isMonofasico = Auxiliar.IsBool(dr["isMonofasico"].ToString()),
                isInsumo = Auxiliar.IsBool(dr["isInsumo"].ToString()),
                isBebidaAlcoolica = Auxiliar.IsBool(dr["isBebidaAlcoolica"].ToString()),
                IsPesavel = Auxiliar.IsBool(dr["IsPesavel"].ToString()),
                Favorita = Auxiliar.IsBool(dr["Favorita"].ToString()),
                ConsumoPessoal = Auxiliar.IsBool(dr["ConsumoPessoal"].ToString()),
                Estoque = Auxiliar.IsDecimal(dr["Estoque"].ToString()),
                DataHoraExclusao = Auxiliar.IsDate(dr["DataHoraExclusao"].ToString()),
                UsuarioExclusao = new UsuarioMin
                {
                    CodigoUsuario = Auxiliar.IsInt(dr["RegistroUsuarioExclusao"].ToString()),
                    NomeUsuario = dr["NomeUsuarioExclusao"].ToString()
                }
            };

            // A NULL exclusion date gives MinValue, so the item counts as active.
            model.IsExcluido = !model.DataHoraExclusao.Equals(DateTime.MinValue);

            return model;
        }

        /// <summary>
        /// Runs the SQL and maps each row with the given function. Every read in this class goes
        /// through here, so one exception handler covers all of them.
        /// </summary>
        private static List<T> Listar<T>(string sql, Func<DataRow, T> definir)
        {
            List<T> lista = new();

            try
            {
                DataTable dtRetorno = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);

                foreach (DataRow dr in dtRetorno.Rows)
                    lista.Add(definir(dr));
            }
            catch (Exception err)
            {
                // The error is shown to the user, and the discard drops the already-completed
                // Task. Rows mapped before the failure are still returned, so a caller sees the
                // same thing for a partial or empty result as for a true one.
                _ = Auxiliar.RecuperarErro(err, true);
            }

            return lista;
        }

        /// <summary>O primeiro valor da consulta como texto; vazio quando não há ou dá erro (registrado).</summary>
        private static string Escalar(string sql)
        {
            try
            {
                // ExecuteScalar gives null when there is no row and DBNull for a NULL value, and
                // both end as empty text; IsDecimal later turns that into 0.
                return Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteScalar)?.ToString() ?? string.Empty;
            }
            catch (Exception err)
            {
                _ = Auxiliar.RecuperarErro(err, true);
                return string.Empty;
            }
        }

        #region Mercadoria

        public static bool Gravar(Mercadoria model, bool isGravarLog = true)
        {
            Dictionary<string, object> modelKey = new()
            {
                { "CodigoMercadoria", model.CodigoMercadoria }
            };

            Dictionary<string, object> modelDados = new();

            // A new item (code 0) is sent without a CodigoMercadoria column; the key still carries
            // the 0. How GravarRegistro decides between insert and update is up to it.
            if (model.CodigoMercadoria > 0)
                modelDados.Add("CodigoMercadoria", model.CodigoMercadoria);

            modelDados.Add("NomeMercadoria", model.NomeMercadoria);
            // Categoria, TamanhoPadrao, Unidade, CFOPEntrada and GrupoFiscal must be non-null, or
            // building the data throws NullReferenceException.
            modelDados.Add("RegistroCategoria", model.Categoria.CodigoCategoria);
            modelDados.Add("CodigoPesquisa", model.CodigoPesquisa);
            modelDados.Add("DescricaoMercadoria", model.DescricaoMercadoria);
            modelDados.Add("TamanhoPadrao", model.TamanhoPadrao.CodigoTamanho);
            modelDados.Add("RegistroUnidade", model.Unidade.CodigoUnidade);
            modelDados.Add("Preco", model.Preco);
            modelDados.Add("PrecoCusto", model.PrecoCusto);
            modelDados.Add("Markup", model.Markup);
            modelDados.Add("NCM", model.NCM);
            modelDados.Add("CEST", model.CEST);
            modelDados.Add("CodigoBarra", model.CodigoBarra);
            modelDados.Add("OrigemMercadoria", model.OrigemMercadoria);
            modelDados.Add("RegistroCFOPEntrada", model.CFOPEntrada.CodigoCFOP);
            modelDados.Add("RegistroGrupoFiscal", model.GrupoFiscal.CodigoGrupoFiscal);
            modelDados.Add("TipoMercadoria", model.TipoMercadoria);
            modelDados.Add("isControlarEstoque", model.isControlarEstoque);
            modelDados.Add("isBloquearEmissaoNFCe", model.isBloquearEmissaoNFCe);
            modelDados.Add("ConsiderarComplementosMerc", model.ConsiderarComplementosMerc);
            modelDados.Add("ExibirCardapio", model.ExibirCardapio);
            modelDados.Add("ComercializavelDelivery", model.ComercializavelDelivery);
            modelDados.Add("isAlterarPrecoManualmente", model.isAlterarPrecoManualmente);
            modelDados.Add("isMonofasico", model.isMonofasico);
            modelDados.Add("isInsumo", model.isInsumo);
            modelDados.Add("isBebidaAlcoolica", model.isBebidaAlcoolica);
            modelDados.Add("IsPesavel", model.IsPesavel);
            modelDados.Add("Favorita", model.Favorita);
            modelDados.Add("ConsumoPessoal", model.ConsumoPessoal);
            // Definir doesn't map this column; RecuperarImagem reads it on its own. Estoque and
            // the exclusion fields are not written here.
            modelDados.Add("ImagemMercadoria", model.ImagemMercadoria);

            return Connection.GravarRegistro(NomeTabela, modelKey, modelDados, isGravarLog);
        }

        public static bool Excluir(Mercadoria model)
        {
            Dictionary<string, object> modelKey = new()
            {
                { "CodigoMercadoria", model.CodigoMercadoria }
            };

            // Changes the caller's model in memory only. The exclusion user gets its name from
            // Parametros.Usuario, but its code is left as it was.
            model.DataHoraExclusao = DateTime.Now;
            model.UsuarioExclusao.NomeUsuario = Parametros.Usuario.NomeUsuario;
            model.IsExcluido = true;

            return Connection.ExcluirRegistro(NomeTabela, modelKey);
        }

        public static bool Liberar(Mercadoria model)
        {
            Dictionary<string, object> modelKey = new()
            {
                { "CodigoMercadoria", model.CodigoMercadoria }
            };

            // Clears the same fields in memory. The database side is up to LiberarRegistro.
            model.DataHoraExclusao = DateTime.MinValue;
            model.UsuarioExclusao.NomeUsuario = string.Empty;
            model.IsExcluido = false;

            return Connection.LiberarRegistro(NomeTabela, modelKey);
        }

        /// <summary>
        /// Recupera a mercadoria pelo código ou, não sendo um código, pelo nome (importação de XML).
        /// </summary>
        public static Mercadoria Recuperar(string codigo)
        {
            // The text is matched as a code through IsInt or as the exact name. Text that reads as
            // a number is truncated, so "2.5" matches code 2 as well as a name "2.5"; other text
            // gives 0 for the code clause. When several rows match, ORDER BY with LIMIT 1 keeps
            // the lowest code. Excluded items are included.
            return Listar($"SELECT {Campos} WHERE {NomeTabela}.CodigoMercadoria = {Auxiliar.IsInt(codigo)} " +
                $"OR {NomeTabela}.NomeMercadoria = {Connection.At(codigo)} ORDER BY {NomeTabela}.CodigoMercadoria LIMIT 1", Definir)
                .FirstOrDefault() ?? new Mercadoria();
        }

        public static MercadoriaMin RecuperarMin(int codigoMercadoria)
        {
            return Listar($"SELECT CodigoMercadoria, NomeMercadoria FROM {NomeTabela} WHERE CodigoMercadoria = {codigoMercadoria}", DefinirMin)
                .FirstOrDefault() ?? new MercadoriaMin();
        }

        public static Mercadoria RecuperarPDV(string codigo)
        {
            // Matches the numeric code or the barcode, skipping excluded items. A long barcode
            // such as 7891234567890 overflows int, so IsInt gives 0 and only the barcode clause
            // can match. The <> '' test stops empty text from matching items that have no barcode.
            // With no ORDER BY, the query doesn't fix which row LIMIT 1 keeps.
            return Listar($"SELECT {Campos} WHERE ({NomeTabela}.CodigoMercadoria = {Auxiliar.IsInt(codigo)} " +
                $"OR ({NomeTabela}.CodigoBarra <> '' AND {NomeTabela}.CodigoBarra = {Connection.At(codigo)})) " +
                $"AND {NomeTabela}.DataHoraExclusao is null LIMIT 1", Definir).FirstOrDefault() ?? new Mercadoria();
        }

        public static Mercadoria RecuperarPDVCodigoPesquisa(string codigoPesquisa)
        {
            // An exact match on CodigoPesquisa among active items. No match gives an empty
            // Mercadoria.
            return Listar($"SELECT {Campos} WHERE {NomeTabela}.CodigoPesquisa = {Connection.At(codigoPesquisa)} " +
                $"AND {NomeTabela}.DataHoraExclusao is null LIMIT 1", Definir).FirstOrDefault() ?? new Mercadoria();
        }

        public static string RecuperarImagem(int codigoMercadoria)
        {
            // Empty text when the item or its image is missing, or when the query fails.
            return Escalar($"SELECT ImagemMercadoria FROM {NomeTabela} WHERE CodigoMercadoria = {codigoMercadoria}");
        }

        private static MercadoriaMin DefinirMin(DataRow dr)
        {
            return new()
            {
                CodigoMercadoria = Auxiliar.IsInt(dr["CodigoMercadoria"].ToString()),
                NomeMercadoria = dr["NomeMercadoria"].ToString()
            };
        }

        public static List<MercadoriaMin> ListarMin(bool isIncluirInsumos = false, bool isOrdenarPorNome = false, bool isIncluirExcluidas = false)
        {
            // WHERE 1 keeps the clause valid so the AND for inputs can follow. By default the
            // results exclude excluded items and inputs and are ordered by code with the newest
            // first: ListarMin(true, true, true) builds "WHERE 1 ORDER BY NomeMercadoria".
            return Listar($"SELECT CodigoMercadoria, NomeMercadoria FROM {NomeTabela} WHERE " + (isIncluirExcluidas ? "1" : "DataHoraExclusao is null") +
                (isIncluirInsumos ? string.Empty : " AND isInsumo = 0") +
                (isOrdenarPorNome ? " ORDER BY NomeMercadoria" : " ORDER BY CodigoMercadoria DESC"), DefinirMin);
        }

        public static List<MercadoriaMin> ListarMinPorCategoria(Categoria categoria)
        {
            // Unlike ListarMin, this keeps inputs (isInsumo = 1).
            return Listar($"SELECT CodigoMercadoria, NomeMercadoria FROM {NomeTabela} " +
                $"WHERE RegistroCategoria = {categoria.CodigoCategoria} AND DataHoraExclusao is null", DefinirMin);
        }

        public static List<Mercadoria> ListarPorTabelaPreco(int codigoTabelaPreco, bool isIncluirTamanhos = false)
        {
            // Puts the price table's columns before Campos, and tpm.Preco is aliased PrecoTabela
            // so it doesn't clash with the Mercadorias.Preco that Definir reads. The INNER JOIN
            // drops goods that have no row in that table. Each row then takes its size and price
            // from the table; with isIncluirTamanhos an item appears once per size row. Estoque is
            // still the size-less stock from Campos.
            return Listar($"SELECT tpm.RegistroTamanho, tpm.Preco PrecoTabela, {Campos}\r\n" +
                $"                INNER JOIN TabelasPrecoMercadorias tpm ON tpm.RegistroMercadoria = {NomeTabela}.CodigoMercadoria AND tpm.RegistroTabelaPreco = {codigoTabelaPreco}\r\n" +
                $"                WHERE {NomeTabela}.DataHoraExclusao is null" + (isIncluirTamanhos ? string.Empty : " AND tpm.RegistroTamanho = ''"), dr =>
                {
                    Mercadoria model = Definir(dr);
                    model.TamanhoPadrao = new Mercadoria.Tamanho { CodigoTamanho = dr["RegistroTamanho"].ToString() };
                    model.Preco = Auxiliar.IsDecimal(dr["PrecoTabela"].ToString());
                    return model;
                });
        }

        public static List<Mercadoria> ListarPrecosPorMercadoria(int codigoMercadoria, bool isIncluirTabelasExcluidas = false)
        {
            // Each price row comes back as a Mercadoria carrying only the code, table, size and
            // the three prices. It is ordered by table and then size, so within a table the
            // size-less row ('') comes first.
            return Listar($"SELECT tp.CodigoTabelaPreco, tp.NomeTabelaPreco, tpm.* FROM TabelasPrecoMercadorias tpm\r\n" +
                $"                INNER JOIN {TabelasPrecoDAO.NomeTabela} tp ON tp.CodigoTabelaPreco = tpm.RegistroTabelaPreco\r\n" +
                $"                WHERE tpm.RegistroMercadoria = {codigoMercadoria}" + (isIncluirTabelasExcluidas ? string.Empty : " AND tp.DataHoraExclusao is null") +
                " ORDER BY tp.CodigoTabelaPreco, tpm.RegistroTamanho", dr => new Mercadoria
                {
                    CodigoMercadoria = codigoMercadoria,
                    TabelaPreco = new() { CodigoTabelaPreco = Auxiliar.IsInt(dr["CodigoTabelaPreco"].ToString()), NomeTabelaPreco = dr["NomeTabelaPreco"].ToString() },
                    TamanhoPadrao = new Mercadoria.Tamanho { CodigoTamanho = dr["RegistroTamanho"].ToString() },
                    Preco = Auxiliar.IsDecimal(dr["Preco"].ToString()),
                    PrecoCusto = Auxiliar.IsDecimal(dr["PrecoCusto"].ToString()),
                    Markup = Auxiliar.IsDecimal(dr["Markup"].ToString())
                });
        }

        public static bool GravarConfiguracoesFiscais(int codigoMercadoria, Categoria categoria)
        {
            Dictionary<string, object> modelKey = new()
            {
                { "CodigoMercadoria", codigoMercadoria }
            };

            // Copies only these seven fiscal defaults from the category into the item; other
            // columns are not sent.
            Dictionary<string, object> modelDados = new()
            {
                { "OrigemMercadoria", categoria.OrigemMercadoria },
                { "TipoMercadoria", categoria.TipoMercadoria },
                { "RegistroGrupoFiscal", categoria.GrupoFiscal.CodigoGrupoFiscal },
                { "RegistroUnidade", categoria.Unidade.CodigoUnidade },
                { "NCM", categoria.NCM },
                { "CEST", categoria.CEST },
                { "isBloquearEmissaoNFCe", categoria.isBloquearEmissaoNFCe }
            };

            return Connection.GravarRegistro(NomeTabela, modelKey, modelDados, true, true);
        }

        #endregion

        #region Tamanhos

        /// <summary>
        /// Expects NomeUsuarioExclusao, which ListarTamanhosPorMercadoria supplies through its
        /// alias.
        /// </summary>
        private static Mercadoria.Tamanho DefinirTamanho(DataRow dr)
        {
            Mercadoria.Tamanho model = new()
            {
                CodigoTamanho = dr["CodigoTamanho"].ToString(),
                Indice = Auxiliar.IsInt(dr["Indice"].ToString()),
                isComercializavelCliente = Auxiliar.IsBool(dr["isComercializavelCliente"].ToString()),
                ExibirCardapio = Auxiliar.IsBool(dr["ExibirCardapio"].ToString()),
                ComercializavelDelivery = Auxiliar.IsBool(dr["ComercializavelDelivery"].ToString()),
                DataHoraExclusao = Auxiliar.IsDate(dr["DataHoraExclusao"].ToString()),
                UsuarioExclusao = new UsuarioMin
                {
                    CodigoUsuario = Auxiliar.IsInt(dr["RegistroUsuarioExclusao"].ToString()),
                    NomeUsuario = dr["NomeUsuarioExclusao"].ToString()
                }
            };

            model.IsExcluido = !model.DataHoraExclusao.Equals(DateTime.MinValue);

            return model;
        }

        public static List<Mercadoria.Tamanho> ListarTamanhosPorMercadoria(int codigoMercadoria, int limite = 0)
        {
            // Excluded sizes are included and marked by IsExcluido. Rows are ordered by Indice; a
            // limite of 0 or less means no LIMIT.
            return Listar($"SELECT mt.*, UsuarioExclusao.NomeUsuario NomeUsuarioExclusao FROM MercadoriasTamanhos mt\r\n" +
                $"                LEFT JOIN {UsuariosDAO.NomeTabela} UsuarioExclusao ON UsuarioExclusao.CodigoUsuario = mt.RegistroUsuarioExclusao\r\n" +
                $"                WHERE mt.RegistroMercadoria = {codigoMercadoria} ORDER BY mt.Indice" + (limite > 0 ? $" LIMIT {limite}" : string.Empty), DefinirTamanho);
        }

        public static List<MercadoriaTamanho> ListarMercadoriasTamanhos()
        {
            // The exclusion filter on sizes sits in the join, not in WHERE. So an active item with
            // no active size still comes back once, with CodigoTamanho '' and Indice 0; otherwise
            // there is one row per active size.
            return Listar($"SELECT m.CodigoMercadoria, m.NomeMercadoria, IFNULL(mt.CodigoTamanho, '') CodigoTamanho, IFNULL(mt.Indice, 0) Indice FROM {NomeTabela} m\r\n" +
                $"                LEFT JOIN MercadoriasTamanhos mt ON mt.RegistroMercadoria = m.CodigoMercadoria AND mt.DataHoraExclusao is null\r\n" +
                $"                WHERE m.DataHoraExclusao is null ORDER BY m.NomeMercadoria, mt.Indice", dr => new MercadoriaTamanho
                {
                    RegistroMercadoria = Auxiliar.IsInt(dr["CodigoMercadoria"].ToString()),
                    NomeMercadoria = dr["NomeMercadoria"].ToString(),
                    CodigoTamanho = dr["CodigoTamanho"].ToString(),
                    Indice = Auxiliar.IsInt(dr["Indice"].ToString())
                });
        }

        /// <summary>
        /// Builds a new dictionary on each call, so a caller can add data columns to one copy while
        /// passing another as the key.
        /// </summary>
        private static Dictionary<string, object> ChaveTamanho(Mercadoria mercadoria, Mercadoria.Tamanho tamanho) => new()
        {
            { "RegistroMercadoria", mercadoria.CodigoMercadoria },
            { "CodigoTamanho", tamanho.CodigoTamanho }
        };

        public static bool GravarMercadoriaTamanho(Mercadoria mercadoria, Mercadoria.Tamanho tamanho, bool isGravarLog = true)
        {
            Dictionary<string, object> modelDados = ChaveTamanho(mercadoria, tamanho);
            modelDados.Add("Indice", tamanho.Indice);
            modelDados.Add("isComercializavelCliente", tamanho.isComercializavelCliente);
            modelDados.Add("ExibirCardapio", tamanho.ExibirCardapio);
            modelDados.Add("ComercializavelDelivery", tamanho.ComercializavelDelivery);

            // modelDados starts from its own copy of the key and also holds the four size columns;
            // the key argument is a separate, fresh dictionary.
            bool retorno = Connection.GravarRegistro("MercadoriasTamanhos", ChaveTamanho(mercadoria, tamanho), modelDados, isGravarLog);

            // o tamanho recebe sua linha em cada tabela de preço (a grade de preços da MercadoriaWindow), com o preço sem tamanho
            Connection.ExecutarComando("INSERT IGNORE INTO TabelasPrecoMercadorias (RegistroTabelaPreco, RegistroMercadoria, RegistroTamanho, Preco, PrecoCusto, Markup)\r\n" +
                $"                SELECT tp.CodigoTabelaPreco, {mercadoria.CodigoMercadoria}, {Connection.At(tamanho.CodigoTamanho)}, IFNULL(tpm.Preco, 0), IFNULL(tpm.PrecoCusto, 0), IFNULL(tpm.Markup, 0) FROM {TabelasPrecoDAO.NomeTabela} tp\r\n" +
                $"                LEFT JOIN TabelasPrecoMercadorias tpm ON tpm.RegistroTabelaPreco = tp.CodigoTabelaPreco AND tpm.RegistroMercadoria = {mercadoria.CodigoMercadoria} AND tpm.RegistroTamanho = ''\r\n" +
                "                WHERE tp.DataHoraExclusao is null", Connection.TipoComando.ExecuteNonQuery);

            // The price rows are inserted whatever retorno is, and only the size's own save is
            // reported. INSERT IGNORE leaves any existing row for this size alone, so saving the
            // size again doesn't reset its prices. A table where the item costs 12.00 with no size
            // gives the new size 12.00; a table with no size-less row gives it 0.
            return retorno;
        }

        public static bool ExcluirMercadoriaTamanho(Mercadoria mercadoria, Mercadoria.Tamanho tamanho)
        {
            return Connection.ExcluirRegistro("MercadoriasTamanhos", ChaveTamanho(mercadoria, tamanho));
        }

        public static bool LiberarMercadoriaTamanho(Mercadoria mercadoria, Mercadoria.Tamanho tamanho)
        {
            return Connection.LiberarRegistro("MercadoriasTamanhos", ChaveTamanho(mercadoria, tamanho));
        }

        #endregion

        #region Estoque

        /// <summary>
        /// Cria o registro de estoque da mercadoria/tamanho quando ainda não existe (não altera o estoque existente).
        /// O de um tamanho ainda não gravado fica para o gatilho MercadoriasTamanhos_Insert.
        /// </summary>
        public static bool GravarEstoque(MercadoriaEstoque model)
        {
            Dictionary<string, object> modelKey = new()
            {
                { "RegistroMercadoria", model.RegistroMercadoria },
                { "RegistroTamanho", model.RegistroTamanho }
            };

            // True is returned in both skip cases, so true doesn't mean a row was written.
            if (Connection.VerificarExistenciaRegistro("MercadoriasEstoque", "RegistroMercadoria", modelKey) > 0)
                return true;

            if (!string.IsNullOrEmpty(model.RegistroTamanho) && Connection.VerificarExistenciaRegistro("MercadoriasTamanhos", "RegistroMercadoria",
                new Dictionary<string, object> { { "RegistroMercadoria", model.RegistroMercadoria }, { "CodigoTamanho", model.RegistroTamanho } }) == 0)
                return true;

            Dictionary<string, object> modelDados = new()
            {
                { "RegistroMercadoria", model.RegistroMercadoria },
                { "RegistroTamanho", model.RegistroTamanho },
                { "Estoque", model.Estoque }
            };

            // False is passed where Gravar passes isGravarLog.
            return Connection.GravarRegistro("MercadoriasEstoque", modelKey, modelDados, false);
        }

        public static decimal RecuperarEstoquePorMercadoria(int codigoMercadoria, string codigoTamanho = "")
        {
            // The default '' reads the size-less stock. No row, a NULL value or a failed query
            // gives 0.
            return Auxiliar.IsDecimal(Escalar($"SELECT Estoque FROM MercadoriasEstoque WHERE RegistroMercadoria = {codigoMercadoria} " +
                $"AND RegistroTamanho = {Connection.At(codigoTamanho)} LIMIT 1"));
        }

        /// <summary>
        /// Estoque atual menos as quantidades lançadas em comandas e deliverys ainda não finalizados.
        /// </summary>
        public static decimal RecuperarEstoquePrevisaoPorMercadoria(int codigoMercadoria, string codigoTamanho = "")
        {
            // The filter is written once without a table alias, and Replace adds "ci." or "di."
            // before its second condition; the first gets its alias from the text around it. For
            // example, stock 10, 3 units on open comandas (RegistroSaida = 0) and 2 on deliverys
            // with no Delivery exit give 10 − 3 − 2 = 5. A missing stock row counts as 0, so the
            // result can be negative.
            string filtro = $"RegistroMercadoria = {codigoMercadoria} AND RegistroTamanho = {Connection.At(codigoTamanho)}";
            return Auxiliar.IsDecimal(Escalar($"SELECT IFNULL((SELECT Estoque FROM MercadoriasEstoque WHERE {filtro} LIMIT 1), 0)\r\n" +
                $"                - IFNULL((SELECT SUM(ci.Quantidade) FROM ComandasItens ci INNER JOIN Comandas c ON c.CodigoComanda = ci.RegistroComanda\r\n" +
                $"                    WHERE ci.{filtro.Replace(" AND ", " AND ci.")} AND ci.DataHoraExclusao is null AND c.RegistroSaida = 0), 0)\r\n" +
                $"                - IFNULL((SELECT SUM(di.Quantidade) FROM DeliverysItens di WHERE di.{filtro.Replace(" AND ", " AND di.")} AND di.DataHoraExclusao is null\r\n" +
                $"                    AND di.RegistroDelivery NOT IN (SELECT RegistroPedido FROM Saidas WHERE TipoSaida = {(int)TipoSaida.Delivery})), 0)"));
        }

        /// <summary>
        /// Entradas (Tipo 1) e saídas (Tipo 2) da mercadoria; RegistroMercadoria traz o código da entrada/saída.
        /// </summary>
        public static List<MercadoriaEstoque> ListarMovimentacoesEstoquePorMercadoria(int codigoMercadoria)
        {
            // Exit quantities are negated, so summing Estoque gives the net movement, and exits
            // carry CFOP 0. ORDER BY 2 sorts by the record number across both kinds, highest
            // first: entry 7 of 5 units and exit 9 of 2 units give (2, 9, −2) and then (1, 7, 5).
            return Listar($"SELECT 1 Tipo, ei.RegistroEntrada Registro, ei.RegistroTamanho, ei.RegistroCFOP CFOP, ei.Quantidade FROM EntradasItens ei\r\n" +
                $"                WHERE ei.RegistroMercadoria = {codigoMercadoria} AND ei.DataHoraExclusao is null\r\n" +
                $"                UNION ALL SELECT 2, si.RegistroSaida, si.RegistroTamanho, 0, -si.Quantidade FROM SaidasItens si\r\n" +
                $"                WHERE si.RegistroMercadoria = {codigoMercadoria} AND si.DataHoraExclusao is null ORDER BY 2 DESC", dr => new MercadoriaEstoque
                {
                    Tipo = Auxiliar.IsInt(dr["Tipo"].ToString()),
                    RegistroMercadoria = Auxiliar.IsInt(dr["Registro"].ToString()),
                    RegistroTamanho = dr["RegistroTamanho"].ToString(),
                    CFOP = Auxiliar.IsInt(dr["CFOP"].ToString()),
                    Estoque = Auxiliar.IsDecimal(dr["Quantidade"].ToString())
                });
        }

        #endregion

        #region Ficha Técnica

        public static List<Mercadoria> ListarInsumos()
        {
            // Active inputs, one row per active size, or one row with '' when an input has no
            // active size, ordered by name.
            return Listar($"SELECT m.CodigoMercadoria, m.NomeMercadoria, IFNULL(mt.CodigoTamanho, '') CodigoTamanho FROM {NomeTabela} m\r\n" +
                $"                LEFT JOIN MercadoriasTamanhos mt ON mt.RegistroMercadoria = m.CodigoMercadoria AND mt.DataHoraExclusao is null\r\n" +
                $"                WHERE m.isInsumo = 1 AND m.DataHoraExclusao is null ORDER BY m.NomeMercadoria", dr => new Mercadoria
                {
                    CodigoMercadoria = Auxiliar.IsInt(dr["CodigoMercadoria"].ToString()),
                    NomeMercadoria = dr["NomeMercadoria"].ToString(),
                    TamanhoPadrao = new Mercadoria.Tamanho { CodigoTamanho = dr["CodigoTamanho"].ToString() }
                });
        }

        public static List<Mercadoria> ListarFichaTecnicaPorMercadoria(int codigoMercadoria, string codigoTamanho)
        {
            // Empty codigoTamanho lists every size of the item. TamanhoPadrao holds the item's
            // size and RegistroTamanhoInsumo the input's size, while CodigoMercadoria is the
            // input's code, not the item's.
            return Listar($"SELECT f.*, m.NomeMercadoria FROM MercadoriasFichaTecnica f\r\n" +
                $"                INNER JOIN {NomeTabela} m ON m.CodigoMercadoria = f.RegistroMercadoriaInsumo\r\n" +
                $"                WHERE f.RegistroMercadoria = {codigoMercadoria}" +
                (string.IsNullOrEmpty(codigoTamanho) ? string.Empty : $" AND f.RegistroTamanho = {Connection.At(codigoTamanho)}"), dr => new Mercadoria
                {
                    CodigoMercadoria = Auxiliar.IsInt(dr["RegistroMercadoriaInsumo"].ToString()),
                    NomeMercadoria = dr["NomeMercadoria"].ToString(),
                    RegistroTamanhoInsumo = dr["RegistroTamanhoInsumo"].ToString(),
                    Quantidade = Auxiliar.IsDecimal(dr["Quantidade"].ToString()),
                    TamanhoPadrao = new Mercadoria.Tamanho { CodigoTamanho = dr["RegistroTamanho"].ToString() }
                });
        }

        /// <summary>
        /// The four columns form the key, so an input appears once for each combination of item,
        /// item size and input size; Gravar on that key replaces its Quantidade.
        /// </summary>
        private static Dictionary<string, object> ChaveInsumo(int codigoMercadoria, Mercadoria insumo) => new()
        {
            { "RegistroMercadoria", codigoMercadoria },
            { "RegistroTamanho", insumo.TamanhoPadrao.CodigoTamanho },
            { "RegistroMercadoriaInsumo", insumo.CodigoMercadoria },
            { "RegistroTamanhoInsumo", insumo.RegistroTamanhoInsumo }
        };

        public static bool GravarMercadoriaInsumo(int codigoMercadoria, Mercadoria insumo)
        {
            Dictionary<string, object> modelDados = ChaveInsumo(codigoMercadoria, insumo);
            modelDados.Add("Quantidade", insumo.Quantidade);

            return Connection.GravarRegistro("MercadoriasFichaTecnica", ChaveInsumo(codigoMercadoria, insumo), modelDados);
        }

        public static bool ExcluirMercadoriaInsumo(int codigoMercadoria, Mercadoria insumo)
        {
            return Connection.ExcluirRegistro("MercadoriasFichaTecnica", ChaveInsumo(codigoMercadoria, insumo), true);
        }

        #endregion

        #region Complementos e Observações

        public static List<MercadoriaComps> ListarComplementosPorMercadoria(int codigoMercadoria, string codigoTamanho)
        {
            // A null size is treated as '', the item with no size. Rows come from the join with
            // TiposComplementos and give the type code and its name.
            return Listar($"SELECT mtc.RegistroTipoComplemento, tc.NomeTipoComplemento FROM MercadoriasTiposComplementos mtc\r\n" +
                $"                INNER JOIN {TiposComplementosDAO.NomeTabela} tc ON tc.CodigoTipoComplemento = mtc.RegistroTipoComplemento\r\n" +
                $"                WHERE mtc.RegistroMercadoria = {codigoMercadoria} AND mtc.RegistroMercadoriaTamanho = {Connection.At(codigoTamanho ?? string.Empty)}", dr => new MercadoriaComps
                {
                    CodigoTipo = Auxiliar.IsInt(dr["RegistroTipoComplemento"].ToString()),
                    Tipo = dr["NomeTipoComplemento"].ToString()
                });
        }

        public static List<MercadoriaObs> ListarObservacoesPorMercadoria(int codigoMercadoria, string codigoTamanho)
        {
            return Listar($"SELECT o.NomeObservacao FROM MercadoriasObservacoes mo\r\n" +
                $"                INNER JOIN {ObservacoesDAO.NomeTabela} o ON o.CodigoObservacao = mo.RegistroObservacao\r\n" +
                $"                WHERE mo.RegistroMercadoria = {codigoMercadoria} AND mo.RegistroMercadoriaTamanho = {Connection.At(codigoTamanho ?? string.Empty)}", dr => new MercadoriaObs
                {
                    Observacao = dr["NomeObservacao"].ToString()
                });
        }

        public static bool GravarComplemento(int codigoMercadoria, string codigoTamanho, int codigoTipoComplemento)
        {
            Dictionary<string, object> modelKey = new()
            {
                { "RegistroMercadoria", codigoMercadoria },
                { "RegistroMercadoriaTamanho", codigoTamanho ?? string.Empty },
                { "RegistroTipoComplemento", codigoTipoComplemento }
            };

            // The key also serves as the data: the row has no columns besides its key.
            return Connection.GravarRegistro("MercadoriasTiposComplementos", modelKey, modelKey);
        }

        public static bool GravarOberservacao(int codigoMercadoria, string codigoTamanho, int codigoObservacao)
        {
            Dictionary<string, object> modelKey = new()
            {
                { "RegistroMercadoria", codigoMercadoria },
                { "RegistroMercadoriaTamanho", codigoTamanho ?? string.Empty },
                { "RegistroObservacao", codigoObservacao }
            };

            // As with complements, the row is just its three key columns.
            return Connection.GravarRegistro("MercadoriasObservacoes", modelKey, modelKey);
        }

        public static bool ExcluirComplemento(int codigoMercadoria, int codigoTipoComplemento, string codigoTamanho)
        {
            return Connection.ExcluirRegistro("MercadoriasTiposComplementos", new Dictionary<string, object>
            {
                { "RegistroMercadoria", codigoMercadoria },
                { "RegistroMercadoriaTamanho", codigoTamanho ?? string.Empty },
                { "RegistroTipoComplemento", codigoTipoComplemento }
            }, true);
        }

        public static bool ExcluirObservacao(int codigoMercadoria, int codigoObservacao, string codigoTamanho)
        {
            return Connection.ExcluirRegistro("MercadoriasObservacoes", new Dictionary<string, object>
            {
                { "RegistroMercadoria", codigoMercadoria },
                { "RegistroMercadoriaTamanho", codigoTamanho ?? string.Empty },
                { "RegistroObservacao", codigoObservacao }
            }, true);
        }

        #endregion

        #region Mercadorias Adicionais

        /// <summary>
        /// Shared SELECT and joins for add-on candidates. The INNER JOINs keep only goods that have
        /// the given size active and a price row for that size in the default price table, and
        /// Preco comes from that row. The table code is read from Parametros each time the SQL is
        /// built.
        /// </summary>
        private static string CamposAdicionais(string codigoTamanho) =>
            $"SELECT m.CodigoMercadoria, m.NomeMercadoria, tpm.Preco, c.isConsiderarPromocoesMercadoriasAdicionais FROM {NomeTabela} m\r\n" +
            $"                INNER JOIN {CategoriasDAO.NomeTabela} c ON c.CodigoCategoria = m.RegistroCategoria\r\n" +
            $"                INNER JOIN MercadoriasTamanhos mt ON mt.RegistroMercadoria = m.CodigoMercadoria AND mt.CodigoTamanho = {Connection.At(codigoTamanho)} AND mt.DataHoraExclusao is null\r\n" +
            $"                INNER JOIN TabelasPrecoMercadorias tpm ON tpm.RegistroTabelaPreco = {Parametros.Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco}\r\n" +
            $"                    AND tpm.RegistroMercadoria = m.CodigoMercadoria AND tpm.RegistroTamanho = {Connection.At(codigoTamanho)}\r\n";

        /// <summary>
        /// Categoria carries only the promotion flag; every other field stays at its default.
        /// </summary>
        private static Mercadoria DefinirAdicional(DataRow dr)
        {
            return new Mercadoria
            {
                CodigoMercadoria = Auxiliar.IsInt(dr["CodigoMercadoria"].ToString()),
                NomeMercadoria = dr["NomeMercadoria"].ToString(),
                Preco = Auxiliar.IsDecimal(dr["Preco"].ToString()),
                Categoria = new Categoria { isConsiderarPromocoesMercadoriasAdicionais = Auxiliar.IsBool(dr["isConsiderarPromocoesMercadoriasAdicionais"].ToString()) }
            };
        }

        public static List<Mercadoria> ListarPorMercadoria(Mercadoria mercadoria)
        {
            int categoria = mercadoria.Categoria.CodigoCategoria;
            string tamanho = mercadoria.TamanhoPadrao.CodigoTamanho;

            // Candidates come from the same category, excluding the item itself, and must be
            // active with a price above 0. The item's size must be one its category allows add-ons
            // for (QuantidadeMaximaMercadoriasAdicionais > 0).
            return Listar(CamposAdicionais(tamanho) +
                $"                WHERE m.RegistroCategoria = {categoria} AND m.CodigoMercadoria <> {mercadoria.CodigoMercadoria}\r\n" +
                $"                    AND m.DataHoraExclusao is null AND tpm.Preco > 0\r\n" +
                $"                    AND mt.CodigoTamanho IN (SELECT CodigoTamanho FROM CategoriasTamanhos WHERE RegistroCategoria = {categoria} AND QuantidadeMaximaMercadoriasAdicionais > 0)", DefinirAdicional);
        }

        public static List<Mercadoria> ListarPorGrupoCategoria(int grupo, int codigoMercadoria, string codigoTamanho)
        {
            // The item's category is looked up inside the SQL rather than here. Candidates can
            // come from any active category in the group, but the size check uses the given item's
            // category.
            string categoria = $"(SELECT RegistroCategoria FROM {NomeTabela} WHERE CodigoMercadoria = {codigoMercadoria})";

            return Listar(CamposAdicionais(codigoTamanho) +
                $"                WHERE m.RegistroCategoria IN (SELECT CodigoCategoria FROM {CategoriasDAO.NomeTabela} WHERE RegistroGrupo = {grupo} AND DataHoraExclusao is null)\r\n" +
                $"                    AND mt.CodigoTamanho IN (SELECT CodigoTamanho FROM CategoriasTamanhos WHERE RegistroCategoria = {categoria} AND QuantidadeMaximaMercadoriasAdicionais > 0)\r\n" +
                $"                    AND m.CodigoMercadoria <> {codigoMercadoria} AND m.DataHoraExclusao is null AND tpm.Preco > 0", DefinirAdicional);
        }

        #endregion

        #region VellaVik API

        public static List<MercadoriaVellaVik> ListarVellaVik()
        {
            int tabelaPreco = Parametros.Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco;
            int empresa = Parametros.Configuracao.CodigoEmpresaAlimentare;

            // Sizes are loaded first with their prices from the default table and their
            // category-size add-on settings, and IFNULL gives 0 where either is missing. Sizes of
            // excluded goods load too, but nothing picks them up, because the next query keeps
            // only active goods.
            var tamanhos = Listar($"SELECT mt.*, IFNULL(tpm.Preco, 0) PrecoTabela, IFNULL(ct.PrecoMercadoriaAdicional, 0) PrecoMercadoriaAdicional,\r\n" +
                $"                IFNULL(ct.isMercadoriaAdicional, 0) isMercadoriaAdicional, IFNULL(ct.QuantidadeMaximaMercadoriasAdicionais, 0) QuantidadeMaximaMercadoriasAdicionais\r\n" +
                $"                FROM MercadoriasTamanhos mt INNER JOIN {NomeTabela} m ON m.CodigoMercadoria = mt.RegistroMercadoria\r\n" +
                $"                LEFT JOIN TabelasPrecoMercadorias tpm ON tpm.RegistroTabelaPreco = {tabelaPreco} AND tpm.RegistroMercadoria = mt.RegistroMercadoria AND tpm.RegistroTamanho = mt.CodigoTamanho\r\n" +
                $"                LEFT JOIN CategoriasTamanhos ct ON ct.RegistroCategoria = m.RegistroCategoria AND ct.CodigoTamanho = mt.CodigoTamanho\r\n" +
                $"                WHERE mt.DataHoraExclusao is null ORDER BY mt.Indice", dr => new MercadoriaTamanhoVellaVik
                {
                    RegistroEmpresa = empresa,
                    RegistroMercadoria = Auxiliar.IsInt(dr["RegistroMercadoria"].ToString()),
                    CodigoTamanho = dr["CodigoTamanho"].ToString(),
                    Indice = Auxiliar.IsInt(dr["Indice"].ToString()),
                    PrecoMercadoriaAdicional = Auxiliar.IsDecimal(dr["PrecoMercadoriaAdicional"].ToString()),
                    isMercadoriaAdicional = Auxiliar.IsInt(dr["isMercadoriaAdicional"].ToString()),
                    QuantidadeMaximaMercadoriasAdicionais = Auxiliar.IsInt(dr["QuantidadeMaximaMercadoriasAdicionais"].ToString()),
                    Preco = Auxiliar.IsDecimal(dr["PrecoTabela"].ToString()),
                    ComercializavelDelivery = Auxiliar.IsBool(dr["ComercializavelDelivery"].ToString()),
                    ExibirCardapio = Auxiliar.IsBool(dr["ExibirCardapio"].ToString())
                });

            // The item's own price is the size-less row of the default table. Each item takes its
            // sizes by filtering the in-memory list on its code. The alcohol flag becomes 1 or 0
            // through Convert.ToInt32, and Comercializavel comes from ComercializavelDelivery.
            return Listar($"SELECT m.*, IFNULL(tpm.Preco, 0) PrecoTabela FROM {NomeTabela} m\r\n" +
                $"                LEFT JOIN TabelasPrecoMercadorias tpm ON tpm.RegistroTabelaPreco = {tabelaPreco} AND tpm.RegistroMercadoria = m.CodigoMercadoria AND tpm.RegistroTamanho = ''\r\n" +
                $"                WHERE m.DataHoraExclusao is null", dr => new MercadoriaVellaVik
                {
                    RegistroEmpresa = empresa,
                    CodigoMercadoria = Auxiliar.IsInt(dr["CodigoMercadoria"].ToString()),
                    NomeMercadoria = dr["NomeMercadoria"].ToString(),
                    RegistroCategoria = Auxiliar.IsInt(dr["RegistroCategoria"].ToString()),
                    DescricaoMercadoria = dr["DescricaoMercadoria"].ToString(),
                    CodigoPesquisa = dr["CodigoPesquisa"].ToString(),
                    isBebidaAlcoolica = Convert.ToInt32(Auxiliar.IsBool(dr["isBebidaAlcoolica"].ToString())),
                    ExibirCardapio = Auxiliar.IsBool(dr["ExibirCardapio"].ToString()),
                    Comercializavel = Auxiliar.IsBool(dr["ComercializavelDelivery"].ToString()),
                    Preco = Auxiliar.IsDecimal(dr["PrecoTabela"].ToString()),
                    Tamanhos = tamanhos.Where(t => t.RegistroMercadoria == Auxiliar.IsInt(dr["CodigoMercadoria"].ToString())).ToList()
                });
        }

        public static List<MercadoriaComplementoVellaVik> ListarComplementosVellaVik()
        {
            // Returns every row, of any size and with no exclusion filter. The company code is
            // read from Parametros for each row.
            return Listar("SELECT * FROM MercadoriasTiposComplementos", dr => new MercadoriaComplementoVellaVik
            {
                RegistroEmpresa = Parametros.Configuracao.CodigoEmpresaAlimentare,
                RegistroMercadoria = Auxiliar.IsInt(dr["RegistroMercadoria"].ToString()),
                RegistroTipoComplemento = Auxiliar.IsInt(dr["RegistroTipoComplemento"].ToString()),
                RegistroMercadoriaTamanho = dr["RegistroMercadoriaTamanho"].ToString()
            });
        }

        public static List<MercadoriaObservacaoVellaVik> ListarObservacoesVellaVik()
        {
            // Same shape as the complements export: every row, with no exclusion filter.
            return Listar("SELECT * FROM MercadoriasObservacoes", dr => new MercadoriaObservacaoVellaVik
            {
                RegistroEmpresa = Parametros.Configuracao.CodigoEmpresaAlimentare,
                RegistroMercadoria = Auxiliar.IsInt(dr["RegistroMercadoria"].ToString()),
                RegistroObservacao = Auxiliar.IsInt(dr["RegistroObservacao"].ToString()),
                RegistroMercadoriaTamanho = dr["RegistroMercadoriaTamanho"].ToString()
            });
        }

        public static List<MercadoriaImagemVellaVik> ListarImagensVellaVik()
        {
            // Only active goods with an image; IFNULL treats NULL the same as empty.
            return Listar($"SELECT CodigoMercadoria, ImagemMercadoria FROM {NomeTabela} WHERE DataHoraExclusao is null AND IFNULL(ImagemMercadoria, '') <> ''", dr => new MercadoriaImagemVellaVik
            {
                RegistroEmpresa = Parametros.Configuracao.CodigoEmpresaAlimentare,
                CodigoMercadoria = Auxiliar.IsInt(dr["CodigoMercadoria"].ToString()),
                ImagemMercadoria = dr["ImagemMercadoria"].ToString()
            });
        }

        #endregion
    }
}
