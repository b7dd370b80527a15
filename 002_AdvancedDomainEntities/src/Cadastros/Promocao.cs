/*
 * Promotion with description, price, quantity and payment method, plus its days of the week and
 * products as collections without CampoBD attributes, so they are not columns of this record.
 * Mercadorias starts as an empty list and Dias as an empty List<DiaSemana>, never null unless set
 * so.
 */
using Advanced.Domain.Entities.Financeiro;
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Cadastros
{
    public class Promocao
    {
        [CampoBD("CodigoPromocao", TipoCampo.Int, "", true, true, false, "")]
        public int CodigoPromocao { get; set; }

        [CampoBD("Descricao", TipoCampo.String, "500", false, false, false, "")]
        public string Descricao { get; set; } = string.Empty;

        [CampoBD("Preco", TipoCampo.Decimal, "", false, false, false, "")]
        public decimal Preco { get; set; }

        [CampoBD("Quantidade", TipoCampo.Decimal, "", false, false, false, "")]
        public decimal Quantidade { get; set; }

        /// <summary>
        /// Payment method stored through the Int column RegistroFormaPagamento.
        /// </summary>
        [CampoBD("RegistroFormaPagamento", TipoCampo.Int, "", false, false, false, "")]
        public FormaPagamentoMin FormaPagamento { get; set; } = new();

        public List<DiaSemana> Dias { get; set; } = new();
        public IEnumerable<PromocaoMercadoria> Mercadorias { get; set; } = new List<PromocaoMercadoria>();

        public bool IsExcluido { get; set; }

        [CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true, "")]
        public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;

        [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int, "", false, false, false, "")]
        public UsuarioMin UsuarioExclusao { get; set; } = new();
    }
}
