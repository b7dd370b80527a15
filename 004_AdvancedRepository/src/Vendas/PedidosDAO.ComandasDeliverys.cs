/*
 * Reads, writes and deletes comanda and delivery orders, mapping each database row into a Pedido.
 * Queries are built from the CamposComandas or CamposDeliverys column lists and run through
 * ExecutarComando. DefinirComanda and DefinirDelivery then turn each row into a Pedido and apply
 * Configuracao settings: display initials, the soneca flag and a default delivery fee. Writes pass
 * a key dictionary and a values dictionary to GravarRegistro, and deletes pass a key dictionary to
 * ExcluirRegistro. The readers catch exceptions, hand them to Auxiliar.RecuperarErro and return a
 * blank Pedido, 0 or an empty list instead of throwing.
 */
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Financeiro;
using static Advanced.Domain.Entities.Parametros;
using Advanced.Domain.Entities.Utils.Extensions;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using System.Data;
using System.Globalization;
using static Advanced.Repository.Connection;

namespace Advanced.Repository.Vendas
{
    public partial class PedidosDAO
    {
        #region Métodos Privados
        /// <summary>
        /// Builds a comanda Pedido from one row of the CamposComandas query. The text of each
        /// column is parsed through Auxiliar.IsInt, IsDate or IsDecimal. After that, three derived
        /// values are set: the display text, the soneca flag and the lock flag. With TempoSoneca
        /// above zero, each call also runs one RecuperarMinutosUltimoItem lookup.
        /// </summary>
        static Pedido DefinirComanda(DataRow dr)
        {
            // Exibicao starts as the comanda number as text and is only replaced below when the
            // customer-initials setting applies.
            var comanda = new Pedido()
            {
                CodigoPedido = Auxiliar.IsInt(dr["CodigoComanda"].ToString()),
                Exibicao = dr["CodigoComanda"].ToString(),
                DataHoraPedido = Auxiliar.IsDate(dr["DataHoraComanda"].ToString()),
                NomeCliente = dr["NomeCliente"].ToString(),
                Usuario = new Domain.Entities.Cadastros.UsuarioMin()
                {
                    CodigoUsuario = Auxiliar.IsInt(dr["RegistroUsuario"].ToString()),
                    NomeUsuario = dr["NomeUsuario"].ToString()
                },
                Saida = new Domain.Entities.Estoque.Saida()
                {
                    CodigoSaida = Auxiliar.IsInt(dr["RegistroSaida"].ToString()),
                },
                DataHoraImpressaoConferencia = Auxiliar.IsDate(dr["DataHoraImpressaoConferencia"].ToString()),
                UsuarioImpressaoConferencia = new UsuarioMin
                {
                    CodigoUsuario = Auxiliar.IsInt(dr["RegistroUsuarioImpressaoConferencia"].ToString()),
                    NomeUsuario = dr["NomeUsuarioImpressaoConferencia"].ToString()
                },
                TaxaGarcom = Auxiliar.IsDecimal(dr["TaxaGarcom"].ToString()),
                ValorCouvertArtistico = Auxiliar.IsDecimal(dr["ValorCouvertArtistico"].ToString()),
                ValorTroco = Auxiliar.IsDecimal(dr["ValorTroco"].ToString()),
                QuantidadePessoasMesa = Auxiliar.IsInt(dr["QuantidadePessoasMesa"].ToString())
            };

            // The customer name replaces the number on display only when the name has non-blank
            // text and isExibirInicialClienteComandas is on. The name is passed through
            // QuebrarTexto with 3 and upper-cased.
            if (!string.IsNullOrWhiteSpace(comanda.NomeCliente) && Configuracao.isExibirInicialClienteComandas)
            {
                comanda.Exibicao = comanda.NomeCliente;
                if (comanda.Exibicao.Length > 0)
                    comanda.Exibicao = Auxiliar.QuebrarTexto(comanda.Exibicao, 3).ToUpper();
            }

            // TempoSoneca of 0 turns this off, and the && skips the minutes query entirely. Worked
            // example: TempoSoneca 30 with the last item 45 minutes ago gives 45 >= 30, so
            // isSoneca is true; with the last item 20 minutes ago the flag stays at its default.
            if (Configuracao.TempoSoneca > 0 && RecuperarMinutosUltimoItem(NomeTabelaComandas, comanda.CodigoPedido) >= Configuracao.TempoSoneca)
                comanda.isSoneca = true;

            // A comanda counts as locked once its conference print time is set. This test relies
            // on an unprinted comanda coming back as DateTime.MinValue.
            // DesconfirmarImpressaoConferenciaComanda writes that same value back to unlock it.
            comanda.isBloqueado = comanda.DataHoraImpressaoConferencia != DateTime.MinValue;
            return comanda;
        }

        /// <summary>
        /// Builds a delivery Pedido from one row of the CamposDeliverys query. The customer is
        /// loaded in full through EntidadesDAO.Recuperar, so every mapped row costs one more
        /// lookup. Observacao is always set to "Em Entrega", whatever the row holds. StatusOnline
        /// is cast directly from the stored integer.
        /// </summary>
        static Pedido DefinirDelivery(DataRow dr)
        {
            var delivery = new Pedido()
            {
                CodigoPedido = Auxiliar.IsInt(dr["CodigoDelivery"].ToString()),
                DataHoraPedido = Auxiliar.IsDate(dr["DataHoraDelivery"].ToString()),
                Entidade = EntidadesDAO.Recuperar(Auxiliar.IsInt(dr["RegistroEntidade"].ToString())),
                Usuario = new Domain.Entities.Cadastros.UsuarioMin()
                {
                    CodigoUsuario = Auxiliar.IsInt(dr["RegistroUsuario"].ToString()),
                    NomeUsuario = dr["NomeUsuario"].ToString()
                },
                IsVellaVik = Auxiliar.IsBool(dr["isOnline"].ToString()),
                RegistroPedidoZTR = Auxiliar.IsInt(dr["RegistroPedidoZTR"].ToString()),
                FormaPagamento = new FormaPagamentoMin
                {
                    CodigoFormaPagamento = Auxiliar.IsInt(dr["RegistroFormaPagamento"].ToString()),
                    NomeFormaPagamento = dr["NomeFormaPagamento"].ToString(),
                    BandeiraNF = dr["Bandeira"].ToString(),
                    CnpjCredenciadora = dr["CnpjCredenciadora"].ToString()
                },
                Operadora = new OperadoraMin
                {
                    CodigoOperadora = Auxiliar.IsInt(dr["RegistroOperadora"].ToString()),
                    NomeOperadora = dr["NomeOperadora"].ToString()
                },
                Troco = Auxiliar.IsDecimal(dr["Troco"].ToString()),
                ValorTroco = Auxiliar.IsDecimal(dr["ValorTroco"].ToString()),
                Endereco = new Domain.Entities.Cadastros.Endereco()
                {
                    NomeEndereco = dr["NomeEndereco"].ToString(),
                    Bairro = dr["Bairro"].ToString(),
                    Complemento = dr["Complemento"].ToString(),
                    CEP = dr["CEP"].ToString(),
                    Numero = dr["Numero"].ToString(),
                    Cidade = new Domain.Entities.Cadastros.Cidade
                    {
                        CodigoCidade = Auxiliar.IsInt(dr["RegistroCidade"].ToString()),
                    }
                },
                TaxaEntrega = Auxiliar.IsDecimal(dr["TaxaEntrega"].ToString()),
                isRetiradaEstabelecimento = Auxiliar.IsBool(dr["isRetiradaEstabelecimento"].ToString()),
                Observacao = "Em Entrega",
                Entregador = new EntidadeMin
                {
                    CodigoEntidade = Auxiliar.IsInt(dr["RegistroEntregador"].ToString()),
                    NomeEntidade = dr["NomeEntregador"].ToString()
                },
                CPFCNPJCliente = dr["CPFCNPJCliente"].ToString(),
                RegistroNotaFiscal = Auxiliar.IsInt(dr["RegistroNotaFiscal"].ToString()),
                DataHoraEntrega = Auxiliar.IsDate(dr["DataHoraEntrega"].ToString()),
                StatusOnline = (Domain.Entities.VellaVik.StatusPedido)Auxiliar.IsInt(dr["StatusOnline"].ToString()),
            };
            // The display status is the enum name after its last underscore: a member named A_B
            // shows as "B", and a name with no underscore is kept whole. An integer that matches
            // no member would print as its number.
            delivery.NomeStatusOnline = delivery.StatusOnline.ToString().Split('_').Last();

            // The configured TaxaEntregaDelivery fills in only when all three hold: the stored fee
            // is 0, the order is not a pickup, and IsVellaVik is false. For example, fee 0,
            // isRetiradaEstabelecimento false and IsVellaVik false gives the configured fee. Any
            // non-zero stored fee is kept as it is.
            if (delivery.TaxaEntrega == 0 && delivery.isRetiradaEstabelecimento is false)
                if (delivery.IsVellaVik is false)
                    delivery.TaxaEntrega = Configuracao.TaxaEntregaDelivery;

            return delivery;
        }

        #endregion

        #region Métodos Públicos
        /// <summary>
        /// Returns the highest comanda number reserved as pre-registered. A non-zero
        /// Configuracao.ComandaFinal wins outright. Otherwise it uses the largest code in
        /// ComandasCadastradas, which is 0 when that table is empty (through ifnull) or when the
        /// query fails.
        /// </summary>
        static int RecuperarMaiorComandaConfigurada()
        {
            if (Configuracao.ComandaFinal != 0)
                return Configuracao.ComandaFinal;

            int codigoComanda = 0;
            string sql = "SELECT ifnull(MAX(CodigoComanda), 0) CodigoComanda FROM ComandasCadastradas";

            try
            {
                DataTable dt = (DataTable)(ExecutarComando(sql, TipoComando.ExecuteDataTable));
                if (dt.Rows.Count > 0)
                    codigoComanda = Auxiliar.IsInt(dt.Rows[0]["CodigoComanda"].ToString());
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return codigoComanda;
        }

        /// <summary>
        /// Picks a comanda number above the configured maximum that no open comanda uses. With
        /// isProcurarComandaLivre on, it fills the first gap in the used numbers. Otherwise it
        /// takes one past the highest used number. If the query fails, it returns whatever
        /// codigoComanda held at that point, which is usually 0.
        /// </summary>
        public static int RecuperarCodigoComandaLivre()
        {
            int maiorComandaConfigurada = RecuperarMaiorComandaConfigurada();
            int codigoComanda = 0;
            // comandaAnterior holds the previous used code while the gap search runs. comandaXFrom
            // counts up from the maximum once per row read before a gap is found.
            int comandaAnterior = maiorComandaConfigurada;
            int comandaXFrom = maiorComandaConfigurada;

            // The gap search reads every used code above the maximum. The other mode needs only
            // their MAX, with ifnull returning 0 when there are none.
            string sql = $"SELECT CodigoComanda FROM Comandas WHERE CodigoComanda > {maiorComandaConfigurada}";
            if (!Configuracao.isProcurarComandaLivre)
                sql = $"SELECT IFNULL(MAX(CodigoComanda), 0) CodigoComanda FROM Comandas WHERE CodigoComanda > {maiorComandaConfigurada}";

            try
            {
                DataTable dt = (DataTable)ExecutarComando(sql, TipoComando.ExecuteDataTable);

                if (Configuracao.isProcurarComandaLivre)
                {
                    // The loop compares each code with the one before, so it treats the rows as
                    // ascending. Trace with a maximum of 50 and used codes 51, 52 and 54: 51-50
                    // and 52-51 are both 1, then 54-52 is 2, so 53 is chosen. Once a number is
                    // chosen, the remaining rows are skipped by the == 0 check.
                    foreach (DataRow dr in dt.Rows)
                    {
                        if (codigoComanda == 0)
                        {
                            int codigoAux = Auxiliar.IsInt(dr["CodigoComanda"].ToString());

                            if (codigoAux - comandaAnterior > 1)
                                codigoComanda = comandaAnterior + 1;

                            comandaAnterior = codigoAux;
                            comandaXFrom++;
                        }
                    }

                    // No gap was found, so the next number after the contiguous run is used. Used
                    // codes 51 and 52 leave comandaXFrom at 52, giving 53. With no used codes at
                    // all, 50 becomes 51.
                    if (codigoComanda == 0)
                        codigoComanda = comandaXFrom + 1;
                }
                else
                {
                    // MAX plus one, e.g. used codes 51 to 60 give 61. When none are used, ifnull
                    // makes the MAX 0, giving 1, and the check below then lifts 1 to maximum+1,
                    // e.g. 51.
                    if (dt.Rows.Count > 0)
                        codigoComanda = Auxiliar.IsInt(dt.Rows[0]["CodigoComanda"].ToString()) + 1;

                    if (codigoComanda < maiorComandaConfigurada)
                        codigoComanda = maiorComandaConfigurada + 1;
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return codigoComanda;
        }

        /// <summary>
        /// nomeTabela picks both the column list and the key column. For any name other than the
        /// two table constants no row is mapped, so the caller gets the blank Pedido created first.
        /// Only the first row returned is used.
        /// </summary>
        public static Pedido Recuperar(string nomeTabela, int codigoPedido)
        {
            // Callers receive this blank object, not null, when nothing is found or the query
            // throws.
            Pedido comanda = new Pedido();
            string sql = string.Empty;

            if (nomeTabela == NomeTabelaComandas)
                sql = "SELECT " + CamposComandas + $" WHERE CodigoComanda={codigoPedido}";
            else if (nomeTabela == NomeTabelaDeliverys)
                sql = "SELECT " + CamposDeliverys + $" WHERE CodigoDelivery={codigoPedido}";

            try
            {
                DataTable dt = (DataTable)ExecutarComando(sql, TipoComando.ExecuteDataTable);

                if (dt.Rows.Count > 0)
                {
                    if (nomeTabela == NomeTabelaComandas)
                        comanda = DefinirComanda(dt.Rows[0]);
                    else if (nomeTabela == NomeTabelaDeliverys)
                        comanda = DefinirDelivery(dt.Rows[0]);
                }

            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return comanda;
        }

        /// <summary>
        /// Looks up a delivery by its RegistroPedidoZTR instead of its own code. The first matching
        /// row is mapped, and a blank Pedido is returned otherwise.
        /// </summary>
        public static Pedido RecuperarPorCodigoZTR(int codigoPedido)
        {
            Pedido comanda = new Pedido();
            string sql = "SELECT " + CamposDeliverys + $" WHERE RegistroPedidoZTR={codigoPedido}";

            try
            {
                DataTable dt = (DataTable)ExecutarComando(sql, TipoComando.ExecuteDataTable);

                if (dt.Rows.Count > 0)
                    comanda = DefinirDelivery(dt.Rows[0]);

            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return comanda;
        }

        /// <summary>
        /// Rebuilds a delivery from the saidas table rather than Deliverys, matching
        /// s.RegistroPedido to the given code. The LEFT JOINs keep the row even when there is no
        /// cash movement or payment form. In that case the payment fields come back empty. When
        /// several movements exist, only the first row returned is used.
        /// </summary>
        public static Pedido RecuperarPorSaida(int codigoPedido)
        {
            Pedido pedido = new Pedido();
            // DataHoraDelivery is taken from the last 19 characters of s.Observacao (SUBSTRING
            // with start -19) and then parsed by Auxiliar.IsDate. It is therefore only right when
            // the observation ends with a date-time text of exactly that length.
            string sql = $@"SELECT s.RegistroPedido, SUBSTRING(s.Observacao, -19,19) as DataHoraDelivery, 
                                    s.RegistroEntidade, s.isRetiradaEstabelecimento, s.TaxaEntrega,
                                     m.RegistroFormaPagamento, f.NomeFormaPagamento, s.Troco, s.RegistroEntidade, s.DataHoraEntrega
                                    FROM saidas as s
                                    LEFT JOIN caixasmovimentacoes as m on s.CodigoSaida = m.RegistroSaida
                                    LEFT JOIN formaspagamento as f on f.CodigoFormaPagamento = m.RegistroFormaPagamento  
                                                                         WHERE s.RegistroPedido = {codigoPedido};";

            try
            {
                DataTable dt = (DataTable)ExecutarComando(sql, TipoComando.ExecuteDataTable);
                if (dt.Rows.Count > 0)
                {
                    var dr = dt.Rows[0];
                    // Unlike DefinirDelivery, the address comes from the entity's principal
                    // address through EnderecosDAO, not from stored address columns. The operator,
                    // courier and IsVellaVik fields are left unset.
                    pedido = new Pedido()
                    {
                        CodigoPedido = Auxiliar.IsInt(dr["RegistroPedido"].ToString()),
                        DataHoraPedido = Auxiliar.IsDate(dr["DataHoraDelivery"].ToString()),
                        Entidade = EntidadesDAO.Recuperar(Auxiliar.IsInt(dr["RegistroEntidade"].ToString())),
                        FormaPagamento = new FormaPagamentoMin
                        {
                            CodigoFormaPagamento = Auxiliar.IsInt(dr["RegistroFormaPagamento"].ToString()),
                            NomeFormaPagamento = dr["NomeFormaPagamento"].ToString(),
                        },
                        Troco = Auxiliar.IsDecimal(dr["Troco"].ToString()),
                        Endereco = EnderecosDAO.RecuperarPrincipalPorEntidade(Auxiliar.IsInt(dr["RegistroEntidade"].ToString())),
                        TaxaEntrega = Auxiliar.IsDecimal(dr["TaxaEntrega"].ToString()),
                        isRetiradaEstabelecimento = Auxiliar.IsBool(dr["isRetiradaEstabelecimento"].ToString()),
                        Observacao = "Em Entrega",
                        DataHoraEntrega = Auxiliar.IsDate(dr["DataHoraEntrega"].ToString()),
                    };

                    // Same default-fee rule as DefinirDelivery. IsVellaVik isn't filled from the
                    // row here, so this test sees whatever value a new Pedido starts with.
                    if (pedido.TaxaEntrega == 0 && pedido.isRetiradaEstabelecimento is false)
                        if (pedido.IsVellaVik is false)
                            pedido.TaxaEntrega = Configuracao.TaxaEntregaDelivery;
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return pedido;
        }

        /// <summary>
        /// Maps a RegistroPedidoZTR to the local CodigoDelivery. It returns 0 when no delivery
        /// matches or the query fails.
        /// </summary>
        public static int RecuperarCodigoDeliveryZTR(int codigoPedido)
        {
            int codigoPedidoi = 0;
            string sql = $"SELECT CodigoDelivery FROM Deliverys WHERE RegistroPedidoZTR={codigoPedido}";

            try
            {
                DataTable dt = (DataTable)ExecutarComando(sql, TipoComando.ExecuteDataTable);

                if (dt.Rows.Count > 0)
                    codigoPedidoi = Auxiliar.IsInt(dt.Rows[0]["CodigoDelivery"].ToString());
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return codigoPedidoi;
        }

        /// <summary>
        /// Writes only ValorTroco for one comanda or delivery. It returns true once the UPDATE runs
        /// without throwing. An unknown table name throws, is caught and logged through
        /// RecuperarErro, and yields false.
        /// </summary>
        public static bool AtualizaTroco(string nomeTabela, Pedido pedido)
        {
            bool isGravou = false;
            string sql = string.Empty;
            // en-US formatting keeps a dot as the decimal separator inside the SQL text, so 12,50
            // in a comma culture is written as 12.50.
            string valorTroco = pedido.ValorTroco.ToString(CultureInfo.CreateSpecificCulture("en-US"));

            try
            {
                // The literal table names "Comandas" and "Deliverys" are compared here, not the
                // NomeTabela constants used elsewhere.
                if (nomeTabela == "Comandas")
                    sql = $"UPDATE {nomeTabela} SET ValorTroco = {valorTroco} WHERE CodigoComanda = {pedido.CodigoPedido}";
                else if (nomeTabela == "Deliverys")
                    sql = $"UPDATE {nomeTabela} SET ValorTroco = {valorTroco} WHERE CodigoDelivery = {pedido.CodigoPedido}";
                else
                    throw new Exception("ERRO: AT01 - tabela invalida");

                ExecutarComando(sql, TipoComando.ExecuteNonQuery);

                isGravou = true;
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return isGravou;
        }

        /// <summary>
        /// Collects key and column values for GravarRegistro and passes isGravarLog and isUpdate
        /// through unchanged. There is no try/catch, so a null Usuario, Saida, FormaPagamento,
        /// Operadora, Endereco, Endereco.Cidade or Entregador throws to the caller. So does an
        /// Entidade that isn't an EntidadeMin.
        /// </summary>
        public static bool Gravar(string nomeTabela, Pedido model, bool isGravarLog = true, bool isUpdate = false)
        {
            var registroNovoChave = new Dictionary<string, object>();
            // The customer name is run through QuebrarTexto with 25 and stored back on the
            // caller's model before it is written.
            model.NomeCliente = Auxiliar.QuebrarTexto(model.NomeCliente, 25);
            var registrosValores = new Dictionary<string, object>{
                { "RegistroUsuario", model.Usuario.CodigoUsuario }
            };

            if (nomeTabela == NomeTabelaComandas)
            {
                // A comanda code is both the key and a written value, so the caller must already
                // have chosen it, e.g. from RecuperarCodigoComandaLivre.
                registroNovoChave.Add("CodigoComanda", model.CodigoPedido);

                registrosValores.Add("CodigoComanda", model.CodigoPedido);
                // DateTime.MinValue means no time was set, so the current time is stored instead.
                registrosValores.Add("DataHoraComanda", model.DataHoraPedido == DateTime.MinValue ? DateTime.Now : model.DataHoraPedido);
                registrosValores.Add("NomeCliente", model.NomeCliente);
                registrosValores.Add("RegistroSaida", model.Saida.CodigoSaida);
                registrosValores.Add("TaxaGarcom", model.TaxaGarcom);
                registrosValores.Add("ValorCouvertArtistico", model.ValorCouvertArtistico);
                registrosValores.Add("QuantidadePessoasMesa", model.QuantidadePessoasMesa);
                registrosValores.Add("ValorTroco", model.ValorTroco);
            }
            else if (nomeTabela == NomeTabelaDeliverys)
            {
                // CodigoDelivery goes only into the key and is not among the values written. After
                // an insert, the new code is read back below.
                registroNovoChave.Add("CodigoDelivery", model.CodigoPedido);

                registrosValores.Add("DataHoraDelivery", model.DataHoraPedido == DateTime.MinValue ? DateTime.Now : model.DataHoraPedido);
                // The cast throws InvalidCastException when Entidade is not an EntidadeMin. A null
                // Entidade casts to null and then fails on the property access.
                registrosValores.Add("RegistroEntidade", ((EntidadeMin)model.Entidade).CodigoEntidade);
                registrosValores.Add("isOnline", model.IsVellaVik);
                registrosValores.Add("RegistroPedidoZTR", model.RegistroPedidoZTR);
                registrosValores.Add("RegistroFormaPagamento", model.FormaPagamento.CodigoFormaPagamento);
                registrosValores.Add("Troco", model.Troco);
                registrosValores.Add("ValorTroco", model.ValorTroco);
                registrosValores.Add("RegistroOperadora", model.Operadora.CodigoOperadora);
                registrosValores.Add("NomeEndereco", model.Endereco.NomeEndereco);
                registrosValores.Add("Bairro", model.Endereco.Bairro);
                registrosValores.Add("Complemento", model.Endereco.Complemento);
                registrosValores.Add("Numero", model.Endereco.Numero);
                registrosValores.Add("CEP", model.Endereco.CEP);
                registrosValores.Add("RegistroCidade", model.Endereco.Cidade.CodigoCidade);
                registrosValores.Add("TaxaEntrega", model.TaxaEntrega);
                registrosValores.Add("isRetiradaEstabelecimento", model.isRetiradaEstabelecimento);
                registrosValores.Add("RegistroEntregador", model.Entregador.CodigoEntidade);
                registrosValores.Add("CPFCNPJCliente", model.CPFCNPJCliente);
                registrosValores.Add("RegistroNotaFiscal", model.RegistroNotaFiscal);
                registrosValores.Add("StatusOnline", (int)model.StatusOnline);
                // The delivery time is written only when it has a value other than MinValue;
                // otherwise the column is left out of the values entirely.
                if (model.DataHoraEntrega is not null)
                    if (model.DataHoraEntrega != DateTime.MinValue)
                        registrosValores.Add("DataHoraEntrega", model.DataHoraEntrega);

                // The card brand and the acquirer CNPJ are written only as a pair, and only when
                // both are non-empty. The CNPJ is first stripped by RemoverCaracteresEspeciais.
                if (!string.IsNullOrEmpty(model.FormaPagamento.BandeiraNF) && !string.IsNullOrEmpty(model.FormaPagamento.CnpjCredenciadora))
                {
                    registrosValores.Add("Bandeira", model.FormaPagamento.BandeiraNF);
                    registrosValores.Add("CnpjCredenciadora", Auxiliar.RemoverCaracteresEspeciais(model.FormaPagamento.CnpjCredenciadora));
                }
            }

            var isGravou = GravarRegistro(nomeTabela, registroNovoChave, registrosValores, isGravarLog, isUpdate);
            // Only new deliveries saved with logging on get their code from
            // RecuperarAutoIncrement. This read happens even when isGravou is false. With
            // isGravarLog false or on an update, model.CodigoPedido keeps the value the caller
            // gave.
            if (isGravarLog && nomeTabela == NomeTabelaDeliverys && !isUpdate)
                model.CodigoPedido = RecuperarAutoIncrement();

            return isGravou;
        }

        /// <summary>
        /// Deletes by the key column that matches the table. For any other name the key dictionary
        /// stays empty and is passed on as it is.
        /// </summary>
        public static bool Excluir(string nomeTabela, int codigoPedido, int codigoUsuario)
        {
            var registroChave = new Dictionary<string, object>();
            if (nomeTabela == NomeTabelaComandas)
                registroChave.Add("CodigoComanda", codigoPedido);
            else if (nomeTabela == NomeTabelaDeliverys)
                registroChave.Add("CodigoDelivery", codigoPedido);

            return ExcluirRegistro(nomeTabela, registroChave, true, codigoUsuario);
        }

        /// <summary>
        /// Deletes a comanda only when its number is above Configuracao.ComandaFinal, and returns
        /// false otherwise without touching the database. With ComandaFinal 50, comanda 30 is
        /// refused and 51 is deleted. With ComandaFinal 0, only codes at or below 0 are refused.
        /// The ComandasCadastradas maximum is not consulted here.
        /// </summary>
        public static bool Excluir(int codigoPedido, int codigoUsuario)
        {
            var registroChave = new Dictionary<string, object>{
                { "CodigoComanda", codigoPedido }
            };

            if (codigoPedido <= Configuracao.ComandaFinal)
                return false;
            return ExcluirRegistro("Comandas", registroChave, true, codigoUsuario);
        }

        /// <summary>
        /// A courier code of 0 lists every delivery, and any other value filters by
        /// RegistroEntregador. Newest deliveries come first, by code in descending order. Each row
        /// is mapped through DefinirDelivery and so costs one entity lookup.
        /// </summary>
        public static List<Pedido> ListarDeliverys(int codigoEntregador = 0)
        {
            List<Pedido> lista = new List<Pedido>();

            string sql = "SELECT " + CamposDeliverys;
            if (codigoEntregador != 0)
                sql += $" WHERE RegistroEntregador = {codigoEntregador}";
            sql += " ORDER BY CodigoDelivery DESC";

            try
            {
                DataTable dt = (DataTable)ExecutarComando(sql, TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    var pedido = DefinirDelivery(dr);
                    lista.Add(pedido);
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return lista;
        }

        /// <summary>
        /// Maps every comanda row, drops those whose code parses to 0, and marks each kept one as
        /// isUtilizado.
        /// </summary>
        public static List<Pedido> ListarComandas()
        {
            List<Pedido> lista = new List<Pedido>();

            string sql = "SELECT " + CamposComandas;

            try
            {
                DataTable dt = (DataTable)ExecutarComando(sql, TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    var comanda = DefinirComanda(dr);
                    if (comanda.CodigoPedido != 0)
                    {
                        comanda.isUtilizado = true;
                        lista.Add(comanda);
                    }
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return lista;
        }

        /// <summary>
        /// Returns only the non-zero codes from the comandas table, without mapping whole Pedido
        /// objects.
        /// </summary>
        public static List<int> ListarCodigosComandasOcupadas()
        {
            List<int> lista = new List<int>();

            string sql = "SELECT * FROM " + NomeTabelaComandas;

            try
            {
                DataTable dt = (DataTable)ExecutarComando(sql, TipoComando.ExecuteDataTable);
                foreach (DataRow dr in dt.Rows)
                {
                    int codigoComanda = dr.GetDataRowProperty<int>("CodigoComanda");
                    if (codigoComanda != 0)
                        lista.Add(codigoComanda);
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return lista;
        }

        /// <summary>
        /// Lists the distinct customer names on a comanda's items, or on a delivery's items when
        /// isDelivery is true, in alphabetical order through GROUP BY and ORDER BY. Every entry
        /// gets CodigoEntidade 1, and only the name differs.
        /// </summary>
        public static List<EntidadeMin> ListarClientesPedido(int codigoPedido, bool isDelivery = false)
        {
            List<EntidadeMin> lista = new List<EntidadeMin>();
            string sql = $"SELECT NomeCliente FROM ComandasItens WHERE RegistroComanda = {codigoPedido} GROUP BY NomeCliente ORDER BY NomeCliente";

            if (isDelivery)
                sql = $"SELECT NomeCliente FROM DeliverysItens WHERE RegistroDelivery = {codigoPedido} GROUP BY NomeCliente ORDER BY NomeCliente";

            try
            {
                DataTable dt = (DataTable)ExecutarComando(sql, TipoComando.ExecuteDataTable);

                foreach (DataRow dr in dt.Rows)
                {
                    EntidadeMin cliente = new EntidadeMin
                    {
                        CodigoEntidade = 1,
                        NomeEntidade = dr["NomeCliente"].ToString()
                    };

                    lista.Add(cliente);
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return lista;
        }

        /// <summary>
        /// Totals the items of deliveries that are not online and whose items have no
        /// DataHoraExclusao. The query fills NomeMercadoria, NomeUsuario, the flag columns and
        /// RegistroCategoria with fixed blanks and zeros instead of joining other tables. The
        /// result is the third element (Item3) of PromocoesDAO.ObterValoresItens over those items,
        /// or 0 if anything fails.
        /// </summary>
        public static decimal RecuperarValorTotalDeliverys()
        {
            decimal resultado = 0;
            string sql = @"SELECT DeliverysItens.*, '' NomeMercadoria, 0 isControlarEstoque, 0 isBloquearEmissaoNFCe, '' NomeUsuario, '' NomeUsuarioExclusao, 
                0 RegistroCategoria
                FROM DeliverysItens
                    INNER JOIN Deliverys ON Deliverys.CodigoDelivery = DeliverysItens.RegistroDelivery
                WHERE DeliverysItens.DataHoraExclusao is null AND Deliverys.isOnline = 0";

            try
            {
                DataTable dt = (DataTable)ExecutarComando(sql, TipoComando.ExecuteDataTable);
                List<Pedido.Item> lista = new List<Pedido.Item>();

                foreach (DataRow dr in dt.Rows)
                {
                    lista.Add(DefinirItem(NomeTabelaDeliverys, dr));
                }
                resultado = PromocoesDAO.ObterValoresItens(lista).Item3;
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return resultado;
        }

        /// <summary>
        /// Marks a comanda's conference print with the current time and the logged-in user from
        /// Parametros.Usuario, which makes DefinirComanda report it as isBloqueado. It passes false
        /// for the same two flags that Gravar forwards as isGravarLog and isUpdate.
        /// </summary>
        public static bool ConfirmarImpressaoConferenciaComanda(int codigoComanda)
        {
            var registroChave = new Dictionary<string, object>{
                { "CodigoComanda", codigoComanda }
            };

            var registrosValores = new Dictionary<string, object>{
                { "DataHoraImpressaoConferencia", DateTime.Now},
                { "RegistroUsuarioImpressaoConferencia", Domain.Entities.Parametros.Usuario.CodigoUsuario}
            };

            return GravarRegistro(NomeTabelaComandas, registroChave, registrosValores, false, false);
        }

        /// <summary>
        /// Undoes the conference print by storing DateTime.MinValue and user 0. DefinirComanda's
        /// MinValue test then treats the comanda as unprinted and unlocked again.
        /// </summary>
        public static bool DesconfirmarImpressaoConferenciaComanda(int codigoComanda)
        {
            var registroChave = new Dictionary<string, object>{
                { "CodigoComanda", codigoComanda }
            };

            var registrosValores = new Dictionary<string, object>{
                { "DataHoraImpressaoConferencia", DateTime.MinValue},
                { "RegistroUsuarioImpressaoConferencia", 0}
            };

            return GravarRegistro(NomeTabelaComandas, registroChave, registrosValores, false, false);
        }

        #endregion
    }
}
