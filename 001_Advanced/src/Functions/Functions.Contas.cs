/*
 * Prints a bill's receipt or its duplicate as PDF reports. Both public methods build the same
 * one-row table from the bill, the entity and the issuer data in Parametros.Configuracao. They
 * pass it to ReportManager with their own report definition, dataset name and title, and await
 * GenerateAsync(true).
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Financeiro;
using Advanced.Reporting;
using System.Data;

namespace Advanced.Functions
{
    /// <summary>
    /// Parte de Functions usada pelas contas (ContaWindow, AcertoContasWindow): o recibo e a duplicata da conta, em PDF pelo ReportManager.
    /// </summary>
    public static partial class Functions
    {
        public static async Task ImprimirReciboContaAsync(Conta conta, Entidade entidade) =>
            await new ReportManager("Advanced.Reporting.Financeiro.rRecibo.rdlc", "dsRecibo", string.Empty, DadosConta(conta, entidade), title: $"Recibo {conta.CodigoConta}").GenerateAsync(true);

        public static async Task ImprimirDuplicataContaAsync(Conta conta, Entidade entidade) =>
            await new ReportManager("Advanced.Reporting.Financeiro.rDuplicata.rdlc", "dsDuplicata", string.Empty, DadosConta(conta, entidade), title: $"Duplicata {conta.CodigoConta}").GenerateAsync(true);

        /// <summary>Uma linha com a conta, a entidade e o emitente (Parametros.Configuracao).</summary>
        private static DataTable DadosConta(Conta conta, Entidade entidade)
        {
            // Every column is plain text, so values are formatted before they go in: Valor in the
            // current culture's currency format and the dates as short date strings.
            var dt = new DataTable();
            foreach (string coluna in new[] { "CodigoConta", "Valor", "DataConta", "DataVencimento", "NumeroDocumento", "Observacao", "NomeEntidade", "CpfCnpj", "Endereco", "NomeEmpresa", "CNPJEmpresa" })
                dt.Columns.Add(coluna);
            // Values are positional and must follow the column list above. Trim only cuts the ends
            // of the address: street "Rua A", number "12" and a blank district give "Rua A, 12 ",
            // which becomes "Rua A, 12". The issuer name falls back to NomeCliente when
            // RazaoSocial is blank.
            dt.Rows.Add(conta.CodigoConta, conta.Valor.ToString("C"), conta.DataConta.ToShortDateString(), conta.DataVencimento.ToShortDateString(), conta.NumeroDocumento, conta.Observacao,
                entidade.NomeEntidade, entidade.CpfCnpj, $"{entidade.Endereco.NomeEndereco}, {entidade.Endereco.Numero} {entidade.Endereco.Bairro}".Trim(),
                string.IsNullOrWhiteSpace(Parametros.Configuracao.RazaoSocial) ? Parametros.Configuracao.NomeCliente : Parametros.Configuracao.RazaoSocial, Parametros.Configuracao.CpfCnpjCliente);
            return dt;
        }
    }
}
