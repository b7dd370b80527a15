/*
 * Reads and writes fiscal notes in three tables: the note header, its items and its payments,
 * using SQL text built by string interpolation and run through Connection. Header queries build a
 * WHERE fragment and pass it to the shared Listar, which appends it to the joined column list and
 * maps each row with Definir; items and payments have their own mappers. Writes go either through
 * Connection.GravarRegistro with a key dictionary and a field dictionary, or through Atualizar,
 * which sends a raw SET fragment for one note code. RecalcularTotais reads the saved items and
 * payments back, so they must be written before it runs, and the header after it if the new totals
 * are to be kept. Database errors go to Auxiliar.RecuperarErro and come back as an empty list, 0
 * or false instead of an exception.
 */
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using System;
using System.Collections.Generic;
using System.Data;

namespace Advanced.Repository.Fiscal
{
    /// <summary>
    /// All members are static and the class holds no mutable state, so each call opens its own
    /// round trip through Connection and no call depends on an earlier one except as noted on
    /// RecalcularTotais.
    /// </summary>
    public class NotasFiscaisDAO
    {
        /// <summary>
        /// These table names are public so they can appear in SQL text; items are keyed by note
        /// code plus item code, and payments by payment code alone.
        /// </summary>
        static public string NomeTabela { get; } = "NotasFiscais";
        static public string NomeTabelaItens { get; } = "NotasFiscaisItens";
        static public string NomeTabelaPagamentos { get; } = "NotasFiscaisPagamentos";

        /// <summary>
        /// The text already contains FROM and the joins, so a query is built as "SELECT " + Campos
        /// + " WHERE ...". The joined registry values are aliased (NomeEntidadeCadastro,
        /// NomeOperacaoCadastro, TipoOperacaoCadastro) so they do not collide with the columns of
        /// the same kind that the note stores itself. Because the joined tables can share column
        /// names with the note table, every WHERE fragment passed to Listar qualifies its columns
        /// with NomeTabela.
        /// </summary>
        static private string Campos { get; } = $@"{NomeTabela}.*, e.NomeEntidade NomeEntidadeCadastro, e.CpfCnpj, e.RGIE, o.NomeOperacao NomeOperacaoCadastro, o.TipoOperacao TipoOperacaoCadastro, o.FinalidadeNF
            FROM {NomeTabela}
            LEFT JOIN Entidades e ON e.CodigoEntidade = {NomeTabela}.RegistroEntidade
            LEFT JOIN {OperacoesDAO.NomeTabela} o ON o.CodigoOperacao = {NomeTabela}.RegistroOperacao";

        /// <summary>
        /// The item table is aliased i, so any filter appended after this text must use i.
        /// prefixes. The columns taken from Mercadorias feed item.Mercadoria in DefinirItem.
        /// </summary>
        static private string CamposItens { get; } = $@"i.*, m.NomeMercadoria, m.NCM, m.CEST, m.CodigoBarra, m.RegistroUnidade, m.OrigemMercadoria, c.NomeCFOP
            FROM {NomeTabelaItens} i
            LEFT JOIN Mercadorias m ON m.CodigoMercadoria = i.RegistroMercadoria
            LEFT JOIN {CFOPsDAO.NomeTabela} c ON c.CodigoCFOP = i.RegistroCFOP";

        /// <summary>
        /// Builds one NotaFiscal from a row of the Campos query. Every column named here must be
        /// present in the result set, because the DataRow indexer throws on an unknown name. In
        /// this class, DateTime.MinValue is the value that means "no date": the flags and the
        /// display text at the end of the method are derived from it.
        /// </summary>
        private static NotaFiscal Definir(DataRow dr)
        {
            NotaFiscal model = new()
            {
                CodigoNotaFiscal = Auxiliar.IsInt(dr["CodigoNotaFiscal"].ToString()),
                Modelo = Auxiliar.IsInt(dr["Modelo"].ToString()),
                Serie = dr["Serie"].ToString(),
                Numero = Auxiliar.IsInt(dr["Numero"].ToString()),
                DataHoraEmissao = Auxiliar.IsDate(dr["DataHoraEmissao"].ToString()),
                Status = Auxiliar.IsInt(dr["Status"].ToString()),
                ValorTotal = Auxiliar.IsDecimal(dr["ValorTotal"].ToString()),
                DataHoraExclusao = Auxiliar.IsDate(dr["DataHoraExclusao"].ToString()),
                DataHoraContingencia = Auxiliar.IsDate(dr["DataHoraContingencia"].ToString()),
                IndicadorPresenca = Auxiliar.IsInt(dr["IndicadorPresenca"].ToString()),
                ValorMercadorias = Auxiliar.IsDecimal(dr["ValorMercadorias"].ToString()),
                ValorICMSBaseCalculo = Auxiliar.IsDecimal(dr["ValorICMSBaseCalculo"].ToString()),
                ValorICMS = Auxiliar.IsDecimal(dr["ValorICMS"].ToString()),
                ValorICMSSubstituicaoBaseCalculo = Auxiliar.IsDecimal(dr["ValorICMSSubstituicaoBaseCalculo"].ToString()),
                ValorICMSSubstituicao = Auxiliar.IsDecimal(dr["ValorICMSSubstituicao"].ToString()),
                ValorOutros = Auxiliar.IsDecimal(dr["ValorOutros"].ToString()),
                ValorFrete = Auxiliar.IsDecimal(dr["ValorFrete"].ToString()),
                ValorSeguro = Auxiliar.IsDecimal(dr["ValorSeguro"].ToString()),
                ValorIPI = Auxiliar.IsDecimal(dr["ValorIPI"].ToString()),
                ValorIPIDevolucao = Auxiliar.IsDecimal(dr["ValorIPIDevolucao"].ToString()),
                ValorDesconto = Auxiliar.IsDecimal(dr["ValorDesconto"].ToString()),
                ValorPIS = Auxiliar.IsDecimal(dr["ValorPIS"].ToString()),
                ValorCOFINS = Auxiliar.IsDecimal(dr["ValorCOFINS"].ToString()),
                ValorPagamento = Auxiliar.IsDecimal(dr["ValorPagamento"].ToString()),
                QuantidadeVolume = Auxiliar.IsDecimal(dr["QuantidadeVolume"].ToString()),
                PesoLiquido = Auxiliar.IsDecimal(dr["PesoLiquido"].ToString()),
                PesoBruto = Auxiliar.IsDecimal(dr["PesoBruto"].ToString()),
                DataHoraCadastro = Auxiliar.IsDate(dr["DataHoraCadastro"].ToString()),
                DataMovimentacao = Auxiliar.IsDate(dr["DataMovimentacao"].ToString()),
                MotivoContingencia = dr["MotivoContingencia"].ToString(),
                InformacoesFisco = dr["InformacoesFisco"].ToString(),
                InformacoesComplementares = dr["InformacoesComplementares"].ToString(),
                DataHoraImpressaoDanfce = Auxiliar.IsDate(dr["DataHoraImpressaoDanfce"].ToString()),
                ChaveNotaFiscalReferenciada = dr["ChaveNotaFiscalReferenciada"].ToString(),
                TipoEmissao = (TipoEmissao)Auxiliar.IsInt(dr["TipoEmissao"].ToString()),
                Ambiente = (Domain.Entities.Configuracao.Ambiente)Auxiliar.IsInt(dr["Ambiente"].ToString()),
                Mensagem = dr["Mensagem"].ToString(),
                Chave = dr["Chave"].ToString(),
                XML = dr["XML"].ToString(),
                NumeroRecibo = dr["NumeroRecibo"].ToString(),
                ProtocoloAutorizacao = dr["ProtocoloAutorizacao"].ToString(),
                XMLInutilizacao = dr["XMLInutilizacao"].ToString(),
                ProtocoloInutilizacao = dr["ProtocoloInutilizacao"].ToString(),
                XMLCancelamento = dr["XMLCancelamento"].ToString(),
                ProtocoloCancelamento = dr["ProtocoloCancelamento"].ToString(),
                ModalidadeFrete = Auxiliar.IsInt(dr["ModalidadeFrete"].ToString()),
                PlacaVeiculo = dr["PlacaVeiculo"].ToString(),
                EstadoVeiculo = dr["EstadoVeiculo"].ToString(),
                RNTCVeiculo = dr["RNTCVeiculo"].ToString(),
                Especie = dr["Especie"].ToString(),
                Marca = dr["Marca"].ToString(),
                NumeracaoVolume = dr["NumeracaoVolume"].ToString()
            };
            // Only the entity code comes from the note row itself; the text fields below are read
            // from the copies stored on the note, some with a fallback to the joined Entidades
            // row.
            model.Entidade.CodigoEntidade = Auxiliar.IsInt(dr["RegistroEntidade"].ToString());
            // Ler prefers the value stored on the note and falls back to the joined registry
            // column only when the stored value is null or empty. For example, a NomeEntidade of
            // "" with NomeEntidadeCadastro "Loja A" yields "Loja A", while a stored "Loja B" wins
            // over any registry value.
            string Ler(string coluna, string colunaCadastro) => string.IsNullOrEmpty(dr[coluna].ToString()) ? dr[colunaCadastro].ToString() : dr[coluna].ToString();
            model.Entidade.NomeEntidade = Ler("NomeEntidade", "NomeEntidadeCadastro");
            // The note column and the joined column have different names here (CpfCnpjEntidade
            // against CpfCnpj, and IEEntidade against RGIE on the next line), so both names must
            // stay in step with the Campos select list.
            model.Entidade.CpfCnpj = Ler("CpfCnpjEntidade", "CpfCnpj");
            model.Entidade.RGIE = Ler("IEEntidade", "RGIE");
            // From here on the entity and address fields come only from the copies on the note,
            // with no registry fallback, so a note saved without them shows them empty.
            model.Entidade.InscricaoMunicipal = dr["IMEntidade"].ToString();
            model.Entidade.ISUF = dr["ISUFEntidade"].ToString();
            model.Entidade.Telefone = dr["TelefoneEntidade"].ToString();
            model.Entidade.Email = dr["EmailEntidade"].ToString();
            model.Entidade.Endereco.NomeEndereco = dr["EnderecoEntidade"].ToString();
            model.Entidade.Endereco.Numero = dr["NumeroEntidade"].ToString();
            model.Entidade.Endereco.Complemento = dr["ComplementoEntidade"].ToString();
            model.Entidade.Endereco.Bairro = dr["BairroEntidade"].ToString();
            model.Entidade.Endereco.CEP = dr["CEPEntidade"].ToString();
            model.Entidade.Endereco.Cidade.CodigoCidade = Auxiliar.IsInt(dr["RegistroCidadeEntidade"].ToString());
            model.Entidade.Endereco.Cidade.NomeCidade = dr["NomeCidadeEntidade"].ToString();
            model.Entidade.Endereco.Cidade.Estado = dr["EstadoEntidade"].ToString();
            model.Entidade.Endereco.Cidade.CodigoIBGE = Auxiliar.IsInt(dr["IBGECidadeEntidade"].ToString());
            model.EntidadeTransportador.CodigoEntidade = Auxiliar.IsInt(dr["RegistroEntidadeTransportador"].ToString());
            // The operation's name, type and purpose come only from the OperacoesDAO join, so they
            // show the operation's current registry values rather than values stored on the note.
            model.Operacao.CodigoOperacao = Auxiliar.IsInt(dr["RegistroOperacao"].ToString());
            model.Operacao.NomeOperacao = dr["NomeOperacaoCadastro"].ToString();
            model.Operacao.TipoOperacao = (Operacao.Tipo)Auxiliar.IsInt(dr["TipoOperacaoCadastro"].ToString());
            model.Operacao.FinalidadeNF = (Operacao.Finalidade)Auxiliar.IsInt(dr["FinalidadeNF"].ToString());
            model.UsuarioExclusao.CodigoUsuario = Auxiliar.IsInt(dr["RegistroUsuarioExclusao"].ToString());
            // A note counts as excluded, or as in contingency, exactly when the matching date
            // column was read as something other than DateTime.MinValue.
            model.IsExcluido = !model.DataHoraExclusao.Equals(DateTime.MinValue);
            model.IsContingencia = !model.DataHoraContingencia.Equals(DateTime.MinValue);
            // Gives "N/A" for a note with no emission date, and otherwise day/month/year with a
            // 24-hour time, as in "dd/MM/yyyy HH:mm:ss".
            model.DataHoraEmissaoStr = model.DataHoraEmissao.Equals(DateTime.MinValue) ? "N/A" : model.DataHoraEmissao.ToString("dd/MM/yyyy HH:mm:ss");
            return model;
        }

        /// <summary>
        /// The caller supplies only the WHERE condition, with no leading keyword. Results are
        /// always ordered by note code in ascending order.
        /// </summary>
        private static List<NotaFiscal> Listar(string where)
        {
            List<NotaFiscal> lista = new();
            try
            {
                // Called without a command type, the result is cast to DataTable here, unlike the
                // non-query calls below that pass ExecuteNonQuery. If a row fails to map, the
                // exception ends the loop, and the method returns the notes already added instead
                // of throwing.
                DataTable dt = (DataTable)Connection.ExecutarComando($"SELECT {Campos} WHERE {where} ORDER BY {NomeTabela}.CodigoNotaFiscal");
                foreach (DataRow dr in dt.Rows)
                    lista.Add(Definir(dr));
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return lista;
        }

        /// <summary>
        /// campos is raw SET text such as "Chave = ..." and is inserted as given. The return value
        /// only says that no exception occurred, because the affected-row count is never checked;
        /// an unknown note code still yields true.
        /// </summary>
        private static bool Atualizar(int codigoNotaFiscal, string campos)
        {
            try
            {
                Connection.ExecutarComando($"UPDATE {NomeTabela} SET {campos} WHERE CodigoNotaFiscal = {codigoNotaFiscal}", Connection.TipoComando.ExecuteNonQuery);
                return true;
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
                return false;
            }
        }

        /// <summary>
        /// Writes the editable header fields through GravarRegistro, keyed by CodigoNotaFiscal, and
        /// returns its result. Unlike GravarItem and GravarPagamento, this method does not assign a
        /// code itself. Status, Mensagem, Chave, XML, the protocols, the contingency fields and
        /// DataHoraEmissao are not in this field list; they change only through the single-purpose
        /// methods below.
        /// </summary>
        public static bool Gravar(NotaFiscal model, bool isGravarLog = true)
        {
            Dictionary<string, object> chave = new() { { "CodigoNotaFiscal", model.CodigoNotaFiscal } };
            // The buyer's name, document, address and contacts are stored on the note next to
            // RegistroEntidade, and Definir reads these copies back first. The two enums are
            // stored as their int values, and Definir casts them back the same way.
            Dictionary<string, object> campos = new()
            {
                { "Modelo", model.Modelo },
                { "Serie", model.Serie },
                { "Numero", model.Numero },
                { "IndicadorPresenca", model.IndicadorPresenca },
                { "RegistroEntidade", model.Entidade.CodigoEntidade },
                { "CpfCnpjEntidade", model.Entidade.CpfCnpj },
                { "NomeEntidade", model.Entidade.NomeEntidade },
                { "EnderecoEntidade", model.Entidade.Endereco.NomeEndereco },
                { "NumeroEntidade", model.Entidade.Endereco.Numero },
                { "ComplementoEntidade", model.Entidade.Endereco.Complemento },
                { "BairroEntidade", model.Entidade.Endereco.Bairro },
                { "RegistroCidadeEntidade", model.Entidade.Endereco.Cidade.CodigoCidade },
                { "NomeCidadeEntidade", model.Entidade.Endereco.Cidade.NomeCidade },
                { "EstadoEntidade", model.Entidade.Endereco.Cidade.Estado },
                { "IBGECidadeEntidade", model.Entidade.Endereco.Cidade.CodigoIBGE },
                { "CEPEntidade", model.Entidade.Endereco.CEP },
                { "TelefoneEntidade", model.Entidade.Telefone },
                { "IEEntidade", model.Entidade.RGIE },
                { "ISUFEntidade", model.Entidade.ISUF },
                { "IMEntidade", model.Entidade.InscricaoMunicipal },
                { "EmailEntidade", model.Entidade.Email },
                { "RegistroOperacao", model.Operacao.CodigoOperacao },
                { "ValorMercadorias", model.ValorMercadorias },
                { "ValorICMSBaseCalculo", model.ValorICMSBaseCalculo },
                { "ValorICMS", model.ValorICMS },
                { "ValorICMSSubstituicaoBaseCalculo", model.ValorICMSSubstituicaoBaseCalculo },
                { "ValorICMSSubstituicao", model.ValorICMSSubstituicao },
                { "ValorOutros", model.ValorOutros },
                { "ValorFrete", model.ValorFrete },
                { "ValorSeguro", model.ValorSeguro },
                { "ValorIPI", model.ValorIPI },
                { "ValorIPIDevolucao", model.ValorIPIDevolucao },
                { "ValorDesconto", model.ValorDesconto },
                { "ValorPIS", model.ValorPIS },
                { "ValorCOFINS", model.ValorCOFINS },
                { "ValorPagamento", model.ValorPagamento },
                { "ValorTotal", model.ValorTotal },
                { "QuantidadeVolume", model.QuantidadeVolume },
                { "PesoLiquido", model.PesoLiquido },
                { "PesoBruto", model.PesoBruto },
                { "DataMovimentacao", model.DataMovimentacao },
                { "InformacoesFisco", model.InformacoesFisco },
                { "InformacoesComplementares", model.InformacoesComplementares },
                { "ChaveNotaFiscalReferenciada", model.ChaveNotaFiscalReferenciada },
                { "TipoEmissao", (int)model.TipoEmissao },
                { "Ambiente", (int)model.Ambiente },
                { "ModalidadeFrete", model.ModalidadeFrete },
                { "RegistroEntidadeTransportador", model.EntidadeTransportador.CodigoEntidade },
                { "PlacaVeiculo", model.PlacaVeiculo },
                { "EstadoVeiculo", model.EstadoVeiculo },
                { "RNTCVeiculo", model.RNTCVeiculo },
                { "Especie", model.Especie },
                { "Marca", model.Marca },
                { "NumeracaoVolume", model.NumeracaoVolume }
            };
            // DataHoraCadastro is added only for a new note (code 0) or when the model already
            // carries a date. For example, code 0 with no date stores DateTime.Now; code 15 with
            // no date leaves the field out of the write; code 15 with a date stores that date
            // again.
            if (model.DataHoraCadastro != DateTime.MinValue || model.CodigoNotaFiscal == 0)
                campos.Add("DataHoraCadastro", model.DataHoraCadastro == DateTime.MinValue ? DateTime.Now : model.DataHoraCadastro);
            return Connection.GravarRegistro(NomeTabela, chave, campos, isGravarLog);
        }

        /// <summary>
        /// Returns the highest Numero stored for one model and series, with the defaults 65 and
        /// "1". It counts every row, including excluded notes. IFNULL turns an empty set into 0, so
        /// the first note of a series later gets number 1.
        /// </summary>
        public static int ObterUltimaNumeracao(int modelo = 65, string serie = "1")
        {
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando($"SELECT IFNULL(MAX(Numero), 0) Numero FROM {NomeTabela} WHERE Modelo = {modelo} AND Serie = {Connection.At(serie)}");
                // An aggregate query returns exactly one row, so reading Rows[0] directly is valid
                // even when no note matches.
                return Auxiliar.IsInt(dt.Rows[0]["Numero"].ToString());
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
                return 0;
            }
        }

        /// <summary>Recalcula os totais da nota pelos seus itens e pagamentos (NotaFiscalWindow.Gravar); uma nota nova recebe o próximo número.</summary>
        public static void RecalcularTotais(NotaFiscal nota)
        {
            // Only items that are not excluded are summed, because ListarItensPorNotaFiscal
            // filters on DataHoraExclusao. If that read fails, it returns an empty list, and every
            // item total below becomes 0.
            var itens = ListarItensPorNotaFiscal(nota.CodigoNotaFiscal);
            // Merchandise value sums SubtotalBruto, while the note total on the ValorTotal line
            // sums Subtotal. For example, items with gross 100 and 50 and subtotals 95 and 50 give
            // ValorMercadorias 150 and ValorTotal 145.
            nota.ValorMercadorias = itens.Sum(i => i.SubtotalBruto);
            nota.ValorFrete = itens.Sum(i => i.Frete);
            nota.ValorSeguro = itens.Sum(i => i.Seguro);
            nota.ValorDesconto = itens.Sum(i => i.Desconto);
            nota.ValorOutros = itens.Sum(i => i.Outro);
            nota.ValorICMSBaseCalculo = itens.Sum(i => i.Imp.ICMSBaseValor);
            nota.ValorICMS = itens.Sum(i => i.Imp.ICMSValor);
            nota.ValorICMSSubstituicaoBaseCalculo = itens.Sum(i => i.Imp.ICMSSTBaseValor);
            nota.ValorICMSSubstituicao = itens.Sum(i => i.Imp.ICMSSTValor);
            nota.ValorIPI = itens.Sum(i => i.Imp.IPIValor);
            nota.ValorPIS = itens.Sum(i => i.Imp.PISValor);
            nota.ValorCOFINS = itens.Sum(i => i.Imp.COFINSValor);
            nota.ValorTotal = itens.Sum(i => i.Subtotal);
            // Payments are summed with no exclusion filter, over every row that
            // ListarPagamentosPorNotaFiscal returns for this note.
            nota.ValorPagamento = ListarPagamentosPorNotaFiscal(nota.CodigoNotaFiscal).Sum(p => p.Valor);
            // Only a note without a number gets one, using the series and model already on the
            // note. The number is only placed on the object here; nothing is written until the
            // caller saves the header.
            if (nota.Numero == 0)
                nota.Numero = IncrementarNumeroNfe(nota.Serie, nota.Modelo);
        }

        /// <summary>
        /// The argument order is (serie, modelo), the reverse of ObterUltimaNumeracao's (modelo,
        /// serie). With a stored maximum of 41 it returns 42, and with no notes it returns 1.
        /// </summary>
        public static int IncrementarNumeroNfe(string serie, int modelo) => ObterUltimaNumeracao(modelo, serie) + 1;

        /// <summary>
        /// When no note matches, or the query fails, this returns a new empty NotaFiscal rather
        /// than null. If several rows match, the one with the lowest code is returned.
        /// </summary>
        public static NotaFiscal RecuperarPorNumero(int modelo, string serie, int numero)
        {
            var lista = Listar($"{NomeTabela}.Modelo = {modelo} AND {NomeTabela}.Serie = {Connection.At(serie)} AND {NomeTabela}.Numero = {numero}");
            return lista.Count > 0 ? lista[0] : new NotaFiscal();
        }

        /// <summary>
        /// The emission column is wrapped by Connection.DataHoraParaDataSQL and compared with the
        /// two bounds formatted by Connection.Adt; BETWEEN includes both ends. Unless
        /// isIncluirNaoAutorizadas is true, only Status 100 or 101 is kept. Excluded notes are not
        /// filtered out here.
        /// </summary>
        public static List<NotaFiscal> ListarPorPeriodo(DateTime periodoInicial, DateTime periodoFinal, bool isIncluirNaoAutorizadas) =>
            Listar($"{Connection.DataHoraParaDataSQL($"{NomeTabela}.DataHoraEmissao")} BETWEEN {Connection.Adt(periodoInicial)} AND {Connection.Adt(periodoFinal)}" +
                   (isIncluirNaoAutorizadas ? string.Empty : $" AND {NomeTabela}.Status IN (100, 101)"));

        /// <summary>
        /// Same form as ListarPorPeriodo, but on the registration date, with no status filter and
        /// no exclusion filter.
        /// </summary>
        public static List<NotaFiscal> ListarPorPeriodoCadastro(DateTime periodoInicial, DateTime periodoFinal) =>
            Listar($"{Connection.DataHoraParaDataSQL($"{NomeTabela}.DataHoraCadastro")} BETWEEN {Connection.Adt(periodoInicial)} AND {Connection.Adt(periodoFinal)}");

        /// <summary>
        /// Selects notes that have a contingency date, whose Status is anything but 100, and that
        /// have not been excluded.
        /// </summary>
        public static List<NotaFiscal> ListarEmContingencia() =>
            Listar($"{NomeTabela}.DataHoraContingencia IS NOT NULL AND {NomeTabela}.Status <> 100 AND {NomeTabela}.DataHoraExclusao IS NULL");

        /// <summary>
        /// Loads and maps every matching note only to count them, so the cost grows with the number
        /// of notes in contingency.
        /// </summary>
        public static int RecuperarQuantidadeContingencia() => ListarEmContingencia().Count;

        /// <summary>
        /// Sums ValorTotal for notes with Status 100 whose emission timestamp lies between the two
        /// bounds, both formatted by Connection.Adth. An end of DateTime.MinValue means "up to the
        /// database's now()". An empty set gives 0 through IFNULL, and so does a failure.
        /// </summary>
        public static decimal RecuperarValorEmitidoPorData(DateTime dataHoraInicial, DateTime dataHoraFinal)
        {
            string fim = dataHoraFinal.Equals(DateTime.MinValue) ? "now()" : Connection.Adth(dataHoraFinal);
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando($"SELECT IFNULL(SUM(ValorTotal), 0) Valor FROM {NomeTabela} WHERE Status = 100 AND DataHoraEmissao BETWEEN {Connection.Adth(dataHoraInicial)} AND {fim}");
                return Auxiliar.IsDecimal(dt.Rows[0]["Valor"].ToString());
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
                return 0;
            }
        }

        /// <summary>
        /// GravarChave, GravarXML and GravarProtocoloAutorizacao each overwrite one column of one
        /// note through Atualizar and touch no in-memory object.
        /// </summary>
        public static bool GravarChave(int codigoNotaFiscal, string chave) => Atualizar(codigoNotaFiscal, $"Chave = {Connection.At(chave)}");

        public static bool GravarXML(int codigoNotaFiscal, string xml) => Atualizar(codigoNotaFiscal, $"XML = {Connection.At(xml)}");

        public static bool GravarProtocoloAutorizacao(int codigoNotaFiscal, string protocolo) => Atualizar(codigoNotaFiscal, $"ProtocoloAutorizacao = {Connection.At(protocolo)}");

        /// <summary>
        /// A null message is stored as an empty string, so Mensagem never receives an SQL null from
        /// this call.
        /// </summary>
        public static bool GravarStatusMensagem(int codigoNotaFiscal, int status, string mensagem) =>
            Atualizar(codigoNotaFiscal, $"Status = {status}, Mensagem = {Connection.At(mensagem ?? string.Empty)}");

        /// <summary>
        /// Null protocol or XML values are stored as empty strings; the note's Status is not
        /// touched by this call.
        /// </summary>
        public static bool GravarCancelamento(int codigoNotaFiscal, string protocolo, string xml) =>
            Atualizar(codigoNotaFiscal, $"ProtocoloCancelamento = {Connection.At(protocolo ?? string.Empty)}, XMLCancelamento = {Connection.At(xml ?? string.Empty)}");

        public static bool GravarInutilizacao(int codigoNotaFiscal, string protocolo, string xml) =>
            Atualizar(codigoNotaFiscal, $"ProtocoloInutilizacao = {Connection.At(protocolo ?? string.Empty)}, XMLInutilizacao = {Connection.At(xml ?? string.Empty)}");

        /// <summary>Sem data, tira a nota da contingência; com data, coloca-a em contingência.</summary>
        public static bool GravarContingencia(int codigoNotaFiscal, DateTime dataHoraContingencia = default, string motivoContingencia = "") =>
            Atualizar(codigoNotaFiscal, dataHoraContingencia.Equals(DateTime.MinValue)
                ? "DataHoraContingencia = null, MotivoContingencia = ''"
                : $"DataHoraContingencia = {Connection.Adth(dataHoraContingencia)}, MotivoContingencia = {Connection.At(motivoContingencia)}");

        /// <summary>
        /// Unlike the other updaters, this one finds rows by model, series and number rather than
        /// by code, so it updates every row that shares that triple. It changes no in-memory
        /// object.
        /// </summary>
        public static bool GravarDataEmissao(int modelo, string serie, int numero, DateTime dataHoraEmissao)
        {
            try
            {
                Connection.ExecutarComando($"UPDATE {NomeTabela} SET DataHoraEmissao = {Connection.Adth(dataHoraEmissao)} WHERE Modelo = {modelo} AND Serie = {Connection.At(serie)} AND Numero = {numero}", Connection.TipoComando.ExecuteNonQuery);
                return true;
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
                return false;
            }
        }

        /// <summary>
        /// The model is changed before the database write, so if Atualizar returns false the object
        /// still holds the new date.
        /// </summary>
        public static bool AtualizarDataEmissao(NotaFiscal notaFiscal, DateTime dataHoraEmissao)
        {
            notaFiscal.DataHoraEmissao = dataHoraEmissao;
            return Atualizar(notaFiscal.CodigoNotaFiscal, $"DataHoraEmissao = {Connection.Adth(dataHoraEmissao)}");
        }

        /// <summary>
        /// Swaps the text of the dhEmi element inside the stored XML, then saves the whole XML. The
        /// current value must match character for character; otherwise the XML is saved unchanged.
        /// XML must not be null, because Replace runs outside any try. The DataHoraEmissao column
        /// is not changed by this method.
        /// </summary>
        public static bool AjustarDataEmissao(NotaFiscal notaFiscal, string dhEmissaoAtual, string dhEmissaoNova)
        {
            notaFiscal.XML = notaFiscal.XML.Replace($"<dhEmi>{dhEmissaoAtual}</dhEmi>", $"<dhEmi>{dhEmissaoNova}</dhEmi>");
            return GravarXML(notaFiscal.CodigoNotaFiscal, notaFiscal.XML);
        }

        /// <summary>
        /// The timestamp comes from the database clock (now()), not from the application's clock.
        /// </summary>
        public static bool GravarDataHoraImpressaoDanfce(int codigoNotaFiscal) => Atualizar(codigoNotaFiscal, "DataHoraImpressaoDanfce = now()");

        /// <summary>
        /// Returns true only when the note exists and has a print time; a missing note and a failed
        /// query both return false.
        /// </summary>
        public static bool VerificarImpressaoDanfce(int codigoNotaFiscal)
        {
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando($"SELECT CodigoNotaFiscal FROM {NomeTabela} WHERE CodigoNotaFiscal = {codigoNotaFiscal} AND DataHoraImpressaoDanfce IS NOT NULL");
                return dt.Rows.Count > 0;
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
                return false;
            }
        }

        //Itens
        private static NotaFiscal.Item DefinirItem(DataRow dr)
        {
            // Builds one item from a row of the CamposItens query. The CFOP object is created here
            // with its code and the joined name, and the tax data is then filled into item.Imp.
            NotaFiscal.Item item = new()
            {
                RegistroNotaFiscal = Auxiliar.IsInt(dr["RegistroNotaFiscal"].ToString()),
                CodigoItem = Auxiliar.IsInt(dr["CodigoItem"].ToString()),
                RegistroTamanho = dr["RegistroTamanho"].ToString(),
                Quantidade = Auxiliar.IsDecimal(dr["Quantidade"].ToString()),
                Preco = Auxiliar.IsDecimal(dr["Preco"].ToString()),
                Desconto = Auxiliar.IsDecimal(dr["Desconto"].ToString()),
                Frete = Auxiliar.IsDecimal(dr["Frete"].ToString()),
                Seguro = Auxiliar.IsDecimal(dr["Seguro"].ToString()),
                Outro = Auxiliar.IsDecimal(dr["Outro"].ToString()),
                Subtotal = Auxiliar.IsDecimal(dr["Subtotal"].ToString()),
                SubtotalBruto = Auxiliar.IsDecimal(dr["SubtotalBruto"].ToString()),
                IPIDevolucaoPercentual = Auxiliar.IsDecimal(dr["IPIDevolucaoPercentual"].ToString()),
                IPIDevolucaoTotal = Auxiliar.IsDecimal(dr["IPIDevolucaoTotal"].ToString()),
                CFOP = new CFOP { CodigoCFOP = Auxiliar.IsInt(dr["RegistroCFOP"].ToString()), NomeCFOP = dr["NomeCFOP"].ToString() },
                DataHoraExclusao = Auxiliar.IsDate(dr["DataHoraExclusao"].ToString())
            };
            // The goods fields come from the Mercadorias join, so they reflect the current
            // registry and not values stored on the item.
            item.Mercadoria.CodigoMercadoria = Auxiliar.IsInt(dr["RegistroMercadoria"].ToString());
            item.Mercadoria.NomeMercadoria = dr["NomeMercadoria"].ToString();
            item.Mercadoria.NCM = dr["NCM"].ToString();
            item.Mercadoria.CEST = dr["CEST"].ToString();
            item.Mercadoria.CodigoBarra = dr["CodigoBarra"].ToString();
            item.Mercadoria.OrigemMercadoria = Auxiliar.IsInt(dr["OrigemMercadoria"].ToString());
            item.Mercadoria.Unidade.CodigoUnidade = dr["RegistroUnidade"].ToString();
            // Appends the size in parentheses only when RegistroTamanho is not blank. For example,
            // "Camiseta" with size "M" gives "Camiseta (M)", and a blank size gives "Camiseta".
            item.NomeMercadoriaAgrupamento = item.Mercadoria.NomeMercadoria + (string.IsNullOrWhiteSpace(item.RegistroTamanho) ? string.Empty : $" ({item.RegistroTamanho})");

            Imposto imp = item.Imp;
            // The tax data refers to the same CFOP object that was just assigned to the item.
            imp.CFOP = item.CFOP;
            imp.ICMSCST.CodigoCST = dr["RegistroICMSCST"].ToString();
            imp.ICMSModalidade = Auxiliar.IsInt(dr["ICMSModalidade"].ToString());
            imp.ICMSAliquota = Auxiliar.IsDecimal(dr["ICMSAliquota"].ToString());
            imp.ICMSAliquotaCredito = Auxiliar.IsDecimal(dr["ICMSAliquotaCredito"].ToString());
            imp.ICMSBaseCalculo = Auxiliar.IsDecimal(dr["ICMSBaseCalculo"].ToString());
            imp.ICMSBaseValor = Auxiliar.IsDecimal(dr["ICMSBaseValor"].ToString());
            imp.ICMSBaseCalculoReducao = Auxiliar.IsDecimal(dr["ICMSBaseCalculoReducao"].ToString());
            imp.ICMSAliquotaDiferimento = Auxiliar.IsDecimal(dr["ICMSAliquotaDiferimento"].ToString());
            imp.ICMSValorDiferimento = Auxiliar.IsDecimal(dr["ICMSValorDiferimento"].ToString());
            imp.ICMSValorOperacao = Auxiliar.IsDecimal(dr["ICMSValorOperacao"].ToString());
            imp.ICMSValorCredito = Auxiliar.IsDecimal(dr["ICMSValorCredito"].ToString());
            imp.ICMSValor = Auxiliar.IsDecimal(dr["ICMSValor"].ToString());
            imp.ICMSSTModalidade = Auxiliar.IsInt(dr["ICMSSTModalidade"].ToString());
            imp.ICMSSTAliquota = Auxiliar.IsDecimal(dr["ICMSSTAliquota"].ToString());
            imp.ICMSSTBaseCalculo = Auxiliar.IsDecimal(dr["ICMSSTBaseCalculo"].ToString());
            imp.ICMSSTBaseValor = Auxiliar.IsDecimal(dr["ICMSSTBaseValor"].ToString());
            imp.ICMSSTBaseCalculoReducao = Auxiliar.IsDecimal(dr["ICMSSTBaseCalculoReducao"].ToString());
            imp.ICMSSTMVA = Auxiliar.IsDecimal(dr["ICMSSTMVA"].ToString());
            imp.ICMSSTValor = Auxiliar.IsDecimal(dr["ICMSSTValor"].ToString());
            imp.ICMSSTBaseCalculoRetido = Auxiliar.IsDecimal(dr["ICMSSTBaseCalculoRetido"].ToString());
            imp.ICMSSTValorRetido = Auxiliar.IsDecimal(dr["ICMSSTValorRetido"].ToString());
            imp.IPICST.CodigoCST = dr["RegistroIPICST"].ToString();
            imp.IPIAliquota = Auxiliar.IsDecimal(dr["IPIAliquota"].ToString());
            imp.IPIBaseCalculo = Auxiliar.IsDecimal(dr["IPIBaseCalculo"].ToString());
            imp.IPIBaseValor = Auxiliar.IsDecimal(dr["IPIBaseValor"].ToString());
            imp.IPIValor = Auxiliar.IsDecimal(dr["IPIValor"].ToString());
            // IPI return values are read once, into the item, and then copied into the tax data;
            // GravarItem writes them back from the item fields, not from Imp.
            imp.IPIDevolucaoPercentual = item.IPIDevolucaoPercentual;
            imp.IPIDevolucaoTotal = item.IPIDevolucaoTotal;
            imp.PISCST.CodigoCST = dr["RegistroPISCST"].ToString();
            imp.PISAliquota = Auxiliar.IsDecimal(dr["PISAliquota"].ToString());
            imp.PISBaseCalculo = Auxiliar.IsDecimal(dr["PISBaseCalculo"].ToString());
            imp.PISBaseValor = Auxiliar.IsDecimal(dr["PISBaseValor"].ToString());
            imp.PISValor = Auxiliar.IsDecimal(dr["PISValor"].ToString());
            imp.COFINSCST.CodigoCST = dr["RegistroCOFINSCST"].ToString();
            imp.COFINSAliquota = Auxiliar.IsDecimal(dr["COFINSAliquota"].ToString());
            imp.COFINSBaseCalculo = Auxiliar.IsDecimal(dr["COFINSBaseCalculo"].ToString());
            imp.COFINSBaseValor = Auxiliar.IsDecimal(dr["COFINSBaseValor"].ToString());
            imp.COFINSValor = Auxiliar.IsDecimal(dr["COFINSValor"].ToString());
            item.UsuarioExclusao.CodigoUsuario = Auxiliar.IsInt(dr["RegistroUsuarioExclusao"].ToString());
            item.IsExcluido = !item.DataHoraExclusao.Equals(DateTime.MinValue);
            return item;
        }

        /// <summary>
        /// A new item (code 0) gets its code from RecuperarNovoCodigo, filtered by
        /// RegistroNotaFiscal, so item codes are numbered within each note. The code is written
        /// into the model before the save, and RegistroNotaFiscal must already hold the saved
        /// note's code.
        /// </summary>
        public static bool GravarItem(NotaFiscal.Item model, bool isGravarLog = true)
        {
            if (model.CodigoItem.Equals(0))
                model.CodigoItem = Connection.RecuperarNovoCodigo(NomeTabelaItens, "CodigoItem", $"WHERE RegistroNotaFiscal = {model.RegistroNotaFiscal}");

            // The key has two parts, note plus item, and the same two values are also repeated in
            // the field list.
            Dictionary<string, object> chave = new() { { "RegistroNotaFiscal", model.RegistroNotaFiscal }, { "CodigoItem", model.CodigoItem } };
            Imposto imp = model.Imp;
            Dictionary<string, object> campos = new()
            {
                { "RegistroNotaFiscal", model.RegistroNotaFiscal },
                { "CodigoItem", model.CodigoItem },
                { "RegistroMercadoria", model.Mercadoria.CodigoMercadoria },
                { "RegistroCFOP", model.CFOP.CodigoCFOP },
                { "RegistroTamanho", model.RegistroTamanho },
                { "Quantidade", model.Quantidade },
                { "Preco", model.Preco },
                { "Desconto", model.Desconto },
                { "Frete", model.Frete },
                { "Seguro", model.Seguro },
                { "Outro", model.Outro },
                { "Subtotal", model.Subtotal },
                { "SubtotalBruto", model.SubtotalBruto },
                { "RegistroICMSCST", imp.ICMSCST.CodigoCST },
                { "ICMSModalidade", imp.ICMSModalidade },
                { "ICMSAliquota", imp.ICMSAliquota },
                { "ICMSAliquotaCredito", imp.ICMSAliquotaCredito },
                { "ICMSBaseCalculo", imp.ICMSBaseCalculo },
                { "ICMSBaseValor", imp.ICMSBaseValor },
                { "ICMSBaseCalculoReducao", imp.ICMSBaseCalculoReducao },
                { "ICMSAliquotaDiferimento", imp.ICMSAliquotaDiferimento },
                { "ICMSValorDiferimento", imp.ICMSValorDiferimento },
                { "ICMSValorOperacao", imp.ICMSValorOperacao },
                { "ICMSValorCredito", imp.ICMSValorCredito },
                { "ICMSValor", imp.ICMSValor },
                { "ICMSSTModalidade", imp.ICMSSTModalidade },
                { "ICMSSTAliquota", imp.ICMSSTAliquota },
                { "ICMSSTBaseCalculo", imp.ICMSSTBaseCalculo },
                { "ICMSSTBaseValor", imp.ICMSSTBaseValor },
                { "ICMSSTBaseCalculoReducao", imp.ICMSSTBaseCalculoReducao },
                { "ICMSSTMVA", imp.ICMSSTMVA },
                { "ICMSSTValor", imp.ICMSSTValor },
                { "ICMSSTBaseCalculoRetido", imp.ICMSSTBaseCalculoRetido },
                { "ICMSSTValorRetido", imp.ICMSSTValorRetido },
                { "RegistroIPICST", imp.IPICST.CodigoCST },
                { "IPIAliquota", imp.IPIAliquota },
                { "IPIBaseCalculo", imp.IPIBaseCalculo },
                { "IPIBaseValor", imp.IPIBaseValor },
                { "IPIValor", imp.IPIValor },
                { "IPIDevolucaoPercentual", model.IPIDevolucaoPercentual },
                { "IPIDevolucaoTotal", model.IPIDevolucaoTotal },
                { "RegistroPISCST", imp.PISCST.CodigoCST },
                { "PISAliquota", imp.PISAliquota },
                { "PISBaseCalculo", imp.PISBaseCalculo },
                { "PISBaseValor", imp.PISBaseValor },
                { "PISValor", imp.PISValor },
                { "RegistroCOFINSCST", imp.COFINSCST.CodigoCST },
                { "COFINSAliquota", imp.COFINSAliquota },
                { "COFINSBaseCalculo", imp.COFINSBaseCalculo },
                { "COFINSBaseValor", imp.COFINSBaseValor },
                { "COFINSValor", imp.COFINSValor }
            };
            // Returns the result of GravarRegistro; isGravarLog is passed through unchanged.
            return Connection.GravarRegistro(NomeTabelaItens, chave, campos, isGravarLog);
        }

        /// <summary>
        /// Stamps the in-memory item as excluded at DateTime.Now, then hands the two-part key to
        /// Connection.ExcluirRegistro and returns its result.
        /// </summary>
        public static bool ExcluirItem(NotaFiscal.Item model)
        {
            model.DataHoraExclusao = DateTime.Now;
            model.IsExcluido = true;
            return Connection.ExcluirRegistro(NomeTabelaItens, new Dictionary<string, object> { { "RegistroNotaFiscal", model.RegistroNotaFiscal }, { "CodigoItem", model.CodigoItem } });
        }

        /// <summary>
        /// Reverses ExcluirItem: it clears the in-memory date to DateTime.MinValue and calls
        /// Connection.LiberarRegistro with the same two-part key.
        /// </summary>
        public static bool LiberarItem(NotaFiscal.Item model)
        {
            model.DataHoraExclusao = DateTime.MinValue;
            model.IsExcluido = false;
            return Connection.LiberarRegistro(NomeTabelaItens, new Dictionary<string, object> { { "RegistroNotaFiscal", model.RegistroNotaFiscal }, { "CodigoItem", model.CodigoItem } });
        }

        /// <summary>
        /// Returns the note's items whose DataHoraExclusao is null, in item-code order. On failure
        /// it returns the items mapped so far, or an empty list.
        /// </summary>
        public static List<NotaFiscal.Item> ListarItensPorNotaFiscal(int codigoNotaFiscal)
        {
            List<NotaFiscal.Item> lista = new();
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando($"SELECT {CamposItens} WHERE i.RegistroNotaFiscal = {codigoNotaFiscal} AND i.DataHoraExclusao IS NULL ORDER BY i.CodigoItem");
                foreach (DataRow dr in dt.Rows)
                    lista.Add(DefinirItem(dr));
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return lista;
        }

        //Pagamentos
        public static bool GravarPagamento(NotaFiscal.Pagamento model)
        {
            // Payment codes come from RecuperarNovoCodigo with no filter, so unlike item codes
            // they are numbered across the whole table, and the key is CodigoPagamento alone.
            if (model.CodigoPagamento.Equals(0))
                model.CodigoPagamento = Connection.RecuperarNovoCodigo(NomeTabelaPagamentos, "CodigoPagamento");

            Dictionary<string, object> chave = new() { { "CodigoPagamento", model.CodigoPagamento } };
            Dictionary<string, object> campos = new()
            {
                { "CodigoPagamento", model.CodigoPagamento },
                { "RegistroNotaFiscal", model.RegistroNotaFiscal },
                { "Valor", model.Valor },
                { "ValorTroco", model.ValorTroco },
                { "BandeiraNF", model.BandeiraNF ?? string.Empty },
                { "CnpjCredenciadora", model.CnpjCredenciadora ?? string.Empty },
                { "RegistroFormaPagamento", model.FormaPagamento.CodigoFormaPagamento }
            };
            // The log flag is always false for payments; this method has no isGravarLog parameter.
            return Connection.GravarRegistro(NomeTabelaPagamentos, chave, campos, false);
        }

        /// <summary>
        /// The key is CodigoPagamento only, and true is passed as ExcluirRegistro's third argument.
        /// </summary>
        public static bool ExcluirPagamento(NotaFiscal.Pagamento model) =>
            Connection.ExcluirRegistro(NomeTabelaPagamentos, new Dictionary<string, object> { { "CodigoPagamento", model.CodigoPagamento } }, true);

        /// <summary>
        /// Takes a complete SQL statement. It works for both the per-note list and the grouped list
        /// because both produce the same column names: CodigoPagamento, RegistroNotaFiscal, Valor,
        /// ValorTroco, BandeiraNF, CnpjCredenciadora, RegistroFormaPagamento, NomeFormaPagamento
        /// and TipoFormaPagamentoNF. In the grouped query, two payments of 30 and 20 with the same
        /// payment form become one row with Valor 50, carrying the lower payment code.
        /// </summary>
        private static List<NotaFiscal.Pagamento> ListarPagamentos(string sql)
        {
            List<NotaFiscal.Pagamento> lista = new();
            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql);
                foreach (DataRow dr in dt.Rows)
                {
                    NotaFiscal.Pagamento pagamento = new()
                    {
                        CodigoPagamento = Auxiliar.IsInt(dr["CodigoPagamento"].ToString()),
                        RegistroNotaFiscal = Auxiliar.IsInt(dr["RegistroNotaFiscal"].ToString()),
                        Valor = Auxiliar.IsDecimal(dr["Valor"].ToString()),
                        ValorTroco = Auxiliar.IsDecimal(dr["ValorTroco"].ToString()),
                        BandeiraNF = dr["BandeiraNF"].ToString(),
                        CnpjCredenciadora = dr["CnpjCredenciadora"].ToString()
                    };
                    // The payment form's name and NF type come from the FormasPagamento join; with
                    // no matching form, the code is still kept and the two texts stay empty.
                    pagamento.FormaPagamento.CodigoFormaPagamento = Auxiliar.IsInt(dr["RegistroFormaPagamento"].ToString());
                    pagamento.FormaPagamento.NomeFormaPagamento = dr["NomeFormaPagamento"].ToString();
                    pagamento.FormaPagamento.TipoFormaPagamentoNF = dr["TipoFormaPagamentoNF"].ToString();
                    lista.Add(pagamento);
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return lista;
        }

        /// <summary>
        /// Lists every payment row of the note in code order, with no exclusion filter. The LEFT
        /// JOIN keeps payments whose form is missing from FormasPagamento.
        /// </summary>
        public static List<NotaFiscal.Pagamento> ListarPagamentosPorNotaFiscal(int codigoNotaFiscal) =>
            ListarPagamentos($@"SELECT p.*, f.NomeFormaPagamento, f.TipoFormaPagamentoNF FROM {NomeTabelaPagamentos} p
                LEFT JOIN FormasPagamento f ON f.CodigoFormaPagamento = p.RegistroFormaPagamento
                WHERE p.RegistroNotaFiscal = {codigoNotaFiscal} ORDER BY p.CodigoPagamento");

        /// <summary>Pagamentos da nota somados por forma de pagamento.</summary>
        public static List<NotaFiscal.Pagamento> ListarPagamentosAgrupado(int codigoNotaFiscal) =>
            ListarPagamentos($@"SELECT MIN(p.CodigoPagamento) CodigoPagamento, p.RegistroNotaFiscal, SUM(p.Valor) Valor, SUM(p.ValorTroco) ValorTroco,
                    MAX(p.BandeiraNF) BandeiraNF, MAX(p.CnpjCredenciadora) CnpjCredenciadora, p.RegistroFormaPagamento, f.NomeFormaPagamento, f.TipoFormaPagamentoNF
                FROM {NomeTabelaPagamentos} p
                LEFT JOIN FormasPagamento f ON f.CodigoFormaPagamento = p.RegistroFormaPagamento
                WHERE p.RegistroNotaFiscal = {codigoNotaFiscal}
                GROUP BY p.RegistroNotaFiscal, p.RegistroFormaPagamento, f.NomeFormaPagamento, f.TipoFormaPagamentoNF ORDER BY 1");
    }
}
