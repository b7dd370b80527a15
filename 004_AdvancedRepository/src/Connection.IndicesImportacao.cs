/*
 * Creates missing indexes on the enderecos, entidades, saidas, saidasitens and caixasmovimentacoes
 * tables, and fills the CST, CFOP, NCM/CEST/unit and city tables. Each index step first asks
 * VerificarIndices whether the named index exists and issues CREATE INDEX only when the result is
 * below 1, so rerunning a method skips indexes already present. The CST, CFOP and NCM/CEST/unit
 * imports skip work when ExisteRegistro reports their table already holds data. Otherwise they
 * read an ISO-8859-1 JSON file from PathImportacao, save each item through its DAO while updating
 * the loading message, and delete the file unless Parametros.IsDebug is set. Most methods pass
 * exceptions to Auxiliar.RecuperarErro, but CriarIndiceSaidas and CriarIndiceSaidasItens have no
 * handler, so their exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Domain.Entities.Servidor;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Fiscal;

namespace Advanced.Repository
{
    public static partial class Connection
    {
        /// <summary>
        /// Adds five indexes to enderecos, each created only if absent. An exception from any step
        /// is handled by the catch, so the indexes after the failing one are not attempted in that
        /// run.
        /// </summary>
        private static void CriarIndiceEnderecos()
        {
            try
            {
                string strTabela = "enderecos";
                string strNomeIndice = "idx_NomeEndereco";
                string strNomeIndice02 = "idx_Bairro";
                string strNomeIndice03 = "idx_RegistroCidade";
                string strNomeIndice04 = "idx_RegistroEntidade";
                string strNomeIndice05 = "idx_RegistroEnderecoZTR";

                // A number in parentheses after a column builds a MySQL prefix index over only
                // that many leading characters: NomeEndereco(20) indexes the first 20, and
                // Bairro(10) below the first 10.
                if (VerificarIndices(strNomeIndice, strTabela) < 1)
                    _ = ExecutarComando($"CREATE INDEX {strNomeIndice} ON {Conexao.GetInstance().BancoDados}.{strTabela}(NomeEndereco(20));");

                if (VerificarIndices(strNomeIndice05, strTabela) < 1)
                    _ = ExecutarComando($"CREATE INDEX {strNomeIndice05} ON {Conexao.GetInstance().BancoDados}.{strTabela}(RegistroEnderecoZTR);");

                if (VerificarIndices(strNomeIndice02, strTabela) < 1)
                    _ = ExecutarComando($"CREATE INDEX {strNomeIndice02} ON {Conexao.GetInstance().BancoDados}.{strTabela}(Bairro(10));");

                if (VerificarIndices(strNomeIndice03, strTabela) < 1)
                    _ = ExecutarComando($"CREATE INDEX {strNomeIndice03} ON {Conexao.GetInstance().BancoDados}.{strTabela}(RegistroCidade);");

                if (VerificarIndices(strNomeIndice04, strTabela) < 1)
                    _ = ExecutarComando($"CREATE INDEX {strNomeIndice04} ON {Conexao.GetInstance().BancoDados}.{strTabela}(RegistroEntidade);");
            }
            catch (Exception ex)
            {
                _ = Auxiliar.RecuperarErro(ex);
            }
        }

        /// <summary>
        /// Replaces the old Celular_UNIQUE key with uq_Celular when the data allows it, then adds
        /// six plain indexes, each created only if absent.
        /// </summary>
        private static void CriaIndiceEntidades()
        {
            try
            {
                string strTabela = "entidades";
                string strNomeIndice = "idx_CpfCnpj";
                string strNomeIndice02 = "idx_RegistroEndereco";
                string strNomeIndice03 = "idx_NomeEntidade";
                string strNomeIndice04 = "idx_Celular";
                string strNomeIndice05 = "idx_RazaoSocial";
                string strNomeIndice06 = "idx_RegistroClienteZTR";
                string strChaveUnica;

                // The old key is dropped before the new one is checked, so after this step
                // Celular_UNIQUE is gone even if uq_Celular cannot be added.
                strChaveUnica = "Celular_UNIQUE";
                if (VerificarIndice(strChaveUnica, strTabela) > 0)
                    _ = ExecutarComando($"ALTER TABLE {Conexao.GetInstance().BancoDados}.{strTabela}  DROP index {strChaveUnica};");

                // The unique key is added only when VerificarDuplicidadeNumero returns 0 for
                // Celular and uq_Celular is not already there. MySQL rejects ADD UNIQUE when
                // existing rows already break it, and this check avoids sending such a statement.
                if (VerificarDuplicidadeNumero(strTabela, "Celular") == 0 &&
                    VerificarIndice("uq_Celular", strTabela) == 0)
                {
                    // The ALTER below names the table without the database prefix, so it depends
                    // on this USE having selected the database.
                    _ = ExecutarComando($"USE {Conexao.GetInstance().BancoDados};");
                    // Uniqueness covers the pair of columns, so the same Celular may appear more
                    // than once as long as DataHoraExclusao differs.
                    _ = ExecutarComando($"ALTER TABLE {strTabela} ADD UNIQUE uq_Celular(Celular, DataHoraExclusao);");
                }

                //criar CPF CNPJ
                if (VerificarIndices(strNomeIndice, strTabela) < 1)
                    _ = ExecutarComando($"CREATE INDEX {strNomeIndice} ON {Conexao.GetInstance().BancoDados}.{strTabela}(CpfCnpj);");

                //criar endereco
                if (VerificarIndices(strNomeIndice02, strTabela) < 1)
                    _ = ExecutarComando($"CREATE INDEX {strNomeIndice02} ON {Conexao.GetInstance().BancoDados}.{strTabela}(RegistroEndereco);");

                //criar nome
                if (VerificarIndices(strNomeIndice03, strTabela) < 1)
                    _ = ExecutarComando($"CREATE INDEX {strNomeIndice03} ON {Conexao.GetInstance().BancoDados}.{strTabela}(NomeEntidade(100));");

                //criar reg cliente ZTR
                if (VerificarIndices(strNomeIndice06, strTabela) < 1)
                    _ = ExecutarComando($"CREATE INDEX {strNomeIndice06} ON {Conexao.GetInstance().BancoDados}.{strTabela}(RegistroClienteZTR);");

                //criar Celular
                if (VerificarIndices(strNomeIndice04, strTabela) < 1)
                    _ = ExecutarComando($"CREATE INDEX {strNomeIndice04} ON {Conexao.GetInstance().BancoDados}.{strTabela}(Celular(15));");

                //criar razao social
                if (VerificarIndices(strNomeIndice05, strTabela) < 1)
                    _ = ExecutarComando($"CREATE INDEX {strNomeIndice05} ON {Conexao.GetInstance().BancoDados}.{strTabela}(RazaoSocial(50));");
            }
            catch (Exception ex)
            {
                _ = Auxiliar.RecuperarErro(ex);
            }
        }

        /// <summary>
        /// Adds six indexes to saidas, each created only if absent. With no try block, an exception
        /// stops the remaining steps and propagates to the caller.
        /// </summary>
        private static void CriarIndiceSaidas()
        {
            string strTabela = "saidas";
            string strNomeIndice = "idx_RegistroEntidade";
            string strNomeIndice02 = "idx_DataHoraSaida";
            string strNomeIndice03 = "idx_Observacao";
            string strNomeIndice04 = "idx_RegistroPedido";
            string strNomeIndice05 = "idx_RegistroEntregador";
            string strNomeIndice06 = "idx_RegistroPedidoZTR";

            if (VerificarIndices(strNomeIndice, strTabela) < 1)
                _ = ExecutarComando($"CREATE INDEX {strNomeIndice} ON {Conexao.GetInstance().BancoDados}.{strTabela}(RegistroEntidade);");

            if (VerificarIndices(strNomeIndice02, strTabela) < 1)
                _ = ExecutarComando($"CREATE INDEX {strNomeIndice02} ON {Conexao.GetInstance().BancoDados}.{strTabela}(DataHoraSaida);");

            if (VerificarIndices(strNomeIndice03, strTabela) < 1)
                _ = ExecutarComando($"CREATE INDEX {strNomeIndice03} ON {Conexao.GetInstance().BancoDados}.{strTabela}(Observacao(30));");

            if (VerificarIndices(strNomeIndice04, strTabela) < 1)
                _ = ExecutarComando($"CREATE INDEX {strNomeIndice04} ON {Conexao.GetInstance().BancoDados}.{strTabela}(RegistroPedido);");

            if (VerificarIndices(strNomeIndice05, strTabela) < 1)
                _ = ExecutarComando($"CREATE INDEX {strNomeIndice05} ON {Conexao.GetInstance().BancoDados}.{strTabela}(RegistroEntregador);");

            if (VerificarIndices(strNomeIndice06, strTabela) < 1)
                _ = ExecutarComando($"CREATE INDEX {strNomeIndice06} ON {Conexao.GetInstance().BancoDados}.{strTabela}(RegistroPedidoZTR);");
        }

        /// <summary>
        /// Adds four indexes to saidasitens, each created only if absent. Like CriarIndiceSaidas,
        /// it lets exceptions reach the caller.
        /// </summary>
        private static void CriarIndiceSaidasItens()
        {
            string strTabela = "saidasitens";
            string strNomeIndice = "idx_RegistroMercadoria";
            string strNomeIndice02 = "idx_RegistroTamanho";
            string strNomeIndice03 = "idx_RegistroUsuario";
            string strNomeIndice04 = "idx_RegistroItem";

            if (VerificarIndices(strNomeIndice, strTabela) < 1)
                _ = ExecutarComando($"CREATE INDEX {strNomeIndice} ON {Conexao.GetInstance().BancoDados}.{strTabela}(RegistroMercadoria);");

            // Only the first 10 characters of RegistroTamanho are indexed.
            if (VerificarIndices(strNomeIndice02, strTabela) < 1)
                _ = ExecutarComando($"CREATE INDEX {strNomeIndice02} ON {Conexao.GetInstance().BancoDados}.{strTabela}(RegistroTamanho(10));");

            if (VerificarIndices(strNomeIndice03, strTabela) < 1)
                _ = ExecutarComando($"CREATE INDEX {strNomeIndice03} ON {Conexao.GetInstance().BancoDados}.{strTabela}(RegistroUsuario);");

            if (VerificarIndices(strNomeIndice04, strTabela) < 1)
                _ = ExecutarComando($"CREATE INDEX {strNomeIndice04} ON {Conexao.GetInstance().BancoDados}.{strTabela}(RegistroItem);");
        }

        /// <summary>
        /// Adds four indexes to caixasmovimentacoes, each created only if absent. Exceptions go to
        /// RecuperarErro.
        /// </summary>
        private static void CriarIndiceCaixaMovimentacao()
        {
            try
            {
                string strTabela = "caixasmovimentacoes";
                string strNomeIndice = "idx_RegistroCaixaHistorico";
                string strNomeIndice02 = "idx_DataHoraMovimentacao";
                string strNomeIndice03 = "idx_RegistroFormaPagamento";
                string strNomeIndice04 = "idx_RegistroSaida";

                if (VerificarIndices(strNomeIndice, strTabela) < 1)
                    _ = ExecutarComando($"CREATE INDEX {strNomeIndice} ON {Conexao.GetInstance().BancoDados}.{strTabela}(RegistroCaixaHistorico);");

                if (VerificarIndices(strNomeIndice02, strTabela) < 1)
                    _ = ExecutarComando($"CREATE INDEX {strNomeIndice02} ON {Conexao.GetInstance().BancoDados}.{strTabela}(DataHoraMovimentacao);");

                if (VerificarIndices(strNomeIndice03, strTabela) < 1)
                    _ = ExecutarComando($"CREATE INDEX {strNomeIndice03} ON {Conexao.GetInstance().BancoDados}.{strTabela}(RegistroFormaPagamento);");

                if (VerificarIndices(strNomeIndice04, strTabela) < 1)
                    _ = ExecutarComando($"CREATE INDEX {strNomeIndice04} ON {Conexao.GetInstance().BancoDados}.{strTabela}(RegistroSaida);");
            }
            catch (Exception ex)
            {
                _ = Auxiliar.RecuperarErro(ex);
            }
        }

        private static void ImportarCSTs()
        {
            try
            {
                // When the table already has rows, the method returns at once, so the JSON file is
                // neither read nor deleted.
                if (ExisteRegistro("csts"))
                    return;

                Auxiliar.AtualizarLoading("Importando CSTs...");

                // The file must be ISO-8859-1 encoded. A missing file or failed deserialization
                // lands in the catch before any row is written, and the file is left in place.
                List<CST> listaCSTs = Auxiliar.Deserializar<List<CST>>(File.ReadAllText(path: Path.Combine(PathImportacao, "csts.json"), System.Text.Encoding.GetEncoding(name: "iso-8859-1")));
                foreach (CST cst in listaCSTs)
                {
                    // IndexOf gives the item's zero-based position, so the counter is 1-based. For
                    // example, the third of 50 items shows "(3/50)".
                    Auxiliar.AtualizarLoading($"Importando CSTs ({listaCSTs.IndexOf(cst) + 1}/{listaCSTs.Count})...");
                    // If a save fails partway, the rows already written remain. The file is not
                    // deleted, because the delete comes after the loop.
                    CSTsDAO.Gravar(cst);
                }

                //deleta o backup do servidor como os dados são importados do proprio
                if (File.Exists(Path.Combine(PathImportacao, "csts.json")) && !Parametros.IsDebug)
                    File.Delete(Path.Combine(PathImportacao, "csts.json"));
            }
            catch (Exception ex)
            {
                _ = Auxiliar.RecuperarErro(ex);
            }
        }

        /// <summary>
        /// Same flow as ImportarCSTs, applied to cfops.json and CFOPsDAO.
        /// </summary>
        private static void ImportarCFOPs()
        {
            try
            {
                // Any existing CFOP row makes the whole import skip.
                if (ExisteRegistro("cfops"))
                    return;

                Auxiliar.AtualizarLoading("Importando CFOPs...");

                List<CFOP> listaCFOPs = Auxiliar.Deserializar<List<CFOP>>(File.ReadAllText(path: Path.Combine(PathImportacao, "cfops.json"), System.Text.Encoding.GetEncoding(name: "iso-8859-1")));
                foreach (CFOP cfop in listaCFOPs)
                {
                    Auxiliar.AtualizarLoading($"Importando CFOPs ({listaCFOPs.IndexOf(cfop) + 1}/{listaCFOPs.Count})...");
                    CFOPsDAO.Gravar(cfop);
                }

                //deleta o backup do servidor como os dados são importados do proprio
                if (File.Exists(Path.Combine(PathImportacao, "cfops.json")) && !Parametros.IsDebug)
                    File.Delete(Path.Combine(PathImportacao, "cfops.json"));
            }
            catch (Exception ex)
            {
                _ = Auxiliar.RecuperarErro(ex);
            }
        }

        /// <summary>
        /// Same flow as the CST and CFOP imports, except that the target table is emptied and each
        /// unit code is trimmed before it is saved.
        /// </summary>
        private static void ImportarNCMsCESTsUnidades()
        {
            try
            {
                if (ExisteRegistro("NCMsCESTsUnidades"))
                    return;

                Auxiliar.AtualizarLoading("Importando Impostos...");

                // Reading and deserializing happen before the truncate, so a missing or bad file
                // leaves the table's contents untouched.
                List<NCMCESTUnidade> listaNCMsCESTsUnidades = Auxiliar.Deserializar<List<NCMCESTUnidade>>(File.ReadAllText(path: Path.Combine(PathImportacao, "ncmscestsunidades.json"), System.Text.Encoding.GetEncoding(name: "iso-8859-1")));

                // The table is emptied only after the file has loaded successfully.
                _ = ExecutarComando("TRUNCATE TABLE " + NCMsCESTsUnidadesDAO.NomeTabela);

                foreach (NCMCESTUnidade ncmCestUnidade in listaNCMsCESTsUnidades)
                {
                    Auxiliar.AtualizarLoading($"Importando Impostos ({listaNCMsCESTsUnidades.IndexOf(ncmCestUnidade) + 1}/{listaNCMsCESTsUnidades.Count})...");
                    // Surrounding whitespace is removed from CodigoUnidade before saving. A null
                    // CodigoUnidade throws here, which sends control to the catch and stops the
                    // remaining rows.
                    ncmCestUnidade.CodigoUnidade = ncmCestUnidade.CodigoUnidade.Trim();
                    NCMsCESTsUnidadesDAO.Gravar(ncmCestUnidade);
                }

                //deleta o backup do servidor como os dados são importados do proprio
                if (File.Exists(Path.Combine(PathImportacao, "ncmscestsunidades.json")) && !Parametros.IsDebug)
                    File.Delete(Path.Combine(PathImportacao, "ncmscestsunidades.json"));
            }
            catch (Exception ex)
            {
                _ = Auxiliar.RecuperarErro(ex);
            }
        }

        /// <summary>
        /// Reloads the city table whenever its row count differs from the list returned by
        /// Auxiliar.CarregarCidades, rather than only when the table is empty.
        /// </summary>
        private static void ImportarMunicipios()
        {
            try
            {
                int quantidadeCadastrada = CidadesDAO.MostrarQuantidadeCadastrada();
                List<Cidade> listaCidades = Auxiliar.CarregarCidades();

                // Reimport happens when the table is empty or its count differs from the list. For
                // example, 100 stored rows against a list of 102 triggers a full reload. A null
                // list makes the comparison true, but the inner check below then skips the work.
                if (quantidadeCadastrada == 0 || quantidadeCadastrada != listaCidades?.Count)
                {
                    Auxiliar.AtualizarLoading("Importando Municipios...");
                    // An empty or null list never clears the table, so existing cities survive
                    // when the source yields nothing.
                    if (listaCidades?.Count > 0)
                    {
                        // The table is cleared before the loop, so a failure partway through
                        // leaves only the cities written before it.
                        LimparTabela("Cidades");
                        foreach (Cidade cidade in listaCidades)
                        {
                            Auxiliar.AtualizarLoading($"Importando Cidades ({listaCidades.IndexOf(cidade) + 1}/{listaCidades.Count})...");
                            _ = CidadesDAO.Gravar(cidade, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ = Auxiliar.RecuperarErro(ex);
            }
        }
    }
}
