/*
 * Gives each column name one string constant, and every value is spelled exactly like its
 * identifier, so lookups by these names match the columns one to one.
 */
namespace Advanced.Repository.Fiscal
{
    /// <summary>
    /// Nomes dos campos usados pelo CredenciadorasDAO.
    /// </summary>
    public static class CredenciadoraExt
    {
        public const string CodigoCredenciadora = "CodigoCredenciadora";
        public const string CodigoAutorizacao = "CodigoAutorizacao";
        public const string NomeEmpresa = "NomeEmpresa";
        public const string Cnpj = "Cnpj";
        public const string Habilitado = "Habilitado";
        public const string TaxaCredenciadoraCredito = "TaxaCredenciadoraCredito";
        public const string TaxaCredenciadoraDebito = "TaxaCredenciadoraDebito";
        public const string DataHoraExclusao = "DataHoraExclusao";
        /// <summary>
        /// RegistroUsuarioExclusao, UsuarioExclusao and NomeUsuarioExclusao are three distinct
        /// strings, so a read under one of them never finds a value stored under another.
        /// </summary>
        public const string RegistroUsuarioExclusao = "RegistroUsuarioExclusao";
        public const string UsuarioExclusao = "UsuarioExclusao";
        public const string NomeUsuarioExclusao = "NomeUsuarioExclusao";
        /// <summary>
        /// CodigoUsuario and NomeUsuario carry the same text as the matching constants in UsuarioC,
        /// so the two classes agree on the user columns.
        /// </summary>
        public const string CodigoUsuario = "CodigoUsuario";
        public const string NomeUsuario = "NomeUsuario";
    }
}
