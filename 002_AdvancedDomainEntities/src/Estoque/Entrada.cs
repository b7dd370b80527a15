/*
 * Declares a header-and-items record as plain property bags. Members tagged with CampoBD declare a
 * column name, a TipoCampo and flags for primary key, auto-increment, nullability and size;
 * untagged members carry no such metadata. Entrada holds header totals, the entity, operation,
 * exclusion data and XML, and owns a list of nested Item objects. Each Item points back to an
 * Entrada and to its Mercadoria, CFOP and exclusion user. AgrupamentoCFOP and InfoProduto are
 * untagged carriers, and no code here computes or checks any value, so every amount is whatever
 * the caller assigns.
 */
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Fiscal;
using static Advanced.Domain.Entities.Atributos;
using System;
using System.Collections.Generic;

namespace Advanced.Domain.Entities.Estoque
{
    public class Entrada
    {
        /// <summary>
        /// Flagged as both primary key and auto-increment, and it is the only key-flagged member of
        /// the header; a new Entrada starts with 0 here.
        /// </summary>
        [CampoBD("CodigoEntrada", TipoCampo.Int, isPrimaryKey: true, isAutoIncrement: true)]
        public int CodigoEntrada { get; set; }

        [CampoBD("Chave", TipoCampo.String, tamanhoCampo: "44")]
        public bool z1 { get; set; }

        [CampoBD("DataHoraEmissao", TipoCampo.Date, isNulo: true)]
        public bool z2 { get; set; }

        [CampoBD("Modelo", TipoCampo.Int)]
        public bool z3 { get; set; }

        [CampoBD("Numero", TipoCampo.Int)]
        public bool z4 { get; set; }

        [CampoBD("Serie", TipoCampo.String, tamanhoCampo: "5")]
        public bool z5 { get; set; }

        [CampoBD("ValorMercadorias", TipoCampo.Decimal)]
        public bool z6 { get; set; }

        [CampoBD("ValorTotal", TipoCampo.Decimal)]
        public bool z7 { get; set; }

        [CampoBD("ValorICMSBaseCalculo", TipoCampo.Decimal)]
        public bool z8 { get; set; }

        [CampoBD("ValorICMS", TipoCampo.Decimal)]
        public bool z9 { get; set; }

        [CampoBD("ValorICMSSubstituicaoBaseCalculo", TipoCampo.Decimal)]
        public bool z10 { get; set; }

        [CampoBD("ValorICMSSubstituicao", TipoCampo.Decimal)]
        public bool z11 { get; set; }

        [CampoBD("ValorOutros", TipoCampo.Decimal)]
        public bool z12 { get; set; }

        [CampoBD("ValorFrete", TipoCampo.Decimal)]
        public bool z13 { get; set; }

        [CampoBD("ValorSeguro", TipoCampo.Decimal)]
        public bool z14 { get; set; }

        [CampoBD("ValorIPI", TipoCampo.Decimal)]
        public bool z15 { get; set; }

        [CampoBD("ValorDesconto", TipoCampo.Decimal)]
        public bool z16 { get; set; }

        /// <summary>
        /// Tagged as an Int column named RegistroEntidade although the property is an EntidadeMin
        /// object; it starts as a new EntidadeMin, so it is never null unless a caller assigns
        /// null.
        /// </summary>
        [CampoBD("RegistroEntidade", TipoCampo.Int)]
        public EntidadeMin Entidade { get; set; } = new EntidadeMin();

        /// <summary>
        /// Starts at DateTime.MinValue and, unlike DataHoraExclusao, is not flagged isNulo.
        /// </summary>
        [CampoBD("DataHoraEntrada", TipoCampo.DateTime)]
        public DateTime DataHoraEntrada { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Has no CampoBD tag and no initializer, so it stays null until set, unlike the string
        /// members that start empty.
        /// </summary>
        public string CnpjDestinatario { get; set; }

        [CampoBD("Observacao", TipoCampo.String, tamanhoCampo: "250")]
        public string Observacao { get; set; } = string.Empty;

        /// <summary>
        /// Flagged isNulo but typed as a non-nullable DateTime, so the absence of an exclusion can
        /// only show here as the DateTime.MinValue default.
        /// </summary>
        [CampoBD("DataHoraExclusao", TipoCampo.DateTime, isNulo: true)]
        public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;

        [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int)]
        public UsuarioMin UsuarioExclusao { get; set; } = new UsuarioMin();

        /// <summary>
        /// Untagged and independent of DataHoraExclusao and UsuarioExclusao; nothing here keeps the
        /// flag and those values in step, so callers must set them together.
        /// </summary>
        public bool IsExcluido { get; set; }

        public NotaFiscal NF { get; set; } = new NotaFiscal();

        [CampoBD("RegistroOperacao", TipoCampo.Int)]
        public OperacaoMin Operacao { get; set; } = new OperacaoMin();

        /// <summary>
        /// Uses the MediumText type rather than a sized String, and starts empty instead of null.
        /// </summary>
        [CampoBD("XML", TipoCampo.MediumText)]
        public string XML { get; set; } = string.Empty;

        /// <summary>
        /// Starts as an empty, untagged list; Entrada's own initializers create no Item, so
        /// constructing an Entrada does not recurse even though each Item constructs an Entrada.
        /// </summary>
        public List<Item> Itens { get; set; } = new List<Item>();

        /// <summary>
        /// Flags two members as primary key, CodigoItem and the Entrada reference through the
        /// RegistroEntrada column, so the key metadata spans both rather than CodigoItem alone.
        /// </summary>
        public class Item
        {
            [CampoBD("CodigoItem", TipoCampo.Int, isPrimaryKey: true)]
            public int CodigoItem { get; set; }

            [CampoBD("Quantidade", TipoCampo.Decimal)]
            public decimal Quantidade { get; set; }

            [CampoBD("Preco", TipoCampo.Decimal)]
            public decimal Preco { get; set; }

            [CampoBD("Desconto", TipoCampo.Decimal)]
            public decimal Desconto { get; set; }

            [CampoBD("Acrescimo", TipoCampo.Decimal)]
            public decimal Acrescimo { get; set; }

            /// <summary>
            /// Stored as assigned; nothing here derives it from Quantidade, Preco, Desconto or
            /// Acrescimo, so a caller changing those must update it too.
            /// </summary>
            [CampoBD("Subtotal", TipoCampo.Decimal)]
            public decimal Subtotal { get; set; }

            [CampoBD("Frete", TipoCampo.Decimal)]
            public decimal Frete { get; set; }

            [CampoBD("Seguro", TipoCampo.Decimal)]
            public decimal Seguro { get; set; }

            public bool IsExcluido { get; set; }

            [CampoBD("RegistroICMSCST", TipoCampo.String, tamanhoCampo: "4")]
            public bool z1 { get; set; }

            [CampoBD("ICMSModalidade", TipoCampo.Int)]
            public bool z2 { get; set; }

            [CampoBD("ICMSAliquota", TipoCampo.Decimal)]
            public bool z3 { get; set; }

            [CampoBD("ICMSAliquotaCredito", TipoCampo.Decimal)]
            public bool z4 { get; set; }

            [CampoBD("ICMSBaseCalculo", TipoCampo.Decimal)]
            public bool z5 { get; set; }

            [CampoBD("ICMSBaseValor", TipoCampo.Decimal)]
            public bool z35 { get; set; }

            [CampoBD("ICMSBaseCalculoReducao", TipoCampo.Decimal)]
            public bool z6 { get; set; }

            [CampoBD("ICMSAliquotaDiferimento", TipoCampo.Decimal)]
            public bool z7 { get; set; }

            [CampoBD("ICMSValorDiferimento", TipoCampo.Decimal)]
            public bool z8 { get; set; }

            [CampoBD("ICMSValorOperacao", TipoCampo.Decimal)]
            public bool z9 { get; set; }

            [CampoBD("ICMSValorCredito", TipoCampo.Decimal)]
            public bool z10 { get; set; }

            [CampoBD("ICMSValor", TipoCampo.Decimal)]
            public bool z11 { get; set; }

            [CampoBD("ICMSSTModalidade", TipoCampo.Int)]
            public bool z12 { get; set; }

            [CampoBD("ICMSSTAliquota", TipoCampo.Decimal)]
            public bool z13 { get; set; }

            [CampoBD("ICMSSTBaseCalculo", TipoCampo.Decimal)]
            public bool z14 { get; set; }

            [CampoBD("ICMSSTBaseValor", TipoCampo.Decimal)]
            public bool z34 { get; set; }

            [CampoBD("ICMSSTBaseCalculoReducao", TipoCampo.Decimal)]
            public bool z15 { get; set; }

            [CampoBD("ICMSSTMVA", TipoCampo.Decimal)]
            public bool z16 { get; set; }

            [CampoBD("ICMSSTValor", TipoCampo.Decimal)]
            public bool z17 { get; set; }

            [CampoBD("ICMSSTBaseCalculoRetido", TipoCampo.Decimal)]
            public bool z18 { get; set; }

            [CampoBD("ICMSSTValorRetido", TipoCampo.Decimal)]
            public bool z19 { get; set; }

            [CampoBD("RegistroIPICST", TipoCampo.String, tamanhoCampo: "2")]
            public bool z20 { get; set; }

            [CampoBD("IPIAliquota", TipoCampo.Decimal)]
            public bool z21 { get; set; }

            [CampoBD("IPIBaseCalculo", TipoCampo.Decimal)]
            public bool z22 { get; set; }

            [CampoBD("IPIBaseValor", TipoCampo.Decimal)]
            public bool z32 { get; set; }

            [CampoBD("IPIValor", TipoCampo.Decimal)]
            public bool z23 { get; set; }

            [CampoBD("RegistroPISCST", TipoCampo.String, tamanhoCampo: "2")]
            public bool z24 { get; set; }

            [CampoBD("PISAliquota", TipoCampo.Decimal)]
            public bool z25 { get; set; }

            [CampoBD("PISBaseCalculo", TipoCampo.Decimal)]
            public bool z26 { get; set; }

            [CampoBD("PISBaseValor", TipoCampo.Decimal)]
            public bool z36 { get; set; }

            [CampoBD("PISValor", TipoCampo.Decimal)]
            public bool z27 { get; set; }

            [CampoBD("RegistroCOFINSCST", TipoCampo.String, tamanhoCampo: "2")]
            public bool z28 { get; set; }

            [CampoBD("COFINSAliquota", TipoCampo.Decimal)]
            public bool z29 { get; set; }

            [CampoBD("COFINSBaseCalculo", TipoCampo.Decimal)]
            public bool z30 { get; set; }

            [CampoBD("COFINSBaseValor", TipoCampo.Decimal)]
            public bool z37 { get; set; }

            [CampoBD("COFINSValor", TipoCampo.Decimal)]
            public bool z31 { get; set; }

            /// <summary>
            /// Starts as a new, separate Entrada rather than the header whose Itens list holds this
            /// item, so callers must assign the real parent for RegistroEntrada to carry its key.
            /// </summary>
            [CampoBD("RegistroEntrada", TipoCampo.Int, isPrimaryKey: true)]
            public Entrada Entrada { get; set; } = new Entrada();

            [CampoBD("RegistroMercadoria", TipoCampo.Int)]
            public Mercadoria Mercadoria { get; set; } = new Mercadoria();

            [CampoBD("RegistroTamanho", TipoCampo.String, tamanhoCampo: "10")]
            public string RegistroTamanho { get; set; } = string.Empty;

            [CampoBD("RegistroCFOP", TipoCampo.Int)]
            public CFOP CFOP { get; set; } = new CFOP();

            /// <summary>
            /// Untagged like NomeMercadoriaAgrupamento and Categoria below; these start as a new
            /// Imposto, an empty string and a new Categoria, so none reads as null by default.
            /// </summary>
            public Imposto Imp { get; set; } = new Imposto();

            public string NomeMercadoriaAgrupamento { get; set; } = string.Empty;

            /// <summary>
            /// Same exclusion pattern as the header: flagged isNulo but held as a non-nullable
            /// DateTime that starts at DateTime.MinValue.
            /// </summary>
            [CampoBD("DataHoraExclusao", TipoCampo.DateTime, isNulo: true)]
            public DateTime DataHoraExclusao { get; set; } = DateTime.MinValue;

            [CampoBD("RegistroUsuarioExclusao", TipoCampo.Int)]
            public UsuarioMin UsuarioExclusao { get; set; } = new UsuarioMin();
            public Categoria Categoria { get; set; } = new Categoria();
        }

        /// <summary>
        /// Untagged summary row whose RegistroCFOP is a string; strings start empty and DataEmissao
        /// at DateTime.MinValue, so an unfilled row reads as empty rather than null.
        /// </summary>
        public class AgrupamentoCFOP
        {
            public int Modelo { get; set; }
            public int Numero { get; set; }
            public string Serie { get; set; } = string.Empty;
            public DateTime DataEmissao { get; set; } = DateTime.MinValue;
            public string Chave { get; set; } = string.Empty;
            public decimal Valor { get; set; }
            public string RegistroCFOP { get; set; } = string.Empty;
        }

        /// <summary>
        /// Untagged product summary; DataEmissao has no initializer, but the DateTime default
        /// equals DateTime.MinValue, and every numeric member starts at 0.
        /// </summary>
        public class InfoProduto
        {
            public int Modelo { get; set; }
            public int Serie { get; set; }
            public decimal Valor { get; set; }
            public decimal valorICMSST { get; set; }
            public decimal valorIPI { get; set; }
            public int Numero { get; set; }
            public DateTime DataEmissao { get; set; }
            public string Chave { get; set; } = string.Empty;
            public string CodigoProduto { get; set; } = string.Empty;
            public string Descricao { get; set; } = string.Empty;
            public string RegistroCFOP { get; set; } = string.Empty;
        }
    }
}
