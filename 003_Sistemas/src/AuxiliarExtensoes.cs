using Advanced.Domain.Entities.Vendas;

namespace Advanced.Functions
{
    /// <summary>
    /// Os métodos de Auxiliar que o código também chama como extensão (texto.IsInt(), ex.RecuperarErro()).
    /// Ficam fora de Auxiliar porque "using static Advanced.Functions.Auxiliar" chama IsInt(texto) pelo nome simples,
    /// o que um método de extensão não permite.
    /// </summary>
    public static class AuxiliarExtensoes
    {
        /// <summary>
        /// Extension calls on a null string are allowed; null is read as empty and gives 0.
        /// </summary>
        public static int IsInt(this string valor) => Auxiliar.IsInt(valor);
        public static long IsLong(this string valor) => Auxiliar.IsLong(valor);
        public static decimal IsDecimal(this string valor) => Auxiliar.IsDecimal(valor);
        public static DateTime IsDate(this string valor) => Auxiliar.IsDate(valor);
        public static bool IsBool(this string valor) => Auxiliar.IsBool(valor);
        public static T Deserializar<T>(this string json) => Auxiliar.Deserializar<T>(json);
        public static string RemoverAcentos(this string texto) => Auxiliar.RemoverAcentos(texto);
        public static string RemoverCaracteresEspeciais(this string texto) => Auxiliar.RemoverCaracteresEspeciais(texto);
        public static string FormatarCpfCnpj(this string cpfCnpj) => Auxiliar.FormatarCpfCnpj(cpfCnpj);
        public static bool IsCnpj(this string cnpj) => Auxiliar.IsCnpj(cnpj);
        /// <summary>
        /// A null item gives false.
        /// </summary>
        public static bool IsItemCouvert(this Pedido.Item item) => Auxiliar.IsItemCouvert(item);
        /// <summary>
        /// Same defaults as Auxiliar.RecuperarErro; called on a null exception it does nothing and
        /// returns a completed Task.
        /// </summary>
        public static Task RecuperarErro(this Exception ex, bool exibirMensagem = false, bool saveOnDisk = true) => Auxiliar.RecuperarErro(ex, exibirMensagem, saveOnDisk);
        public static void RecuperarErroServidor(this Exception ex) => Auxiliar.RecuperarErroServidor(ex);
    }
}
