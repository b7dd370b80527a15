/*
 * Holds one event entry for a Chave: batch id, send sequence, reason, event time as text and
 * TipoEvento.
 */
namespace Advanced.Domain.Entities.Estoque
{
    public class Manifestacao
    {
        public string Chave { get; set; }
        public int IdLote { get; set; }
        public int SequenciaEnvio { get; set; }
        public string Motivo { get; set; }
        public string DataHoraEvento { get; set; }
        public TipoEvento TipoEvento { get; set; }
    }
}
