namespace Advanced.Functions.Impressao
{
    public enum TipoFormatacao { Left, Center, Right }

    /// <summary>Modelo da conferência de caixa (1 = simples, 2 = detalhado)</summary>
    public enum TipoConferencia { Consumo = 1, Conferencia = 2 }

    /// <summary>
    /// Default value is Nenhum, the first member, so an unset field means no grouping.
    /// </summary>
    public enum TipoAgrupamentoConferencia { Nenhum, Cliente }
}
