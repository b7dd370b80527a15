/*
 * Enums for message box buttons, icons and sizes, system modules, and a success-or-error result;
 * ExibirMensagem takes the first three.
 */
namespace Advanced.Domain.Entities
{
    public enum MessageBoxTipo { Confirmar, Informar, OK, YesNo, Cancel_Ok }

    public enum MessageBoxImagem { Erro, Atencao, Exclamacao, Informacao, Interrogacao, Sucesso }

    public enum MessageBoxTamanho { Pequeno, Normal, Grande }

    public enum enumModulo { Cadastros, Vendas, Financeiro, Estoque, Fiscal, Gerenciais, Especiais, Configuracoes, Mobile, Outros, VellaVik, QRCode, Administrativo, NFe, Sair, Ajuda }

    public enum TipoRetorno { Sucesso, Erro }
}
