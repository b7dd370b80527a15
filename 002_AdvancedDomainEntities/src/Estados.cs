namespace Advanced.Domain.Entities
{
    /// <summary>As siglas das unidades federativas (listas de UF das janelas de endereço e configurações).</summary>
    public enum Estados { AC, AL, AM, AP, BA, CE, DF, ES, GO, MA, MG, MS, MT, PA, PB, PE, PI, PR, RJ, RN, RO, RR, RS, SC, SE, SP, TO }
}
