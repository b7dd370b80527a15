using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;

namespace Advanced.View
{
    /// <summary>
    /// Membros que as partes de ConfiguracoesWindow usam e nenhuma declara. Configuracao e Usuario: as partes que importam
    /// "using static Parametros" os chamam pelo nome simples, que também é o nome de um tipo; como membros da janela, valem os de Parametros.
    /// </summary>
    public partial class ConfiguracoesWindow
    {
        /// <summary>
        /// Forwards to Parametros, so the simple name in the other parts reads this value rather
        /// than the type.
        /// </summary>
        private static Configuracao Configuracao => Parametros.Configuracao;
        private static Usuario Usuario => Parametros.Usuario;
    }
}
