/*
 * General helpers shared across the program. Lenient conversions from text return 0, false or
 * DateTime.MinValue instead of throwing, and DAO readers such as MercadoriasDAO rely on them for
 * every column read with ToString. The file also holds JSON wrappers with one shared settings
 * object, text cleanup, a CNPJ check and fixed lists for item types and menus. Three members only
 * forward to Formatacao.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Utils;
using Advanced.Domain.Entities.Vendas;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.IO;

namespace Advanced.Functions
{
    public static partial class Auxiliar
    {
        /// <summary>
        /// The second culture IsDate tries, after the current culture.
        /// </summary>
        private static readonly CultureInfo CulturaBrasil = CultureInfo.GetCultureInfo("pt-BR");

        #region Conversões
        public static int IsInt(string valor)
        {
            // Null becomes empty and falls through every parse to 0. The invariant culture with
            // NumberStyles.Integer accepts only a sign and digits.
            valor = valor?.Trim() ?? string.Empty;
            if (int.TryParse(valor, NumberStyles.Integer, CultureInfo.InvariantCulture, out int retorno))
                return retorno;
            if (bool.TryParse(valor, out bool logico))
                return logico ? 1 : 0;
            decimal numero = IsDecimal(valor); // "3.000" de uma soma decimal
            // The rest goes through IsDecimal and is truncated toward zero, so "3.000" gives 3 and
            // "2,9" gives 2. A value outside the int range, such as "1e10", gives 0.
            return numero >= int.MinValue && numero <= int.MaxValue ? (int)numero : 0;
        }

        public static long IsLong(string valor)
        {
            // There is no boolean or decimal fallback here, so "3.000" and "true" give 0.
            return long.TryParse(valor?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long retorno) ? retorno : 0;
        }

        /// <summary>Aceita vírgula ou ponto como separador decimal; o último dos dois que aparecer é o decimal.</summary>
        public static decimal IsDecimal(string valor)
        {
            valor = (valor ?? string.Empty).Replace("R$", string.Empty).Replace("%", string.Empty).Trim();
            // The separator that appears last is taken as the decimal one. In "1.234,56" the comma
            // comes after the dot, so the dots are dropped and the comma becomes a dot: "1234.56".
            // In "1,234.56" the commas are dropped. Text with no comma is left as it is, so
            // "3.000" parses as 3.
            int virgula = valor.LastIndexOf(','), ponto = valor.LastIndexOf('.');
            if (virgula > ponto)
                valor = valor.Replace(".", string.Empty).Replace(',', '.');
            else if (virgula >= 0)
                valor = valor.Replace(",", string.Empty);

            // AllowExponent makes "1E3" parse as 1000. Empty or unreadable text gives 0.
            return decimal.TryParse(valor, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out decimal retorno) ? retorno : 0;
        }

        public static DateTime IsDate(string valor)
        {
            valor = valor?.Trim() ?? string.Empty;
            // The first culture that parses the text wins, so an ambiguous day/month string takes
            // the current culture's reading.
            foreach (var cultura in new[] { CultureInfo.CurrentCulture, CulturaBrasil, CultureInfo.InvariantCulture })
            {
                if (DateTime.TryParse(valor, cultura, DateTimeStyles.None, out DateTime retorno))
                    return retorno;
            }
            // MinValue is what the DAO readers take as "no date" when they set IsExcluido.
            return DateTime.MinValue;
        }

        public static bool IsBool(string valor)
        {
            valor = valor?.Trim() ?? string.Empty;
            // Any text other than "true" or "false" is true only when it is exactly "1", so "0",
            // "S" and empty text are false.
            return bool.TryParse(valor, out bool retorno) ? retorno : valor == "1";
        }
        #endregion

        #region JSON
        /// <summary>
        /// Shared with the error log writer. Ignore skips a property that would loop back into an
        /// object already being written, where the default would throw.
        /// </summary>
        private static readonly JsonSerializerSettings ConfiguracaoJson = new() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };

        public static T Deserializar<T>(string json)
        {
            return string.IsNullOrWhiteSpace(json) ? default : JsonConvert.DeserializeObject<T>(json, ConfiguracaoJson);
        }

        public static string Serializar<T>(T objeto)
        {
            return JsonConvert.SerializeObject(objeto, ConfiguracaoJson);
        }
        #endregion

        #region Textos
        public static string RemoverAcentos(string texto)
        {
            if (string.IsNullOrEmpty(texto))
                return string.Empty;

            var retorno = new StringBuilder();
            // FormD splits "ç" into "c" plus a combining mark, the marks are dropped, and FormC
            // recomposes the rest: "ação" becomes "acao".
            foreach (char c in texto.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    retorno.Append(c);
            }
            return retorno.ToString().Normalize(NormalizationForm.FormC);
        }

        public static string RemoverPontos(string texto)
        {
            if (string.IsNullOrEmpty(texto))
                return string.Empty;

            // If what is left is only digits once spaces are removed, that digit string is
            // returned: "(11) 1234-5678" gives "1112345678". Otherwise spaces are kept, so "Rua A,
            // 10" gives "Rua A 10".
            foreach (string caractere in new[] { ".", ",", "-", "/", "(", ")" })
                texto = texto.Replace(caractere, string.Empty);
            string semEspacos = texto.Replace(" ", string.Empty);
            return semEspacos.All(char.IsDigit) ? semEspacos : texto;
        }

        public static string RemoverCaracteresEspeciais(string texto) => Formatacao.RemoverCaracteresEspeciais(texto);

        /// <summary>Recorta o texto em no máximo <paramref name="tamanho"/> caracteres, a partir de <paramref name="inicio"/>.</summary>
        public static string QuebrarTexto(string texto, int tamanho, int inicio = 0)
        {
            // A start at or past the end gives empty text; otherwise the length is capped at what
            // remains, so ("abcdef", 4, 3) gives "def".
            if (string.IsNullOrEmpty(texto) || inicio >= texto.Length)
                return string.Empty;
            return texto.Substring(inicio, Math.Min(tamanho, texto.Length - inicio));
        }

        public static string FormatarCpfCnpj(string cpfCnpj) => Formatacao.FormatarCpfCnpj(cpfCnpj);

        public static string FormatarValorNF(decimal valor, int casas) => Formatacao.FormatarValorNF(valor, casas);

        public static bool IsCnpj(string cnpj)
        {
            string numeros = new string((cnpj ?? string.Empty).Where(char.IsDigit).ToArray());
            // Masks are ignored because only digits are kept; anything other than 14 digits, or
            // repeated digits such as "11111111111111", is rejected.
            if (numeros.Length != 14 || numeros.Distinct().Count() == 1)
                return false;

            // One table serves both check digits. For index 12 the weights are read from position
            // 1 (5,4,3,2,9…2) over 12 digits; for index 13 they are read from position 0 (6,5,…,2)
            // over 13 digits.
            int[] pesos = { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            for (int digito = 12; digito <= 13; digito++)
            {
                int soma = 0;
                for (int i = 0; i < digito; i++)
                    soma += (numeros[i] - '0') * pesos[i + 13 - digito];
                int resto = soma % 11;
                // A remainder of 0 or 1 requires the digit 0, and any other remainder requires 11
                // minus it: a sum of 102 leaves 3, so the digit must be 8.
                if (numeros[digito] - '0' != (resto < 2 ? 0 : 11 - resto))
                    return false;
            }
            return true;
        }

        public static string RecuperarNomeDiaSemana(int diaSemana)
        {
            return diaSemana switch
            {
                0 => "Domingo",
                1 => "Segunda-feira",
                2 => "Terça-feira",
                3 => "Quarta-feira",
                4 => "Quinta-feira",
                5 => "Sexta-feira",
                6 => "Sábado",
                _ => string.Empty
            };
        }
        #endregion

        #region Listas fixas
        /// <summary>Tipos de item do SPED, como nas listas das janelas de mercadoria e categoria.</summary>
        public static List<MercadoriaMin> ListarTiposMercadorias()
        {
            return new (int, string)[]
            {
                (0, "Mercadoria para Revenda"), (1, "Matéria-Prima"), (2, "Embalagem"), (3, "Produto em Processo"),
                (4, "Produto Acabado"), (5, "Subproduto"), (6, "Produto Intermediário"), (7, "Material de Uso e Consumo"),
                (8, "Ativo Imobilizado"), (9, "Serviços"), (10, "Outros Insumos"), (99, "Outras")
            }.Select(t => new MercadoriaMin { CodigoMercadoria = t.Item1, NomeMercadoria = t.Item2 }).ToList();
        }

        /// <summary>Menus cujas permissões cada usuário recebe; os nomes são os que as janelas procuram.</summary>
        public static List<PermissaoMenu> RecuperarMenus()
        {
            // Some names repeat across modules, such as "Categorias", "Usuários" and "Frente de
            // Caixa", so a permission is identified by module and name together.
            var menus = new Dictionary<enumModulo, string[]>
            {
                [enumModulo.Cadastros] = new[] { "Usuários", "Entidades", "Mercadorias", "Categorias", "Complementos e Observações", "Promoções", "Bairros", "Unidades", "Credenciadoras" },
                [enumModulo.Vendas] = new[] { "Frente de Caixa", "Histórico de Vendas", "Senhas dos Tickets" },
                [enumModulo.Financeiro] = new[] { "Caixas", "Histórico de Caixas", "Visualizar Movimentação", "Acerto de Contas", "Contas a Pagar", "Contas a Receber", "Formas de Pagamento", "Operadoras", "Planos de Contas", "Tabelas de Preço" },
                [enumModulo.Estoque] = new[] { "Entradas", "Perda de Estoque de Produtos" },
                [enumModulo.Fiscal] = new[] { "Notas Fiscais", "Operações", "Validações Fiscais", "Exportar Sintegra", "Exportação de XMLs", "Manifesto NFe" },
                [enumModulo.Gerenciais] = new[] { "Categorias", "Clientes", "Financeiro", "Formas de Pagamento", "Mercadorias", "Usuários", "Vendas", "Meu Negócio" },
                [enumModulo.Especiais] = new[] { "Visualizar Informações do Caixa", "Finalizar Vendas no Frente de Caixa", "Transferir Item no Frente de Caixa", "Excluir Item no Frente de Caixa", "Imprimir Conferência no Frente de Caixa" },
                [enumModulo.Outros] = new[] { "Geral", "Frente de Caixa", "Servidor", "Balanças", "Impressoras", "Banco de Dados", "Logs" },
                [enumModulo.VellaVik] = new[] { "Avaliações VellaVik" },
                [enumModulo.QRCode] = new[] { "QRCode" },
                [enumModulo.Configuracoes] = new[] { "Configurações" },
            };
            return menus.SelectMany(m => m.Value.Select(nome => new PermissaoMenu { NomeModulo = m.Key, NomeMenu = nome })).ToList();
        }

        /// <summary>Lê Downloads/cidades.json (lista de Cidade) junto do executável, se existir; senão, lista vazia.</summary>
        public static List<Cidade> CarregarCidades()
        {
            // Read as ISO-8859-1, not UTF-8. A missing file, or content that is only whitespace,
            // gives an empty list.
            string arquivo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Downloads", "cidades.json");
            return File.Exists(arquivo)
                ? Deserializar<List<Cidade>>(File.ReadAllText(arquivo, Encoding.GetEncoding("iso-8859-1"))) ?? new List<Cidade>()
                : new List<Cidade>();
        }
        #endregion

        public static bool IsItemCouvert(Pedido.Item item)
        {
            // With no couvert item configured the code is 0 and nothing matches, even an item
            // whose own code is 0; a null item or mercadoria also gives false.
            int codigoCouvert = Parametros.Configuracao.MercadoriaCouvertArtistico?.CodigoMercadoria ?? 0;
            return codigoCouvert > 0 && item?.Mercadoria?.CodigoMercadoria == codigoCouvert;
        }

        public static void StartProcess(string caminho)
        {
            try
            {
                // UseShellExecute lets a document path or a URL open in its associated program.
                Process.Start(new ProcessStartInfo(caminho) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // The error is logged to erros.json without showing a message, and the caller gets
                // no signal that it failed.
                RecuperarErro(ex);
            }
        }

        /// <summary>Nomes de colunas usados com nameof() nas consultas (EntradasDAO).</summary>
        public static class Enumerador
        {
            public const string UsuarioExclusao = nameof(UsuarioExclusao);
            public const string Tamanho = nameof(Tamanho);
        }
    }
}
