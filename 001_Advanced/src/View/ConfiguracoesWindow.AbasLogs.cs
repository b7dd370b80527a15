/*
 * Settings-window logic that shows or hides tabs and fills the server and logs sections.
 * CarregarTabControl adds or removes tab items from menu permissions and configuration flags, then
 * re-sorts the main tabs. CarregarConfiguracoesServidor mirrors the Windows service state onto a
 * status label and the service buttons. CarregarConfiguracoesLogs makes sure the log folder
 * exists, loads two JSON error logs into grids through CarregarLogsServidor and CarregarLogs, and
 * fills the change-log filters from LogSQLDAO. SelecionarDetalheLog opens a modal detail window
 * for the error entry selected in either grid.
 */
using Advanced.Domain.Entities;
using Advanced.Functions;
using Advanced.Repository;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using System.IO;
using System.IO.Ports;
using System.Net.Http;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Advanced.View
{
    public partial class ConfiguracoesWindow : MetroWindow
    {

        /// <summary>
        /// Each tab is checked with Contains before Add or Remove, so running this repeatedly never
        /// duplicates a tab or fails on one already gone. A missing permission entry falls back to
        /// a default PermissaoMenu, and its isVisualizar decides the outcome.
        /// </summary>
        private void CarregarTabControl()
        {
            try
            {
                PermissaoMenu permissao = new();
                // The server tab needs both conditions: this installation must be the server and
                // the "Servidor" permission must allow viewing; on any other installation it is
                // always removed.
                if (Conexao.GetInstance().IsServidor)
                {
                    permissao = Parametros.PermissoesMenu.FirstOrDefault(c => c.NomeModulo.Equals(enumModulo.Outros) && c.NomeMenu.Equals("Servidor")) ?? new();
                    if (permissao.isVisualizar && !tabControl.Items.Contains(tiServidor))
                    {
                        tabControl.Items.Add(tiServidor);
                    }
                    else if (!permissao.isVisualizar && tabControl.Items.Contains(tiServidor))
                    {
                        tabControl.Items.Remove(tiServidor);
                    }
                }
                else
                {
                    if (tabControl.Items.Contains(tiServidor))
                    {
                        tabControl.Items.Remove(tiServidor);
                    }
                }

                permissao = Parametros.PermissoesMenu.FirstOrDefault(c => c.NomeModulo.Equals(enumModulo.Outros) && c.NomeMenu.Equals("Balanças")) ?? new();
                if (permissao.isVisualizar && !tabControl.Items.Contains(tiBalancas))
                {
                    tabControl.Items.Add(tiBalancas);
                }
                else if (!permissao.isVisualizar && tabControl.Items.Contains(tiBalancas))
                {
                    tabControl.Items.Remove(tiBalancas);
                }

                permissao = Parametros.PermissoesMenu.FirstOrDefault(c => c.NomeModulo.Equals(enumModulo.Outros) && c.NomeMenu.Equals("Banco de Dados")) ?? new();
                if (permissao.isVisualizar && !tabControl.Items.Contains(tiBancoDados))
                {
                    tabControl.Items.Add(tiBancoDados);
                }
                else if (!permissao.isVisualizar && tabControl.Items.Contains(tiBancoDados))
                {
                    tabControl.Items.Remove(tiBancoDados);
                }

                permissao = Parametros.PermissoesMenu.FirstOrDefault(c => c.NomeModulo.Equals(enumModulo.Outros) && c.NomeMenu.Equals("Frente de Caixa")) ?? new();
                if (permissao.isVisualizar && !tabControl.Items.Contains(tiFrenteCaixa))
                {
                    tabControl.Items.Add(tiFrenteCaixa);
                }
                else if (!permissao.isVisualizar && tabControl.Items.Contains(tiFrenteCaixa))
                {
                    tabControl.Items.Remove(tiFrenteCaixa);
                }

                permissao = Parametros.PermissoesMenu.FirstOrDefault(c => c.NomeModulo.Equals(enumModulo.Outros) && c.NomeMenu.Equals("Geral")) ?? new();
                if (permissao.isVisualizar && !tabControl.Items.Contains(tiGeral))
                {
                    tabControl.Items.Add(tiGeral);
                }
                else if (!permissao.isVisualizar && tabControl.Items.Contains(tiGeral))
                {
                    tabControl.Items.Remove(tiGeral);
                }

                permissao = Parametros.PermissoesMenu.FirstOrDefault(c => c.NomeModulo.Equals(enumModulo.Outros) && c.NomeMenu.Equals("Logs")) ?? new();
                // This permission controls only the changes sub-tab inside the logs tab control,
                // not the logs tab itself.
                if (permissao.isVisualizar)
                {
                    if (!tabControlLogs.Items.Contains(tiAlteracoesLogs))
                    {
                        tabControlLogs.Items.Add(tiAlteracoesLogs);
                    }
                }
                else if (tabControlLogs.Items.Contains(tiAlteracoesLogs))
                {
                    tabControlLogs.Items.Remove(tiAlteracoesLogs);
                }

                // Unlike the other checks, this one looks up the QRCode module rather than Outros,
                // and it toggles a sub-tab of the point-of-sale tab control.
                permissao = Parametros.PermissoesMenu.FirstOrDefault(c => c.NomeModulo.Equals(enumModulo.QRCode) && c.NomeMenu.Equals("QRCode")) ?? new();
                if (permissao.isVisualizar)
                {
                    if (!tabControlFrenteCaixa.Items.Contains(tGerarQRCode))
                    {
                        tabControlFrenteCaixa.Items.Add(tGerarQRCode);
                    }
                }
                else if (tabControlFrenteCaixa.Items.Contains(tGerarQRCode))
                {
                    tabControlFrenteCaixa.Items.Remove(tGerarQRCode);
                }

                // Only the fiscal tab depends on this flag; both branches add the same two
                // checkboxes, so they end up present either way.
                if (Parametros.Configuracao.isPodeUtilizarFiscal)
                {
                    if (!tabControl.Items.Contains(tiFiscal))
                    {
                        tabControl.Items.Add(tiFiscal);
                    }
                    if (!spCheckboxes.Children.Contains(chkExibirPerguntaImpressaoDANFCe))
                    {
                        spCheckboxes.Children.Add(chkExibirPerguntaImpressaoDANFCe);
                    }
                    if (!spCheckboxes.Children.Contains(chkNaoImprimirNenhumaViaEstabelecimento))
                    {
                        spCheckboxes.Children.Add(chkNaoImprimirNenhumaViaEstabelecimento);
                    }
                }
                else
                {
                    if (tabControl.Items.Contains(tiFiscal))
                    {
                        tabControl.Items.Remove(tiFiscal);
                    }
                    if (!spCheckboxes.Children.Contains(chkExibirPerguntaImpressaoDANFCe))
                    {
                        spCheckboxes.Children.Add(chkExibirPerguntaImpressaoDANFCe);
                    }
                    if (!spCheckboxes.Children.Contains(chkNaoImprimirNenhumaViaEstabelecimento))
                    {
                        spCheckboxes.Children.Add(chkNaoImprimirNenhumaViaEstabelecimento);
                    }
                }

                if (Parametros.Configuracao.IsPodeUtilizarVellaVik)
                {
                    if (!tabControlFrenteCaixa.Items.Contains(tiVellaVik))
                    {
                        tabControlFrenteCaixa.Items.Add(tiVellaVik);
                    }
                }
                else
                {
                    if (tabControlFrenteCaixa.Items.Contains(tiVellaVik))
                    {
                        tabControlFrenteCaixa.Items.Remove(tiVellaVik);
                    }
                }

                // Add appends at the end, so tabs restored above would sit out of place; the main
                // tabs are re-sorted by Tag. ToList copies the items before Clear, because Cast is
                // evaluated lazily over Items and would be read while it is being emptied.
                List<TabItem> itensOrdenados = tabControl.Items.Cast<TabItem>().OrderBy(t => t.Tag).ToList();

                tabControl.Items.Clear();

                foreach (var item in itensOrdenados)
                {
                    tabControl.Items.Add(item);
                }
            }
            catch (Exception ex) 
            {
                // Any failure while toggling or sorting tabs is handed to RecuperarErro instead of
                // propagating to the caller.
                Auxiliar.RecuperarErro(ex, true);
            }
        }

        /// <summary>
        /// Three states drive the controls. If the service is installed and running, the only
        /// action enabled is stop. If it is installed but not running, start is enabled instead. In
        /// both installed cases delete is enabled and create is disabled.
        /// </summary>
        private void CarregarConfiguracoesServidor()
        {
            lblIPLocal.Content = Auxiliar.RecuperarIPLan();

            if (Auxiliar.VerificarExistenciaServico(Parametros.NOME_SERVICO))
            {
                btnCriarServico.IsEnabled = false;
                btnExcluirServico.IsEnabled = true;

                if (Auxiliar.RecuperarStatusServico(Parametros.NOME_SERVICO).Equals(ServiceControllerStatus.Running))
                {
                    lblStatusServidor.Content = "INICIADO";
                    lblStatusServidor.Foreground = (SolidColorBrush)FindResource("CorVerde");
                    btnPararServidor.IsEnabled = true;
                    btnIniciarServidor.IsEnabled = false;
                }
                else
                {
                    lblStatusServidor.Content = "PARADO";
                    lblStatusServidor.Foreground = (SolidColorBrush)FindResource("CorVermelha");
                    btnPararServidor.IsEnabled = false;
                    btnIniciarServidor.IsEnabled = true;
                }
            }
            else
            {
                btnCriarServico.IsEnabled = true;
                lblStatusServidor.Content = "DESINSTALADO";
                // The uninstalled state uses a literal colour rather than a window resource like
                // the other two states.
                lblStatusServidor.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#b10d2e"));

                // When the service is not installed, only create stays enabled.
                btnPararServidor.IsEnabled = btnIniciarServidor.IsEnabled = btnExcluirServico.IsEnabled = false;
            }
        }

        private void CarregarConfiguracoesLogs()
        {
            // Both grids are detached first, so they show nothing stale while the new sources are
            // built.
            dgLogsErros.ItemsSource = dgLogsErrosServidor.ItemsSource = null;
            string pastaLogs = "C:\\AlveTra\\log";

            // Only the folder is guaranteed here. Each reader still checks that its own file
            // exists.
            if (!Directory.Exists(pastaLogs))
            {
                Directory.CreateDirectory(pastaLogs);
            }

            dgLogsErrosServidor.ItemsSource = CarregarLogsServidor();

            dgLogsErros.ItemsSource = CarregarLogs();

            // "Todas" is inserted at index 0 as the no-filter entry ahead of the table names, and
            // SelectedIndex 0 selects it by default.
            List<LogSQL> tabelas = LogSQLDAO.ListarTabelas();
            cboTabelaLogsAlteracoes.Items.Clear();
            cboTabelaLogsAlteracoes.Items.Add("Todas");
            foreach (LogSQL tabela in tabelas)
            {
                cboTabelaLogsAlteracoes.Items.Add(tabela.NomeTabela);
            }
            cboTabelaLogsAlteracoes.SelectedIndex = 0;

            cboUsuarioLogsAlteracoes.ItemsSource = LogSQLDAO.ListarUsuarios();

            // Both date pickers start on the current date and time, so the default filter range is
            // today.
            dtpDataInicialLogsAlteracoes.SelectedDate = dtpDataFinalLogsAlteracoes.SelectedDate = DateTime.Now;
        }

        /// <summary>
        /// Returns an empty sequence when the file is missing or deserializes to null. Entries that
        /// are null or have no Exception are dropped. Numbers are assigned after that filtering, in
        /// file order, and the list is then sorted newest first. For example, with three entries
        /// where the second lacks an Exception, the first and third get numbers 1 and 2.
        /// </summary>
        private IEnumerable<CustomLog> CarregarLogsServidor()
        {
            string arquivoLog = "C:\\AlveTra\\log\\errosservidor.json";

            if (!File.Exists(arquivoLog))
                return Array.Empty<CustomLog>();

            var logs = Auxiliar.Deserializar<IEnumerable<RawException>>(File.ReadAllText(arquivoLog));

            // The query is deferred, so the filtering and sorting run when the grid enumerates the
            // sequence. The true argument marks these entries as coming from the server log.
            return logs?.Where(x => x is not null && x.Exception is not null)
                .Select((rawLog, index) => new CustomLog(rawLog, true, index + 1))
                .OrderByDescending(x => x.HappenedAt) ?? Enumerable.Empty<CustomLog>();
        }

        /// <summary>
        /// Same pipeline as CarregarLogsServidor, but a file holding only whitespace is also
        /// treated as empty before deserializing. The file is read twice. The false argument marks
        /// these entries as client-side.
        /// </summary>
        private IEnumerable<CustomLog> CarregarLogs()
        {
            string arquivoLog = "C:\\AlveTra\\log\\erros.json";

            if (!File.Exists(arquivoLog) || string.IsNullOrWhiteSpace(File.ReadAllText(arquivoLog)))
                return Array.Empty<CustomLog>();

            var logs = Auxiliar.Deserializar<IEnumerable<RawException>>(File.ReadAllText(arquivoLog));

            return logs?.Where(x => x is not null && x.Exception is not null)
                .Select((rawLog, index) => new CustomLog(rawLog, false, index + 1))
                .OrderByDescending(x => x.HappenedAt) ?? Enumerable.Empty<CustomLog>();
        }

        /// <summary>
        /// Returns at once when neither grid has a CustomLog selected. With servidor true and a
        /// server-grid selection, that entry is shown. Otherwise the client grid's selection is
        /// used, so a server request with nothing selected there falls through to the client entry.
        /// ShowDialog blocks until the detail window closes.
        /// </summary>
        private void SelecionarDetalheLog(bool servidor = false)
        {

            if (dgLogsErros.SelectedItem is not CustomLog && dgLogsErrosServidor.SelectedItem is not CustomLog)
                return;

            if (servidor && dgLogsErrosServidor.SelectedItem is CustomLog _logServidor)
            {
                var modalDetail = new LogDetailWindow(_logServidor);
                modalDetail.ShowDialog();
                return;
            }

            if (dgLogsErros.SelectedItem is CustomLog _log)
            {
                var modalDetail = new LogDetailWindow(_log);
                modalDetail.ShowDialog();
            }
        }
    }
}
