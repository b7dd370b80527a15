/*
 * Computes the money summary of one order, either a delivery or a table tab, from its stored
 * header, items, promotions and deductions. Items marked as deleted are ignored. Cover-charge
 * items are totalled apart from promotional pricing. A service percentage or the delivery fee is
 * then added on top. The result is a Retorno holding a single PedidoInfo.
 */
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Enums.Vendas;
using static Advanced.Domain.Entities.Parametros;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Vendas;
using AlveTra.API.Domain;
using System.Data;

namespace AlveTra.API.Infra.Repository.Venda
{
    public class PedidoServidorDAO
    {
        public static Retorno<PedidoInfo> ObterValoresPedido(int registroPedido, bool isDelivery)
        {
            var retorno = new Retorno<PedidoInfo>();

            // The same order code is looked up in the Deliverys or Comandas module, depending on
            // isDelivery.
            string mdlPedido = isDelivery ? "Deliverys" : "Comandas";
            var pedidoInfo = PedidosDAO.Recuperar(mdlPedido, registroPedido);
            var itensList = PedidosDAO.ListarItensPorPedido(mdlPedido, registroPedido);

            // Promotion pricing sees only live, non-cover items. Item1 later feeds ValorItens,
            // Item2 feeds Descontos, and Item3 is the base for the service fee and the promotional
            // total.
            var itensValoresPromocao = PromocoesDAO.ObterValoresItens(itensList
                .Where(x => !x.IsExcluido && !Auxiliar.IsItemCouvert(x))
                .ToList());

            var pedidoAbatimentos = AbatimentosDAO.ListaAbatimentos(
                registroPedido,
                isDelivery ? TipoFinalizacao.Delivery : TipoFinalizacao.Comanda).ToList();

            // Surcharges from every live item, cover items included, are rounded half away from
            // zero to cents, so 1.005 becomes 1.01.
            decimal pedidoAcrescimos = Math.Round(itensList.Where(x => !x.IsExcluido).Sum(x => x.Acrescimo), 2, MidpointRounding.AwayFromZero);
            
            // The cover charge is quantity times price for each live cover item, so 2 × 15.00 =
            // 30.00. It is rounded only when stored in the result.
            decimal couvertArtistico = itensList.Where(x => !x.IsExcluido
            && Auxiliar.IsItemCouvert(x)).Sum(c => c.Quantidade * c.Preco);
            
            // Service fee example: with Item3 = 200.00 and TaxaGarcom = 10, the fee is 200.00 ×
            // 0.10 = 20.00.
            decimal taxaGarcom = Math.Round(itensValoresPromocao.Item3 * (Configuracao.TaxaGarcom / 100),
                2, MidpointRounding.AwayFromZero);
            
            // Deliveries add the delivery fee instead of the service fee. Only tabs then add the
            // cover charge, so 200.00 + 20.00 + 30.00 = 250.00.
            decimal valorPromocional = itensValoresPromocao.Item3 + (isDelivery ? pedidoInfo.TaxaEntrega : taxaGarcom);

            if (!isDelivery)
            {
                valorPromocional += couvertArtistico;
            }

            // In this custom format, '/' and ':' are the current culture's separators, so the text
            // depends on the thread culture.
            string dataPedido = pedidoInfo.DataHoraPedido.ToString("dd/MM/yyyy HH:mm:ss");
            string usuario = pedidoInfo.Usuario.NomeUsuario;

            // This runs after valorPromocional is built, so for deliveries Taxas reports the
            // delivery fee without changing the sum above.
            if(isDelivery)
            {
                taxaGarcom = pedidoInfo.TaxaEntrega;
            }

            // ValorItens is Item1 minus the rounded surcharges, which are reported separately in
            // Acrescimos.
            var info = new PedidoInfo()
            {
                Codigo = registroPedido,
                Abatimentos = Math.Round(pedidoAbatimentos.Sum(a => a.ValorAbatido), 2, MidpointRounding.AwayFromZero),
                Acrescimos = pedidoAcrescimos,
                CouvertArtistico = Math.Round(couvertArtistico, 2, MidpointRounding.AwayFromZero),
                Descontos = itensValoresPromocao.Item2,
                Taxas = taxaGarcom,
                ValorItens = (itensValoresPromocao.Item1 - pedidoAcrescimos),
                ValorPromocional = valorPromocional,
                DataHoraPedido = dataPedido,
                NomeUsuario = usuario
            };
            retorno.lista.Add(info);
            return retorno;
        }
    }
}
