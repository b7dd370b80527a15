/*
 * Models invoice payment data. InfoPagamentoNf lists the payments of one invoice by model and
 * number, while PagamentoDT and its two subclasses hold a count and total for each payment code.
 * Each subclass sets Modelo to its fiscal model code, "55" for NFe and "65" for NFCe, and
 * TotalPagamentosNFs pairs one of each.
 */
using System.Collections.Generic;

namespace Advanced.Domain.Entities
{
    public class InfoPagamentoNf
    {

        public InfoPagamentoNf()
        {
            // Pagamentos starts as an empty list, so it can be enumerated without a null check.
            Pagamentos = new List<PagamentoNF>();
        }

        public IEnumerable<PagamentoNF> Pagamentos { get; set; }
        public string Modelo { get; set; }
        public int Numero { get; set; }

    }

    public class PagamentoNF
    {
        public string CodigoPagamento { get; set; }
        public decimal Valor { get; set; }
        public string Modelo { get; set; }
        public string Nome { get; set; }
    }

    public class PagamentoDT
    {
        /// <summary>
        /// The setters are protected, so in this file values are set only through the subclass
        /// constructors.
        /// </summary>
        public string Codigo { get; protected set; }
        public string Nome { get; protected set; }
        public string Modelo { get; protected set; }
        public int Quantidade { get; protected set; }
        public decimal Total { get; protected set; }
    }

    public class PagamentoNFCe : PagamentoDT
    {
        public PagamentoNFCe(int quantidade, decimal total, string codigo, string nome)
        {
            Modelo = "65";
            Codigo = codigo;
            Nome = nome;
            Quantidade = quantidade;
            Total = total;
        }
    }

    public class PagamentoNFe : PagamentoDT
    {
        public PagamentoNFe(int quantidade, decimal total, string codigo, string nome)
        {
            Modelo = "55";
            Codigo = codigo;
            Nome = nome;
            Quantidade = quantidade;
            Total = total;
        }
    }

    public class TotalPagamentosNFs
    {
        public PagamentoNFe PagamentoNFe { get; set; }
        public PagamentoNFCe PagamentoNFCe { get; set; }

    }
}
