/*
 * Shows the VellaVik reviews still without a reply for the configured company and lets the user
 * answer the selected one. Both requests go through the injected HttpClientService; a non-blank
 * Mensagem in the result is shown as a warning and stops the handler. After a successful reply the
 * load handler runs again, so the grid is refetched from the API.
 */
using System.Windows;
using System.Windows.Input;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.VellaVik;
using Advanced.Functions;
using MahApps.Metro.Controls;

namespace Advanced.View.VellaVikOnline;

/// <summary>
/// Avaliações dos clientes VellaVik ainda sem resposta (aberta pelo login e pelo menu).
/// </summary>
public partial class AvaliacoesWindow : MetroWindow
{
    private readonly HttpClientService _httpClientService;

    public AvaliacoesWindow(HttpClientService httpClientService)
    {
        InitializeComponent();
        _httpClientService = httpClientService;
    }

    private async void MetroWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // The company comes from Parametros.Configuracao.CodigoEmpresaAlimentare as the empresa
        // query parameter.
        var retorno = await _httpClientService.GetAsync<List<PedidoFinalizadoVellaVik>>($"{Parametros.URL_API_VELLAVIK}/api/VellaVik/v1/PedidoFinalizado/ListarAvaliacoesSemResposta?empresa={Parametros.Configuracao.CodigoEmpresaAlimentare}");
        // On a message the grid keeps whatever items it had.
        if (!string.IsNullOrWhiteSpace(retorno.Mensagem))
        {
            Auxiliar.ExibirMensagem(retorno.Mensagem, Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
            return;
        }

        dgAvaliacoes.ItemsSource = retorno.Retorno;
    }

    /// <summary>Responde a avaliação selecionada na plataforma; a lista volta sem ela.</summary>
    private async void btnResponder_Click(object sender, RoutedEventArgs e)
    {
        if (dgAvaliacoes.SelectedItem is not PedidoFinalizadoVellaVik avaliacao)
        {
            Auxiliar.ExibirMensagem("Nenhuma avaliação foi selecionada.", Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
            return;
        }

        // Cancelling the input or entering only blanks returns without calling the API.
        if (Functions.Functions.ExibirInput($"Digite a resposta à avaliação do pedido {avaliacao.RegistroPedido}", Title) is not { Confirmado: true } input || string.IsNullOrWhiteSpace(input.Valor))
            return;

        // The body carries the review's CodigoPedidoFinalizado and the typed text; the int result
        // is not read, only Mensagem.
        var retorno = await _httpClientService.PostAsync<int>($"{Parametros.URL_API_VELLAVIK}/api/VellaVik/v1/PedidoFinalizado/ResponderAvaliacao", new ResponderAvaliacaoVellaVik { CodigoPedidoFinalizado = avaliacao.CodigoPedidoFinalizado, RespostaAvaliacao = input.Valor });
        if (!string.IsNullOrWhiteSpace(retorno.Mensagem))
        {
            Auxiliar.ExibirMensagem(retorno.Mensagem, Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
            return;
        }

        // Reuses the load handler to refetch the list.
        MetroWindow_Loaded(sender, e);
    }

    private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
            Close();
    }

    private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();
}
