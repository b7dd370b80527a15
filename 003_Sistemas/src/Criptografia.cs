using System.Security.Cryptography;
using System.Text;

namespace Advanced.Functions
{
    /// <summary>
    /// Cifra reversível (AES, chave e vetor fixos do sistema) para senhas e dados da licença gravados no banco.
    /// Determinística: o login compara o texto cifrado da senha digitada com o gravado.
    /// </summary>
    public class Criptografia
    {
        /// <summary>
        /// Key and IV both come from fixed strings, so every installation encrypts the same way.
        /// Changing either input makes every stored ciphertext unreadable, and login comparisons
        /// then fail.
        /// </summary>
        private static readonly byte[] Chave = SHA256.HashData(Encoding.UTF8.GetBytes("Advanced.Functions.Criptografia"));
        private static readonly byte[] Vetor = MD5.HashData(Encoding.UTF8.GetBytes("Advanced"));

        /// <summary>
        /// An empty or null input gives an empty string. Equal inputs always give equal Base64
        /// output, because the IV never changes.
        /// </summary>
        public string Encriptografar(string texto)
        {
            if (string.IsNullOrEmpty(texto))
                return string.Empty;

            using var aes = Aes.Create();
            aes.Key = Chave;
            return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(texto), Vetor));
        }

        /// <summary>Devolve o texto original; texto vazio ou que não foi cifrado aqui devolve string vazia.</summary>
        public string Descriptografar(string texto)
        {
            // Empty or null input returns an empty string without touching AES.
            if (string.IsNullOrEmpty(texto))
                return string.Empty;

            try
            {
                using var aes = Aes.Create();
                aes.Key = Chave;
                return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(texto), Vetor));
            }
            catch (Exception ex) when (ex is FormatException or CryptographicException)
            {
                // Invalid Base64, a wrong key or broken padding also give an empty string, so
                // callers cannot tell this apart from an empty input.
                return string.Empty;
            }
        }
    }
}
