using Advanced.Domain.Entities.Parametros.Configuracao;
using Advanced.Repository;
using AlveTra.API.Domain.Configuracao;

namespace AlveTra.API.Infra.Repository.Integracoes
{
    public class BalancaRepository : IBalancaRepository
    {
        public string ObterPeso(int registroUsuario)
        {
            var peso = Balancas.InserirPesoBalancaComanda(Balanca.CodigoBalanca, registroUsuario, ImpressoraComandas.CodigoImpressora, 0).Item1;

            return peso;
        }

    }
}
