/*
 * Declares an outgoing record and its nested Item lines as property bags whose CampoBD tags give
 * column name, TipoCampo and key, auto-increment, nullability and size flags. Saida holds the
 * entity, delivery person, times, fees and exclusion data, exposes Hora and Total computed on
 * every read, and keeps name constants for six of its columns. Item points back to a Saida and a
 * Mercadoria and carries untagged lists of goods, complements and notes. Quantities, totals and
 * profit are stored as assigned; nothing here derives them.
 */
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Enums.Financeiro;
using static Advanced.Domain.Entities.Atributos;
using System;
using System.Collections.Generic;

namespace Advanced.Domain.Entities.Estoque
{
    public class Saida
    {
        /// <summary>
        /// Each constant repeats the column name given in CampoBD on the matching member, so
        /// renaming one of those columns means changing both to keep them equal.
        /// </summary>
        public const string _CodigoSaida = "CodigoSaida", _TipoSaida = "TipoSaida", _Observacao = "Observacao", _TaxaEntrega = "TaxaEntrega", _RegistroEntregador = "RegistroEntregador", _DataHoraExclusao = "DataHoraExclusao";

        [CampoBD("CodigoSaida", TipoCampo.Int, isPrimaryKey: true, isAutoIncrement: true)]
        public int CodigoSaida { get; set; }

        /// <summary>
        /// Described by an Int column, so the enum is represented by its numeric values.
        /// </summary>
        [CampoBD("TipoSaida", TipoCampo.Int)]
        public Entities.Enums.Financeiro.TipoSaida TipoSaida { get; set; }

        [CampoBD("RegistroPedido", TipoCampo.Int)]
        public int RegistroPedido { get; set; }

        [CampoBD("RegistroEntidade", TipoCampo.Int)]
        public EntidadeMin Entidade { get; set; } = new EntidadeMin();

        [CampoBD("DataHoraSaida", TipoCampo.DateTime)]
        public DateTime DataHoraSaida { get; set; } = DateTime.MinValue;

        [CampoBD("Observacao", TipoCampo.String, tamanhoCampo: "250")]
        public string Observacao { get; set; } = string.Empty;

        /// <summary>
        /// QuantidadeItens, ValorTotal, LucroTotal and RegistroMercadoria are untagged and stored
        /// as assigned; nothing here sums them from Item lines.
        /// </summary>
        public decimal QuantidadeItens { get; set; }

        public decimal ValorTotal { get; set; }

        public decimal LucroTotal { get; set; }

        public int RegistroMercadoria { get; set; }

        /// <summary>
        /// A bool described by an Int column, as is isRetiradaEstabelecimento, whereas Item.Online
        /// uses TipoCampo.Boolean.
        /// </summary>
        [CampoBD("isAlimentare", TipoCampo.Int)]
        public bool isAlimentare { get; set; }

        /// <summary>
        /// Flagged isNulo but held as a non-nullable DateTime, so no exclusion shows as the
        /// DateTime.MinValue default.
        /// </summary>
        [CampoBD("DataHoraExclusao", TipoCampo.DateTime, isNulo: true)]
        public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;

        [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int)]
        public UsuarioMin UsuarioExclusao { get; set; } = new UsuarioMin();

        /// <summary>
        /// Untagged and independent of DataHoraExclusao and UsuarioExclusao; nothing here keeps
        /// them in step.
        /// </summary>
        public bool IsExcluido { get; set; }

        [CampoBD("isRetiradaEstabelecimento", TipoCampo.Int)]
        public bool isRetiradaEstabelecimento { get; set; }

        [CampoBD("ValorTaxaGarcom", TipoCampo.Decimal)]
        public decimal ValorTaxaGarcom { get; set; }

        [CampoBD("TaxaEntrega", TipoCampo.Decimal)]
        public decimal TaxaEntrega { get; set; }

        /// <summary>
        /// Untagged and without the 250-character size that Observacao declares.
        /// </summary>
        public string Observacao2 { get; set; } = string.Empty;

        /// <summary>
        /// Same shape as Entidade: an EntidadeMin object described by an Int column, starting as a
        /// new instance rather than null.
        /// </summary>
        [CampoBD("RegistroEntregador", TipoCampo.Int)]
        public EntidadeMin Entregador { get; set; } = new EntidadeMin();

        /// <summary>
        /// Flagged isNulo, yet it starts at DateTime.MinValue because DateTime cannot hold null.
        /// </summary>
        [CampoBD("DataHoraEntrega", TipoCampo.DateTime, isNulo: true)]
        public DateTime DataHoraEntrega { get; set; } = DateTime.MinValue;

        [CampoBD("RegistroPedidoZTR", TipoCampo.Int)]
        public int RegistroPedidoZTR { get; set; }

        [CampoBD("CouvertArtistico", TipoCampo.Decimal)]
        public decimal CouvertArtistico { get; set; }

        [CampoBD("Troco", TipoCampo.Decimal)]
        public decimal Troco { get; set; }

        public UsuarioMin Usuario { get; set; } = new UsuarioMin();

        public MercadoriaMin Mercadoria { get; set; } = new MercadoriaMin();

        /// <summary>
        /// Formats DataHoraSaida as 24-hour hours and minutes, so 14:05 stays 14:05; with the
        /// MinValue default it reads 00:00.
        /// </summary>
        public string Hora => DataHoraSaida.ToString("HH:mm");

        /// <summary>
        /// Recomputed on every read: ValorTotal 100, CouvertArtistico 10, TaxaEntrega 5 and
        /// ValorTaxaGarcom 10 give 125; ValorTotal is untagged, so Total is only as current as
        /// whoever set it.
        /// </summary>
        public decimal Total => ValorTotal + CouvertArtistico + TaxaEntrega + ValorTaxaGarcom;

        /// <summary>
        /// Flags CodigoItem and the Saida reference through the RegistroSaida column as primary
        /// key, so the key metadata spans both.
        /// </summary>
        public class Item
        {
            [CampoBD("CodigoItem", TipoCampo.Int, isPrimaryKey: true)]
            public int CodigoItem { get; set; }

            [CampoBD("Quantidade", TipoCampo.Decimal)]
            public decimal Quantidade { get; set; }

            [CampoBD("Preco", TipoCampo.Decimal)]
            public decimal Preco { get; set; }

            [CampoBD("PrecoCusto", TipoCampo.Decimal)]
            public decimal PrecoCusto { get; set; }

            [CampoBD("Desconto", TipoCampo.Decimal)]
            public decimal Desconto { get; set; }

            [CampoBD("Acrescimo", TipoCampo.Decimal)]
            public decimal Acrescimo { get; set; }

            /// <summary>
            /// Lucro and Subtotal below are untagged and stored as assigned; nothing here derives
            /// them from Preco, PrecoCusto, Quantidade, Desconto or Acrescimo.
            /// </summary>
            public decimal Lucro { get; set; }

            [CampoBD("RegistroNotaFiscal", TipoCampo.Int)]
            public int RegistroNotaFiscal { get; set; }

            public int RegistroCategoria { get; set; }

            [CampoBD("RegistroItemNotaFiscal", TipoCampo.Int)]
            public int RegistroItemNotaFiscal { get; set; }

            public decimal Subtotal { get; set; }

            [CampoBD("RegistroItem", TipoCampo.Int)]
            public int RegistroItem { get; set; }

            public bool IsExcluido { get; set; }

            [CampoBD("Online", TipoCampo.Boolean)]
            public bool Online { get; set; }

            /// <summary>
            /// Starts as a new, separate Saida rather than the owning one; Saida's initializers
            /// create no Item, so building an Item does not recurse, but callers must assign the
            /// real parent.
            /// </summary>
            [CampoBD("RegistroSaida", TipoCampo.Int, isPrimaryKey: true)]
            public Saida Saida { get; set; } = new Saida();

            [CampoBD("RegistroMercadoria", TipoCampo.Int)]
            public Mercadoria Mercadoria { get; set; } = new Mercadoria();

            [CampoBD("RegistroTamanho", TipoCampo.String, tamanhoCampo: "10")]
            public string RegistroTamanho { get; set; } = string.Empty;

            [CampoBD("Observacao", TipoCampo.String, tamanhoCampo: "250")]
            public string Observacao { get; set; } = string.Empty;

            [CampoBD("RegistroUsuario", TipoCampo.Int)]
            public UsuarioMin Usuario { get; set; } = new UsuarioMin();

            /// <summary>
            /// This list and the two below are untagged and start empty, so they can be enumerated
            /// without null checks.
            /// </summary>
            public List<Mercadoria> Mercadorias { get; set; } = new List<Mercadoria>();

            public List<Complemento> Complementos { get; set; } = new List<Complemento>();

            public List<Observacao> Observacoes { get; set; } = new List<Observacao>();
            
            /// <summary>
            /// Flagged isNulo but starts at DateTime.MinValue.
            /// </summary>
            [CampoBD("DataHoraImpressao", TipoCampo.DateTime, isNulo: true)]
            public DateTime DataHoraImpressao { get; set; } = DateTime.MinValue;

            [CampoBD("DataHoraExclusao", TipoCampo.DateTime, isNulo: true)]
            public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;

            [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int)]
            public UsuarioMin UsuarioExclusao { get; set; } = new UsuarioMin();
            /// <summary>
            /// Untagged and starting as a new Categoria; nothing keeps it in step with the untagged
            /// RegistroCategoria integer above.
            /// </summary>
            public Categoria Categoria { get; set; } = new Categoria();
        }
    }
}
