/*
 * Reads and writes users in the Usuarios table, and adds queries that join users to permissions,
 * order items and ticket printers. Campos and CamposMin end with a FROM clause, so each reader
 * adds its own WHERE or ORDER BY and then maps rows through Definir or DefinirMin. The specialised
 * queries build their own SELECT and map only the columns they fetch. Writes pass filter and value
 * dictionaries to Connection. Excluir and GravarUsuariosImpressorasTicket read Parametros.Usuario,
 * so the session user must be set before either runs.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Utils.Extensions;
using Advanced.Functions;
using Advanced.Repository.Financeiro;

namespace Advanced.Repository.Cadastros
{
    public class UsuariosDAO
    {
        public static string NomeTabela { get; } = "Usuarios";
        /// <summary>
        /// Adds the default cash register's name as NomeCaixaPadrao and the excluding user's name
        /// as NomeUsuarioExclusao. The second join is a self-join on Usuarios, so the alias
        /// UsuarioExclusao keeps its columns apart from the main row. Both joins are LEFT, so users
        /// without a cash register or an exclusion still appear.
        /// </summary>
        private static string Campos { get; } = $"{NomeTabela}.*, \r\n            " +
            $"{CaixasDAO.NomeTabela}.{"NomeCaixa"} Nome{"CaixaPadrao"},\r\n            {"UsuarioExclusao"}.{"NomeUsuario"} Nome{"UsuarioExclusao"}\r\n            " +
            $"FROM {NomeTabela}" +
            $"\r\n            LEFT JOIN {CaixasDAO.NomeTabela} ON {CaixasDAO.NomeTabela}.{"CodigoCaixa"} = Registro{"CaixaPadrao"}" +
            $"\r\n            LEFT JOIN {NomeTabela} {"UsuarioExclusao"} ON {"UsuarioExclusao"}.{"CodigoUsuario"} = {NomeTabela}.Registro{"UsuarioExclusao"}";
        /// <summary>
        /// Selects only the code and name, which are the columns DefinirMin reads.
        /// </summary>
        private static string CamposMin { get; } = $"{NomeTabela}.{"CodigoUsuario"}, {NomeTabela}.{"NomeUsuario"} FROM {NomeTabela}";

        /// <summary>
        /// Maps a row from Campos. CaixaHistoricoPadrao and ImpressoraTicket receive only their
        /// codes, because Campos joins no table that holds their names.
        /// </summary>
        static private Usuario Definir(System.Data.DataRow dr)
        {
            Usuario model = new()
            {
                CodigoUsuario = dr.GetDataRowProperty<int>("CodigoUsuario"),
                NomeUsuario = dr.GetDataRowProperty<string>("NomeUsuario"),
                SenhaUsuario = dr.GetDataRowProperty<string>("SenhaUsuario"),
                DataHoraUltimoAcesso = dr.GetDataRowProperty<DateTime>("DataHoraUltimoAcesso"),
                VersaoSistema = dr["VersaoSistema"].ToString(),
                CaixaPadrao = new()
                {
                    CodigoCaixa = Auxiliar.IsInt(dr["RegistroCaixaPadrao"].ToString()),
                    NomeCaixa = dr["NomeCaixaPadrao"].ToString(),
                },
                CaixaHistoricoPadrao = new()
                {
                    CodigoCaixaHistorico = Auxiliar.IsInt(dr["RegistroCaixaHistoricoPadrao"].ToString()),
                },
                DataHoraExclusao = Auxiliar.IsDate(dr["DataHoraExclusao"].ToString()),
                UsuarioExclusao = new()
                {
                    CodigoUsuario = Auxiliar.IsInt(dr["RegistroUsuarioExclusao"].ToString()),
                    NomeUsuario = dr["NomeUsuarioExclusao"].ToString(),
                },
                ImpressoraTicket = new()
                {
                    CodigoImpressora = Auxiliar.IsInt(dr["RegistroImpressoraTicket"].ToString()),
                },
                DataHoraUltimoAcessoMobile = Auxiliar.IsDate(dr["DataHoraUltimoAcessoMobile"].ToString()),
                VersaoMobile = dr["VersaoMobile"].ToString(),
                VisualizarPainel = Auxiliar.IsInt(dr["VisualizarPainel"].ToString()),
                TempoMaximoExclusaoItem = Auxiliar.IsInt(dr["TempoMaximoExclusaoItem"].ToString()),
            };

            // DateTime.MinValue stands for no date. The user is marked excluded only when a real
            // exclusion date is present, and the two Str fields are filled only for real dates, so
            // a missing access time leaves them at their defaults instead of showing MinValue as
            // text.
            if (!model.DataHoraExclusao.Equals(DateTime.MinValue))
                model.IsExcluido = true;

            if (!model.DataHoraUltimoAcessoMobile.Equals(DateTime.MinValue))
                model.DataHoraUltimoAcessoMobileStr = model.DataHoraUltimoAcessoMobile.ToString();

            if (!model.DataHoraUltimoAcesso.Equals(DateTime.MinValue))
                model.DataHoraUltimoAcessoStr = model.DataHoraUltimoAcesso.ToString();

            return model;
        }

        static private UsuarioMin DefinirMin(System.Data.DataRow dr)
        {
            return new()
            {
                CodigoUsuario = Auxiliar.IsInt(dr["CodigoUsuario"].ToString()),
                NomeUsuario = dr["NomeUsuario"].ToString(),
            };
        }

        /// <summary>
        /// Writes the profile fields only. The cash-history default and the message flag are
        /// written by GravarConfiguracoes, and the ticket printer by
        /// GravarUsuariosImpressorasTicket. isGravarLog is passed straight to
        /// Connection.GravarRegistro.
        /// </summary>
        static public bool Gravar(Usuario model, bool isGravarLog = true)
        {
            Dictionary<string, dynamic> filtros = new() { { "CodigoUsuario", model.CodigoUsuario } };

            Dictionary<string, dynamic> valores = new() 
            {
                { "NomeUsuario", model.NomeUsuario },
                { "SenhaUsuario", model.SenhaUsuario },
                { "TempoMaximoExclusaoItem", model.TempoMaximoExclusaoItem },
                { "VersaoSistema", model.VersaoSistema },
                { "RegistroCaixaPadrao", model.CaixaPadrao.CodigoCaixa }
            };

            return Connection.GravarRegistro(NomeTabela, filtros, valores, isGravarLog);
        }

        static public bool GravarConfiguracoes(Usuario model)
        {
            Dictionary<string, dynamic> filtros = new() 
            { 
                { "CodigoUsuario", model.CodigoUsuario } 
            };

            // Unlike Gravar, this method also sends the key as a value.
            Dictionary<string, dynamic> valores = new() 
            {
                { "CodigoUsuario", model.CodigoUsuario },
                { "RegistroCaixaPadrao", model.CaixaPadrao.CodigoCaixa },
                { "RegistroCaixaHistoricoPadrao", model.CaixaHistoricoPadrao.CodigoCaixaHistorico },
                { "isExibirMensagemTemporariaComandas", model.isExibirMensagemTemporariaComandas },
            };

            return Connection.GravarRegistro(NomeTabela, filtros, valores, false);
        }

        static public bool Excluir(Usuario model)
        {
            Dictionary<string, dynamic> filtros = new() { { "CodigoUsuario", model.CodigoUsuario } };
            // Marks the model in memory before the database call and leaves it marked whatever
            // ExcluirRegistro returns. Only the excluding user's name is set, from the session
            // user, and model.UsuarioExclusao must be non-null.
            model.DataHoraExclusao = DateTime.Now;
            model.UsuarioExclusao.NomeUsuario = Parametros.Usuario.NomeUsuario;
            model.IsExcluido = true;

            return Connection.ExcluirRegistro(NomeTabela, filtros);
        }

        static public Usuario Recuperar(int codigoUsuario)
        {
            // Starts with an empty Usuario, which is what the caller gets when no row matches or
            // the query fails. When rows are found, only the first is mapped.
            Usuario model = new();

            string query = $"SELECT {Campos} WHERE {NomeTabela}.{"CodigoUsuario"}={codigoUsuario}";

            try
            {
                System.Data.DataTable dataTable = (System.Data.DataTable)Connection.ExecutarComando(query, Connection.TipoComando.ExecuteDataTable);
                if (dataTable.Rows.Count > 0)
                    model = Definir(dataTable.Rows[0]);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return model;
        }
        static public UsuarioMin RecuperarMin(int codigo)
        {
            // Uses the same empty fallback as Recuperar, but reads from CamposMin.
            UsuarioMin model = new();

            string query = $"SELECT {CamposMin} WHERE {NomeTabela}.{"CodigoUsuario"}={codigo}";

            try
            {
                System.Data.DataTable dataTable = (System.Data.DataTable)Connection.ExecutarComando(query, Connection.TipoComando.ExecuteDataTable);
                if (dataTable.Rows.Count > 0)
                    model = DefinirMin(dataTable.Rows[0]);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return model;
        }

        static public List<Usuario> Listar()
        {
            List<Usuario> list = new();

            // Includes excluded users, with the highest code first.
            string query = $"SELECT {Campos} ORDER BY {NomeTabela}.{"CodigoUsuario"} DESC";

            try
            {
                System.Data.DataTable dataTable = (System.Data.DataTable)Connection.ExecutarComando(query, Connection.TipoComando.ExecuteDataTable);

                foreach (System.Data.DataRow dr in dataTable.Rows)
                    list.Add(Definir(dr));
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return list;
        }

        static public List<UsuarioMin> ListarMin()
        {
            List<UsuarioMin> list = new();
            // Returns active users only, in no fixed order.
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

        static public bool Liberar(Usuario model)
        {
            Dictionary<string, dynamic> filtros = new() { { "CodigoUsuario", model.CodigoUsuario } };
            // Clears the in-memory exclusion state so that IsExcluido matches the MinValue
            // convention used by Definir.
            model.DataHoraExclusao = DateTime.MinValue;
            model.UsuarioExclusao.NomeUsuario = string.Empty;
            model.IsExcluido = false;

            return Connection.LiberarRegistro(NomeTabela, filtros);
        }

        static public string RecuperarMaiorVersaoSistema()
        {
            string versaoSistema = string.Empty;

            // MAX returns one row even for an empty table. Its null value becomes an empty string
            // through DBNull.ToString, which is the same as the initial value.
            string query = $"SELECT MAX({"VersaoSistema"}) {"VersaoSistema"} FROM {NomeTabela}";

            try
            {
                System.Data.DataTable dataTable = (System.Data.DataTable)Connection.ExecutarComando(query, Connection.TipoComando.ExecuteDataTable);
                if (dataTable.Rows.Count > 0)
                    versaoSistema = dataTable.Rows[0]["VersaoSistema"].ToString();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return versaoSistema;
        }


        static public bool GravarRegistrosHistoricoCaixaPadrao(int codigoCaixa, int codigoCaixaHistorico)
        {
            // The filter is the cash register, not a user, so every user whose default cash
            // register is codigoCaixa gets the new history code. For codigoCaixa 4 and
            // codigoCaixaHistorico 9, all users with RegistroCaixaPadrao 4 get
            // RegistroCaixaHistoricoPadrao 9.
            Dictionary<string, dynamic> filtros = new() { { "RegistroCaixaPadrao", codigoCaixa } };
            Dictionary<string, dynamic> valores = new() { { "RegistroCaixaHistoricoPadrao", codigoCaixaHistorico } };

            return Connection.GravarRegistro(NomeTabela, filtros, valores, false);
        }

        static public List<Usuario> ListarComPermissao(string queryPermissao)
        {
            List<Usuario> lista = new();

            // queryPermissao is inserted as-is into the INNER JOIN condition, so it must be a
            // complete SQL boolean expression over the joined tables. A user with several matching
            // PermissoesMenu rows appears once per row, and excluded users are not filtered out.
            string query = $"SELECT CodigoUsuario, NomeUsuario, SenhaUsuario FROM Usuarios " +
                $"\r\n            INNER JOIN PermissoesMenu ON RegistroUsuario = CodigoUsuario AND {queryPermissao}" +
                $"\r\n            ORDER BY NomeUsuario";

            try
            {
                System.Data.DataTable dataTable = (System.Data.DataTable)Connection.ExecutarComando(query, Connection.TipoComando.ExecuteDataTable);

                foreach (System.Data.DataRow dr in dataTable.Rows)
                {
                    // Maps only the three selected columns, so the other fields keep their
                    // defaults.
                    Usuario model = new()
                    {
                        CodigoUsuario = Auxiliar.IsInt(dr["CodigoUsuario"].ToString()),
                        NomeUsuario = dr["NomeUsuario"].ToString(),
                        SenhaUsuario = dr["SenhaUsuario"].ToString(),
                    };

                    lista.Add(model);
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return lista;
        }

        static public string RecuperarDataHoraUltimoPedido(int codigoUsuario)
        {
            string dataHoraStr = string.Empty;
            // Each inner SELECT yields the user's latest item time in one table, and the outer MAX
            // picks the later of the two. If ComandasItens gives 10:00 and DeliverysItens gives
            // 12:00, the result is 12:00. With no items in either table, both values are null and
            // so is the outer MAX.
            string query = $"SELECT max(DataHora) DataHora FROM\r\n            (" +
                $"\r\n                " +
                $"SELECT max(ci.DataHoraItem) DataHora FROM ComandasItens ci WHERE ci.RegistroUsuario = {codigoUsuario}\r\n            " +
                $"UNION\r\n                " +
                $"SELECT max(di.DataHoraItem) FROM DeliverysItens di WHERE di.RegistroUsuario = {codigoUsuario}\r\n            " +
                $") a";

            try
            {
                System.Data.DataTable dataTable = (System.Data.DataTable)Connection.ExecutarComando(query, Connection.TipoComando.ExecuteDataTable);

                // A null result reads as an empty string and is skipped, so the method returns an
                // empty string. Otherwise the date is parsed and reformatted with
                // DateTime.ToString under the current culture.
                if (dataTable.Rows.Count > 0 && !dataTable.Rows[0]["DataHora"].ToString().Equals(string.Empty))
                    dataHoraStr = Auxiliar.IsDate(dataTable.Rows[0]["DataHora"].ToString()).ToString();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return dataHoraStr;
        }

        static public bool GravarUltimoAcesso(Usuario model)
        {
            Dictionary<string, dynamic> filtros = new() { { "CodigoUsuario", model.CodigoUsuario } };

            // Stamps the local clock time and the running configuration's version. The model's own
            // DataHoraUltimoAcesso is left unchanged.
            Dictionary<string, dynamic> valores = new() 
            {
                { "DataHoraUltimoAcesso", DateTime.Now },
                { "VersaoSistema", Parametros.Configuracao.VersaoSistema },
            };

            return Connection.GravarRegistro(NomeTabela, filtros, valores, false);
        }

        static public List<Usuario> ListarUsuarioAdmin()
        {
            // Builds the list in memory without a query. It holds one user with code 1, whose name
            // and encrypted password come from the Parametros constants.
            return new List<Usuario>
            {
                new()
                {
                    CodigoUsuario = 1,
                    NomeUsuario = Parametros.NOME_USUARIO,
                    SenhaUsuario = new Criptografia().Encriptografar(Parametros.SENHA_USUARIO),
                },
            };
        }

        static public List<Usuario> ListarUsuariosImpressorasTicket(int codigoImpressora)
        {
            List<Usuario> lista = new();

            // The join matches only when the user's ticket printer is codigoImpressora.
            // CodigoImpressora is therefore non-null for those users and null for users with
            // another printer or none. Excluded users are left out.
            string query = $"SELECT CodigoUsuario, NomeUsuario, CodigoImpressora IsMarcado FROM Usuarios\r\n                " +
                $"LEFT JOIN Impressoras ON RegistroImpressoraTicket = {codigoImpressora} \r\n                    " +
                $"AND CodigoImpressora = RegistroImpressoraTicket \r\n                WHERE Usuarios.DataHoraExclusao is null ORDER BY Usuarios.CodigoUsuario DESC";

            try
            {
                System.Data.DataTable dataTable = (System.Data.DataTable)Connection.ExecutarComando(query, Connection.TipoComando.ExecuteDataTable);

                foreach (System.Data.DataRow dr in dataTable.Rows)
                {
                    Usuario model = new()
                    {
                        CodigoUsuario = Auxiliar.IsInt(dr["CodigoUsuario"].ToString()),
                        NomeUsuario = dr["NomeUsuario"].ToString(),
                        IsMarcado = Convert.ToBoolean(Auxiliar.IsInt(dr["IsMarcado"].ToString())),
                    };

                    lista.Add(model);
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return lista;
        }

        static public bool GravarUsuariosImpressorasTicket(List<Usuario> listaUsuarios, int codigoImpressora)
        {
            bool retorno = false;

            foreach (Usuario usuario in listaUsuarios)
            {
                Dictionary<string, dynamic> filtros = new() { { "CodigoUsuario", usuario.CodigoUsuario } };

                int codigoImpressoraFinal = codigoImpressora;
                // Marked users are set to this printer, filtered by user code alone. Unmarked
                // users are cleared to 0 only if their current printer is codigoImpressora,
                // through the extra filter. For printer 3, an unmarked user on printer 5 fails the
                // filter and keeps 5.
                if (!usuario.IsMarcado)
                {
                    filtros.Add("RegistroImpressoraTicket", codigoImpressora);
                    codigoImpressoraFinal = 0;
                }

                Dictionary<string, dynamic> valores = new() { { "RegistroImpressoraTicket", codigoImpressoraFinal } };

                // retorno holds only the result of the last write, and it stays false for an empty
                // list.
                retorno = Connection.GravarRegistro(NomeTabela, filtros, valores, true, true);

                // Keeps the session user's printer in step with the value just written, without
                // reloading.
                if (Parametros.Usuario.CodigoUsuario.Equals(usuario.CodigoUsuario))
                    Parametros.Usuario.ImpressoraTicket = new() { CodigoImpressora = codigoImpressoraFinal };
            }

            return retorno;
        }
    }
}
