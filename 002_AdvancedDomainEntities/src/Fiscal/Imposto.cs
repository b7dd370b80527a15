/*
 * Gathers the tax settings for one fiscal group, person type, state, operation and CFOP, grouped
 * into ICMS, ICMS ST, IPI, PIS and COFINS regions. Properties with a CampoBD attribute map to
 * columns, mostly rates and bases held as Decimal. Each related object maps through a single
 * Registro column. Properties without the attribute, such as the Valor and BaseValor fields, are
 * tied to no column here. Every object-typed and string member starts non-null: objects as new
 * instances and strings as empty.
 */
namespace Advanced.Domain.Entities.Fiscal
{
    public class Imposto
    {
        [Atributos.CampoBD("CodigoImposto", TipoCampo.Int, "", true, true)]
        public int CodigoImposto { get; set; }
        /// <summary>
        /// Has no initializer, and Pessoa has no 0 member, so a new Imposto holds 0 here until
        /// Fisica (1) or Juridica (2) is assigned.
        /// </summary>
        [Atributos.CampoBD("PessoaFisicaJuridica", TipoCampo.Int)]
        public Pessoa PessoaFisicaJuridica { get; set; }
        /// <summary>
        /// The whole GrupoFiscal object is mapped to one Int column named RegistroGrupoFiscal.
        /// </summary>
        [Atributos.CampoBD("RegistroGrupoFiscal", TipoCampo.Int)]
        public GrupoFiscal GrupoFiscal { get; set; } = new GrupoFiscal();
        public string NomeExibicao { get; set; } = string.Empty;
        [Atributos.CampoBD("Estado", TipoCampo.String, "2")]
        public string Estado { get; set; } = string.Empty;
        #region OPERACAO
        [Atributos.CampoBD("RegistroOperacao", TipoCampo.Int)]
        public OperacaoMin Operacao { get; set; } = new OperacaoMin();
        #endregion
        #region CFOP
        [Atributos.CampoBD("RegistroCFOP", TipoCampo.Int)]
        public CFOP CFOP { get; set; } = new CFOP();
        #endregion
        #region ICMS
        /// <summary>
        /// ICMSModalidade and ICMSSTModalidade are plain ints with no enum, so nothing here limits
        /// their values.
        /// </summary>
        [Atributos.CampoBD("ICMSModalidade", TipoCampo.Int)]
        public int ICMSModalidade { get; set; }
        /// <summary>
        /// Mapped as a String of length 4, the same length CST declares for CodigoCST; the IPI, PIS
        /// and COFINS CST columns below allow only 2.
        /// </summary>
        [Atributos.CampoBD("RegistroICMSCST", TipoCampo.String, "4")]
        public CST ICMSCST { get; set; } = new CST();
        [Atributos.CampoBD("ICMSAliquota", TipoCampo.Decimal)]
        public decimal ICMSAliquota { get; set; }
        [Atributos.CampoBD("ICMSAliquotaCredito", TipoCampo.Decimal)]
        public decimal ICMSAliquotaCredito { get; set; }
        [Atributos.CampoBD("ICMSBaseCalculo", TipoCampo.Decimal)]
        public decimal ICMSBaseCalculo { get; set; }
        [Atributos.CampoBD("ICMSBaseCalculoReducao", TipoCampo.Decimal)]
        public decimal ICMSBaseCalculoReducao { get; set; }
        [Atributos.CampoBD("ICMSAliquotaDiferimento", TipoCampo.Decimal)]
        public decimal ICMSAliquotaDiferimento { get; set; }
        /// <summary>
        /// The five ICMS amounts below carry no CampoBD attribute, so none of them is tied to a
        /// column here.
        /// </summary>
        public decimal ICMSValor { get; set; }
        public decimal ICMSValorDiferimento { get; set; }
        public decimal ICMSValorOperacao { get; set; }
        public decimal ICMSValorCredito { get; set; }
        public decimal ICMSBaseValor { get; set; }
        #endregion
        #region ICMSST
        [Atributos.CampoBD("ICMSSTModalidade", TipoCampo.Int)]
        public int ICMSSTModalidade { get; set; }
        [Atributos.CampoBD("ICMSSTAliquota", TipoCampo.Decimal)]
        public decimal ICMSSTAliquota { get; set; }
        [Atributos.CampoBD("ICMSSTBaseCalculo", TipoCampo.Decimal)]
        public decimal ICMSSTBaseCalculo { get; set; }
        [Atributos.CampoBD("ICMSSTBaseCalculoReducao", TipoCampo.Decimal)]
        public decimal ICMSSTBaseCalculoReducao { get; set; }
        [Atributos.CampoBD("ICMSSTMVA", TipoCampo.Decimal)]
        public decimal ICMSSTMVA { get; set; }
        public decimal ICMSSTValor { get; set; }
        public decimal ICMSSTBaseValor { get; set; }
        /// <summary>
        /// The retained base is mapped, unlike the other ICMS ST amounts; its retained value below
        /// is not mapped.
        /// </summary>
        [Atributos.CampoBD("ICMSSTBaseCalculoRetido", TipoCampo.Decimal)]
        public decimal ICMSSTBaseCalculoRetido { get; set; }
        public decimal ICMSSTValorRetido { get; set; }
        #endregion
        #region IPI
        [Atributos.CampoBD("RegistroIPICST", TipoCampo.String, "2")]
        public CST IPICST { get; set; } = new CST();
        [Atributos.CampoBD("IPIAliquota", TipoCampo.Decimal)]
        public decimal IPIAliquota { get; set; }
        [Atributos.CampoBD("IPIBaseCalculo", TipoCampo.Decimal)]
        public decimal IPIBaseCalculo { get; set; }
        /// <summary>
        /// The IPI return percentage, the return total and value, and the IPI value and base
        /// amounts have no column mapping.
        /// </summary>
        public decimal IPIDevolucaoPercentual { get; set; }
        public decimal IPIDevolucaoTotal { get; set; }
        public decimal IPIValor { get; set; }
        public decimal IPIDevolucaoValor { get; set; }
        public decimal IPIBaseValor { get; set; }
        #endregion
        #region PIS
        [Atributos.CampoBD("RegistroPISCST", TipoCampo.String, "2")]
        public CST PISCST { get; set; } = new CST();
        [Atributos.CampoBD("PISAliquota", TipoCampo.Decimal)]
        public decimal PISAliquota { get; set; }
        [Atributos.CampoBD("PISBaseCalculo", TipoCampo.Decimal)]
        public decimal PISBaseCalculo { get; set; }
        public decimal PISValor { get; set; }
        public decimal PISBaseValor { get; set; }
        #endregion
        #region COFINS
        [Atributos.CampoBD("RegistroCOFINSCST", TipoCampo.String, "2")]
        public CST COFINSCST { get; set; } = new CST();
        [Atributos.CampoBD("COFINSAliquota", TipoCampo.Decimal)]
        public decimal COFINSAliquota { get; set; }
        [Atributos.CampoBD("COFINSBaseCalculo", TipoCampo.Decimal)]
        public decimal COFINSBaseCalculo { get; set; }
        public decimal COFINSValor { get; set; }
        public decimal COFINSBaseValor { get; set; }
        #endregion
        public enum Pessoa
        {
            Fisica = 1, Juridica = 2
        }
    }
}
