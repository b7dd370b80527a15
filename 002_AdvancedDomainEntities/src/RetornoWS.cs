/*
 * A web service reply holding a result type, which defaults to Sucesso, plus a main and an
 * auxiliary payload.
 */
namespace Advanced.Domain.Entities
{
    public class RetornoWS
    {
        public RetornoWS()
        {
            Tipo = TipoRetorno.Sucesso;
        }

        public TipoRetorno Tipo { get; set; }
        public object Retorno { get; set; }
        public object RetornoAuxiliar { get; set; }
    }
}
