/*
 * Reads price tables and their merchandise prices through the injected DbSession. When a promotion
 * from PromocoesDAO qualifies for today, the promotional price replaces the stored one. This check
 * runs per row as the caller enumerates the result.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Repository.Cadastros;
using AlveTra.API.Domain.Financeiro.Pagamento;
using AlveTra.API.Domain.Financeiro.TabelasPreco;
using AlveTra.API.Infra.Data;
using Dapper;
using Microsoft.Extensions.Logging;
using System.Data;

namespace AlveTra.API.Infra.Repository.Financeiro.TabelasPreco
{
    public class TabelaPrecoRepository : ITabelaPrecoRepository
    {
        private readonly ILogger<FormaPagamento> _logger;
        private readonly DbSession _session;

        public TabelaPrecoRepository(DbSession session, ILogger<FormaPagamento> logger)
        {
            _logger = logger;
            _session = session;
        }

        public async Task<IEnumerable<TabelaPreco>> ListarAsync()
        {
            using (_session)
            {
                string query = "SELECT CodigoTabelaPreco, NomeTabelaPreco FROM TabelasPreco WHERE DataHoraExclusao is null";
                return await _session.Connection.QueryAsync<TabelaPreco>(query);
            }
        }

        public async Task<IEnumerable<TabelaPrecoMercadoria>> ListarMercadoriasAsync()
        {
            using (_session)
            {
                // The deletion tests sit in WHERE on left-joined tables. A no-size price row ('')
                // matches Mercadorias and is dropped when the merchandise is deleted, while a
                // sized row matches MercadoriasTamanhos and is dropped when that size is deleted.
                // An unmatched join leaves NULL, which passes the test.
                var query = @"SELECT tpm.RegistroTabelaPreco, tpm.RegistroMercadoria, tpm.RegistroTamanho, tpm.Preco 
            FROM TabelasPreco tp
            INNER JOIN TabelasPrecoMercadorias tpm on tpm.RegistroTabelaPreco = tp.CodigoTabelaPreco
            LEFT JOIN MercadoriasTamanhos mt on tpm.RegistroMercadoria= mt.RegistroMercadoria  and tpm.RegistroTamanho = mt.CodigoTamanho
            LEFT JOIN Mercadorias m on tpm.RegistroMercadoria = m.CodigoMercadoria and tpm.RegistroTamanho = ''
            WHERE tp.DataHoraExclusao is null and mt.DataHoraExclusao is null and m.DataHoraExclusao is null";

                var res = await _session.Connection.QueryAsync<TabelaPrecoMercadoria>(query);
                // Select is lazy, so Recuperar and the price change run only when the caller
                // enumerates the result, and they run again on each enumeration.
                return res.Select(m =>
                {
                    Promocao promocao = PromocoesDAO.Recuperar(m.RegistroMercadoria, m.RegistroTamanho);
                    if (HasPromotion(promocao))
                        m.Preco = promocao.Preco;
                    return m;
                });
            }
        }

        //Verifica se a promoção esta ativa
        private static bool HasPromotion(Promocao promocao)
        {
            // Qualifies only when the promotion exists, is for quantity 1, has a positive price,
            // and one of its days equals today's DayOfWeek (Sunday = 0). For example, Quantidade 2
            // at 9.90 on a listed day returns false. A null promocao makes the lifted comparison
            // false.
            if (promocao?.CodigoPromocao > 0 && promocao.Quantidade == 1 && promocao.Preco > 0)
                return promocao.Dias.Any(x => x.CodigoDiaSemana == (int)DateTime.Today.DayOfWeek);
            else
                return false;
        }

    }

}
