using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MahApps.Metro.Controls;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using static Advanced.Domain.Entities.Cadastros.Impressora;
using Advanced.Functions.Impressao;
using Advanced.Repository;
using Advanced.Functions;
using Advanced.Repository.Cadastros;

namespace Advanced.View
{
    public partial class ImpressoraWindow : MetroWindow
    {
        #region VARIÁVEIS E PROPRIEDADES DE CONTROLE

        /// <summary>
        /// A CodigoImpressora of 0 marks a printer not yet saved. The constructor replaces this
        /// instance, and LimparCampos replaces it again.
        /// </summary>
        private Impressora Impressora { get; set; } = new Impressora();
        #endregion

        #region METODOS INICIAIS

        /// <summary>
        /// Construtor da janela de impressoras.
        /// </summary>
        public ImpressoraWindow(Impressora impressora)
        {
            InitializeComponent();
            // The port list holds the names of the installed Windows printers. Whatever text is
            // chosen is saved as PortaImpressora.
            cboPorta.ItemsSource = PrinterSettings.InstalledPrinters.Cast<string>();
            cboFonte.ItemsSource = System.Drawing.FontFamily.Families.Select(f => f.Name);
            Impressora = impressora;
        }

        /// <summary>
        /// Evento disparado ao iniciar a janela de impressoras
        /// </summary>
        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            VerificarPermissoesUsuario();

            // A non-zero code shows the instance passed to the constructor. Zero starts a blank
            // record.
            if (Impressora.CodigoImpressora != 0) ExibirRegistro();
            else NovoRegistro();
        }

        /// <summary>
        /// Evento disparado ao pressionar alguma tecla de atalho na janela de impressoras.
        /// </summary>
        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Verificando tecla pressionada e invocando o respectivo método
            if (e.Key == Key.Escape) Close();
            else if (e.Key == Key.F2) NovoRegistro();
            else if (e.Key == Key.F3) GravarRegistro();
            else if (e.Key == Key.F4) ExcluirRegistro();
        }
        #endregion

        #region EVENTOS DE CONTROLE

        /// <summary>
        /// Gravando o registro ao clicar no botão de gravar
        /// </summary>
        private void btnGravar_Click(object sender, RoutedEventArgs e)
        {
            GravarRegistro();
        }

        /// <summary>
        /// Excluindo o registro ao clicar no botão de excluir
        /// </summary>
        private void btnExcluir_Click(object sender, RoutedEventArgs e)
        {
            ExcluirRegistro();
        }

        /// <summary>
        /// Fechando a janela ao clicar no botão de fechar
        /// </summary>
        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Cria um novo registro de impressora ao apertar o botão de novo.
        /// </summary>
        private void btnNovo_Click(object sender, RoutedEventArgs e)
        {
            NovoRegistro();
        }

        /// <summary>
        /// Evento disparado ao clicar  sobre alguma categoria na lista de categorias.
        /// </summary>
        private void dgCategoriasComandas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Each click flips the row's IsMarcado and redraws the grid so the mark shows. Marks
            // reach the database only through GravarRegistro.
            if (dgCategoriasComandas.SelectedItem is not Categoria itemSelecionado) return;

            itemSelecionado.IsMarcado = !itemSelecionado.IsMarcado;
            dgCategoriasComandas.Items.Refresh();
        }

        /// <summary>
        /// Evento disparado ao clicar sobre algum usuário na lista de usuários.
        /// </summary>
        private void dgUsuarios_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (dgUsuarios.SelectedItem is not Usuario itemSelecionado) return;

            itemSelecionado.IsMarcado = !itemSelecionado.IsMarcado;
            dgUsuarios.Items.Refresh();
        }

        private void dgCategoriasDeliverys_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (dgCategoriasDeliverys.SelectedItem is not Categoria itemSelecionado) return;

            itemSelecionado.IsMarcado = !itemSelecionado.IsMarcado;
            dgCategoriasDeliverys.Items.Refresh();
        }

        /// <summary>
        /// Evento disparado ao clicar no botão imprimir.
        /// </summary>
        private void btnImprimir_Click(object sender, RoutedEventArgs e)
        {
            Imprimir();
        }
        #endregion

        #region METODOS DE CONTROLE WINDOW

        /// <summary>
        /// Verifica as permissões do usuário logado
        /// </summary>
        private void VerificarPermissoesUsuario()
        {
            // btnRegistroExcluido is removed here, and VerificarExclusaoLiberacao adds it back
            // only for deleted records. An unsaved printer cannot be deleted.
            if (leftCommands.Items.Contains(btnRegistroExcluido)) leftCommands.Items.Remove(btnRegistroExcluido);
            if (Impressora.CodigoImpressora == 0) btnExcluir.IsEnabled = false;
        }

        /// <summary>
        /// Grava os dados da impressora no banco.
        /// </summary>
        private void GravarRegistro(bool isExibirMensagem = true)
        {
            // Saving is disabled for deleted records, so F3 cannot save them either.
            if (!btnGravar.IsEnabled) return;
            if (!ValidarCampos()) return;

            // The IP is optional and is checked only when something was typed.
            if (!string.IsNullOrWhiteSpace(txtIP.Text) && !txtIP.Text.IsIP())
            {
                Auxiliar.ExibirMensagem("O IP informado não é válido.", Title, imagem: MessageBoxImagem.Atencao);
                return;
            }

            // Atribuindo os valores na instância de impressoras.
            Impressora.NomeImpressora = txtNomeImpressora.Text;
            Impressora.IP = txtIP.Text;
            Impressora.PortaImpressora = cboPorta.Text;
            // IsChecked is a bool?, so ToString gives "True", "False" or an empty string for null,
            // which IsBool then converts.
            Impressora.isEmitirSinalSonoro = chkEmitirSinalSonoro.IsChecked.ToString().IsBool();
            Impressora.isAgruparCategorias = chkAgruparCategorias.IsChecked.ToString().IsBool();
            Impressora.isAgruparPedidos = chkImprimirPorPedido.IsChecked.ToString().IsBool();
            Impressora.ImprimirPedidoPorQuantidade = chkImprimirPorQuantidade.IsChecked.ToString().IsBool();
            // This cast relies on the combo items being in the same order as the TipoImpressao
            // values. ExibirRegistro does the reverse cast.
            Impressora.ModeloImpressao = (TipoImpressao)cboTipoImpressa.SelectedIndex;
            Impressora.Fonte = cboFonte.Text;

            // Testa a impressora antes de permitir salvar no banco de dados.
            string mensagem = string.Empty;
            // The test runs on the instance with the form values already assigned. A non-empty
            // message means the test failed and blocks the save. IP and port are assigned again
            // below, so the saved values always come from the fields.
            mensagem = Impressao.TestarImpressora(Impressora, true);

            // REalizando o tratamento no final do código para permitir a mudança das portas.
            Impressora.IP = txtIP.Text;
            Impressora.PortaImpressora = cboPorta.Text;

            // Salvando no banco caso ocorra sucesso, cancelando o procedimento em caso de erro.
            if (!string.IsNullOrWhiteSpace(mensagem))
            {
                Auxiliar.ExibirMensagem("Erro ao testar impressora: " + mensagem, Title, imagem: MessageBoxImagem.Atencao);
                // The Configurações list is refreshed even when the test fails.
                if (Functions.Auxiliar.IsAbertoWindow<ConfiguracoesWindow>())
                {
                    Functions.Functions.ObterWindow<ConfiguracoesWindow>().ListarImpressoras();
                }
                return;
            }

            if (ImpressorasDAO.Gravar(Impressora))
            {
                // A new printer takes its code from the last auto-increment. That value must be
                // read right after Gravar, before any other insert.
                if (Impressora.CodigoImpressora == 0)
                {
                    Impressora.CodigoImpressora = Repository.Connection.RecuperarAutoIncrement();
                    txtCodigoImpressora.Text = Impressora.CodigoImpressora.ToString();
                    Title = $"Impressora #{Impressora.CodigoImpressora}";
                }
                // The category and user links need the printer code, so they are written only once
                // the code is known. Every row is sent, marked or not.
                CategoriasDAO.GravarCategoriasComandasImpressoras(dgCategoriasComandas.Items.Cast<Categoria>().ToList(), Impressora.CodigoImpressora);
                CategoriasDAO.GravarCategoriasDeliverysImpressoras(dgCategoriasDeliverys.Items.Cast<Categoria>().ToList(), Impressora.CodigoImpressora);
                UsuariosDAO.GravarUsuariosImpressorasTicket(dgUsuarios.Items.Cast<Usuario>().ToList(), Impressora.CodigoImpressora);

                if (Functions.Auxiliar.IsAbertoWindow<ConfiguracoesWindow>())
                {
                    Functions.Functions.ObterWindow<ConfiguracoesWindow>().ListarImpressoras();
                }

                VerificarExclusaoLiberacao();
                // The message is shown only when the caller asks for it. Imprimir calls with the
                // default, so it shows.
                if (isExibirMensagem) Auxiliar.ExibirMensagem("Registro gravado com sucesso.", Title, MessageBoxTipo.OK, MessageBoxImagem.Informacao, 2);
            }
        }

        /// <summary>
        /// Exclui os dados da impressora no banco.
        /// </summary>
        private void ExcluirRegistro()
        {
            if (!btnExcluir.IsEnabled) return;
            if (Impressora.CodigoImpressora == 0) return;
            // The Tag holds the action name. ACAO_INATIVAR deletes the record, and any other value
            // releases it.
            string acao = btnExcluir.Tag.ToString();
            if (!Auxiliar.ExibirMensagem($"Confirma {acao?.ToLower()} o registro?", Title, retorno: MessageBoxTipo.YesNo, imagem: MessageBoxImagem.Interrogacao)) return;

            if (acao == Domain.Entities.Parametros.ACAO_INATIVAR) ImpressorasDAO.Excluir(Impressora);
            else ImpressorasDAO.Liberar(Impressora);

            // This re-reads the lock state from Impressora.DataHoraExclusao and refreshes the open
            // Configurações list.
            VerificarExclusaoLiberacao();
            if (Functions.Auxiliar.IsAbertoWindow<ConfiguracoesWindow>())
            {
                Functions.Functions.ObterWindow<ConfiguracoesWindow>().ListarImpressoras();
            }
        }
        #endregion

        #region JANELA DE IMPRESSORA

        /// <summary>
        /// Mostra os dados da impressora atual na tela.
        /// </summary>
        private void ExibirRegistro()
        {
            Title = $"Impressora #{Impressora.CodigoImpressora}";
            txtCodigoImpressora.Text = Impressora.CodigoImpressora.ToString();
            txtNomeImpressora.Text = Impressora.NomeImpressora;
            txtIP.Text = Impressora.IP;
            cboPorta.Text = Impressora.PortaImpressora;
            chkEmitirSinalSonoro.IsChecked = Impressora.isEmitirSinalSonoro;
            chkAgruparCategorias.IsChecked = Impressora.isAgruparCategorias;
            chkImprimirPorPedido.IsChecked = Impressora.isAgruparPedidos;
            chkImprimirPorQuantidade.IsChecked = Impressora.ImprimirPedidoPorQuantidade;
            cboTipoImpressa.SelectedIndex = (int)Impressora.ModeloImpressao;
            cboFonte.Text = Impressora.Fonte;
            ListarCategoriasComandas();
            ListarCategoriasDeliverys();
            ListarUsuarios();

            VerificarExclusaoLiberacao();
        }

        /// <summary>
        /// Verifica se o registro foi excluído para alterar o bloqueio dos campos.
        /// </summary>
        private void VerificarExclusaoLiberacao()
        {
            VerificarPermissoesUsuario();
            // DateTime.MinValue marks a record that is not deleted. A deleted record locks its
            // fields and disables saving. cboTipoImpressa stays enabled in both branches.
            if (Impressora.DataHoraExclusao == DateTime.MinValue)
            {
                AlterarBloqueioCampos(true);
                if (leftCommands.Items.Contains(btnRegistroExcluido)) leftCommands.Items.Remove(btnRegistroExcluido);
                btnExcluir.Style = (Style)FindResource("BotaoExcluir");
                btnGravar.IsEnabled = true;
                cboTipoImpressa.IsEnabled = true;
            }
            else
            {
                AlterarBloqueioCampos(false);
                btnGravar.IsEnabled = false;
                if (!leftCommands.Items.Contains(btnRegistroExcluido)) leftCommands.Items.Add(btnRegistroExcluido);
                // The tooltip reads UsuarioExclusao, so it must be filled whenever
                // DataHoraExclusao is set.
                btnRegistroExcluido.ToolTip = $"REGISTRO EXCLUÍDO POR {Impressora.UsuarioExclusao.NomeUsuario} EM {Impressora.DataHoraExclusao}";
                btnExcluir.Style = (Style)FindResource("BotaoLiberar");
                cboTipoImpressa.IsEnabled = true;
            }
        }

        /// <summary>
        /// Altera a habilitação dos campos.
        /// </summary>
        private void AlterarBloqueioCampos(bool isLiberado)
        {
            // chkImprimirPorPedido, chkImprimirPorQuantidade, cboTipoImpressa and cboFonte are not
            // in this list and are never locked here.
            txtNomeImpressora.IsEnabled = txtIP.IsEnabled = cboPorta.IsEnabled =
                chkEmitirSinalSonoro.IsEnabled = chkAgruparCategorias.IsEnabled =
                dgCategoriasComandas.IsEnabled = dgCategoriasDeliverys.IsEnabled = dgUsuarios.IsEnabled = isLiberado;
        }

        /// <summary>
        /// Valida se todos os campos obrigatórios estão preenchidos e têm os formatos corretos.
        /// </summary>
        /// <returns>Se é válido ou não.</returns>
        private bool ValidarCampos()
        {
            string mensagem = string.Empty;
            bool isValido = true;

            // Only an empty port fails validation. Each missing field adds one bullet line to the
            // message.
            if (string.IsNullOrWhiteSpace(cboPorta.Text)) mensagem += "\n• Nome da Impressora";

            if (!string.IsNullOrWhiteSpace(mensagem))
            {
                Auxiliar.ExibirMensagem($"Os campos obrigátórios abaixo não foram preenchidos:{mensagem}", Title, imagem: MessageBoxImagem.Atencao);
                isValido = false;
            }
            return isValido;
        }

        /// <summary>
        /// Lista as categorias das comandas atuais na listagem de categorias, selecionando as marcadas.
        /// </summary>
        private void ListarCategoriasComandas()
        {
            dgCategoriasComandas.ItemsSource = CategoriasDAO.ListarCategoriasComandasImpressoras(Impressora.CodigoImpressora)
                .OrderBy(c => c.OrdemExibicao).ToList();
        }

        /// <summary>
        /// Lista as categorias dos deliverys na listagem de categorias, selecionando as marcadas.
        /// </summary>
        private void ListarCategoriasDeliverys()
        {
            dgCategoriasDeliverys.ItemsSource = CategoriasDAO.ListarCategoriasDeliverysImpressoras(Impressora.CodigoImpressora)
                .OrderBy(c => c.OrdemExibicao).ToList();
        }

        /// <summary>
        /// Lista os usuários na listagem de usuários, selecionando os marcados.
        /// </summary>
        private void ListarUsuarios()
        {
            dgUsuarios.ItemsSource = UsuariosDAO.ListarUsuariosImpressorasTicket(Impressora.CodigoImpressora)
                .OrderBy(u => u.NomeUsuario).ToList();
        }

        /// <summary>
        /// Limpa todos os campos da tela.
        /// </summary>
        private void LimparCampos()
        {
            Title = "Nova Impressora";
            txtCodigoImpressora.Text = txtNomeImpressora.Text = txtIP.Text = string.Empty;
            cboPorta.SelectedIndex = 0;
            chkEmitirSinalSonoro.IsChecked = chkAgruparCategorias.IsChecked = false;
            // Code 0 loads the lists with no categories or users linked to any printer.
            dgCategoriasComandas.ItemsSource = CategoriasDAO.ListarCategoriasComandasImpressoras(0).OrderBy(c => c.OrdemExibicao).ToList();
            dgCategoriasDeliverys.ItemsSource = dgCategoriasDeliverys.ItemsSource = CategoriasDAO.ListarCategoriasDeliverysImpressoras(0).OrderBy(c => c.OrdemExibicao).ToList();
            dgUsuarios.ItemsSource = UsuariosDAO.ListarUsuariosImpressorasTicket(0).OrderBy(u => u.NomeUsuario).ToList();
            // The instance is replaced after the lists load. VerificarExclusaoLiberacao then sees
            // DateTime.MinValue and unlocks the fields.
            Impressora = new Impressora();
            VerificarExclusaoLiberacao();
        }

        /// <summary>
        /// Cria um novo registro de impressora.
        /// </summary>
        private void NovoRegistro()
        {
            LimparCampos();
            txtNomeImpressora.Focus();
        }

        /// <summary>
        /// Grava a impressora e imprime a autenticação nela.
        /// </summary>
        private void Imprimir()
        {
            try
            {
                // GravarRegistro shows its own messages and may return without saving. A new
                // printer that failed to save still has code 0 and stops here.
                GravarRegistro();
                if (Impressora.CodigoImpressora == 0) return;

                // The printer is reloaded from the database, so the print uses the stored data,
                // not the form.
                Impressora impressora = ImpressorasDAO.Recuperar(Impressora.CodigoImpressora);
                // The printed content is CpfCnpjCliente and NomeLicenciado joined by "-".
                string conteudoNoBanco = Domain.Entities.Parametros.Configuracao.CpfCnpjCliente + "-" + Domain.Entities.Parametros.Configuracao.NomeLicenciado;
                string erro = string.Empty;

                erro = Impressao.ImprimirAutenticacaoImpressora(impressora, conteudoNoBanco);

                if (string.IsNullOrWhiteSpace(erro))
                    Auxiliar.ExibirMensagem("Autenticação impressa com sucesso.", Title);
                else
                    Auxiliar.ExibirMensagem(erro, Title, imagem: MessageBoxImagem.Atencao);
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
            }
        }
        #endregion
    }
}
