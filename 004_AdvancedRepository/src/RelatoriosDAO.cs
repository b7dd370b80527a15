/*
 * Builds a payment-method total report from caixasmovimentacoes: a single grouped SQL query sums
 * Valor per payment method, limited to TipoMovimentacao 1, RegistroSaida greater than zero and
 * rows with no DataHoraExclusao, with optional date bounds. Each result row becomes a
 * FormaPagamento holding code, name and total, and the list is then sorted in memory from highest
 * total down.
 */
using Advanced.Domain.Entities.Cadastros;
using Advanced.Functions;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Linq;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Financeiro;

namespace Advanced.Repository
{
    public class RelatoriosDAO
    {

        public static IEnumerable<FormaPagamento> GerarRelatorioFormaPagamento(DateTime dataInicial, DateTime dataFinal)
        {
            var lista = new List<FormaPagamento>();
            // DateTime.MinValue means no bound, so the clause is empty and that side of the date
            // range is left open; each bound compares the full DataHoraMovimentacao value.
            string clausulaEntradaData = dataInicial == DateTime.MinValue ? string.Empty : $" AND m.DataHoraMovimentacao >= {Connection.Adt(dataInicial)} ";
            string clausulaSaidaData = dataFinal == DateTime.MinValue ? string.Empty : $" AND m.DataHoraMovimentacao <= {Connection.Adt(dataFinal)} ";

            string SQL = $"SELECT SUM(m.Valor) as Valor, f.NomeFormaPagamento, m.RegistroFormaPagamento FROM caixasmovimentacoes m " +
                $"INNER JOIN formaspagamento as f ON f.CodigoFormaPagamento = m.RegistroFormaPagamento\r\n" +
                $"WHERE  m.TipoMovimentacao = 1 " +
                $"\tAND m.RegistroSaida > 0 " +
                $"\tAND m.DataHoraExclusao IS NULL" +
                $"\t\t{clausulaEntradaData}" +
                $"\t\t{clausulaSaidaData}" +
                $"\r\n  \tGROUP BY f.NomeFormaPagamento, m.RegistroFormaPagamento;";
            try
            {
                var listaJson = Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable) as System.Data.DataTable;
                foreach (System.Data.DataRow linha in listaJson!.Rows)
                {
                    FormaPagamento formaPagamento = new FormaPagamento
                    {
                        CodigoFormaPagamento = Auxiliar.IsInt(linha["RegistroFormaPagamento"].ToString()!),
                        NomeFormaPagamento = linha["NomeFormaPagamento"].ToString()!,
                        Valor = Auxiliar.IsDecimal(linha["Valor"].ToString()!),
                    };
                    lista.Add(formaPagamento);
                }
            }
            catch (Exception erro)
            {
                // On an error the rows already read are kept and still sorted and returned.
                Auxiliar.RecuperarErro(erro, true);
            }

            //Ordena pelo maior valor
            lista = lista.OrderByDescending(x => x.Valor).ToList();

            return lista;
        }
    }
}
