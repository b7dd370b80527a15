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
        var retorno = await _httpClientService.GetAsync<List<PedidoFinalizadoVellaVik>>($"{Parametros.URL_API_VELLAVIK}/api/VellaVik/v1/PedidoFinalizado/ListarAvaliacoesSemResposta?empresa={Parametros.Configuracao.CodigoEmpresaAlimentare}");
        if (!string.IsNullOrWhiteSpace(retorno.Mensagem))
        {
            Auxiliar.ExibirMensagem(retorno.Mensagem, Title, MessageBoxTipo.OK, MessageBoxImagem.Atencao);
            return;
        }

        dgAvaliacoes.ItemsSource = retorno.Retorno;
    }

    private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
            Close();
    }

    private void btnFechar_Click(object sender, RoutedEventArgs e) => Close();
}
