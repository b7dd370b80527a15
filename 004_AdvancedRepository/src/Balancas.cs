/*
 * Reads a weight from a serially connected scale through BalancaToledo and either records it as a
 * self-service item on a comanda and prints it, or just checks that the scale's port opens. Both
 * public methods share a static queue of random ticket numbers and a busy flag, guarded by one
 * lock object, so that callers take turns at the scale. Each call loads the scale from
 * BalancasDAO, takes a ticket, and waits until its ticket is the smallest and the flag is clear.
 * It then sets the flag, does its port work, and in finally closes the port and gives up both its
 * ticket and the flag. Failures come back as message strings, not as exceptions.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions;
using Advanced.Functions.Balancas;
using Advanced.Functions.Impressao;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Vendas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Advanced.Repository
{
    public class Balancas
    {
        /// <summary>
        /// Set while a caller holds the scale and cleared in each method's finally block; the wait
        /// loops read it outside the lock.
        /// </summary>
        private static bool IsOcupada { get; set; } = false;
        /// <summary>
        /// Ticket numbers of callers waiting for or holding the scale; the smallest number goes
        /// next, whatever the order of arrival.
        /// </summary>
        private static List<int> FilaBalanca { get; set; } = new List<int>();
        /// <summary>
        /// Every change to IsOcupada and FilaBalanca in both methods happens under this lock.
        /// </summary>
        private static readonly object TravaBalanca = new object();

        /// <summary>
        ///     INSERE O PESO DA BALANÇA EM UMA MERCADORIA SELF-SERVICE
        /// </summary>
        /// <param name="codigoBalanca"></param>
        /// <param name="codigoUsuario"></param>
        /// <param name="codigoImpressora"></param>
        /// <param name="codigoComanda"></param>
        /// <returns>PARAMETRO STRING COM O ERRO. CASO NAO TENHA NENHUMA MENSAGEM DARÁ SUCESSO, CASO CONTRÁRIO INTERROMPERÁ.</returns>
        /// <returns>PARAMETRO INT RETORNARÁ O IDENTIFICADOR DA COMANDA GERADA OU ALTERADA.</returns>
        public static Tuple<string, int> InserirPesoBalancaComanda(int codigoBalanca, int codigoUsuario, int codigoImpressora, int codigoComanda)
        {
            // Default result of an empty message and id 0, returned unchanged when no comanda code
            // can be obtained.
            Tuple<string, int> retorno = new Tuple<string, int>(string.Empty, 0);

            // Tells the finally block whether FechaPorta has to run.
            bool isPortaAberta = false;

            Balanca balanca = BalancasDAO.Recuperar(codigoBalanca);

            // A blank IP falls back to PortaBalanca, so the value later passed to
            // RecuperarPortaToledo may hold either one.
            if (string.IsNullOrWhiteSpace(balanca.IP))
                balanca.IP = balanca.PortaBalanca;

            Random generator = new Random();
            int numero = generator.Next(Parametros.MIN_RANDOM_IMPRESSAO, Parametros.MAX_RANDOM_IMPRESSAO);

            try
            {
                lock (TravaBalanca)
                {
                    // Redraws until the number is unique in the queue, so that the removal in
                    // finally takes out this caller's entry and no other.
                    while (FilaBalanca.Contains(numero))
                        numero = generator.Next(Parametros.MIN_RANDOM_IMPRESSAO, Parametros.MAX_RANDOM_IMPRESSAO);

                    FilaBalanca.Add(numero);
                }

                int sair = 0;
                // Example: with tickets 300 and 120 queued and the flag clear, the caller holding
                // 120 passes, while 300 keeps looping until 120 is removed and the flag cleared.
                while (sair != 1)
                {
                    while (IsOcupada)                                   //LOOP SIMPLES ESPERANDO A THREAD PRINCIPAL LIBERAR O EVENTO.
                    {

                    }

                    lock (TravaBalanca)
                    {
                        // Both conditions are checked again under the lock, since the flag may
                        // change between the spin loop and this point.
                        if (!IsOcupada && FilaBalanca.Min() == numero)
                        {
                            sair = 1;
                            IsOcupada = true;
                        }
                    }
                }

                // Configuration checks run after the turn is taken; returning here still runs
                // finally, which releases the ticket and the flag.
                if (balanca.CodigoBalanca == 0)
                    return new Tuple<string, int>("A balança não foi configurada.", 0);

                if (Parametros.Configuracao.MercadoriaSelfService.CodigoMercadoria == 0)
                    return new Tuple<string, int>("A mercadoria self-service não foi configurada corretamente.", 0);

                // Unit price of the configured self-service item in its default size, taken from
                // the default price table.
                decimal preco = TabelasPrecoDAO.RecuperarMercadoria(Parametros.Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco,
                                                                    Parametros.Configuracao.MercadoriaSelfService.CodigoMercadoria,
                                                                    Parametros.Configuracao.MercadoriaSelfService.TamanhoPadrao.CodigoTamanho).Preco;

                if (preco <= 0)
                    return new Tuple<string, int>("O preço da mercadoria self-service não foi configurado corretamente.", 0);

                if (balanca.ModeloBalanca == Balanca.Modelo.Nenhum)
                    return new Tuple<string, int>("O modelo da balança não foi configurado corretamente.", 0);

                if (balanca.isStopBit)
                    BalancaToledo.DeterminaUmStopBit();

                // Set before AbrePorta so that FechaPorta still runs in finally when opening fails
                // or throws.
                isPortaAberta = true;

                int retornoBalanca = BalancaToledo.AbrePorta(BalancaToledo.RecuperarPortaToledo(balanca.IP),
                                                             BalancaToledo.RecuperarBaudRateToledo(balanca.BaudRateBalanca),
                                                             BalancaToledo.RecuperarBitsToledo((int)balanca.BitsBalanca),
                                                             (int)balanca.ParidadeBalanca);

                // The BalancaToledo calls report success with 1; any other code is put into the
                // message.
                if (retornoBalanca != 1)
                    return new Tuple<string, int>($"Não foi possível configurar a balança. Retorno: {retornoBalanca}.", 0);

                // PegaPeso fills this six-byte buffer with the reading as ASCII text, which is
                // then parsed as grams.
                Byte[] aux = new Byte[6];
                retornoBalanca = BalancaToledo.PegaPeso(0, aux, string.Empty);

                if (retornoBalanca != 1)
                    return new Tuple<string, int>($"O retorno da balança não está correto. Caso o problema persistir, retire o cabo da balança no computador e conecte novamente. Retorno: {retornoBalanca}.", 0);

                decimal pesoEmGrama = Auxiliar.IsDecimal(new ASCIIEncoding().GetString(aux));

                // A zero or negative reading is treated as an unstable weight and nothing is
                // recorded.
                if (pesoEmGrama <= 0)
                    return new Tuple<string, int>($"O peso não está estabilizado, aguarde um momento e tente novamente. Peso retornado: {pesoEmGrama}.", 0);

                // Grams to kilograms with three decimals, e.g. 452 becomes 0.452, which is the
                // item quantity charged at the unit price.
                decimal peso = Math.Round((pesoEmGrama / 1000), 3);

                //INSERE O PEDIDO
                Pedido.Item item = new Pedido.Item()
                {
                    RegistroPedido = codigoComanda,
                    Preco = preco,
                    Quantidade = peso
                };
                item.Usuario.CodigoUsuario = codigoUsuario;
                item.Mercadoria.CodigoMercadoria = Parametros.Configuracao.MercadoriaSelfService.CodigoMercadoria;
                item.Mercadoria.TamanhoPadrao.CodigoTamanho = Parametros.Configuracao.MercadoriaSelfService.TamanhoPadrao.CodigoTamanho;

                // When no comanda with this code exists, one is created, and a code of 0 asks
                // PedidosDAO for a free code; item.RegistroPedido takes the saved code only when
                // Gravar returns true.
                if (PedidosDAO.Recuperar(PedidosDAO.NomeTabelaComandas, codigoComanda).CodigoPedido == 0)
                {
                    Pedido comanda = new Pedido()
                    {
                        //CASO NÃO TENHA ID, PEGA UM LIVRE
                        CodigoPedido = codigoComanda == 0 ? PedidosDAO.RecuperarCodigoComandaLivre() : codigoComanda
                    };
                    comanda.Usuario.CodigoUsuario = codigoUsuario;
                    comanda.DataHoraPedido = DateTime.Now;
                    if (PedidosDAO.Gravar(PedidosDAO.NomeTabelaComandas, comanda, true, false))
                        item.RegistroPedido = comanda.CodigoPedido;
                }

                // Reached with 0 when codigoComanda was 0 and the new comanda was not saved.
                if (item.RegistroPedido == 0)
                    return retorno; //RETORNO VAZIO, POIS NÃO POSSUI CODIGO PEDIDO PARA IMPRESSÃO.

                PedidosDAO.GravarComandaItem(item);

                // The result is set before printing; if ImprimirComanda throws, the catch block
                // replaces it with the message and 0.
                retorno = new Tuple<string, int>(string.Empty, item.RegistroPedido);

                Impressao.ImprimirComanda(item.RegistroPedido, DateTime.Now, codigoImpressora, peso, preco);
            }
            catch (Exception e)
            {
                // Any exception becomes its message with id 0, and the exception is also passed to
                // RecuperarErro.
                retorno = new Tuple<string, int>(e.Message, 0);
                e.RecuperarErro(false);
            }
            finally
            {
                // Runs on every path out of try, including the early validation returns.
                if (isPortaAberta)
                    BalancaToledo.FechaPorta();

                lock (TravaBalanca)
                {
                    // Removing the ticket and clearing the flag lets the caller with the
                    // next-smallest ticket leave its wait loop.
                    FilaBalanca.Remove(numero);

                    IsOcupada = false;
                }
            }

            return retorno;
        }

        /// <summary>
        ///     TESTA A BALANÇA INFORMADA
        /// </summary>
        /// <param name="codigoBalanca"></param>
        /// <returns>RETORNA A MENSAGEM DE ERRO OU VAZIO CASO SUCESSO</returns>
        public static string TestarBalanca(int codigoBalanca)
        {
            // An empty string means the port opened; otherwise it holds the failure message.
            string retorno = string.Empty;

            bool isPortaAberta = false;

            Balanca balanca = BalancasDAO.Recuperar(codigoBalanca);

            if (string.IsNullOrWhiteSpace(balanca.IP))
                balanca.IP = balanca.PortaBalanca;

            Random generator = new Random();
            int numero = generator.Next(Parametros.MIN_RANDOM_IMPRESSAO, Parametros.MAX_RANDOM_IMPRESSAO);

            try
            {
                lock (TravaBalanca)
                {
                    while (FilaBalanca.Contains(numero))
                        numero = generator.Next(Parametros.MIN_RANDOM_IMPRESSAO, Parametros.MAX_RANDOM_IMPRESSAO);

                    FilaBalanca.Add(numero);
                }

                int sair = 0;
                while (sair != 1)
                {
                    while (IsOcupada)                                   //LOOP SIMPLES ESPERANDO A THREAD PRINCIPAL LIBERAR O EVENTO.
                    {

                    }

                    lock (TravaBalanca)
                    {
                        if (!IsOcupada && FilaBalanca.Min() == numero)
                        {
                            sair = 1;
                            IsOcupada = true;
                        }
                    }
                }

                // Same queue, stop-bit and port handling as InserirPesoBalancaComanda, but no
                // weight is read: opening and then closing the port is the whole test.
                if (balanca.isStopBit)
                    BalancaToledo.DeterminaUmStopBit();

                isPortaAberta = true;

                int retornoBalanca = BalancaToledo.AbrePorta(BalancaToledo.RecuperarPortaToledo(balanca.IP),
                                                             BalancaToledo.RecuperarBaudRateToledo(balanca.BaudRateBalanca),
                                                             BalancaToledo.RecuperarBitsToledo((int)balanca.BitsBalanca),
                                                             (int)balanca.ParidadeBalanca);

                // This return also passes through finally, so the port is closed and the turn
                // released.
                if (retornoBalanca != 1)
                    return $"Problema ao iniciar a balança. Retorno: {retornoBalanca}";
            }
            catch (Exception e)
            {
                // An exception's message is returned as the test result after being passed to
                // RecuperarErro.
                retorno = e.Message;
                e.RecuperarErro(false);
            }
            finally
            {
                if (isPortaAberta)
                    BalancaToledo.FechaPorta();

                lock (TravaBalanca)
                {
                    FilaBalanca.Remove(numero);

                    // Clearing the flag under the lock lets a waiting caller from either method
                    // take its turn.
                    IsOcupada = false;
                }
            }

            return retorno;
        }
    }
}
