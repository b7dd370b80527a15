/*
 * An observation attached to a tab item, built empty or from an Advanced Cadastros Observacao. The
 * constructor copies only the tab key, code and name, and leaves RegistroItem and
 * RegistroMercadoria at 0.
 */
using Advanced.Domain.Entities.Cadastros;

namespace AlveTra.API.Domain.Venda.Comandas
{
    public class ComandaItemObservacao
    {
        public ComandaItemObservacao()
        {
        }

        public ComandaItemObservacao(int comanda, Observacao obs)
        {
            RegistroComanda = comanda;
            CodigoObservacao = obs.CodigoObservacao;
            NomeObservacao = obs.NomeObservacao;
        }

        public int RegistroComanda { get; set; }
        public int RegistroItem { get; set; }
        public int CodigoObservacao { get; set; }
        public string NomeObservacao { get; set; } = string.Empty;
        public int RegistroMercadoria { get; set; }
    }
}
