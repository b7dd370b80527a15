/*
 * Defines a property-only attribute, nested inside Atributos, that tags entity properties with
 * database column metadata: column name, type, size, key and auto-increment flags, nullability and
 * default value. The constructor fixes every value except NomeTabela, which stays settable and
 * starts empty.
 */
namespace Advanced.Domain.Entities
{
    public class Atributos
    {
        [AttributeUsage(AttributeTargets.Property)]
        public class CampoBD : Attribute
        {
            /// <summary>
            /// Callers such as Configuracao pass these arguments positionally, so skipping to a
            /// later one means spelling out every earlier optional value.
            /// </summary>
            public CampoBD(string nomeCampo, TipoCampo tipoCampo, string tamanhoCampo = "", 
                           bool isPrimaryKey = false, bool isAutoIncrement = false, 
                           bool isNulo = false, string valorPadrao = "")
            {
                NomeCampo = nomeCampo;
                TipoCampo = tipoCampo;
                TamanhoCampo = tamanhoCampo;
                IsPrimaryKey = isPrimaryKey;
                IsAutoIncrement = isAutoIncrement;
                IsNulo = isNulo;
                ValorPadrao = valorPadrao;
            }

            public string NomeCampo { get; }
            public string NomeTabela { get; set; } = string.Empty;
            public TipoCampo TipoCampo { get; }
            public string TamanhoCampo { get; }
            public bool IsPrimaryKey { get; }
            public bool IsAutoIncrement { get; }
            public bool IsNulo { get; }  
            public string ValorPadrao { get; }
        }
    }
}
