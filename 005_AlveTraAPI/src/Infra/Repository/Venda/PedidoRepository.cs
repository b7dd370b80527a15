/*
 * Converts the order totals computed by PedidoServidorDAO into the API's Domain.PedidoInfo. Each
 * calculated field is copied over one to one, and no value is recalculated here.
 */
using Advanced.Repository.Vendas;
using Advanced.Functions;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Repository.Cadastros;

namespace AlveTra.API.Infra.Repository.Venda
{
    public class PedidoRepository : IPedidoRepository
    {
        public Domain.PedidoInfo ObterValoresPedido(int registroPedido, bool isDelivery)
        {
            // ObterValoresPedido adds exactly one PedidoInfo to its list, so index 0 is always
            // that order's summary.
            var retorno = PedidoServidorDAO.ObterValoresPedido(registroPedido, isDelivery).lista[0];

            return new Domain.PedidoInfo
            {
                Codigo = retorno.Codigo,
                Abatimentos = retorno.Abatimentos,
                Acrescimos = retorno.Acrescimos,
                CouvertArtistico = retorno.CouvertArtistico,
                Descontos = retorno.Descontos,
                Taxas = retorno.Taxas,
                ValorItens = retorno.ValorItens,
                ValorPromocional = retorno.ValorPromocional,
                DataHoraPedido = retorno.DataHoraPedido,
                NomeUsuario = retorno.NomeUsuario
            };
        }
    }
}
