/*
 * Shows one stock exit (a sale's outgoing record) read-only, and lets the user delete or release
 * it, reopen it as an order, print it, and open its items or payment editor. The window receives
 * the permission set and an exit holding at least its code, then reloads the full record from
 * SaidasDAO on load. Each action re-reads or changes the database through the DAO classes and then
 * refreshes the history and merchandise windows if they are open. Button states come from
 * VerificarPermissoesUsuario, and VerificarExclusaoLiberacao then adjusts them for the record's
 * deleted state. Those two must run in that order.
 */
using MahApps.Metro.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Advanced.Domain.Entities;
using Advanced.Functions;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Estoque;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Vendas;
using Advanced.View.Cadastros;
using Advanced.View.Vendas;
using Enums = Advanced.Domain.Entities.Enums;

namespace Advanced.View.Estoque
{
    public partial class SaidaWindow
    {
        #region Construtores

        /// <summary>
        /// Menu permissions checked for reopen (isAlterar) and delete (isExcluir). The caller's
        /// instance replaces this default in the constructor.
        /// </summary>
        private PermissaoMenu Permissao { get; set; } = new PermissaoMenu();
        /// <summary>
        /// Current exit. On load it is replaced by the fully loaded record, so the caller's object
        /// needs only CodigoSaida.
        /// </summary>
        private Domain.Entities.Estoque.Saida Saida { get; set; } = new Domain.Entities.Estoque.Saida();

        /// <summary>
        /// Both fields are set before InitializeComponent, so they are ready when Loaded fires.
        /// </summary>
        public  SaidaWindow(PermissaoMenu permissao, Domain.Entities.Estoque.Saida saida)
        {
            Permissao = permissao;
            Saida = saida;

            InitializeComponent();
        }

        #endregion

        #region Eventos

        #region Janela

        /// <summary>
        /// Keyboard shortcuts. F4 and F6 go through methods that check the matching button's
        /// IsEnabled, so they respect permissions and deleted state. F7 printing has no such check.
        /// </summary>
        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    Close();
                    return;

                case Key.F4:
                    ExcluirRegistro();
                    return;

                case Key.F6:
                    ReabrirRegistro();
                    return;

                case Key.F7:
                    ImprimirRegistro();
                    return;

                default:
                    return;
            }
        }

        /// <summary>
        /// Permissions are applied first. A zero code means there is no stored record, so nothing
        /// is loaded and delete stays disabled.
        /// </summary>
        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            VerificarPermissoesUsuario();

            if (Saida.CodigoSaida != 0)
            {
                ExibirRegistro();
            }
        }

        #endregion

        #region Controles

        #region Buttons

        private void btnExcluir_Click(object sender, RoutedEventArgs e)
        {
            ExcluirRegistro();
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens the double-clicked item. Rows that are not Saida.Item objects, such as an empty
        /// selection, are ignored.
        /// </summary>
        private void dgItens_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!(dgItens.SelectedItem is Domain.Entities.Estoque.Saida.Item obj))
            {
                return;
            }

            // Any open item window is closed first, so only one item window exists at a time.
            if (Auxiliar.IsAbertoWindow<SaidaItemWindow>())
            {
                Functions.Functions.ObterWindow<SaidaItemWindow>().Close();
            }

            // While the cashier front window is open, the item window is modal and this window is
            // dimmed to half opacity. MetroWindow_Activated restores full opacity when focus
            // returns.
            if (Auxiliar.IsAbertoWindow<FrenteCaixaWindow>())
            {
                Opacity = 0.5;
                new SaidaItemWindow(Permissao, Saida, obj).ShowDialog();
            }
            else
            {
                new SaidaItemWindow(Permissao, Saida, obj).Show();
            }
        }

        private void btnReabrir_Click(object sender, RoutedEventArgs e)
        {
            ReabrirRegistro();
        }

        private void btnImprimir_Click(object sender, RoutedEventArgs e)
        {
            ImprimirRegistro();
        }
        #endregion

        #endregion

        #endregion

        #region Functions

        private void MetroWindow_Activated(object sender, EventArgs e)
        {
            Opacity = 1;
        }

        /// <summary>
        /// Opens the payment editor modally for this exit's code. Nothing on this window is
        /// reloaded afterwards.
        /// </summary>
        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            EditarPagamentoWindow editar = new EditarPagamentoWindow(Saida.CodigoSaida);
            editar.ShowDialog();
        }

        /// <summary>
        /// Resets both buttons to enabled, then disables each one the permissions forbid. The
        /// deleted-record marker is removed here and re-added by VerificarExclusaoLiberacao when
        /// needed.
        /// </summary>
        private void VerificarPermissoesUsuario()
        {
            btnExcluir.IsEnabled = btnReabrir.IsEnabled = true;

            if (leftCommands.Items.Contains(btnRegistroExcluido))
            {
                leftCommands.Items.Remove(btnRegistroExcluido);
            }

            if (!Permissao.isAlterar)
            {
                btnReabrir.IsEnabled = false;
            }

            // Delete also stays disabled for an exit with code 0, because there is no stored
            // record to delete.
            if (!Permissao.isExcluir || Saida.CodigoSaida == 0)
            {
                btnExcluir.IsEnabled = false;
            }
        }

        /// <summary>
        /// Deletes an active exit or releases a deleted one. The action word comes from the delete
        /// button's Tag.
        /// </summary>
        private void ExcluirRegistro()
        {
            if (!btnExcluir.IsEnabled)
            {
                return;
            }

            if (Saida.CodigoSaida == 0)
            {
                return;
            }

            // If the Tag equals Parametros.ACAO_INATIVAR the exit is deleted. Any other value
            // takes the release branch.
            string acao = btnExcluir.Tag.ToString();
            if (!Auxiliar.ExibirMensagem($"Confirma {acao?.ToLower()} o registro?", Title, MessageBoxTipo.YesNo,
                    MessageBoxImagem.Exclamacao, isUtilizarLog: true))
            {
                return;
            }

            if (acao == Parametros.ACAO_INATIVAR)
            {
                SaidasDAO.Excluir(Saida);
            }

            else
            {
                SaidasDAO.Liberar(Saida);
            }

            // Items and button states are refreshed from the database, so the grid, total and
            // deleted marker reflect the change just made.
            ListarItens();
            VerificarExclusaoLiberacao();

            if (Auxiliar.IsAbertoWindow<HistoricoVendasWindow>())
            {
                Functions.Functions.ObterWindow<HistoricoVendasWindow>().ListarRegistros();
            }

            if (Auxiliar.IsAbertoWindow<MercadoriaWindow>())
            {
                Functions.Functions.ObterWindow<MercadoriaWindow>().ListarEstoque(true);
            }
        }

        /// <summary>
        /// Reloads the full exit by code, replacing the caller's object, and fills every field.
        /// Entidade, Entregador and Observacao are read directly, so the loaded record must have
        /// them set.
        /// </summary>
        private void ExibirRegistro()
        {
            Saida = SaidasDAO.Recuperar(Saida.CodigoSaida);

            Title = $"Saída #{Saida.CodigoSaida}";
            txtCodigoSaida.Text = Saida.CodigoSaida.ToString();
            txtNomeEntidade.Text = Saida.Entidade.NomeEntidade;
            txtRegistroEntidade.Text = Saida.Entidade.CodigoEntidade.ToString();
            dtpDataSaida.SelectedDate = Saida.DataHoraSaida;
            txtObservacao.Text = Saida.Observacao;
            txtNomeTipoSaida.Text = Saida.TipoSaida.ToString();
            txtRegistroPedido.Text = Saida.RegistroPedido.ToString();
            chkAlimentare.IsChecked = Saida.isAlimentare;
            txtNomeEntregador.Text = Saida.Entregador.NomeEntidade;
            txtRegistroEntregador.Text = Saida.Entregador.CodigoEntidade.ToString();
            // The waiter fee is rounded half away from zero before formatting. For example, 4.125
            // becomes 4.13.
            txtValorTaxaGarcom.Text = Math.Round(Saida.ValorTaxaGarcom, 2, MidpointRounding.AwayFromZero).ToString("N");
            txtTaxaEntrega.Text = Saida.TaxaEntrega.ToString("N");
            txtRegistroPedidoZTR.Text = Saida.RegistroPedidoZTR.ToString();
            txtCouvertArtistico.Text = Saida.CouvertArtistico.ToString("N");
            // Change is shown with two decimals only when positive. Zero or negative shows N/A.
            txtValorTroco.Text = Saida.Troco > 0 ? Saida.Troco.ToString("N2") : "N/A";

            ListarItens();
            VerificarExclusaoLiberacao();
        }

        /// <summary>
        /// A DataHoraExclusao of DateTime.MinValue means the exit is not deleted.
        /// </summary>
        private void VerificarExclusaoLiberacao()
        {
            VerificarPermissoesUsuario();

            if (Saida.DataHoraExclusao == DateTime.MinValue)
            {
                if (leftCommands.Items.Contains(btnRegistroExcluido))
                {
                    leftCommands.Items.Remove(btnRegistroExcluido);
                }

                // Active record: the delete button gets the delete style and the items grid is
                // usable. Reopen is re-enabled only with alter permission.
                btnExcluir.Style = (Style)FindResource("BotaoExcluir");
                dgItens.IsEnabled = true;

                if (Permissao.isAlterar)
                {
                    btnReabrir.IsEnabled = true;
                }
            }

            else
            {
                // Deleted record: shows the marker with who deleted it and when, switches the
                // button to the release style, and locks reopen and the grid.
                if (!leftCommands.Items.Contains(btnRegistroExcluido))
                {
                    leftCommands.Items.Add(btnRegistroExcluido);
                }

                btnRegistroExcluido.ToolTip = $"REGISTRO EXCLUÍDO POR {Saida.UsuarioExclusao.NomeUsuario} EM {Saida.DataHoraExclusao}";
                btnExcluir.Style = (Style)FindResource("BotaoLiberar");

                btnReabrir.IsEnabled = dgItens.IsEnabled = false;
            }
        }

        /// <summary>
        /// Loads the items into the grid and shows the total. It also refreshes the merchandise
        /// window's stock, since deletes and reopens change it.
        /// </summary>
        public void ListarItens()
        {
            var total = 0M;
            var itens = SaidasDAO.ListarItens(Saida.CodigoSaida);

            var abatimento = AbatimentosDAO.ListaAbatimentoPorSaida(Saida.CodigoSaida);
            // The discount value is used only if a discount record exists and the observation
            // contains "abatido" or "recebimento". The check ignores case because both sides are
            // lowercased.
            var exibirAbatimento = abatimento.CodigoAbatimento > 0 && (Saida.Observacao.ToLower().Contains("abatido") || Saida.Observacao.ToLower().Contains("recebimento"));

            dgItens.ItemsSource = itens;
            // A delivery exit with a discount to show uses the discounted amount as its total.
            if (Saida.TipoSaida == Enums.Financeiro.TipoSaida.Delivery && exibirAbatimento)
            {
                total = abatimento.ValorAbatido;
            }
            else
            {
                // Otherwise the total is the item subtotals plus the waiter fee, delivery fee and
                // cover charge. For example, subtotals 30 and 12.50 with a 4.25 fee, 5 delivery
                // and 0 cover give 51.75.
                total = itens.Sum(i => i.Subtotal) + Saida.ValorTaxaGarcom + Saida.TaxaEntrega + Saida.CouvertArtistico;
            }

            lblValorTotalItens.Content = $"Valor Total da Saída: {total:C}";

            if (Auxiliar.IsAbertoWindow<MercadoriaWindow>())
            {
                Functions.Functions.ObterWindow<MercadoriaWindow>().ListarEstoque(true);
            }
        }

        /// <summary>
        /// Turns a finished exit back into an open order and then deletes the exit with everything
        /// tied to it. The checks run in order and each stops with a message: no linked order, the
        /// flagged source, PDV/other/free sale, or an open order already holding the same order
        /// code.
        /// </summary>
        private void ReabrirRegistro()
        {
            if (!btnReabrir.IsEnabled)
            {
                return;
            }

            if (Saida.RegistroPedido == 0)
            {
                Auxiliar.ExibirMensagem($"A saída {Saida.CodigoSaida} não possui um pedido vinculado, não é possível reabrí-la.",
                    Title, MessageBoxTipo.OK, MessageBoxImagem.Erro, isUtilizarLog: true);

                return;
            }

            if (Saida.isAlimentare)
            {
                Auxiliar.ExibirMensagem($"A saída {Saida.CodigoSaida} não pode ser reaberta pois foi feita através do VellaVik.",
                    Title, MessageBoxTipo.OK, MessageBoxImagem.Erro, isUtilizarLog: true);

                return;
            }

            if (Saida.TipoSaida == Enums.Financeiro.TipoSaida.PDV || Saida.TipoSaida == Enums.Financeiro.TipoSaida.Outros ||
                Saida.TipoSaida == Enums.Financeiro.TipoSaida.Livre)
            {
                Auxiliar.ExibirMensagem($"A saída {Saida.CodigoSaida} não pode ser reaberta pois foi uma venda do PDV, uma venda de tickets ou uma venda avulsa.",
                    Title, MessageBoxTipo.OK, MessageBoxImagem.Erro, isUtilizarLog: true);

                return;
            }

            // For exit types other than Comanda and Delivery, the table name stays empty and items
            // are written as order items.
            var tabelaPedido = string.Empty;
            var delivery = false;

            if (Saida.TipoSaida == Enums.Financeiro.TipoSaida.Comanda)
            {
                tabelaPedido = PedidosDAO.NomeTabelaComandas;
                // Comanda only: a non-zero code from the lookup means an open order already uses
                // this number, so reopening would clash with it.
                var pedido = PedidosDAO.Recuperar(PedidosDAO.NomeTabelaComandas, Saida.RegistroPedido);
                if (pedido.CodigoPedido != 0)
                {
                    Auxiliar.ExibirMensagem($"A comanda {pedido.CodigoPedido} está aberta, não é possível reabrir essa saída.",
                        Title, MessageBoxTipo.OK, MessageBoxImagem.Erro, isUtilizarLog: true);
                    return;
                }
            }
            else if (Saida.TipoSaida == Enums.Financeiro.TipoSaida.Delivery)
            {
                tabelaPedido = PedidosDAO.NomeTabelaDeliverys;
                delivery = true;
            }

            if (!Auxiliar.ExibirMensagem($"Confirma reabrir a saída {Saida.CodigoSaida} ({Saida.Observacao})?", Title, MessageBoxTipo.YesNo,
                    MessageBoxImagem.Exclamacao, isUtilizarLog: true))
            {
                return;
            }

            // Cash movements and items are read before any deletion, because the later steps
            // remove them from the database.
            var listaMovimentacao = CaixasDAO.ListarMovimentacoesPorSaida(Saida.CodigoSaida);

            var listaItens = SaidasDAO.ListarItens(Saida.CodigoSaida);
            // The entity's main address is copied into the new order, with the city set to the
            // configured default city.
            var endereco = EnderecosDAO.RecuperarPrincipalPorEntidade(Saida.Entidade.CodigoEntidade);

            var pedido_r = new Domain.Entities.Vendas.Pedido
            {
                DataHoraPedido = DateTime.Now,
                Entidade = new Domain.Entities.Cadastros.Entidade { CodigoEntidade = Saida.Entidade.CodigoEntidade },
                Usuario = Domain.Entities.Parametros.Usuario,
                TaxaEntrega = Saida.TaxaEntrega,
                Endereco = new Domain.Entities.Cadastros.Endereco
                {
                    NomeEndereco = endereco.NomeEndereco,
                    Bairro = endereco.Bairro,
                    Complemento = endereco.Complemento,
                    CEP = endereco.CEP,
                    Numero = endereco.Numero,
                    Cidade = new Domain.Entities.Cadastros.Cidade { CodigoCidade = Parametros.Configuracao.CidadePadrao.CodigoCidade }
                }
            };

            if (Saida.TipoSaida == Enums.Financeiro.TipoSaida.Comanda)
            {
                // A comanda keeps its original order number. A delivery gets whatever code Gravar
                // assigns, which the items below use through pedido_r.CodigoPedido.
                pedido_r.CodigoPedido = Saida.RegistroPedido;
            }

            PedidosDAO.Gravar(tabelaPedido, pedido_r);

            foreach (var item in listaItens)
            {
                // Only items with RegistroItem equal to 0 are copied to the new order. Others are
                // skipped here but still deleted below.
                if (item.RegistroItem != 0)
                {
                    continue;
                }

                // Observations and complements are loaded per item so the new order item carries
                // them.
                item.Observacoes = SaidasDAO.ListarObservacoesPorItem(item);
                item.Complementos = SaidasDAO.ListarComplementosPorItem(item);

                var item_r = new Domain.Entities.Vendas.Pedido.Item
                {
                    RegistroPedido = pedido_r.CodigoPedido,
                    Mercadoria = new Domain.Entities.Cadastros.Mercadoria
                    {
                        CodigoMercadoria = item.Mercadoria.CodigoMercadoria,
                        TamanhoPadrao = new Domain.Entities.Cadastros.Mercadoria.Tamanho
                        {
                            CodigoTamanho = item.RegistroTamanho
                        }
                    },
                    Quantidade = item.Quantidade,
                    Preco = item.Preco,
                    Acrescimo = item.Acrescimo,
                    Observacao = item.Observacao,
                    Observacoes = item.Observacoes,
                    Mercadorias = item.Mercadorias,
                    Complementos = item.Complementos,
                    DataHoraImpressao = DateTime.Now,
                    Usuario = new Domain.Entities.Cadastros.UsuarioMin
                    {
                        CodigoUsuario = Parametros.Usuario.CodigoUsuario
                    }
                };

                if (delivery)
                {
                    PedidosDAO.GravarDeliveryItem(item_r);
                }
                else
                {
                    PedidosDAO.GravarComandaItem(item_r);
                }

                // Each copied item is marked with the false flag on the order table right after it
                // is written.
                PedidosDAO.ConfirmarImpressaoItem(tabelaPedido, item_r, false);
            }

            // Dependent rows are removed first: accounts, then cash movements, then each item and
            // its complement, observation and merchandise rows. The exit itself is deleted last.
            ContasDAO.ExcluirPorSaida(Saida);

            foreach (var movimentacao in listaMovimentacao)
            {
                CaixasDAO.ExcluirMovimentacaoReal(movimentacao);
            }

            foreach (var item in listaItens)
            {
                item.Saida = Saida;
                SaidasDAO.ExcluirItem(item, true);
                SaidasDAO.ExcluirItensComplementos(item);
                SaidasDAO.ExcluirItensObservacoes(item);
                SaidasDAO.ExcluirItensMercadorias(item);
            }

            SaidasDAO.Excluir(Saida, true);

            if (Auxiliar.IsAbertoWindow<HistoricoVendasWindow>())
            {
                Functions.Functions.ObterWindow<HistoricoVendasWindow>().ListarRegistros();
            }

            // Discount records tied to the original order number are removed, using the delivery
            // or comanda finalization type.
            AbatimentosDAO.Excluir(Saida.RegistroPedido, (int)(delivery ? Enums.Vendas.TipoFinalizacao.Delivery : Enums.Vendas.TipoFinalizacao.Comanda));

            Auxiliar.ExibirMensagem($"O pedido foi reaberto com sucesso. Tipo: {tabelaPedido} Código: {pedido_r.CodigoPedido}",
                Title, MessageBoxTipo.OK, MessageBoxImagem.Informacao, isUtilizarLog: true);

            // The window closes because its exit no longer exists.
            Close();
        }

        /// <summary>
        /// Prints a ticket check for Outros exits, or an order check for other types. The required
        /// printer is verified first: the user's ticket printer for Outros, the configured check
        /// printer otherwise.
        /// </summary>
        private void ImprimirRegistro()
        {
            if (Saida.TipoSaida == Enums.Financeiro.TipoSaida.Outros)
            {
                if (Parametros.Usuario.ImpressoraTicket.CodigoImpressora == 0)
                {
                    Auxiliar.ExibirMensagem("A impressora de tickets não foi configurada para o usuário atual.",
                        Title, MessageBoxTipo.OK, MessageBoxImagem.Erro, isUtilizarLog: true);
                    return;
                }
            }

            else
            {
                if (Parametros.Configuracao.ImpressoraConferencia.CodigoImpressora == 0)
                {
                    Auxiliar.ExibirMensagem("A impressora de conferência não foi configurada.",
                        Title, MessageBoxTipo.OK, MessageBoxImagem.Erro, isUtilizarLog: true);
                    return;
                }
            }

            // Free sales are rejected only after the printer check, so a missing printer message
            // takes precedence.
            if (Saida.TipoSaida == Enums.Financeiro.TipoSaida.Livre)
            {
                Auxiliar.ExibirMensagem($"A saída {Saida.CodigoSaida} não pode ser impressa pois foi uma venda avulsa.",
                    Title, MessageBoxTipo.OK, MessageBoxImagem.Erro, isUtilizarLog: true);
                return;
            }

            if (!Auxiliar.ExibirMensagem($"Confirma imprimir a saída {Saida.CodigoSaida} ({Saida.Observacao})?", Title, MessageBoxTipo.YesNo,
                    MessageBoxImagem.Exclamacao, isUtilizarLog: true))
            {
                return;
            }

            // Only items not deleted, with a DataHoraExclusao of MinValue, are printed, and their
            // discounts are summed.
            var listaItens = SaidasDAO.ListarItens(Saida.CodigoSaida)
                .ToList().Where(i => i.DataHoraExclusao == DateTime.MinValue).ToList();

            var valorDescontos = listaItens.Sum(i => i.Desconto);

            // The exit items are mapped to order items, since the printing routines take order
            // items. The exit code is used as RegistroPedido.
            var itensImpressao = listaItens.Select(i => new Domain.Entities.Vendas.Pedido.Item
            {
                CodigoItem = i.CodigoItem,
                RegistroPedido = Saida.CodigoSaida,
                Quantidade = i.Quantidade,
                Usuario = i.Usuario,
                NomeMercadoriaAgrupamento = i.Mercadoria.NomeMercadoria,
                Preco = i.Preco,
                Complementos = i.Complementos,
                Mercadorias = i.Mercadorias,
                Mercadoria = new Domain.Entities.Cadastros.Mercadoria
                {
                    CodigoMercadoria = i.Mercadoria.CodigoMercadoria,
                    NomeMercadoria = i.Mercadoria.NomeMercadoria,
                    TamanhoPadrao = new Domain.Entities.Cadastros.Mercadoria.Tamanho { CodigoTamanho = i.RegistroTamanho }
                },
                Acrescimo = i.Acrescimo
            }).ToList();

            if (Saida.TipoSaida == Enums.Financeiro.TipoSaida.Outros)
            {
                // The error text starts as "." so the retry loop runs at least once. An empty
                // result means the print succeeded.
                var erro = ".";

                if (Parametros.Configuracao.ImpressoraConferencia.IsPdf)
                {
                    erro = Functions.Impressao.Impressao.ImprimirTickets(itensImpressao);
                    if (!string.IsNullOrWhiteSpace(erro))
                    {
                        Auxiliar.ExibirMensagem($"Aparentemente um erro aconteceu, deseja tentar imprimir a conferência novamente?\nDescrição do Erro: {erro}", Title,
                        MessageBoxTipo.OK, MessageBoxImagem.Erro, isUtilizarLog: true);
                    }
                }
                else
                {
                    // The retry loop repeats while printing fails and the user answers yes.
                    // Declining leaves erro non-empty, so nothing is logged below.
                    Auxiliar.VerificarConsumirServidor();

                    var repeatPrint = true;
                    while (!string.IsNullOrWhiteSpace(erro) & repeatPrint)
                    {
                        erro = Functions.Impressao.Impressao.ImprimirTickets(itensImpressao);
                        if (!string.IsNullOrWhiteSpace(erro))
                        {
                            repeatPrint = Auxiliar.ExibirMensagem($"Aparentemente um erro aconteceu, deseja tentar imprimir a conferência novamente?\nDescrição do Erro: {erro}", Title,
                        MessageBoxTipo.YesNo, MessageBoxImagem.Exclamacao, isUtilizarLog: false, tamanho: MessageBoxTamanho.Grande);
                        }
                    }
                }

                if (string.IsNullOrWhiteSpace(erro))
                {
                    // A successful ticket print is recorded in the SQL log against this exit's
                    // code.
                    LogSQLDAO.Gravar(new Domain.Entities.LogSQL
                    {
                        NomeTabela = "Saidas",
                        PrimaryKey = Saida.CodigoSaida.ToString(),
                        Usuario = Parametros.Usuario,
                        TipoEventoLog = Domain.Entities.LogSQL.TipoEvento.Outro,
                        Observacao = "Impressão de Conferência de Tickets Através da Saída"
                    });
                }
            }

            else
            {
                // Order type label sent to the printer: COMANDA by default, DELIVERY or PDV when
                // the type matches.
                var nomeTabela = "COMANDA";
                if (Saida.TipoSaida == Enums.Financeiro.TipoSaida.Delivery)
                {
                    nomeTabela = "DELIVERY";
                }
                else if (Saida.TipoSaida == Enums.Financeiro.TipoSaida.PDV)
                {
                    nomeTabela = "PDV";
                }

                ParametrosImpressaoConferencia parametros;
                // With delivery discounts enabled, a delivery check is built from the order code
                // and discount only, flagged as printed from the exit. Other checks carry the
                // items, the exit and its payments.
                if (Saida.TipoSaida == Enums.Financeiro.TipoSaida.Delivery && Parametros.Configuracao.isUtilizarAbatimentoDelivery)
                {
                    parametros = new ParametrosImpressaoConferencia
                    {
                        Tipo = nomeTabela,
                        CodigoPedido = Saida.RegistroPedido,
                        ValorDesconto = valorDescontos,
                        NomeUsuario = Parametros.Usuario.NomeUsuario,
                        IsImpressaoSaida = true
                    };
                }
                else
                {
                    parametros = new ParametrosImpressaoConferencia
                    {
                        Tipo = nomeTabela,
                        CodigoPedido = Saida.RegistroPedido,
                        ValorDesconto = valorDescontos,
                        NomeUsuario = Parametros.Usuario.NomeUsuario,
                        ListaItens = itensImpressao,
                        Saida = Saida,
                        Pagamentos = SaidasDAO.ListarPagamentosPorSaida(Saida.CodigoSaida)
                    };
                }

                string msgErro = ".";
                var retry = true;
                // Same retry pattern as the ticket branch: it runs at least once and stops on
                // success or when the user declines. Success is confirmed only when msgErro ends
                // empty.
                while (!string.IsNullOrWhiteSpace(msgErro) & retry)
                {
                    Functions.Impressao.Impressao.GerarImpressaoConferencia(parametros, out msgErro);

                    if (!string.IsNullOrWhiteSpace(msgErro))
                    {
                        retry = Auxiliar.ExibirMensagem($"Aparentemente um erro aconteceu, deseja tentar imprimir a conferência novamente?\nDescrição do Erro: {msgErro}", Title,
                            MessageBoxTipo.YesNo, MessageBoxImagem.Exclamacao, isUtilizarLog: false, tamanho: MessageBoxTamanho.Grande);
                    }
                }

                if (string.IsNullOrWhiteSpace(msgErro))
                {
                    Auxiliar.ExibirMensagem("Conferência impressa com sucesso!", Title, MessageBoxTipo.OK, MessageBoxImagem.Sucesso, isUtilizarLog: true);
                }
            }
        }
        #endregion
    }
}
