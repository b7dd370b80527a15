/*
 * Implements the point-of-sale window's "other options" menu and the item actions that apply to
 * whichever tab has focus. OutrasOpcoes builds a numbered option dictionary, leaving out the
 * fiscal entries when fiscal use is off. It shows the menu and dispatches the chosen key to NFC-e
 * reprinting, pending-print retries, the cash register, order search, scale weighing, or
 * permission-gated child windows. The item actions (mark, unmark, finalize, transfer, delete,
 * regroup, show) route by TabItemFoco's name to comanda, delivery, ticket or VellaVik handlers.
 * Finalize, transfer and delete first require a visible button and the menu permission, or a login
 * by another authorised user. Everything works on shared window state: TabItemFoco, Comanda, the
 * Parametros configuration and the logged-in user.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions;
using Advanced.Functions.Impressao;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Fiscal;
using Advanced.Repository.Vendas;
using Advanced.View.Cadastros;
using Advanced.View.Fiscal;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using static Advanced.Functions.Auxiliar;
using TabControl = System.Windows.Controls.TabControl;

namespace Advanced.View.Vendas
{
    /// <summary>
    /// Interação lógica para FrenteCaixaWindow.xaml
    /// </summary>
    public partial class FrenteCaixaWindow : Window
    {
        /// <summary>
        /// Keys are the same in both branches, so the dispatch below needs no change when fiscal
        /// options are hidden; only keys 1 and 2 differ between the two menus.
        /// </summary>
        private async Task OutrasOpcoes()
        {
            Dictionary<int, string> opcoes = new Dictionary<int, string>();
            // Without fiscal use, keys 1 and 2 are never added, so the last-NF reprint and the
            // Notas Fiscais window cannot be chosen; keys 3 to 11 keep their numbers.
            if (Parametros.Configuracao.isPodeUtilizarFiscal)
            {
                opcoes.Add(1, "Imprimir Última NF");
                opcoes.Add(2, "Notas Fiscais");
                opcoes.Add(3, "Histórico de Vendas");
                opcoes.Add(4, "Acerto de Contas");
                opcoes.Add(5, "Imprimir Itens Não Impressos");
                opcoes.Add(6, "Caixa (F3)");
                opcoes.Add(7, "Histórico de Caixas");
                opcoes.Add(8, "Modificar Configurações");
                opcoes.Add(9, "Entidades");
                opcoes.Add(10, "Pesquisar Comanda/Delivery (P)");
                opcoes.Add(11, "Recuperar Peso da Balança (F6)");
            }
            else
            {
                opcoes.Add(3, "Histórico de Vendas");
                opcoes.Add(4, "Acerto de Contas");
                opcoes.Add(5, "Imprimir Itens Não Impressos");
                opcoes.Add(6, "Caixa (F3)");
                opcoes.Add(7, "Histórico de Caixas");
                opcoes.Add(8, "Modificar Configurações");
                opcoes.Add(9, "Entidades");
                opcoes.Add(10, "Pesquisar Comanda/Delivery (P)");
                opcoes.Add(11, "Recuperar Peso da Balança (F6)");
            }
            // Item1 is used as the go-ahead flag (false skips everything), and Item2 is matched
            // against the dictionary keys above.
            var controle = Functions.Functions.ExibirOpcoes("SELECIONE A OPÇÃO DESEJADA", opcoes);
            if (controle.Item1)
            {
                if (controle.Item2 == 1)
                {
                    // A last number of zero or less means there is nothing to reprint, and the
                    // option silently does nothing.
                    int ultimaNumeracao = NotasFiscaisDAO.ObterUltimaNumeracao();
                    if (ultimaNumeracao > 0)
                    {
                        // The note is looked up as model 65 (NFC-e), series "1", using the last
                        // issued number.
                        NotaFiscal notaFiscal = NotasFiscaisDAO.RecuperarPorNumero(65, "1", ultimaNumeracao);
                        // Status 101 or 102 aborts with the cancelled-or-inutilized warning. Any
                        // other status continues, and a missing XML is rebuilt first so the
                        // parsing below has content.
                        if (notaFiscal.Status != 101 && notaFiscal.Status != 102)
                        {
                            if (string.IsNullOrWhiteSpace(notaFiscal.XML))
                            {
                                Repository.Advanced.Fiscal.ServicoNFe.ReconstruirXml(notaFiscal);
                            }
                        }
                        else
                        {
                            Auxiliar.ExibirMensagem("Última nota está Cancelada ou Inutilizada.", "Nota Não Autorizada", MessageBoxTipo.OK, MessageBoxImagem.Exclamacao, 0, true, MessageBoxTamanho.Normal);
                            return;
                        }
                        // The XML is parsed only to read the first qrCode element; when there is
                        // none, an empty string is passed to the DANFE print.
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.LoadXml(notaFiscal.XML);

                        string xQrCode = string.Empty;

                        XmlNodeList xQrCodeList = xmlDocument.GetElementsByTagName("qrCode");

                        if (xQrCodeList.Count > 0)
                        {
                            xQrCode = xQrCodeList[0]?.InnerText ?? string.Empty;
                        }

                        // Payments and items are loaded separately by the note's code because the
                        // DANFE print takes them as separate lists.
                        List<NotaFiscal.Pagamento> lstPagamentos = NotasFiscaisDAO.ListarPagamentosPorNotaFiscal(notaFiscal.CodigoNotaFiscal);
                        List<NotaFiscal.Item> lstItens = NotasFiscaisDAO.ListarItensPorNotaFiscal(notaFiscal.CodigoNotaFiscal);

                        Auxiliar.VerificarConsumirServidor();
                        // The reprint goes to the printer configured for conference, not to a
                        // fiscal-specific printer.
                        Impressao.ImprimirDanfeNFCe(notaFiscal, lstItens, lstPagamentos, xQrCode, true, Parametros.Configuracao.ImpressoraConferencia.CodigoImpressora, false);
                    }
                }
                else if (controle.Item2 == 2)
                {
                    // Any already open Notas Fiscais window is closed, so a single instance is
                    // reopened with the permission object read below.
                    if (Auxiliar.IsAbertoWindow<NotasFiscaisWindow>())
                    {
                        Functions.Functions.ObterWindow<NotasFiscaisWindow>().Close();
                    }
                    // When no permission entry exists, a default PermissaoMenu is used. If it
                    // cannot view, users holding view rights on this menu and module are listed to
                    // authorise the action. A return of 0 means nobody authorised, and the option
                    // stops. The window still receives the current user's permission object, not
                    // the authoriser's.
                    PermissaoMenu permissao = Parametros.PermissoesMenu.FirstOrDefault(p => p.NomeMenu == "Notas Fiscais") ?? new PermissaoMenu();
                    if (!permissao.isVisualizar)
                    {
                        List<Usuario> lstUsuario = UsuariosDAO.ListarComPermissao("NomeMenu = 'Notas Fiscais' AND NomeModulo='Fiscal' AND isVisualizar = 1").ToList();
                        if (Functions.Functions.ExibirPermissaoLogin("Você não possui permissão para visualizar as notas fiscais.", lstUsuario) == 0)
                        {
                            Auxiliar.ExibirMensagem("Nenhum usuário com a permissão necessária foi selecionado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Exclamacao, 0, true, MessageBoxTamanho.Normal);
                            return;
                        }
                    }
                    NotasFiscaisWindow notasFiscaisWindow = new NotasFiscaisWindow(permissao);
                    notasFiscaisWindow.Show();
                }
                else if (controle.Item2 == 3)
                {
                    // Same close-then-reopen and permission flow as Notas Fiscais, checked against
                    // the Vendas module.
                    if (Auxiliar.IsAbertoWindow<HistoricoVendasWindow>())
                    {
                        Functions.Functions.ObterWindow<HistoricoVendasWindow>().Close();
                    }
                    PermissaoMenu permissao = Parametros.PermissoesMenu.FirstOrDefault(p => p.NomeMenu == "Histórico de Vendas") ?? new PermissaoMenu();
                    if (!permissao.isVisualizar)
                    {
                        List<Usuario> lstUsuario = UsuariosDAO.ListarComPermissao("NomeMenu = 'Histórico de Vendas' AND NomeModulo='Vendas' AND isVisualizar = 1").ToList();
                        if (Functions.Functions.ExibirPermissaoLogin("Você não possui permissão para acessar o histórico de vendas.", lstUsuario) == 0)
                        {
                            Auxiliar.ExibirMensagem("Nenhum usuário com a permissão necessária foi selecionado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Exclamacao, 0, true, MessageBoxTamanho.Normal);
                            return;
                        }
                    }
                    HistoricoVendasWindow historicoVendasWindow = new HistoricoVendasWindow(permissao);
                    historicoVendasWindow.Show();
                }
                else if (controle.Item2 == 4)
                {
                    // Same flow against the Financeiro module; before the window is shown, its
                    // "somente com saída" filter is pre-checked.
                    if (Auxiliar.IsAbertoWindow<View.Financeiro.AcertoContasWindow>())
                    {
                        Functions.Functions.ObterWindow<View.Financeiro.AcertoContasWindow>().Close();
                    }
                    PermissaoMenu permissao = Parametros.PermissoesMenu.FirstOrDefault(p => p.NomeMenu == "Acerto de Contas") ?? new PermissaoMenu();
                    if (!permissao.isVisualizar)
                    {
                        List<Usuario> lstUsuario = UsuariosDAO.ListarComPermissao("NomeMenu = 'Acerto de Contas' AND NomeModulo='Financeiro' AND isVisualizar = 1").ToList();
                        if (Functions.Functions.ExibirPermissaoLogin("Você não possui permissão para acessar o acerto de contas.", lstUsuario) == 0)
                        {
                            Auxiliar.ExibirMensagem("Nenhum usuário com a permissão necessária foi selecionado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Exclamacao, 0, true, MessageBoxTamanho.Normal);
                            return;
                        }
                    }
                    View.Financeiro.AcertoContasWindow acertoContasWindow = new View.Financeiro.AcertoContasWindow(permissao);
                    acertoContasWindow.chkSomenteComSaida.IsChecked = true;
                    acertoContasWindow.Show();
                }
                else if (controle.Item2 == 5)
                {
                    // Both retry loops start from "." so each runs at least once. An empty return
                    // means success and ends the loop. A non-empty one shows the error and loops
                    // again only if the user answers Yes.
                    string retorno = ".";
                    string retornoTicket = ".";

                    Auxiliar.VerificarConsumirServidor();
                    var continuarImpressao = true;

                    while (!string.IsNullOrWhiteSpace(retorno) & continuarImpressao)
                    {
                        // First pass reprints pending order items; its error text, if any, is
                        // embedded in the retry question.
                        retorno = Impressao.RealizarImpressoesPedidos(0, 0, 0, false);
                        if (!string.IsNullOrWhiteSpace(retorno))
                        {
                            continuarImpressao = ExibirMensagem($"Impressão não foi sucedida, deseja tentar imprimir os itens novamente?\nDescrição: {retorno}", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao, 0, true, MessageBoxTamanho.Normal);
                        }
                    }
                    // continuarImpressao is reset so the ticket loop runs even when the user
                    // stopped retrying the item print.
                    retornoTicket = ".";
                    continuarImpressao = true;

                    while (!string.IsNullOrWhiteSpace(retornoTicket) & continuarImpressao)
                    {
                        // Tickets are requested with an empty item array rather than a selection
                        // from this window.
                        retornoTicket = Impressao.ImprimirTickets(Array.Empty<Pedido.Item>());
                        if (!string.IsNullOrWhiteSpace(retornoTicket))
                        {
                            continuarImpressao = ExibirMensagem($"Impressão não foi sucedida, deseja tentar imprimir os tickets novamente?\nDescrição: {retornoTicket}", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao, 0, true, MessageBoxTamanho.Normal);
                        }
                    }
                }
                else if (controle.Item2 == 6)
                {
                    // Option 6 opens the cash register flow, the same as the F3 hint in its label.
                    AbrirCaixa();
                }
                else if (controle.Item2 == 7)
                {
                    // Same close-then-reopen and permission flow as the other windows, against the
                    // Financeiro module.
                    if (Auxiliar.IsAbertoWindow<View.Financeiro.HistoricoCaixasWindow>())
                    {
                        Functions.Functions.ObterWindow<View.Financeiro.HistoricoCaixasWindow>().Close();
                    }
                    PermissaoMenu permissao = Parametros.PermissoesMenu.FirstOrDefault(p => p.NomeMenu == "Histórico de Caixas") ?? new PermissaoMenu();
                    if (!permissao.isVisualizar)
                    {
                        List<Usuario> lstUsuario = UsuariosDAO.ListarComPermissao("NomeMenu = 'Histórico de Caixas' AND NomeModulo='Financeiro' AND isVisualizar = 1").ToList();
                        if (Functions.Functions.ExibirPermissaoLogin("Você não possui permissão para acessar o histórico de caixas.", lstUsuario) == 0)
                        {
                            Auxiliar.ExibirMensagem("Nenhum usuário com a permissão necessária foi selecionado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Exclamacao, 0, true, MessageBoxTamanho.Normal);
                            return;
                        }
                    }
                    View.Financeiro.HistoricoCaixasWindow historicoCaixasWindow = new View.Financeiro.HistoricoCaixasWindow(permissao);
                    historicoCaixasWindow.Show();
                }
                else if (controle.Item2 == 8)
                {
                    if (Auxiliar.IsAbertoWindow<ConfiguracoesWindow>())
                    {
                        Functions.Functions.ObterWindow<ConfiguracoesWindow>().Close();
                    }
                    // ShowDialog blocks until settings close. Only afterwards are configuration
                    // and the current user re-read, and the window's information reloaded, so
                    // edits take effect at once. Reversing this order would reload the window with
                    // the old values.
                    ConfiguracoesWindow configuracoesWindow = new ConfiguracoesWindow();
                    configuracoesWindow.ShowDialog();
                    ConfiguracoesDAO.Recuperar();
                    Parametros.Usuario = UsuariosDAO.Recuperar(Parametros.Usuario.CodigoUsuario);
                    await CarregarInformacoesAsync();
                }
                else if (controle.Item2 == 9)
                {
                    // Same close-then-reopen and permission flow, against the Cadastros module.
                    if (Auxiliar.IsAbertoWindow<EntidadesWindow>())
                    {
                        Functions.Functions.ObterWindow<EntidadesWindow>().Close();
                    }
                    PermissaoMenu permissao = Parametros.PermissoesMenu.FirstOrDefault(p => p.NomeMenu == "Entidades") ?? new PermissaoMenu();
                    if (!permissao.isVisualizar)
                    {
                        List<Usuario> lstUsuario = UsuariosDAO.ListarComPermissao("NomeMenu = 'Entidades' AND NomeModulo='Cadastros' AND isVisualizar = 1").ToList();
                        if (Functions.Functions.ExibirPermissaoLogin("Você não possui permissão para visualizar as entidades.", lstUsuario) == 0)
                        {
                            Auxiliar.ExibirMensagem("Nenhum usuário com a permissão necessária foi selecionado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Exclamacao, 0, true, MessageBoxTamanho.Normal);
                            return;
                        }
                    }
                    EntidadesWindow window = new EntidadesWindow(permissao);
                    window.Show();
                }
                else if (controle.Item2 == 10)
                {
                    // Option 10 runs the comanda/delivery search, the same as the P hint in its
                    // label.
                    await PesquisarPedido();
                }
                else if (controle.Item2 == 11)
                {
                    // Option 11 runs the scale-weight flow below, the same as the F6 hint in its
                    // label.
                    await RecuperarPesoBalancaAsync();
                }
            }
        }

        /// <summary>
        /// Only the comanda and delivery tabs support marking; on any other tab this does nothing.
        /// </summary>
        private void MarcarTodosItens()
        {
            if (TabItemFoco.Name == tabComandas.Name)
            {
                MarcarTodosItensComanda();
            }
            else if (TabItemFoco.Name == tabDeliverys.Name)
            {
                MarcarTodosItensDelivery();
            }
        }

        /// <summary>
        /// Mirrors MarcarTodosItens: it only unmarks on the comanda and delivery tabs and does
        /// nothing elsewhere.
        /// </summary>
        private void DesmarcarTodosItens()
        {
            if (TabItemFoco.Name == tabComandas.Name)
            {
                DesmarcarTodosItensComanda();
            }
            else if (TabItemFoco.Name == tabDeliverys.Name)
            {
                DesmarcarTodosItensDelivery();
            }
        }

        /// <summary>
        /// A hidden finalize button makes this a no-op, so the action stays limited to the states
        /// where the window shows that button, even when it is invoked some other way.
        /// </summary>
        private async Task FinalizarItensAsync()
        {
            if (btnFinalizarItens.Visibility != Visibility.Visible)
            {
                return;
            }
            // Same permission flow as the menu windows, using the "Especiais" module entry for
            // finalizing sales; without authorisation, nothing on any tab is finalized.
            PermissaoMenu permissao = Parametros.PermissoesMenu.FirstOrDefault(p => p.NomeMenu == "Finalizar Vendas no Frente de Caixa") ?? new PermissaoMenu();
            if (!permissao.isVisualizar)
            {
                List<Usuario> lstUsuario = UsuariosDAO.ListarComPermissao("NomeMenu = 'Finalizar Vendas no Frente de Caixa' AND NomeModulo='Especiais' AND isVisualizar = 1").ToList();
                if (Functions.Functions.ExibirPermissaoLogin("Você não possui permissão para finalizar vendas.", lstUsuario) == 0)
                {
                    Auxiliar.ExibirMensagem("Nenhum usuário com a permissão necessária foi selecionado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Exclamacao, 0, true, MessageBoxTamanho.Normal);
                    return;
                }
            }
            if (TabItemFoco.Name == tabComandas.Name) //Comandas
            {
                await FinalizarItensComandaAsync();
            }
            else if (TabItemFoco.Name == tabDeliverys.Name) //Deliverys
            {
                await FinalizarDeliveryAsync();
            }
            else if (TabItemFoco.Name == tabTickets.Name) //Tickets
            {
                // On the tickets tab, finalizing means printing the tickets rather than closing an
                // order.
                ImprimirTickets();
            }
            else if (TabItemFoco.Name == tabVellaVik.Name)
            {
                // The VellaVik tab has its own delivery finalization, which is not awaited, unlike
                // the comanda and delivery paths.
                FinalizarDeliveryVellaVik();
            }
        }

        /// <summary>
        /// Either the transfer button or the out-for-delivery button being visible is enough to
        /// continue, because this one action serves both the comanda and the VellaVik tabs.
        /// </summary>
        private async Task TransferirItensAsync()
        {
            if (btnTransferirItens.Visibility != Visibility.Visible && btnSaiuParaEntregaDelivery.Visibility != Visibility.Visible)
            {
                return;
            }
            // Permission is checked before the tab is inspected, so on a tab with no branch below
            // the user may be asked to authorise and then nothing happens.
            PermissaoMenu permissao = Parametros.PermissoesMenu.FirstOrDefault(p => p.NomeMenu == "Transferir Item no Frente de Caixa") ?? new PermissaoMenu();
            if (!permissao.isVisualizar)
            {
                List<Usuario> lstUsuario = UsuariosDAO.ListarComPermissao("NomeMenu = 'Transferir Item no Frente de Caixa' AND NomeModulo='Especiais' AND isVisualizar = 1").ToList();
                if (Functions.Functions.ExibirPermissaoLogin("Você não possui permissão para transferir itens.", lstUsuario) == 0)
                {
                    Auxiliar.ExibirMensagem("Nenhum usuário com a permissão necessária foi selecionado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Exclamacao, 0, true, MessageBoxTamanho.Normal);
                    return;
                }
            }
            if (TabItemFoco.Name == tabComandas.Name)
            {
                await TransferirItensComandaAsync();
            }
            else if (TabItemFoco.Name == tabVellaVik.Name)
            {
                // On the VellaVik tab, "transfer" marks the delivery as out for delivery instead
                // of moving items.
                await SaiuParaEntregaDeliveryAsync();
            }
        }

        private void ExcluirItens()
        {
            // Hidden delete button makes this a no-op, the same as for finalize and transfer.
            if (btnExcluirItens.Visibility != Visibility.Visible)
            {
                return;
            }
            // Same permission flow, against the "Excluir Item no Frente de Caixa" entry in the
            // Especiais module.
            PermissaoMenu permissao = Parametros.PermissoesMenu.FirstOrDefault(p => p.NomeMenu == "Excluir Item no Frente de Caixa") ?? new PermissaoMenu();
            if (!permissao.isVisualizar)
            {
                List<Usuario> lstUsuario = UsuariosDAO.ListarComPermissao("NomeMenu = 'Excluir Item no Frente de Caixa' AND NomeModulo='Especiais' AND isVisualizar = 1").ToList();
                if (Functions.Functions.ExibirPermissaoLogin("Você não possui permissão para excluir itens.", lstUsuario) == 0)
                {
                    Auxiliar.ExibirMensagem("Nenhum usuário com a permissão necessária foi selecionado.", Title, MessageBoxTipo.OK, MessageBoxImagem.Exclamacao, 0, true, MessageBoxTamanho.Normal);
                    return;
                }
            }
            if (TabItemFoco.Name == tabComandas.Name) //Comandas
            {
                ExcluirItensComanda();
            }
            else if (TabItemFoco.Name == tabDeliverys.Name) //Deliverys
            {
                ExcluirItensDelivery();
            }
            else if (TabItemFoco.Name == tabTickets.Name) //Tickets
            {
                // On the tickets tab, deleting clears the pending tickets.
                LimparTickets();
            }
        }

        /// <summary>
        /// Grouping can only be changed on the comanda and delivery tabs; other tabs ignore the
        /// call.
        /// </summary>
        private void AlterarAgrupamentoItens()
        {
            if (TabItemFoco.Name == tabComandas.Name)
            {
                AlterarAgrupamentoItensComanda();
            }
            else if (TabItemFoco.Name == tabDeliverys.Name)
            {
                AlterarAgrupamentoItensDelivery();
            }
        }

        /// <summary>
        /// Only the comanda and delivery tabs have an item display; other tabs ignore the call.
        /// </summary>
        private void ExibirItens()
        {
            if (TabItemFoco.Name == tabComandas.Name)
            {
                ExibirItensComanda();
            }
            else if (TabItemFoco.Name == tabDeliverys.Name)
            {
                ExibirItensDelivery();
            }
        }

        /// <summary>
        /// Nothing is minimised here: the main window is only activated, and only when it is open,
        /// which brings it in front of this one.
        /// </summary>
        private void MinimizarTela()
        {
            if (IsAbertoWindow<MainWindow>())
            {
                Functions.Functions.ObterWindow<MainWindow>().Activate();
            }
        }

        /// <summary>
        /// Two modes depend on IsSolicitarComandaBalanca. When it is set, the weighed item is added
        /// to the selected comanda, which must have a non-zero CodigoPedido. Otherwise a new
        /// comanda is created, and 0 is passed as the order code.
        /// </summary>
        private async Task RecuperarPesoBalancaAsync()
        {
            if (Parametros.Configuracao.IsSolicitarComandaBalanca && Comanda.CodigoPedido == 0)
            {
                Auxiliar.ExibirMensagem("Selecione uma comanda para recuperar o peso da balança.", Title, MessageBoxTipo.OK, MessageBoxImagem.Exclamacao, 0, true, MessageBoxTamanho.Normal);
                return;
            }
            string mensagem = "Confirma criar uma nova comanda com o peso que será obtido da balança?";
            if (Parametros.Configuracao.IsSolicitarComandaBalanca)
            {
                mensagem = $"Confirma adicionar um item na comanda {Comanda.CodigoPedido} com o peso que será obtido da balança?";
            }
            // The user must confirm before the scale is read; declining leaves everything
            // unchanged.
            if (!Auxiliar.ExibirMensagem(mensagem, Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao, 0, false, MessageBoxTamanho.Normal))
            {
                return;
            }
            // The call receives the scale, the user, the comanda printer and the target order (0
            // when creating a new comanda).
            var retornoPeso = Balancas.InserirPesoBalancaComanda(Parametros.Configuracao.Balanca.CodigoBalanca, Parametros.Usuario.CodigoUsuario, Parametros.Configuracao.ImpressoraComandas.CodigoImpressora, Parametros.Configuracao.IsSolicitarComandaBalanca ? Comanda.CodigoPedido : 0);
            // Item1 carries text and Item2 a number. When Item1 is blank, Item2 becomes the
            // result. For example, Item1 "" and Item2 57 give retorno "57".
            string retorno = retornoPeso.Item1;
            if (string.IsNullOrWhiteSpace(retorno))
            {
                retorno = retornoPeso.Item2.ToString();
            }
            // The result is accepted only when IsInt yields a positive value; anything else,
            // including a zero order number, is shown as an error message and stops here.
            if (Auxiliar.IsInt(retorno) <= 0)
            {
                Auxiliar.ExibirMensagem(retorno, Title, MessageBoxTipo.OK, MessageBoxImagem.Exclamacao, 0, true, MessageBoxTamanho.Normal);
                return;
            }
            // The management view is reloaded before any success message, so the new or updated
            // comanda is already listed when the user reads it.
            await IniciarCarregamentoGerenciamentoAsync();
            if (Parametros.Configuracao.IsSolicitarComandaBalanca)
            {
                // In add-to-comanda mode, the number reported back is shown as the comanda that
                // received the item.
                Auxiliar.ExibirMensagem($"Mercadoria com peso obtido foi inserida na comanda {retorno} com sucesso!", "Obter Peso da Balança", MessageBoxTipo.OK, MessageBoxImagem.Informacao, 0, false, MessageBoxTamanho.Normal, false);
            }
            else
            {
                // In create mode, confirmation appears only if the user opted into temporary
                // messages; it is passed 3 where the other messages here pass 0.
                if (Parametros.Usuario.isExibirMensagemTemporariaComandas)
                {
                    Auxiliar.ExibirMensagem($"Comanda {retorno}", "A comanda foi criada com sucesso!", MessageBoxTipo.OK, MessageBoxImagem.Informacao, 3, true, MessageBoxTamanho.Normal);
                }
            }
        }
    }
}
