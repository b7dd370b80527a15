namespace Advanced.Domain.Entities.Fiscal
{
    /// <summary>Pendência encontrada na validação dos dados fiscais (configurações ou mercadorias).</summary>
    public class ValidacaoFiscal
    {
        public string Tipo { get; set; } = string.Empty;
        /// <summary>
        /// Key of the record the pending item refers to. It is read together with Tipo to know
        /// which kind of record it is.
        /// </summary>
        public int Registro { get; set; }
        public string Descricao { get; set; } = string.Empty;
    }
}
