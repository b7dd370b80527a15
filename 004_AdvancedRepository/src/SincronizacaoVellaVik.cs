/*
 * Pushes the local store's company settings and catalogue records to a remote web API as a fixed
 * sequence of POST calls, updating a shared loading display before and after each step. The public
 * entry point refuses to run while a shared flag says a sync is in progress, stores the image
 * option in shared parameters, opens the loading display and awaits the private sequence. The
 * sequence first registers the company and saves the code the server returns; the opening-hours
 * payload later reads that code. Every later step posts its list only when it is non-empty, and
 * the first non-blank error message ends the whole run.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.VellaVik;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Financeiro;
using System;
using System.Text.Json;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Advanced.Repository
{
    /// <summary>
    /// Holds only the HTTP helper, so all sync state lives in the static Parametros and
    /// Configuracao objects rather than in instances.
    /// </summary>
    public class SincronizacaoVellaVik
    {
        /// <summary>
        /// Every POST in the sequence goes through this helper; it is set once in the constructor
        /// and never replaced.
        /// </summary>
        private readonly HttpClientService _client;

        public SincronizacaoVellaVik(HttpClientService httpClientService)
        {
            _client = httpClientService;
        }

        /// <summary>
        /// The flag decides whether product images are sent after all other steps. Any exception,
        /// including one thrown inside the awaited sequence, is caught here and handed to
        /// Auxiliar.RecuperarErro.
        /// </summary>
        public async Task SincronizarRegistrosVellaVik(bool isEnviarImagens)
        {
            try
            {
                // The private sequence sets this flag and clears it in its finally block. A second
                // call while the first is still awaiting returns here without doing anything.
                if (Parametros.IsSincronizandoDadosVellaVik == true)
                    return;

                // The option is stored in shared parameters instead of being passed along, and it
                // is read only at the image step near the end of the sequence.
                Parametros.IsSincronizarImagensVellaVik = isEnviarImagens;

                Auxiliar.IniciarLoading("Sincronizando Empresa...", true, true);
                await this.SincronizarRegistrosAsync();
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
        }

        /// <summary>
        /// Runs the steps in order: company, observations, card operators, complement types,
        /// categories, payment methods, products, product complements, product observations,
        /// promotions, opening hours, then images if requested. Each step returns early on the
        /// first failure, so later steps are not sent.
        /// </summary>
        private async Task SincronizarRegistrosAsync()
        {
            // The flag is set before the try, so the finally block resets it after a normal
            // finish, after any early return and after an exception.
            Parametros.IsSincronizandoDadosVellaVik = true;

            try
            {
            // Categories are loaded once and used twice: for the mandatory-category flag on the
            // company and as the payload of the categories step.
            var categorias = CategoriasDAO.ListarAlimentare();

            var empresa = new EmpresaVellaVik()
            {
                CPFCNPJ = Parametros.Configuracao.CpfCnpjCliente,
                ExtensaoLogomarca = Parametros.Configuracao.Logomarca,
                TaxaEntregaDelivery = Parametros.Configuracao.TaxaEntregaDelivery,
                Novidades = Parametros.Configuracao.NovidadesClienteDelivery,
                isUtilizarPDV = Convert.ToInt32(Parametros.Configuracao.isUtilizarPDV),
                ValorMinimoCompraDelivery = Parametros.Configuracao.ValorMinimoCompraClienteDelivery,
                isUtilizarOpcaoRetiradaEstabelecimento = Convert.ToInt32(Parametros.Configuracao.isUtilizarOpcaoRetiradaEstabelecimento),
                isUtilizarCodigoPesquisa = Convert.ToInt32(Parametros.Configuracao.isUtilizarCodigoPesquisa),
                isVerificarCategoriaObrigatoriaCliente = Convert.ToInt32(categorias.Any(c => c.isObrigatoriaCliente == 1)),
                PrevisaoEntregaInicial = Parametros.Configuracao.PrevisaoEntregaInicial,
                PrevisaoEntregaFinal = Parametros.Configuracao.PrevisaoEntregaFinal,
                isUtilizarNFCe = Convert.ToInt32(Parametros.Configuracao.isUtilizarNFCe),
                ExtensaoCapa = Parametros.Configuracao.Capa
            };

            // Every step builds its URL from the same pattern, base +
            // "/api/VellaVik/v1/{entity}/{action}". For example, this step gives base +
            // "/api/VellaVik/v1/Empresa/Cadastrar".
            var url = string.Format(Parametros.URL_API_VELLAVIK + "/api/VellaVik/{0}/{1}/{2}", "v1", "Empresa", "Cadastrar");

            // The result carries Mensagem and Retorno. Throughout the sequence, a non-blank
            // Mensagem counts as failure, and only this call reads Retorno.
            var resultado = await _client.PostAsync<int>(url, empresa);

            // On failure the step is marked as an error on the loading display and the run ends.
            // No message box is shown.
            if (!string.IsNullOrWhiteSpace(resultado.Mensagem))
            {
                Auxiliar.AtualizarLoading("Sincronizando Empresa...", TipoLoading.Erro);
                return;
            }

            Auxiliar.AtualizarLoading("Sincronizando Empresa...", TipoLoading.Sucesso);

            // The returned code is saved to configuration and written with Gravar(false) before
            // the zero check below, so a zero from the server is also stored.
            Parametros.Configuracao.CodigoEmpresaAlimentare = resultado.Retorno;
            ConfiguracoesDAO.Gravar(false);

            // A returned code of 0 is treated as refused authorisation: the user gets an error box
            // and none of the catalogue steps run.
            if (Parametros.Configuracao.CodigoEmpresaAlimentare == 0)
            {
                Auxiliar.ExibirMensagem("Você não possui autorização para realizar essa operação", "Sincronização de Dados VellaVik", MessageBoxTipo.OK, MessageBoxImagem.Erro);
                return;
            }

            Auxiliar.AtualizarLoading("Sincronizando Observações...", TipoLoading.Normal);

            var observacoes = ObservacoesDAO.ListarZensano();

            // An empty list skips the POST but still falls through to the success update, so
            // "nothing to send" shows as success. Every later step follows the same pattern.
            if (observacoes.Count > 0)
            {
                url = string.Format(Parametros.URL_API_VELLAVIK + "/api/VellaVik/{0}/{1}/{2}", "v1", "Observacao", "Cadastrar");
                var resultadoString = await _client.PostAsync<string>(url, observacoes);

                if (!string.IsNullOrWhiteSpace(resultadoString.Mensagem))
                {
                    Auxiliar.AtualizarLoading("Sincronizando Observações...", TipoLoading.Erro);
                    return;
                }
            }

            Auxiliar.AtualizarLoading("Sincronizando Observações...", TipoLoading.Sucesso);


            Auxiliar.AtualizarLoading("Sincronizando Operadoras...", TipoLoading.Normal);

            var operadoras = OperadorasDAO.ListarAlimentare();

            if (operadoras.Count > 0)
            {
                url = string.Format(Parametros.URL_API_VELLAVIK + "/api/VellaVik/{0}/{1}/{2}", "v1", "Operadora", "Cadastrar");
                var resultadoString = await _client.PostAsync<string>(url, operadoras);

                if (!string.IsNullOrWhiteSpace(resultadoString.Mensagem))
                {
                    Auxiliar.AtualizarLoading("Sincronizando Operadoras...", TipoLoading.Erro);
                    return;
                }
            }

            Auxiliar.AtualizarLoading("Sincronizando Operadoras...", TipoLoading.Sucesso);



            Auxiliar.AtualizarLoading("Sincronizando Complementos...", TipoLoading.Normal);


            var complementos = ComplementosDAO.ListarAlimentare();

            if (complementos.Count > 0)
            {
                url = string.Format(Parametros.URL_API_VELLAVIK + "/api/VellaVik/{0}/{1}/{2}", "v1", "TipoComplemento", "Cadastrar");
                var resultadoString = await _client.PostAsync<string>(url, complementos);

                if (!string.IsNullOrWhiteSpace(resultadoString.Mensagem))
                {
                    Auxiliar.AtualizarLoading("Sincronizando Complementos...", TipoLoading.Erro);
                    return;
                }
            }

            Auxiliar.AtualizarLoading("Sincronizando Complementos...", TipoLoading.Sucesso);


            Auxiliar.AtualizarLoading("Sincronizando Categorias...", TipoLoading.Normal);

            // This reuses the list loaded at the start, so it posts the same categories used to
            // compute the company flag.
            if (categorias.Count > 0)
            {
                url = string.Format(Parametros.URL_API_VELLAVIK + "/api/VellaVik/{0}/{1}/{2}", "v1", "Categoria", "Cadastrar");
                var resultadoString = await _client.PostAsync<string>(url, categorias, false, 10);

                if (!string.IsNullOrWhiteSpace(resultadoString.Mensagem))
                {
                    Auxiliar.AtualizarLoading("Sincronizando Categorias...", TipoLoading.Erro);
                    return;
                }
            }

            Auxiliar.AtualizarLoading("Sincronizando Categorias...", TipoLoading.Sucesso);



            Auxiliar.AtualizarLoading("Sincronizando Formas de Pagamento...", TipoLoading.Normal);

            var formasPagamento = FormasPagamentoDAO.ListarAlimentare();

            if (formasPagamento.Count > 0)
            {
                url = string.Format(Parametros.URL_API_VELLAVIK + "/api/VellaVik/{0}/{1}/{2}", "v1", "FormaPagamento", "Cadastrar");
                var resultadoString = await _client.PostAsync<string>(url, formasPagamento);

                if (!string.IsNullOrWhiteSpace(resultadoString.Mensagem))
                {
                    Auxiliar.AtualizarLoading("Sincronizando Formas de Pagamento...", TipoLoading.Erro);
                    return;
                }
            }

            Auxiliar.AtualizarLoading("Sincronizando Formas de Pagamento...", TipoLoading.Sucesso);


            Auxiliar.AtualizarLoading("Sincronizando Mercadorias...", TipoLoading.Normal);

            // Products, their complements and their observations are read through separate
            // MercadoriasDAO methods and posted to separate endpoints.
            var mercadorias = MercadoriasDAO.ListarVellaVik();

            if (mercadorias.Count > 0)
            {
                url = string.Format(Parametros.URL_API_VELLAVIK + "/api/VellaVik/{0}/{1}/{2}", "v1", "Mercadoria", "Cadastrar");
                var resultadoString = await _client.PostAsync<string>(url, mercadorias, false, 30);

                if (!string.IsNullOrWhiteSpace(resultadoString.Mensagem))
                {
                    Auxiliar.AtualizarLoading("Sincronizando Mercadorias...", TipoLoading.Erro);
                    return;
                }
            }

            Auxiliar.AtualizarLoading("Sincronizando Mercadorias...", TipoLoading.Sucesso);


            Auxiliar.AtualizarLoading("Sincronizando Mercadorias Comps...", TipoLoading.Normal);

            var mercadoriasComplementos = MercadoriasDAO.ListarComplementosVellaVik();

            if (mercadoriasComplementos.Count > 0)
            {
                url = string.Format(Parametros.URL_API_VELLAVIK + "/api/VellaVik/{0}/{1}/{2}", "v1", "MercadoriaTipoComplemento", "Cadastrar");
                var resultadoString = await _client.PostAsync<string>(url, mercadoriasComplementos, false, 30);

                if (!string.IsNullOrWhiteSpace(resultadoString.Mensagem))
                {
                    Auxiliar.AtualizarLoading("Sincronizando Mercadorias Comps...", TipoLoading.Erro);
                    return;
                }
            }

            Auxiliar.AtualizarLoading("Sincronizando Mercadorias Comps...", TipoLoading.Sucesso);


            Auxiliar.AtualizarLoading("Sincronizando Mercadorias Obs...", TipoLoading.Normal);

            var mercadoriasObservacoes = MercadoriasDAO.ListarObservacoesVellaVik();

            if (mercadoriasObservacoes.Count > 0)
            {
                url = string.Format(Parametros.URL_API_VELLAVIK + "/api/VellaVik/{0}/{1}/{2}", "v1", "MercadoriaObservacao", "Cadastrar");
                var resultadoString = await _client.PostAsync<string>(url, mercadoriasObservacoes, false, 15);

                if (!string.IsNullOrWhiteSpace(resultadoString.Mensagem))
                {
                    Auxiliar.AtualizarLoading("Sincronizando Mercadorias Obs...", TipoLoading.Erro);
                    return;
                }
            }

            Auxiliar.AtualizarLoading("Sincronizando Mercadorias Obs...", TipoLoading.Sucesso);


            Auxiliar.AtualizarLoading("Sincronizando Promoções...", TipoLoading.Normal);

            var promocoes = PromocoesDAO.ListarAlimentare();

            if (promocoes.Count > 0)
            {
                url = string.Format(Parametros.URL_API_VELLAVIK + "/api/VellaVik/{0}/{1}/{2}", "v1", "Promocao", "Cadastrar");
                var resultadoString = await _client.PostAsync<string>(url, promocoes, false, 20);

                if (!string.IsNullOrWhiteSpace(resultadoString.Mensagem))
                {
                    Auxiliar.AtualizarLoading("Sincronizando Promoções...", TipoLoading.Erro);
                    return;
                }
            }

            Auxiliar.AtualizarLoading("Sincronizando Promoções...", TipoLoading.Sucesso);



            Auxiliar.AtualizarLoading("Sincronizando Horários de Funcionamento...", TipoLoading.Normal);

            // Opening hours come from configuration rather than a DAO. Each entry is mapped to the
            // API entity, with RegistroEmpresa taken from the company code returned in the first
            // step and DiaSemana taken from the nested CodigoDiaSemana.
            if (Parametros.Configuracao.HorariosFuncionamentoVellaVik.Count > 0)
            {
                url = string.Format(Parametros.URL_API_VELLAVIK + "/api/VellaVik/{0}/{1}/{2}", "v1", "EmpresaHorarioFuncionamento", "Cadastrar");
                var resultadoString = await _client.PostAsync<string>(url, Parametros.Configuracao.HorariosFuncionamentoVellaVik.Select(x => new EmpresaHorarioFuncionamentoVellaVik()
                {
                    RegistroEmpresa = Parametros.Configuracao.CodigoEmpresaAlimentare,
                    DiaSemana = x.DiaSemana.CodigoDiaSemana,
                    RegistroItem = x.RegistroItem,
                    HoraInicio = x.HoraInicio,
                    HoraTermino = x.HoraTermino
                }).ToList());

                if (!string.IsNullOrWhiteSpace(resultadoString.Mensagem))
                {
                    Auxiliar.AtualizarLoading("Sincronizando Horários de Funcionamento...", TipoLoading.Erro);
                    return;
                }
            }

            Auxiliar.AtualizarLoading("Sincronizando Horários de Funcionamento...", TipoLoading.Sucesso);


            // Images are sent only when the entry point received true, and only after every other
            // step has succeeded.
            if (Parametros.IsSincronizarImagensVellaVik == true)
            {
                var imagens = MercadoriasDAO.ListarImagensVellaVik();

                if (imagens.Count > 0)
                {
                    // Images are sent in batches of 50. For 120 images, qtd = Ceiling(2.4) = 3,
                    // giving batches of 50, 50 and 20. qtd is a double, so it appears in the
                    // progress text as "1/3".
                    var qtd = Math.Ceiling((double)imagens.Count / 50);

                    for (int i = 1; i <= qtd; i++)
                    {
                        Auxiliar.AtualizarLoading($"Sincronizando Imagens {i}/{qtd}...", TipoLoading.Normal);

                        // Take(50) always reads from the front of the list. Moving on to the next
                        // batch depends on removing the images that were sent after a successful
                        // POST.
                        var imagensLista = imagens.Take(50).ToList();

                        // This is a guard for an empty batch, which the ceiling count should not
                        // produce when the list has items.
                        if (imagensLista.Count > 0)
                        {
                            url = string.Format(Parametros.URL_API_VELLAVIK + "/api/VellaVik/{0}/{1}/{2}", "v1", "Mercadoria", "CadastrarImagens");
                            var resultadoString = await _client.PostAsync<string>(url, imagensLista, false, 80);

                            if (!string.IsNullOrWhiteSpace(resultadoString.Mensagem))
                            {
                                // A failed batch ends the run. Batches that were already posted
                                // stay sent, and their images have already been removed from the
                                // local list.
                                Auxiliar.AtualizarLoading($"Sincronizando Imagens {i}/{qtd}...", TipoLoading.Erro);
                                return;
                            }
                            else
                            {
                                Auxiliar.AtualizarLoading($"Sincronizando Imagens {i}/{qtd}...", TipoLoading.Sucesso);

                                // Removing the sent items shifts the next 50 to the front for the
                                // next Take. Remove deletes the first element equal to each item.
                                foreach (var imagem in imagensLista)
                                    imagens.Remove(imagem);
                            }
                        }
                    }
                }
            }

            // This point is reached only if no step returned early. It is also reached when the
            // image option is off.
            Auxiliar.ExibirMensagem("Sincronização dos registros efetuada com sucesso.", "Sincronização VellaVik", MessageBoxTipo.OK, MessageBoxImagem.Sucesso);

            // Only the success path closes the loading display here. Early returns leave it
            // showing the error state of their step.
            Auxiliar.FinalizarLoading();
            }
            finally
            {
                // Clearing the flag here lets the entry point start a new sync whatever way this
                // run ended.
                Parametros.IsSincronizandoDadosVellaVik = false;
            }
        }
    }
}
