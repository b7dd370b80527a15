/*
 * Adjusts an existing database in place. RealizarAjustes runs a fixed sequence of SQL statements
 * that correct data, rename or remove permission rows, and drop columns and tables; each step
 * first checks that its table or column is present, so later runs skip drops already done. The
 * other methods each describe one table as a list of CampoBD column definitions and pass it, with
 * the table name, to AtualizarTabela. All SQL goes through ExecutarComando, and statements run
 * strictly top to bottom. In RealizarAjustes one exception aborts every step after it.
 */
using Advanced.Domain.Entities;
using static Advanced.Domain.Entities.Atributos;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Estoque;
using Advanced.Repository.Fiscal;
using Advanced.Repository.Vendas;
using System;
using System.Collections.Generic;
using System.Data;

namespace Advanced.Repository;

public static partial class Connection
{
    #region Métodos Privados

	#region Métodos Sincronizações

	/// <summary>
	/// Takes no input and returns nothing; its only effect is on the database. The UPDATE and
	/// DELETE statements are not guarded by a marker, so they run again on every call and simply
	/// match fewer or no rows once applied.
	/// </summary>
	private static void RealizarAjustes()
	{
        // One try covers the whole method, so the first statement that throws ends the run.
        // Everything below it is skipped until a later call.
        try
        {
            #region Regrinhas chatas
            // The existence check keeps the DELETEs from failing on a database where the
            // permissions table has not been created.
            if (VerificarExistenciaTabela(PermissoesMenuDAO.NomeTabela))
            {
                // Removes two menu entries by name alone, whatever module they sit under.
                ExecutarComando($"DELETE FROM PermissoesMenu WHERE NomeMenu = 'Dashboard'", TipoComando.ExecuteNonQuery, false);
                ExecutarComando($"DELETE FROM PermissoesMenu WHERE NomeMenu = 'Usuários VellaVik'", TipoComando.ExecuteNonQuery, false);
            }

            // Overwrites the password of user 1 on every call with the encrypted form of
            // Parametros.SENHA_USUARIO. Any password set for that user between runs is replaced.
            if (VerificarExistenciaTabela(UsuariosDAO.NomeTabela))
                ExecutarComando($"UPDATE Usuarios SET SenhaUsuario='{new Criptografia().Encriptografar(Parametros.SENHA_USUARIO)}' WHERE CodigoUsuario=1", TipoComando.ExecuteNonQuery, false);
            
            // Clears the contingency timestamp only for notes in the three listed status codes
            // that still carry one. Notes in any other status keep theirs.
            if (VerificarExistenciaTabela(NotasFiscaisDAO.NomeTabela))
                ExecutarComando($"UPDATE NotasFiscais SET DataHoraContingencia = null WHERE (Status = 100 OR Status = 101 OR Status = 102) AND DataHoraContingencia is not null", TipoComando.ExecuteNonQuery, false);
            #endregion
            #region Removendo do banco de dados

            #region Configurações
            // Moves the stored next-delivery counter into the Deliverys table before its source
            // column is dropped.
            if (VerificarExistenciaCampo(ConfiguracoesDAO.NomeTabela, "ProximoCodigoDelivery"))
            {
                int proximoCodigoDelivery = 0;
                // The value must be read before the DROP COLUMN below, because after the drop it
                // no longer exists anywhere.
                var dtb = (DataTable)ExecutarComando("SELECT ProximoCodigoDelivery FROM Configuracoes WHERE CodigoConfiguracao=1", TipoComando.ExecuteDataTable, false);
                // Only the row with CodigoConfiguracao 1 is read. If that row is missing,
                // proximoCodigoDelivery stays 0 and is used as is on the next line.
                if (dtb.Rows.Count > 0)
                    proximoCodigoDelivery = Auxiliar.IsInt(dtb.Rows[0]["ProximoCodigoDelivery"].ToString());
                // For example, a stored value of 250 makes the table's next generated code 250.
                ExecutarComando($"ALTER TABLE Deliverys AUTO_INCREMENT = {proximoCodigoDelivery}", TipoComando.ExecuteNonQuery, false);
                ExecutarComando($"ALTER TABLE Deliverys ENGINE = MyISAM", TipoComando.ExecuteNonQuery, false);
                // Dropping the column last means a failure in the two ALTERs above leaves it in
                // place. The whole block then repeats on the next call.
                ExecutarComando("ALTER TABLE Configuracoes DROP COLUMN ProximoCodigoDelivery", TipoComando.ExecuteNonQuery, false);
            }
            // Every drop below uses the same guard. ALTER TABLE ... DROP COLUMN on an absent
            // column raises an error, which would land in the catch and skip all remaining steps.
            if (VerificarExistenciaCampo(ConfiguracoesDAO.NomeTabela, "DescricaoEmpresa"))
                ExecutarComando("ALTER TABLE Configuracoes DROP COLUMN DescricaoEmpresa", TipoComando.ExecuteNonQuery, false);
            if (VerificarExistenciaCampo(ConfiguracoesDAO.NomeTabela, "isExibirPerguntaImprimirRecibo"))
                ExecutarComando("ALTER TABLE Configuracoes DROP COLUMN isExibirPerguntaImprimirRecibo", TipoComando.ExecuteNonQuery, false);
            if (VerificarExistenciaCampo(ConfiguracoesDAO.NomeTabela, "AbaPadraoFrenteCaixa"))
                ExecutarComando("ALTER TABLE Configuracoes DROP COLUMN AbaPadraoFrenteCaixa", TipoComando.ExecuteNonQuery, false);
            if (VerificarExistenciaCampo(ConfiguracoesDAO.NomeTabela, "TipoEstabelecimento"))
                ExecutarComando("ALTER TABLE Configuracoes DROP COLUMN TipoEstabelecimento", TipoComando.ExecuteNonQuery, false);
            if (VerificarExistenciaCampo(ConfiguracoesDAO.NomeTabela, "TempoSonecaDelivery"))
                ExecutarComando("ALTER TABLE Configuracoes DROP COLUMN TempoSonecaDelivery", TipoComando.ExecuteNonQuery, false);
            if (VerificarExistenciaCampo(ConfiguracoesDAO.NomeTabela, "isVerificarCategoriaObrigatoriaCliente"))
                ExecutarComando("ALTER TABLE Configuracoes DROP COLUMN isVerificarCategoriaObrigatoriaCliente", TipoComando.ExecuteNonQuery, false);
            // This is a table check rather than a column check, so the whole SaidasUsuarios table
            // is removed.
            if (VerificarExistenciaTabela("SaidasUsuarios"))
                ExecutarComando("DROP TABLE SaidasUsuarios", TipoComando.ExecuteNonQuery, false);
            #endregion

            #region Mercadorias
            // Removes the same ValorDesconto column from the observations table and from the three
            // item-observation tables named below.
            if (VerificarExistenciaCampo(ObservacoesDAO.NomeTabela, "ValorDesconto"))
                ExecutarComando("ALTER TABLE Observacoes DROP COLUMN ValorDesconto", TipoComando.ExecuteNonQuery, false);
            if (VerificarExistenciaCampo("ComandasItensObervacoes", "ValorDesconto"))
                ExecutarComando("ALTER TABLE ComandasItensObervacoes DROP COLUMN ValorDesconto", TipoComando.ExecuteNonQuery, false);
            if (VerificarExistenciaCampo("DeliverysItensObervacoes", "ValorDesconto"))
                ExecutarComando("ALTER TABLE DeliverysItensObervacoes DROP COLUMN ValorDesconto", TipoComando.ExecuteNonQuery, false);
            if (VerificarExistenciaCampo("SaidasItensObervacoes", "ValorDesconto"))
                ExecutarComando("ALTER TABLE SaidasItensObervacoes DROP COLUMN ValorDesconto", TipoComando.ExecuteNonQuery, false);
            #endregion

            #region Vendas/Comandas

            #region Entidade
            // Both entity tables are dropped whole, and the matching RegistroEntidade column is
            // removed from ComandasItens.
            if (VerificarExistenciaTabela("ComandasEntidades"))
                ExecutarComando("DROP TABLE ComandasEntidades", TipoComando.ExecuteNonQuery, false);
            if (VerificarExistenciaTabela("SaidasEntidades"))
                ExecutarComando("DROP TABLE SaidasEntidades", TipoComando.ExecuteNonQuery, false);
            if (VerificarExistenciaCampo("ComandasItens", "RegistroEntidade"))
                ExecutarComando("ALTER TABLE ComandasItens DROP COLUMN RegistroEntidade", TipoComando.ExecuteNonQuery, false);
            #endregion
            
            // Only dropped when present, so databases that never had the column pass through
            // untouched.
            if (VerificarExistenciaCampo(SaidasDAO.NomeTabela, "isSincronizadoAlimentare"))
                ExecutarComando("ALTER TABLE Saidas DROP COLUMN isSincronizadoAlimentare", TipoComando.ExecuteNonQuery, false);
            if (VerificarExistenciaCampo("ComandasItens", "isImpresso"))
                ExecutarComando("ALTER TABLE ComandasItens DROP COLUMN isImpresso", TipoComando.ExecuteNonQuery, false);
            if (VerificarExistenciaCampo("DeliverysItens", "isImpresso"))
                ExecutarComando("ALTER TABLE DeliverysItens DROP COLUMN isImpresso", TipoComando.ExecuteNonQuery, false);
            #endregion

            #region Permissões
            // A second block on the same table as the one at the top of the method. Here rows are
            // reassigned to new modules or deleted by module and menu pair.
            if (VerificarExistenciaTabela(PermissoesMenuDAO.NomeTabela))
            {
                // Each UPDATE matches both the old module and the menu name. A row already moved
                // no longer matches, so rerunning changes nothing.
                ExecutarComando($"UPDATE {PermissoesMenuDAO.NomeTabela} SET NomeModulo='Cadastros' WHERE NomeModulo='Fiscal' AND NomeMenu='Unidades'", TipoComando.ExecuteNonQuery, false);
                ExecutarComando($"UPDATE {PermissoesMenuDAO.NomeTabela} SET NomeModulo='VellaVik' WHERE NomeModulo='Ferramentas' AND NomeMenu='Avaliações VellaVik'", TipoComando.ExecuteNonQuery, false);
                // The menu name set here is the one deleted near the start of the method, so rows
                // renamed here are removed on the following call.
                ExecutarComando($"UPDATE {PermissoesMenuDAO.NomeTabela} SET NomeModulo='VellaVik', NomeMenu='Usuários VellaVik' WHERE NomeModulo='Ferramentas' AND NomeMenu='Clientes Online'", TipoComando.ExecuteNonQuery, false);
                // Has to run after the two UPDATEs above. Those move their rows out of Ferramentas
                // first; otherwise this DELETE would remove them too.
                ExecutarComando($"DELETE FROM {PermissoesMenuDAO.NomeTabela} WHERE NomeModulo='Ferramentas'", TipoComando.ExecuteNonQuery, false);
                ExecutarComando($"DELETE FROM {PermissoesMenuDAO.NomeTabela} WHERE NomeMenu='Balanças' AND NomeModulo='Cadastros'", TipoComando.ExecuteNonQuery, false);
                ExecutarComando($"DELETE FROM {PermissoesMenuDAO.NomeTabela} WHERE NomeMenu='Impressoras' AND NomeModulo='Cadastros'", TipoComando.ExecuteNonQuery, false);
                // Moves four menus from Cadastros to Financeiro, one statement each, matched by
                // exact menu name.
                ExecutarComando($"UPDATE {PermissoesMenuDAO.NomeTabela} SET NomeModulo='Financeiro' WHERE NomeModulo='Cadastros' AND NomeMenu='Caixas'", TipoComando.ExecuteNonQuery, false);
                ExecutarComando($"UPDATE {PermissoesMenuDAO.NomeTabela} SET NomeModulo='Financeiro' WHERE NomeModulo='Cadastros' AND NomeMenu='Operadoras'", TipoComando.ExecuteNonQuery, false);
                ExecutarComando($"UPDATE {PermissoesMenuDAO.NomeTabela} SET NomeModulo='Financeiro' WHERE NomeModulo='Cadastros' AND NomeMenu='Formas de Pagamento'", TipoComando.ExecuteNonQuery, false);
                ExecutarComando($"UPDATE {PermissoesMenuDAO.NomeTabela} SET NomeModulo='Financeiro' WHERE NomeModulo='Cadastros' AND NomeMenu='Tabelas de Preço'", TipoComando.ExecuteNonQuery, false);
                // Deletes eight named menus from the Configurações module, one statement per menu.
                // Other menus in that module are left alone.
                ExecutarComando($"DELETE FROM {PermissoesMenuDAO.NomeTabela} WHERE NomeMenu='Cliente' AND NomeModulo='Configurações'", TipoComando.ExecuteNonQuery, false);
                ExecutarComando($"DELETE FROM {PermissoesMenuDAO.NomeTabela} WHERE NomeMenu='Comandas' AND NomeModulo='Configurações'", TipoComando.ExecuteNonQuery, false);
                ExecutarComando($"DELETE FROM {PermissoesMenuDAO.NomeTabela} WHERE NomeMenu='Deliverys' AND NomeModulo='Configurações'", TipoComando.ExecuteNonQuery, false);
                ExecutarComando($"DELETE FROM {PermissoesMenuDAO.NomeTabela} WHERE NomeMenu='Dispositivos' AND NomeModulo='Configurações'", TipoComando.ExecuteNonQuery, false);
                ExecutarComando($"DELETE FROM {PermissoesMenuDAO.NomeTabela} WHERE NomeMenu='Empresa' AND NomeModulo='Configurações'", TipoComando.ExecuteNonQuery, false);
                ExecutarComando($"DELETE FROM {PermissoesMenuDAO.NomeTabela} WHERE NomeMenu='PDV' AND NomeModulo='Configurações'", TipoComando.ExecuteNonQuery, false);
                ExecutarComando($"DELETE FROM {PermissoesMenuDAO.NomeTabela} WHERE NomeMenu='Tickets' AND NomeModulo='Configurações'", TipoComando.ExecuteNonQuery, false);
                ExecutarComando($"DELETE FROM {PermissoesMenuDAO.NomeTabela} WHERE NomeMenu='Usuário' AND NomeModulo='Configurações'", TipoComando.ExecuteNonQuery, false);
            }
            #endregion

            // Drops a whole table that is no longer used, if it is present.
            if (VerificarExistenciaTabela("SolicitacoesClientesZTR"))
                ExecutarComando("DROP TABLE SolicitacoesClientesZTR", TipoComando.ExecuteNonQuery, false);
            if (VerificarExistenciaCampo("Usuarios", "isCapturarPesoAutomaticamente"))
                ExecutarComando("ALTER TABLE Usuarios DROP COLUMN isCapturarPesoAutomaticamente", TipoComando.ExecuteNonQuery, false);
            // Sets a fixed code on the payment method with CodigoFormaPagamento 6 only. This runs
            // on every call, so a manual change to that row is reverted.
            if (VerificarExistenciaTabela("FormasPagamento"))
                ExecutarComando("UPDATE FormasPagamento SET TipoFormaPagamentoNF='05' WHERE CodigoFormaPagamento=6", TipoComando.ExecuteNonQuery, false);
            if (VerificarExistenciaTabela("TabelasPrecoDias"))
                ExecutarComando("DROP TABLE TabelasPrecoDias", TipoComando.ExecuteNonQuery, false);
            // From here the table names come from DAO constants where one exists. The guard
            // pattern is the same as above.
            if (VerificarExistenciaCampo(NotasFiscaisDAO.NomeTabela, "ValorAcrescimo"))
                ExecutarComando($"ALTER TABLE {NotasFiscaisDAO.NomeTabela} DROP COLUMN ValorAcrescimo", TipoComando.ExecuteNonQuery, false);
            if (VerificarExistenciaCampo(ConfiguracoesDAO.NomeTabela, "isImprimirViaEstabelecimentoNFCeContingencia"))
                ExecutarComando($"ALTER TABLE {ConfiguracoesDAO.NomeTabela} DROP COLUMN isImprimirViaEstabelecimentoNFCeContingencia", TipoComando.ExecuteNonQuery, false);
            // Three certificate-related columns are dropped from the configuration table one by
            // one, each with its own guard.
            if (VerificarExistenciaCampo(ConfiguracoesDAO.NomeTabela, "SenhaCertificado"))
                ExecutarComando($"ALTER TABLE {ConfiguracoesDAO.NomeTabela} DROP COLUMN SenhaCertificado", TipoComando.ExecuteNonQuery, false);
            if (VerificarExistenciaCampo(ConfiguracoesDAO.NomeTabela, "TipoCertificadoDigitalNF"))
                ExecutarComando($"ALTER TABLE {ConfiguracoesDAO.NomeTabela} DROP COLUMN TipoCertificadoDigitalNF", TipoComando.ExecuteNonQuery, false);
            if (VerificarExistenciaCampo(ConfiguracoesDAO.NomeTabela, "TipoCertificadoDigitalNFC"))
                ExecutarComando($"ALTER TABLE {ConfiguracoesDAO.NomeTabela} DROP COLUMN TipoCertificadoDigitalNFC", TipoComando.ExecuteNonQuery, false);
            // Fills NomeLicenciado from NomeCliente only where it is null. Rows that already have
            // a value keep it.
            if (VerificarExistenciaTabela(ConfiguracoesDAO.NomeTabela))
                ExecutarComando($"UPDATE {ConfiguracoesDAO.NomeTabela} SET NomeLicenciado = NomeCliente WHERE NomeLicenciado is null", TipoComando.ExecuteNonQuery, false);
            // Drops RegistroMercadoria from the complement and observation item tables, and
            // Observacao from the item-merchandise tables. This is done for both the Comandas and
            // Deliverys families.
            if (VerificarExistenciaCampo("ComandasItensComplementos", "RegistroMercadoria"))
                ExecutarComando($"ALTER TABLE ComandasItensComplementos DROP COLUMN RegistroMercadoria", TipoComando.ExecuteNonQuery, false);
            if (VerificarExistenciaCampo("ComandasItensObservacoes", "RegistroMercadoria"))
                ExecutarComando($"ALTER TABLE ComandasItensObservacoes DROP COLUMN RegistroMercadoria", TipoComando.ExecuteNonQuery, false);
            if (VerificarExistenciaCampo("ComandasItensMercadorias", "Observacao"))
                ExecutarComando($"ALTER TABLE ComandasItensMercadorias DROP COLUMN Observacao", TipoComando.ExecuteNonQuery, false);
            if (VerificarExistenciaCampo("DeliverysItensComplementos", "RegistroMercadoria"))
                ExecutarComando($"ALTER TABLE DeliverysItensComplementos DROP COLUMN RegistroMercadoria", TipoComando.ExecuteNonQuery, false);
            if (VerificarExistenciaCampo("DeliverysItensObservacoes", "RegistroMercadoria"))
                ExecutarComando($"ALTER TABLE DeliverysItensObservacoes DROP COLUMN RegistroMercadoria", TipoComando.ExecuteNonQuery, false);
            if (VerificarExistenciaCampo("DeliverysItensMercadorias", "Observacao"))
                ExecutarComando($"ALTER TABLE DeliverysItensMercadorias DROP COLUMN Observacao", TipoComando.ExecuteNonQuery, false);
            #endregion
        }
        catch (Exception ex)
        {
            // Any failure above ends here. The exception goes to Auxiliar.RecuperarErro with true,
            // and the method returns normally.
            Auxiliar.RecuperarErro(ex, true);
        }
    }

	/// <summary>
	/// Declares the columns of TabelasPrecoMercadorias. AtualizarTabela does the actual work with
	/// the table name and this list.
	/// </summary>
	private static void AtualizarTabelasPrecoMercadorias()
	{
        string nomeTabela = "TabelasPrecoMercadorias";
		// Two columns are flagged isPrimaryKey, so the key is the pair of price table and
		// merchandise. RegistroTamanho passes a size of "10" plus a fourth positional true.
		List<CampoBD> camposBanco =
		[
			new CampoBD("RegistroTabelaPreco", TipoCampo.Int, isPrimaryKey: true),
			new CampoBD("RegistroMercadoria", TipoCampo.Int, isPrimaryKey: true),
			new CampoBD("RegistroTamanho", TipoCampo.String, "10", true),
			new CampoBD("Preco", TipoCampo.Decimal),
			new CampoBD("PrecoCusto", TipoCampo.Decimal),
			new CampoBD("Markup", TipoCampo.Decimal),
		];
        AtualizarTabela(nomeTabela, camposBanco);
	}

	/// <summary>
	/// The table name comes from PedidosDAO.NomeTabelaComandas, so the DAO and this definition
	/// refer to the same table.
	/// </summary>
	private static void AtualizarComandas()
	{
        string nomeTabela = PedidosDAO.NomeTabelaComandas;
        // CodigoComanda is the only key column. DataHoraImpressaoConferencia is the only column
        // here marked as nullable.
        List<CampoBD> camposBanco =
		[
            new CampoBD("CodigoComanda", TipoCampo.Int, isPrimaryKey: true),
            new CampoBD("DataHoraComanda", TipoCampo.DateTime),
            new CampoBD("RegistroUsuario", TipoCampo.Int),
            new CampoBD("NomeCliente", TipoCampo.String, "100"),
			new CampoBD("RegistroSaida", TipoCampo.Int),
			new CampoBD("DataHoraImpressaoConferencia", TipoCampo.DateTime, isNulo: true),
            new CampoBD("RegistroUsuarioImpressaoConferencia", TipoCampo.Int),
            new CampoBD("TaxaGarcom", TipoCampo.Decimal),
			new CampoBD("ValorTroco", TipoCampo.Decimal),
			new CampoBD("ValorCouvertArtistico", TipoCampo.Decimal),
			new CampoBD("QuantidadePessoasMesa", TipoCampo.Int),
			new CampoBD("Bandeira", TipoCampo.String, "2"),
			new CampoBD("CnpjCredenciadora", TipoCampo.String, "14"),
		];
        AtualizarTabela(nomeTabela, camposBanco);
	}
	
	/// <summary>
	/// ComandasItens is keyed by an auto-increment CodigoItem alone. RegistroComanda is a plain
	/// column, so one comanda can hold any number of items.
	/// </summary>
	private static void AtualizarComandasItens()
	{
        string nomeTabela = "ComandasItens";
		// Quantidade and Preco carry explicit size text, "15,5" and "15,3", while the other
		// decimals such as Acrescimo pass none. The transfer, print and deletion timestamps are
		// nullable, so an item that was never transferred, printed or deleted can have no date.
		List<CampoBD> camposBanco =
		[
			new CampoBD("RegistroComanda", TipoCampo.Int),
			new CampoBD("CodigoItem", TipoCampo.Int, isPrimaryKey: true, isAutoIncrement: true),
			new CampoBD("RegistroMercadoria", TipoCampo.Int),
			new CampoBD("RegistroTamanho", TipoCampo.String, "10"),
			new CampoBD("Quantidade", TipoCampo.Decimal, "15,5"),
			new CampoBD("Preco", TipoCampo.Decimal, "15,3"),
			new CampoBD("DataHoraItem", TipoCampo.DateTime),
			new CampoBD("RegistroUsuario", TipoCampo.Int),
			new CampoBD("NomeCliente", TipoCampo.String, "25"),
			new CampoBD("Observacao", TipoCampo.String, "250"),
			new CampoBD("RegistroComandaTransferencia", TipoCampo.Int),
			new CampoBD("RegistroUsuarioTransferencia", TipoCampo.Int),
			new CampoBD("DataHoraTransferencia", TipoCampo.DateTime, isNulo: true),
			new CampoBD("Acrescimo", TipoCampo.Decimal),
			new CampoBD("DataHoraImpressao", TipoCampo.DateTime, isNulo: true),
			new CampoBD("DataHoraExclusao", TipoCampo.DateTime, isNulo: true),
			new CampoBD("RegistroUsuarioExclusao", TipoCampo.Int),
			new CampoBD("DataHoraImpressaoExclusao", TipoCampo.DateTime, isNulo: true),
			new CampoBD("Online", TipoCampo.Boolean),
			new CampoBD("IdComandaGarcom", TipoCampo.String, "56", isNulo: true),
			new CampoBD("IsMaisUm", TipoCampo.Boolean, isNulo: true)
		];
        AtualizarTabela(nomeTabela, camposBanco);
	}
	
	/// <summary>
	/// A table with a single key column, CodigoComanda, and nothing else.
	/// </summary>
	private static void AtualizarComandasCadastradas()
	{
        string nomeTabela = "ComandasCadastradas";
		List<CampoBD> camposBanco =
		[
			new CampoBD("CodigoComanda", TipoCampo.Int, isPrimaryKey: true),
		];
        AtualizarTabela(nomeTabela, camposBanco);
	}
	
	/// <summary>
	/// Links categories to complement types. The two key columns together form the key, so each
	/// pair can appear only once.
	/// </summary>
	private static void AtualizarCategoriasTiposComplementos()
	{
        string nomeTabela = "CategoriasTiposComplementos";
		List<CampoBD> camposBanco =
		[
			new CampoBD("RegistroCategoria", TipoCampo.Int, isPrimaryKey: true),
			new CampoBD("RegistroTipoComplemento", TipoCampo.Int, isPrimaryKey: true),
		];
        AtualizarTabela(nomeTabela, camposBanco);
	}
	
	/// <summary>
	/// Same shape as the method above, pairing categories with observations through a two-column
	/// key.
	/// </summary>
	private static void AtualizarCategoriasObservacoes()
	{
        string nomeTabela = "CategoriasObservacoes";
		List<CampoBD> camposBanco =
		[
			new CampoBD("RegistroCategoria", TipoCampo.Int, isPrimaryKey: true),
			new CampoBD("RegistroObservacao", TipoCampo.Int, isPrimaryKey: true),
		];
        AtualizarTabela(nomeTabela, camposBanco);
	}
	
	/// <summary>
	/// The table defined here is MercadoriasTiposComplementos. Its key has three parts:
	/// merchandise, a ten-character size code and complement type.
	/// </summary>
	private static void AtualizarMercadoriasComplementos()
	{
        string nomeTabela = "MercadoriasTiposComplementos";
		List<CampoBD> camposBanco =
		[
			new CampoBD("RegistroMercadoria", TipoCampo.Int, isPrimaryKey: true),
			new CampoBD("RegistroMercadoriaTamanho", TipoCampo.String, "10", isPrimaryKey: true),
			new CampoBD("RegistroTipoComplemento", TipoCampo.Int, isPrimaryKey: true),
		];
        // The three isPrimaryKey flags make the same merchandise and complement type allowed once
        // per size.
        AtualizarTabela(nomeTabela, camposBanco);
	}
	#endregion
	#endregion
}
