/*
 * Reads active promotions and their day and merchandise rows from the database with Dapper, where
 * a promotion counts as active while its DataHoraExclusao is null. Each method runs one query on
 * the injected session's connection inside a using block that disposes the session when the query
 * ends.
 */
using AlveTra.API.Domain.Venda.Promocoes;
using AlveTra.API.Infra.Data;
using Dapper;
using Microsoft.Extensions.Logging;

namespace AlveTra.API.Infra.Repository.Venda.Promocoes;

public class PromocaoRepository : IPromocaoRepository
{
    private readonly ILogger<AlveTra.API.Domain.Venda.Comandas.Comanda> _logger;
    private readonly DbSession _session;

    public PromocaoRepository(DbSession session, ILogger<AlveTra.API.Domain.Venda.Comandas.Comanda> logger)
    {
        _logger = logger;
        _session = session;
    }

    public async Task<IEnumerable<Promocao>> ListarAsync()
    {
        using (_session) 
        { 
            // Falls back to an empty sequence if the query result is null.
            return await _session.Connection.QueryAsync<Promocao>(
                $@"SELECT * FROM Promocoes WHERE DataHoraExclusao IS NULL") ?? []; 
        }
    }

    public async Task<IEnumerable<PromocaoDia>> ListarDiasAsync()
    {
        using (_session) 
        { 

            // Keeps only day rows whose RegistroPromocao matches the CodigoPromocao of a promotion
            // not marked deleted.
            return await _session.Connection.QueryAsync<PromocaoDia>(
            $@"SELECT * FROM PromocoesDias 
                                            WHERE RegistroPromocao IN 
                                                (SELECT CodigoPromocao FROM Promocoes WHERE DataHoraExclusao IS NULL)");
        }
    }

    public async Task<IEnumerable<PromocaoMercadoria>> ListarMercadoriasAsync()
    {
        using (_session) 
        { 


            // Applies the same active-promotion filter as ListarDiasAsync to merchandise rows.
            return await _session.Connection.QueryAsync<PromocaoMercadoria>(
            $@"SELECT * FROM PromocoesMercadorias 
                                WHERE RegistroPromocao IN 
                                    (SELECT CodigoPromocao FROM Promocoes WHERE DataHoraExclusao IS NULL)");
        }
    }
}
