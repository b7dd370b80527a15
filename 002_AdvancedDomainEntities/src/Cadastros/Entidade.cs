/*
 * Full registry record for a person of type Cliente, Fornecedor, Ambos or Entregador, extending
 * EntidadeMin with documents, birth date, contact, notes, delivery wallet value, address and
 * exclusion data. Each CampoBD names a column, its TipoCampo and a size string. The address and
 * the excluding user are objects stored through Int registro columns.
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Cadastros
{
    public class Entidade : EntidadeMin
    {
        /// <summary>
        /// The values are not contiguous: 4 is unused and Entregador is 5.
        /// </summary>
        public enum Tipo { Cliente = 1, Fornecedor = 2, Ambos = 3, Entregador = 5 }

        [CampoBD("CpfCnpj", TipoCampo.String, "20", false, false, false, "")]
        public string CpfCnpj { get; set; } = string.Empty;

        [CampoBD("RGIE", TipoCampo.String, "20", false, false, false, "")]
        public string RGIE { get; set; } = string.Empty;

        [CampoBD("InscricaoMunicipal", TipoCampo.String, "20", false, false, false, "")]
        public string InscricaoMunicipal { get; set; } = string.Empty;

        [CampoBD("ISUF", TipoCampo.String, "9", false, false, false, "")]
        public string ISUF { get; set; } = string.Empty;

        /// <summary>
        /// DateTime.MinValue until a date is set; the same default holds for DataCadastro and
        /// DataHoraExclusao.
        /// </summary>
        [CampoBD("DataNascimento", TipoCampo.Date, "", false, false, true, "")]
        public DateTime DataNascimento { get; set; } = DateTime.MinValue;

        [CampoBD("Telefone", TipoCampo.String, "20", false, false, false, "")]
        public string Telefone { get; set; } = string.Empty;

        [CampoBD("Email", TipoCampo.String, "100", false, false, false, "")]
        public string Email { get; set; } = string.Empty;

        [CampoBD("Observacao", TipoCampo.String, "500", false, false, false, "")]
        public string Observacao { get; set; } = string.Empty;

        [CampoBD("DataCadastro", TipoCampo.DateTime, "", false, false, true, "")]
        public DateTime DataCadastro { get; set; } = DateTime.MinValue;

        [CampoBD("ValorCarteiraEntregador", TipoCampo.Decimal, "", false, false, false, "")]
        public decimal ValorCarteiraEntregador { get; set; }

        /// <summary>
        /// The nested Endereco is tied to the Int column RegistroEndereco rather than to columns of
        /// its own.
        /// </summary>
        [CampoBD("RegistroEndereco", TipoCampo.Int, "", false, false, false, "")]
        public Endereco Endereco { get; set; } = new();

        /// <summary>
        /// Unlike the two exclusion fields below, IsExcluido has no CampoBD attribute.
        /// </summary>
        public bool IsExcluido { get; set; }

        [CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true, "")]
        public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;

        [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int, "", false, false, false, "")]
        public UsuarioMin UsuarioExclusao { get; set; } = new();
    }
}
