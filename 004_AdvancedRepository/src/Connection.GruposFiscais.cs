/*
 * Seeds the fiscal tables and migrates promotion data, using the shared Connection helpers
 * throughout. InserirGruposFiscais does nothing unless fiscal use is enabled and no fiscal group
 * exists. When it runs, it writes seven groups and reuses or creates four operations. Then, for
 * each group that has no tax rules, it writes six rules for state ES: sale, purchase and
 * use-and-consumption purchase, each for individual and company customers. AtualizarPromocoes
 * moves the item held in each promotion row into promocoesmercadorias, drops the old columns and
 * rebuilds the descriptions, in that order. ExisteRegistro reports whether a table has any rows.
 */
using System;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Fiscal;

namespace Advanced.Repository
{
    public static partial class Connection
    {
        /// <summary>
        /// Creates the default fiscal groups, operations and tax rules. Everything sits inside the
        /// check for an empty group table. So once any group exists, a second call writes nothing,
        /// including operations and tax rules.
        /// </summary>
        public static void InserirGruposFiscais()
        {
            // Any exception from a lookup or a write is passed to RecuperarErro, and the remaining
            // seeding steps are skipped.
            try
            {
                if (!Parametros.Configuracao.isPodeUtilizarFiscal)
                   return;

                if (Fiscal.GruposFiscaisDAO.ListarMin().Count == 0)
                {
                    #region Definindo grupo Fiscais
                    // The seven groups form production (produção) and resale (revenda) pairs, plus
                    // one monophasic ST group. Each pair later gets the same CST codes and differs
                    // only in its CFOPs.
                    GrupoFiscal grupoTributado = new GrupoFiscal { NomeGrupoFiscal = "Tributado produção" };
                    GrupoFiscal grupoTributadoRevenda = new GrupoFiscal { NomeGrupoFiscal = "Tributado revenda" };
                    GrupoFiscal grupoSubstituicao = new GrupoFiscal { NomeGrupoFiscal = "Substituição produção" };
                    GrupoFiscal grupoSubstituicaoRevenda = new GrupoFiscal { NomeGrupoFiscal = "Substituiçao revenda" };
                    GrupoFiscal grupoIsento = new GrupoFiscal { NomeGrupoFiscal = "Isento Produção" };
                    GrupoFiscal grupoIsentoRevenda = new GrupoFiscal { NomeGrupoFiscal = "Isento revenda" };
                    GrupoFiscal grupoMonofasico = new GrupoFiscal { NomeGrupoFiscal = "ST Monofásico" };

                    // Grava pois fiscal foi habilitado
                    Fiscal.GruposFiscaisDAO.Gravar(grupoTributado, true);
                    // RecuperarAutoIncrement is read straight after each Gravar and taken as that
                    // group's code. Putting another write between the two would give the group a
                    // different value, and the tax rules below link to the group through this
                    // object.
                    grupoTributado.CodigoGrupoFiscal = RecuperarAutoIncrement();

                    Fiscal.GruposFiscaisDAO.Gravar(grupoTributadoRevenda, true);
                    grupoTributadoRevenda.CodigoGrupoFiscal = RecuperarAutoIncrement();

                    Fiscal.GruposFiscaisDAO.Gravar(grupoSubstituicao, true);
                    grupoSubstituicao.CodigoGrupoFiscal = RecuperarAutoIncrement();

                    Fiscal.GruposFiscaisDAO.Gravar(grupoSubstituicaoRevenda, true);
                    grupoSubstituicaoRevenda.CodigoGrupoFiscal = RecuperarAutoIncrement();

                    Fiscal.GruposFiscaisDAO.Gravar(grupoIsento, true);
                    grupoIsento.CodigoGrupoFiscal = RecuperarAutoIncrement();

                    Fiscal.GruposFiscaisDAO.Gravar(grupoIsentoRevenda, true);
                    grupoIsentoRevenda.CodigoGrupoFiscal = RecuperarAutoIncrement();

                    Fiscal.GruposFiscaisDAO.Gravar(grupoMonofasico, true);
                    grupoMonofasico.CodigoGrupoFiscal = RecuperarAutoIncrement();
                    #endregion

                    #region Definindo operacoes
                    // The operations start with the resale CFOPs. The rule blocks below change
                    // CFOP on operVenda, operCompra and operUsoConsumo only after the operations
                    // have been written or looked up here. The operations are never written again
                    // in this method.
                    Operacao operVenda = new Operacao
                                                    {
                                                        NomeOperacao = "Venda",
                                                        CFOP = new CFOP { CodigoCFOP = 5102 },
                                                        FinalidadeNF = Operacao.Finalidade.Normal,
                                                        TipoOperacao = Operacao.Tipo.Saida
                                                    };

                    Operacao operCompra = new Operacao
                                                     {
                                                         NomeOperacao = "Compra",
                                                         CFOP = new CFOP { CodigoCFOP = 1102 },
                                                         FinalidadeNF = Operacao.Finalidade.Normal,
                                                         TipoOperacao = Operacao.Tipo.Entrada
                                                     };

                    Operacao operUsoConsumo = new Operacao
                                                         {
                                                             NomeOperacao = "Compra pra uso e consumo",
                                                             CFOP = new CFOP { CodigoCFOP = 1556 },
                                                             FinalidadeNF = Operacao.Finalidade.Normal,
                                                             TipoOperacao = Operacao.Tipo.Entrada
                                                         };
                    // The purchase-return operation is written or looked up like the others, but
                    // none of the tax rules below refers to it.
                    Operacao operDevolCompra = new Operacao
                                                          {
                                                              NomeOperacao = "Devolução de Compra",
                                                              CFOP = new CFOP { CodigoCFOP = 5202 },
                                                              FinalidadeNF = Operacao.Finalidade.Devolucao,
                                                              TipoOperacao = Operacao.Tipo.Saida
                                                          };
                    // With an empty operation table, all four are written in order, each followed
                    // by reading its generated code.
                    if (Fiscal.OperacoesDAO.ListarMin().Count == 0)
                    {
                        Fiscal.OperacoesDAO.Gravar(operVenda, true);
                        operVenda.CodigoOperacao = RecuperarAutoIncrement();
                        Fiscal.OperacoesDAO.Gravar(operCompra, true);
                        operCompra.CodigoOperacao = RecuperarAutoIncrement();
                        Fiscal.OperacoesDAO.Gravar(operUsoConsumo, true);
                        operUsoConsumo.CodigoOperacao = RecuperarAutoIncrement();
                        Fiscal.OperacoesDAO.Gravar(operDevolCompra, true);
                        operDevolCompra.CodigoOperacao = RecuperarAutoIncrement();
                    }
                    else
                    {
                        // Operações já cadastradas: usa as de mesmo nome e grava as que faltam
                        foreach (Operacao operacao in new[] { operVenda, operCompra, operUsoConsumo, operDevolCompra })
                        {
                            // Otherwise each operation takes the code of the stored operation with
                            // the same name. A code of 0 means none was found, and only then is
                            // the operation written. The new code is read only when Gravar returns
                            // true; otherwise the operation keeps code 0 in the rules built below.
                            operacao.CodigoOperacao = Fiscal.OperacoesDAO.Recuperar(operacao.NomeOperacao).CodigoOperacao;
                            if (operacao.CodigoOperacao == 0 && Fiscal.OperacoesDAO.Gravar(operacao, true))
                                operacao.CodigoOperacao = RecuperarAutoIncrement();
                        }
                    }
                    #endregion

                    #region Definindo geral

                    // These shared CSTs fill the IPI, PIS and COFINS slots of every rule; only the
                    // ICMS CST is created per rule. Sale rules take cstIPIOutrasSaidas for IPI and
                    // cstPisOutrasSaidas for PIS and COFINS, except the monophasic sale, which
                    // uses cstPisMercadoriaAliquotaZero. Purchase rules take cstPisEntrada for IPI
                    // and cstIPIOutrasEntradas for PIS and COFINS.
                    CST cstIPIOutrasSaidas = new CST { CodigoCST = "99" };
                    CST cstPisEntrada = new CST { CodigoCST = "49" };
                    CST cstPisOutrasSaidas = new CST { CodigoCST = "49" };
                    CST cstPisMercadoriaAliquotaZero = new CST { CodigoCST = "04" };
                    CST cstIPIOutrasEntradas = new CST { CodigoCST = "98" };

                    // One Imposto instance, fixed to state ES, is reused for all 42 rules (7
                    // groups × 6). Before each Gravar only the fields that differ are reassigned.
                    // Any field not set again keeps the value from the previous rule, even when
                    // that rule belonged to the previous group.
                    var imposto = new Imposto { Estado = "ES" };

                    #endregion

                    #region Definindo os impostos

                    // Each group block runs only when ListarImpostosGruposFiscais finds no rule
                    // for that group, so groups are filled independently of one another.
                    imposto.GrupoFiscal = grupoTributado;

                    if (Fiscal.ImpostosDAO.ListarImpostosGruposFiscais(imposto.GrupoFiscal).Count == 0)
                    {
                        // Production group: sales use CFOP 5101 and purchases 1101.
                        // Use-and-consumption purchases keep 1556 in every group except the
                        // monophasic one. The CFOP is set on the shared operation first and then
                        // copied into imposto.CFOP, so the rule and the operation hold the same
                        // CFOP object.
                        operVenda.CFOP = new CFOP { CodigoCFOP = 5101 };
                        operCompra.CFOP = new CFOP { CodigoCFOP = 1101 };
                        operUsoConsumo.CFOP = new CFOP { CodigoCFOP = 1556 };

                        // Each operation gets two rules that differ only in PessoaFisicaJuridica.
                        // The Fisica row is written, then only that field is switched to Juridica
                        // and written again, so the pair matches in every other field.
                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Fisica;
                        imposto.Operacao = operVenda;
                        imposto.CFOP = operVenda.CFOP;
                        imposto.ICMSCST = new CST { CodigoCST = "102" };
                        imposto.IPICST = cstIPIOutrasSaidas;
                        imposto.PISCST = cstPisOutrasSaidas;
                        imposto.COFINSCST = cstPisOutrasSaidas;

                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Juridica;
                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Fisica;
                        imposto.Operacao = operCompra;
                        imposto.CFOP = operCompra.CFOP;
                        // Purchase rules get a new ICMS CST object, and their IPI, PIS and COFINS
                        // slots switch to the entry-side CST objects.
                        imposto.ICMSCST = new CST { CodigoCST = "00" };
                        imposto.IPICST = cstPisEntrada;
                        imposto.PISCST = cstIPIOutrasEntradas;
                        imposto.COFINSCST = cstIPIOutrasEntradas;

                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Juridica;
                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        // Use-and-consumption purchases repeat the purchase CSTs, with their own
                        // operation and CFOP.
                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Fisica;
                        imposto.Operacao = operUsoConsumo;
                        imposto.CFOP = operUsoConsumo.CFOP;
                        imposto.ICMSCST = new CST { CodigoCST = "00" };
                        imposto.IPICST = cstPisEntrada;
                        imposto.PISCST = cstIPIOutrasEntradas;
                        imposto.COFINSCST = cstIPIOutrasEntradas;

                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Juridica;
                        Fiscal.ImpostosDAO.Gravar(imposto, true);
                    }
                    #endregion

                    #region Definindo regras de tributado revenda
                    // Resale differs from production only in CFOPs 5102 and 1102; the CSTs are the
                    // same.
                    imposto.GrupoFiscal = grupoTributadoRevenda;

                    if (Fiscal.ImpostosDAO.ListarImpostosGruposFiscais(imposto.GrupoFiscal).Count == 0)
                    {
                        // CFOPs are reassigned in every block because the previous block left its
                        // own values on the shared operations. Without these lines, this group
                        // would be stored with the previous group's CFOPs.
                        operVenda.CFOP = new CFOP { CodigoCFOP = 5102 };
                        operCompra.CFOP = new CFOP { CodigoCFOP = 1102 };
                        operUsoConsumo.CFOP = new CFOP { CodigoCFOP = 1556 };

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Fisica;
                        imposto.Operacao = operVenda;
                        imposto.CFOP = operVenda.CFOP;
                        imposto.ICMSCST = new CST { CodigoCST = "102" };
                        imposto.IPICST = cstIPIOutrasSaidas;
                        imposto.PISCST = cstPisOutrasSaidas;
                        imposto.COFINSCST = cstPisOutrasSaidas;

                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Juridica;
                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Fisica;
                        imposto.Operacao = operCompra;
                        imposto.CFOP = operCompra.CFOP;
                        imposto.ICMSCST = new CST { CodigoCST = "00" };
                        imposto.IPICST = cstPisEntrada;
                        imposto.PISCST = cstIPIOutrasEntradas;
                        imposto.COFINSCST = cstIPIOutrasEntradas;

                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Juridica;
                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Fisica;
                        imposto.Operacao = operUsoConsumo;
                        imposto.CFOP = operUsoConsumo.CFOP;
                        imposto.ICMSCST = new CST { CodigoCST = "00" };
                        imposto.IPICST = cstPisEntrada;
                        imposto.PISCST = cstIPIOutrasEntradas;
                        imposto.COFINSCST = cstIPIOutrasEntradas;

                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Juridica;
                        Fiscal.ImpostosDAO.Gravar(imposto, true);
                    }

                    #endregion

                    #region Definido regras de produtos com substituicao
                    // Substitution groups use ICMS CST 500 with CFOP 5405 on sales and CST 60 on
                    // purchases. Production buys under CFOP 1401, while resale uses 1403.
                    imposto.GrupoFiscal = grupoSubstituicao;

                    if (Fiscal.ImpostosDAO.ListarImpostosGruposFiscais(imposto.GrupoFiscal).Count == 0)
                    {
                        operVenda.CFOP = new CFOP { CodigoCFOP = 5405 };
                        operCompra.CFOP = new CFOP { CodigoCFOP = 1401 };
                        operUsoConsumo.CFOP = new CFOP { CodigoCFOP = 1556 };

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Fisica;
                        imposto.Operacao = operVenda;
                        imposto.CFOP = operVenda.CFOP;
                        imposto.ICMSCST = new CST { CodigoCST = "500" };
                        imposto.IPICST = cstIPIOutrasSaidas;
                        imposto.PISCST = cstPisOutrasSaidas;
                        imposto.COFINSCST = cstPisOutrasSaidas;

                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Juridica;
                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Fisica;
                        imposto.Operacao = operCompra;
                        imposto.CFOP = operCompra.CFOP;
                        imposto.ICMSCST = new CST { CodigoCST = "60" };
                        imposto.IPICST = cstPisEntrada;
                        imposto.PISCST = cstIPIOutrasEntradas;
                        imposto.COFINSCST = cstIPIOutrasEntradas;

                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Juridica;
                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Fisica;
                        imposto.Operacao = operUsoConsumo;
                        imposto.CFOP = operUsoConsumo.CFOP;
                        imposto.ICMSCST = new CST { CodigoCST = "00" };
                        imposto.IPICST = cstPisEntrada;
                        imposto.PISCST = cstIPIOutrasEntradas;
                        imposto.COFINSCST = cstIPIOutrasEntradas;

                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Juridica;
                        Fiscal.ImpostosDAO.Gravar(imposto, true);


                    }
                    #endregion

                    #region definindo grupos de substituicao revenda

                    // Same CSTs as the production substitution group; only the purchase CFOP
                    // changes, to 1403.
                    imposto.GrupoFiscal = grupoSubstituicaoRevenda;

                    if (Fiscal.ImpostosDAO.ListarImpostosGruposFiscais(imposto.GrupoFiscal).Count == 0)
                    {
                        operVenda.CFOP = new CFOP { CodigoCFOP = 5405 };
                        operCompra.CFOP = new CFOP { CodigoCFOP = 1403 };
                        operUsoConsumo.CFOP = new CFOP { CodigoCFOP = 1556 };

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Fisica;
                        imposto.Operacao = operVenda;
                        imposto.CFOP = operVenda.CFOP;
                        imposto.ICMSCST = new CST { CodigoCST = "500" };
                        imposto.IPICST = cstIPIOutrasSaidas;
                        imposto.PISCST = cstPisOutrasSaidas;
                        imposto.COFINSCST = cstPisOutrasSaidas;

                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Juridica;
                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Fisica;
                        imposto.Operacao = operCompra;
                        imposto.CFOP = operCompra.CFOP;
                        imposto.ICMSCST = new CST { CodigoCST = "60" };
                        imposto.IPICST = cstPisEntrada;
                        imposto.PISCST = cstIPIOutrasEntradas;
                        imposto.COFINSCST = cstIPIOutrasEntradas;

                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Juridica;
                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Fisica;
                        imposto.Operacao = operUsoConsumo;
                        imposto.CFOP = operUsoConsumo.CFOP;
                        imposto.ICMSCST = new CST { CodigoCST = "00" };
                        imposto.IPICST = cstPisEntrada;
                        imposto.PISCST = cstIPIOutrasEntradas;
                        imposto.COFINSCST = cstIPIOutrasEntradas;

                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Juridica;
                        Fiscal.ImpostosDAO.Gravar(imposto, true);


                    }
                    #endregion

                    #region definindo grupos de isento

                    // Exempt groups use ICMS CST 300 on sales and 40 on both purchase kinds. That
                    // includes use and consumption, where the taxed and substitution groups use
                    // 00.
                    imposto.GrupoFiscal = grupoIsento;

                    if (Fiscal.ImpostosDAO.ListarImpostosGruposFiscais(imposto.GrupoFiscal).Count == 0)
                    {
                        operVenda.CFOP = new CFOP { CodigoCFOP = 5101 };
                        operCompra.CFOP = new CFOP { CodigoCFOP = 1101 };
                        operUsoConsumo.CFOP = new CFOP { CodigoCFOP = 1556 };

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Fisica;
                        imposto.Operacao = operVenda;
                        imposto.CFOP = operVenda.CFOP;
                        imposto.ICMSCST = new CST { CodigoCST = "300" };
                        imposto.IPICST = cstIPIOutrasSaidas;
                        imposto.PISCST = cstPisOutrasSaidas;
                        imposto.COFINSCST = cstPisOutrasSaidas;

                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Juridica;
                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Fisica;
                        imposto.Operacao = operCompra;
                        imposto.CFOP = operCompra.CFOP;
                        imposto.ICMSCST = new CST { CodigoCST = "40" };
                        imposto.IPICST = cstPisEntrada;
                        imposto.PISCST = cstIPIOutrasEntradas;
                        imposto.COFINSCST = cstIPIOutrasEntradas;

                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Juridica;
                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Fisica;
                        imposto.Operacao = operUsoConsumo;
                        imposto.CFOP = operUsoConsumo.CFOP;
                        imposto.ICMSCST = new CST { CodigoCST = "40" };
                        imposto.IPICST = cstPisEntrada;
                        imposto.PISCST = cstIPIOutrasEntradas;
                        imposto.COFINSCST = cstIPIOutrasEntradas;

                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Juridica;
                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                    }
                    #endregion

                    #region definindo grupos de isento revenda

                    // Exempt resale repeats the exempt CSTs with the resale CFOPs 5102 and 1102.
                    imposto.GrupoFiscal = grupoIsentoRevenda;

                    if (Fiscal.ImpostosDAO.ListarImpostosGruposFiscais(imposto.GrupoFiscal).Count == 0)
                    {
                        operVenda.CFOP = new CFOP { CodigoCFOP = 5102 };
                        operCompra.CFOP = new CFOP { CodigoCFOP = 1102 };
                        operUsoConsumo.CFOP = new CFOP { CodigoCFOP = 1556 };

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Fisica;
                        imposto.Operacao = operVenda;
                        imposto.CFOP = operVenda.CFOP;
                        imposto.ICMSCST = new CST { CodigoCST = "300" };
                        imposto.IPICST = cstIPIOutrasSaidas;
                        imposto.PISCST = cstPisOutrasSaidas;
                        imposto.COFINSCST = cstPisOutrasSaidas;

                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Juridica;
                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Fisica;
                        imposto.Operacao = operCompra;
                        imposto.CFOP = operCompra.CFOP;
                        imposto.ICMSCST = new CST { CodigoCST = "40" };
                        imposto.IPICST = cstPisEntrada;
                        imposto.PISCST = cstIPIOutrasEntradas;
                        imposto.COFINSCST = cstIPIOutrasEntradas;

                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Juridica;
                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Fisica;
                        imposto.Operacao = operUsoConsumo;
                        imposto.CFOP = operUsoConsumo.CFOP;
                        imposto.ICMSCST = new CST { CodigoCST = "40" };
                        imposto.IPICST = cstPisEntrada;
                        imposto.PISCST = cstIPIOutrasEntradas;
                        imposto.COFINSCST = cstIPIOutrasEntradas;

                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Juridica;
                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                    }
                    #endregion

                    #region Definindo regras de produtos com substituicao monofásico

                    // Monophasic group: sales use CFOP 5405 with ICMS 500 and PIS/COFINS CST 04,
                    // and purchases use 1403 with ICMS 60. Use-and-consumption purchases use CFOP
                    // 1407 with ICMS 90, making this the only block that replaces 1556.
                    imposto.GrupoFiscal = grupoMonofasico;

                    if (Fiscal.ImpostosDAO.ListarImpostosGruposFiscais(imposto.GrupoFiscal).Count == 0)
                    {
                        operVenda.CFOP = new CFOP { CodigoCFOP = 5405 };
                        operCompra.CFOP = new CFOP { CodigoCFOP = 1403 };
                        operUsoConsumo.CFOP = new CFOP { CodigoCFOP = 1407 };

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Fisica;
                        imposto.Operacao = operVenda;
                        imposto.CFOP = operVenda.CFOP;
                        imposto.ICMSCST = new CST { CodigoCST = "500" };
                        imposto.IPICST = cstIPIOutrasSaidas;
                        imposto.PISCST = cstPisMercadoriaAliquotaZero;
                        imposto.COFINSCST = cstPisMercadoriaAliquotaZero;

                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Juridica;
                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Fisica;
                        imposto.Operacao = operCompra;
                        imposto.CFOP = operCompra.CFOP;
                        imposto.ICMSCST = new CST { CodigoCST = "60" };
                        imposto.IPICST = cstPisEntrada;
                        imposto.PISCST = cstIPIOutrasEntradas;
                        imposto.COFINSCST = cstIPIOutrasEntradas;

                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Juridica;
                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Fisica;
                        imposto.Operacao = operUsoConsumo;
                        imposto.CFOP = operUsoConsumo.CFOP;
                        imposto.ICMSCST = new CST { CodigoCST = "90" };
                        imposto.IPICST = cstPisEntrada;
                        imposto.PISCST = cstIPIOutrasEntradas;
                        imposto.COFINSCST = cstIPIOutrasEntradas;

                        Fiscal.ImpostosDAO.Gravar(imposto, true);

                        imposto.PessoaFisicaJuridica = Imposto.Pessoa.Juridica;
                        Fiscal.ImpostosDAO.Gravar(imposto, true);
                    }
                    #endregion
                }
            }
            catch (Exception err)
            {
                Functions.Auxiliar.RecuperarErro(err, true);
            }
        }

        /// <summary>
        /// Migrates promotions from one item per promotion row to the promocoesmercadorias link
        /// table. The guard needs both tables and the old RegistroMercadoria column. Once a full
        /// run has dropped that column, every later call returns at once.
        /// </summary>
        public static void AtualizarPromocoes()
        {
            if (!VerificarExistenciaTabela("promocoes") || !VerificarExistenciaTabela("promocoesmercadorias") || !VerificarExistenciaCampo("promocoes", "RegistroMercadoria"))
                return;

            // If no promotion has an item code above zero, nothing is moved and the old columns
            // are kept, so the next call checks again.
            if(Convert.ToInt32(ExecutarComando("SELECT IFNULL(COUNT(*), 0) FROM promocoes WHERE RegistroMercadoria > 0", TipoComando.ExecuteScalar)) == 0)
                return;

            // Copies every promotion row with its size, including rows whose RegistroMercadoria is
            // 0. This must run before RemoverColunasPromocao, because it reads the columns that
            // call drops. Example: promotion 7 with item 15 and size G becomes link row (7, 15,
            // G).
            ExecutarComando(@"INSERT INTO promocoesmercadorias (RegistroPromocao, RegistroMercadoria, RegistroTamanho)
                                SELECT CodigoPromocao, RegistroMercadoria, RegistroTamanho FROM promocoes");

            RemoverColunasPromocao();

            // Descriptions are rebuilt from the link table, which still has RegistroTamanho after
            // the drop.
            AtualizarDescricaoPromocao();
        }

        /// <summary>
        /// Both columns go in one ALTER TABLE, and after it the column check in AtualizarPromocoes
        /// fails.
        /// </summary>
        private static void RemoverColunasPromocao()
        {
            ExecutarComando(@"ALTER TABLE promocoes 
                                    DROP COLUMN RegistroTamanho,
                                    DROP COLUMN RegistroMercadoria");
        }
        /// <summary>
        /// Sets promocoes.Descricao by joining each promotion to a derived table in which each
        /// UNION branch builds one kind of text. A single item with a size gives PROMOÇÃO, the
        /// upper-cased item name and the size in brackets; item camisa with size G gives PROMOÇÃO
        /// CAMISA(G). A single item with an empty size gives PROMOÇÃO CAMISA. More than one item
        /// gives quantity and price truncated to 0 and 2 decimals; 3.9 and 9.999 give PROMOÇÃO 3
        /// POR R$9.99. The single-item branches need a matching mercadorias row, and promotions
        /// matching no branch keep their description.
        /// </summary>
        private static void AtualizarDescricaoPromocao()
        {
            ExecutarComando(@"UPDATE promocoes,
                                (
		                            SELECT  pm.*, CONCAT('PROMOÇÃO ', Upper(m.NomeMercadoria), '(', pm.RegistroTamanho, ')') as Descricao, count(*) 
		                            FROM promocoesmercadorias AS pm 
		                            INNER JOIN mercadorias AS m ON m.CodigoMercadoria = pm.RegistroMercadoria
		                            WHERE pm.RegistroTamanho <> ''
		                            GROUP by pm.RegistroPromocao
		                            HAVING Count(*) = 1
	                            UNION all
		                            SELECT  pm.*, CONCAT('PROMOÇÃO ', Upper(m.NomeMercadoria)) as descricao, count(*) 
		                            FROM promocoesmercadorias AS pm 
		                            INNER JOIN mercadorias AS m ON m.CodigoMercadoria = pm.RegistroMercadoria
		                            WHERE pm.RegistroTamanho = ''
		                            GROUP BY pm.RegistroPromocao
		                            HAVING Count(*) = 1
	                            UNION all
		                            SELECT  pm.*, CONCAT('PROMOÇÃO ', TRUNCATE(p.Quantidade, 0), ' POR R$', TRUNCATE(p.Preco, 2)) AS descricao, count(*) 
		                            FROM promocoesmercadorias AS pm 
		                            INNER join promocoes AS p ON p.CodigoPromocao = pm.RegistroPromocao
		                            GROUP by pm.RegistroPromocao
		                            HAVING Count(*) > 1) AS src
                            SET
                                promocoes.Descricao = src.Descricao
                            WHERE
                                promocoes.CodigoPromocao = src.RegistroPromocao;");
        }

        /// <summary>
        /// Returns true when the named table holds at least one row. A null name is treated as
        /// empty. Each backtick in the name is doubled so the whole name stays inside one quoted
        /// MySQL identifier: a`b is queried as `a``b`.
        /// </summary>
        private static bool ExisteRegistro(string nomeTabela)
        {
            return Convert.ToInt32(ExecutarComando("SELECT COUNT(*) FROM `" + (nomeTabela ?? string.Empty).Replace("`", "``") + "`", Connection.TipoComando.ExecuteScalar)) > 0;
        }
    }
}
