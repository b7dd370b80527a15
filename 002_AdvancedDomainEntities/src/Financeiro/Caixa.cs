/*
 * Defines the full cash-register record by extending CaixaMin with a note series number, three
 * printer references and deletion data. The string constants name the fields. The movement-related
 * constants are copied from Caixa.Movimentacao, so both classes share one spelling. Every
 * reference property starts as a new empty object, so reading a member of Impressora or
 * UsuarioExclusao on a fresh Caixa gives defaults rather than a null reference.
 */
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Estoque;
using static Advanced.Domain.Entities.Atributos;
using System;


namespace Advanced.Domain.Entities.Financeiro
{
    public partial class Caixa : CaixaMin
    {
        public const string USUARIOEXCLUSAO = "UsuarioExclusao";
        /// <summary>
        /// USUARIOEXCLUSAO matches the property name, while _RegistroUsuarioExclusao matches the
        /// name given to that property's attribute.
        /// </summary>
        public const string _CodigoCaixa = "CodigoCaixa", _NomeCaixa = "NomeCaixa", _DataHoraExclusao = "DataHoraExclusao", _RegistroUsuarioExclusao = "RegistroUsuarioExclusao";
        public const string _RegistroImpressora = "RegistroImpressora", _RegistroImpressoraComanda = "RegistroImpressoraComanda", _RegistroImpressoraDelivery = "RegistroImpressoraDelivery";
        public const string _CodigoCaixaHistorico = "CodigoCaixaHistorico", _RegistroCaixa = "RegistroCaixa", _DataHoraAbertura = "DataHoraAbertura", _DataHoraFechamento = "DataHoraFechamento", _SaldoInicial = "SaldoInicial", _SaldoFinal = "SaldoFinal";
        /// <summary>
        /// Most of these take their value from the matching Movimentacao constant, so changing a
        /// string there changes it here too. Only _TaxaCredenciadora and _RegistroCredenciadora are
        /// literals, and they equal the attribute names on Movimentacao's credenciadora properties.
        /// </summary>
        public const string _CodigoCaixaMovimentacao = Movimentacao._CodigoCaixaMovimentacao, _RegistroCaixaHistorico = Movimentacao._RegistroCaixaHistorico, _RegistroFormaPagamento = Movimentacao._RegistroFormaPagamento, _Valor = Movimentacao._Valor,
            _TaxaCredenciadora = "TaxaCredenciadora", _RegistroCredenciadora = "RegistroCredenciadora", _LucroLiquido = Movimentacao._LucroLiquido, _Observacao = Movimentacao._Observacao,
            _TipoMovimentacao = Movimentacao._TipoMovimentacao, _DataHoraMovimentacao = Movimentacao._DataHoraMovimentacao, _RegistroSaida = Movimentacao._RegistroSaida;

        /// <summary>
        /// IsExcluido has no CampoBD attribute, unlike DataHoraExclusao and UsuarioExclusao below.
        /// </summary>
        public bool IsExcluido { get; set; }
        [CampoBD("SerieNf", TipoCampo.Int, "", false, false, false)]
        public int SerieNf { get; set; }

        /// <summary>
        /// Starts at DateTime.MinValue. Its attribute passes true as the sixth argument, where
        /// SerieNf passes false.
        /// </summary>
        [CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true)]
        public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;

        /// <summary>
        /// The attribute declares an Int under the name RegistroUsuarioExclusao, while the property
        /// holds a whole UsuarioMin object. The three printer references below follow the same
        /// pattern.
        /// </summary>
        [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int, "", false, false)]
        public UsuarioMin UsuarioExclusao { get; set; } = new UsuarioMin();

        [CampoBD("RegistroImpressoraComanda", TipoCampo.Int, "", false, false)]
        public Impressora ImpressoraComanda { get; set; } = new Impressora();

        [CampoBD("RegistroImpressoraDelivery", TipoCampo.Int, "", false, false)]
        public Impressora ImpressoraDelivery { get; set; } = new Impressora();

        [CampoBD("RegistroImpressora", TipoCampo.Int, "", false, false)]
        public Impressora Impressora { get; set; } = new Impressora();
    }
}
