/*
 * Brings the local database schema up to date and seeds required rows, and imports reference data
 * from files. AtualizarBanco first reads the existing column list and runs adjustments. It then
 * reconciles tables, either from entity types through RecuperarTabela or from explicit CampoBD
 * lists through AtualizarTabela, and after that creates triggers and indexes. Only when a table is
 * reported as absent does it insert default users, opening hours, configuration, cash register and
 * price table; menu permissions, fiscal groups and payment shortcuts are rewritten on every call.
 * ImportarDados is a separate entry point that loads municipalities, CSTs, CFOPs and NCM/CEST/unit
 * data from files in a Downloads folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using Advanced.Domain.Entities;
using static Advanced.Domain.Entities.Atributos;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Estoque;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Fiscal;
using Advanced.Repository.Vendas;


namespace Advanced.Repository
{
    public static partial class Connection
    {


        /// <summary>
        /// Declares the EnvioDocumentosFiscais columns: an integer code, two DateTime stamps, and
        /// per-month counts and totals for NFe and NFCe documents. The first column is the only one
        /// passed true for the fourth and fifth CampoBD arguments, the same pattern the key column
        /// uses in AtualizarManifestosDestinatarios. Only the two DateTime columns also pass a
        /// sixth argument of true.
        /// </summary>
        private static void AtualizarEnvioDocumentosFiscais()
        {
            string cTabela = "EnvioDocumentosFiscais";
            List<CampoBD> campos = new List<CampoBD>
            {
                new CampoBD("CodigoEnvioFiscal", TipoCampo.Int, "", true, true),
                new CampoBD("EnviadoEm", TipoCampo.DateTime, "", false, false, true),
                new CampoBD("GeradoEm", TipoCampo.DateTime, "", false, false, true),
                new CampoBD("MesReferencia", TipoCampo.Int, ""),
                new CampoBD("QuantidadesNFeAutorizadas", TipoCampo.Int, ""),
                new CampoBD("QuantidadesNFCeAutorizadas", TipoCampo.Int, ""),
                new CampoBD("QuantidadesNFeCanceladas", TipoCampo.Int, ""),
                new CampoBD("QuantidadesNFCeCanceladas", TipoCampo.Int, ""),
                new CampoBD("QuantidadesNFeInutilizadas", TipoCampo.Int, ""),
                new CampoBD("QuantidadesNFCeInutilizadas", TipoCampo.Int, ""),
                new CampoBD("QuantidadesXmlsNFe", TipoCampo.Int, ""),
                new CampoBD("QuantidadesXmlsNFCe", TipoCampo.Int, ""),
                new CampoBD("QuantidadesXmlsFornecedor", TipoCampo.Int, ""),
                new CampoBD("TotalNFe", TipoCampo.Decimal, ""),
                new CampoBD("TotalNFCe", TipoCampo.Decimal, "")
            };
            // The whole column list is rebuilt and handed to AtualizarTabela on every call, so
            // adding a column here means appending one more CampoBD entry.
            AtualizarTabela(cTabela, campos);
        }

        /// <summary>
        /// Declares the ManifestosDestinatario table: an integer code marked like the other key
        /// columns, a Text column for the returned content and a DateTime for when the query ran.
        /// </summary>
        private static void AtualizarManifestosDestinatarios()
        {
            string cTabela = "ManifestosDestinatario";
            List<CampoBD> campos = new List<CampoBD>
            {
                new CampoBD("CodigoManifestacao", TipoCampo.Int, "", true, true),
                new CampoBD("Retorno", TipoCampo.Text, "", false, false),
                new CampoBD("DataHoraConsulta", TipoCampo.DateTime, "", false, false)
            };
            AtualizarTabela(cTabela, campos);
        }

        /// <summary>
        /// Runs the full upgrade in a fixed order: read existing fields, adjust, reconcile tables,
        /// add columns by hand, create triggers and indexes, then seed and migrate data. Seeding
        /// comes last so that every table it writes to has already been processed.
        /// </summary>
        public static void AtualizarBanco()
        {
            Auxiliar.AtualizarLoading("Recuperando Campos...");
            // Runs before any table is touched, so every later step sees the column list as it was
            // when the upgrade started.
            RecuperarListaCamposExistentes();
            Auxiliar.AtualizarLoading("Realizando Ajustes...");
            RealizarAjustes();
            // Each RecuperarTabela call pairs a table name with the entity type that describes its
            // columns. Parent tables such as Entradas, Saidas, NotasFiscais and Contas are listed
            // just before their item, payment or document tables.
            RecuperarTabela(UsuariosDAO.NomeTabela, typeof(Domain.Entities.Cadastros.Usuario));
            RecuperarTabela(LogSQLDAO.NomeTabela, typeof(LogSQL));
            RecuperarTabela(FormasPagamentoDAO.NomeTabela, typeof(Domain.Entities.Financeiro.FormaPagamento));
            RecuperarTabela(PermissoesMenuDAO.NomeTabela, typeof(PermissaoMenu));
            RecuperarTabela(ConfiguracoesDAO.NomeTabela, typeof(Configuracao));
            RecuperarTabela(CidadesDAO.NomeTabela, typeof(Domain.Entities.Cadastros.Cidade));
            RecuperarTabela(EntidadesDAO.NomeTabela, typeof(Domain.Entities.Cadastros.Entidade));
            RecuperarTabela(BalancasDAO.NomeTabela, typeof(Domain.Entities.Cadastros.Balanca));
            RecuperarTabela(ImpressorasDAO.NomeTabela, typeof(Domain.Entities.Cadastros.Impressora));
            RecuperarTabela(EnderecosDAO.NomeTabela, typeof(Domain.Entities.Cadastros.Endereco));
            RecuperarTabela(CaixasDAO.NomeTabela, typeof(Domain.Entities.Financeiro.Caixa));
            RecuperarTabela(MercadoriasDAO.NomeTabela, typeof(Domain.Entities.Cadastros.Mercadoria));
            RecuperarTabela(CategoriasDAO.NomeTabela, typeof(Domain.Entities.Cadastros.Categoria));
            RecuperarTabela(TabelasPrecoDAO.NomeTabela, typeof(Domain.Entities.Financeiro.TabelaPreco));
            RecuperarTabela(EntradasDAO.NomeTabela, typeof(Domain.Entities.Estoque.Entrada));
            RecuperarTabela(EntradasDAO.NomeTabelaItens, typeof(Domain.Entities.Estoque.Entrada.Item));
            RecuperarTabela(SaidasDAO.NomeTabela, typeof(Domain.Entities.Estoque.Saida));
            RecuperarTabela(SaidasDAO.NomeTabelaItens, typeof(Domain.Entities.Estoque.Saida.Item));
            RecuperarTabela(PromocoesDAO.NomeTabela, typeof(Domain.Entities.Cadastros.Promocao));
            RecuperarTabela(ContasDAO.NomeTabela, typeof(Domain.Entities.Financeiro.Conta));
            RecuperarTabela(ContasDocumentosDAO.NomeTabela, typeof(Domain.Entities.Financeiro.Conta.Documento));
            RecuperarTabela(HorariosFuncionamentoDAO.NomeTabela, typeof(Domain.Entities.HorarioFuncionamento));
            RecuperarTabela(ComplementosDAO.NomeTabela, typeof(Domain.Entities.Cadastros.Complemento));
            RecuperarTabela(ObservacoesDAO.NomeTabela, typeof(Domain.Entities.Cadastros.Observacao));
            RecuperarTabela(TiposComplementosDAO.NomeTabela, typeof(Domain.Entities.Cadastros.TipoComplemento));
            RecuperarTabela(OperadorasDAO.NomeTabela, typeof(Domain.Entities.Financeiro.Operadora));
            RecuperarTabela(ImpostosDAO.NomeTabela, typeof(Domain.Entities.Fiscal.Imposto));
            RecuperarTabela(NCMsCESTsUnidadesDAO.NomeTabela, typeof(Domain.Entities.Fiscal.NCMCESTUnidade));
            RecuperarTabela(NotasFiscaisDAO.NomeTabela, typeof(Domain.Entities.Fiscal.NotaFiscal));
            RecuperarTabela(NotasFiscaisDAO.NomeTabelaItens, typeof(Domain.Entities.Fiscal.NotaFiscal.Item));
            RecuperarTabela(NotasFiscaisDAO.NomeTabelaPagamentos, typeof(Domain.Entities.Fiscal.NotaFiscal.Pagamento));
            RecuperarTabela(CFOPsDAO.NomeTabela, typeof(Domain.Entities.Fiscal.CFOP));
            RecuperarTabela(GruposFiscaisDAO.NomeTabela, typeof(Domain.Entities.Fiscal.GrupoFiscal));
            RecuperarTabela(UnidadesDAO.NomeTabela, typeof(Domain.Entities.Fiscal.Unidade));
            RecuperarTabela(OperacoesDAO.NomeTabela, typeof(Domain.Entities.Fiscal.Operacao));
            RecuperarTabela(SenhasTicketsDAO.NomeTabela, typeof(Domain.Entities.Vendas.SenhaTickets));
            RecuperarTabela(CSTsDAO.NomeTabela, typeof(Domain.Entities.Fiscal.CST));
            // These names are string literals rather than DAO constants, so they must match the
            // names the rest of the code uses for the same tables.
            RecuperarTabela("Bairros", typeof(Domain.Entities.Cadastros.Bairro));
            RecuperarTabela(HorariosFuncionamentoVellaVikDAO.NomeTabela, typeof(Domain.Entities.HorarioFuncionamentoVellaVik));
            RecuperarTabela(PlanosContasDAO.NomeTabela, typeof(Domain.Entities.Financeiro.PlanoConta));
            RecuperarTabela(CredenciadorasDAO.NomeTabela, typeof(Domain.Entities.Fiscal.Credenciadora));
            RecuperarTabela("CaixasHistorico", typeof(Domain.Entities.Financeiro.Caixa.Historico));
            RecuperarTabela("CaixasMovimentacoes", typeof(Domain.Entities.Financeiro.Caixa.Movimentacao));
            RecuperarTabela("MercadoriasEstoque", typeof(Domain.Entities.Cadastros.MercadoriaEstoque));
            RecuperarTabela("MercadoriasTamanhos", typeof(Domain.Entities.Cadastros.MercadoriaTamanho));
            RecuperarTabela("CategoriasTamanhos", typeof(Domain.Entities.Cadastros.CategoriaTamanho));
            RecuperarTabela("CategoriasGrupos", typeof(Domain.Entities.Cadastros.CategoriaGrupo));
            RecuperarTabela("PromocoesMercadorias", typeof(Domain.Entities.Cadastros.PromocaoMercadoria));

            // Tables with no entity type, mostly association tables for commands, deliveries,
            // categories and merchandise, get their columns from explicit lists such as the one in
            // AtualizarEnvioDocumentosFiscais.
            AtualizarImpostosGruposFiscais();
            AtualizarTabelasPrecoMercadorias();
            AtualizarComandas();
            AtualizarComandasItens();
            AtualizarComandasItensMercadorias();
            AtualizarComandasItensComplementos();
            AtualizarComandasItensObservacoes();
            AtualizarDeliverys();
            AtualizarDeliverysItens();
            AtualizarDeliverysItensMercadorias();
            AtualizarDeliverysItensComplementos();
            AtualizarDeliverysItensObservacoes();
            AtualizarSaidasItensMercadorias();
            AtualizarSaidasItensComplementos();
            AtualizarSaidasItensObservacoes();
            AtualizarCategoriasTiposComplementos();
            AtualizarMercadoriasAdicionais();
            AtualizarCategoriasObservacoes();
            AtualizarMercadoriasComplementos();
            AtualizarMercadoriasObservacoes();
            AtualizarComandasCadastradas();
            AtualizarRegistrosSincronizacao();
            AtualizarPromocoesDias();
            AtualizarFormasPagamentoOperadoras();
            AtualizarMercadoriasFichaTecnica();
            AtualizarAbatimentos();
            AtualizarAbatimentosFinalizados();
            AtualizarManifestosDestinatarios();
            AtualizarEnvioDocumentosFiscais();
            // Triggers and indexes are created only after every table step above has run, so the
            // tables they refer to have already been processed.
            CriarTriggerEstoque();
            CriarTriggerEstoquePrevisao();
            CriarIndiceNotasFiscais();
            CriarIndiceNotasFiscaisItens();
            CriarIndiceNotasFiscaisPagamentos();
            CriarIndiceContas();
            CriarIndiceContasDocumentos();
            CriarIndiceEnderecos();
            CriaIndiceEntidades();
            CriarIndiceSaidas();
            CriarIndiceSaidasItens();
            CriarIndiceCaixaMovimentacao();

            #region Criar Registros Obrigatórios

            Auxiliar.AtualizarLoading("Verificando Dados");

            // Takes the first word of the configured client name in upper case, for example "maria
            // silva" becomes "MARIA". An empty name yields an empty string, which the checks below
            // use to skip the second user.
            var cNomeCliente = Domain.Entities.Parametros.Configuracao.NomeCliente.Split(' ')[0].ToUpper();

            // Users are seeded only when the Usuarios table is reported as absent, so existing
            // installations keep their users.
            if (VerificarExistenciaTabela(UsuariosDAO.NomeTabela) == false)
            {
                var nomeMaster = Domain.Entities.Parametros.NOME_USUARIO;

                Domain.Entities.Cadastros.Usuario oUsuarioMaster = new Domain.Entities.Cadastros.Usuario
                {
                    NomeUsuario = nomeMaster,
                    SenhaUsuario = new Criptografia().Encriptografar(Domain.Entities.Parametros.SENHA_USUARIO),
                    CaixaPadrao = new Domain.Entities.Financeiro.CaixaMin() { CodigoCaixa = 1 }
                };

                UsuariosDAO.Gravar(oUsuarioMaster);
                // The code is set by hand after Gravar, on the assumption that the master user is
                // the first row written and receives code 1. GravarConfiguracoes then uses that
                // code.
                oUsuarioMaster.CodigoUsuario = 1;
                UsuariosDAO.GravarConfiguracoes(oUsuarioMaster);

                // A second user named after the client is created only when that first word is
                // non-blank and differs from the master user name. Its password is the encrypted
                // form of the name itself.
                if ((cNomeCliente != Domain.Entities.Parametros.NOME_USUARIO) && (string.IsNullOrWhiteSpace(cNomeCliente) == false))
                {
                    Domain.Entities.Cadastros.Usuario oUsuarioGestor = new Domain.Entities.Cadastros.Usuario
                    {
                        NomeUsuario = cNomeCliente,
                        SenhaUsuario = new Criptografia().Encriptografar(cNomeCliente),
                        CaixaPadrao = new Domain.Entities.Financeiro.CaixaMin() { CodigoCaixa = 1 }
                    };

                    UsuariosDAO.Gravar(oUsuarioGestor);
                    // This user is assumed to receive code 2, and the permission step further down
                    // also writes to code 2 under the same name condition.
                    oUsuarioGestor.CodigoUsuario = 2;
                    UsuariosDAO.GravarConfiguracoes(oUsuarioGestor);

                    // The saved configuration switches the logged-in user to code 2. It stores the
                    // client name as the plain password, which matches the encrypted password
                    // written for that user.
                    Domain.Entities.Parametros.Configuracao.CodigoUsuario = 2;
                    Domain.Entities.Parametros.Configuracao.SenhaUsuario = cNomeCliente;
                    Auxiliar.GravarConfiguracoesRegistro();
                }
            }

            if (VerificarExistenciaTabela(HorariosFuncionamentoDAO.NomeTabela) == false)
            {
                // Writes seven rows, one for each day code from 0 through 6, with every other
                // field left at its default.
                for (int nDia = 0; nDia <= 6; nDia++)
                {
                    HorariosFuncionamentoDAO.Gravar(new Domain.Entities.HorarioFuncionamento
                    {
                        DiaSemana = new Domain.Entities.DiaSemana { CodigoDiaSemana = nDia }
                    });
                }
            }

            if (VerificarExistenciaTabela(HorariosFuncionamentoVellaVikDAO.NomeTabela) == false)
            {
                // Writes two rows per day with RegistroItem 1 and 2, which gives 14 rows for the
                // week.
                for (int nDia = 0; nDia <= 6; nDia++)
                {
                    HorariosFuncionamentoVellaVikDAO.Gravar(new Domain.Entities.HorarioFuncionamentoVellaVik
                    {
                        DiaSemana = new Domain.Entities.DiaSemana { CodigoDiaSemana = nDia },
                        RegistroItem = 1
                    });

                    HorariosFuncionamentoVellaVikDAO.Gravar(new Domain.Entities.HorarioFuncionamentoVellaVik
                    {
                        DiaSemana = new Domain.Entities.DiaSemana { CodigoDiaSemana = nDia },
                        RegistroItem = 2
                    });
                }
            }

            if (VerificarExistenciaTabela(ConfiguracoesDAO.NomeTabela) == false)
            {
                // Price table code 1 matches the single default price table created further down
                // when that table is absent.
                Domain.Entities.Parametros.Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco = 1;
                // Stored as text using DateTime.ToString, so the format follows the current
                // culture.
                Domain.Entities.Parametros.Configuracao.DataHoraUltimoAcesso = DateTime.Now.ToString();
                ConfiguracoesDAO.Gravar(true);
            }

            // Configuration is reloaded only when a client CPF/CNPJ is already set. An empty value
            // skips the reload.
            if (Domain.Entities.Parametros.Configuracao.CpfCnpjCliente.Equals(string.Empty) == false)
            {
                Auxiliar.AtualizarLoading("Verificando Sistema...");
                ConfiguracoesDAO.Recuperar();
            }

            if (VerificarExistenciaTabela(CaixasDAO.NomeTabela) == false)
            {
                // The default cash register is the one the seeded users refer to through
                // CodigoCaixa = 1.
                CaixasDAO.Gravar(new Domain.Entities.Financeiro.Caixa { NomeCaixa = "Caixa" }, false);
            }

            // Runs on every call: each listed user gets GravarSemAlterar with the menu list
            // exactly as RecuperarMenus returned it. The flags are only switched on after this
            // loop, so this step does not see them.
            List<PermissaoMenu> lstMenus = Auxiliar.RecuperarMenus();

            foreach (Domain.Entities.Cadastros.Usuario oUsuario in UsuariosDAO.Listar())
            {
                PermissoesMenuDAO.GravarSemAlterar(lstMenus, oUsuario);
            }

            // Every menu in the list is then granted all four permissions and written for user 1.
            // The same list instances are modified in place.
            for (int nCont = 0; nCont < lstMenus.Count; nCont++)
            {
                lstMenus[nCont].isVisualizar = lstMenus[nCont].isAlterar = lstMenus[nCont].isExcluir = lstMenus[nCont].isNovoRegistro = true;
            }
            PermissoesMenuDAO.Gravar(lstMenus, new Domain.Entities.Cadastros.Usuario() { CodigoUsuario = 1 });

            // Mirrors the earlier name check, using Trim instead of IsNullOrWhiteSpace. It runs on
            // every call, so user 2 regains full permissions even on existing databases.
            if ((cNomeCliente != Domain.Entities.Parametros.NOME_USUARIO) && (cNomeCliente.Trim().Equals(string.Empty) == false))
            {
                PermissoesMenuDAO.Gravar(lstMenus, new Domain.Entities.Cadastros.Usuario() { CodigoUsuario = 2 });
            }

            if (VerificarExistenciaTabela(TabelasPrecoDAO.NomeTabela) == false)
            {
                TabelasPrecoDAO.Gravar(new Domain.Entities.Financeiro.TabelaPreco { NomeTabelaPreco = "Tabela de Preço" }, false);
            }

            // When the category table has no RegistroImpressoraDelivery field, the concatenated
            // statement becomes UPDATE on that table setting
            // RegistroImpressoraDelivery=RegistroImpressora. This copies each category's printer
            // into the delivery printer column. The check runs after RecuperarTabela has processed
            // the category table.
            if (!VerificarExistenciaCampo(CategoriasDAO.NomeTabela, "RegistroImpressoraDelivery"))
            {
                string cSql = $"UPDATE {CategoriasDAO.NomeTabela} SET Registro" + "ImpressoraDelivery=" + $"Registro{"Impressora"}";
                ExecutarComando(cSql);
            }

            // Migrates the old category–complement links into category–complement-type links, then
            // drops the old table so the migration runs only once.
            if (VerificarExistenciaTabela("CategoriasComplementos"))
            {
                Dictionary<int, List<int>> oDicionario = new Dictionary<int, List<int>>();
                // The rows are grouped by category code. For example, rows (1,10), (1,11) and
                // (2,10) become {1: [10, 11], 2: [10]}.
                DataTable tblComplementos = (DataTable)ExecutarComando("SELECT * FROM CategoriasComplementos", TipoComando.ExecuteDataTable);

                foreach (DataRow oLinha in tblComplementos.Rows)
                {
                    int nCodigoCategoria = Auxiliar.IsInt(oLinha["RegistroCategoria"].ToString());
                    int nCodigoComplemento = Auxiliar.IsInt(oLinha["RegistroComplemento"].ToString());

                    List<int> lstComplementos = new List<int>();
                    // Reuses the category's existing list when there is one. Assigning it back
                    // through the indexer covers both the new and the reused case.
                    if (oDicionario.ContainsKey(nCodigoCategoria))
                    {
                        lstComplementos = oDicionario[nCodigoCategoria];
                    }
                    lstComplementos.Add(nCodigoComplemento);

                    oDicionario[nCodigoCategoria] = lstComplementos;
                }

                foreach (var nCategoria in oDicionario.Keys)
                {
                    foreach (var nComplemento in oDicionario[nCategoria])
                    {
                        // Each complement is loaded to find its type. Two complements of the same
                        // type in one category therefore cause two calls with the same category
                        // and type pair.
                        var oComplemento = ComplementosDAO.Recuperar(nComplemento);
                        CategoriasDAO.GravarCategoriaTipoComplemento(nCategoria, oComplemento.TipoComplemento.CodigoTipoComplemento);
                    }
                }

                // An exception anywhere above leaves the old table in place, so the whole
                // migration is tried again on the next call.
                ExecutarComando("DROP TABLE CategoriasComplementos");
            }

            #endregion

            #region Grupos Fiscais

            // Called on every upgrade, not only when the fiscal group table is first created.
            InserirGruposFiscais();

            #endregion

            #region Ajuste Campos

            // Assigns shortcut letters to payment forms 1 to 6 and to the one named Pic Pay. The
            // ifnull(Atalho,'') = '' filter touches only null or empty shortcuts, so user-chosen
            // letters survive and repeated runs change nothing.
            if (VerificarExistenciaTabela("FormasPagamento"))
            {
                ExecutarComando("UPDATE FormasPagamento SET Atalho = 'D' WHERE CodigoFormaPagamento = 1 AND ifnull(Atalho,'') = ''");
                ExecutarComando("UPDATE FormasPagamento SET Atalho = 'Q' WHERE CodigoFormaPagamento = 2 AND ifnull(Atalho,'') = ''");
                ExecutarComando("UPDATE FormasPagamento SET Atalho = 'E' WHERE CodigoFormaPagamento = 3 AND ifnull(Atalho,'') = ''");
                ExecutarComando("UPDATE FormasPagamento SET Atalho = 'C' WHERE CodigoFormaPagamento = 4 AND ifnull(Atalho,'') = ''");
                ExecutarComando("UPDATE FormasPagamento SET Atalho = 'T' WHERE CodigoFormaPagamento = 5 AND ifnull(Atalho,'') = ''");
                ExecutarComando("UPDATE FormasPagamento SET Atalho = 'V' WHERE CodigoFormaPagamento = 6 AND ifnull(Atalho,'') = ''");
                ExecutarComando("UPDATE FormasPagamento SET Atalho = 'P' WHERE NomeFormaPagamento = 'Pic Pay' AND ifnull(Atalho,'') = ''");
            }

            AtualizarPromocoes();

            #endregion
        }

        /// <summary>
        /// Reads import files from the Downloads folder under the application's base directory.
        /// Every exception, including the one raised for an empty folder, is passed to
        /// RecuperarErro instead of propagating.
        /// </summary>
        public static void ImportarDados()
        {
            try
            {
                // PathImportacao is assigned before any of the import calls run.
                PathImportacao = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Downloads");

                // Zero files raises an error that stops the import. A missing folder makes
                // GetFiles throw, and that is caught below as well.
                if (Directory.GetFiles(PathImportacao).Length == 0)
                    throw new InvalidOperationException("Arquivos de importação não Encontrados");

                // The imports run in sequence, so an exception in one skips all the ones after it.
                ImportarMunicipios();
                ImportarCSTs();
                ImportarCFOPs();
                ImportarNCMsCESTsUnidades();
            }
            catch (Exception E)
            {
                // The second argument is passed as true for every failure, including the
                // empty-folder case raised above.
                Auxiliar.RecuperarErro(E, true);
            }
        }
    }
}
