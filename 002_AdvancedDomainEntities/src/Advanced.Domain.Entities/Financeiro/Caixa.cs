using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Estoque;
using static Advanced.Domain.Entities.Atributos;
using System;


namespace Advanced.Domain.Entities.Financeiro
{
    public partial class Caixa : CaixaMin
    {
        public bool IsExcluido { get; set; }
        [CampoBD("SerieNf", TipoCampo.Int, "", false, false, false)]
        public int SerieNf { get; set; }

        [CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true)]
        public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;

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
