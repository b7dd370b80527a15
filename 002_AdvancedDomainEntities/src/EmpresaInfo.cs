/*
 * Holds a company's registration data: CNPJ, type, legal and trade names, an address split into
 * street, number, complement, postal code, district, city and state, and an email and phone.
 */
namespace Advanced.Domain.Entities
{
    public class EmpresaInfo
    {
        public string CNPJ { get; set; }
        public string Tipo { get; set; }
        public string Nome { get; set; }
        public string Fantasia { get; set; }
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Cep { get; set; }
        public string Bairro { get; set; }
        public string Municipio { get; set; }
        public string UF { get; set; }
        public string Email { get; set; }
        public string Telefone { get; set; }
    }
}
