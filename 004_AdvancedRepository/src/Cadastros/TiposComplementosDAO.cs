/*
 * Reads and writes complement types in the TiposComplementos table through shared SQL fragments
 * and row mappers. Campos and CamposMin each end with a FROM clause, so every query method
 * prepends SELECT, appends its own WHERE, JOIN or ORDER BY, and maps each DataRow through Definir
 * or DefinirMin. Writes hand Connection a filter dictionary keyed on CodigoTipoComplemento plus a
 * dictionary of column values. Excluir and Liberar also update the passed model in memory, so the
 * caller sees the new state without reloading.
 */
using Advanced.Functions;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;

namespace Advanced.Repository.Cadastros
{
    public class TiposComplementosDAO
    {
        public static string NomeTabela { get; } = "TiposComplementos";
        /// <summary>
        /// Expands to TiposComplementos.*, UsuarioExclusao.NomeUsuario NomeUsuarioExclusao FROM
        /// TiposComplementos LEFT JOIN Usuarios UsuarioExclusao ON UsuarioExclusao.CodigoUsuario =
        /// TiposComplementos.RegistroUsuarioExclusao. The alias produces the NomeUsuarioExclusao
        /// column that Definir reads, and the LEFT JOIN keeps rows that have no excluding user.
        /// </summary>
        private static string Campos { get; } = $"{NomeTabela}.*, " +
            $"\r\n             {"UsuarioExclusao"}.{"NomeUsuario"} Nome{"UsuarioExclusao"}\r\n                FROM " +
            $"{NomeTabela}\r\n                LEFT JOIN {UsuariosDAO.NomeTabela} {"UsuarioExclusao"} \r\n                    ON {"UsuarioExclusao"}.{"CodigoUsuario"} = {NomeTabela}.Registro{"UsuarioExclusao"}";
        /// <summary>
        /// Selects only the five columns DefinirMin reads and leaves out isComercializavelCliente
        /// and the exclusion columns, so rows from this fragment cannot go through Definir.
        /// </summary>
        private static string CamposMin { get; } = $"{NomeTabela}.{"CodigoTipoComplemento"}, " +
            $"{NomeTabela}.{"NomeTipoComplemento"},\r\n                {NomeTabela}.{"OrdemExibicao"}, {NomeTabela}." +
            $"{"QuantidadeMaximaComplementos"}, {NomeTabela}.{"AcrescimoAposQuantidadeMaximaComplementos"}\r\n                FROM {NomeTabela}";

        /// <summary>
        /// Maps a row built from Campos, so every column named here, including NomeUsuarioExclusao
        /// from the join alias, must be in the result set.
        /// </summary>
        static private TipoComplemento Definir(System.Data.DataRow dr)
        {
            TipoComplemento model = new()
            {
                CodigoTipoComplemento = Auxiliar.IsInt(dr["CodigoTipoComplemento"].ToString()),
                NomeTipoComplemento = dr["NomeTipoComplemento"].ToString(),
                QuantidadeMaximaComplementos = Auxiliar.IsInt(dr["QuantidadeMaximaComplementos"].ToString()),
                OrdemExibicao = Auxiliar.IsInt(dr["OrdemExibicao"].ToString()),
                isComercializavelCliente = Auxiliar.IsBool(dr["isComercializavelCliente"].ToString()),
                AcrescimoAposQuantidadeMaximaComplementos = Auxiliar.IsDecimal(dr["AcrescimoAposQuantidadeMaximaComplementos"].ToString()),

                DataHoraExclusao = Auxiliar.IsDate(dr["DataHoraExclusao"].ToString()),
                UsuarioExclusao = new UsuarioMin()
                {
                    CodigoUsuario = Auxiliar.IsInt(dr["RegistroUsuarioExclusao"].ToString()),
                    NomeUsuario = dr["NomeUsuarioExclusao"].ToString(),
                },
            };

            // A DataHoraExclusao equal to DateTime.MinValue counts as not excluded, and any other
            // value marks the model as excluded.
            if (!model.DataHoraExclusao.Equals(DateTime.MinValue))
                model.IsExcluido = true;

            return model;
        }

        static private TipoComplementoMin DefinirMin(System.Data.DataRow dr)
        {
            return new()
            {
                CodigoTipoComplemento = Auxiliar.IsInt(dr["CodigoTipoComplemento"].ToString()),
                NomeTipoComplemento = dr["NomeTipoComplemento"].ToString(),
                QuantidadeMaximaComplementos = Auxiliar.IsInt(dr["QuantidadeMaximaComplementos"].ToString()),
                OrdemExibicao = Auxiliar.IsInt(dr["OrdemExibicao"].ToString()),
                AcrescimoAposQuantidadeMaximaComplementos = Auxiliar.IsDecimal(dr["AcrescimoAposQuantidadeMaximaComplementos"].ToString()),
            };
        }

        static public bool Gravar(TipoComplemento model)
        {
            Dictionary<string, dynamic> filtros = new() { { "CodigoTipoComplemento", model.CodigoTipoComplemento } };

            Dictionary<string, dynamic> valores = new();
            // The key column is written only when it is positive, so a code of 0 is never sent as
            // a value. For example, code 12 puts CodigoTipoComplemento=12 in both dictionaries,
            // while code 0 appears only in the filter.
            if(model.CodigoTipoComplemento > 0)
                valores.Add("CodigoTipoComplemento", model.CodigoTipoComplemento);
            // OrdemExibicao is not part of this write, because GravarOrdemExibicao stores it
            // separately.
            valores.Add("NomeTipoComplemento", model.NomeTipoComplemento);
            valores.Add("QuantidadeMaximaComplementos", model.QuantidadeMaximaComplementos);
            valores.Add("isComercializavelCliente", model.isComercializavelCliente);
            valores.Add("AcrescimoAposQuantidadeMaximaComplementos", model.AcrescimoAposQuantidadeMaximaComplementos);

            return Connection.GravarRegistro(NomeTabela, filtros, valores, true);
        }

        static public bool GravarOrdemExibicao(TipoComplemento model)
        {
            Dictionary<string, dynamic> filtros = new() { { "CodigoTipoComplemento", model.CodigoTipoComplemento } };
            Dictionary<string, dynamic> valores = new() { { "OrdemExibicao", model.OrdemExibicao }, };

            // Writes only OrdemExibicao, and passes false where Gravar passes true as the last
            // argument.
            return Connection.GravarRegistro(NomeTabela, filtros, valores, false);
        }


        static public bool Excluir(TipoComplemento model)
        {
            Dictionary<string, dynamic> filtros = new() { { "CodigoTipoComplemento", model.CodigoTipoComplemento } };
            // The model is updated in memory before the database call and stays updated whatever
            // ExcluirRegistro returns. Only the excluding user's name is set, taken from the
            // session user, and model.UsuarioExclusao must be non-null.
            model.DataHoraExclusao = DateTime.Now;
            model.UsuarioExclusao.NomeUsuario = Parametros.Usuario.NomeUsuario;
            model.IsExcluido = true;

            return Connection.ExcluirRegistro(NomeTabela, filtros);
        }

        static public bool Liberar(TipoComplemento model)
        {
            Dictionary<string, dynamic> filtros = new() { { "CodigoTipoComplemento", model.CodigoTipoComplemento } };
            // Resets the in-memory exclusion state to the Definir convention, where
            // DateTime.MinValue means not excluded.
            model.DataHoraExclusao = DateTime.MinValue;
            model.UsuarioExclusao.NomeUsuario = string.Empty;
            model.IsExcluido = false;

            return Connection.LiberarRegistro(NomeTabela, filtros);
        }

        static public List<TipoComplemento> Listar()
        {
            List<TipoComplemento> list = new();
            // Includes excluded rows, with the highest code first.
            string query = $"SELECT {Campos} ORDER BY {NomeTabela}.{"CodigoTipoComplemento"} DESC";

            try
            {
                System.Data.DataTable dataTable = (System.Data.DataTable)Connection.ExecutarComando(query, Connection.TipoComando.ExecuteDataTable);

                foreach (System.Data.DataRow dr in dataTable.Rows)
                    list.Add(Definir(dr));
            }
            catch (Exception ex)
            {
                // On failure the error goes to Auxiliar.RecuperarErro and the rows mapped so far
                // are returned, so a query that fails outright gives an empty list.
                Auxiliar.RecuperarErro(ex);
            }

            return list;
        }

        static public List<TipoComplementoMin> ListarMin()
        {
            List<TipoComplementoMin> list = new();
            // Returns only rows whose DataHoraExclusao is null, and with no ORDER BY the row order
            // is not fixed by this query.
            string query = $"SELECT {CamposMin} WHERE {NomeTabela}.{"DataHoraExclusao"} is null";

            try
            {
                System.Data.DataTable dataTable = (System.Data.DataTable)Connection.ExecutarComando(query, Connection.TipoComando.ExecuteDataTable);

                foreach (System.Data.DataRow dr in dataTable.Rows)
                    list.Add(DefinirMin(dr));
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return list;
        }

        static public List<TipoComplementoMin> ListarPorCategoria(Categoria categoria)
        {
            List<TipoComplementoMin> list = new();
            // Campos already ends with the exclusion LEFT JOIN, so the category join is appended
            // after it. The category and exclusion conditions sit in the INNER JOIN's ON clause
            // and filter rows like a WHERE would. For category 7 the tail reads AND
            // ctc.RegistroCategoria=7 AND TiposComplementos.DataHoraExclusao is null.
            string query = $"SELECT {Campos}\r\n                " +
                $"INNER JOIN CategoriasTiposComplementos ctc ON ctc.Registro{"TipoComplemento"} = {NomeTabela}.{"CodigoTipoComplemento"} \r\n                    " +
                $"AND ctc.Registro{"Categoria"}={categoria.CodigoCategoria} AND {NomeTabela}.DataHoraExclusao is null";

            try
            {
                System.Data.DataTable dataTable = (System.Data.DataTable)Connection.ExecutarComando(query, Connection.TipoComando.ExecuteDataTable);

                // Full TipoComplemento objects from Definir are stored as TipoComplementoMin
                // elements.
                foreach (System.Data.DataRow dr in dataTable.Rows)
                    list.Add(Definir(dr));
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return list;
        }
    }
}
