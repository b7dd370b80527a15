/*
 * Returns the first tuple item of Balancas.InserirPesoBalancaComanda, called with the configured
 * scale code, the user and the configured comanda printer code.
 */
using static Advanced.Domain.Entities.Parametros;
using Advanced.Repository;

namespace AlveTra.API.Infra.Repository.Integracoes
{
    public class BalancaRepository : IBalancaRepository
    {
        public string ObterPeso(int registroUsuario)
        {
            var peso = Balancas.InserirPesoBalancaComanda(Configuracao.Balanca.CodigoBalanca, registroUsuario, Configuracao.ImpressoraComandas.CodigoImpressora, 0).Item1;

            return peso;
        }

    }
}
