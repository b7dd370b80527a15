/*
 * Plain records for a promotion and its three link tables: the weekdays, payment methods and
 * merchandise sizes it applies to. Each link points back through RegistroPromocao and carries an
 * int isExcluido.
 */
namespace AlveTra.API.Domain.Venda.Promocoes
{
    public class Promocao
    {
        public int CodigoPromocao { get; set; }
        public decimal Quantidade { get; set; }
        public decimal Preco { get; set; }
        public int isExcluido { get; set; }
    }

    public class PromocaoDia
    {
        public int RegistroPromocao { get; set; }
        public int DiaSemana { get; set; } //Domingo = 0, Segunda = 1, Terça = 2, Quarta = 3, Quinta = 4, Sexta = 5, Sábado = 6
        public int isExcluido { get; set; }
    }

    public class PromocaoFormaPagamento
    {
        public int RegistroPromocao { get; set; }
        public int RegistroFormaPagamento { get; set; }
        public int isExcluido { get; set; }
    }

    public class PromocaoMercadoria
    {
        public int RegistroPromocao { get; set; }
        public int RegistroMercadoria { get; set; }
        /// <summary>
        /// Unlike the other records, this string has no initializer, so it is null until something
        /// assigns it.
        /// </summary>
        public string RegistroTamanho { get; set; }
        public int isExcluido { get; set; }
    }


}
