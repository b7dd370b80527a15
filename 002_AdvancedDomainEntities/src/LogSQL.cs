/*
 * Maps an audit row for a change to a table, holding the event type, table name, time, user and
 * the key of the affected record, with two free-text notes.
 */
using System;
using Advanced.Domain.Entities.Cadastros;

namespace Advanced.Domain.Entities
{
    public class LogSQL
    {
        /// <summary>
        /// CodigoLog is marked as an auto-increment key in its mapping, so new objects leave it at
        /// 0.
        /// </summary>
        [Atributos.CampoBD("CodigoLog", TipoCampo.Int, isPrimaryKey: true, isAutoIncrement: true)]
        public int CodigoLog { get; set; }
        [Atributos.CampoBD("TipoEventoLog", TipoCampo.Int)]
        public TipoEvento TipoEventoLog { get; set; }
        [Atributos.CampoBD("NomeTabela", TipoCampo.String, tamanhoCampo: "50")]
        public string NomeTabela { get; set; } = String.Empty;
        [Atributos.CampoBD("DataHoraLog", TipoCampo.DateTime)]
        public DateTime DataHoraLog { get; set; } = DateTime.Now;
        /// <summary>
        /// Mapped as an integer column named RegistroUsuario, even though the property holds a
        /// UsuarioMin object.
        /// </summary>
        [Atributos.CampoBD("RegistroUsuario", TipoCampo.Int)]
        public UsuarioMin Usuario { get; set; } = new Cadastros.UsuarioMin();
        [Atributos.CampoBD("PrimaryKey", TipoCampo.String, tamanhoCampo: "100")]
        public string PrimaryKey { get; set; } = string.Empty;
        [Atributos.CampoBD("Observacao", TipoCampo.Text)]
        public string Observacao { get; set; } = string.Empty;
        [Atributos.CampoBD("Observacao2", TipoCampo.Text)]
        public string Observacao2 { get; set; } = string.Empty;

        public enum TipoEvento
        {
            /// <summary>
            /// Values start at 1, so Exclusão is 2, Liberação 3 and Outro 4; the value 0 matches no
            /// member.
            /// </summary>
            Alteração = 1,
            Exclusão,
            Liberação,
            Outro
        }
    }
}
