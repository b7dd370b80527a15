/*
 * Extends BalancaMin with serial connection settings for a scale (parity, stop bit, port, baud
 * rate and data bits), a model choice, and the deletion time and user. Each enum property is
 * declared as an Int column.
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Cadastros
{
    public class Balanca : BalancaMin
    {
        [CampoBD("ParidadeBalanca", TipoCampo.Int, "", false, false, false, "")]
        public Paridade ParidadeBalanca { get; set; } = new();
        /// <summary>
        /// Members are numbered from 0: Nenhuma is 0, Impar is 1, Par is 2 and Espaço is 3.
        /// Reordering them changes these numbers.
        /// </summary>
        public enum Paridade
        {
            Nenhuma,
            Impar,
            Par,
            Espaço
        }

        [CampoBD("isStopBit", TipoCampo.Int, "", false, false, false, "")]
        public bool isStopBit { get; set; }
        /// <summary>
        /// IsExcluido has no CampoBD attribute, so it is not among the declared columns.
        /// </summary>
        public bool IsExcluido { get; set; }

        [CampoBD("ModeloBalanca", TipoCampo.Int, "", false, false, false, "")]
        public Modelo ModeloBalanca { get; set; } = Modelo.ToledoPrix3;
        public enum Modelo
        {
            Nenhum,
            ToledoPrix3,
            ElginSA110,
        }

        [CampoBD("PortaBalanca", TipoCampo.String, "10", false, false, false, "")]
        public string PortaBalanca { get; set; } = string.Empty;

        /// <summary>
        /// A new instance starts at 2400 baud, and BitsBalanca starts at OitoBits, which has value
        /// 2.
        /// </summary>
        [CampoBD("BaudRateBalanca", TipoCampo.Int, "", false, false, false, "")]
        public int BaudRateBalanca { get; set; } = 2400;

        [CampoBD("BitsBalanca", TipoCampo.Int, "", false, false, false, "")]
        public Bits BitsBalanca { get; set; } = Bits.OitoBits;
        public enum Bits
        {
            Nenhum,
            SeteBits,
            OitoBits
        }


        /// <summary>
        /// The value starts at DateTime.MinValue rather than a real time.
        /// </summary>
        [CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true, "")]
        public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;
        [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int, "", false, false, false, "")]
        public UsuarioMin UsuarioExclusao { get; set; } = new();
    }
}
