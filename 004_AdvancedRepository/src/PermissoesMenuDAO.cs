/*
 * Loads and saves each user's menu permissions in the PermissoesMenu table, one row per user,
 * module and menu. Definir turns a row into a PermissaoMenu, parsing the module name into
 * enumModulo and copying the icon from the menu list returned by Auxiliar.RecuperarMenus. Gravar
 * upserts a whole list for a given user, GravarSemAlterar only adds menus the user lacks, and
 * GravarFavorito writes just the favourite flag for the logged-in user from Parametros.Usuario.
 * Where Parametros.Usuario has CodigoUsuario 1, the VisualizarPainel written is always true,
 * whatever the list says.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Functions;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Advanced.Repository
{
    public class PermissoesMenuDAO
    {
        public static string NomeTabela { get; } = "PermissoesMenu";

        private static string Campos { get; } = $"{NomeTabela}.* FROM {NomeTabela}";

        private static PermissaoMenu Definir(DataRow dr)
        {
            var model = new PermissaoMenu
            {
                NomeModulo = (enumModulo)Enum.Parse(typeof(enumModulo), dr["NomeModulo"].ToString(), true),
                NomeMenu = dr["NomeMenu"].ToString(),
                isVisualizar = Convert.ToBoolean(Auxiliar.IsInt(dr["isVisualizar"].ToString())),
                isAlterar = Convert.ToBoolean(Auxiliar.IsInt(dr["isAlterar"].ToString())),
                isExcluir = Convert.ToBoolean(Auxiliar.IsInt(dr["isExcluir"].ToString())),
                isNovoRegistro = Convert.ToBoolean(Auxiliar.IsInt(dr["isNovoRegistro"].ToString())),
                isFavorito = Convert.ToBoolean(Auxiliar.IsInt(dr["isFavorito"].ToString())),
                VisualizarPainel = Convert.ToBoolean(Auxiliar.IsInt(dr["VisualizarPainel"].ToString())),
            };

            // The icon comes from the menu list matched on both module and menu name; with no
            // match Imagem keeps the model's default. The list is fetched again for every row.
            var menu = Auxiliar.RecuperarMenus().FirstOrDefault(m => m.NomeModulo.Equals(model.NomeModulo)
            && m.NomeMenu.Equals(model.NomeMenu));
            if (menu is not null)
                model.Imagem = menu.Imagem;

            return model;
        }

        /// <summary>
        /// Recupera uma lista de permissões de menu para um usuário espécifico
        /// </summary>
        /// <param name="usuario">Dados do usuário</param>
        /// <returns></returns>
        public static List<PermissaoMenu> Listar(Usuario usuario)
        {
            var models = new List<PermissaoMenu>();
            // The filter column is unqualified and the user code is written as a number into the
            // SQL.
            string SQL = $"SELECT {Campos} WHERE RegistroUsuario={usuario.CodigoUsuario}";
            try
            {
                var listaJson = Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable) as DataTable;
                foreach (DataRow linha in listaJson!.Rows)
                {
                    models.Add(Definir(linha));
                }
            }
            catch (Exception erro)
            {
                Auxiliar.RecuperarErro(erro, true);
            }
            return models;
        }

        /// <summary>
        /// Realiza a gravação em massa de uma lista de permissões
        /// </summary>
        /// <param name="listaPermissoes"></param>
        /// <param name="usuario"></param>
        /// <returns></returns>
        public static bool Gravar(List<PermissaoMenu> listaPermissoes, Usuario usuario, bool isGravarLog = false)
        {
            foreach (var model in listaPermissoes)
            {
                // Each permission is matched on the three-part key of user, module and menu, so
                // re-saving the same menu updates its row rather than adding another.
                Dictionary<string, object> comparar = new Dictionary<string, object>
                {
                    { "RegistroUsuario", usuario.CodigoUsuario },
                    { "NomeModulo", model.NomeModulo },
                    { "NomeMenu", model.NomeMenu },
                };
                Dictionary<string, object> valores = new Dictionary<string, object>
                {
                    { "RegistroUsuario", usuario.CodigoUsuario },
                    { "NomeModulo", model.NomeModulo },
                    { "NomeMenu", model.NomeMenu },
                    //Campos
                    { "isVisualizar", model.isVisualizar },
                    { "isAlterar", model.isAlterar },
                    { "isExcluir", model.isExcluir },
                    { "isNovoRegistro", model.isNovoRegistro },
                    { "VisualizarPainel", Parametros.Usuario.CodigoUsuario == 1 || model.VisualizarPainel }
                };
                // The bool from GravarRegistro is not checked, so the method returns true once the
                // loop ends; isFavorito is not written here and is left to GravarFavorito.
                Connection.GravarRegistro(NomeTabela, comparar, valores, isGravarLog);
            }
            return true;
        }

        /// <summary>
        /// Realiza a gravação em massa de uma lista de permissões sem alterar a permissão já existente
        /// </summary>
        /// <param name="listaPermissoes"></param>
        /// <param name="usuario"></param>
        /// <returns></returns>
        public static bool GravarSemAlterar(List<PermissaoMenu> listaPermissoes, Usuario usuario)
        {
            // Existing permissions are read once before the loop and not refreshed, so two entries
            // for the same menu in listaPermissoes are both sent to GravarRegistro.
            var permissoes = Listar(usuario);
            foreach (var model in listaPermissoes)
            {
                // A menu is written only when no existing permission has the same menu and module,
                // so permissions already saved keep their flags.
                if (permissoes.Where(m => m.NomeMenu.Equals(model.NomeMenu) && m.NomeModulo.Equals(model.NomeModulo)).ToList().Count <= 0)
                {
                    Dictionary<string, object> valores = new Dictionary<string, object>
                    {
                        { "RegistroUsuario", usuario.CodigoUsuario },
                        { "NomeModulo", model.NomeModulo },
                        { "NomeMenu", model.NomeMenu },
                        //Campos
                        { "isVisualizar", model.isVisualizar },
                        { "isAlterar", model.isAlterar },
                        { "isExcluir", model.isExcluir },
                        { "isNovoRegistro", model.isNovoRegistro },
                        { "VisualizarPainel", Parametros.Usuario.CodigoUsuario == 1 || model.VisualizarPainel }
                    };
                    // An empty comparar dictionary is passed, unlike Gravar, because this branch
                    // only runs for menus the user does not yet have.
                    Connection.GravarRegistro(NomeTabela, new Dictionary<string, object>(), valores);
                }
            }
            return true;
        }

        /// <summary>
        /// Método para conceder ou não a permissão de visualizar no painel
        /// </summary>
        /// <param name="permissao"></param>
        /// <param name="usuarioId"></param>
        /// <returns></returns>
        public static bool ConcederPermissaoVisualizarPainel(PermissaoMenu permissao, int usuarioId)
        {
            try
            {
                string SQL = string.Empty;

                // Only the "Visualizar Movimentação" menu with isVisualizar true grants the flag;
                // any other permission passed in, for example a different menu with isVisualizar
                // true, sets VisualizarPainel to 0.
                if (permissao.NomeMenu == "Visualizar Movimentação" && permissao.isVisualizar)
                {
                    // Permissão concedida
                    SQL = $"UPDATE {NomeTabela} AS p SET p.VisualizarPainel = 1 WHERE p.RegistroUsuario = {usuarioId}";
                }
                else
                {
                    // Permissão revogada
                    SQL = $"UPDATE {NomeTabela} AS p SET p.VisualizarPainel = 0 WHERE p.RegistroUsuario = {usuarioId}";
                }

                Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteNonQuery);

                return true; // Sucesso na operação
            }
            catch (Exception erro)
            {
                // Errors are reported through Auxiliar.RecuperarErro and turned into a false
                // return instead of being thrown.
                Auxiliar.RecuperarErro(erro, true);
                return false; // Falha na operação
            }
        }


        /// <summary>
        /// Realiza a gravação em massa de uma lista de permissões favoritas
        /// </summary>
        /// <param name="listaPermissoes"></param>
        /// <returns></returns>
        public static bool GravarFavoritos(List<PermissaoMenu> listaPermissoes)
        {
            // The bool from each GravarFavorito call is not checked, so null entries, which
            // GravarFavorito rejects, are skipped and the method still returns true.
            foreach (var model in listaPermissoes)
            {
                GravarFavorito(model);
            }
            return true;
        }

        /// <summary>
        /// Realiza a gravação de uma permissão favorita
        /// </summary>
        /// <param name="menu"></param>
        /// <returns></returns>
        public static bool GravarFavorito(PermissaoMenu menu)
        {
            // A null menu returns false before anything is built or written.
            if (menu is null)
            {
                return false;
            };
            // The key uses the logged-in user from Parametros.Usuario, so favourites are always
            // saved for the current session user.
            Dictionary<string, object> comparar = new Dictionary<string, object>
            {
                { "RegistroUsuario", Parametros.Usuario.CodigoUsuario },
                { "NomeModulo", menu.NomeModulo },
                { "NomeMenu", menu.NomeMenu },
            };
            // Apart from the key fields, only isFavorito is sent, so the other permission flags on
            // the row are not part of this write.
            Dictionary<string, object> valores = new Dictionary<string, object>
            {
                //Campos usados para o comparar
                { "RegistroUsuario", Parametros.Usuario.CodigoUsuario },
                { "NomeModulo", menu.NomeModulo },
                { "NomeMenu", menu.NomeMenu },
                //Campo a ser gravado
                { "isFavorito", menu.isFavorito }
            };
            return Connection.GravarRegistro(NomeTabela, comparar, valores);
        }
    }
}
