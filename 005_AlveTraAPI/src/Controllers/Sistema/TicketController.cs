/*
 * Finalizes a sale sent from a mobile client and prints its tickets, in two variants; the second
 * also carries NFC-e options and a customer. Both variants check the serial, then join a
 * process-wide print queue held in Impressao.FilaImpressao. Each spins until it holds the smallest
 * queued number and no print is running, finalizes the order through PedidosDAO, prints, and
 * releases its slot in finally. Every outcome, failure included, is sent as 200 OK with the
 * message in retorno.erro.
 */
using System.Linq;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Constants;
using Advanced.Domain.Entities.Financeiro;
using static Advanced.Domain.Entities.Vendas.Pedido;
using Advanced.Functions;
using Advanced.Functions.Impressao;
using Advanced.Repository.Vendas;
using AlveTra.API.Core.Controllers;
using AlveTra.API.Domain;
using AlveTra.API.Infra.Repository.Venda;
using AlveTra.API.RequestModel;
using Microsoft.AspNetCore.Mvc;

namespace AlveTra.API.Controllers.Sistema
{
    [Route("Alimentare/Service/")]
    public class TicketController : BaseController
    {
        private readonly IPedidoRepository _pedidoRepository;

        public TicketController(IPedidoRepository pedidoRepository)
        {
            _pedidoRepository = pedidoRepository;
        }

        [HttpPost("ImprimirTickets")]
        public async Task<object> ImprimirTickets([FromBody] ImprimirTicketsRequest request)
        {
            var retorno = new Retorno<string>();

            // The serial check runs before a queue number is drawn, so a rejected call never
            // touches the shared queue.
            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return new OkObjectResult(retorno);
            }
            
            // Queue numbers are random in [MIN_RANDOM_IMPRESSAO, MAX_RANDOM_IMPRESSAO), because
            // Random.Next excludes the upper bound.
            var rnd = new Random();
            var numeroFila = rnd.Next(Parametros.MIN_RANDOM_IMPRESSAO, Parametros.MAX_RANDOM_IMPRESSAO);
            try
            {
                // Redraws under the lock until the number is not already queued, so no two waiting
                // calls share a number and the Remove in finally drops only this call's entry.
                lock (Impressao.FilaImpressao)
                {
                    while (Impressao.FilaImpressao.Contains(numeroFila))
                        numeroFila = rnd.Next(Parametros.MIN_RANDOM_IMPRESSAO, Parametros.MAX_RANDOM_IMPRESSAO);

                    Impressao.FilaImpressao.Add(numeroFila);
                }

                // Busy-waits and takes the lock on each pass. Turn order goes by the smallest
                // number, not by arrival: with queue {42, 17}, the call holding 17 prints first
                // even if it arrived later. The continue releases the lock before the next pass,
                // which lets the current printer's finally clear IsImprimindo.
                var isVez = false;
                while (!isVez)
                {
                    lock (Impressao.FilaImpressao)
                    {
                        if (Impressao.IsImprimindo)
                            continue;

                        if (Impressao.FilaImpressao.Min() == numeroFila)
                        {
                            isVez = true;
                            // Claimed while still inside the lock, so no other waiter can see the
                            // printer as free between the check and the claim.
                            Impressao.IsImprimindo = true;
                        }
                    }
                }

                var param = new FinalizacaoPedido()
                {
                    NomeTabela = "Tickets",
                    Texto = $"Tickets de {DateTime.Now}",
                    Itens = request.itens.Deserializar<List<Item>>(),
                    FormasPagamento = request.formasPagamento.Deserializar<List<FormaPagamento>>(),
                    ValorDesconto = request.valorDesconto,
                    ValorTroco = request.valorTroco,
                    RegistroCaixaHistoricoPadrao = request.registroCaixaHistoricoPadrao,
                    IsChamouDoMobile = true
                };
                
                // Records the order before printing. The offline-note setting comes from the
                // global configuration.
                await PedidosDAO.FinalizarPedidoAsync(param, Parametros.Configuracao.IsEnvioNotaOffline, false);
                retorno.erro = Impressao.ImprimirTickets(param.Itens.ToList());
            }
            catch (Exception ex)
            {
                retorno.erro = ex.Message;
                Auxiliar.RecuperarErroServidor(ex);
            }
            finally
            {
                // Runs on success and on any exception once the number is queued. It removes this
                // call's number and clears the busy flag so that the next smallest number can
                // proceed.
                lock (Impressao.FilaImpressao)
                {
                    Impressao.FilaImpressao.Remove(numeroFila);
                    Impressao.IsImprimindo = false;
                }
            }

            return new OkObjectResult(retorno);
        }

        [HttpPost("ImprimirTicketsComNFCe")]
        public async Task<object> ImprimirTicketsComNFCe([FromBody] ImprimirTicketsComNFCeRequest request)
        {
            var retorno = new Retorno<int>();

            if (Serial != request.serial)
            {
                retorno.erro = "Autenticação inválida!";
                return new OkObjectResult(retorno);
            }

            var rnd = new Random();
            var numeroFila = rnd.Next(Parametros.MIN_RANDOM_IMPRESSAO, Parametros.MAX_RANDOM_IMPRESSAO);
            try
            {
                lock (Impressao.FilaImpressao)
                {
                    while (Impressao.FilaImpressao.Contains(numeroFila))
                        numeroFila = rnd.Next(Parametros.MIN_RANDOM_IMPRESSAO, Parametros.MAX_RANDOM_IMPRESSAO);

                    Impressao.FilaImpressao.Add(numeroFila);
                }

                var isVez = false;
                while (!isVez)
                {
                    lock (Impressao.FilaImpressao)
                    {
                        if (Impressao.IsImprimindo)
                            continue;

                        if (Impressao.FilaImpressao.Min() == numeroFila)
                        {
                            isVez = true;
                            Impressao.IsImprimindo = true;
                        }
                    }
                }

                // If Deserializar yields null, empty lists stand in, so the later ToList works on
                // an empty order. The int flags become booleans through Convert.ToBoolean: 0 gives
                // false, and any other value, such as 1 or 2, gives true.
                var param = new FinalizacaoPedido
                {
                    NomeTabela = "Tickets",
                    Texto = $"Tickets de {DateTime.Now}",
                    Itens = request.itens.Deserializar<List<Item>>() ?? new List<Item>(),
                    FormasPagamento = request.formasPagamento.Deserializar<List<FormaPagamento>>() ?? new List<FormaPagamento>(),
                    ValorDesconto = request.valorDesconto,
                    ValorTroco = request.valorTroco,
                    RegistroCaixaHistoricoPadrao = request.registroCaixaHistoricoPadrao,
                    IsEmitirNFCe = Convert.ToBoolean(request.isEmitirNFCe),
                    IsImprimirDanfeNFCe = Convert.ToBoolean(request.isImprimirDanfeNFCe),
                    IsChamouDoMobile = true,
                };

                // Attaches a customer for the NFC-e only when both the name and CpfCnpj are
                // non-blank. A null entity or a blank field leaves EntidadeNFCe unset.
                var entidade = request.entidade.Deserializar<Domain.Pessoa.Entidade>();
                if (!string.IsNullOrWhiteSpace(entidade?.NomeEntidade))
                {
                    if (!string.IsNullOrWhiteSpace(entidade?.CpfCnpj))
                    {
                        param.EntidadeNFCe = new Advanced.Domain.Entities.Cadastros.Entidade()
                        {
                            NomeEntidade = entidade.NomeEntidade,
                            CpfCnpj = entidade.CpfCnpj,
                            CodigoEntidade = entidade.CodigoEntidade,
                        };
                    }
                }

                // Item1 of the tuple returned by finalizing the order goes back to the caller in
                // retorno.lista, alongside any print message.
                var result = await PedidosDAO.FinalizarPedidoAsync(param, Parametros.Configuracao.IsEnvioNotaOffline, false);
                retorno.lista.Add(result.Item1);
                retorno.erro = Impressao.ImprimirTickets(param.Itens.ToList());
            }
            catch (Exception ex)
            {
                retorno.erro = ex.Message;
                Auxiliar.RecuperarErroServidor(ex);
            }
            finally
            {
                lock (Impressao.FilaImpressao)
                {
                    Impressao.FilaImpressao.Remove(numeroFila);
                    Impressao.IsImprimindo = false;
                }
            }

            return new OkObjectResult(retorno);
        }

        /// <summary>
        /// Body model for ImprimirTickets. itens and formasPagamento arrive as serialized text that
        /// the action turns into lists with Deserializar.
        /// </summary>
        public class ImprimirTicketsRequest : BaseRequest
        {
            public string itens { get; set; }
            public string formasPagamento { get; set; }
            public decimal valorDesconto { get; set; }
            public int registroCaixaHistoricoPadrao { get; set; }
            public decimal valorTroco { get; set; }
        }

        /// <summary>
        /// Extends the plain ticket model with a serialized customer and two int flags that are
        /// read as booleans, nonzero meaning true.
        /// </summary>
        public class ImprimirTicketsComNFCeRequest : BaseRequest
        {
            public string itens { get; set; }
            public string formasPagamento { get; set; }
            public string entidade { get; set; }
            public decimal valorDesconto { get; set; }
            public int registroCaixaHistoricoPadrao { get; set; }
            public decimal valorTroco { get; set; }
            public int isEmitirNFCe { get; set; }
            public int isImprimirDanfeNFCe { get; set; }
        }
    }
}
