using Advanced.Domain.Entities.Cadastros;

namespace Advanced.Domain.Entities.Fiscal
{
    public class GrupoFiscalMin
    {
        [Atributos.CampoBD("CodigoGrupoFiscal", TipoCampo.Int, "", true, true)]
        public int CodigoGrupoFiscal { get; set; }
        [Atributos.CampoBD("NomeGrupoFiscal", TipoCampo.String, "25")]
        public string NomeGrupoFiscal { get; set; } = string.Empty;
    }
    public class GrupoFiscal : GrupoFiscalMin
    {
        [Atributos.CampoBD("Observacao", TipoCampo.String, "200")]
        public string Observacao { get; set; } = string.Empty;
        public bool IsExcluido { get; set; }
        [Atributos.CampoBD("DataHoraExclusao", TipoCampo.DateTime, "", false, false, true)]
        public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;
        [Atributos.CampoBD("RegistroUsuarioExclusao", TipoCampo.Int)]
        public UsuarioMin UsuarioExclusao { get; set; } = new UsuarioMin();
    }
}
