using System.Collections.Generic;
using Advanced.Functions;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Atributos;
using MySqlConnector;


namespace Advanced.Repository
{
    public static partial class Connection
    {
		private static void AtualizarMercadoriasObservacoes()
        {
            string nomeTabela = "MercadoriasObservacoes";

            List<CampoBD> listaCampos = [
                new ("RegistroMercadoria", TipoCampo.Texto, isChave: true),
                new ("RegistroMercadoriaTamanho", TipoCampo.Inteiro, tamanho: "10", isChave: true),
                new ("RegistroObservacao", TipoCampo.Texto, isChave: true)];

            AtualizarTabela(nomeTabela, listaCampos);
        }
		
		private static void AtualizarMercadoriasAdicionais()
        {
            string nomeTabela = "MercadoriasAdicionais";

            List<CampoBD> listaCampos = [
                new ("RegistroMercadoria", TipoCampo.Texto, isChave: true),
                new ("RegistroMercadoriaTamanho", TipoCampo.Inteiro, tamanho: "10", isChave: true),
                new ("RegistroMercadoriaAdicional", TipoCampo.Texto, isChave: true)];

            AtualizarTabela(nomeTabela, listaCampos);
        }
		
		private static void AtualizarComandasItensMercadorias()
        {
            string nomeTabela = "ComandasItensMercadorias";

            List<CampoBD> listaCampos = [
                new ("RegistroComanda", TipoCampo.Texto, isChave: true),
                new ("RegistroItem", TipoCampo.Texto, isChave: true),
                new ("RegistroMercadoria", TipoCampo.Texto, isChave: true)];

            AtualizarTabela(nomeTabela, listaCampos);
        }
		
		private static void AtualizarComandasItensComplementos()
        {
            string nomeTabela = "ComandasItensComplementos";

            List<CampoBD> listaCampos = [
                    new ("RegistroComanda", TipoCampo.Texto, isChave: true),
                    new ("RegistroItem", TipoCampo.Texto, isChave: true),
                    new ("RegistroComplemento", TipoCampo.Texto, isChave: true),
                    new ("isCobrado", TipoCampo.Texto),
                    new ("Quantidade", TipoCampo.Texto, valorPadrao: "1"),
                    new ("ValorComplemento", TipoCampo.Quantidade)
                ];

            AtualizarTabela(nomeTabela, listaCampos);
        }
		
		private static void AtualizarComandasItensObservacoes()
        {
            string nomeTabela = "ComandasItensObservacoes";

            List<CampoBD> listaCampos = [
                    new ("RegistroComanda", TipoCampo.Texto, isChave: true),
                    new ("RegistroItem", TipoCampo.Texto, isChave: true),
                    new ("RegistroObservacao", TipoCampo.Texto, isChave: true)
                ];

            AtualizarTabela(nomeTabela, listaCampos);
        }
		
		private static void AtualizarDeliverysItensMercadorias()
        {
            string nomeTabela = "DeliverysItensMercadorias";

            List<CampoBD> listaCampos = [
                new ("RegistroDelivery", TipoCampo.Texto, isChave: true),
                new ("RegistroItem", TipoCampo.Texto, isChave: true),
                new ("RegistroMercadoria", TipoCampo.Texto, isChave: true)];

            AtualizarTabela(nomeTabela, listaCampos);
        }
		
		private static void AtualizarDeliverysItensComplementos()
        {
            string nomeTabela = "DeliverysItensComplementos";

            List<CampoBD> listaCampos = [
                    new ("RegistroDelivery", TipoCampo.Texto, isChave: true),
                    new ("RegistroItem", TipoCampo.Texto, isChave: true),
                    new ("RegistroComplemento", TipoCampo.Texto, isChave: true),
                    new ("isCobrado", TipoCampo.Texto),
                    new ("Quantidade", TipoCampo.Texto, valorPadrao: "1"),
                    new ("ValorComplemento", TipoCampo.Quantidade)
                ];

            AtualizarTabela(nomeTabela, listaCampos);
        }
		
		private static void AtualizarDeliverysItensObservacoes()
        {
            string nomeTabela = "DeliverysItensObservacoes";

            List<CampoBD> listaCampos = [
                    new ("RegistroDelivery", TipoCampo.Texto, isChave: true),
                    new ("RegistroItem", TipoCampo.Texto, isChave: true),
                    new ("RegistroObservacao", TipoCampo.Texto, isChave: true)
                ];

            AtualizarTabela(nomeTabela, listaCampos);
        }
		
		private static void AtualizarDeliverys()
        {
            #region Verificar ou Criar Tabela

            if (!VerificarExistenciaTabela(Vendas.PedidosDAO.NomeTabelaDeliverys))
            {
                ExecutarComando("CREATE TABLE Deliverys (CodigoDelivery int AUTO_INCREMENT, PRIMARY KEY (CodigoDelivery)) ENGINE = MyISAM", TipoComando.ExecuteNonQuery);
                ListaCamposExistentes.Add(new("codigodelivery", TipoCampo.Texto) { NomeTabela = "deliverys" });
            }
            #endregion

            List<CampoBD> listaCampos = [new ("CodigoDelivery", TipoCampo.Texto, isChave: true, isAutoIncremento: true),
                new ("DataHoraDelivery", TipoCampo.DataHora),
                new ("RegistroUsuario", TipoCampo.Texto),
                new ("RegistroEntidade", TipoCampo.Texto),
                new ("isOnline", TipoCampo.Texto),
                new ("RegistroFormaPagamento", TipoCampo.Texto),
                new ("Bandeira", TipoCampo.Inteiro, tamanho: "2"),
                new ("CnpjCredenciadora", TipoCampo.Inteiro, tamanho: "14"),
                new ("Troco", TipoCampo.Quantidade),
                new ("ValorTroco", TipoCampo.Quantidade),
                new ("DataHoraEntrega", TipoCampo.DataHora, isNulo: true),
                new ("HoraEntrega", TipoCampo.Inteiro, tamanho: "5"),
                new ("RegistroOperadora", TipoCampo.Texto),
                new ("RegistroPedidoZTR", TipoCampo.Texto),
                new ("NomeEndereco", TipoCampo.Inteiro, tamanho: "250"),
                new ("Bairro", TipoCampo.Inteiro, tamanho: "100"),
                new ("Complemento", TipoCampo.Inteiro, tamanho: "1000"),
				new ("CEP", TipoCampo.Inteiro, tamanho: "10"),
				new ("Numero", TipoCampo.Inteiro, tamanho: "10"),
				new ("RegistroCidade", TipoCampo.Texto),
				new ("TaxaEntrega", TipoCampo.Quantidade),
				new ("isRetiradaEstabelecimento", TipoCampo.Texto),
				new ("RegistroEntregador", TipoCampo.Texto),
				new ("CPFCNPJCliente", TipoCampo.Inteiro, tamanho: "14"),
				new ("RegistroNotaFiscal", TipoCampo.Texto)
			];

            AtualizarTabela(Vendas.PedidosDAO.NomeTabelaDeliverys, listaCampos);
        }
		
		private static void AtualizarDeliverysItens()
        {
            string nomeTabela = "DeliverysItens";

            List<CampoBD> listaCampos = [
                    new ("RegistroDelivery", TipoCampo.Texto, isChave: true),
                    new ("CodigoItem", TipoCampo.Texto, isChave: true),
                    new ("RegistroMercadoria", TipoCampo.Texto),
                    new ("RegistroTamanho", TipoCampo.Inteiro, tamanho: "10"),
                    new ("Quantidade", TipoCampo.Quantidade, tamanho: "15,3"),
                    new ("Preco", TipoCampo.Quantidade, tamanho: "15,3"),
                    new ("DataHoraItem", TipoCampo.DataHora),
                    new ("RegistroUsuario", TipoCampo.Texto),
                    new ("Observacao", TipoCampo.Inteiro, tamanho: "250"),
                    new ("NomeCliente", TipoCampo.Inteiro, tamanho: "100"),
                    new ("DataHoraExclusao", TipoCampo.DataHora, isNulo: true),
                    new ("RegistroUsuarioExclusao", TipoCampo.Texto),
					new ("Acrescimo", TipoCampo.Quantidade),
					new ("DataHoraImpressao", TipoCampo.DataHora, isNulo: true),
					new ("DataHoraImpressaoExclusao", TipoCampo.DataHora, isNulo: true)
				];

            AtualizarTabela(nomeTabela, listaCampos);
        }

		private static void AtualizarSaidasItensMercadorias()
        {
            string nomeTabela = "SaidasItensMercadorias";

            List<CampoBD> listaCampos = [
                new ("RegistroSaida", TipoCampo.Texto, isChave: true),
                new ("RegistroItem", TipoCampo.Texto, isChave: true),
                new ("RegistroMercadoria", TipoCampo.Texto, isChave: true),
                new ("Observacao", TipoCampo.Inteiro, tamanho: "250")];

            AtualizarTabela(nomeTabela, listaCampos);
        }

		private static void AtualizarSaidasItensComplementos()
        {
            string nomeTabela = "SaidasItensComplementos";

            List<CampoBD> listaCampos = [
                    new ("RegistroSaida", TipoCampo.Texto, isChave: true),
                    new ("RegistroItem", TipoCampo.Texto, isChave: true),
                    new ("RegistroMercadoria", TipoCampo.Texto, isChave: true),
                    new ("RegistroComplemento", TipoCampo.Texto, isChave: true),
                    new ("isCobrado", TipoCampo.Texto),
                    new ("Quantidade", TipoCampo.Texto, valorPadrao: "1"),
                    new ("ValorComplemento", TipoCampo.Quantidade)
                ];

            AtualizarTabela(nomeTabela, listaCampos);
        }

		private static void AtualizarSaidasItensObservacoes()
        {
            string nomeTabela = "SaidasItensObservacoes";

            List<CampoBD> listaCampos = [
                    new ("RegistroSaida", TipoCampo.Texto, isChave: true),
                    new ("RegistroItem", TipoCampo.Texto, isChave: true),
                    new ("RegistroMercadoria", TipoCampo.Texto, isChave: true),
                    new ("RegistroObservacao", TipoCampo.Texto, isChave: true)
                ];

            AtualizarTabela(nomeTabela, listaCampos);
        }

		private static void AtualizarRegistrosSincronizacao()
        {
            string nomeTabela = "RegistrosSincronizacao";

            List<CampoBD> listaCampos = [
                    new ("RegistroUsuario", TipoCampo.Texto, isChave: true),
                    new ("NomeTabela", TipoCampo.Inteiro, tamanho: "50", isChave: true),
                    new ("Registros", TipoCampo.TextoLongo)
                ];

            AtualizarTabela(nomeTabela, listaCampos);
        }

		private static void AtualizarPromocoesDias()
        {
            string nomeTabela = "PromocoesDias";

            List<CampoBD> listaCampos = [
                    new ("RegistroPromocao", TipoCampo.Texto, isChave: true),
                    new ("DiaSemana", TipoCampo.Texto, isChave: true),
                    new ("HoraInicioPeriodo1", TipoCampo.Inteiro, tamanho: "5"),
                    new ("HoraFimPeriodo1", TipoCampo.Inteiro, tamanho: "5"),
                    new ("HoraInicioPeriodo2", TipoCampo.Inteiro, tamanho: "5"),
                    new ("HoraFimPeriodo2", TipoCampo.Inteiro, tamanho: "5")
                ];

            AtualizarTabela(nomeTabela, listaCampos);
        }

		private static void AtualizarFormasPagamentoOperadoras()
        {
            string nomeTabela = "FormasPagamentoOperadoras";

            List<CampoBD> listaCampos = [
                    new ("RegistroFormaPagamento", TipoCampo.Texto, isChave: true),
                    new ("RegistroOperadora", TipoCampo.Texto, isChave: true)
                ];

            AtualizarTabela(nomeTabela, listaCampos);
        }
    }
}
