/*
 * Holds one mapped record with a company name, Cnpj, an enabled flag, an authorization code,
 * credit and debit rates, and deletion data. The deleted state is read from DataHoraExclusao
 * rather than stored, and UsuarioExclusao maps to the RegistroUsuarioExclusao column.
 */
using Advanced.Domain.Entities.Cadastros;

namespace Advanced.Domain.Entities.Fiscal
{
    public class Credenciadora
    {
        [Atributos.CampoBD("CodigoCredenciadora", TipoCampo.Int, "", true, true)]
        public int CodigoCredenciadora { get; set; }
        /// <summary>
        /// NomeEmpresa, Cnpj and CodigoAutorizacao have no initializer, so they start as null.
        /// </summary>
        [Atributos.CampoBD("NomeEmpresa", TipoCampo.String, "100")]
        public string NomeEmpresa { get; set; }
        [Atributos.CampoBD("Cnpj", TipoCampo.String, "100")]
        public string Cnpj { get; set; }
        [Atributos.CampoBD("Habilitado", TipoCampo.Int)]
        public bool Habilitado { get; set; }
        [Atributos.CampoBD("CodigoAutorizacao", TipoCampo.String, "30")]
        public string CodigoAutorizacao { get; set; }
        [Atributos.CampoBD("TaxaCredenciadoraCredito", TipoCampo.Decimal)]
        public decimal TaxaCredenciadoraCredito { get; set; }
        [Atributos.CampoBD("TaxaCredenciadoraDebito", TipoCampo.Decimal)]
        public decimal TaxaCredenciadoraDebito { get; set; }
        /// <summary>
        /// True only once DataHoraExclusao is later than DateTime.MinValue; with the default
        /// MinValue, a new instance reads as not deleted.
        /// </summary>
        public bool isExcluido => DataHoraExclusao > DateTime.MinValue;
        [Atributos.CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true)]
        public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;
        [Atributos.CampoBD("RegistroUsuarioExclusao", TipoCampo.Int)]
        public UsuarioMin UsuarioExclusao { get; set; } = new UsuarioMin();
    }
}
