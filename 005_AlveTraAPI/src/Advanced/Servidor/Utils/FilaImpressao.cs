/*
 * Serialises printing across threads through the shared Impressao.FilaImpressao list and
 * IsImprimindo flag, guarding both with a lock on the list. Each caller draws a random number not
 * already queued, then polls every 10 ms. It proceeds once nothing is printing and its number is
 * the smallest in the list. Turn order therefore follows the drawn numbers, not arrival order.
 */
using Advanced.Domain.Entities;

namespace Advanced.Servidor.Utils
{
    public static class FilaImpressao
    {
        /// <summary>
        /// Entra na fila de impressão (Impressao.FilaImpressao) e aguarda a vez; quem chama remove o número e libera IsImprimindo ao terminar.
        /// </summary>
        public static int DefinirFilaImpressao()
        {
            var rnd = new Random();
            int numeroFila;
            lock (Functions.Impressao.Impressao.FilaImpressao)
            {
                // Redraws until the number is unused, so each waiting caller holds a distinct
                // ticket.
                do numeroFila = rnd.Next(Parametros.MIN_RANDOM_IMPRESSAO, Parametros.MAX_RANDOM_IMPRESSAO);
                while (Functions.Impressao.Impressao.FilaImpressao.Contains(numeroFila));
                Functions.Impressao.Impressao.FilaImpressao.Add(numeroFila);
            }

            while (true)
            {
                lock (Functions.Impressao.Impressao.FilaImpressao)
                {
                    // The check and the setting of IsImprimindo happen under one lock, so only one
                    // caller can win a given turn.
                    if (!Functions.Impressao.Impressao.IsImprimindo && Functions.Impressao.Impressao.FilaImpressao.Min() == numeroFila)
                    {
                        Functions.Impressao.Impressao.IsImprimindo = true;
                        return numeroFila;
                    }
                }
                Thread.Sleep(10);
            }
        }
    }
}
