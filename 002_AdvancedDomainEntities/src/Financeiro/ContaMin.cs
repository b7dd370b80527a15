/*
 * Holds the fields shared by every account reference: code, Receber/Pagar kind, value and date.
 */
using System;
using static Advanced.Domain.Entities.Atributos;
namespace Advanced.Domain.Entities.Financeiro
{
    public partial class ContaMin
    {
        /// <summary>
        /// Receber is 1 and Pagar is 2. The attribute types TipoConta as Int, and AcertoConta keeps
        /// the same kind as a plain int.
        /// </summary>
        public enum Tipo
        {
            Receber = 1,
            Pagar = 2
        }
        [CampoBD("CodigoConta", TipoCampo.Int, "", true, true, false)]
        public int CodigoConta { get; set; }
        
        [CampoBD("TipoConta", TipoCampo.Int, "", false, false, false)]
        public Tipo TipoConta { get; set; }

        [CampoBD("Valor", TipoCampo.Decimal, "", false, false, false)]
        public decimal Valor { get; set; }

        /// <summary>
        /// Defaults to DateTime.MinValue. Its attribute uses TipoCampo.Date rather than DateTime.
        /// </summary>
        [CampoBD("DataConta", TipoCampo.Date, "", false, false, false)]
        public DateTime DataConta { get; set; } = DateTime.MinValue;
    }
}
