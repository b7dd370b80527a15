using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Constants;
using Advanced.Domain.Entities.Enums;
using Advanced.Domain.Entities.Enums.Financeiro;
using Advanced.Domain.Entities.Estoque;
using Advanced.Domain.Entities.Financeiro;
using static Advanced.Domain.Entities.Financeiro.Caixa;
using Advanced.Domain.Entities.Impressoes.Itens;
using static Advanced.Domain.Entities.Parametros;
using Advanced.Domain.Entities.Vendas;
using static Advanced.Domain.Entities.Vendas.Pedido;
using Advanced.Functions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using static Advanced.Repository.Connection;

namespace Advanced.Repository.Vendas
{
    public partial class PedidosDAO
    {
        public static List<Item> ListarItensPorPedido(string nomeTabela, int codigoPedido)
        {
            var itens = new List<Item>();
            var comando = string.Empty;

            if (nomeTabela == NomeTabelaComandas)
            {
                comando = $@"SELECT DISTINCT ComandasItens.*, Categorias.isBebida,
                Mercadorias.NomeMercadoria, Mercadorias.isControlarEstoque,Mercadorias.ConsiderarComplementosMerc, Mercadorias.isBloquearEmissaoNFCe, Mercadorias.RegistroCategoria,
                Usuarios.NomeUsuario,
                UsuarioExclusao.NomeUsuario NomeUsuarioExclusao,
                UsuarioTransferencia.NomeUsuario NomeUsuarioTransferencia
                FROM ComandasItens
                    LEFT JOIN Mercadorias ON Mercadorias.CodigoMercadoria = ComandasItens.RegistroMercadoria
                    LEFT JOIN Categorias ON Mercadorias.RegistroCategoria = Categorias.CodigoCategoria
                    LEFT JOIN Usuarios ON Usuarios.CodigoUsuario = ComandasItens.RegistroUsuario
                    LEFT JOIN Usuarios UsuarioExclusao ON UsuarioExclusao.CodigoUsuario = ComandasItens.RegistroUsuarioExclusao
                    LEFT JOIN Usuarios UsuarioTransferencia ON UsuarioTransferencia.CodigoUsuario = ComandasItens.RegistroUsuarioTransferencia
                    LEFT JOIN tabelasprecomercadorias as p ON ComandasItens.RegistroMercadoria = p.RegistroMercadoria
                WHERE ComandasItens.RegistroComanda = {codigoPedido}";
            }
            else if (nomeTabela == NomeTabelaDeliverys)
            {
                comando = $@"SELECT DeliverysItens.*, Categorias.isBebida,
                Mercadorias.NomeMercadoria, Mercadorias.isControlarEstoque, Mercadorias.ConsiderarComplementosMerc, Mercadorias.isBloquearEmissaoNFCe, Mercadorias.RegistroCategoria,
                Usuarios.NomeUsuario,
                UsuarioExclusao.NomeUsuario NomeUsuarioExclusao
                FROM DeliverysItens
                    LEFT JOIN Mercadorias ON Mercadorias.CodigoMercadoria = DeliverysItens.RegistroMercadoria
                    LEFT JOIN Categorias ON Mercadorias.RegistroCategoria = Categorias.CodigoCategoria
                    LEFT JOIN Usuarios ON Usuarios.CodigoUsuario = DeliverysItens.RegistroUsuario
                    LEFT JOIN Usuarios UsuarioExclusao ON UsuarioExclusao.CodigoUsuario = DeliverysItens.RegistroUsuarioExclusao
                WHERE DeliverysItens.RegistroDelivery = {codigoPedido}";
            }
            try
            {
                var dtTemp = (DataTable)ExecutarComando(comando, TipoComando.ExecuteDataTable);

                foreach (DataRow row in dtTemp.Rows)
                {
                    var it = DefinirItem(nomeTabela, row);
                    it.Mercadoria.ConsiderarComplementosMerc = Auxiliar.IsBool(row["ConsiderarComplementosMerc"].ToString());
                    it.IsBebida = Auxiliar.IsBool(row["isBebida"].ToString());
                    it.RegistroPedido = codigoPedido;
                    it.IsExcluido = it.DataHoraExclusao != DateTime.MinValue;

                    if (String.IsNullOrWhiteSpace(it.NomeCliente))
                    {
                        it.NomeCliente = "* CLIENTE NÃO DEFINIDO *";
                    }

                    itens.Add(it);
                }

                foreach (var item in itens)
                {
                    item.Complementos = ListarComplementosPorItem(nomeTabela, item);
                    item.Observacoes = ListarObservacoesPorItem(nomeTabela, item);
                    item.Mercadorias = ListarMercadoriasPorItem(nomeTabela, item);

                    if (item.Mercadorias.Count > 0)
                    {
                        int multi = item.Mercadorias.Count + 1;
                        item.NomeMercadoriaAgrupamento = $"1/{multi} " + item.NomeMercadoriaAgrupamento;
                        foreach (var merc in item.Mercadorias)
                        {
                            Item it = new Item()
                            {
                                CodigoItem = item.CodigoItem,
                                RegistroPedido = item.RegistroPedido,
                            };
                            it.Mercadoria = new Mercadoria() { CodigoMercadoria = merc.CodigoMercadoria };
                            item.NomeMercadoriaAgrupamento += $" 1/{multi} " + merc.NomeMercadoria;

                            if (!string.IsNullOrWhiteSpace(item.Mercadoria.TamanhoPadrao.CodigoTamanho))
                            {
                                item.NomeMercadoriaAgrupamento += " (" + item.Mercadoria.TamanhoPadrao.CodigoTamanho + ")";
                            }
                        }
                    }

                    if (Configuracao.isExibirColunaComplementosObservacoesItensFrenteCaixa)
                    {
                        RecuperarStringComplementosObservacoesPorItem(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return itens;
        }

        private static bool GravarItensComplementos(IEnumerable<Complemento> listaComplementos, int codigoPedido, int codigoItem, bool isDelivery = false)
        {
            bool gravado = false;

            if (!listaComplementos.Any() || codigoItem <= 0 || codigoPedido <= 0)
            {
                return false;
            }

            var nomeTabela = isDelivery ? NomeTabelaDeliverys : NomeTabelaComandas;

            foreach (var complemento in listaComplementos)
            {
                var pkCritica = new Dictionary<string, object>()
                {
                    { "RegistroItem", codigoItem},
                    { "RegistroComplemento", complemento.CodigoComplemento},
                };

                var registro = new Dictionary<string, object>();

                if (nomeTabela == NomeTabelaComandas)
                {
                    pkCritica.Add("RegistroComanda", codigoPedido);
                    registro.Add("RegistroComanda", codigoPedido);
                }
                else if (nomeTabela == NomeTabelaDeliverys)
                {
                    pkCritica.Add("RegistroDelivery", codigoPedido);
                    registro.Add("RegistroDelivery", codigoPedido);
                }
                registro.Add("RegistroItem", codigoItem);
                registro.Add("RegistroComplemento", complemento.CodigoComplemento);
                registro.Add("isCobrado", complemento.isCobrado);
                registro.Add("Quantidade", complemento.Quantidade);
                registro.Add("ValorComplemento", complemento.ValorComplemento);
                gravado = GravarRegistro(nomeTabela + "ItensComplementos", pkCritica, registro, true);
            }

            return gravado;
        }

        private static bool GravarItensObservacoes(IEnumerable<Observacao> listaObservacoes, int codigoPedido, int codigoItem, bool isDelivery = false)
        {
            bool gravado = false;

            if (!listaObservacoes.Any() || codigoItem <= 0 || codigoPedido <= 0)
            {
                return false;
            }

            var nomeTabela = isDelivery ? NomeTabelaDeliverys : NomeTabelaComandas;

            foreach (var observacao in listaObservacoes)
            {
                var pkCritica = new Dictionary<string, object>()
                {
                    { "RegistroItem", codigoItem},
                    { "RegistroObservacao", observacao.CodigoObservacao},
                };

                var registro = new Dictionary<string, object>();

                if (nomeTabela == NomeTabelaComandas)
                {
                    pkCritica.Add("RegistroComanda", codigoPedido);
                    registro.Add("RegistroComanda", codigoPedido);
                }
                else if (nomeTabela == NomeTabelaDeliverys)
                {
                    pkCritica.Add("RegistroDelivery", codigoPedido);
                    registro.Add("RegistroDelivery", codigoPedido);
                }
                registro.Add("RegistroItem", codigoItem);
                registro.Add("RegistroObservacao", observacao.CodigoObservacao);
                gravado = GravarRegistro(nomeTabela + "ItensObservacoes", pkCritica, registro, true);
            }

            return gravado;
        }

        private static bool GravarItensMercadorias(IEnumerable<Mercadoria> listaMercadorias, int codigoPedido, int codigoItem, bool isDelivery = false)
        {
            bool gravado = false;

            if (!listaMercadorias.Any() || codigoItem <= 0 || codigoPedido <= 0)
            {
                return false;
            }

            var nomeTabela = isDelivery ? NomeTabelaDeliverys : NomeTabelaComandas;

            foreach (var mercadoria in listaMercadorias)
            {
                var pkCritica = new Dictionary<string, object>()
                {
                    { "RegistroItem", codigoItem},
                    { "RegistroMercadoria", mercadoria.CodigoMercadoria},
                };

                var registro = new Dictionary<string, object>();

                if (nomeTabela == NomeTabelaComandas)
                {
                    pkCritica.Add("RegistroComanda", codigoPedido);
                    registro.Add("RegistroComanda", codigoPedido);
                }
                else if (nomeTabela == NomeTabelaDeliverys)
                {
                    pkCritica.Add("RegistroDelivery", codigoPedido);
                    registro.Add("RegistroDelivery", codigoPedido);
                }
                registro.Add("RegistroItem", codigoItem);
                registro.Add("RegistroMercadoria", mercadoria.CodigoMercadoria);
                gravado = GravarRegistro(nomeTabela + "ItensMercadorias", pkCritica, registro, true);
            }

            return gravado;
        }

        public static List<Complemento> ListarComplementosPorItem(string nomeTabela, Item item)
        {
            var complementos = new List<Complemento>();
            var comando = string.Empty;

            if (nomeTabela == NomeTabelaComandas)
            {
                comando =
                    $@"SELECT ComandasItensComplementos.RegistroComplemento, Complementos.NomeComplemento, ComandasItensComplementos.ValorComplemento, ComandasItensComplementos.isCobrado,
                    ComandasItensComplementos.Quantidade, Complementos.ValorComplemento ValorComplementoOriginal, Complementos.RegistroTipoComplemento,
                    TiposComplementos.NomeTipoComplemento, TiposComplementos.OrdemExibicao
                    FROM ComandasItensComplementos 
                    LEFT JOIN Complementos ON Complementos.CodigoComplemento = ComandasItensComplementos.RegistroComplemento 
                    LEFT JOIN TiposComplementos ON TiposComplementos.CodigoTipoComplemento = Complementos.RegistroTipoComplemento
                    WHERE ComandasItensComplementos.RegistroComanda = {item.RegistroPedido} AND ComandasItensComplementos.RegistroItem = {item.CodigoItem}";
            }
            else if (nomeTabela == NomeTabelaDeliverys)
            {
                comando =
                    $@"SELECT DeliverysItensComplementos.RegistroComplemento, Complementos.NomeComplemento, DeliverysItensComplementos.ValorComplemento, DeliverysItensComplementos.isCobrado,
                DeliverysItensComplementos.Quantidade, Complementos.ValorComplemento ValorComplementoOriginal, Complementos.RegistroTipoComplemento,
                TiposComplementos.NomeTipoComplemento, TiposComplementos.OrdemExibicao
                FROM DeliverysItensComplementos 
                LEFT JOIN Complementos ON Complementos.CodigoComplemento = DeliverysItensComplementos.RegistroComplemento 
                LEFT JOIN TiposComplementos ON TiposComplementos.CodigoTipoComplemento = Complementos.RegistroTipoComplemento
                WHERE DeliverysItensComplementos.RegistroDelivery = {item.RegistroPedido} AND DeliverysItensComplementos.RegistroItem = {item.CodigoItem}";

            }

            try
            {
                var dtTemp = (DataTable)ExecutarComando(comando, TipoComando.ExecuteDataTable);

                foreach (DataRow row in dtTemp.Rows)
                {
                    var comp = new Complemento()
                    {
                        CodigoComplemento = Auxiliar.IsInt(row["RegistroComplemento"].ToString()),
                        NomeComplemento = row["NomeComplemento"].ToString(),
                        ValorComplemento = Auxiliar.IsDecimal(row["ValorComplemento"].ToString()),
                        isCobrado = Auxiliar.IsBool(row["isCobrado"].ToString()),
                        Quantidade = Auxiliar.IsInt(row["Quantidade"].ToString()),
                        ValorComplementoOriginal = Auxiliar.IsDecimal(row["ValorComplementoOriginal"].ToString()),
                        TipoComplemento = new TipoComplementoMin()
                        {
                            CodigoTipoComplemento = Auxiliar.IsInt(row["RegistroTipoComplemento"].ToString()),
                            NomeTipoComplemento = row["NomeTipoComplemento"].ToString(),
                            OrdemExibicao = Auxiliar.IsInt(row["OrdemExibicao"].ToString()),
                        },
                    };

                    comp.Subtotal = comp.Quantidade * comp.ValorComplemento;

                    complementos.Add(comp);
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return complementos;
        }

        public static List<Observacao> ListarObservacoesPorItem(string nomeTabela, Item item)
        {
            var observacoes = new List<Observacao>();
            var comando = string.Empty;

            if (nomeTabela == NomeTabelaComandas)
            {
                comando =
                    $@"SELECT ComandasItensObservacoes.*, Observacoes.NomeObservacao
                    FROM ComandasItensObservacoes 
                    LEFT JOIN Observacoes ON Observacoes.CodigoObservacao = ComandasItensObservacoes.RegistroObservacao 
                    WHERE ComandasItensObservacoes.RegistroComanda = {item.RegistroPedido} AND ComandasItensObservacoes.RegistroItem = {item.CodigoItem}";
            }
            else if (nomeTabela == NomeTabelaDeliverys)
            {
                comando =
                    $@"SELECT DeliverysItensObservacoes.*, Observacoes.NomeObservacao
                    FROM DeliverysItensObservacoes 
                    LEFT JOIN Observacoes ON Observacoes.CodigoObservacao = DeliverysItensObservacoes.RegistroObservacao 
                    WHERE DeliverysItensObservacoes.RegistroDelivery = {item.RegistroPedido} AND DeliverysItensObservacoes.RegistroItem = {item.CodigoItem}";
            }

            try
            {
                var dtTemp = (DataTable)ExecutarComando(comando, TipoComando.ExecuteDataTable);

                foreach (DataRow row in dtTemp.Rows)
                {
                    observacoes.Add(new Observacao()
                    {
                        CodigoObservacao = Auxiliar.IsInt(row["RegistroObservacao"].ToString()),
                        NomeObservacao = row["NomeObservacao"].ToString(),
                    });
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return observacoes;
        }

        public static List<Mercadoria> ListarMercadoriasPorItem(string nomeTabela, Item item)
        {
            var mercadorias = new List<Mercadoria>();
            var comando = string.Empty;

            if (nomeTabela == NomeTabelaComandas)
            {
                comando =
                    $@"SELECT ComandasItensMercadorias.RegistroMercadoria, Mercadorias.NomeMercadoria, Mercadorias.CodigoPesquisa
            FROM ComandasItensMercadorias 
            INNER JOIN Mercadorias ON Mercadorias.CodigoMercadoria = ComandasItensMercadorias.RegistroMercadoria 
            WHERE ComandasItensMercadorias.RegistroComanda = {item.RegistroPedido} AND ComandasItensMercadorias.RegistroItem = {item.CodigoItem}";
            }
            else if (nomeTabela == NomeTabelaDeliverys)
            {
                comando =
                    $@"SELECT DeliverysItensMercadorias.RegistroMercadoria, Mercadorias.NomeMercadoria, Mercadorias.CodigoPesquisa
            FROM DeliverysItensMercadorias 
            INNER JOIN Mercadorias ON Mercadorias.CodigoMercadoria = DeliverysItensMercadorias.RegistroMercadoria 
            WHERE DeliverysItensMercadorias.RegistroDelivery = {item.RegistroPedido} AND DeliverysItensMercadorias.RegistroItem = {item.CodigoItem}";
            }

            try
            {
                var dtTemp = (DataTable)ExecutarComando(comando, TipoComando.ExecuteDataTable);

                foreach (DataRow row in dtTemp.Rows)
                {
                    mercadorias.Add(new Mercadoria()
                    {
                        CodigoMercadoria = Auxiliar.IsInt(row["RegistroMercadoria"].ToString()),
                        CodigoPesquisa = row["CodigoPesquisa"].ToString(),
                        NomeMercadoria = row["NomeMercadoria"].ToString(),
                    });
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return mercadorias;
        }

        public static bool ConfirmarImpressaoItem(string nomeTabela, Item model, bool isImprimirExclusao)
        {
            Dictionary<string, object> pkCritica =
                                new Dictionary<string, object>()
                {
                    { "CodigoItem", model.CodigoItem }
                };

            Dictionary<string, object> registro = new Dictionary<string, object>();

            if (nomeTabela == NomeTabelaComandas)
            {
                pkCritica.Add("RegistroComanda", model.RegistroPedido);
                registro.Add("RegistroComanda", model.RegistroPedido);
            }
            else if (nomeTabela == NomeTabelaDeliverys)
            {
                pkCritica.Add("RegistroDelivery", model.RegistroPedido);
                registro.Add("RegistroDelivery", model.RegistroPedido);
            }
            registro.Add("CodigoItem", model.CodigoItem);

            if (isImprimirExclusao)
            {
                registro.Add("DataHoraImpressaoExclusao", DateTime.Now);
            }
            else
            {
                registro.Add("DataHoraImpressao", DateTime.Now);
            }

            return GravarRegistro(nomeTabela + "Itens", pkCritica, registro);
        }

        public static bool ConfirmarImpressaoItem(string nomeTabela, ImpressaoItem model, bool isImprimirExclusao)
        {
            Dictionary<string, object> pkCritica =
                                new Dictionary<string, object>()
                {
                    { "CodigoItem", model.CodigoItem }
                };

            Dictionary<string, object> registro = new Dictionary<string, object>();

            if (nomeTabela == NomeTabelaComandas)
            {
                pkCritica.Add("RegistroComanda", model.RegistroPedido);
                registro.Add("RegistroComanda", model.RegistroPedido);
            }
            else if (nomeTabela == NomeTabelaDeliverys)
            {
                pkCritica.Add("RegistroDelivery", model.RegistroPedido);
                registro.Add("RegistroDelivery", model.RegistroPedido);
            }
            registro.Add("CodigoItem", model.CodigoItem);

            if (isImprimirExclusao)
            {
                registro.Add("DataHoraImpressaoExclusao", DateTime.Now);
            }
            else
            {
                registro.Add("DataHoraImpressao", DateTime.Now);
            }

            return GravarRegistro(nomeTabela + "Itens", pkCritica, registro);
        }

        public static bool ExcluirItem(string nomeTabela, Item model, bool isExclusaoReal = false)
        {
            var pkCritica =
                    new Dictionary<string, object>();

            if (nomeTabela == NomeTabelaComandas)
            {
                pkCritica.Add("RegistroComanda", model.RegistroPedido);
            }
            else if (nomeTabela == NomeTabelaDeliverys)
            {
                pkCritica.Add("RegistroDelivery", model.RegistroPedido);
            }
            pkCritica.Add("CodigoItem", model.CodigoItem);

            var retorno = ExcluirRegistro(nomeTabela + "Itens", pkCritica, isExclusaoReal);

            if (isExclusaoReal)
            {
                pkCritica.Clear();
                if (nomeTabela == NomeTabelaComandas)
                {
                    pkCritica.Add("RegistroComanda", model.RegistroPedido);
                }
                else if (nomeTabela == NomeTabelaDeliverys)
                {
                    pkCritica.Add("RegistroDelivery", model.RegistroPedido);
                }
                pkCritica.Add("RegistroItem", model.CodigoItem);

                ExcluirRegistro(nomeTabela + "ItensMercadorias", pkCritica, true);
                ExcluirRegistro(nomeTabela + "ItensComplementos", pkCritica, true);
                ExcluirRegistro(nomeTabela + "ItensObservacoes", pkCritica, true);
                return retorno;
            }

            int idLog = RecuperarAutoIncrement();
            if (idLog > 0)
            {
                Domain.Entities.LogSQL log = LogSQLDAO.Recuperar(idLog);
                log.Observacao = $"Quantidade: {model.Quantidade} | Preço: {model.Preco} | Subtotal: {model.Subtotal} | Atendente que pediu: {model.Usuario.NomeUsuario}";
                LogSQLDAO.Gravar(log);
            }

            return retorno;
        }

#if FINALIZACAO_OUTRO_PROGRAMA
        public static async Task<Tuple<int, string, int>> FinalizarPedidoAsync(FinalizacaoPedido param, bool isEnvioOffline, bool isEncomenda = false)
        {

            var pedido = param.Pedido;

            //Variáveis de dados de impressão
            string nomeTabelaImpressao = String.Empty;
            int codigoPedidoImpressao = 0;
            int codigoCategoriaImpressao = 0;

            //Salva o valor total dos itens para lançar o valor no caixa pela forma de pagto com maior peso
            pedido.ValorPagarBackup = param.ValorPagar;

            #region Segundo o caixa e contas a receber enviar os itens, no caso do sangria não vai ter "Pedido" nem "Itens"
            if (param.RegistrarCaixa.PartialView != PartialGrupoRegistrarCaixa.Sangria)
            {
                //* Enviar itens e sub itens
                foreach (var item in pedido.Itens)
                {
                    item.NomePedido = pedido.NomePedido;
                    item.PedidoId = pedido.CodigoId;
                    item.TipoPedido = param.TipoPedido;
                    item.RegistroUsuario = param.CodigoUsuarioLogado;
                    item.DataHoraFinalizadora = DateTime.Now;

                    if (Configuracao.isRegistroFuncionariosCotasFechadas || pedido.is_CodigoCotaFechada)
                    {
                        /* Entregar o ID de cliente que peguei do funcionário ou da cota fechada para o item. Id que salvei já no pedido, e está em pedido.is_CodigoCliente */
                        item.is_CodigoCliente = pedido.is_CodigoCliente;
                    }


                    //Listar o CodigoItem relacionado deste Item, caso exista
                    int codigoItemRelacionado = item.CodigoItem;

                    item.CodigoItem = AdicionarItemPedido(param.TipoPedido, item);
                    if (item.CodigoItem == 0)
                    {
                        throw new ApplicationException("Não foi possível incluir o item selecionado! Verifique se desmarcando a opção \"Tarefas paralelas\" caso houver, sua opção será efetivada!");
                    }

                    if (param.IsPedidoNotificacoes)
                    {
                        PedidosNotificacoesDAO.AtualizarPedidoNotificacaoTarefa(pedido.CodigoPedido, item.CodigoItem, (EnumPedidoNotificacaoTarefa)param.TipoPedido);
                    }

                    /* Recuperar o novo item do banco para verificar não ser SubItem e as informações do banco para identificar
                     * este item servir de pai para outro e correr o risco de não conseguir gravar por estar isImpresso setado como false */
                    var itemNovo = RecuperarItem((int)param.TipoPedido, pedido.CodigoPedido, item.CodigoItem);

                    #region Complementos
                    if (item.Complementos.Any() && !itemNovo.isSubItem)
                    {
                        if (!GravarItensComplementos(item.Complementos, pedido.CodigoPedido, item.CodigoItem, param.TipoPedido == TipoPedido.DELIVERY))
                        {
                            throw new Exception($"Falha ao gravar complementos do item: {item.CodigoItem}!");
                        }
                    }
                    #endregion

                    #region Observações
                    if (item.Observacoes.Any() && !itemNovo.isSubItem)
                    {
                        if (!GravarItensObservacoes(item.Observacoes, pedido.CodigoPedido, item.CodigoItem, param.TipoPedido == TipoPedido.DELIVERY))
                        {
                            throw new Exception($"Falha ao gravar observações do item: {item.CodigoItem}!");
                        }
                    }
                    #endregion

                    #region Agrupamento
                    if (item.Mercadorias.Any())
                    {
                        string nomeTabela;
                        if (param.TipoPedido == TipoPedido.COMANDA) { nomeTabela = NomeTabelaComandas; }
                        else if (param.TipoPedido == TipoPedido.DELIVERY) { nomeTabela = NomeTabelaDeliverys; }
                        else if (param.TipoPedido == TipoPedido.PDV) { nomeTabela = NomeTabelaPDV; } else { nomeTabela = String.Empty; }

                        if (!GravarItensMercadorias(item.Mercadorias, pedido.CodigoPedido, item.CodigoItem, param.TipoPedido == TipoPedido.DELIVERY))
                        {
                            throw new Exception($"Falha ao gravar mercadorias do item: {item.CodigoItem}!");
                        }

                        foreach (var merc in item.Mercadorias)
                        {
                            var pkCritica = new Dictionary<string, object>()
                            {
                                {  "RegistroMercadoria", merc.CodigoMercadoria }
                            };

                            pkCritica.Add(param.TipoPedido == TipoPedido.DELIVERY ? "RegistroDelivery" : "RegistroComanda", pedido.CodigoPedido);

                            var registro = new Dictionary<string, object>()
                            {
                                { "Qtd_Movimentada", item.Quantidade },
                                { "Tipo_Movimentacao", ((int)EnumDebitoCredito.Debito).ToString() },
                                { "DataHoraMovimentacao", DateTime.Now },
                                { "DataHoraControle", DateTime.Now },
                                { "RegistroOrigem", (int)EnumOrigemMovimentacao.Venda },
                            };
                            if (!GravarRegistro("EstoqueMovimentacao", pkCritica, registro))
                            {
                                throw new ApplicationException($"Falha ao movimentar as quantidades dos ingredientes do item: {item.NomeMercadoria}, unbid: {item.Unbid}!");
                            }

                            if (!await AtualizarQuantidadesSaldoEstoqueAnteriores(merc.CodigoMercadoria))
                            {
                                throw new ApplicationException($"Falha ao atualizar os saldos de estoque dos itens!");
                            }
                        }

                    }
                    #endregion

                    #region Finalizar caso mercadoria já foi movimentada

                    if (itemNovo.isSubItem)
                    {
                        var itPai = RecuperarItem((int)param.TipoPedido, pedido.CodigoPedido, itemNovo.CodigoItemPai);

                        if (itPai.isMercadoriaMovimentada)
                        {
                            var nomeTabela = param.TipoPedido == TipoPedido.DELIVERY ? NomeTabelaDeliverys : NomeTabelaComandas;

                            var pkCritica = new Dictionary<string, object>()
                            {
                                { "RegistroMercadoria", itPai.Mercadoria.CodigoMercadoria },
                                { param.TipoPedido == TipoPedido.DELIVERY ? "RegistroDelivery" : "RegistroComanda", pedido.CodigoPedido },
                            };

                            var registro = new Dictionary<string, object>()
                            {
                                { "Qtd_Movimentada", item.Quantidade },
                                { "Tipo_Movimentacao", ((int)EnumDebitoCredito.Debito).ToString() },
                                { "DataHoraMovimentacao", DateTime.Now },
                                { "DataHoraControle", DateTime.Now },
                                { "RegistroOrigem", (int)EnumOrigemMovimentacao.Venda },
                            };

                            if (!GravarRegistro("EstoqueMovimentacao", pkCritica, registro))
                            {
                                throw new ApplicationException($"Falha ao movimentar as quantidades dos ingredientes do item: {item.NomeMercadoria}, unbid: {item.Unbid}!");
                            }

                            if (!await AtualizarQuantidadesSaldoEstoqueAnteriores(itPai.Mercadoria.CodigoMercadoria))
                            {
                                throw new ApplicationException($"Falha ao atualizar os saldos de estoque dos itens!");
                            }
                        }
                    }
                    else
                    {
                        if (item.isMercadoriaMovimentada)
                        {
                            var pkCritica = new Dictionary<string, object>()
                            {
                                { "RegistroMercadoria", item.Mercadoria.CodigoMercadoria },
                                { param.TipoPedido == TipoPedido.DELIVERY ? "RegistroDelivery" : "RegistroComanda", pedido.CodigoPedido },
                                { "RegistroPessoa", pedido.Entidade.CodigoEntidade },
                            };

                            var registro = new Dictionary<string, object>()
                            {
                                { "Qtd_Movimentada", item.Quantidade },
                                { "Tipo_Movimentacao", ((int)EnumDebitoCredito.Debito).ToString() },
                                { "DataHoraMovimentacao", DateTime.Now },
                                { "DataHoraControle", DateTime.Now },
                                { "RegistroOrigem", (int)EnumOrigemMovimentacao.Venda },
                            };

                            if (!GravarRegistro("EstoqueMovimentacao", pkCritica, registro))
                            {
                                throw new Exception($"Falha ao movimentar as quantidades dos ingredientes do item: {item.NomeMercadoria}, unbid: {item.Unbid}!");
                            }

                            if (!await AtualizarQuantidadesSaldoEstoqueAnteriores(item.Mercadoria.CodigoMercadoria))
                            {
                                throw new ApplicationException($"Falha ao atualizar os saldos de estoque dos itens!");
                            }
                        }

                    }
                    #endregion

                    #region Quantidade falhas DELIVERYS
                    if (param.TipoPedido == TipoPedido.DELIVERY)
                    {
                        var pkCriticaDeliveryItens = new Dictionary<string, object>()
                        {
                            {  "CodigoItem", item.CodigoItem }
                        };

                        pkCriticaDeliveryItens.Add("RegistroDelivery", pedido.CodigoPedido);

                        var resDelivery = GravarRegistro("DeliverysItens", pkCriticaDeliveryItens, null);
                        if (!resDelivery)
                        {
                            throw new ApplicationException("Falha ao alterar a quantidade de falhas ao registro do pedido.");

                        }
                    }
                    #endregion

                }
            }
            #endregion

            #region  Enviar entrega
            if (param.TipoPedido == TipoPedido.DELIVERY || param.TipoPedido == TipoPedido.COMANDA)
            {
                var res = GravarEntrega(param.TipoPedido == TipoPedido.DELIVERY, pedido);
                if (!res)
                {
                    throw new ApplicationException("Falha ao enviar as informações de entrega do pedido.");
                }
            }
            #endregion

            #region Atualizar quantidade de requerimentos se (ZTR, BZGO, I_FOOD, FOOD_OOK, COOKI)
            if ((pedido.Canal == "ZTR" || pedido.Canal == "BZGO" || pedido.Canal == "I_FOOD" || pedido.Canal == "NEEMU" || pedido.Canal == "FOOD-OOK" || pedido.Canal == "COOKI") && Atualizar_POS_Online.isRoot)
            {
                var resEntidade = AtualizarQuantidadeRequeridaDelivery(pedido.Entidade.CodigoEntidade);
                if (!resEntidade)
                {
                    throw new ApplicationException("Não foi possível atualizar a quantidade requerida de entregas do cliente.");
                }
            }
            #endregion

            #region Caso Registrar Caixa for FINALIZAR
            if (param.RegistrarCaixa.PartialView == PartialGrupoRegistrarCaixa.Finalizar)
            {

                #region Gravar (Financeiro) Saida
                Saida saida = new Saida();

                if (isEnvioOffline)
                {
                    saida.CodigoId = param.CodigoId;
                }
                DefinirSaidaFinalizacao(param, saida);

                var resultadoGravarNFC = SaidasDAO.GravarSaida(saida, pedido, out int codigoSaida);
                saida.CodigoSaida = codigoSaida;

                /*Caso houver desconto, finalizar no contas a receber com este total pois essa função abaixo calcula
                 * o total do pedido sem desconto*/
                if (pedido.Desconto > 0)
                {
                    saida.Valor = pedido.Total;
                }

                var gravouSaida = ContasAReceberMovimentacaoDAO.GravarSaida(saida);
                if (!gravouSaida)
                {
                    throw new Exception($"Falha ao gravar a saída: {saida.RegistroPedido}!");
                }

                #endregion

                #region Atualizar ID itens
                atualizarIdItens.Clear();

                foreach (var item in pedido.Itens)
                {
                    item.LancadosCaixa = true;
                    atualizarIdItens.AppendLine("* " + item.CodigoId);
                }
                #endregion

                #region FormaPagamento (Enviar e finalizar)
                foreach (FormaPagamento fp in param.FormasPagamentos)
                {
                    var pkCritica =
                         new Dictionary<string, object>()
                         {
                            { "RegistroPedido", param.Pedido.CodigoPedido },
                            { "Valor", fp.Valor },
                            { "IsPreAutorizacao", fp.IsPreAutorizacao },
                            { "RegistroCondicaoPagamento", fp.RegistroCondicaoPagamento },
                            { "NumeroParcelas", fp.NumeroParcelas},
                            { "CodigoSaida", codigoSaida},
                            { "RegistroVenda", resultadoGravarNFC.Item1 },
                            { "DataHoraPreAutorizacao", fp.DataHoraPreAutorizacao }
                         };

                    var registro = new Dictionary<string, object>();
                    if (fp.TipoPedidoAntigo == TipoPedido.COMANDA)
                    {
                        registro.Add("TipoPedidoAntigo", TipoPedido.COMANDA);
                    }
                    else if (fp.TipoPedidoAntigo == TipoPedido.DELIVERY)
                    {
                        registro.Add("TipoPedidoAntigo", TipoPedido.DELIVERY);
                    }
                    else if (fp.TipoPedidoAntigo == TipoPedido.CONTASARECEBER)
                    {
                        registro.Add("TipoPedidoAntigo", TipoPedido.CONTASARECEBER);
                    }

                    registro.Add("RegistroFormasPagamento", fp.RegistroFormaPagamento);
                    registro.Add("RegistroCondicaoPagamento", fp.RegistroCondicaoPagamento);
                    registro.Add("RegistroBandeiraCartao", fp.RegistroBandeiraCartao);
                    registro.Add("RegistroOperadoraCartao", fp.RegistroOperadoraCartao);
                    registro.Add("RegistroContaPagarLoja", fp.RegistroContaPagarLoja);
                    registro.Add("RegistroContaBancariaEmitente", fp.RegistroContaBancariaEmitente);
                    registro.Add("isPagamentoCredito", fp.TipoCartao == 1);
                    registro.Add("isPagamentoDebito", fp.TipoCartao == 2);
                    registro.Add("isPagamentoVoucher", fp.TipoCartao == 3);
                    registro.Add("RegistroCreditoRotativoRecebimento", fp.RegistroCreditoRotativoRecebimento);
                    registro.Add("RegistroContaReceberConvenio", fp.RegistroContaReceberConvenio);
                    registro.Add("RegistroConvenioRecebimento", fp.RegistroConvenioRecebimento);
                    registro.Add("RegistroContasAReceberParcelasFormasPagto", fp.RegistroContasAReceberParcelasFormasPagto);
                    registro.Add("Origem_Movimentacao", EnumOrigemMovimentacao.Venda);
                    registro.Add("NSU", fp.NSU);                //* Gravado a partir da pré autorização
                    registro.Add("isCancelado", false);
                    registro.Add("IDPagOnline", fp.IDPagOnline);

                    bool gravado = GravarRegistro("RegistrarCaixa", pkCritica, registro, true);

                    if (!gravado)
                    {
                        throw new ApplicationException("Falha ao gravar o registrar caixa do pedido!");
                    }

                    //* Pega o último registro recém gravado e envia para o Caixa e outras funções.
                    var registroCaixa = RecuperarUltimoRegistroCaixa();

                    #region Gravar Movimentação

                    var movimentacao = new Movimentacao();

                    DateTime dataHora = Auxiliar.RecuperarDataHoraAoGravar();

                    movimentacao.RegistroPedido = pedido.CodigoPedido;
                    movimentacao.Origem = (int)EnumOrigemMovimentacao.Venda;
                    movimentacao.Conciliado = 1;
                    movimentacao.RegistrarCaixa = registroCaixa;
                    movimentacao.DataHora = dataHora;
                    movimentacao.Valor = fp.Valor;
                    movimentacao.CodigoSaida = codigoSaida.ToString();
                    movimentacao.CodigoEntrada = registroCaixa.CodigoRegistrarCaixa.ToString();

                    var formaPagamentoMovimentacao = new FormaPagamento()
                    {
                        CodigoFormaPagamento = fp.RegistroFormaPagamento
                    };
                    formaPagamentoMovimentacao.CondicaoPagamento = new CondicaoPagamento()
                    {
                        CodigoCondicaoPagamento = fp.RegistroCondicaoPagamento,
                        NumeroParcelas = fp.NumeroParcelas,
                    };

                    movimentacao.FormaPagamento = formaPagamentoMovimentacao;

                    CalcularTroco(movimentacao, param, fp);

                    RegistroDAO.GravarMovimentacao(movimentacao);

                    #endregion

                    #region Saídas

                    //* Se for pedido, verifica se é para "z'" o caixa ou não.
                    if (param.TipoPedido == TipoPedido.COMANDA || param.TipoPedido == TipoPedido.DELIVERY)
                    {
                        nomeTabelaImpressao = param.TipoPedido == TipoPedido.COMANDA ? NomeTabelaComandas : NomeTabelaDeliverys;

                        if (AtualizarPedidoCaixaRegistro(param.TipoPedido, pedido.CodigoPedido, DateTime.Now, recalcularSaldo: true, isEncomenda: isEncomenda))
                        {
                            codigoPedidoImpressao = pedido.CodigoPedido;
                            codigoCategoriaImpressao = -1;
                        }
                    }

                    if (Configuracao.isHabilitarRegistroVenda)
                    {
                        //* Ajustes para gravar na Sped os consumidores com CPF/CNPJ
                        VendasDAO.AjustarGravacaoConsumidoresSped(resultadoGravarNFC.Item1, pedido);
                    }

                    #endregion

                    #region Alterar forma de pagamento consumo pessoal
                    if (pedido.Itens.Any(x => x.Mercadoria.ConsumoPessoal))
                    {
                        var resultado = AtualizarFormaPagamentoConsumoPessoal(pedido.CodigoPedido);
                        if (!resultado)
                        {
                            throw new ApplicationException("Falha ao alterar a forma de pagamento de consumo pessoal.");
                        }
                    }
                    #endregion

                    #region Ajuste na ordem dos itens da cozinha

                    var pkCriticaAtualizacaoOrdemItensCozinha = new Dictionary<string, object>()
                    {
                        {  "RecuperarParametroConfiguracaoGeral", $"Demonstrar Itens da Cozinha por ordem ({Auxiliar.RetornaAdicionarAspasParametro(0, HabilitarDesabilitar.Desabilitar)})" }
                    };

                    if (!GravarRegistro("ParametrosConfiguracoesGerais", pkCriticaAtualizacaoOrdemItensCozinha))
                    {
                        throw new ApplicationException("Falha ao voltar a configuração de Demonstrar Itens da Cozinha por ordem!");
                    }


                    //* Atualiza impressão se for diferente de C pois se for, não marca no item como se tivesse sendo impresso agora...
                    if (param.TipoPedido != TipoPedido.CONTASARECEBER)
                    {
                        nomeTabelaImpressao = param.FormasPagamentos[0].TipoPedidoAntigo == TipoPedido.COMANDA ? NomeTabelaComandas : NomeTabelaDeliverys;

                        //* Atualiza dados do item baseado no código do registro caixa que foi gerado agora 
                        bool res = AtualizarItemPedido(param.FormasPagamentos[0].TipoPedidoAntigo, pedido.CodigoPedido, DateTime.Now, recalcularSaldo: true);
                        if (!res)
                        {
                            throw new Exception("Falha ao atualizar os dados do registro caixa no item!");
                        }

                        //* Mesa, delivery, pdv ou comanda, as categorias estarão por lá mesmo false/true
                        res = AtualizarCategoriasImpressoras(param.FormasPagamentos[0].TipoPedidoAntigo, pedido.TipoPedido, pedido.CodigoPedido, categoriaWhereImpressao: param.CategoriaImpressao);
                        if (!res)
                        {
                            throw new Exception("Falha ao atualizar as categorias impressas deste pedido!");
                        }

                        if (MesasDAO.VerificarMesaAtiva(pedido.CodigoPedido, EnumMesasRelacionamentos.Comanda))
                        {
                            pedido.MesaAtiva = MesasDAO.RecuperarMesaPorRelacionamentoComanda(pedido.CodigoPedido, EnumMesasRelacionamentos.Comanda);
                        }

                        if (param.TipoPedido == TipoPedido.COMANDA && pedido.MesaAtiva.CodigoMesa > 0)
                        {
                            AtualizarTipoTelaMesasFinalizadaPDV(pedido.MesaAtiva);
                        }
                    }

                    #endregion
                    #region Gravar PDV - GOMETAS

                    if (pedido.Canal == "GOMETA" && Atualizar_POS_Online.isRoot)
                    {
                        var novoTokenGometa = Guid.NewGuid().ToString();

                        var pkCritica2 = new Dictionary<string, object>()
                        {
                            { "RegistroComanda", codigoPedidoImpressao },
                        };

                        var registro2 = new Dictionary<string, object>()
                        {
                            { "token", novoTokenGometa },
                            { "cod_sistema", Auxiliar.CodigoCasaCorrespondente },
                            { "url_acesso", Configuracao.URLAcesso },
                            { "url_cliente", Configuracao.URLAcesso },
                            { "ativo", true },
                            { "id_pdv", pedido.token_central == null ? 0 : pedido.token_central.id_pdv },
                            { "id_pedido", pedido.token_central == null ? 0 : pedido.token_central.id_pedido },
                        };

                        if (!GravarRegistro("webhook_pdv", pkCritica2, registro2))
                        {
                            throw new ApplicationException($"Falha ao gerador o token de rastreio do pedido! {Constants.MensagemPadraoSuporte}");
                        }
                    }

                    #endregion
                }
                #endregion
            }
            #endregion

            #region Caso Registrar Caixa for Vincular Conta
            else if (param.RegistrarCaixa.PartialView == PartialGrupoRegistrarCaixa.VincularPessoa)
            {
                if (param.TipoPedido == TipoPedido.COMANDA)
                {
                    var codigoPessoa = param.RegistroEntidadeConvenioPDV > 0 ? param.RegistroEntidadeConvenioPDV : param.Pedido.Entidade.CodigoEntidade;
                    //* Atualizar comanda a pessoa
                    var valoresWhere = new Dictionary<string, object>() { { "CodigoComanda", pedido.CodigoPedido } };
                    var valoresRecuperar = new Dictionary<string, object>()
                    {
                        { "RegistroPessoa", codigoPessoa },
                        { "NomeCliente", param.Pedido.Entidade.NomeEntidade },
                        { "RegistroUsuarioVinculadoPessoa", param.CodigoUsuarioLogado },
                        { "DataHoraVinculadoPessoa", DateTime.Now },
                    };

                    var res = GravarRegistro("Comandas", valoresWhere, valoresRecuperar);
                    if (!res)
                    {
                        throw new Exception("Falha ao salvar a conta vinculada a pessoa!");
                    }
                }
                else if (param.TipoPedido == TipoPedido.DELIVERY)
                {
                    //* Atualizar delivery a pessoa
                    var valoresWhere = new Dictionary<string, object>() { { "CodigoDelivery", pedido.CodigoPedido } };
                    var valoresRecuperar = new Dictionary<string, object>()
                    {
                        { "RegistroPessoa", param.Pedido.Entidade.CodigoEntidade },
                        { "RegistroUsuarioVinculadoPessoa", param.CodigoUsuarioLogado },
                        { "DataHoraVinculadoPessoa", DateTime.Now },
                    };

                    var res = GravarRegistro("Deliverys", valoresWhere, valoresRecuperar);
                    if (!res)
                    {
                        throw new Exception("Falha ao salvar a conta vinculada a pessoa!");
                    }
                }

            }
            #endregion

            #region Caso Registrar Caixa for Sangria
            else if (param.RegistrarCaixa.PartialView == PartialGrupoRegistrarCaixa.Sangria)
            {
                #region Gravar Movimentação e atualizar Caixa
                Movimentacao movimentacao = new Movimentacao();
                DateTime dataHora = Auxiliar.RecuperarDataHoraAoGravar();

                movimentacao.Valor = param.RegistrarCaixa.Valor;
                movimentacao.Origem = (int)EnumOrigemMovimentacao.Sangria;
                movimentacao.Conciliado = 1;
                movimentacao.DataHora = dataHora;
                movimentacao.RegistrarCaixa = null;
                movimentacao.Descricao = "RETIRADA DE CAIXA - SANGRIA MANUAL!";

                movimentacao.FormaPagamento = new FormaPagamento()
                {
                    CodigoFormaPagamento = param.FormasPagamentos[0].RegistroFormaPagamento
                };
                movimentacao.FormaPagamento.CondicaoPagamento = new CondicaoPagamento()
                {
                    CodigoCondicaoPagamento = param.FormasPagamentos[0].RegistroCondicaoPagamento,
                    NumeroParcelas = param.FormasPagamentos[0].NumeroParcelas
                };

                RegistroDAO.GravarMovimentacao(movimentacao);
                #endregion
            }
            #endregion

            #region Atualizar a data/hora de saída dos itens
            if (!pedido.Itens.Where(x => x.RegistroCategoria == 5).Any())
            {
                AtualizarDataHoraSaidaPedido(pedido.CodigoPedido);
            }
            #endregion

            return Tuple.Create(codigoCategoriaImpressao, nomeTabelaImpressao, codigoPedidoImpressao);
        }
#endif

        public static void ExcluirCouvertArtistico(int comanda)
        {
            var sql = $"DELETE FROM ComandasItens WHERE RegistroComanda = {comanda} AND RegistroMercadoria = {Configuracao.MercadoriaCouvertArtistico.CodigoMercadoria}";
            ExecutarComando(sql, TipoComando.ExecuteNonQuery);
        }

        public static void ExcluirItensCouvertArtistico(List<Item> itensCouvert)
        {

            try
            {
                foreach (var item in itensCouvert)
                {
                    var sql = $"DELETE FROM ComandasItens WHERE CodigoItem = {item.CodigoItem} AND RegistroMercadoria = {Configuracao.MercadoriaCouvertArtistico.CodigoMercadoria}";

                    if (item.Quantidade < item.QuantidadeAnterior)
                    {
                        sql = $"UPDATE ComandasItens SET Quantidade = {(int)(item.QuantidadeAnterior - item.Quantidade)} WHERE CodigoItem = {item.CodigoItem} AND RegistroMercadoria = {Configuracao.MercadoriaCouvertArtistico.CodigoMercadoria}";
                    }

                    ExecutarComando(sql, TipoComando.ExecuteNonQuery);
                }

            }
            catch (Exception erro)
            {
                Auxiliar.RecuperarErro(erro);
            }
        }

#if FINALIZACAO_OUTRO_PROGRAMA
        private static void DefinirSaidaFinalizacao(FinalizacaoPedido param, Saida saida)
        {
            //Definir TipoSaida PDV
            if (param.TipoPedido == TipoPedido.CONTASARECEBER)
            {
                saida.Entidade.CodigoEntidade = param.RegistroEntidadeConvenioPDV;
                saida.Troco = param.ValorTroco;
                saida.TipoSaida = TipoSaida.CONTASARECEBER;
            }
            else //* Definir TipoSaida PEDIDO
            {
                saida.RegistroPedido = param.Pedido.CodigoPedido;
                saida.Troco = param.ValorTroco;

                if (param.Pedido.DataHoraEntrega != null && param.Pedido.DataHoraEntrega != DateTime.MinValue)
                {
                    saida.DataHoraEntrega = (DateTime)param.Pedido.DataHoraEntrega;
                }

                if (param.TipoPedido == TipoPedido.COMANDA)
                {
                    saida.TipoSaida = TipoSaida.COMANDA;
                    saida.ValorTaxaGarcom = param.Pedido.ValorTaxaGarcom;
                    saida.CouvertArtistico = param.Pedido.ValorCouvertArtistico;
                }
                else if (param.TipoPedido == TipoPedido.DELIVERY)
                {
                    saida.isAlimentare = param.Pedido.IsVellaVik;
                    saida.Entidade.CodigoEntidade = param.Pedido.Entidade.CodigoEntidade;
                    saida.isRetiradaEstabelecimento = param.Pedido.isRetiradaEstabelecimento;
                    saida.Entregador = param.Pedido.Entregador;
                    saida.RegistroPedidoZTR = param.Pedido.RegistroPedidoZTR;
                    saida.TipoSaida = TipoSaida.DELIVERY;
                    saida.TaxaEntrega = param.Pedido.TaxaEntrega;
                }
                else
                {
                    saida.TipoSaida = TipoSaida.PDV;
                }
            }
        }

        private static void CalcularTroco(Movimentacao movimentacao, FinalizacaoPedido param, FormaPagamento fp)
        {
            param.ValorTroco = param.ValorTroco < 0 ? 0 : param.ValorTroco;
            if (fp.NomeFormaPagamentoAntigo.Equals("dinheiro", StringComparison.InvariantCultureIgnoreCase) && param.ValorTroco > 0)
            {
                //Aqui lancar movimento negativo no valor do troco na movimentação do caixa
                var valorTrocoDescontar = fp.Valor - param.ValorTroco;
                movimentacao.Valor = valorTrocoDescontar;
            }
        }
#endif
    }
}
