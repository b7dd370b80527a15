/*
 * Runs free SQL typed by the user and shows the result in a grid or a status label. A lowercased
 * copy of the text decides whether to block the command and whether to run it as a query or a
 * non-query. The original text is what actually runs. Each successful run is written to the SQL
 * log, and each failure is shown in red.
 */
using System;
using System.Data;
using System.Linq;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Functions;
using Advanced.Repository;
using MahApps.Metro.Controls;

namespace Advanced.View
{
	using System.Windows;
	using System.Windows.Input;

	public partial class EditorSQLWindow : MetroWindow
    {
        public EditorSQLWindow()
        {
            InitializeComponent();
        }

        #region Eventos

        #region Window
        /// <summary>
        /// Evento De Tecla Para Uso Da Window
        /// <br></br>
        /// 
        /// Tecla ESC => Fechar()
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MetroWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.Equals(System.Windows.Input.Key.Escape))
                Close();
        }
        #endregion

        private void btnExecutarSQL_Click(object sender, RoutedEventArgs e)
        {
            ExecutarSQL();
        }

        #endregion

        #region Métodos

        #region Eventos

        private void ExecutarSQL()
        {
            lblStatus.Content = "Aguardando SQL...";
            lblStatus.Foreground = Functions.Functions.DefinirHexColor("#FFFFFFFF");

            // This lowercased copy is used only for the checks and the log entry.
            // Connection.ExecutarComando gets the text exactly as typed.
            string sql = txtSQL.Text.Trim().ToLower();
            Connection.TipoComando tipoComando;

            if (sql.Equals(string.Empty))
            {
                ExibirErro("Você não informou o SQL.");
                return;
            }
            // A command whose first space-separated word is delete or update must contain "where"
            // somewhere in the text. For example, "update clientes set ativo = 0" is refused and
            // never runs.
            if (sql.Split(' ').First().Equals("delete") || sql.Split(' ').First().Equals("update"))
                if (!sql.Contains("where"))
                {
                    ExibirErro("Você está tentando executar um delete ou update sem where.");
                    return;
                }

            try
            {
                // Commands run as non-queries by default. Only select and desc return a DataTable
                // for the grid.
                tipoComando = Connection.TipoComando.ExecuteNonQuery;

                if (sql.Split(' ').First().Equals("select") || sql.Split(' ').First().Equals("desc")) 
					tipoComando = Connection.TipoComando.ExecuteDataTable;

				object retorno = Connection.ExecutarComando(txtSQL.Text, tipoComando, false);

                if (tipoComando.Equals(Connection.TipoComando.ExecuteDataTable))
                {
					DataTable? dt = retorno as DataTable;
					dgSQL.ItemsSource = dt.AsDataView();
				}

                lblStatus.Foreground = Functions.Functions.DefinirHexColor("#FF17FF00");
                lblStatus.Content = "SQL executado com sucesso.";

                // For a non-query, the returned value is appended as the count of affected rows.
                if (tipoComando.Equals(Connection.TipoComando.ExecuteNonQuery))
                    lblStatus.Content += $" Registros afetados: {retorno}";

                // The log records the lowercased SQL and the final status text, with user code
                // fixed at 1. Failed commands are never logged, because their exceptions jump to
                // the catch first.
                LogSQLDAO.Gravar(new LogSQL { NomeTabela = "Querys", PrimaryKey = string.Empty, TipoEventoLog = LogSQL.TipoEvento.Alteração, Usuario = new UsuarioMin { CodigoUsuario = 1 }, Observacao = sql, Observacao2 = lblStatus.Content.ToString() });
            }
            catch (Exception x)
            {
                ExibirErro(x.Message);
            }
        }

        /// <summary>
        /// Shows the message in the status label in red. Both validation refusals and execution
        /// exceptions use it.
        /// </summary>
        private void ExibirErro(string erro)
        {
            lblStatus.Content = erro;
            lblStatus.Foreground = Functions.Functions.DefinirHexColor("#FFFF5050");
        }

        #endregion

        #endregion
    }
}
