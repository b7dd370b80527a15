/*
 * Pings a server four times and grades the connection as a pair of code and message: 0 on any
 * failure, 1 when the average round trip is over 100 ms, 2 otherwise. Parametros.IsDebug selects
 * which host is pinged.
 */
using System;
using System.Collections.Generic;
using Advanced.Domain.Entities;
using System.Net.NetworkInformation;

namespace Advanced.Repository
{
    public static class ConexaoRede
    {
        public static KeyValuePair<int, string> TestarConexao()
        {
            KeyValuePair<int, string> retorno;
            retorno = new KeyValuePair<int, string>();


            string hostOrIp = "www.servidor.example";
            if (Parametros.IsDebug)
            {
                hostOrIp = "homologacao.servidor.example";
            }

            int numberOfPings = 4;
            Ping ping = new Ping();
            PingOptions options = new PingOptions();
            long totalTime = 0;
            try
            {
                for (int i = 0; i < numberOfPings; i++)
                {
                    // Each ping waits up to 1000 ms and sends a 32-byte zeroed buffer; the first
                    // unsuccessful reply returns code 0 at once, so one lost packet fails the
                    // whole test.
                    PingReply reply = ping.Send(hostOrIp, 1000, new byte[32], options);
                    if (reply.Status == IPStatus.Success)
                    {
                        totalTime += reply.RoundtripTime;
                    }
                    else
                    {
                        retorno = new KeyValuePair<int, string>(0, $"Falha no Ping de {hostOrIp}. Status: {reply.Status}");
                        return retorno;
                    }
                }

                // Reached only when all four pings succeeded; integer division truncates, e.g.
                // 95+110+100+104=409 gives 102, which is graded slow.
                long averageTime = totalTime / numberOfPings;

                int limiteInternetLenta = 100;
                if (averageTime > limiteInternetLenta)
                {
                    retorno = new KeyValuePair<int, string>(1, $"Internet está lenta. Média de RTT: {averageTime} ms");
                }
                else
                {
                    retorno = new KeyValuePair<int, string>(2, $"Internet está ok. Média de RTT: {averageTime} ms");
                }
            }
            catch (Exception)
            {
                // Exceptions thrown by Ping.Send also yield code 0, but without a status in the
                // message.
                retorno = new KeyValuePair<int, string>(0, $"Falha no Ping de {hostOrIp}.");
            }
            return retorno;
        }
    }
}
