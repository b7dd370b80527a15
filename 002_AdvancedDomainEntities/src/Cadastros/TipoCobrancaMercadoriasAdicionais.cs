/*
 * Charging modes with fixed values 1 to 4: Soma, Maior, Media, Menor.
 */
namespace Advanced.Domain.Entities.Cadastros
{
    public enum TipoCobrancaMercadoriasAdicionais { Soma = 1, Maior = 2, Media = 3, Menor = 4 }
}
