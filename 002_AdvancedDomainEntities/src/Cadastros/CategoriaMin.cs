/*
 * Holds the core category columns shared with Categoria: code, name, display order, delivery
 * surcharge, and flags for stock forecasting, printing and additional goods. Every property
 * carries a CampoBD attribute, and each bool is declared as an Int column.
 */
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Cadastros
{
    public class CategoriaMin
    {
        [CampoBD("CodigoCategoria", TipoCampo.Int, "", true, true, false, "")]
        public int CodigoCategoria { get; set; }

        [CampoBD("NomeCategoria", TipoCampo.String, "50", false, false, false, "")]
        public string NomeCategoria { get; set; } = string.Empty;

        [CampoBD("isPrevisaoEstoque", TipoCampo.Int, "", false, false, false, "")]
        public bool isPrevisaoEstoque { get; set; }

        [CampoBD("isImprimirInsumos", TipoCampo.Int, "", false, false, false, "")]
        public bool isImprimirInsumos { get; set; }

        [CampoBD("OrdemExibicao", TipoCampo.Int, "", false, false, false, "")]
        public int OrdemExibicao { get; set; }

        /// <summary>
        /// The surcharge has no initializer, so it starts at 0.
        /// </summary>
        [CampoBD("AcrescimoAutomaticoDelivery", TipoCampo.Decimal, "", false, false, false, "")]
        public decimal AcrescimoAutomaticoDelivery { get; set; }

        [CampoBD("isImprimirSomenteCodigoPesquisa", TipoCampo.Int, "", false, false, false, "")]
        public bool isImprimirSomenteCodigoPesquisa { get; set; }

        [CampoBD("UtilizarTamanhoNaImpressao", TipoCampo.Int, "", false, false, false, "")]
        public bool UtilizarTamanhoNaImpressao { get; set; }

        [CampoBD("isConsiderarPromocoesMercadoriasAdicionais", TipoCampo.Int, "", false, false, false, "")]
        public bool isConsiderarPromocoesMercadoriasAdicionais { get; set; } = false;

        /// <summary>
        /// RegistroGrupo is a plain int, not an object reference like the Registro columns in
        /// Categoria.
        /// </summary>
        [CampoBD("RegistroGrupo", TipoCampo.Int, "", false, false, false, "")]
        public int RegistroGrupo { get; set; }

        /// <summary>
        /// This is the only flag in this class that starts true. The other bools start false.
        /// </summary>
        [CampoBD("isDuplicarQuantidadeAdicionais", TipoCampo.Int, "", false, false, false, "")]
        public bool isDuplicarQuantidadeAdicionais { get; set; } = true;
    }
}
