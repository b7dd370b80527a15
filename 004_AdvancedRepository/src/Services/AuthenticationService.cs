/*
 * Checks the client's license. It first fetches the portal configuration by CPF/CNPJ and, when the
 * response carries no message, copies permissions and version limits into the global Parametros.
 * Only when no licensed days are stored does it post a license request to the manager API. That
 * request carries the client, the user, the table list and all registered users. The result is the
 * number of licensed days, or -1 when the manager replies with a message.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Advanced.Domain.Entities;
using Advanced.Functions;

namespace Advanced.Repository.Services
{
	public class AuthenticationService
	{
		private readonly HttpClientService _client;

		public AuthenticationService(HttpClientService httpClientService)
		{
			_client = httpClientService;
		}

		public async Task<int> VerificarLicenca(bool isExibirMensagem = true)
		{
			// A positive stored value skips the manager request entirely, and that value is
			// returned as is.
			int qtdDiasLicenca = Parametros.QuantidadeDiasLicenca;

			var retConfigVendas = await _client.GetAsync<Domain.Entities.VellaVik.ConfiguracaoVellaVik>($"{Parametros.URL_PORTAL_PEDIDOS}/api/Portal/v1/Configuracao/?cnpj={Parametros.Configuracao.CpfCnpjCliente}");
			// An empty Mensagem is treated as success; otherwise the portal settings are left
			// unchanged and the check goes on.
			if (string.IsNullOrWhiteSpace(retConfigVendas.Mensagem))
			{
				Parametros.Configuracao.Permissoes = retConfigVendas.Retorno.Permissoes;
				Parametros.VersaoAtualizada = retConfigVendas.Retorno.VersaoAtualizadaAlveTra;
				Parametros.VersaoMinima = retConfigVendas.Retorno.VersaoMinimaAlveTra;
			}

			
			if (qtdDiasLicenca <= 0)
			{
				var requisicao = new SolicitacaoLicenca()
				{
					CNPJ = Parametros.Configuracao.CpfCnpjCliente,
					DataSolicitacao = DateTime.Now,
					NomeLicenciadoCliente = Parametros.Configuracao.NomeLicenciado,
					NomeUsuario = Parametros.Usuario.NomeUsuario,
					ListaTabelas = ConfiguracoesDAO.ListarTabelas(),
					ListaUsuarios = Repository.Cadastros.UsuariosDAO.Listar().Select(x => new ClienteLicencaUsuarioMin { Usuario = x.CodigoUsuario.ToString(), NomeCompleto = x.NomeUsuario }).ToList()
				};
				var retLicenca = await _client.PostAsync<LicencaObjRetorno>(Parametros.URL_API_GERENCIADOR + "/geral/ChecarLicenca", requisicao);
				// A non-empty message means the request was refused. The method returns -1 so the
				// caller can tell this apart from zero days granted.
				if (!string.IsNullOrWhiteSpace(retLicenca.Mensagem))
				{
					if (isExibirMensagem)
					{
						Auxiliar.ExibirMensagem(retLicenca.Mensagem, "Verificação da Licença", MessageBoxTipo.Cancel_Ok, MessageBoxImagem.Atencao);
					}
					return -1;
				}

				qtdDiasLicenca = retLicenca.Retorno.quantidadeDiasLiberados;
				// The expiry is today plus the granted days; for example, 30 days from a request
				// on the 1st gives the 31st.
				var dataExp = DateTime.Now.AddDays(qtdDiasLicenca);
				if (qtdDiasLicenca <= 0)
				{
					if (isExibirMensagem)
					{
						Auxiliar.ExibirMensagem("Licença indisponível.", "Verificação da Licença", MessageBoxTipo.Cancel_Ok, MessageBoxImagem.Atencao);
					}
				}
				else
				{
					// Saved only when days are positive, so a later call skips the request while
					// the stored count stays positive.
					Parametros.Configuracao.DataExpiracaoLicenca = dataExp.ToShortDateString();
					Parametros.QuantidadeDiasLicenca = qtdDiasLicenca;
				}
			}

			return qtdDiasLicenca;
		}
	}
}
