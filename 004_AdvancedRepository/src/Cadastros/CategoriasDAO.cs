/*
 * Maps rows of the Categorias table to Categoria and CategoriaMin objects and writes them back,
 * and also manages the tables that link categories to groups, complement types, observations,
 * sizes and printers. Reads build SQL from the shared Campos or CamposMin fragments, run it
 * through Connection.ExecutarComando, and turn each DataRow into a model through Definir,
 * DefinirMin or an inline initializer. Writes pass a key dictionary and a column dictionary to
 * Connection.GravarRegistro, ExcluirRegistro or LiberarRegistro. Deletion is soft: the code reads
 * DataHoraExclusao and flags IsExcluido instead of dropping rows. Most read methods catch every
 * exception, report it through Auxiliar.RecuperarErro and return an empty, default or partial
 * result instead of throwing.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using static Advanced.Domain.Entities.Cadastros.Mercadoria;
using Advanced.Domain.Entities.VellaVik;
using Advanced.Functions;
using Advanced.Repository.Fiscal;
using System.Data;

namespace Advanced.Repository.Cadastros
{
    /// <summary>
    /// Data Access Object (DAO) para Categoria, com métodos síncronos de CRUD.
    /// </summary>
    public static class CategoriasDAO
    {
        /// <summary>
        /// Builds a full Categoria from one row of a query that used Campos. It reads both the
        /// Categorias columns and the aliased join columns (NomeUsuarioExclusao,
        /// NomeImpressoraDelivery, IPImpressoraDelivery, NomeGrupoFiscal, NomeUnidade). If a new
        /// join or column is added to Campos, it must also be read here, and an alias renamed in
        /// Campos must be renamed here too. Otherwise DataRow indexing throws for the missing
        /// column.
        /// </summary>
        private static Categoria Definir(DataRow dr)
        {
            // Every numeric, boolean, date and decimal column goes through Auxiliar on its string
            // form, so a DBNull value arrives as the text ToString gives it rather than as a typed
            // null. The printer, delivery printer, fiscal group, unit and deletion user are always
            // created as objects, even when the LEFT JOIN found no match.
            Categoria model = new()
            {
                CodigoCategoria = Auxiliar.IsInt(dr["CodigoCategoria"].ToString()),
                NomeCategoria = dr["NomeCategoria"].ToString(),
                Impressora = new Impressora
                {
                    CodigoImpressora = Auxiliar.IsInt(dr["RegistroImpressora"].ToString()),
                    NomeImpressora = dr["NomeImpressora"].ToString(),
                    IP = dr["IP"].ToString()
                },
                isPersonalizavel = Auxiliar.IsBool(dr["isPersonalizavel"].ToString()),
                isComercializavelCliente = Auxiliar.IsBool(dr["isComercializavelCliente"].ToString()),
                UtilizarTamanhoNaImpressao = Auxiliar.IsBool(dr["UtilizarTamanhoNaImpressao"].ToString()),
                DataHoraExclusao = Auxiliar.IsDate(dr["DataHoraExclusao"].ToString()),
                UsuarioExclusao = new UsuarioMin
                {
                    CodigoUsuario = Auxiliar.IsInt(dr["RegistroUsuarioExclusao"].ToString()),
                    NomeUsuario = dr["NomeUsuarioExclusao"].ToString()
                },
                OrdemExibicao = Auxiliar.IsInt(dr["OrdemExibicao"].ToString()),
                Imagem = dr["Imagem"].ToString(),
                isImprimirExclusao = Auxiliar.IsBool(dr["isImprimirExclusao"].ToString()),
                HoraInicioComercializacao = dr["HoraInicioComercializacao"].ToString(),
                HoraTerminoComercializacao = dr["HoraTerminoComercializacao"].ToString(),
                isPrevisaoEstoque = Auxiliar.IsBool(dr["isPrevisaoEstoque"].ToString()),
                isOcultarObservacaoCliente = Auxiliar.IsBool(dr["isOcultarObservacaoCliente"].ToString()),
                QuantidadeMaximaMercadoriasAdicionais = Auxiliar.IsInt(dr["QuantidadeMaximaMercadoriasAdicionais"].ToString()),
                TipoCobrancaMercadoriasAdicionais = (TipoCobrancaMercadoriasAdicionais)Auxiliar.IsInt(dr["TipoCobrancaMercadoriasAdicionais"].ToString()),
                isImprimirInsumos = Auxiliar.IsBool(dr["isImprimirInsumos"].ToString()),
                AcrescimoAutomaticoDelivery = Auxiliar.IsDecimal(dr["AcrescimoAutomaticoDelivery"].ToString()),
                isObrigatoriaCliente = Auxiliar.IsBool(dr["isObrigatoriaCliente"].ToString()),
                isImprimirSomenteCodigoPesquisa = Auxiliar.IsBool(dr["isImprimirSomenteCodigoPesquisa"].ToString()),
                isConsiderarPromocoesMercadoriasAdicionais = Auxiliar.IsBool(dr["isConsiderarPromocoesMercadoriasAdicionais"].ToString()),
                isDuplicarQuantidadeAdicionais = Auxiliar.IsBool(dr["isDuplicarQuantidadeAdicionais"].ToString()),
                TipoMercadoria = Auxiliar.IsInt(dr["TipoMercadoria"].ToString()),
                OrigemMercadoria = Auxiliar.IsInt(dr["OrigemMercadoria"].ToString()),
                GrupoFiscal = new()
                {
                    CodigoGrupoFiscal = Auxiliar.IsInt(dr["RegistroGrupoFiscal"].ToString()),
                    NomeGrupoFiscal = dr["NomeGrupoFiscal"].ToString(),
                },
                Unidade = new()
                {
                    CodigoUnidade = dr["RegistroUnidade"].ToString(),
                    NomeUnidade = dr["NomeUnidade"].ToString(),
                },
                NCM = dr["NCM"].ToString(),
                CEST = dr["CEST"].ToString(),
                ImpressoraDelivery = new Impressora
                {
                    CodigoImpressora = Auxiliar.IsInt(dr["RegistroImpressoraDelivery"].ToString()),
                    NomeImpressora = dr["NomeImpressoraDelivery"].ToString(),
                    IP = dr["IPImpressoraDelivery"].ToString()
                },
                isBloquearEmissaoNFCe = Auxiliar.IsBool(dr["isBloquearEmissaoNFCe"].ToString()),
                RegistroGrupo = Auxiliar.IsInt(dr["RegistroGrupo"].ToString()),
                isBebida = Auxiliar.IsBool(dr["isBebida"].ToString()),
            };

            // A DataHoraExclusao that converted to DateTime.MinValue counts as not deleted. Any
            // other value marks the category as excluded, so the grid can show deleted rows
            // returned by Listar.
            if (!model.DataHoraExclusao.Equals(DateTime.MinValue))
                model.IsExcluido = true;

            // The row's Impressora is filled from RegistroImpressora plus the columns of the
            // unaliased Impressoras join. ImpressoraDelivery comes from the second, aliased join.
            return model;
        }

        /// <summary>
        /// Lightweight mapping that reads only the three columns that CamposMin selects. Passing it
        /// a row from a Campos query also works, because those columns are present there through
        /// Categorias.*.
        /// </summary>
        private static CategoriaMin DefinirMin(DataRow dr)
        {
            return new()
            {
                CodigoCategoria = Auxiliar.IsInt(dr["CodigoCategoria"].ToString()),
                NomeCategoria = dr["NomeCategoria"].ToString(),
                UtilizarTamanhoNaImpressao = Auxiliar.IsBool(dr["UtilizarTamanhoNaImpressao"].ToString())
            };
        }

        /// <summary>
        /// Nome da tabela no banco de dados.
        /// </summary>
        public static string NomeTabela { get; } = "Categorias";

        /// <summary>
        /// Campos usados nos filtros etc.
        /// </summary>
        private static string Campos { get; } =
            $"{NomeTabela}.*, {"UsuarioExclusao"}.{"NomeUsuario"} Nome{"UsuarioExclusao"},\r\n" +
            $"                {ImpressorasDAO.NomeTabela}.{"NomeImpressora"}, {ImpressorasDAO.NomeTabela}.{"IP"},\r\n" +
            $"                {GruposFiscaisDAO.NomeTabela}.{"NomeGrupoFiscal"}, {UnidadesDAO.NomeTabela}.{"NomeUnidade"},\r\n" +
            $"                ImpressoraDelivery.{"NomeImpressora"} NomeImpressoraDelivery, ImpressoraDelivery.{"IP"} IPImpressoraDelivery\r\n" +
            $"                FROM {NomeTabela}\r\n" +
            $"                LEFT JOIN {UsuariosDAO.NomeTabela} {"UsuarioExclusao"} \r\n" +
            $"                    ON {"UsuarioExclusao"}.{"CodigoUsuario"} = {NomeTabela}.Registro{"UsuarioExclusao"}\r\n" +
            $"                LEFT JOIN {ImpressorasDAO.NomeTabela} \r\n" +
            $"                    ON {ImpressorasDAO.NomeTabela}.{"CodigoImpressora"} = {NomeTabela}.Registro{"Impressora"}\r\n" +
            $"                LEFT JOIN {GruposFiscaisDAO.NomeTabela}\r\n" +
            $"                    ON {GruposFiscaisDAO.NomeTabela}.{"CodigoGrupoFiscal"} = {NomeTabela}.Registro{"GrupoFiscal"}\r\n" +
            $"                LEFT JOIN {UnidadesDAO.NomeTabela}\r\n" +
            $"                    ON {UnidadesDAO.NomeTabela}.{"CodigoUnidade"} = {NomeTabela}.Registro{"Unidade"}\r\n" +
            $"                LEFT JOIN {ImpressorasDAO.NomeTabela} ImpressoraDelivery\r\n" +
            $"                    ON ImpressoraDelivery.{"CodigoImpressora"} = {NomeTabela}.Registro{"ImpressoraDelivery"}";

        /// <summary>
        /// Expands to "Categorias.CodigoCategoria,
        /// Categorias.NomeCategoria,Categorias.UtilizarTamanhoNaImpressao FROM Categorias". Like
        /// Campos it already contains the FROM clause, so callers only prepend SELECT and append a
        /// WHERE. It has no joins, which keeps ListarMin and ObterCategoria to a single table.
        /// </summary>
        private static string CamposMin { get; } =
            $"{NomeTabela}.{"CodigoCategoria"}, {NomeTabela}.{"NomeCategoria"}," +
            $"{NomeTabela}.{"UtilizarTamanhoNaImpressao"} " +
            $"FROM {NomeTabela}";

        #region Categoria CRUD PADRÃO

        /// <summary>
        /// Saves every editable column of a category, keyed by CodigoCategoria. OrdemExibicao,
        /// RegistroImpressora and RegistroImpressoraDelivery are not in the column set, so this
        /// call leaves them untouched. GravarOrdemExibicao and the two printer methods write them.
        /// isGravarLog is passed through to Connection.GravarRegistro unchanged.
        /// </summary>
        public static bool Gravar(Categoria model, bool isGravarLog = true)
        {
            // The key always carries the code, even when it is 0 for a category that has not been
            // saved yet. Several values here are read through a CategoriaMin cast, so they are the
            // members as CategoriaMin exposes them.
            Dictionary<string, object> modelKey = new()
            {
                { "CodigoCategoria", ((CategoriaMin)model).CodigoCategoria }
            };

            Dictionary<string, object> modelDados = new();

            // The code goes into the column set only when it is positive. A new category with code
            // 0, for example, sends no CodigoCategoria column at all.
            if (((CategoriaMin)model).CodigoCategoria > 0)
                modelDados.Add("CodigoCategoria", ((CategoriaMin)model).CodigoCategoria);

            modelDados.Add("NomeCategoria", ((CategoriaMin)model).NomeCategoria);
            modelDados.Add("isPersonalizavel", model.isPersonalizavel);
            modelDados.Add("UtilizarTamanhoNaImpressao", ((CategoriaMin)model).UtilizarTamanhoNaImpressao);
            modelDados.Add("Imagem", model.Imagem);
            modelDados.Add("isComercializavelCliente", model.isComercializavelCliente);
            modelDados.Add("isImprimirExclusao", model.isImprimirExclusao);
            modelDados.Add("HoraInicioComercializacao", model.HoraInicioComercializacao);
            modelDados.Add("HoraTerminoComercializacao", model.HoraTerminoComercializacao);
            modelDados.Add("isPrevisaoEstoque", ((CategoriaMin)model).isPrevisaoEstoque);
            modelDados.Add("isOcultarObservacaoCliente", model.isOcultarObservacaoCliente);
            modelDados.Add("QuantidadeMaximaMercadoriasAdicionais", model.QuantidadeMaximaMercadoriasAdicionais);
            // The enum is stored as its integer value. Definir casts the integer back, so the
            // enum's numbering must stay stable.
            modelDados.Add("TipoCobrancaMercadoriasAdicionais", (int)model.TipoCobrancaMercadoriasAdicionais);
            modelDados.Add("isImprimirInsumos", ((CategoriaMin)model).isImprimirInsumos);
            modelDados.Add("AcrescimoAutomaticoDelivery", ((CategoriaMin)model).AcrescimoAutomaticoDelivery);
            modelDados.Add("isObrigatoriaCliente", model.isObrigatoriaCliente);
            modelDados.Add("isImprimirSomenteCodigoPesquisa", ((CategoriaMin)model).isImprimirSomenteCodigoPesquisa);
            modelDados.Add("isConsiderarPromocoesMercadoriasAdicionais", ((CategoriaMin)model).isConsiderarPromocoesMercadoriasAdicionais);
            modelDados.Add("isDuplicarQuantidadeAdicionais", ((CategoriaMin)model).isDuplicarQuantidadeAdicionais);
            modelDados.Add("TipoMercadoria", model.TipoMercadoria);
            modelDados.Add("OrigemMercadoria", model.OrigemMercadoria);
            // GrupoFiscal and Unidade are dereferenced here without a null check, so both must be
            // non-null objects on the model. Definir always creates them.
            modelDados.Add("RegistroGrupoFiscal", model.GrupoFiscal.CodigoGrupoFiscal);
            modelDados.Add("RegistroUnidade", model.Unidade.CodigoUnidade);
            modelDados.Add("NCM", model.NCM);
            modelDados.Add("CEST", model.CEST);
            modelDados.Add("isBloquearEmissaoNFCe", model.isBloquearEmissaoNFCe);
            modelDados.Add("RegistroGrupo", ((CategoriaMin)model).RegistroGrupo);
            modelDados.Add("isBebida", model.isBebida);

            // The result is whatever GravarRegistro reports. Gravar itself has no try/catch, so an
            // exception from the connection layer reaches the caller.
            return Connection.GravarRegistro(NomeTabela, modelKey, modelDados, isGravarLog);
        }

        /// <summary>
        /// Soft-deletes a category by its code. The in-memory model is updated first so that the
        /// grid row can show the deletion at once. This update happens whatever ExcluirRegistro
        /// later returns.
        /// </summary>
        public static bool Excluir(Categoria model)
        {
            Dictionary<string, object> modelKey = new()
            {
                { "CodigoCategoria", ((CategoriaMin)model).CodigoCategoria },
            };

            //O método que chama essa função já preenche o objeto Usuario de sessão e a InformacaoLote
            model.DataHoraExclusao = DateTime.Now;

            //Resgatando os dados de exclusão para atualizar o model que vai para linha do registro para exibição imediata no grid.
            model.UsuarioExclusao!.NomeUsuario = Parametros.Usuario!.NomeUsuario;

            // IsExcluido is set directly here, because this model is not re-read through Definir.
            model.IsExcluido = true;

            // Only the key is passed. The deletion timestamp and user on the stored row are left
            // to Connection.ExcluirRegistro, and the third argument is false.
            return Connection.ExcluirRegistro(NomeTabela, modelKey, false);
        }

        /// <summary>
        /// Reverses Excluir for a category. DataHoraExclusao goes back to DateTime.MinValue, which
        /// Definir treats as not deleted, and the deleting user's name is blanked before the row is
        /// released.
        /// </summary>
        public static bool Liberar(Categoria model)
        {
            Dictionary<string, object> modelKey = new()
            {
                { "CodigoCategoria", ((CategoriaMin)model).CodigoCategoria }
            };

            //O método que chama essa função já preenche o objeto Usuario de sessão e a InformacaoLote
            model.DataHoraExclusao = DateTime.MinValue;

            //Resgatando os dados de exclusão para atualizar o model que vai para linha do registro para exibição imediata no grid.
            model.UsuarioExclusao!.NomeUsuario = string.Empty;

            // As in Excluir, the model's flags change before LiberarRegistro runs and regardless
            // of its result.
            model.IsExcluido = false;

            return Connection.LiberarRegistro(NomeTabela, modelKey);
        }

        /// <summary>
        /// Loads one category with all its joined data by code. When no row matches or the query
        /// throws, the caller gets a new, empty Categoria rather than null, so code 0 on the result
        /// is the only sign that nothing was found.
        /// </summary>
        public static Categoria Recuperar(int codigoCategoria)
        {
            Categoria model = new();

            // With codigoCategoria 12, the query ends in " WHERE Categorias.CodigoCategoria=12".
            // The integer is interpolated directly into the text.
            string sql = $"SELECT {Campos}" +
            $" WHERE {NomeTabela}.{"CodigoCategoria"}={codigoCategoria}";

            try
            {
                DataTable dtRetorno = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);

                // Only the first row is mapped. The code is expected to identify at most one
                // category.
                if (dtRetorno.Rows.Count > 0)
                    model = Definir(dtRetorno.Rows[0]);
            }
            catch (Exception err)
            {
                // The error is reported and swallowed, and the empty model from above is returned.
                _ = Auxiliar.RecuperarErro(err, true);
            }

            return model;
        }

        /// <summary>
        /// Returns every category, deleted ones included, with full joined data, highest code
        /// first. Each row's IsExcluido comes from Definir. On a query error the list comes back
        /// empty, or partly filled if mapping failed partway through.
        /// </summary>
        public static List<Categoria> Listar()
        {
            List<Categoria>? listaRegistros = new();

            // The descending order puts the most recently numbered categories at the top.
            var sql = $"SELECT {Campos}" +
            $" ORDER BY {NomeTabela}.{"CodigoCategoria"} " +
            $"DESC";

            try
            {
                DataTable dtRetorno = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);

                foreach (DataRow dr in dtRetorno.Rows)
                    listaRegistros.Add(Definir(dr));
            }
            catch (Exception err)
            {
                _ = Auxiliar.RecuperarErro(err, true);
            }

            return listaRegistros;
        }

        public static List<CategoriaMin> ListarMin()
        {
            List<CategoriaMin>? listaRegistros = new();
            // Unlike Listar, this filters on DataHoraExclusao being SQL NULL, so only active
            // categories are returned, and only the three light columns.
            var sql = $"SELECT {CamposMin} WHERE {NomeTabela}.DataHoraExclusao is null";

            try
            {
                DataTable dtRetorno = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);

                foreach (DataRow dr in dtRetorno.Rows)
                    listaRegistros.Add(DefinirMin(dr));
            }
            catch (Exception err)
            {
                _ = Auxiliar.RecuperarErro(err, true);
            }

            return listaRegistros;
        }

        /// <summary>
        /// Obtém uma lista de <see cref="Categoria"/>s pertencentes a um grupo específico.
        /// </summary>
        public static List<Categoria> ListarCategoriasPorGrupo(int grupo)
        {
            try
            {
                // The extra "RegistroGrupo > 0" condition means a grupo of 0 or below matches
                // nothing. With grupo 0, for example, "RegistroGrupo = 0 AND RegistroGrupo > 0"
                // can never both hold, so ungrouped categories are never returned as a group.
                // Deleted categories are not filtered out.
                var sql = $"SELECT {Campos} WHERE {NomeTabela}.RegistroGrupo = {grupo} AND {NomeTabela}.RegistroGrupo > 0";
                DataTable dtRetorno = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);

                // Each row goes through the full Definir mapping, so joined printer, fiscal group
                // and unit data are included.
                var lista = dtRetorno.Rows.Cast<DataRow>().Select(dr => Definir(dr)!).ToList();

                return lista;
            }
            catch (Exception err)
            {
                _ = Auxiliar.RecuperarErro(err, true);
                // Failure gives a fresh empty list, which callers cannot tell apart from a group
                // with no categories.
                return new List<Categoria>();
            }
        }

        /// <summary>
        /// Light lookup by code. Unlike Recuperar, it returns null both when the code is not found
        /// and when the query fails. It does not filter out deleted categories.
        /// </summary>
        public static CategoriaMin? ObterCategoria(int codigoCategoria)
        {
            try
            {
                // LIMIT 1 caps the result at one row even if the code were repeated.
                var sql = $"SELECT {CamposMin} WHERE {NomeTabela}.CodigoCategoria = {codigoCategoria} LIMIT 1";
                var dtRetorno = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);

                return dtRetorno.Rows.Count > 0 ? DefinirMin(dtRetorno.Rows[0]) : null;
            }
            catch (Exception err)
            {
                _ = Auxiliar.RecuperarErro(err, true);
                return null;
            }
        }

        /// <summary>
        /// Writes only OrdemExibicao for one category, keyed by its code. The column set excludes
        /// everything else, so reordering leaves the rest of the row as it is.
        /// </summary>
        public static bool GravarOrdemExibicao(Categoria model)
        {
            Dictionary<string, object> modelKey = new()
            {
                { "CodigoCategoria", ((CategoriaMin)model).CodigoCategoria }
            };

            Dictionary<string, object> modelDados = new()
            {
                { "OrdemExibicao", ((CategoriaMin)model).OrdemExibicao }
            };

            // Logging is always off for this write, whatever the caller's setting elsewhere.
            return Connection.GravarRegistro(NomeTabela, modelKey, modelDados, false);
        }


        #endregion

        #region Grupos de Categorias

        //Grupos tabela nova // comandos CRUD :

        public static CategoriaGrupo? ObterGrupoPorCodigo(int codigoGrupo)
        {
            // Reads one row of CategoriasGrupos by code. It returns null when the group does not
            // exist or the query throws.
            try
            {
                // "SELECT *" is used, so the four columns mapped below must exist under exactly
                // these names in CategoriasGrupos.
                var sql = $"SELECT * FROM CategoriasGrupos WHERE CodigoGrupo = {codigoGrupo} LIMIT 1";
                var dtRetorno = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);

                if (dtRetorno.Rows.Count == 0)
                    return null;

                // TipoCobranca shares the TipoCobrancaMercadoriasAdicionais enum with categories,
                // stored as an integer and cast back here.
                return new CategoriaGrupo
                {
                    CodigoGrupo = Auxiliar.IsInt(dtRetorno.Rows[0]["CodigoGrupo"].ToString()),
                    NomeGrupo = dtRetorno.Rows[0]["NomeGrupo"].ToString(),
                    TipoCobranca = (TipoCobrancaMercadoriasAdicionais)Auxiliar.IsInt(dtRetorno.Rows[0]["TipoCobranca"].ToString()),
                    QuantidadeMaximaAdicional = Auxiliar.IsInt(dtRetorno.Rows[0]["QuantidadeMaximaAdicional"].ToString())
                };
            }
            catch (Exception err)
            {
                _ = Auxiliar.RecuperarErro(err, true);
                return null;
            }
        }

        /// <summary>
        /// Saves a category group with the same pattern as Gravar. The code is always in the key
        /// but goes into the column set only when positive, so a new group with code 0 sends no
        /// CodigoGrupo column.
        /// </summary>
        public static bool GravarGrupo(CategoriaGrupo model, bool isGravarLog = true)
        {
            Dictionary<string, object> modelKey = new()
            {
                { "CodigoGrupo", model.CodigoGrupo }
            };

            Dictionary<string, object> modelDados = new();

            if (model.CodigoGrupo > 0)
                modelDados.Add("CodigoGrupo", model.CodigoGrupo);

            modelDados.Add("NomeGrupo", model.NomeGrupo);
            modelDados.Add("TipoCobranca", (int)model.TipoCobranca);
            modelDados.Add("QuantidadeMaximaAdicional", model.QuantidadeMaximaAdicional);

            // The table name is written literally here rather than through a NomeTabela property
            // as for Categorias.
            return Connection.GravarRegistro("CategoriasGrupos", modelKey, modelDados, isGravarLog);
        }

        /// <summary>
        /// Returns all category groups in whatever order the database yields, since there is no
        /// ORDER BY and no filter.
        /// </summary>
        public static List<CategoriaGrupo> ListarGrupos()
        {
            List<CategoriaGrupo>? listaRegistros = new();

            // This mapping duplicates the one in ObterGrupoPorCodigo. A column added to
            // CategoriasGrupos must be mapped in both places.
            var sql = $"SELECT * FROM CategoriasGrupos";

            try
            {
                DataTable dtRetorno = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);

                foreach (DataRow dr in dtRetorno.Rows)
                {
                    var model = new CategoriaGrupo()
                    {
                        CodigoGrupo = Auxiliar.IsInt(dr["CodigoGrupo"].ToString()),
                        NomeGrupo = dr["NomeGrupo"].ToString(),
                        TipoCobranca = (TipoCobrancaMercadoriasAdicionais)Auxiliar.IsInt(dr["TipoCobranca"].ToString()),
                        QuantidadeMaximaAdicional = Auxiliar.IsInt(dr["QuantidadeMaximaAdicional"].ToString())
                    };

                    listaRegistros.Add(model);
                }
            }
            catch (Exception err)
            {
                // On error, the groups mapped before the failure are still returned.
                _ = Auxiliar.RecuperarErro(err, true);
            }
            return listaRegistros;
        }

        #endregion

        #region Tipos de Complementos

        //Recuperar lista complementos tabelas TiposComplementos + CategoriasTiposComplementos :

        public static List<Categoria> ListarCategoriasTiposComplementos(int codigoTipoComplemento)
        {
            List<Categoria>? listaRegistros = new();

            // The type filter sits in the LEFT JOIN's ON clause, not in WHERE. This way every
            // active category appears, and IsMarcado holds the linked RegistroCategoria when a
            // CategoriasTiposComplementos row exists for this type, or NULL when it does not.
            var sql = $"SELECT c.CodigoCategoria, c.NomeCategoria, ctc.RegistroCategoria IsMarcado FROM Categorias c\r\n" +
            $"                LEFT JOIN CategoriasTiposComplementos ctc " +
            $"ON ctc.RegistroTipoComplemento = {codigoTipoComplemento} \r\n" +
            $"                    " +
            $"AND ctc.RegistroCategoria = c.CodigoCategoria \r\n" +
            $"                " +
            $"WHERE c.DataHoraExclusao is null ORDER BY c.CodigoCategoria DESC";

            try
            {
                DataTable dtRetorno = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);

                foreach (DataRow dr in dtRetorno.Rows)
                {

                    // The IsMarcado column carries a category code, not a flag. Convert.ToBoolean
                    // on an int is true for any non-zero value. For example, category 7 linked to
                    // the type reads 7 and becomes true.
                    var model = new Categoria()
                    {
                        CodigoCategoria = Auxiliar.IsInt(dr["CodigoCategoria"].ToString()),
                        NomeCategoria = dr["NomeCategoria"].ToString(),
                        IsMarcado = Convert.ToBoolean(Auxiliar.IsInt(dr["IsMarcado"].ToString())),
                    };

                    listaRegistros.Add(model);
                }
            }
            catch (Exception err)
            {
                _ = Auxiliar.RecuperarErro(err, true);
            }

            return listaRegistros;
        }

        //Utilizado em função de possívelmente haver desmarcação durante edição, e isso
        //removeria os registros do tipo complemento desatualizados
        public static bool GravarCategoriasTiposComplementos(List<Categoria> listaCategorias, int codigoTipoComplemento)
        {

            // Replaces the whole set of categories linked to one complement type. All existing
            // link rows for the type are removed first, so categories that were unchecked during
            // editing do not keep stale links.
            Dictionary<string, object> paramDelete = new()
            {
                {"RegistroTipoComplemento", codigoTipoComplemento}
            };

            // The result of the delete is discarded, and the inserts below run even if it failed.
            _ = Connection.ExcluirRegistro("CategoriasTiposComplementos", paramDelete, true);

            bool retorno = false;
            // Every category in the list gets a link, and IsMarcado is not checked. The caller
            // therefore passes only the categories that should stay linked.
            foreach (var categoria in listaCategorias)
                retorno = GravarCategoriaTipoComplemento(((CategoriaMin)categoria).CodigoCategoria, codigoTipoComplemento);

            // Only the result of the last insert is returned. An empty list returns false even
            // though the old links were already deleted.
            return retorno;
        }

        public static bool GravarCategoriaTipoComplemento(int codigoCategoria, int codigoTipoComplemento)
        {
            //Gravar na CategoriasTiposComplementos :
            Dictionary<string, object> param = new()
            {
                {"RegistroCategoria", codigoCategoria},
                {"RegistroTipoComplemento", codigoTipoComplemento}
            };
            // The same dictionary serves as both key and column set, since the link row consists
            // only of the two codes.
            return Connection.GravarRegistro("CategoriasTiposComplementos", param, param);
        }

        #endregion

        #region Observações  

        //Observações > Vincular em Categorias :

        public static List<Categoria> ListarCategoriasObservacoes(int codigoObservacao)
        {
            List<Categoria>? listaRegistros = new();

            // Same LEFT JOIN pattern as the complement-type listing. The observation filter sits
            // in the ON clause, so all active categories come back, and IsMarcado is the linked
            // category code or NULL. The RegistroCategoria and RegistroObservacao columns here are
            // unqualified.
            var sql = $"SELECT CodigoCategoria, NomeCategoria, RegistroCategoria IsMarcado FROM Categorias\r\n" +
            $"                LEFT JOIN CategoriasObservacoes " +
            $"ON RegistroObservacao = {codigoObservacao}\r\n" +
            $"                    AND RegistroCategoria " +
            $"= Categorias.CodigoCategoria \r\n" +
            $"                " +
            $"WHERE Categorias.DataHoraExclusao is null ORDER BY Categorias.CodigoCategoria DESC";

            try
            {
                DataTable dtRetorno = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);

                foreach (DataRow dr in dtRetorno.Rows)
                {
                    // As with complement types, a non-zero IsMarcado becomes true.
                    var model = new Categoria()
                    {
                        CodigoCategoria = Auxiliar.IsInt(dr["CodigoCategoria"].ToString()),
                        NomeCategoria = dr["NomeCategoria"].ToString(),
                        IsMarcado = Convert.ToBoolean(Auxiliar.IsInt(dr["IsMarcado"].ToString())),
                    };

                    listaRegistros.Add(model);
                }
            }
            catch (Exception err)
            {
                _ = Auxiliar.RecuperarErro(err, true);
            }

            return listaRegistros;
        }

        public static bool GravarCategoriasObservacoes(List<Categoria> listaCategorias, int codigoObservacao)
        {

            // Replaces all category links for one observation. Every row for the observation is
            // deleted first, then one row is written per category passed in.
            Dictionary<string, object> paramDelete = new()
            {
                {"RegistroObservacao", codigoObservacao}
            };

            // The delete's result is ignored, and a failure here does not stop the inserts.
            _ = Connection.ExcluirRegistro("CategoriasObservacoes", paramDelete, true);

            bool retorno = false;
            // Each category in the list is linked regardless of IsMarcado. The return value
            // reflects only the last insert, and false for an empty list.
            foreach (var categoria in listaCategorias)
                retorno = GravarCategoriaObservacao(((CategoriaMin)categoria).CodigoCategoria, codigoObservacao);

            return retorno;
        }

        public static bool GravarCategoriaObservacao(int codigoCategoria, int codigoObservacao)
        {
            //Gravar na CategoriasObservacoes :
            Dictionary<string, object> param = new()
            {
                {"RegistroCategoria", codigoCategoria},
                {"RegistroObservacao", codigoObservacao}
            };
            // Key and column set are the same pair of codes, as in GravarCategoriaTipoComplemento.
            return Connection.GravarRegistro("CategoriasObservacoes", param, param);
        }

        #endregion

        #region Tamanhos   

        public static List<Tamanho> ListarTamanhosPorCategoria(Categoria categoria)
        {
            List<Tamanho>? listaRegistros = new();

            // Lists a category's sizes, deleted ones included. The usage comes from the
            // CategoriasTamanhos table, and the deleting user's name comes through a LEFT JOIN to
            // Usuarios under the alias UsuarioExclusao.
            var sql = $"SELECT ct.*, UsuarioExclusao.NomeUsuario NomeUsuarioExclusao FROM CategoriasTamanhos ct\r\n" +
            $"            LEFT JOIN Usuarios UsuarioExclusao " +
            $"ON UsuarioExclusao.CodigoUsuario " +
            $"= ct.RegistroUsuarioExclusao\r\n" +
            $"            " +
            $"WHERE ct.RegistroCategoria = {((CategoriaMin)categoria).CodigoCategoria}";

            try
            {
                DataTable dtRetorno = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);

                foreach (DataRow dr in dtRetorno.Rows)
                {
                    // CodigoTamanho is a string, not an int, and together with RegistroCategoria
                    // it forms the key used by the size write methods below.
                    var model = new Tamanho()
                    {
                        CodigoTamanho = dr["CodigoTamanho"].ToString()!,
                        Indice = Auxiliar.IsInt(dr["Indice"].ToString()),
                        isComercializavelCliente = Auxiliar.IsBool(dr["isComercializavelCliente"].ToString()),
                        PrecoMercadoriaAdicional = Auxiliar.IsDecimal(dr["PrecoMercadoriaAdicional"].ToString()),
                        isMercadoriaAdicional = Auxiliar.IsBool(dr["isMercadoriaAdicional"].ToString()),
                        QuantidadeMaximaMercadoriasAdicionais = Auxiliar.IsInt(dr["QuantidadeMaximaMercadoriasAdicionais"].ToString()),
                        DataHoraExclusao = Auxiliar.IsDate(dr["DataHoraExclusao"].ToString()),
                        UsuarioExclusao = new UsuarioMin
                        {
                            CodigoUsuario = Auxiliar.IsInt(dr["RegistroUsuarioExclusao"].ToString()),
                            NomeUsuario = dr["NomeUsuarioExclusao"].ToString()
                        },
                    };

                    // Same rule as Definir: only a DataHoraExclusao of DateTime.MinValue counts as
                    // active.
                    if (!model.DataHoraExclusao.Equals(DateTime.MinValue))
                        model.IsExcluido = true;

                    listaRegistros.Add(model);
                }
            }
            catch (Exception err)
            {
                // A failure returns the sizes mapped so far. ListarAlimentare relies on this
                // method and therefore inherits the partial result.
                _ = Auxiliar.RecuperarErro(err, true);
            }

            return listaRegistros;
        }

        /// <summary>
        /// Saves one size of a category, keyed by category code plus CodigoTamanho. When
        /// isAtualizarTamanhosMercadorias is true, the same size is first written to every
        /// merchandise item of the category, and only then is the category's own size row saved.
        /// </summary>
        public static bool GravarCategoriaTamanho(Categoria categoria, Tamanho tamanho, bool isAtualizarTamanhosMercadorias = true)
        {
            Dictionary<string, object> modelKey = new()
            {
                { "RegistroCategoria", ((CategoriaMin)categoria).CodigoCategoria },
                { "CodigoTamanho", tamanho.CodigoTamanho },
            };

            // The key columns are repeated in the column set, so they are written along with the
            // size settings.
            Dictionary<string, object> modelDados = new()
            {
                { "RegistroCategoria", ((CategoriaMin)categoria).CodigoCategoria },
                { "CodigoTamanho", tamanho.CodigoTamanho },
                { "Indice", tamanho.Indice },
                { "isComercializavelCliente", tamanho.isComercializavelCliente },
                { "PrecoMercadoriaAdicional", tamanho.PrecoMercadoriaAdicional },
                { "isMercadoriaAdicional", tamanho.isMercadoriaAdicional },
                { "QuantidadeMaximaMercadoriasAdicionais", tamanho.QuantidadeMaximaMercadoriasAdicionais }
            };

            // Passing false skips the per-merchandise writes and saves only the category size row.
            if (isAtualizarTamanhosMercadorias)
            {
                // The merchandise list is fetched once. Its Count drives the progress text, for
                // example "Atualizando Tamanho G (2/5)...".
                var listaMercadoriasMin = MercadoriasDAO.ListarMinPorCategoria(categoria);

                var countMercadoria = 1;
                foreach (var mercadoriaMin in listaMercadoriasMin)
                {
                    Auxiliar.AtualizarLoading($"Atualizando Tamanho {tamanho.CodigoTamanho} " +
                        $"({countMercadoria}/{listaMercadoriasMin.Count})...", TipoLoading.Atualizacao, false);

                    // Each merchandise is represented by a Mercadoria carrying only its code. The
                    // per-item results are discarded, so one failing item does not stop the loop
                    // or change the return value.
                    _ = MercadoriasDAO.GravarMercadoriaTamanho(new Mercadoria()
                    {
                        CodigoMercadoria = mercadoriaMin.CodigoMercadoria
                    }, tamanho, false);

                    countMercadoria += 1;
                }
            }

            // The return value reflects only this final write to CategoriasTamanhos, with logging
            // on.
            return Connection.GravarRegistro("CategoriasTamanhos", modelKey, modelDados, true);
        }

        public static bool ExcluirCategoriaTamanho(Categoria categoria, Tamanho tamanho)
        {
            // Soft-deletes a size for a category. The deletion is first applied to every
            // merchandise item of the category through MercadoriasDAO.ExcluirMercadoriaTamanho,
            // with progress shown per item, and then to the category's own size row.
            Dictionary<string, object> modelKey = new()
            {
                { "RegistroCategoria", ((CategoriaMin)categoria).CodigoCategoria },
                { "CodigoTamanho", tamanho.CodigoTamanho },
            };

            var listaMercadoriasMin = MercadoriasDAO.ListarMinPorCategoria(categoria);

            var countMercadoria = 1;
            foreach (var mercadoriaMin in listaMercadoriasMin)
            {
                Auxiliar.AtualizarLoading($"Inativando Tamanho {tamanho.CodigoTamanho} " +
                    $"({countMercadoria}/{listaMercadoriasMin.Count})...", TipoLoading.Atualizacao, false);

                // Per-item results are ignored, and the loop always runs over the whole list.
                _ = MercadoriasDAO.ExcluirMercadoriaTamanho(new Mercadoria()
                {
                    CodigoMercadoria = mercadoriaMin.CodigoMercadoria
                }, tamanho);

                countMercadoria += 1;
            }

            //O método que chama essa função já preenche o objeto Usuario de sessão e a InformacaoLote
            tamanho.DataHoraExclusao = DateTime.Now;

            //Resgatando os dados de exclusão para atualizar o model que vai para linha do registro para exibição imediata no grid.
            tamanho.UsuarioExclusao!.CodigoUsuario = ((UsuarioMin)Parametros.Usuario!).CodigoUsuario;

            // The in-memory size gets the current time and the session user's code before this
            // call. Unlike Excluir, this sets the user's code rather than the name, and does not
            // set IsExcluido.
            return Connection.ExcluirRegistro("CategoriasTamanhos", modelKey, isExclusaoReal: false);
        }

        /// <summary>
        /// Reactivates a size across all merchandise items of the category and then on the
        /// category's own row, mirroring ExcluirCategoriaTamanho.
        /// </summary>
        public static bool LiberarCategoriaTamanho(Categoria categoria, Tamanho tamanho)
        {
            Dictionary<string, object> modelKey = new()
            {
                { "RegistroCategoria", ((CategoriaMin)categoria).CodigoCategoria },
                { "CodigoTamanho", tamanho.CodigoTamanho },
            };

            var listaMercadoriasMin = MercadoriasDAO.ListarMinPorCategoria(categoria);

            var countMercadoria = 1;
            foreach (var mercadoriaMin in listaMercadoriasMin)
            {
                Auxiliar.AtualizarLoading($"Ativando Tamanho {tamanho.CodigoTamanho} " +
                    $"({countMercadoria}/{listaMercadoriasMin.Count})...", TipoLoading.Atualizacao, false);

                // Per-merchandise results are discarded here too.
                _ = MercadoriasDAO.LiberarMercadoriaTamanho(new Mercadoria()
                {
                    CodigoMercadoria = mercadoriaMin.CodigoMercadoria
                }, tamanho);

                countMercadoria += 1;
            }

            //O método que chama essa função já preenche o objeto Usuario de sessão e a InformacaoLote
            tamanho.DataHoraExclusao = DateTime.MinValue;

            //Resgatando os dados de exclusão para atualizar o model que vai para linha do registro para exibição imediata no grid.
            tamanho.UsuarioExclusao = new();

            // Before the release, the model's date is reset to DateTime.MinValue and
            // UsuarioExclusao is replaced by a new empty object rather than blanked field by
            // field.
            return Connection.LiberarRegistro("CategoriasTamanhos", modelKey);
        }

        #endregion

        #region Impressora   

        //Comandas/Produção :

        public static List<Categoria> ListarCategoriasComandasImpressoras(int codigoImpressora)
        {
            List<Categoria>? listaRegistros = new();

            // Lists active categories for the order-slip printer screen. The LEFT JOIN matches an
            // Impressoras row only when the category's RegistroImpressora equals the given
            // printer, so IsMarcado is that printer's code or NULL. For example, with
            // codigoImpressora 3, a category on printer 3 reads 3 (marked), and one on printer 5
            // reads NULL.
            var sql = $"SELECT CodigoCategoria, NomeCategoria, CodigoImpressora IsMarcado, OrdemExibicao FROM Categorias\r\n" +
            $"                LEFT JOIN Impressoras ON RegistroImpressora " +
            $"= {codigoImpressora} " +
            $"\r\n" +
            $"                    AND CodigoImpressora = " +
            $"Categorias.RegistroImpressora \r\n" +
            $"                " +
            $"WHERE Categorias.DataHoraExclusao is null";

            try
            {
                DataTable dtRetorno = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);

                foreach (DataRow dr in dtRetorno.Rows)
                {
                    // A non-zero printer code becomes IsMarcado = true. OrdemExibicao is carried
                    // along for display.
                    var model = new Categoria()
                    {
                        CodigoCategoria = Auxiliar.IsInt(dr["CodigoCategoria"].ToString()),
                        NomeCategoria = dr["NomeCategoria"].ToString(),
                        IsMarcado = Convert.ToBoolean(Auxiliar.IsInt(dr["IsMarcado"].ToString())),
                        OrdemExibicao = Auxiliar.IsInt(dr["OrdemExibicao"].ToString()),
                    };

                    listaRegistros.Add(model);
                }
            }
            catch (Exception err)
            {
                _ = Auxiliar.RecuperarErro(err, true);
            }

            return listaRegistros;
        }

        /// <summary>
        /// Writes the order-slip printer for each category in the list, one write per category. The
        /// result returned is that of the last write, or false for an empty list.
        /// </summary>
        public static bool GravarCategoriasComandasImpressoras(List<Categoria> listaCategorias, int codigoImpressora)
        {
            bool retorno = false;
            foreach (var categoria in listaCategorias)
            {
                Dictionary<string, object> modelKey = new()
                {
                    { "CodigoCategoria", ((CategoriaMin)categoria).CodigoCategoria }
                };

                // Marked categories are set to this printer with the key being only the category
                // code, so they take it over from whichever printer they had.
                int registroImpressora = codigoImpressora;

                // For an unmarked category, the key also requires RegistroImpressora to equal this
                // printer and the value becomes 0. With codigoImpressora 3, a category on printer
                // 3 is cleared to 0, while one on printer 5 does not match the key and keeps
                // printer 5.
                if (!categoria.IsMarcado)
                {
                    modelKey.Add("RegistroImpressora", codigoImpressora);
                    registroImpressora = 0;
                }

                Dictionary<string, object> modelDados = new()
                {
                    { "RegistroImpressora", registroImpressora }
                };

                // The extra fourth and fifth arguments (true, true) go unchanged to
                // Connection.GravarRegistro for every category.
                retorno = Connection.GravarRegistro(NomeTabela, modelKey, modelDados, true, true);
            }

            return retorno;
        }

        //Deliverys/Produção :

        public static List<Categoria> ListarCategoriasDeliverysImpressoras(int codigoImpressora)
        {
            List<Categoria>? listaRegistros = new();

            // Same listing as the order-slip one, but matched on RegistroImpressoraDelivery.
            // IsMarcado is the printer code when the category's delivery printer is the given one,
            // and NULL otherwise.
            var sql = $"SELECT CodigoCategoria, NomeCategoria, CodigoImpressora IsMarcado, OrdemExibicao FROM Categorias\r\n" +
            $"                LEFT JOIN Impressoras ON RegistroImpressoraDelivery " +
            $"= {codigoImpressora} AND " +
            $"CodigoImpressora = RegistroImpressoraDelivery " +
            $"\r\n" +
            $"                " +
            $"WHERE Categorias.DataHoraExclusao is null";

            try
            {
                DataTable dtRetorno = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);

                foreach (DataRow dr in dtRetorno.Rows)
                {
                    var model = new Categoria()
                    {
                        CodigoCategoria = Auxiliar.IsInt(dr["CodigoCategoria"].ToString()),
                        NomeCategoria = dr["NomeCategoria"].ToString(),
                        IsMarcado = Convert.ToBoolean(Auxiliar.IsInt(dr["IsMarcado"].ToString())),
                        OrdemExibicao = Auxiliar.IsInt(dr["OrdemExibicao"].ToString()),
                    };

                    listaRegistros.Add(model);
                }
            }
            catch (Exception err)
            {
                _ = Auxiliar.RecuperarErro(err, true);
            }

            return listaRegistros;
        }

        /// <summary>
        /// Delivery counterpart of GravarCategoriasComandasImpressoras: marked categories take this
        /// printer, and unmarked ones are cleared only if currently on it.
        /// </summary>
        public static bool GravarCategoriasDeliverysImpressoras(List<Categoria> listaCategorias, int codigoImpressora)
        {
            bool retorno = false;
            foreach (var categoria in listaCategorias)
            {
                Dictionary<string, object> modelKey = new()
                {
                    { "CodigoCategoria", ((CategoriaMin)categoria).CodigoCategoria }
                };

                int registroImpressora = codigoImpressora;

                // Adding RegistroImpressoraDelivery to the key makes the write to 0 apply only to
                // categories whose delivery printer is this one.
                if (!categoria.IsMarcado)
                {
                    modelKey.Add("RegistroImpressoraDelivery", codigoImpressora);
                    registroImpressora = 0;
                }

                Dictionary<string, object> modelDados = new()
                {
                    { "RegistroImpressoraDelivery", registroImpressora }
                };

                // Only the last category's result reaches the caller.
                retorno = Connection.GravarRegistro(NomeTabela, modelKey, modelDados, true, true);
            }

            return retorno;
        }

        #endregion

        #region VellaVik API

        /// <summary>
        /// Builds the CategoriaVellaVik export list from every active category, stamping each with
        /// CodigoEmpresaAlimentare from Parametros.Configuracao, which must be set. Flag columns
        /// are read as integers through Auxiliar.IsInt. The exception is ComercializavelDelivery,
        /// which comes from isComercializavelCliente through IsBool.
        /// </summary>
        public static List<CategoriaVellaVik> ListarAlimentare()
        {
            var lista = new List<CategoriaVellaVik>();
            // Unlike Campos this uses "SELECT *" with no joins, so only Categorias columns are
            // available to the mapping below.
            var sql = "SELECT * FROM Categorias WHERE DataHoraExclusao is null";

            try
            {
                var dtRetorno = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);

                foreach (DataRow dr in dtRetorno.Rows)
                {
                    // For each row, three more lookups run: ObservacoesDAO.ListarPorCategoria,
                    // TiposComplementosDAO.ListarPorCategoria and ListarTamanhosPorCategoria. Each
                    // gets a Categoria holding only the code. Observations and sizes are filtered
                    // to non-excluded entries; complement types are taken as returned. Each size's
                    // isMercadoriaAdicional boolean becomes 1 or 0 through Convert.ToInt32.
                    var model = new CategoriaVellaVik
                    {
                        RegistroEmpresa = Parametros.Configuracao!.CodigoEmpresaAlimentare,
                        CodigoCategoria = Auxiliar.IsInt(dr["CodigoCategoria"].ToString()),
                        NomeCategoria = dr["NomeCategoria"].ToString(),
                        HoraInicioComercializacao = dr["HoraInicioComercializacao"].ToString(),
                        HoraTerminoComercializacao = dr["HoraTerminoComercializacao"].ToString(),
                        OrdemExibicao = Auxiliar.IsInt(dr["OrdemExibicao"].ToString()),
                        isPersonalizavel = Auxiliar.IsInt(dr["isPersonalizavel"].ToString()),
                        isPrevisaoEstoque = Auxiliar.IsInt(dr["isPrevisaoEstoque"].ToString()),
                        isOcultarObservacaoCliente = Auxiliar.IsInt(dr["isOcultarObservacaoCliente"].ToString()),
                        QuantidadeMaximaMercadoriasAdicionais = Auxiliar.IsInt(dr["QuantidadeMaximaMercadoriasAdicionais"].ToString()),
                        TipoCobrancaMercadoriasAdicionais = Auxiliar.IsInt(dr["TipoCobrancaMercadoriasAdicionais"].ToString()),
                        AcrescimoAutomaticoDelivery = Auxiliar.IsDecimal(dr["AcrescimoAutomaticoDelivery"].ToString()),
                        isObrigatoriaCliente = Auxiliar.IsInt(dr["isObrigatoriaCliente"].ToString()),
                        isConsiderarPromocoesMercadoriasAdicionais = Auxiliar.IsInt(dr["isConsiderarPromocoesMercadoriasAdicionais"].ToString()),
                        ComercializavelDelivery = Auxiliar.IsBool(dr["isComercializavelCliente"].ToString()),
                        RegistroGrupo = Auxiliar.IsInt(dr["RegistroGrupo"].ToString()),

                        // Popular listas relacionadas
                        Observacoes = ObservacoesDAO.ListarPorCategoria(new Categoria { CodigoCategoria = Auxiliar.IsInt(dr["CodigoCategoria"].ToString()) })
                                            .Where(o => !o.IsExcluido)
                                            .Select(o => o.CodigoObservacao).ToList(),

                        TiposComplementos = TiposComplementosDAO.ListarPorCategoria(new Categoria { CodigoCategoria = Auxiliar.IsInt(dr["CodigoCategoria"].ToString()) })
                                                .Select(o => o.CodigoTipoComplemento).ToList(),

                        Tamanhos = ListarTamanhosPorCategoria(new Categoria { CodigoCategoria = Auxiliar.IsInt(dr["CodigoCategoria"].ToString()) })
                                    .Where(t => !t.IsExcluido)
                                    .Select(o => new CategoriaTamanhoVellaVik
                                    {
                                        RegistroEmpresa = Parametros.Configuracao!.CodigoEmpresaAlimentare,
                                        RegistroCategoria = Auxiliar.IsInt(dr["CodigoCategoria"].ToString()),
                                        CodigoTamanho = o.CodigoTamanho,
                                        IsMercadoriaAdicional = Convert.ToInt32(o.isMercadoriaAdicional),
                                        PrecoMercadoriaAdicional = o.PrecoMercadoriaAdicional,
                                        QuantidadeMaximaMercadoriasAdicionais = o.QuantidadeMaximaMercadoriasAdicionais
                                    }).ToList()
                    };

                    // A row is added only after all three nested lookups finish for it.
                    lista.Add(model);
                }
            }
            catch (Exception err)
            {
                // An exception stops the loop, but the categories already added stay in the list
                // that is returned.
                Auxiliar.RecuperarErro(err, true);
            }

            return lista;
        }

        #endregion
    }
}
