/*
 * Acts as the main shell. It builds the menu bar and favourite buttons from the Janelas table and
 * the user's permissions, and routes every click through AbrirJanela, which checks permission and
 * may ask another user to log in. Most windows open through one of four helpers. Mostrar closes a
 * window of the same type and creates a new one; MostrarServico reuses an open one or builds it
 * from AppHost services; MostrarRegistros and MostrarContas replace the open list of the same
 * kind. A one-minute timer keeps IsEnviarStatusVellaVik current, and closing the window runs the
 * daily backup and closes other top-level windows.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Fiscal;
using Advanced.View.Cadastros;
using Advanced.View.Estoque;
using Advanced.View.Financeiro;
using Advanced.View.Fiscal;
using Advanced.View.VellaVikOnline;
using Advanced.View.Vendas;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Advanced.View
{
    /// <summary>O menu principal: abre, com a permissão do usuário, cada janela dos menus de Auxiliar.RecuperarMenus; os favoritos ficam à mão.</summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Ticks on the UI dispatcher every minute; it is started in Window_Loaded and stopped in
        /// Window_Closing.
        /// </summary>
        private readonly DispatcherTimer _timerVellaVik = new() { Interval = TimeSpan.FromMinutes(1) };

        /// <summary>Se o estabelecimento está no horário de funcionamento do VellaVik (o status "aberto" é enviado).</summary>
        public bool IsEnviarStatusVellaVik { get; private set; }

        public MainWindow()
        {
            InitializeComponent();
            Title = Parametros.NOME_SISTEMA;
            // Each tick only awaits the check, and that method catches its own exceptions.
            _timerVellaVik.Tick += async (s, e) => await IniciarBackgroundWorkerVellaVikAsync();
        }

        /// <summary>As janelas de cada menu (módulo, nome do menu), abertas com a permissão do menu.</summary>
        private Dictionary<(enumModulo Modulo, string Menu), Action<PermissaoMenu>> Janelas { get; } = new()
        {
            [(enumModulo.Cadastros, "Usuários")] = p => MostrarRegistros(p, typeof(Usuario)),
            [(enumModulo.Cadastros, "Entidades")] = p => Mostrar(() => new EntidadesWindow(p)),
            [(enumModulo.Cadastros, "Mercadorias")] = p => Mostrar(() => new MercadoriasWindow(p)),
            [(enumModulo.Cadastros, "Categorias")] = p => Mostrar(() => new CategoriasWindow(p)),
            [(enumModulo.Cadastros, "Complementos e Observações")] = p => Mostrar(() => new ComplementosObservacoesWindow()),
            [(enumModulo.Cadastros, "Promoções")] = p => MostrarRegistros(p, typeof(Promocao)),
            [(enumModulo.Cadastros, "Bairros")] = p => MostrarServico<BairrosWindow>(),
            [(enumModulo.Outros, "Impressoras")] = p => Mostrar(() => AbrirConfiguracoes(c => c.tiImpressoras)),
            [(enumModulo.Cadastros, "Credenciadoras")] = p => Mostrar(() => AbrirConfiguracoes(c => c.tiFiscal)),
            [(enumModulo.Vendas, "Frente de Caixa")] = p => MostrarServico<FrenteCaixaWindow>(),
            [(enumModulo.Vendas, "Histórico de Vendas")] = p => Mostrar(() => new HistoricoVendasWindow(p)),
            [(enumModulo.Vendas, "Senhas dos Tickets")] = p => Mostrar(() => new SenhasTicketsWindow()),
            [(enumModulo.Financeiro, "Caixas")] = p => MostrarRegistros(p, typeof(Caixa)),
            [(enumModulo.Financeiro, "Histórico de Caixas")] = p => Mostrar(() => new HistoricoCaixasWindow(p)),
            [(enumModulo.Financeiro, "Visualizar Movimentação")] = p => new ControleCaixaWindow(p, new Caixa.Historico()).ShowDialog(),
            [(enumModulo.Financeiro, "Acerto de Contas")] = p => Mostrar(() => new AcertoContasWindow(p)),
            [(enumModulo.Financeiro, "Contas a Pagar")] = p => MostrarContas(p, ContaMin.Tipo.Pagar),
            [(enumModulo.Financeiro, "Contas a Receber")] = p => MostrarContas(p, ContaMin.Tipo.Receber),
            [(enumModulo.Financeiro, "Formas de Pagamento")] = p => MostrarRegistros(p, typeof(FormaPagamento)),
            [(enumModulo.Financeiro, "Operadoras")] = p => MostrarRegistros(p, typeof(Operadora)),
            [(enumModulo.Financeiro, "Planos de Contas")] = p => Mostrar(() => new PlanosContasWindow(p)),
            [(enumModulo.Financeiro, "Tabelas de Preço")] = p => MostrarRegistros(p, typeof(TabelaPreco)),
            [(enumModulo.Estoque, "Entradas")] = p => Mostrar(() => new EntradasWindow()),
            [(enumModulo.Estoque, "Perda de Estoque de Produtos")] = p => Mostrar(() => new PerdaEstoqueProdutosWindow()),
            [(enumModulo.Fiscal, "Notas Fiscais")] = p => Mostrar(() => new NotasFiscaisWindow(p)),
            [(enumModulo.Fiscal, "Operações")] = p => MostrarRegistros(p, typeof(Operacao)),
            [(enumModulo.Cadastros, "Unidades")] = p => MostrarRegistros(p, typeof(Unidade)),
            [(enumModulo.Fiscal, "Validações Fiscais")] = p => Mostrar(() => new ValidacoesFiscaisWindow()),
            [(enumModulo.Fiscal, "Exportar Sintegra")] = p => Mostrar(() => new SintegraWindow()),
            [(enumModulo.Fiscal, "Exportação de XMLs")] = p => Mostrar(() => new NotasFiscaisExportacaoXMLWindow()),
            [(enumModulo.Fiscal, "Manifesto NFe")] = p => Mostrar(() => new ManifestoNFeWindow()),
            [(enumModulo.Gerenciais, "Meu Negócio")] = p => Mostrar(() => new MeuNegocioWindow()),
            [(enumModulo.VellaVik, "Avaliações VellaVik")] = p => MostrarServico<AvaliacoesWindow>(),
            [(enumModulo.Configuracoes, "Configurações")] = p => Mostrar(() => new ConfiguracoesWindow()),
        };

        #region Eventos
        /// <summary>
        /// The menu is built before the first VellaVik check, and the timer starts only after that
        /// check finishes, so the first tick comes a minute later.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lblUsuario.Text = $"Usuário: {Parametros.Usuario.NomeUsuario}";
            lblLicenca.Text = $"Dias de licença: {Parametros.QuantidadeDiasLicenca}";
            CarregarMenu();
            await IniciarBackgroundWorkerVellaVikAsync();
            _timerVellaVik.Start();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _timerVellaVik.Stop();
            // The backup runs on every close of the main window, before the other windows are
            // closed.
            Connection.RealizarBackupDiario();
            // Closes each window that has no owner, except this one and the login window; owned
            // windows are left to close with their owner. ToList takes a copy first, because
            // closing windows changes Application.Current.Windows during the loop.
            foreach (var janela in Application.Current.Windows.OfType<Window>().Where(w => w != this && w.Owner is null && !(w is LoginWindow)).ToList())
                janela.Close();
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // The Tag holds the (module, menu) pair; menu items and favourite buttons both set it,
            // so one handler serves both.
            if ((sender as FrameworkElement)?.Tag is ValueTuple<enumModulo, string> chave)
                AbrirJanela(chave.Item1, chave.Item2);
        }
        #endregion

        #region Métodos
        /// <summary>Recarrega as permissões do usuário e monta os menus e os favoritos.</summary>
        public void CarregarMenu()
        {
            try
            {
                // Permissions are reloaded on each call, so calling this again after a permission
                // change refreshes both the favourites and what AbrirJanela checks.
                Parametros.PermissoesMenu = PermissoesMenuDAO.Listar(Parametros.Usuario);

                mnuPrincipal.Items.Clear();
                // Every key of Janelas becomes a menu item under a header named after its module
                // enum value, so an entry in the table is all a window needs to appear in the
                // menu.
                foreach (var modulo in Janelas.Keys.GroupBy(k => k.Modulo))
                {
                    var menuModulo = new MenuItem { Header = modulo.Key.ToString() };
                    foreach (var chave in modulo)
                    {
                        var item = new MenuItem { Header = chave.Menu, Tag = chave };
                        item.Click += Menu_Click;
                        menuModulo.Items.Add(item);
                    }
                    mnuPrincipal.Items.Add(menuModulo);
                }

                // Sobre is added outside Janelas, so it opens without any permission check.
                var sobre = new MenuItem { Header = "Sobre" };
                sobre.Click += (s, e) => Mostrar(() => new SobreWindow());
                mnuPrincipal.Items.Add(sobre);

                wrpFavoritos.Children.Clear();
                // A favourite appears only if its pair has an entry in Janelas, so a stored
                // favourite with no window behind it is skipped instead of failing on click.
                foreach (var favorito in Parametros.PermissoesMenu.Where(p => p.isFavorito && Janelas.ContainsKey((p.NomeModulo, p.NomeMenu))))
                {
                    var botao = new Button { Content = favorito.NomeMenu, Tag = (favorito.NomeModulo, favorito.NomeMenu), Margin = new Thickness(6), Padding = new Thickness(16, 10, 16, 10) };
                    botao.Click += Menu_Click;
                    wrpFavoritos.Children.Add(botao);
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
        }

        /// <summary>Abre a janela do menu; num menu com permissão (RecuperarMenus) que o usuário não pode visualizar, pede o login de um usuário que a tenha (o usuário 1 é o administrador).</summary>
        private void AbrirJanela(enumModulo modulo, string nomeMenu)
        {
            try
            {
                // A menu with no stored permission gets a new PermissaoMenu holding only module
                // and name, so the window still receives a non-null permission.
                PermissaoMenu permissao = Parametros.PermissoesMenu.FirstOrDefault(p => p.NomeModulo == modulo && p.NomeMenu == nomeMenu)
                    ?? new PermissaoMenu { NomeModulo = modulo, NomeMenu = nomeMenu };
                // The login prompt can only appear for menus listed by Auxiliar.RecuperarMenus;
                // other menus open directly.
                bool isMenuComPermissao = Auxiliar.RecuperarMenus().Any(m => m.NomeModulo == modulo && m.NomeMenu == nomeMenu);
                if (isMenuComPermissao && !permissao.isVisualizar && Parametros.Usuario.CodigoUsuario != 1)
                {
                    // The filter selects users whose permission row for this module and menu
                    // allows viewing, and they are offered in the login prompt.
                    List<Usuario> usuarios = UsuariosDAO.ListarComPermissao($"NomeMenu = '{nomeMenu}' AND NomeModulo='{modulo}' AND isVisualizar = 1");
                    // A return of 0 means no authorised user logged in, and the window stays
                    // closed. Otherwise, the window still opens with the current user's permission
                    // object, not the authorising user's.
                    if (Functions.Functions.ExibirPermissaoLogin($"Você não possui permissão para acessar {nomeMenu}.", usuarios) == 0)
                    {
                        Auxiliar.ExibirMensagem("Nenhum usuário com a permissão necessária foi selecionado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
                        return;
                    }
                }
                // A key missing from Janelas would throw here and end up in the catch below; the
                // menu items and filtered favourites only pass keys taken from the table.
                Janelas[(modulo, nomeMenu)](permissao);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
        }

        /// <summary>Fecha a janela do mesmo tipo que estiver aberta e mostra a nova.</summary>
        private static void Mostrar<T>(Func<T> criar) where T : Window
        {
            // Because the open window is closed first, a window of this type is always recreated
            // with the new arguments, such as a fresh permission, instead of being reused.
            if (Auxiliar.IsAbertoWindow<T>())
                Functions.Functions.ObterWindow<T>().Close();
            T janela = criar();
            if (!janela.IsVisible)
                janela.Show();
            janela.Activate();
        }

        /// <summary>Configurações aberta na aba que guarda o cadastro do menu (impressoras, credenciadoras).</summary>
        private static ConfiguracoesWindow AbrirConfiguracoes(Func<ConfiguracoesWindow, TabItem> aba)
        {
            ConfiguracoesWindow janela = new();
            // The tab is chosen when the window raises Loaded, so the selection applies once
            // Mostrar shows it.
            janela.Loaded += (s, e) => janela.tabControl.SelectedItem = aba(janela);
            return janela;
        }

        /// <summary>As janelas que recebem serviços no construtor: a aberta é trazida à frente; senão, uma nova, com os serviços do AppHost.</summary>
        private static void MostrarServico<T>() where T : Window
        {
            // Unlike Mostrar, an open window of the type is reused. ActivatorUtilities fills the
            // constructor parameters from the AppHost service provider.
            T janela = Functions.Functions.ObterWindow<T>() ?? ActivatorUtilities.CreateInstance<T>(App.AppHost.Services);
            if (!janela.IsVisible)
                janela.Show();
            janela.Activate();
        }

        private static void MostrarRegistros(PermissaoMenu permissao, Type tipo)
        {
            // Only a RegistrosWindow with the same Tipo is replaced, so lists of different record
            // types can stay open side by side.
            Application.Current.Windows.OfType<RegistrosWindow>().FirstOrDefault(w => w.Tipo == tipo)?.Close();
            new RegistrosWindow(permissao, tipo).Show();
        }

        private static void MostrarContas(PermissaoMenu permissao, ContaMin.Tipo tipoConta)
        {
            // Windows for payables and receivables are told apart by TipoConta, so only the one of
            // the same type is replaced.
            Application.Current.Windows.OfType<ContasWindow>().FirstOrDefault(w => w.TipoConta.Equals(tipoConta))?.Close();
            new ContasWindow(permissao, tipoConta).Show();
        }

        /// <summary>Confere o horário de funcionamento do VellaVik (chamado pelo timer e pelo frente de caixa).</summary>
        public async Task IniciarBackgroundWorkerVellaVikAsync()
        {
            // Unless both configuration flags are set, nothing is checked and
            // IsEnviarStatusVellaVik keeps its last value.
            if (!Parametros.Configuracao.IsPodeUtilizarVellaVik || !Parametros.Configuracao.isUtilizarClienteDelivery)
                return;
            try
            {
                // The check runs on a thread-pool thread so the timer tick does not block the UI;
                // the property is assigned after the await resumes.
                IsEnviarStatusVellaVik = await Task.Run(HorariosFuncionamentoVellaVikDAO.VerificarHorarioFuncionamento);
            }
            catch (Exception ex)
            {
                // On failure the error is reported and the previous status is kept.
                await Auxiliar.RecuperarErro(ex);
            }
        }
        #endregion
    }
}
