/*
 * A person or company record whose text fields all default to empty rather than null, so copies
 * such as Endereco's constructor get empty strings unless a caller assigned null. It also holds
 * integer links to RegistroClienteZTR and to an address row, plus a deletion flag.
 */
namespace AlveTra.API.Domain.Pessoa
{
    public class Entidade
    {
        public int CodigoEntidade { get; set; }
        public string NomeEntidade { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string Telefone { get; set; } = string.Empty;
        public string Celular { get; set; } = string.Empty;
        public string CpfCnpj { get; set; } = string.Empty;
        public string RGIE { get; set; } = string.Empty;
        public string Endereco { get; set; } = string.Empty;
        public string Numero { get; set; } = string.Empty;
        public string Bairro { get; set; } = string.Empty;
        public string Complemento { get; set; } = string.Empty;
        public int RegistroClienteZTR { get; set; }
        public int isExcluido { get; set; }
        public int RegistroEndereco { get; set; }
    }
}
