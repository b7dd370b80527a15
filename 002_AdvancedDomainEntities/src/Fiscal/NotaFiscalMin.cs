/*
 * Holds summary data for one fiscal note: key, model, series, number, emission time, status,
 * total, and deletion and contingency state. The three DateTime columns share the same attribute
 * flags and default to DateTime.MinValue.
 */
namespace Advanced.Domain.Entities.Fiscal
{
    public class NotaFiscalMin
    {
        [Atributos.CampoBD("CodigoNotaFiscal", TipoCampo.Int, "", true, true)]
        public int CodigoNotaFiscal { get; set; }
        [Atributos.CampoBD("Modelo", TipoCampo.Int)]
        public int Modelo { get; set; }
        [Atributos.CampoBD("Serie", TipoCampo.String, "5")]
        public string Serie { get; set; } = string.Empty;
        [Atributos.CampoBD("Numero", TipoCampo.Int)]
        public int Numero { get; set; }
        /// <summary>
        /// Unmapped text that defaults to N/A; nothing here fills it from DataHoraEmissao.
        /// </summary>
        public string DataHoraEmissaoStr { get; set; } = "N/A";
        [Atributos.CampoBD("DataHoraEmissao", TipoCampo.DateTime, "", false, false, true)]
        public DateTime DataHoraEmissao { get; set; } = DateTime.MinValue;
        [Atributos.CampoBD("Status", TipoCampo.Int)]
        public int Status { get; set; }
        [Atributos.CampoBD("ValorTotal", TipoCampo.Decimal)]
        public decimal ValorTotal { get; set; }
        /// <summary>
        /// IsExcluido and IsContingencia are plain settable flags, not derived from their DateTime
        /// columns, so they can disagree with them unless set together.
        /// </summary>
        public bool IsExcluido { get; set; }
        [Atributos.CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true)]
        public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;
        public bool IsContingencia { get; set; }
        [Atributos.CampoBD("DataHoraContingencia", TipoCampo.DateTime, "", false, false, true)]
        public DateTime DataHoraContingencia { get; set; } = DateTime.MinValue;
    }
}
