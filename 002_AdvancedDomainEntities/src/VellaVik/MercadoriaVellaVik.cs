/*
 * A product published for delivery: its code, name, category, description, search code, an integer
 * alcohol flag, menu and sale flags, base price and size variants.
 */
using System;
using System.Collections.Generic;

namespace Advanced.Domain.Entities.VellaVik
{
    public class MercadoriaVellaVik
    {
        public int RegistroEmpresa { get; set; }
        public int CodigoMercadoria { get; set; }
        public String NomeMercadoria { get; set; }
        public int RegistroCategoria { get; set; }
        public String DescricaoMercadoria { get; set; }
        public String CodigoPesquisa { get; set; }
        public int isBebidaAlcoolica { get; set; }

        public bool ExibirCardapio { get; set; }

        public bool Comercializavel { get; set; }

        public decimal Preco { get; set; }

        /// <summary>
        /// Tamanhos has no initializer, so it is null unless set.
        /// </summary>
        public List<MercadoriaTamanhoVellaVik> Tamanhos { get; set; }
    }
}
