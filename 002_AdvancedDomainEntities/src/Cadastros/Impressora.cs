/*
 * Printer settings extending ImpressoraMin: model, column count, beep, category and order
 * grouping, print-per-quantity, line feed, font, print layout and exclusion data. Enums are stored
 * in Int columns and the excluding user through an Int registro column.
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Cadastros
{
    public class Impressora : ImpressoraMin
    {
        /// <summary>
        /// Stored as Int in ModeloImpressora, so the declaration order fixes the stored values,
        /// ESCPOS 0 to Rongta 5; reordering changes what saved rows mean. TipoImpressao is stored
        /// the same way.
        /// </summary>
        public enum Modelo { ESCPOS, MK, Epson, Bematech, Bematech_Serial, Rongta }

        public enum TipoImpressao { Padrao, Reduzida, Ampliada }

        /// <summary>
        /// The default 48 appears both in the initializer and as the attribute's last argument;
        /// change both together.
        /// </summary>
        [CampoBD("QuantidadeColunas", TipoCampo.Int, "", false, false, false, "48")]
        public int QuantidadeColunas { get; set; } = 48;

        [CampoBD("isEmitirSinalSonoro", TipoCampo.Boolean, "", false, false, false, "")]
        public bool isEmitirSinalSonoro { get; set; }

        [CampoBD("ModeloImpressora", TipoCampo.Int, "", false, false, false, "")]
        public Modelo ModeloImpressora { get; set; }

        [CampoBD("isAgruparCategorias", TipoCampo.Boolean, "", false, false, false, "")]
        public bool isAgruparCategorias { get; set; }

        [CampoBD("isAgruparPedidos", TipoCampo.Boolean, "", false, false, false, "")]
        public bool isAgruparPedidos { get; set; }

        [CampoBD("ImprimirPedidoPorQuantidade", TipoCampo.Boolean, "", false, false, false, "")]
        public bool ImprimirPedidoPorQuantidade { get; set; }

        [CampoBD("QuantidadeSaltoLinhas", TipoCampo.Int, "", false, false, false, "")]
        public int QuantidadeSaltoLinhas { get; set; }

        [CampoBD("TamanhoFonte", TipoCampo.Int, "", false, false, false, "")]
        public int TamanhoFonte { get; set; }

        [CampoBD("Fonte", TipoCampo.String, "100", false, false, false, "")]
        public string Fonte { get; set; } = string.Empty;

        [CampoBD("ModeloImpressao", TipoCampo.Int, "", false, false, false, "")]
        public TipoImpressao ModeloImpressao { get; set; }

        /// <summary>
        /// Has no CampoBD attribute, unlike DataHoraExclusao and RegistroUsuarioExclusao.
        /// </summary>
        public bool IsExcluido { get; set; }

        [CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true, "")]
        public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;

        [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int, "", false, false, false, "")]
        public UsuarioMin UsuarioExclusao { get; set; } = new();
    }
}
