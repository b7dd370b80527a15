/*
 * Groups string constants that name database columns into four static classes, plus a one-member
 * enum; every constant's text is spelled exactly like its own identifier.
 */
namespace Advanced.Repository.Financeiro
{
    // Column-name holders read by FormasPagamentoDAO and OperadorasDAO.
    public enum Tabelas { UsuarioExclusao }

    public static class UsuarioC
    {
        public const string CodigoUsuario = "CodigoUsuario", NomeUsuario = "NomeUsuario";
    }

    public static class FormaPagamentoC
    {
        /// <summary>
        /// DataHoraExclusao has the same text here and in OperadoraC, so both kinds of record read
        /// their deletion time from a column of the same name.
        /// </summary>
        public const string CodigoFormaPagamento = "CodigoFormaPagamento", NomeFormaPagamento = "NomeFormaPagamento", DataHoraExclusao = "DataHoraExclusao",
            isConvenio = "isConvenio", NaoExportar = "NaoExportar", OcultarNaFrenteCaixa = "OcultarNaFrenteCaixa", Atalho = "Atalho";
    }

    public static class FormaPagamentoNF
    {
        public const string TipoFormaPagamentoNF = "TipoFormaPagamentoNF";
    }

    public static class OperadoraC
    {
        public const string CodigoOperadora = "CodigoOperadora", NomeOperadora = "NomeOperadora", DataHoraExclusao = "DataHoraExclusao", TaxaOperadora = "TaxaOperadora";
    }
}
