/*
 * Extends ComplementoMin with columns for the quantity rule, the complement type and deletion
 * data. It also adds in-memory values for an order line: subtotal, quantity, a charged flag and
 * the original value. Prop lists names as string constants.
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Cadastros
{
    public class Complemento : ComplementoMin
    {
        [CampoBD("isAlterarQuantidade", TipoCampo.Int, "", false, false, false, "")]
        public bool isAlterarQuantidade { get; set; }

        /// <summary>
        /// Subtotal, isCobrado, Quantidade, RegistroMercadoria, ValorComplementoOriginal and
        /// IsExcluido have no CampoBD attribute.
        /// </summary>
        public decimal Subtotal { get; set; }
        public bool isCobrado { get; set; }

        public int Quantidade { get; set; }
        public int RegistroMercadoria { get; set; }
        public decimal ValorComplementoOriginal { get; set; }
        public bool IsExcluido { get; set; }

        [CampoBD("RegistroTipoComplemento", TipoCampo.Int, "", false, false, false, "")]
        public TipoComplementoMin TipoComplemento { get; set; } = new();
        /// <summary>
        /// The text starts as "NÃO" and is not tied to isCobrado, so setting one leaves the other
        /// unchanged.
        /// </summary>
        public string IsCobradoStr { get; set; } = "NÃO";

        [CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true, "")]
        public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;
        [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int, "", false, false, false, "")]
        public UsuarioMin UsuarioExclusao { get; set; } = new();
        /// <summary>
        /// Registro and NomeUsuarioExclusao match no property of this class or of ComplementoMin.
        /// The other constants equal property names.
        /// </summary>
        public static class Prop
        {
            public const string Registro = "Registro";
            public const string CodigoComplemento = "CodigoComplemento";
            public const string NomeComplemento = "NomeComplemento";
            public const string ValorComplemento = "ValorComplemento";
            public const string TipoComplemento = "TipoComplemento";
            public const string isAlterarQuantidade = "isAlterarQuantidade";
            public const string DataHoraExclusao = "DataHoraExclusao";
            public const string UsuarioExclusao = "UsuarioExclusao";
            public const string NomeUsuarioExclusao = "NomeUsuarioExclusao";
        }
    }
}
