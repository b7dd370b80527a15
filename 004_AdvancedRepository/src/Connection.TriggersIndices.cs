/*
 * Brings a MySQL database up to the schema this program expects, as part of the static Connection
 * class. The table methods build a list of CampoBD column descriptions and pass it, with the table
 * name, to AtualizarTabela. The trigger methods send DROP TRIGGER IF EXISTS followed by CREATE
 * TRIGGER, so every run replaces the triggers. Those triggers move stock in MercadoriasEstoque as
 * item rows change and set isEnviarEstoqueClienteDelivery on Configuracoes row 1. The index
 * methods ask SHOW INDEX whether a named index exists and create it only when it does not. Every
 * statement goes through ExecutarComando, and caught exceptions go to RecuperarErro(true).
 */
using Advanced.Domain.Entities;
using static Advanced.Domain.Entities.Atributos;
using Advanced.Functions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.NetworkInformation;

namespace Advanced.Repository
{
    public static partial class Connection
    {
        #region Atualizações Tabelas

        #region ImpostosGruposFiscais
        /// <summary>
        /// Describes ImpostosGruposFiscais as two Int columns, RegistroImposto and
        /// RegistroGrupoFiscal, each with the first flag set and the other two clear, and hands
        /// them to AtualizarTabela.
        /// </summary>
        static void AtualizarImpostosGruposFiscais()
        {
            string nomeTabela = "ImpostosGruposFiscais";

            // Each CampoBD takes a column name, a TipoCampo, a size string and three flags. In
            // this file the size string is empty for Int and DateTime columns, a length such as
            // "10" for String columns and "15,3" for one Decimal.
            List<CampoBD> oCamposBD =
            [
                new CampoBD("RegistroImposto", TipoCampo.Int, "", true, false, false),
                new CampoBD("RegistroGrupoFiscal", TipoCampo.Int, "", true, false, false),
            ];

            AtualizarTabela(nomeTabela, oCamposBD);
        }
        #endregion

        #region MercadoriasFichaTecnica
        /// <summary>
        /// Describes MercadoriasFichaTecnica. The first flag is set on all four Registro columns,
        /// which pair a mercadoria and tamanho with an insumo mercadoria and tamanho, and is clear
        /// on Quantidade.
        /// </summary>
        static void AtualizarMercadoriasFichaTecnica()
        {
            string nomeTabela = "MercadoriasFichaTecnica";

            List<CampoBD> oCamposBD =
            [
                new CampoBD("RegistroMercadoria", TipoCampo.Int, "", true, false, false),
                new CampoBD("RegistroTamanho", TipoCampo.String, "10", true, false, false),
                new CampoBD("RegistroMercadoriaInsumo", TipoCampo.Int, "", true, false, false),
                new CampoBD("RegistroTamanhoInsumo", TipoCampo.String, "10", true, false, false),
                new CampoBD("Quantidade", TipoCampo.Decimal, "15,3", false, false, false),
            ];

            AtualizarTabela(nomeTabela, oCamposBD);
        }
        #endregion

        #region Abatimentos
        /// <summary>
        /// Describes Abatimentos with fifteen columns. CodigoAbatimento is the only column with the
        /// first two flags set. DataHoraFinalizacao, DataHoraExclusao and RegistroUsuarioExclusao
        /// are the only ones with the third flag set. The Decimal columns here pass an empty size
        /// string, unlike Quantidade above.
        /// </summary>
        static void AtualizarAbatimentos()
        {
            string nomeTabela = "Abatimentos";

            List<CampoBD> oCamposBD =
            [
                new CampoBD("CodigoAbatimento", TipoCampo.Int, "", true, true, false),
                new CampoBD("RegistroFinalizacao", TipoCampo.Int, "", false, false, false),
                new CampoBD("DataHoraAbatimento", TipoCampo.DateTime, "", false, false, false),
                new CampoBD("DataHoraFinalizacao", TipoCampo.DateTime, "", false, false, true),
                new CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true),
                new CampoBD("RegistroUsuarioExclusao", TipoCampo.Int, "", false, false, true),
                new CampoBD("NomeCliente", TipoCampo.String, "100", false, false, false),
                new CampoBD("RegistroFormaPagamento", TipoCampo.Int, "", false, false, false),
                new CampoBD("ValorAbatido", TipoCampo.Decimal, "", false, false, false),
                new CampoBD("ValorTotalPedido", TipoCampo.Decimal, "", false, false, false),
                new CampoBD("RegistroUsuario", TipoCampo.Int, "", false, false, false),
                new CampoBD("RegistroSaida", TipoCampo.Int, "", false, false, false),
                new CampoBD("TipoFinalizacao", TipoCampo.Int, "", false, false, false),
                new CampoBD("isConcluido", TipoCampo.Int, "", false, false, false),
                new CampoBD("isRetirarNoLocal", TipoCampo.Int, "", false, false, false),
            ];

            AtualizarTabela(nomeTabela, oCamposBD);

            // Must run after AtualizarTabela, because the table and its column have to exist
            // before they can be altered. It redefines CodigoAbatimento as INT NOT NULL
            // AUTO_INCREMENT in the database named by Conexao.GetInstance().BancoDados, so an
            // insert that omits this column gets the next number.
            ExecutarComando($"ALTER TABLE `{Conexao.GetInstance().BancoDados}`.`abatimentos` CHANGE COLUMN `CodigoAbatimento` `CodigoAbatimento` INT NOT NULL AUTO_INCREMENT ;",Connection.TipoComando.ExecuteNonQuery,false);
        }
        #endregion

        #region AbatimentosFinalizados
        /// <summary>
        /// Describes AbatimentosFinalizados. CodigoAbatimentoFinalizado has the first two flags
        /// set, as CodigoAbatimento does, but no AUTO_INCREMENT ALTER follows here.
        /// </summary>
        static void AtualizarAbatimentosFinalizados()
        {
            string nomeTabela = "AbatimentosFinalizados";

            List<CampoBD> oCamposBD =
            [
                new CampoBD("CodigoAbatimentoFinalizado", TipoCampo.Int, "", true, true, false),
                new CampoBD("RegistroAbatimento", TipoCampo.Int, "", false, false, false),
                new CampoBD("RegistroSaida", TipoCampo.Int, "", false, false, false),
                new CampoBD("ValorPago", TipoCampo.Decimal, "", false, false, false),
                new CampoBD("isConcluido", TipoCampo.Int, "", false, false, false),
            ];

            AtualizarTabela(nomeTabela, oCamposBD);
        }
        #endregion

        #endregion

        #region Triggers

        #region Estoque
        /// <summary>
        /// Installs ten row triggers that keep MercadoriasEstoque in step with item rows: entry
        /// items add to stock and exit items subtract. A row whose DataHoraExclusao is set counts
        /// as already out of the stock figures. An update is handled as a pair: the BEFORE trigger
        /// reverses the old row and the AFTER trigger applies the new one. All ten run inside one
        /// try, so if one ExecutarComando throws, the triggers after it are not created in that
        /// run.
        /// </summary>
        static void CriarTriggerEstoque()
        {
            try
            {
                // Shows the progress message before the trigger statements are sent.
                Auxiliar.AtualizarLoading("Verificando Triggers...", TipoLoading.Msg, false);

                #region Mercadorias_Insert
                // Every new Mercadoria gets a MercadoriasEstoque row with an empty RegistroTamanho
                // and stock 0. The stock triggers below only update rows that already exist and
                // match both RegistroMercadoria and RegistroTamanho, so a movement for a pair with
                // no stock row changes nothing.
                ExecutarComando(@"DROP TRIGGER IF EXISTS Mercadorias_Insert;
                CREATE TRIGGER Mercadorias_Insert AFTER INSERT ON Mercadorias
                FOR EACH ROW 
                    INSERT INTO MercadoriasEstoque (RegistroMercadoria, RegistroTamanho, Estoque)
                    VALUES (NEW.CodigoMercadoria, '', 0)", TipoComando.ExecuteNonQuery, false);
                #endregion

                #region MercadoriasTamanhos_Insert
                // Each new size adds its own stock row, keyed by NEW.CodigoTamanho and starting at
                // 0, next to the empty-size row made for the mercadoria.
                ExecutarComando(@"DROP TRIGGER IF EXISTS MercadoriasTamanhos_Insert;
                CREATE TRIGGER MercadoriasTamanhos_Insert AFTER INSERT ON MercadoriasTamanhos
                FOR EACH ROW 
                    INSERT INTO MercadoriasEstoque (RegistroMercadoria, RegistroTamanho, Estoque) 
                    VALUES (NEW.RegistroMercadoria, NEW.CodigoTamanho, 0)", TipoComando.ExecuteNonQuery, false);

                #endregion

                #region EntradasItens_Delete
                // Deleting an entry item takes its quantity back out of stock, but only if
                // DataHoraExclusao is null. A row that was already marked excluded lost its
                // quantity in the BEFORE UPDATE trigger when the mark was set, so subtracting
                // again would count it twice. Example: stock 10 plus an entry of 4 gives 14.
                // Marking that entry excluded gives 10, and deleting it afterwards leaves 10.
                ExecutarComando(@"DROP TRIGGER IF EXISTS EntradasItens_Delete;
                CREATE TRIGGER EntradasItens_Delete AFTER DELETE ON EntradasItens
                FOR EACH ROW 
                BEGIN
	                IF OLD.DataHoraExclusao is null THEN BEGIN
                            UPDATE MercadoriasEstoque SET Estoque = Estoque - OLD.Quantidade WHERE RegistroMercadoria = OLD.RegistroMercadoria AND RegistroTamanho = OLD.RegistroTamanho;
                        END;
                    END IF;
                    UPDATE Configuracoes SET isEnviarEstoqueClienteDelivery=1 WHERE CodigoConfiguracao=1;
                END;", TipoComando.ExecuteNonQuery, false);
                #endregion

                #region EntradasItens_Insert
                // An inserted entry adds NEW.Quantidade to the matching stock row without looking
                // at DataHoraExclusao. It then sets the flag.
                ExecutarComando(@"DROP TRIGGER IF EXISTS EntradasItens_Insert;
                CREATE TRIGGER EntradasItens_Insert AFTER INSERT ON EntradasItens
                FOR EACH ROW 
                BEGIN
                    UPDATE MercadoriasEstoque SET Estoque = Estoque + NEW.Quantidade WHERE RegistroMercadoria = NEW.RegistroMercadoria AND RegistroTamanho = NEW.RegistroTamanho;
                    UPDATE Configuracoes SET isEnviarEstoqueClienteDelivery=1 WHERE CodigoConfiguracao=1;
                END;", TipoComando.ExecuteNonQuery, false);
                #endregion

                #region EntradasItens_Update_After
                // Runs after EntradasItens_Update_Before and adds the new quantity unless the new
                // row is marked excluded. Example: a quantity changed from 5 to 8 subtracts 5 and
                // then adds 8, a net +3. If RegistroMercadoria or RegistroTamanho changes, the
                // quantity leaves the old stock row and lands on the new one.
                ExecutarComando(@"DROP TRIGGER IF EXISTS EntradasItens_Update_After;
                CREATE TRIGGER EntradasItens_Update_After AFTER UPDATE ON EntradasItens
                FOR EACH ROW 
                BEGIN
	                IF NEW.DataHoraExclusao is null THEN BEGIN
    	                UPDATE MercadoriasEstoque SET Estoque = Estoque + NEW.Quantidade WHERE RegistroMercadoria = NEW.RegistroMercadoria AND RegistroTamanho = NEW.RegistroTamanho;
                        END;
                    END IF;
                    UPDATE Configuracoes SET isEnviarEstoqueClienteDelivery=1 WHERE CodigoConfiguracao=1;
                END;", TipoComando.ExecuteNonQuery, false);
                #endregion

                #region EntradasItens_Update_Before
                // Removes the old quantity before the row changes, unless the old row was already
                // excluded. Example: restoring an excluded entry of 4 skips this step, because OLD
                // is excluded, and the AFTER trigger then adds the 4 back.
                ExecutarComando(@"DROP TRIGGER IF EXISTS EntradasItens_Update_Before;
                CREATE TRIGGER EntradasItens_Update_Before BEFORE UPDATE ON EntradasItens
                FOR EACH ROW 
                BEGIN
	                IF OLD.DataHoraExclusao is null THEN BEGIN
    	                UPDATE MercadoriasEstoque SET Estoque = Estoque - OLD.Quantidade WHERE RegistroMercadoria = OLD.RegistroMercadoria AND RegistroTamanho = OLD.RegistroTamanho;
                        END;
                    END IF;
                    UPDATE Configuracoes SET isEnviarEstoqueClienteDelivery=1 WHERE CodigoConfiguracao=1;
                END;", TipoComando.ExecuteNonQuery, false);
                #endregion

                #region SaidasItens_Delete
                // The mirror of EntradasItens_Delete for exits. The quantity goes back into stock
                // only if the row was not already marked excluded, which would have returned it
                // earlier.
                ExecutarComando(@"DROP TRIGGER IF EXISTS SaidasItens_Delete;
                CREATE TRIGGER SaidasItens_Delete AFTER DELETE ON SaidasItens
                FOR EACH ROW 
                BEGIN
	                IF OLD.DataHoraExclusao is null THEN BEGIN
                            UPDATE MercadoriasEstoque SET Estoque = Estoque + OLD.Quantidade WHERE RegistroMercadoria = OLD.RegistroMercadoria AND RegistroTamanho = OLD.RegistroTamanho;
                        END;
                    END IF;
                    UPDATE Configuracoes SET isEnviarEstoqueClienteDelivery=1 WHERE CodigoConfiguracao=1;
                END;", TipoComando.ExecuteNonQuery, false);
                #endregion

                #region SaidasItens_Insert
                // An inserted exit subtracts NEW.Quantidade from the matching stock row without
                // looking at DataHoraExclusao, then sets the flag.
                ExecutarComando(@"DROP TRIGGER IF EXISTS SaidasItens_Insert;
                CREATE TRIGGER SaidasItens_Insert AFTER INSERT ON SaidasItens
                FOR EACH ROW 
                BEGIN
                    UPDATE MercadoriasEstoque SET Estoque = Estoque - NEW.Quantidade
                    WHERE RegistroMercadoria = NEW.RegistroMercadoria AND RegistroTamanho = NEW.RegistroTamanho;
                    UPDATE Configuracoes SET isEnviarEstoqueClienteDelivery=1 WHERE CodigoConfiguracao=1;
                END;", TipoComando.ExecuteNonQuery, false);
                #endregion

                #region SaidasItens_Update_After
                // Subtracts the new quantity unless the new row is marked excluded. Example: an
                // exit changed from 3 to 1 first gets 3 added back by SaidasItens_Update_Before,
                // then 1 subtracted here, a net +2 to stock.
                ExecutarComando(@"DROP TRIGGER IF EXISTS SaidasItens_Update_After;
                CREATE TRIGGER SaidasItens_Update_After AFTER UPDATE ON SaidasItens
                FOR EACH ROW 
                BEGIN
	                IF NEW.DataHoraExclusao is null THEN BEGIN
    	                UPDATE MercadoriasEstoque SET Estoque = Estoque - NEW.Quantidade WHERE RegistroMercadoria = NEW.RegistroMercadoria AND RegistroTamanho = NEW.RegistroTamanho;
                        END;
                    END IF;
                    UPDATE Configuracoes SET isEnviarEstoqueClienteDelivery=1 WHERE CodigoConfiguracao=1;
                END;", TipoComando.ExecuteNonQuery, false);
                #endregion

                #region SaidasItens_Update_Before
                // Returns the old exit quantity to stock before the row changes, unless the old
                // row was already excluded. Marking an exit excluded therefore adds its quantity
                // back once, and the AFTER trigger skips it.
                ExecutarComando(@"DROP TRIGGER IF EXISTS SaidasItens_Update_Before;
                CREATE TRIGGER SaidasItens_Update_Before BEFORE UPDATE ON SaidasItens
                FOR EACH ROW
                BEGIN
                    IF OLD.DataHoraExclusao is null THEN BEGIN
                        UPDATE MercadoriasEstoque SET Estoque = Estoque + OLD.Quantidade WHERE RegistroMercadoria = OLD.RegistroMercadoria AND RegistroTamanho = OLD.RegistroTamanho;
                        END;
                    END IF;
                    UPDATE Configuracoes SET isEnviarEstoqueClienteDelivery=1 WHERE CodigoConfiguracao=1;
                END;", TipoComando.ExecuteNonQuery, false);
                #endregion

            }
            catch (Exception ex)
            {
                // Passes the exception to RecuperarErro with true; the method then returns without
                // rethrowing.
                ex.RecuperarErro(true);
            }
        }
        #endregion

        #region Estoque de Previsão
        /// <summary>
        /// Installs six triggers on ComandasItens and DeliverysItens. They change no stock and only
        /// set isEnviarEstoqueClienteDelivery on Configuracoes row 1, firing BEFORE each insert,
        /// update and delete. Like the stock triggers, each one is dropped first, so rerunning
        /// replaces it.
        /// </summary>
        static void CriarTriggerEstoquePrevisao()
        {
            try
            {
                Auxiliar.AtualizarLoading("Verificando Triggers Previsão...", TipoLoading.Msg, false);

                #region ComandasItens_Insert
                // A single-statement trigger body needs no BEGIN/END. The same form is used for
                // all six triggers in this method.
                ExecutarComando(@"DROP TRIGGER IF EXISTS ComandasItens_Insert;
                CREATE TRIGGER ComandasItens_Insert BEFORE INSERT ON ComandasItens
                FOR EACH ROW 
                    UPDATE Configuracoes SET isEnviarEstoqueClienteDelivery=1 WHERE CodigoConfiguracao=1", TipoComando.ExecuteNonQuery, false);
                #endregion

                #region ComandasItens_Update
                ExecutarComando(@"DROP TRIGGER IF EXISTS ComandasItens_Update;
                CREATE TRIGGER ComandasItens_Update BEFORE UPDATE ON ComandasItens
                FOR EACH ROW 
                    UPDATE Configuracoes SET isEnviarEstoqueClienteDelivery=1 WHERE CodigoConfiguracao=1", TipoComando.ExecuteNonQuery, false);
                #endregion

                #region ComandasItens_Delete
                ExecutarComando(@"DROP TRIGGER IF EXISTS ComandasItens_Delete;
                CREATE TRIGGER ComandasItens_Delete BEFORE DELETE ON ComandasItens
                FOR EACH ROW 
                    UPDATE Configuracoes SET isEnviarEstoqueClienteDelivery=1 WHERE CodigoConfiguracao=1", TipoComando.ExecuteNonQuery, false);
                #endregion

                #region DeliverysItens_Insert
                ExecutarComando(@"DROP TRIGGER IF EXISTS DeliverysItens_Insert;
                CREATE TRIGGER DeliverysItens_Insert BEFORE INSERT ON DeliverysItens
                FOR EACH ROW 
                    UPDATE Configuracoes SET isEnviarEstoqueClienteDelivery=1 WHERE CodigoConfiguracao=1", TipoComando.ExecuteNonQuery, false);
                #endregion

                #region DeliverysItens_Update
                ExecutarComando(@"DROP TRIGGER IF EXISTS DeliverysItens_Update;
                CREATE TRIGGER DeliverysItens_Update BEFORE UPDATE ON DeliverysItens
                FOR EACH ROW 
                    UPDATE Configuracoes SET isEnviarEstoqueClienteDelivery=1 WHERE CodigoConfiguracao=1", TipoComando.ExecuteNonQuery, false);
                #endregion

                #region DeliverysItens_Delete
                ExecutarComando(@"DROP TRIGGER IF EXISTS DeliverysItens_Delete;
                CREATE TRIGGER DeliverysItens_Delete BEFORE DELETE ON DeliverysItens
                FOR EACH ROW 
                    UPDATE Configuracoes SET isEnviarEstoqueClienteDelivery=1 WHERE CodigoConfiguracao=1", TipoComando.ExecuteNonQuery, false);
                #endregion
                
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
            }
        }
        #endregion

        #endregion

        #region Indexação

        /// <summary>
        /// Returns the number of rows SHOW INDEX reports for the named index on the table in the
        /// configured database: 0 if the index is missing, otherwise one row per indexed column, so
        /// a three-column index gives 3. It returns -1 after an error. Callers that test "&lt; 1"
        /// still attempt CREATE INDEX when the result is -1.
        /// </summary>
        static int VerificarIndices(string nomeIndice, string nomeTabela)
        {
            try
            {
                // The DataTable result of ExecutarComando is cast and only its row count is used.
                // The names go straight into the SQL text through string.Format.
                return ((DataTable)ExecutarComando(string.Format(@"SHOW INDEX FROM {0}.{1} WHERE Key_name = '{2}';", Conexao.GetInstance().BancoDados, nomeTabela, nomeIndice), TipoComando.ExecuteDataTable, false)).Rows.Count;
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
                return -1;
            }
        }

        /// <summary>
        /// Runs exactly the same query as VerificarIndices and returns 0, the row count, or -1 on
        /// error. Callers that test "== 0" skip their action on -1, and callers that test "&gt; 0"
        /// treat -1 as absent.
        /// </summary>
        static int VerificarIndice(string nomeIndice, string nomeTabela)
        {
            try
            {
                return ((DataTable)ExecutarComando(string.Format(@"SHOW INDEX FROM {0}.{1} WHERE Key_name = '{2}';", Conexao.GetInstance().BancoDados, nomeTabela, nomeIndice), TipoComando.ExecuteDataTable, false)).Rows.Count;
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
                return -1;
            }
        }

        /// <summary>
        /// Returns 1 if at least one Modelo, Serie, Numero combination appears more than once in
        /// notasfiscais, 0 if none does, and -1 on error. Example: two rows with Modelo 1, Serie 2,
        /// Numero 10 form a group with count 2, so HAVING keeps that group and the result is 1.
        /// </summary>
        static int VerificarDuplicidadeNumero()
        {
            try
            {
                // LIMIT 1 caps the result at one row, so the count answers only whether a
                // duplicate exists, not how many there are.
                return ((DataTable)ExecutarComando("SELECT COUNT(*) AS contador, Numero FROM " + Conexao.GetInstance().BancoDados + ".notasfiscais GROUP BY Modelo, Serie, Numero HAVING  COUNT(*) > 1 LIMIT 1;", TipoComando.ExecuteDataTable, false)).Rows.Count;
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
                return -1;
            }
        }

        /// <summary>
        /// Runs the same duplicate test on any table, but groups by the single column nomeColuna.
        /// It returns 1 if any value repeats, 0 if none does, and -1 on error.
        /// </summary>
        static int VerificarDuplicidadeNumero(string nomeTabela, string nomeColuna)
        {
            try
            {
                return ((DataTable)ExecutarComando(string.Format("SELECT COUNT(*) AS contador, {2} FROM {0}.{1} GROUP BY {2} HAVING  COUNT(*) > 1 LIMIT 1;",Conexao.GetInstance().BancoDados, nomeTabela, nomeColuna), TipoComando.ExecuteDataTable, false)).Rows.Count;
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
                return -1;
            }
        }

        #region Notas Fiscais Cabeçalho
        /// <summary>
        /// Sets up notasfiscais: it replaces any Numero_UNIQUE index with a composite unique
        /// uq_Numero and adds five single-column indexes, on Numero, DataHoraEmissao,
        /// DataHoraContingencia, Modelo and Serie.
        /// </summary>
        static void CriarIndiceNotasFiscais()
        {
            try
            {
                string nomeTabela = "notasfiscais";
                string nomeIndice = "idx_Numero";
                string nomeIndiceDataHoraEmissao = "idx_DataHoraEmissao";
                string nomeIndiceModelo = "idx_Modelo";
                string nomeIndiceSerie = "idx_Serie";
                string nomeIndiceContin = "idx_DataHoraContingencia";

                #region UNIQUE
                // Numero_UNIQUE is dropped whenever SHOW INDEX finds it, and this happens before
                // the duplicate check.
                if (VerificarIndice("Numero_UNIQUE", nomeTabela) > 0)
                {
                    ExecutarComando($"ALTER TABLE {Conexao.GetInstance().BancoDados}.{nomeTabela}  DROP index Numero_UNIQUE;", TipoComando.ExecuteNonQuery, false);
                }
                // uq_Numero is added only when no duplicate Modelo, Serie, Numero exists, because
                // ALTER TABLE ADD UNIQUE fails on rows that already break it. While duplicates
                // remain, or if the check returns -1, the constraint is skipped and tried again on
                // a later run.
                if (VerificarDuplicidadeNumero() == 0)
                {
                    if (VerificarIndice("uq_Numero", nomeTabela) == 0)
                    {
                        // Selects the database first, because the following ALTER TABLE names the
                        // table without a database prefix.
                        ExecutarComando("USE " + Conexao.GetInstance().BancoDados + ";", TipoComando.ExecuteNonQuery, false);
                        ExecutarComando($"ALTER TABLE {nomeTabela} ADD UNIQUE uq_Numero(Modelo, Serie, Numero);", TipoComando.ExecuteNonQuery, false);
                    }
                }
                #endregion

                // Each plain index is created only when no index of that name exists, so rerunning
                // adds nothing twice. The checks do not depend on each other, so one existing
                // index does not stop the rest.
                if (VerificarIndices(nomeIndice, nomeTabela) < 1)
                {
                    ExecutarComando($"CREATE INDEX {nomeIndice} ON {Conexao.GetInstance().BancoDados}.{nomeTabela}(Numero);", TipoComando.ExecuteNonQuery, false);
                }
                if (VerificarIndices(nomeIndiceDataHoraEmissao, nomeTabela) < 1)
                {
                    ExecutarComando($"CREATE INDEX {nomeIndiceDataHoraEmissao} ON {Conexao.GetInstance().BancoDados}.{nomeTabela}(DataHoraEmissao);", TipoComando.ExecuteNonQuery, false);
                }
                if (VerificarIndices(nomeIndiceContin, nomeTabela) < 1)
                {
                    ExecutarComando($"CREATE INDEX {nomeIndiceContin} ON {Conexao.GetInstance().BancoDados}.{nomeTabela}(DataHoraContingencia);", TipoComando.ExecuteNonQuery, false);
                }
                if (VerificarIndices(nomeIndiceModelo, nomeTabela) < 1)
                {
                    ExecutarComando($"CREATE INDEX {nomeIndiceModelo} ON {Conexao.GetInstance().BancoDados}.{nomeTabela}(Modelo);", TipoComando.ExecuteNonQuery, false);
                }

                if (VerificarIndices(nomeIndiceSerie, nomeTabela) < 1)
                {
                    ExecutarComando($"CREATE INDEX {nomeIndiceSerie} ON {Conexao.GetInstance().BancoDados}.{nomeTabela}(Serie);", TipoComando.ExecuteNonQuery, false);
                }
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
            }
        }
        #endregion

        #region Notas Fiscais Itens
        /// <summary>
        /// Adds eight single-column indexes to notasfiscaisitens, one per referenced column, each
        /// named idx_ plus the column. Each index is created only when SHOW INDEX finds no index of
        /// that name.
        /// </summary>
        static void CriarIndiceNotasFiscaisItens()
        {
            try
            {
                string nomeTabela = "notasfiscaisitens";
                string nomeIndice = "idx_RegistroNotaFiscal";
                string nomeIndice2 = "idx_RegistroMercadoria";
                string nomeIndice3 = "idx_RegistroCFOP";
                string nomeIndice4 = "idx_RegistroTamanho";
                string nomeIndice5 = "idx_RegistroICMSCST";
                string nomeIndice6 = "idx_RegistroIPICST";
                string nomeIndice7 = "idx_RegistroPISCST";
                string nomeIndice8 = "idx_RegistroCOFINSCST";

                if (VerificarIndices(nomeIndice, nomeTabela) < 1)
                {
                    ExecutarComando($"CREATE INDEX {nomeIndice} ON {Conexao.GetInstance().BancoDados}.{nomeTabela}(RegistroNotaFiscal);", TipoComando.ExecuteNonQuery, false);
                }

                if (VerificarIndices(nomeIndice2, nomeTabela) < 1)
                {
                    ExecutarComando($"CREATE INDEX {nomeIndice2} ON {Conexao.GetInstance().BancoDados}.{nomeTabela}(RegistroMercadoria);", TipoComando.ExecuteNonQuery, false);
                }

                if (VerificarIndices(nomeIndice3, nomeTabela) < 1)
                {
                    ExecutarComando($"CREATE INDEX {nomeIndice3} ON {Conexao.GetInstance().BancoDados}.{nomeTabela}(RegistroCFOP);", TipoComando.ExecuteNonQuery, false);
                }

                if (VerificarIndices(nomeIndice4, nomeTabela) < 1)
                {
                    ExecutarComando($"CREATE INDEX {nomeIndice4} ON {Conexao.GetInstance().BancoDados}.{nomeTabela}(RegistroTamanho);", TipoComando.ExecuteNonQuery, false);
                }

                if (VerificarIndices(nomeIndice5, nomeTabela) < 1)
                {
                    ExecutarComando($"CREATE INDEX {nomeIndice5} ON {Conexao.GetInstance().BancoDados}.notasfiscaisitens(RegistroICMSCST);", TipoComando.ExecuteNonQuery, false);
                }

                if (VerificarIndices(nomeIndice6, nomeTabela) < 1)
                {
                    ExecutarComando($"CREATE INDEX {nomeIndice6} ON {Conexao.GetInstance().BancoDados}.{nomeTabela}(RegistroIPICST);", TipoComando.ExecuteNonQuery, false);
                }

                if (VerificarIndices(nomeIndice7, nomeTabela) < 1)
                {
                    ExecutarComando($"CREATE INDEX {nomeIndice7} ON {Conexao.GetInstance().BancoDados}.{nomeTabela}(RegistroPISCST);", TipoComando.ExecuteNonQuery, false);
                }

                if (VerificarIndices(nomeIndice8, nomeTabela) < 1)
                {
                    ExecutarComando($"CREATE INDEX {nomeIndice8} ON {Conexao.GetInstance().BancoDados}.{nomeTabela}(RegistroCOFINSCST);", TipoComando.ExecuteNonQuery, false);
                }
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
            }
        }
        #endregion

        #region Notas Fiscais Pagamentos
        /// <summary>
        /// Adds two indexes to notasfiscaispagamentos and one to formaspagamento. Because index
        /// names are checked per table, idx_RegistroNotaFiscal here does not clash with the index
        /// of the same name on notasfiscaisitens.
        /// </summary>
        static void CriarIndiceNotasFiscaisPagamentos()
        {
            try
            {
                string nomeTabela = "notasfiscaispagamentos";
                string nomeTabela2 = "formaspagamento";
                string nomeIndice = "idx_RegistroNotaFiscal";
                string nomeIndice2 = "idx_RegistroFormaPagamento";
                string nomeIndice3 = "idx_NomeFormaPagamento";

                if (VerificarIndices(nomeIndice, nomeTabela) < 1)
                {
                    ExecutarComando($"CREATE INDEX {nomeIndice} ON {Conexao.GetInstance().BancoDados}.{nomeTabela}(RegistroNotaFiscal);", TipoComando.ExecuteNonQuery, false);
                }

                if (VerificarIndices(nomeIndice2, nomeTabela) < 1)
                {
                    ExecutarComando($"CREATE INDEX {nomeIndice2} ON {Conexao.GetInstance().BancoDados}.{nomeTabela}(RegistroFormaPagamento);", TipoComando.ExecuteNonQuery, false);
                }

                if (VerificarIndices(nomeIndice3, nomeTabela2) < 1)
                {
                    // A prefix index over the first 10 characters of NomeFormaPagamento. Its
                    // existence check looks in formaspagamento, nomeTabela2, not in the payments
                    // table.
                    ExecutarComando($"CREATE INDEX {nomeIndice3} ON {Conexao.GetInstance().BancoDados}.{nomeTabela2}(NomeFormaPagamento(10));", TipoComando.ExecuteNonQuery, false);
                }
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
            }
        }
        #endregion

        #region Contas

        /// <summary>
        /// Adds four single-column indexes to contas, on RegistroEntidade, DataVencimento,
        /// RegistroSaida and TipoConta, each only when its name is not found.
        /// </summary>
        static void CriarIndiceContas()
        {
            try
            {
                string nomeTabela = "contas";
                string nomeIndice = "idx_RegistroEntidade";
                string nomeIndice2 = "idx_DataVencimeto";
                string nomeIndice3 = "idx_RegistroSaida";
                string nomeIndice4 = "idx_TipoConta";

                if (VerificarIndices(nomeIndice, nomeTabela) < 1)
                {
                    ExecutarComando($"CREATE INDEX {nomeIndice} ON {Conexao.GetInstance().BancoDados}.{nomeTabela}(RegistroEntidade);", TipoComando.ExecuteNonQuery, false);
                }

                // The check and CREATE INDEX both use the name as spelled, idx_DataVencimeto,
                // while the column is DataVencimento. If the name string changed, the check would
                // miss the existing index and a second index would be built on the same column.
                if (VerificarIndices(nomeIndice2, nomeTabela) < 1)
                {
                    ExecutarComando($"CREATE INDEX {nomeIndice2} ON {Conexao.GetInstance().BancoDados}.{nomeTabela}(DataVencimento);", TipoComando.ExecuteNonQuery, false);
                }

                if (VerificarIndices(nomeIndice3, nomeTabela) < 1)
                {
                    ExecutarComando($"CREATE INDEX {nomeIndice3} ON {Conexao.GetInstance().BancoDados}.{nomeTabela}(RegistroSaida);", TipoComando.ExecuteNonQuery, false);
                }

                if (VerificarIndices(nomeIndice4, nomeTabela) < 1)
                {
                    ExecutarComando($"CREATE INDEX {nomeIndice4} ON {Conexao.GetInstance().BancoDados}.{nomeTabela}(TipoConta);", TipoComando.ExecuteNonQuery, false);
                }
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
            }
        }

        /// <summary>
        /// Adds three single-column indexes to contasdocumentos, on RegistroConta,
        /// DataHoraDocumento and RegistroFormaPagamento. As in the other index methods, one try
        /// covers all of them, so an exception stops the remaining ones for that run.
        /// </summary>
        static void CriarIndiceContasDocumentos()
        {
            try
            {
                string nomeTabela = "contasdocumentos";
                string nomeIndice = "idx_RegistroConta";
                string nomeIndice2 = "idx_DataHoraDocumento";
                string nomeIndice3 = "idx_RegistroFormaPagamento";

                if (VerificarIndices(nomeIndice, nomeTabela) < 1)
                {
                    ExecutarComando($"CREATE INDEX {nomeIndice} ON {Conexao.GetInstance().BancoDados}.{nomeTabela}(RegistroConta);", TipoComando.ExecuteNonQuery, false);
                }

                if (VerificarIndices(nomeIndice2, nomeTabela) < 1)
                {
                    ExecutarComando($"CREATE INDEX {nomeIndice2} ON {Conexao.GetInstance().BancoDados}.{nomeTabela}(DataHoraDocumento);", TipoComando.ExecuteNonQuery, false);
                }

                if (VerificarIndices(nomeIndice3, nomeTabela) < 1)
                {
                    ExecutarComando($"CREATE INDEX {nomeIndice3} ON {Conexao.GetInstance().BancoDados}.{nomeTabela}(RegistroFormaPagamento);", TipoComando.ExecuteNonQuery, false);
                }
            }
            catch (Exception ex)
            {
                ex.RecuperarErro(true);
            }
        }
        #endregion
        #endregion
    }
}
