/*
 * Loads and saves the application's single settings row, the row with CodigoConfiguracao 1 in the
 * Configuracoes table, and keeps it in the shared static Parametros.Configuracao. Recuperar reads
 * the row through Definir, decrypts three text fields through Criptografia, swaps the code-only
 * reference objects for full records from other DAOs, and fills in a default week of opening hours
 * when none are stored. Gravar works the other way: it validates, saves the opening hours,
 * encrypts those three fields in place, writes every column, and then decrypts them again. The
 * remaining static methods run smaller reads and updates against the same table and related data:
 * registered comandas, table sizes, the cover blob, the NFC-e link columns, the sent-documents
 * flag and the certificate expiry window.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Domain.Entities.Utils;
using Advanced.Domain.Entities.Utils.Extensions;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Fiscal;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Advanced.Repository
{
    /// <summary>
    /// Has no instance state; every method is static, and most of them read or write the shared
    /// Parametros.Configuracao object, so the order of calls matters: Recuperar must have filled it
    /// before Gravar or the other readers use it.
    /// </summary>
    public class ConfiguracoesDAO
    {
        /// <summary>
        /// Used to build the table name in most of the SQL below. AtualizarEnvioAutomatico writes
        /// the table name directly instead of using this property.
        /// </summary>
        public static string NomeTabela { get; } = "Configuracoes";

        /// <summary>
        /// Builds a fresh Configuracao from one row. Most foreign keys become stub objects that
        /// hold only their code, such as TabelaPrecoPadrao, the two operations and the goods;
        /// Recuperar later replaces some of these stubs with full records. CidadePadrao is loaded
        /// at once through CidadesDAO, so calling this method already runs further queries.
        /// </summary>
        private static Configuracao Definir(DataRow dr)
        {
            // The license date, the last-access value and Permissoes are copied here as stored,
            // and only Recuperar decrypts them. Logomarca and Capa are blobs decoded as UTF-8
            // text; a database NULL fails the byte[] cast, so an empty array is used and the
            // property becomes an empty string. Boolean columns are read three different ways
            // (GetDataRowProperty<bool>, Auxiliar.IsBool on the column's string, and
            // Conversores.ToBool), so when changing a column, check how its reader converts the
            // stored value.
            var conf = new Configuracao
            {
                CodigoConfiguracao = dr.GetDataRowProperty<int>("CodigoConfiguracao"),
                VersaoSistema = dr.GetDataRowProperty<string>("VersaoSistema"),
                DataExpiracaoLicenca = dr.GetDataRowProperty<string>("DataExpiracaoLicenca"),
                CpfCnpjCliente = dr.GetDataRowProperty<string>("CpfCnpjCliente"),
                DataHoraUltimoAcesso = dr.GetDataRowProperty<string>("DataHoraUltimoAcesso"),
                NomeCliente = dr.GetDataRowProperty<string>("NomeCliente"),
                ComandaInicial = dr.GetDataRowProperty<int>("ComandaInicial"),
                ComandaFinal = dr.GetDataRowProperty<int>("ComandaFinal"),
                TabelaPrecoPadrao = new TabelaPreco { CodigoTabelaPreco = dr.GetDataRowProperty<int>("RegistroTabelaPrecoPadrao") },
                isSolicitarNomeClienteComanda = dr.GetDataRowProperty<bool>("isSolicitarNomeClienteComanda"),
                isUtilizarCodigoPesquisa = dr.GetDataRowProperty<bool>("isUtilizarCodigoPesquisa"),
                isTaxaServicoOpcional = dr.GetDataRowProperty<bool>("isTaxaServicoOpcional"),
                TempoExclusaoItemMobile = dr.GetDataRowProperty<int>("TempoExclusaoItemMobile"),
                isUtilizarNomeMesa = dr.GetDataRowProperty<bool>("isUtilizarNomeMesa"),
                isUtilizarDelivery = dr.GetDataRowProperty<bool>("isUtilizarDelivery"),
                isUtilizarAbatimentoDelivery = dr.GetDataRowProperty<bool>("isUtilizarAbatimentoDelivery"),
                Logomarca = Encoding.UTF8.GetString(dr["Logomarca"] as byte[] ?? Array.Empty<byte>()),
                Capa = Encoding.UTF8.GetString(dr["Capa"] as byte[] ?? Array.Empty<byte>()),
                isExibirOpcaoComandas = dr.GetDataRowProperty<bool>("isExibirOpcaoComandas"),
                isUtilizarNovasComandas = dr.GetDataRowProperty<bool>("isUtilizarNovasComandas"),
                isExibirOpcaoConferenciaFinalizacao = dr.GetDataRowProperty<bool>("isExibirOpcaoConferenciaFinalizacao"),
                MercadoriaSelfService = new Domain.Entities.Cadastros.Mercadoria
                {
                    CodigoMercadoria = dr.GetDataRowProperty<int>("RegistroMercadoriaSelfService"),
                    TamanhoPadrao = new Domain.Entities.Cadastros.Mercadoria.Tamanho
                    {
                        CodigoTamanho = dr.GetDataRowProperty<string>("RegistroTamanhoMercadoriaSelfService")
                    }
                },
                isProcurarComandaLivre = dr.GetDataRowProperty<bool>("isProcurarComandaLivre"),
                isUtilizarBalcao = dr.GetDataRowProperty<bool>("isUtilizarBalcao"),
                TaxaEntregaDelivery = dr.GetDataRowProperty<decimal>("TaxaEntregaDelivery"),
                Endereco = dr.GetDataRowProperty<string>("Endereco"),
                Bairro = dr.GetDataRowProperty<string>("Bairro"),
                Numero = dr.GetDataRowProperty<string>("Numero"),
                Complemento = dr.GetDataRowProperty<string>("Complemento"),
                RazaoSocial = dr.GetDataRowProperty<string>("RazaoSocial"),
                Telefone = dr.GetDataRowProperty<string>("Telefone"),
                CEP = dr.GetDataRowProperty<string>("CEP"),
                Permissoes = dr.GetDataRowProperty<string>("Permissoes"),
                CidadePadrao = CidadesDAO.Recuperar(dr.GetDataRowProperty<int>("RegistroCidadePadrao")),
                isExibirInicialClienteComandas = dr.GetDataRowProperty<bool>("isExibirInicialClienteComandas"),
                isUtilizarTickets = dr.GetDataRowProperty<bool>("isUtilizarTickets"),
                SenhaTickets = dr.GetDataRowProperty<string>("SenhaTickets"),
                isUtilizarPDV = dr.GetDataRowProperty<bool>("isUtilizarPDV"),
                CRT = dr.GetDataRowProperty<int>("CRT"),
                InscricaoEstadual = dr.GetDataRowProperty<string>("InscricaoEstadual"),
                InscricaoMunicipal = dr.GetDataRowProperty<string>("InscricaoMunicipal"),
                CNAE = dr.GetDataRowProperty<string>("CNAE"),
                isUtilizarNFCe = dr.GetDataRowProperty<bool>("isUtilizarNFCe"),
                AmbienteNF = dr.GetDataRowProperty<Configuracao.Ambiente>("AmbienteNF"),
                CSCToken = dr.GetDataRowProperty<string>("CSCToken"),
                IDToken = dr.GetDataRowProperty<string>("IDToken"),
                TextoParaInutilizar = dr.GetDataRowProperty<string>("TextoParaInutilizar"),
                TextoParaCancelar = dr.GetDataRowProperty<string>("TextoParaCancelar"),
                NomeCertificado = dr.GetDataRowProperty<string>("NomeCertificado"),
                OperacaoPadraoVenda = new OperacaoMin
                {
                    CodigoOperacao = dr.GetDataRowProperty<int>("RegistroOperacaoPadraoVenda")
                },
                OperacaoPadraoCompra = new OperacaoMin
                {
                    CodigoOperacao = dr.GetDataRowProperty<int>("RegistroOperacaoPadraoCompra")
                },
                UltimoNumeroNotaFiscal = dr.GetDataRowProperty<int>("UltimoNumeroNotaFiscal"),
                isExibirPerguntaImpressaoDANFCe = dr.GetDataRowProperty<bool>("isExibirPerguntaImpressaoDANFCe"),
                MercadoriaTaxaGarcom = new Domain.Entities.Cadastros.Mercadoria
                {
                    CodigoMercadoria = dr.GetDataRowProperty<int>("RegistroMercadoriaTaxaGarcom")
                },
                MercadoriaTaxaEntrega = new Domain.Entities.Cadastros.Mercadoria
                {
                    CodigoMercadoria = dr.GetDataRowProperty<int>("RegistroMercadoriaTaxaEntrega")
                },
                EmailContador = dr.GetDataRowProperty<string>("EmailContador"),
                EmailCopiaEnvioDocumentos = dr.GetDataRowProperty<string>("EmailCopiaEnvioDocumentos"),
                DocumentosEnvioContador = dr.GetDataRowProperty<string>("DocumentosEnvioContador"),
                isExportarNFCeSintegra = dr.GetDataRowProperty<bool>("isExportarNFCeSintegra"),
                isExportarXMLModelo55 = dr.GetDataRowProperty<bool>("isExportarXMLModelo55"),
                isUtilizarClienteDelivery = dr.GetDataRowProperty<bool>("isUtilizarClienteDelivery"),
                NovidadesClienteDelivery = dr.GetDataRowProperty<string>("NovidadesClienteDelivery"),
                CodigoEmpresaAlimentare = dr.GetDataRowProperty<int>("CodigoEmpresaAlimentare"),
                MarkupPadrao = dr.GetDataRowProperty<decimal>("MarkupPadrao"),
                ValorMinimoCompraClienteDelivery = dr.GetDataRowProperty<decimal>("ValorMinimoCompraClienteDelivery"),
                isUtilizarOpcaoRetiradaEstabelecimento = Auxiliar.IsBool(dr["isUtilizarOpcaoRetiradaEstabelecimento"].ToString()),
                isRealizarBackupDiario = Auxiliar.IsBool(dr["isRealizarBackupDiario"].ToString()),
                isExibirHistoricoCaixaFrenteCaixa = Auxiliar.IsBool(dr["isExibirHistoricoCaixaFrenteCaixa"].ToString()),
                TempoSoneca = dr.GetDataRowProperty<int>("TempoSoneca"),
                isImprimirDescricaoAcrescimoConferencia = Auxiliar.IsBool(dr["isImprimirDescricaoAcrescimoConferencia"].ToString()),
                PrevisaoEntregaInicial = dr.GetDataRowProperty<int>("PrevisaoEntregaInicial"),
                PrevisaoEntregaFinal = dr.GetDataRowProperty<int>("PrevisaoEntregaFinal"),
                isBloquearComandaImpressaoConferencia = Auxiliar.IsBool(dr["isBloquearComandaImpressaoConferencia"].ToString()),
                TaxaGarcom = dr.GetDataRowProperty<decimal>("TaxaGarcom"),
                MercadoriaCouvertArtistico = new Domain.Entities.Cadastros.Mercadoria
                {
                    CodigoMercadoria = dr.GetDataRowProperty<int>("RegistroMercadoriaCouvertArtistico"),
                    TamanhoPadrao = new Domain.Entities.Cadastros.Mercadoria.Tamanho
                    {
                        CodigoTamanho = dr.GetDataRowProperty<string>("RegistroTamanhoMercadoriaCouvertArtistico")
                    }
                },
                isNaoImprimirNadaNFCeContingencia = Auxiliar.IsBool(dr["isNaoImprimirNadaNFCeContingencia"].ToString()),
                isNaoImprimirValorTotalAcrescimoConferencia = Auxiliar.IsBool(dr["isNaoImprimirValorTotalAcrescimoConferencia"].ToString()),
                isExibirColunaComplementosObservacoesItensFrenteCaixa = Auxiliar.IsBool(dr["isExibirColunaComplementosObservacoesItensFrenteCaixa"].ToString()),
                InformacaoComplementarPadraoNotaFiscalModelo55 = dr.GetDataRowProperty<string>("InformacaoComplementarPadraoNotaFiscalModelo55"),
                IsSolicitarComandaBalanca = Auxiliar.IsBool(dr["IsSolicitarComandaBalanca"].ToString()),
                DiretorioEsquemasValidacao = dr.GetDataRowProperty<string>("DiretorioEsquemasValidacao"),
                NumeroCertificado = dr.GetDataRowProperty<string>("NumeroCertificado"),
                ValidadeCertificado = dr.GetDataRowProperty<DateTime>("ValidadeCertificado"),
                IsImprimirDanfceMinimo = Auxiliar.IsBool(dr["IsImprimirDanfceMinimo"].ToString()),
                RodapeImpressaoConferencia = dr.GetDataRowProperty<string>("RodapeImpressaoConferencia"),
                CouvertArtistico = dr.GetDataRowProperty<decimal>("CouvertArtistico"),
                ImprimirConferenciaDeliveryAutomaticamente = dr.GetDataRowProperty<bool>("ImprimirConferenciaDeliveryAutomaticamente"),
                ExportarNotasCanceladas = Auxiliar.IsBool(dr["ExportarNotasCanceladas"].ToString()),
                NomeLicenciado = dr.GetDataRowProperty<string>("NomeLicenciado"),
                IsEnvioNotaOffline = Auxiliar.IsBool(dr["IsEnvioNotaOffline"].ToString()),
                LinkConsulta = dr.GetDataRowProperty<string>("LinkConsulta"),
                LinkQRCode = dr.GetDataRowProperty<string>("LinkQRCode"),
                DesconsiderarPrecoCusto = Auxiliar.IsBool(dr["DesconsiderarPrecoCusto"].ToString()),
                useNT2015_2 = Auxiliar.IsBool(dr["useNT2015_2"].ToString()),
                PossuiIntegracoes = Auxiliar.IsBool(dr["PossuiIntegracoes"].ToString()),
                ConsiderarGrupoCategoria = Auxiliar.IsBool(dr["ConsiderarGrupoCategoria"].ToString()),
                isUtitlizarCredenciadora = Auxiliar.IsBool(dr["isUtitlizarCredenciadora"].ToString()),
                isExibirSubTotalPedido = Auxiliar.IsBool(dr["isExibirSubTotalPedido"].ToString()),
                isEnvioDocumentosFiscaisAutomatico = Conversores.ToBool(dr["isEnvioDocumentosFiscaisAutomatico"]),
                isImpressaoAgrupada = Auxiliar.IsBool(dr["isImpressaoAgrupada"].ToString()),
                isCopiarInfoItens = Auxiliar.IsBool(dr["isCopiarInfoItens"].ToString())
            };

            // Only the month number of the local clock is passed, with no year. For example, any
            // date in March looks up month 3.
            var mesAtual = DateTime.Now;
            // The flag is true only when a record exists for the month and its EnviadoEm is set.
            // If there is no record, the null-conditional yields null, null != null is false, and
            // the flag is false.
            conf.isDocumentosEnviado = EnvioDocumentosFiscaisDAO.ObterPorMes(mesAtual.Month)?.EnviadoEm != null;

            return conf;
        }

        /// <summary>
        /// Reads only three columns and runs no further queries, unlike Definir, so it suits
        /// callers that need identity and version without the full load.
        /// </summary>
        private static ConfiguracaoMin DefinirMin(DataRow dr)
        {
            return new ConfiguracaoMin
            {
                CodigoConfiguracao = dr.GetDataRowProperty<int>("CodigoConfiguracao"),
                VersaoSistema = dr.GetDataRowProperty<string>("VersaoSistema"),
                CpfCnpjCliente = dr.GetDataRowProperty<string>("CpfCnpjCliente")
            };
        }

        /// <summary>
        /// Replaces Parametros.Configuracao with the stored row and resolves its references,
        /// returning nothing. Any exception goes to Auxiliar.RecuperarErro and is swallowed, so a
        /// failure after the object has been replaced leaves a partly resolved configuration in
        /// place. If no row exists, nothing changes.
        /// </summary>
        public static void Recuperar()
        {
            // The column name is an interpolated string literal, so the query always targets row
            // 1, the same key that Gravar and the update methods use.
            string comando = $"SELECT * FROM {NomeTabela} WHERE {"CodigoConfiguracao"}=1";

            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(comando, Connection.TipoComando.ExecuteDataTable);

                // With an empty table, the existing Parametros.Configuracao is left as it was.
                if (dt.Rows.Count > 0)
                {
                    // The version held in memory before the reload is kept and written back after
                    // Definir, so the stored VersaoSistema column never replaces the running one.
                    // Parametros.Configuracao must already be non-null here, because it is read
                    // before it is replaced.
                    string versaoSistema = Parametros.Configuracao.VersaoSistema;
                    // The whole object is swapped. Any in-memory setting that Definir does not
                    // read is reset to whatever the new object holds.
                    Parametros.Configuracao = Definir(dt.Rows[0]);
                    Parametros.Configuracao.VersaoSistema = versaoSistema;
                    Parametros.Configuracao.DataExpiracaoLicenca = new Criptografia().Descriptografar(Parametros.Configuracao.DataExpiracaoLicenca);
                    // Days left are the parsed expiry minus now, truncated toward zero by the int
                    // cast, plus one. For example, an expiry 10.25 days ahead gives 10 + 1 = 11,
                    // and one 0.25 days in the past gives 0 + 1 = 1. It takes a full day past
                    // expiry to reach 0 (-1.25 → -1 + 1).
                    Parametros.QuantidadeDiasLicenca = (int)((Auxiliar.IsDate(Parametros.Configuracao.DataExpiracaoLicenca) - DateTime.Now).TotalDays) + 1;
                    Parametros.Configuracao.DataHoraUltimoAcesso = new Criptografia().Descriptografar(Parametros.Configuracao.DataHoraUltimoAcesso);
                    // Replaces the code-only stub from Definir with the record that
                    // TabelasPrecoDAO returns for that code, passed as a string.
                    Parametros.Configuracao.TabelaPrecoPadrao = TabelasPrecoDAO.RecuperarMin(Parametros.Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco.ToString());
                    Parametros.Configuracao.Permissoes = new Criptografia().Descriptografar(Parametros.Configuracao.Permissoes);
                    Parametros.Configuracao.CidadePadrao = CidadesDAO.Recuperar(Parametros.Configuracao.CidadePadrao.CodigoCidade);
                    // The result of OperacoesDAO.Recuperar is cast to OperacaoMin. A return of
                    // another type throws InvalidCastException, which lands in the catch at the
                    // end and stops the rest of the resolution.
                    Parametros.Configuracao.OperacaoPadraoVenda = (OperacaoMin)OperacoesDAO.Recuperar(Parametros.Configuracao.OperacaoPadraoVenda.CodigoOperacao.ToString());
                    Parametros.Configuracao.OperacaoPadraoCompra = (OperacaoMin)OperacoesDAO.Recuperar(Parametros.Configuracao.OperacaoPadraoCompra.CodigoOperacao.ToString());
                    // The taxa entrega and taxa garçom goods get full records here. The
                    // self-service and couvert goods keep the stubs that Definir built.
                    Parametros.Configuracao.MercadoriaTaxaEntrega = MercadoriasDAO.Recuperar(Parametros.Configuracao.MercadoriaTaxaEntrega.CodigoMercadoria.ToString());
                    Parametros.Configuracao.MercadoriaTaxaGarcom = MercadoriasDAO.Recuperar(Parametros.Configuracao.MercadoriaTaxaGarcom.CodigoMercadoria.ToString());

                    // Permissoes must already be decrypted at this point. It is split on
                    // semicolons, and each flag needs an exact, case-sensitive match of a whole
                    // entry. For example, "Fiscal;Garcom" turns on the fiscal and garçom flags and
                    // leaves the ClienteDelivery flag off.
                    var permissoes = Parametros.Configuracao.Permissoes.Split(';');
                    Parametros.Configuracao.isPodeUtilizarFiscal = Array.Exists(permissoes, e => e == "Fiscal");
                    Parametros.Configuracao.IsPodeUtilizarVellaVik = Array.Exists(permissoes, e => e == "ClienteDelivery");
                    Parametros.Configuracao.IsPodeUtilizarComandaGarcom = Array.Exists(permissoes, e => e == "Garcom");

                    // Definir sets no printer fields, so the printer codes read below come from
                    // the new object's defaults or from this call. Keep this call before the
                    // printer lookups.
                    Auxiliar.CarregarConfiguracoesRegistro();

                    // Each printer stub is replaced by the record that ImpressorasDAO returns for
                    // its code, cast to ImpressoraMin.
                    Parametros.Configuracao.ImpressoraComandas = (Domain.Entities.Cadastros.ImpressoraMin)ImpressorasDAO.Recuperar(Parametros.Configuracao.ImpressoraComandas.CodigoImpressora);
                    Parametros.Configuracao.ImpressoraConferencia = (Domain.Entities.Cadastros.ImpressoraMin)ImpressorasDAO.Recuperar(Parametros.Configuracao.ImpressoraConferencia.CodigoImpressora);
                    Parametros.Configuracao.ImpressoraDeliverysVellaVik = (Domain.Entities.Cadastros.ImpressoraMin)ImpressorasDAO.Recuperar(Parametros.Configuracao.ImpressoraDeliverysVellaVik.CodigoImpressora);
                    // Both schedules come from their own tables. The checks below need these lists
                    // to be non-null.
                    Parametros.Configuracao.HorariosFuncionamento = HorariosFuncionamentoDAO.Listar();
                    Parametros.Configuracao.HorariosFuncionamentoVellaVik = HorariosFuncionamentoVellaVikDAO.Listar();

                    // When no hours are stored, seven blank entries are added, day codes 0 through
                    // 6, with names from Auxiliar.RecuperarNomeDiaSemana. Screens then always see
                    // a full week, and Gravar will persist these entries.
                    if(Parametros.Configuracao.HorariosFuncionamento.Count == 0)
                    {
                        for(int i = 0; i <= 6; i++)
                        {
                            Parametros.Configuracao.HorariosFuncionamento.Add(
                                new Domain.Entities.HorarioFuncionamento { 
                                    DiaSemana = new DiaSemana { 
                                        CodigoDiaSemana = i, 
                                        NomeDiaSemana = Auxiliar.RecuperarNomeDiaSemana(i) 
                                    } 
                                });
                        }
                    }

                    // The second schedule gets two entries per day, RegistroItem 1 and 2, so an
                    // empty table becomes 14 entries. Day 3, for example, gets items 1 and 2 with
                    // the same name.
                    if (Parametros.Configuracao.HorariosFuncionamentoVellaVik.Count == 0)
                    {
                        for (int i = 0; i <= 6; i++)
                        {
                            // The day name is looked up once and shared by both entries for that
                            // day.
                            var nomeDiaSemana = Auxiliar.RecuperarNomeDiaSemana(i);
                            Parametros.Configuracao.HorariosFuncionamentoVellaVik.Add(
                                new Domain.Entities.HorarioFuncionamentoVellaVik
                                {
                                    DiaSemana = new DiaSemana
                                    {
                                        CodigoDiaSemana = i,
                                        NomeDiaSemana = nomeDiaSemana
                                    },
                                    RegistroItem = 1
                                });

                            Parametros.Configuracao.HorariosFuncionamentoVellaVik.Add(
                                new Domain.Entities.HorarioFuncionamentoVellaVik
                                {
                                    DiaSemana = new DiaSemana
                                    {
                                        CodigoDiaSemana = i,
                                        NomeDiaSemana = nomeDiaSemana
                                    },
                                    RegistroItem = 2
                                });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported and not rethrown, so callers cannot tell a failed load from
                // a successful one.
                Auxiliar.RecuperarErro(ex);
            }
        }

        /// <summary>
        /// Never returns null. With no row or on an error it returns the empty ConfiguracaoMin
        /// built first. Parametros is not touched.
        /// </summary>
        public static ConfiguracaoMin RecuperarMin()
        {
            var conf = new ConfiguracaoMin();
            string comando = $"SELECT * FROM {NomeTabela} WHERE {"CodigoConfiguracao"}=1";

            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(comando, Connection.TipoComando.ExecuteDataTable);

                if (dt.Rows.Count > 0)
                {
                    conf = DefinirMin(dt.Rows[0]);
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return conf;
        }

        /// <summary>
        /// Saves the shared configuration as row 1 and returns whatever Connection.GravarRegistro
        /// reports. Validation failure throws InvalidOperationException before anything is written.
        /// The opening hours are saved before the main row, so they stay saved even if the row
        /// write later fails.
        /// </summary>
        public static bool Gravar(bool isInstalacaoSistema = false)
        {
            if(!ValidarConfiguracoes(isInstalacaoSistema))
            {
                throw new InvalidOperationException("Configurações inválidas.");
            }

            // Every entry is saved, including the blank placeholders that Recuperar added.
            foreach(var horarioFuncionamento in Parametros.Configuracao.HorariosFuncionamento)
            {
                HorariosFuncionamentoDAO.Gravar(horarioFuncionamento);
            }

            foreach (var horarioFuncionamento in Parametros.Configuracao.HorariosFuncionamentoVellaVik)
            {
                HorariosFuncionamentoVellaVikDAO.Gravar(horarioFuncionamento);
            }

            // The three fields are encrypted in place on the shared object. Until the decryption
            // after the write, any other reader of Parametros.Configuracao sees encrypted values,
            // and an exception before that point leaves them encrypted.
            Parametros.Configuracao.DataExpiracaoLicenca = new Criptografia().Encriptografar(Parametros.Configuracao.DataExpiracaoLicenca);
            Parametros.Configuracao.DataHoraUltimoAcesso = new Criptografia().Encriptografar(Parametros.Configuracao.DataHoraUltimoAcesso);
            Parametros.Configuracao.Permissoes = new Criptografia().Encriptografar(Parametros.Configuracao.Permissoes);

            // Match condition for the write: row 1 is the only row this class updates.
            var comparacao = new Dictionary<string, object>
            {
                { "CodigoConfiguracao", 1 }
            };

            // Every nested reference read here, including TabelaPrecoPadrao, both TamanhoPadrao
            // objects, CidadePadrao, the operations and the goods, must be non-null, or building
            // the dictionary throws. AmbienteNF is stored as its int value.
            // DiretorioEsquemasValidacao has its backslashes doubled, so C:\xsd is stored as the
            // text C:\\xsd. Logomarca and Capa are passed as strings, while Definir reads them
            // back as byte arrays.
            var dadosRegistro = new Dictionary<string, object>
            {
                { "CodigoConfiguracao", 1 },
                { "VersaoSistema", Parametros.Configuracao.VersaoSistema },
                { "DataExpiracaoLicenca", Parametros.Configuracao.DataExpiracaoLicenca },
                { "CpfCnpjCliente", Parametros.Configuracao.CpfCnpjCliente },
                { "DataHoraUltimoAcesso", Parametros.Configuracao.DataHoraUltimoAcesso },
                { "NomeCliente", Parametros.Configuracao.NomeCliente },
                { "ComandaInicial", Parametros.Configuracao.ComandaInicial },
                { "ComandaFinal", Parametros.Configuracao.ComandaFinal },
                { "RegistroTabelaPrecoPadrao", Parametros.Configuracao.TabelaPrecoPadrao.CodigoTabelaPreco },
                { "Logomarca", Parametros.Configuracao.Logomarca },
                { "Capa", Parametros.Configuracao.Capa },
                { "isSolicitarNomeClienteComanda", Parametros.Configuracao.isSolicitarNomeClienteComanda },
                { "isUtilizarCodigoPesquisa", Parametros.Configuracao.isUtilizarCodigoPesquisa },
                { "TempoExclusaoItemMobile", Parametros.Configuracao.TempoExclusaoItemMobile },
                { "isUtilizarNomeMesa", Parametros.Configuracao.isUtilizarNomeMesa },
                { "isUtilizarDelivery", Parametros.Configuracao.isUtilizarDelivery },
                { "isUtilizarAbatimentoDelivery", Parametros.Configuracao.isUtilizarAbatimentoDelivery },
                { "isExibirOpcaoComandas", Parametros.Configuracao.isExibirOpcaoComandas },
                { "PossuiIntegracoes", Parametros.Configuracao.PossuiIntegracoes },
                { "isUtilizarNovasComandas", Parametros.Configuracao.isUtilizarNovasComandas },
                { "isExibirOpcaoConferenciaFinalizacao", Parametros.Configuracao.isExibirOpcaoConferenciaFinalizacao },
                { "RegistroMercadoriaSelfService", Parametros.Configuracao.MercadoriaSelfService.CodigoMercadoria },
                { "RegistroTamanhoMercadoriaSelfService", Parametros.Configuracao.MercadoriaSelfService.TamanhoPadrao.CodigoTamanho },
                { "isProcurarComandaLivre", Parametros.Configuracao.isProcurarComandaLivre },
                { "isUtilizarBalcao", Parametros.Configuracao.isUtilizarBalcao },
                { "TaxaEntregaDelivery", Parametros.Configuracao.TaxaEntregaDelivery },
                { "Endereco", Parametros.Configuracao.Endereco },
                { "Bairro", Parametros.Configuracao.Bairro },
                { "Numero", Parametros.Configuracao.Numero },
                { "Complemento", Parametros.Configuracao.Complemento },
                { "RazaoSocial", Parametros.Configuracao.RazaoSocial },
                { "Telefone", Parametros.Configuracao.Telefone },
                { "CEP", Parametros.Configuracao.CEP },
                { "Permissoes", Parametros.Configuracao.Permissoes },
                { "RegistroCidadePadrao", Parametros.Configuracao.CidadePadrao.CodigoCidade },
                { "isExibirInicialClienteComandas", Parametros.Configuracao.isExibirInicialClienteComandas },
                { "isUtilizarTickets", Parametros.Configuracao.isUtilizarTickets },
                { "SenhaTickets", Parametros.Configuracao.SenhaTickets },
                { "isUtilizarPDV", Parametros.Configuracao.isUtilizarPDV },
                { "CRT", Parametros.Configuracao.CRT },
                { "InscricaoEstadual", Parametros.Configuracao.InscricaoEstadual },
                { "InscricaoMunicipal", Parametros.Configuracao.InscricaoMunicipal },
                { "CNAE", Parametros.Configuracao.CNAE },
                { "isUtilizarNFCe", Parametros.Configuracao.isUtilizarNFCe },
                { "AmbienteNF", (int)Parametros.Configuracao.AmbienteNF },
                { "CSCToken", Parametros.Configuracao.CSCToken },
                { "IDToken", Parametros.Configuracao.IDToken },
                { "TextoParaInutilizar", Parametros.Configuracao.TextoParaInutilizar },
                { "TextoParaCancelar", Parametros.Configuracao.TextoParaCancelar },
                { "NomeCertificado", Parametros.Configuracao.NomeCertificado },
                { "RegistroOperacaoPadraoVenda", Parametros.Configuracao.OperacaoPadraoVenda.CodigoOperacao },
                { "RegistroOperacaoPadraoCompra", Parametros.Configuracao.OperacaoPadraoCompra.CodigoOperacao },
                { "UltimoNumeroNotaFiscal", Parametros.Configuracao.UltimoNumeroNotaFiscal },
                { "isExibirPerguntaImpressaoDANFCe", Parametros.Configuracao.isExibirPerguntaImpressaoDANFCe },
                { "RegistroMercadoriaTaxaEntrega", Parametros.Configuracao.MercadoriaTaxaEntrega.CodigoMercadoria },
                { "RegistroMercadoriaTaxaGarcom", Parametros.Configuracao.MercadoriaTaxaGarcom.CodigoMercadoria },
                { "EmailContador", Parametros.Configuracao.EmailContador },
                { "EmailCopiaEnvioDocumentos", Parametros.Configuracao.EmailCopiaEnvioDocumentos },
                { "DocumentosEnvioContador", Parametros.Configuracao.DocumentosEnvioContador },
                { "isExportarNFCeSintegra", Parametros.Configuracao.isExportarNFCeSintegra },
                { "isExportarXMLModelo55", Parametros.Configuracao.isExportarXMLModelo55 },
                { "isUtilizarClienteDelivery", Parametros.Configuracao.isUtilizarClienteDelivery },
                { "NovidadesClienteDelivery", Parametros.Configuracao.NovidadesClienteDelivery },
                { "CodigoEmpresaAlimentare", Parametros.Configuracao.CodigoEmpresaAlimentare },
                { "MarkupPadrao", Parametros.Configuracao.MarkupPadrao },
                { "ValorMinimoCompraClienteDelivery", Parametros.Configuracao.ValorMinimoCompraClienteDelivery },
                { "isUtilizarOpcaoRetiradaEstabelecimento", Parametros.Configuracao.isUtilizarOpcaoRetiradaEstabelecimento },
                { "isRealizarBackupDiario", Parametros.Configuracao.isRealizarBackupDiario },
                { "isTaxaServicoOpcional", Parametros.Configuracao.isTaxaServicoOpcional },
                { "isExibirHistoricoCaixaFrenteCaixa", Parametros.Configuracao.isExibirHistoricoCaixaFrenteCaixa },
                { "TempoSoneca", Parametros.Configuracao.TempoSoneca },
                { "isImprimirDescricaoAcrescimoConferencia", Parametros.Configuracao.isImprimirDescricaoAcrescimoConferencia },
                { "PrevisaoEntregaInicial", Parametros.Configuracao.PrevisaoEntregaInicial },
                { "PrevisaoEntregaFinal", Parametros.Configuracao.PrevisaoEntregaFinal },
                { "isBloquearComandaImpressaoConferencia", Parametros.Configuracao.isBloquearComandaImpressaoConferencia },
                { "TaxaGarcom", Parametros.Configuracao.TaxaGarcom },
                { "RegistroMercadoriaCouvertArtistico", Parametros.Configuracao.MercadoriaCouvertArtistico.CodigoMercadoria },
                { "RegistroTamanhoMercadoriaCouvertArtistico", Parametros.Configuracao.MercadoriaCouvertArtistico.TamanhoPadrao.CodigoTamanho },
                { "isNaoImprimirNadaNFCeContingencia", Parametros.Configuracao.isNaoImprimirNadaNFCeContingencia },
                { "isNaoImprimirValorTotalAcrescimoConferencia", Parametros.Configuracao.isNaoImprimirValorTotalAcrescimoConferencia },
                { "isExibirColunaComplementosObservacoesItensFrenteCaixa", Parametros.Configuracao.isExibirColunaComplementosObservacoesItensFrenteCaixa },
                { "InformacaoComplementarPadraoNotaFiscalModelo55", Parametros.Configuracao.InformacaoComplementarPadraoNotaFiscalModelo55 },
                { "IsSolicitarComandaBalanca", Parametros.Configuracao.IsSolicitarComandaBalanca },
                { "DiretorioEsquemasValidacao", Parametros.Configuracao.DiretorioEsquemasValidacao.Replace("\\","\\\\") },
                { "NumeroCertificado", Parametros.Configuracao.NumeroCertificado },
                { "ValidadeCertificado", Parametros.Configuracao.ValidadeCertificado },
                { "IsImprimirDanfceMinimo", Parametros.Configuracao.IsImprimirDanfceMinimo },
                { "RodapeImpressaoConferencia", Parametros.Configuracao.RodapeImpressaoConferencia },
                { "CouvertArtistico", Parametros.Configuracao.CouvertArtistico },
                { "ImprimirConferenciaDeliveryAutomaticamente", Parametros.Configuracao.ImprimirConferenciaDeliveryAutomaticamente },
                { "ExportarNotasCanceladas", Parametros.Configuracao.ExportarNotasCanceladas },
                { "NomeLicenciado", Parametros.Configuracao.NomeLicenciado },
                { "DesconsiderarPrecoCusto", Parametros.Configuracao.DesconsiderarPrecoCusto },
                { "IsEnvioNotaOffline", Parametros.Configuracao.IsEnvioNotaOffline },
                { "LinkConsulta", Parametros.Configuracao.LinkConsulta },
                { "LinkQRCode", Parametros.Configuracao.LinkQRCode },
                { "useNT2015_2", Parametros.Configuracao.useNT2015_2 },
                { "ConsiderarGrupoCategoria", Parametros.Configuracao.ConsiderarGrupoCategoria },
                { "isUtitlizarCredenciadora", Parametros.Configuracao.isUtitlizarCredenciadora },
                { "isExibirSubTotalPedido", Parametros.Configuracao.isExibirSubTotalPedido },
                { "isImpressaoAgrupada", Parametros.Configuracao.isImpressaoAgrupada },
                { "isEnvioDocumentosFiscaisAutomatico", Parametros.Configuracao.isEnvioDocumentosFiscaisAutomatico },
                { "isCopiarInfoItens", Parametros.Configuracao.isCopiarInfoItens }
            };

            // The two trailing false arguments are passed unchanged to Connection.GravarRegistro,
            // as AtualizarDataUltimoAcesso does.
            var gravoucomsucesso = Connection.GravarRegistro(NomeTabela, comparacao, dadosRegistro, false, false);

            // During installation the three fields are left encrypted in memory after the save.
            // Otherwise they are decrypted back, so the rest of the program sees plain text again.
            if (!isInstalacaoSistema)
            {
                Parametros.Configuracao.DataExpiracaoLicenca = new Criptografia().Descriptografar(Parametros.Configuracao.DataExpiracaoLicenca);
                Parametros.Configuracao.DataHoraUltimoAcesso = new Criptografia().Descriptografar(Parametros.Configuracao.DataHoraUltimoAcesso);
                Parametros.Configuracao.Permissoes = new Criptografia().Descriptografar(Parametros.Configuracao.Permissoes);
            }

            return gravoucomsucesso;
        }

        /// <summary>
        /// During installation every check is skipped. Otherwise the names and the city are
        /// required. string.IsNullOrEmpty lets a value made only of spaces pass, and a city counts
        /// only when its object exists and its code is not 0.
        /// </summary>
        private static bool ValidarConfiguracoes(bool instalacao)
        {
            //Caso seja instalação não tem validações.
            if(instalacao)
            {
                return true;
            }
                
            //Caso não tenha os campos obrigatórios o registro não será gravado
            if (string.IsNullOrEmpty(Parametros.Configuracao.NomeCliente)
                || string.IsNullOrEmpty(Parametros.Configuracao.NomeLicenciado)
                || string.IsNullOrEmpty(Parametros.Configuracao.RazaoSocial)
            )
            {
                return false;
            }
                

            if (Parametros.Configuracao.CidadePadrao == null || Parametros.Configuracao.CidadePadrao.CodigoCidade == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates only the last-access column of row 1, storing the encrypted text of
        /// DateTime.Now.ToString(). That text uses the current culture's date format.
        /// Parametros.Configuracao.DataHoraUltimoAcesso is not updated, so memory keeps the older
        /// value until the next Recuperar.
        /// </summary>
        public static bool AtualizarDataUltimoAcesso()
        {
            var comparacao = new Dictionary<string, object>
            {
                { "CodigoConfiguracao", 1 }
            };

            var dadosRegistro = new Dictionary<string, object>
            { 
                { "CodigoConfiguracao", 1 }, 
                { "DataHoraUltimoAcesso", new Criptografia().Encriptografar(DateTime.Now.ToString()) } 
            };

            return Connection.GravarRegistro(NomeTabela, comparacao, dadosRegistro, false, false);
        }

        /// <summary>
        /// Each stored comanda becomes a Pedido whose CodigoPedido and Exibicao both come from the
        /// CodigoComanda column, once as an int and once as a string. An error partway through
        /// returns the rows read so far.
        /// </summary>
        public static List<Domain.Entities.Vendas.Pedido> ListarComandasCadastradas()
        {
            var retorno = new List<Domain.Entities.Vendas.Pedido>();

            try
            {
                var dt = (DataTable)Connection.ExecutarComando($"SELECT * FROM ComandasCadastradas", Connection.TipoComando.ExecuteDataTable);
                
                foreach (DataRow dr in dt.Rows)
                {
                    retorno.Add(
                        new Domain.Entities.Vendas.Pedido() {
                            CodigoPedido = dr.GetDataRowProperty<int>("CodigoComanda"),
                            Exibicao = dr.GetDataRowProperty<string>("CodigoComanda")
                        });
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return retorno;
        }

        /// <summary>
        /// Replaces the whole ComandasCadastradas table with the given list. An empty list just
        /// clears it. Nothing is caught here, so if a write throws, the remaining entries are not
        /// written and the deleted rows are not put back.
        /// </summary>
        public static void GravarComandasCadastradas(List<Domain.Entities.Vendas.Pedido> listaComandas)
        {
            Connection.ExecutarComando("DELETE FROM ComandasCadastradas", Connection.TipoComando.ExecuteNonQuery);

            foreach (var comanda in listaComandas)
            {
                var condicional = new Dictionary<string, object>
                {
                    { "CodigoComanda", comanda.CodigoPedido}
                };

                // The same dictionary serves as both the match and the data, so CodigoComanda is
                // the only column written for each entry.
                Connection.GravarRegistro("ComandasCadastradas", condicional, condicional);
            }
        }

        /// <summary>
        /// Reports each table of the current database, named by Conexao.GetInstance().BancoDados,
        /// from MySQL's information_schema. For InnoDB tables, TABLE_ROWS there is an estimate.
        /// </summary>
        public static List<ClienteLicencaTabelaMin> ListarTabelas()
        {
            List<ClienteLicencaTabelaMin> dadosTabelas = new List<ClienteLicencaTabelaMin>();

            try
            {
                // The size in MB is data plus index bytes divided by 1024 twice and rounded to two
                // places. For example, 5,242,880 bytes gives 5.00.
                DataTable dt = (DataTable)Connection.ExecutarComando(@"SELECT 
                    table_name AS Tabela, 
                    round(((data_length + index_length) / 1024 / 1024), 2) Tamanho,
                    TABLE_ROWS Registros
                FROM information_schema.TABLES 
                WHERE table_schema = '" + Conexao.GetInstance().BancoDados + "'", Connection.TipoComando.ExecuteDataTable);

                foreach (DataRow dr in dt.Rows)
                {
                    // The same size fills both the total and the used figure, and the free figure
                    // is always 0.
                    dadosTabelas.Add(new ClienteLicencaTabelaMin
                    {
                        Registros = dr.GetDataRowProperty<int>("Registros"),
                        Tabela = dr.GetDataRowProperty<string>("Tabela"),
                        TamanhoLivreMB = 0,
                        TamanhoTotalMB = dr.GetDataRowProperty<decimal>("Tamanho"),
                        TamanhoUsadoMB = dr.GetDataRowProperty<decimal>("Tamanho")
                    });
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return dadosTabelas;
        }

        /// <summary>
        /// The query has no WHERE clause, so ExecuteScalar returns Capa from the first row it
        /// reads. A value that is not a byte array makes the cast or the decode throw, which lands
        /// in the catch and returns an empty string.
        /// </summary>
        public static string ObterCapa()
        {
            var comando = $"SELECT c.Capa FROM {NomeTabela} AS c";

            try
            {
                byte[] blobImage = (byte[])Connection.ExecutarComando(comando, Connection.TipoComando.ExecuteScalar);
                string capa = Encoding.UTF8.GetString(blobImage);
                return capa;
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Runs AlterarTabela first and returns false without touching Capa if that fails. The path
        /// goes to MySQL's LOAD_FILE, which reads a file on the database server's host and yields
        /// NULL when it cannot read it. In that case Capa becomes NULL while this method still
        /// returns true.
        /// </summary>
        public static bool AtualizarCapa(string texto)
        {
            if (AlterarTabela())
            { 
                // Backslashes and single quotes are doubled to fit inside the SQL string literal.
                // For example, C:\img\a.png becomes C:\\img\\a.png. A null path turns into an
                // empty literal.
                var comando = $"UPDATE {NomeTabela} AS c SET c.Capa = LOAD_FILE('{texto?.Replace("\\", "\\\\").Replace("'", "''")}') WHERE c.CodigoConfiguracao = 1";

                try
                {
                    Connection.ExecutarComando(comando, Connection.TipoComando.ExecuteNonQuery);
                    return true;
                }
                catch (Exception ex)
                {
                    Auxiliar.RecuperarErro(ex);
                    return false;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Overwrites LinkConsulta and LinkQRCode of row 1 with fixed values.
        /// Parametros.Configuracao is not changed, so the new links appear in memory only after the
        /// next Recuperar.
        /// </summary>
        public static void DefinirLinksConsultaNfce()
        {
            var comando = $@"UPDATE {NomeTabela} SET LinkConsulta = 'www.sefaz.es.gov.br/nfce/consulta',
                                        LinkQRCode = 'http://app.sefaz.es.gov.br/ConsultaNFCe/qrcode.aspx' 
                                     WHERE {"CodigoConfiguracao"}=1"; ;

            try
            {
                Connection.ExecutarComando(comando, Connection.TipoComando.ExecuteNonQuery);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        /// <summary>
        /// The in-memory flag changes only after the UPDATE succeeds. Definir fills
        /// isDocumentosEnviado from EnvioDocumentosFiscaisDAO for the current month, not from this
        /// column, so the next Recuperar replaces whatever was set here.
        /// </summary>
        public static void AtualizarEnvioAutomatico(bool isEnviado)
        {
            var comando = $"UPDATE Configuracoes SET isDocumentosEnviado = {(isEnviado ? 1 : 0)} WHERE CodigoConfiguracao = 1";

            try
            {
                Connection.ExecutarComando(comando, Connection.TipoComando.ExecuteNonQuery);
                Parametros.Configuracao.isDocumentosEnviado = isEnviado;
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        /// <summary>
        /// Runs an ALTER TABLE on every call, setting Capa to LONGBLOB NULL, and returns false
        /// after reporting any error. AtualizarCapa relies on that result before it loads the file.
        /// </summary>
        private static bool AlterarTabela()
        {
            try
            {
                var comando = @"ALTER TABLE " + NomeTabela + @"
                                        CHANGE COLUMN Capa Capa LONGBLOB NULL";

                Connection.ExecutarComando(comando, Connection.TipoComando.ExecuteNonQuery);

                return true;
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);

                return false;
            }
        }

        /// <summary>
        /// True only when the certificate expires within the next five days by local time: more
        /// than 0 and at most 5 days ahead. For example, 3.5 days ahead gives true, while an
        /// already expired certificate (-1) or one 10 days ahead gives false.
        /// </summary>
        public static bool ValidarVencimentoCertificadoDigital()
        {
            var diferenca = Parametros.Configuracao.ValidadeCertificado - DateTime.Now;

            if (diferenca.TotalDays <= 5 && diferenca.TotalDays > 0)
            {
                return true;
            }
            
            return false;
        }

        public static void AtualizarDataExpiracao()
        {
        }
    }
}
