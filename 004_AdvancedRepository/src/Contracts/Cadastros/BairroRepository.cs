/*
 * Abstract contract that exposes only listing neighbourhoods.
 */
using Advanced.Domain.Entities.Cadastros;

namespace Advanced.Repository.Contracts.Cadastros;

public abstract class BairroRepository
{
    public abstract List<Bairro> Listar();
}
