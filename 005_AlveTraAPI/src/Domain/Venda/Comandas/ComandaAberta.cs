namespace AlveTra.API.Domain.Venda.Comandas
{
    public class ComandaAberta
    {
        public int CodigoComanda { get; set; }
        public string NomeCliente { get; set; } = string.Empty;

        /// <summary>
        /// Deve ser 0 ou 1
        ///
        /// 0 - Se a comanda pode sofrer alterações
        /// 1 - Se a comanda não pode sofrer mais alterações
        /// </summary>
        public int isBloqueada { get; set; }

        public ComandaAberta()
        {
        }

        public ComandaAberta(ComandaBase model)
        {
            CodigoComanda = model.CodigoComanda;
            NomeCliente = model.NomeCliente;
            // Any non-null conference time counts as blocked, whatever its value. A null time
            // gives 0, and 2024-style dates or DateTime.MinValue alike give 1.
            isBloqueada = model.DataHoraImpressaoConferencia != null ? 1 : 0;
        }
    }
}
