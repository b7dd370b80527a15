/*
 * Each private method builds the expected column list of one MySQL table as CampoBD values and
 * passes it, with the table name, to AtualizarTabela from elsewhere in the partial Connection
 * class. A CampoBD carries the column name, a TipoCampo, and optional size, default value,
 * primary-key, nullable and auto-increment settings. Most tables here are link tables whose
 * composite primary key joins a parent record, an item and a child record. Deliverys is the one
 * table that is first created by a direct CREATE TABLE when VerificarExistenciaTabela reports it
 * absent.
 */
using System.Collections.Generic;
using Advanced.Functions;
using Advanced.Domain.Entities;
using static Advanced.Domain.Entities.Atributos;
using MySqlConnector;


namespace Advanced.Repository
{
    public static partial class Connection
    {
		/// <summary>
		/// Links observations to goods per size; a row is unique per goods, size text and
		/// observation, and the size part of the key is a string with tamanhoCampo 10, not an int.
		/// </summary>
		private static void AtualizarMercadoriasObservacoes()
        {
            string nomeTabela = "MercadoriasObservacoes";

            // All three columns form one composite key, so the same observation can be linked once
            // to each goods and size pair.
            List<CampoBD> listaCampos = [
                new ("RegistroMercadoria", TipoCampo.Int, isPrimaryKey: true),
                new ("RegistroMercadoriaTamanho", TipoCampo.String, tamanhoCampo: "10", isPrimaryKey: true),
                new ("RegistroObservacao", TipoCampo.Int, isPrimaryKey: true)];

            AtualizarTabela(nomeTabela, listaCampos);
        }
		
		/// <summary>
		/// Same key shape as the observation link table, but the third key column points to another
		/// goods record used as an add-on.
		/// </summary>
		private static void AtualizarMercadoriasAdicionais()
        {
            string nomeTabela = "MercadoriasAdicionais";

            List<CampoBD> listaCampos = [
                new ("RegistroMercadoria", TipoCampo.Int, isPrimaryKey: true),
                new ("RegistroMercadoriaTamanho", TipoCampo.String, tamanhoCampo: "10", isPrimaryKey: true),
                new ("RegistroMercadoriaAdicional", TipoCampo.Int, isPrimaryKey: true)];

            AtualizarTabela(nomeTabela, listaCampos);
        }
		
		/// <summary>
		/// Links goods to an item of a comanda; the key spans comanda, item and goods, so one item
		/// can list several goods.
		/// </summary>
		private static void AtualizarComandasItensMercadorias()
        {
            string nomeTabela = "ComandasItensMercadorias";

            List<CampoBD> listaCampos = [
                new ("RegistroComanda", TipoCampo.Int, isPrimaryKey: true),
                new ("RegistroItem", TipoCampo.Int, isPrimaryKey: true),
                new ("RegistroMercadoria", TipoCampo.Int, isPrimaryKey: true)];

            AtualizarTabela(nomeTabela, listaCampos);
        }
		
		/// <summary>
		/// Besides the three key columns, each complement row carries isCobrado as an Int,
		/// Quantidade with default "1" given as a string, and ValorComplemento as a Decimal with no
		/// size set.
		/// </summary>
		private static void AtualizarComandasItensComplementos()
        {
            string nomeTabela = "ComandasItensComplementos";

            List<CampoBD> listaCampos = [
                    new ("RegistroComanda", TipoCampo.Int, isPrimaryKey: true),
                    new ("RegistroItem", TipoCampo.Int, isPrimaryKey: true),
                    new ("RegistroComplemento", TipoCampo.Int, isPrimaryKey: true),
                    new ("isCobrado", TipoCampo.Int),
                    new ("Quantidade", TipoCampo.Int, valorPadrao: "1"),
                    new ("ValorComplemento", TipoCampo.Decimal)
                ];

            AtualizarTabela(nomeTabela, listaCampos);
        }
		
		/// <summary>
		/// Observation link per comanda item; only the three key columns, no payload.
		/// </summary>
		private static void AtualizarComandasItensObservacoes()
        {
            string nomeTabela = "ComandasItensObservacoes";

            List<CampoBD> listaCampos = [
                    new ("RegistroComanda", TipoCampo.Int, isPrimaryKey: true),
                    new ("RegistroItem", TipoCampo.Int, isPrimaryKey: true),
                    new ("RegistroObservacao", TipoCampo.Int, isPrimaryKey: true)
                ];

            AtualizarTabela(nomeTabela, listaCampos);
        }
		
		/// <summary>
		/// Delivery counterpart of the comanda goods link table, with RegistroDelivery as the
		/// parent key.
		/// </summary>
		private static void AtualizarDeliverysItensMercadorias()
        {
            string nomeTabela = "DeliverysItensMercadorias";

            List<CampoBD> listaCampos = [
                new ("RegistroDelivery", TipoCampo.Int, isPrimaryKey: true),
                new ("RegistroItem", TipoCampo.Int, isPrimaryKey: true),
                new ("RegistroMercadoria", TipoCampo.Int, isPrimaryKey: true)];

            AtualizarTabela(nomeTabela, listaCampos);
        }
		
		/// <summary>
		/// Same columns as the comanda complements table, keyed by delivery instead of comanda.
		/// </summary>
		private static void AtualizarDeliverysItensComplementos()
        {
            string nomeTabela = "DeliverysItensComplementos";

            List<CampoBD> listaCampos = [
                    new ("RegistroDelivery", TipoCampo.Int, isPrimaryKey: true),
                    new ("RegistroItem", TipoCampo.Int, isPrimaryKey: true),
                    new ("RegistroComplemento", TipoCampo.Int, isPrimaryKey: true),
                    new ("isCobrado", TipoCampo.Int),
                    new ("Quantidade", TipoCampo.Int, valorPadrao: "1"),
                    new ("ValorComplemento", TipoCampo.Decimal)
                ];

            AtualizarTabela(nomeTabela, listaCampos);
        }
		
		/// <summary>
		/// Delivery counterpart of the comanda item observations table.
		/// </summary>
		private static void AtualizarDeliverysItensObservacoes()
        {
            string nomeTabela = "DeliverysItensObservacoes";

            List<CampoBD> listaCampos = [
                    new ("RegistroDelivery", TipoCampo.Int, isPrimaryKey: true),
                    new ("RegistroItem", TipoCampo.Int, isPrimaryKey: true),
                    new ("RegistroObservacao", TipoCampo.Int, isPrimaryKey: true)
                ];

            AtualizarTabela(nomeTabela, listaCampos);
        }
		
		/// <summary>
		/// Unlike the other methods, the table name comes from
		/// Vendas.PedidosDAO.NomeTabelaDeliverys, and the table is created before its column list
		/// is applied.
		/// </summary>
		private static void AtualizarDeliverys()
        {
            #region Verificar ou Criar Tabela

            // The CREATE statement below hard-codes the name Deliverys, so it and this check refer
            // to the same table only while that constant holds that name.
            if (!VerificarExistenciaTabela(Vendas.PedidosDAO.NomeTabelaDeliverys))
            {
                // The table starts with just the key column, because MySQL requires an
                // AUTO_INCREMENT column to be defined as a key; MyISAM is set as the engine.
                ExecutarComando("CREATE TABLE Deliverys (CodigoDelivery int AUTO_INCREMENT, PRIMARY KEY (CodigoDelivery)) ENGINE = MyISAM", TipoComando.ExecuteNonQuery);
                // Records the new key column in ListaCamposExistentes, in lower case and tagged
                // with table name deliverys, so that list includes the column of the table just
                // created.
                ListaCamposExistentes.Add(new("codigodelivery", TipoCampo.Int) { NomeTabela = "deliverys" });
            }
            #endregion

            // CodigoDelivery is repeated with isPrimaryKey and isAutoIncrement to match the column
            // created above; DataHoraEntrega is the only nullable column in this list.
            List<CampoBD> listaCampos = [new ("CodigoDelivery", TipoCampo.Int, isPrimaryKey: true, isAutoIncrement: true),
                new ("DataHoraDelivery", TipoCampo.DateTime),
                new ("RegistroUsuario", TipoCampo.Int),
                new ("RegistroEntidade", TipoCampo.Int),
                new ("isOnline", TipoCampo.Int),
                new ("RegistroFormaPagamento", TipoCampo.Int),
                new ("Bandeira", TipoCampo.String, tamanhoCampo: "2"),
                new ("CnpjCredenciadora", TipoCampo.String, tamanhoCampo: "14"),
                new ("Troco", TipoCampo.Decimal),
                new ("ValorTroco", TipoCampo.Decimal),
                new ("DataHoraEntrega", TipoCampo.DateTime, isNulo: true),
                new ("HoraEntrega", TipoCampo.String, tamanhoCampo: "5"),
                new ("RegistroOperadora", TipoCampo.Int),
                new ("RegistroPedidoZTR", TipoCampo.Int),
                new ("NomeEndereco", TipoCampo.String, tamanhoCampo: "250"),
                new ("Bairro", TipoCampo.String, tamanhoCampo: "100"),
                new ("Complemento", TipoCampo.String, tamanhoCampo: "1000"),
				new ("CEP", TipoCampo.String, tamanhoCampo: "10"),
				new ("Numero", TipoCampo.String, tamanhoCampo: "10"),
				new ("RegistroCidade", TipoCampo.Int),
				new ("TaxaEntrega", TipoCampo.Decimal),
				new ("isRetiradaEstabelecimento", TipoCampo.Int),
				new ("RegistroEntregador", TipoCampo.Int),
				new ("CPFCNPJCliente", TipoCampo.String, tamanhoCampo: "14"),
				new ("RegistroNotaFiscal", TipoCampo.Int),
				new ("StatusOnline", TipoCampo.Int)
			];

            // Uses the same constant as the existence check, so both steps act on one table.
            AtualizarTabela(Vendas.PedidosDAO.NomeTabelaDeliverys, listaCampos);
        }
		
		/// <summary>
		/// Items are keyed by delivery and CodigoItem; goods and size are plain columns here, so
		/// one item holds one goods record.
		/// </summary>
		private static void AtualizarDeliverysItens()
        {
            string nomeTabela = "DeliverysItens";

            // Quantidade and Preco pass "15,3" as size, a decimal of 15 digits with 3 after the
            // point, so the largest value is 999999999999.999; the three DateTime columns are
            // nullable.
            List<CampoBD> listaCampos = [
                    new ("RegistroDelivery", TipoCampo.Int, isPrimaryKey: true),
                    new ("CodigoItem", TipoCampo.Int, isPrimaryKey: true),
                    new ("RegistroMercadoria", TipoCampo.Int),
                    new ("RegistroTamanho", TipoCampo.String, tamanhoCampo: "10"),
                    new ("Quantidade", TipoCampo.Decimal, tamanhoCampo: "15,3"),
                    new ("Preco", TipoCampo.Decimal, tamanhoCampo: "15,3"),
                    new ("DataHoraItem", TipoCampo.DateTime),
                    new ("RegistroUsuario", TipoCampo.Int),
                    new ("Observacao", TipoCampo.String, tamanhoCampo: "250"),
                    new ("NomeCliente", TipoCampo.String, tamanhoCampo: "100"),
                    new ("DataHoraExclusao", TipoCampo.DateTime, isNulo: true),
                    new ("RegistroUsuarioExclusao", TipoCampo.Int),
					new ("Acrescimo", TipoCampo.Decimal),
					new ("DataHoraImpressao", TipoCampo.DateTime, isNulo: true),
					new ("DataHoraImpressaoExclusao", TipoCampo.DateTime, isNulo: true)
				];

            AtualizarTabela(nomeTabela, listaCampos);
        }

		/// <summary>
		/// The Saidas link tables add RegistroMercadoria to the key, unlike the comanda and
		/// delivery ones, and this one also keeps a 250-character Observacao outside the key.
		/// </summary>
		private static void AtualizarSaidasItensMercadorias()
        {
            string nomeTabela = "SaidasItensMercadorias";

            List<CampoBD> listaCampos = [
                new ("RegistroSaida", TipoCampo.Int, isPrimaryKey: true),
                new ("RegistroItem", TipoCampo.Int, isPrimaryKey: true),
                new ("RegistroMercadoria", TipoCampo.Int, isPrimaryKey: true),
                new ("Observacao", TipoCampo.String, tamanhoCampo: "250")];

            AtualizarTabela(nomeTabela, listaCampos);
        }

		/// <summary>
		/// Four-column key: saida, item, goods and complement; the non-key columns match the other
		/// complement tables, including the default Quantidade of 1.
		/// </summary>
		private static void AtualizarSaidasItensComplementos()
        {
            string nomeTabela = "SaidasItensComplementos";

            List<CampoBD> listaCampos = [
                    new ("RegistroSaida", TipoCampo.Int, isPrimaryKey: true),
                    new ("RegistroItem", TipoCampo.Int, isPrimaryKey: true),
                    new ("RegistroMercadoria", TipoCampo.Int, isPrimaryKey: true),
                    new ("RegistroComplemento", TipoCampo.Int, isPrimaryKey: true),
                    new ("isCobrado", TipoCampo.Int),
                    new ("Quantidade", TipoCampo.Int, valorPadrao: "1"),
                    new ("ValorComplemento", TipoCampo.Decimal)
                ];

            AtualizarTabela(nomeTabela, listaCampos);
        }

		/// <summary>
		/// Observation link for saida items, keyed by saida, item, goods and observation.
		/// </summary>
		private static void AtualizarSaidasItensObservacoes()
        {
            string nomeTabela = "SaidasItensObservacoes";

            List<CampoBD> listaCampos = [
                    new ("RegistroSaida", TipoCampo.Int, isPrimaryKey: true),
                    new ("RegistroItem", TipoCampo.Int, isPrimaryKey: true),
                    new ("RegistroMercadoria", TipoCampo.Int, isPrimaryKey: true),
                    new ("RegistroObservacao", TipoCampo.Int, isPrimaryKey: true)
                ];

            AtualizarTabela(nomeTabela, listaCampos);
        }

		/// <summary>
		/// One row per user and table name, where the name may be up to 50 characters; Registros is
		/// LongText, so its content has no fixed size here.
		/// </summary>
		private static void AtualizarRegistrosSincronizacao()
        {
            string nomeTabela = "RegistrosSincronizacao";

            // Both key columns are needed together; the same table name can have a separate row
            // for each user.
            List<CampoBD> listaCampos = [
                    new ("RegistroUsuario", TipoCampo.Int, isPrimaryKey: true),
                    new ("NomeTabela", TipoCampo.String, tamanhoCampo: "50", isPrimaryKey: true),
                    new ("Registros", TipoCampo.LongText)
                ];

            AtualizarTabela(nomeTabela, listaCampos);
        }

		/// <summary>
		/// One row per promotion and DiaSemana, each with two time periods whose start and end are
		/// stored as text.
		/// </summary>
		private static void AtualizarPromocoesDias()
        {
            string nomeTabela = "PromocoesDias";

            // Each time column has room for five characters, enough for a text such as 18:30.
            List<CampoBD> listaCampos = [
                    new ("RegistroPromocao", TipoCampo.Int, isPrimaryKey: true),
                    new ("DiaSemana", TipoCampo.Int, isPrimaryKey: true),
                    new ("HoraInicioPeriodo1", TipoCampo.String, tamanhoCampo: "5"),
                    new ("HoraFimPeriodo1", TipoCampo.String, tamanhoCampo: "5"),
                    new ("HoraInicioPeriodo2", TipoCampo.String, tamanhoCampo: "5"),
                    new ("HoraFimPeriodo2", TipoCampo.String, tamanhoCampo: "5")
                ];

            AtualizarTabela(nomeTabela, listaCampos);
        }

		/// <summary>
		/// Pure link table between payment methods and operators: two key columns and no other
		/// data, so each pair can appear only once.
		/// </summary>
		private static void AtualizarFormasPagamentoOperadoras()
        {
            string nomeTabela = "FormasPagamentoOperadoras";

            List<CampoBD> listaCampos = [
                    new ("RegistroFormaPagamento", TipoCampo.Int, isPrimaryKey: true),
                    new ("RegistroOperadora", TipoCampo.Int, isPrimaryKey: true)
                ];

            AtualizarTabela(nomeTabela, listaCampos);
        }
    }
}
