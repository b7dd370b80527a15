/*
 * An address record that can be built empty or filled from a person entity. The entity constructor
 * copies street, neighbourhood, number and complement as text and links back through the entity's
 * code. It always takes the city from Configuracao.CidadePadrao, reached through the static import
 * of Parametros, and never from the entity.
 */
using static Advanced.Domain.Entities.Parametros;
using AlveTra.API.Domain.Pessoa;

namespace AlveTra.API.Domain.Localizacao
{
    public class Endereco
    {
        public Endereco()
        {
        }

        public Endereco(Entidade entidade)
        {

            NomeEndereco = entidade.Endereco;
            Bairro = entidade.Bairro;
            Numero = entidade.Numero;
            Complemento = entidade.Complemento;
            RegistroEntidade = entidade.CodigoEntidade;
            // Entidade has no city field, so CidadePadrao must already be set when this runs, or
            // the constructor throws.
            RegistroCidade = Configuracao.CidadePadrao.CodigoCidade;
        }

        public int CodigoEndereco { get; set; }

        public string? NomeEndereco { get; set; }

        public string? Bairro { get; set; }

        public string? Numero { get; set; }

        public string? Complemento { get; set; }

        public int RegistroEntidade { get; set; }

        public int RegistroCidade { get; set; }

    }
}
