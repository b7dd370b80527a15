/*
 * Sends an order's NFC-e to SEFAZ and returns a tuple of status code, message and protocol number.
 * A first loop builds the fiscal model from the order and submits it, up to interacoes attempts.
 * When the reply is a receipt whose status equals ErroDesconhecido, a second loop polls that
 * receipt with growing waits. The last step calls ExportarXMLImprimirDanfceAsync for synchronous
 * replies in the cases below. It does the same for a few receipt error codes when a local download
 * folder is configured.
 */
using Advanced.Domain.Entities;
using Advanced.Functions;
using Advanced.Repository.Fiscal;
using System.Threading.Tasks;
using System.Linq;
using System;
using System.Data.Common;

namespace Advanced.Repository.Vendas
{
	public partial class PedidosDAO
	{

		/// <summary>
		/// Método para executar a transmissão de uma NFCe de Forma Assincrona a Secretária da Fazenda
		/// </summary>
		/// <param name="codigoPedido">Código do pedido</param>
		public static async Task<Tuple<int, string, int>> EnviarNFCeSEFAZAsync(int codigoPedido, int interacoes = 4, bool atualizar = false, bool enviarLink = false, bool isImpressaoDanfce = true)
		{
			int result = (int)ModeloDocumentoFiscal.HandlingErrors.ErroDesconhecido;
			string msgProtocolo = "Envio ao SEFAZ indisponível.";
			int numeroProtocolo = 0;
			string mensagem = string.Empty;
			string tipoEmissao = "Nota não enviada.";
			bool fimInteracoes = false;
			int interacao = 0;
			string manifestoLacre = string.Empty;


			ModeloDocumentoFiscalDAO modeloDocFiscalDao = new ModeloDocumentoFiscalDAO();
			WebServiceRetornoEnvio retorno = null;
			ModeloDocumentoFiscal model = new ModeloDocumentoFiscal();

			Pedido pedido = PedidosDAO.Recuperar(codigoPedido);

			// DANFCE printing is turned off when the selected printer's upper-cased name contains
			// FISCAL and the order is not flagged for fiscal printing. For example, Fiscal-01
			// matches.
			if (((Configuracao)Parametros.Configuracao).ImpressoraSelecionada.ToUpper().Contains("FISCAL")
				&& !pedido.ImprimirViaFisca)
			{
				isImpressaoDanfce = false;
			}

			// Orders with Recibo above zero are not sent. Since retorno stays null, they reach the
			// final return with status 200, an empty message and protocol 0.
			if (pedido.Recibo <= 0)
			{
				result = -1;

				// The send loop ends on success, a schema error, one of the listed codes, or when
				// the attempt count reaches interacoes. The count is only compared for equality,
				// so interacoes must be at least 1.
				while (!(fimInteracoes))
				{
					try
					{
						// The model is rebuilt from the order on every attempt. With atualizar,
						// the fiscal document found for the customer, state and NFC-e series is
						// attached to it when it exists.
						ModeloDocumentoFiscal modeloDocumentoFiscal = Pedido.ToModeloDocumentoFiscal(pedido, true);
						if (atualizar)
						{
							int codigoDocumentoFiscal = FiscalDAO.Recuperar(pedido.CodigoCliente, "", pedido.ModeloDocumentoFiscal.CodigoEstado.ToString(), 0, pedido.SerieNFCe).Codigo; // Definir como 14.94 do Administrativo
							if (codigoDocumentoFiscal > 0)
							{
								DocumentoFiscal docFiscal = FiscalDAO.Recuperar(codigoDocumentoFiscal);
								if (docFiscal != null)
								{
									modeloDocumentoFiscal.Fiscal = docFiscal;
								}
							}
						}

						NfceVenda nfceVenda = new(codigoPedido, modeloDocumentoFiscal, pedido.DataHoraPedido, pedido.EntidadesFiscaisPedido);
						retorno = await nfceVenda.EnviarWSAsync();
					}
					catch (Exception e)
					{
						// A failed attempt only shows its message. retorno is not reset, so the
						// finally block may evaluate the previous attempt's reply again.
						Auxiliar.ExibirMensagem(e.Message);
					}
					finally
					{
						interacao++;
						// A receipt with a status code sets result and the message. An empty cStat
						// leaves result unchanged, which is -1 on the first pass.
						if (retorno is not null && retorno.retConsReciNFe is not null)
						{
							if (!string.IsNullOrWhiteSpace(retorno.retConsReciNFe.cStat))
							{
								result = int.Parse(retorno.retConsReciNFe.cStat);
								mensagem = ModeloDocumentoFiscal.HandlingErrors.IdentifyError((ModeloDocumentoFiscal.HandlingErrors)result, tipoEmissao);
							}
							if (result == (int)ModeloDocumentoFiscal.HandlingErrors.Success)
							{
								fimInteracoes = true;
								mensagem = ModeloDocumentoFiscal.HandlingErrors.IdentifyError((ModeloDocumentoFiscal.HandlingErrors)result, tipoEmissao);
							}
							else if (result == (int)ModeloDocumentoFiscal.HandlingErrors.ErroNoSchemaXML)
							{
								fimInteracoes = true;
							}
							else if (result == 77 || result == 78 || result == 91 || result == 105 || result == 108 || result == 109 || result == 256 || result == 275 || result == 209 || result == 135 || result == 218 || result == 301 || result == 999 || result == 703) // Erros que precisam de variavel valor
							{
								fimInteracoes = true;
							}
							else if (interacao == interacoes)
							{
								fimInteracoes = true;
								mensagem = "ENVIO ASSÍNCRONO INDISPONÍVEL, O SISTEMA RETORNOU PARA MODO DE ENVIO SÍNCRONO";
							}
						}
						else
						{
							// The communication-error text is assigned after the attempt-count
							// check, so it is the message kept even on the last attempt.
							if (interacao == interacoes)
							{
								fimInteracoes = true;
								mensagem = "ENVIO ASSÍNCRONO INDISPONÍVEL, O SISTEMA RETORNOU PARA MODO DE ENVIO SÍNCRONO";
							}
							mensagem = "ERRO AO TENTAR COMUNICAR COM O SEFAZ!";
						}
					}


				}
			}
			else
			{
				result = 200;
				msgProtocolo = "CUPOM SIMPLIFICADO";
			}

			// Polling runs only for a receipt whose status equals ErroDesconhecido; any other
			// status goes straight to the final step.
			if (retorno is not null && retorno.retConsReciNFe is not null && result == (int)ModeloDocumentoFiscal.HandlingErrors.ErroDesconhecido)
			{
				interacao = 0;
				fimInteracoes = false;
				int intervalo = 10;
				while (!(fimInteracoes))
				{

					if (retorno is not null && retorno.retConsReciNFe is not null)
					{
						// The configured version may be 4 or a dotted form such as 4.00, which is
						// read as 400 after removing the dots. If neither parse succeeds,
						// versaoProc is 0 and polling stops.
						int versaoProc = 4;
						if (!int.TryParse(Parametros.Configuracao.versaoProcNFCe, out versaoProc))
						{
							int.TryParse(Parametros.Configuracao.versaoProcNFCe.Replace(".", ""), out versaoProc);
						}
						if (versaoProc >= 4)
						{
							if (result == (int)ModeloDocumentoFiscal.HandlingErrors.ErroDesconhecido)
							{
								// After each unfinished poll the wait grows by 10 seconds until it
								// reaches 40. With interacoes 4, the waits are 10, 20, 30 and 40
								// seconds, and the loop then ends with the processing message.
								await Task.Delay(intervalo * 1000);
								try
								{
									ModeloDocumentoFiscal modeloDocumentoFiscal = Pedido.ToModeloDocumentoFiscal(pedido, true);
									if (atualizar)
									{
										int codigoDocumentoFiscal = FiscalDAO.Recuperar(pedido.CodigoCliente, "", pedido.ModeloDocumentoFiscal.CodigoEstado.ToString(), 0, pedido.SerieNFCe).Codigo; // Definir como 14.94 do Administrativo
										if (codigoDocumentoFiscal > 0)
										{
											DocumentoFiscal docFiscal = FiscalDAO.Recuperar(codigoDocumentoFiscal);
											if (docFiscal != null)
											{
												modeloDocumentoFiscal.Fiscal = docFiscal;
											}
										}
									}

									// The receipt number from the first reply is queried, and its
									// cStat and xMotivo overwrite retorno.retConsReciNFe. Later
									// checks and the final step therefore read the newest status.
									// An exception here is swallowed and still counts as a poll.
									WebServiceRetornoEnvio retornoRecibi = await WebServiceNFCe.ReciboAsync(modeloDocumentoFiscal, modeloDocFiscalDao, retorno.retConsReciNFe.nRec);
									if (retornoRecibi != null && retornoRecibi.retConsSitNFe != null)
									{
										retorno.retConsReciNFe.cStat = retornoRecibi.retConsSitNFe.cStat;
										retorno.retConsReciNFe.xMotivo = retornoRecibi.retConsSitNFe.xMotivo;
									}
								}
								catch (Exception)
								{
								}
								finally
								{
									interacao++;
									if (retorno.retConsReciNFe is not null)
									{
										if (!string.IsNullOrWhiteSpace(retorno.retConsReciNFe.cStat))
										{
											result = int.Parse(retorno.retConsReciNFe.cStat);
											mensagem = ModeloDocumentoFiscal.HandlingErrors.IdentifyError((ModeloDocumentoFiscal.HandlingErrors)result, tipoEmissao);
										}
										if (result == (int)ModeloDocumentoFiscal.HandlingErrors.Success)
										{
											fimInteracoes = true;
											mensagem = ModeloDocumentoFiscal.HandlingErrors.IdentifyError((ModeloDocumentoFiscal.HandlingErrors)result, tipoEmissao);
										}
										else if (result == (int)ModeloDocumentoFiscal.HandlingErrors.ErroNoSchemaXML)
										{
											fimInteracoes = true;
										}
										else if (result == 77 || result == 78 || result == 91 || result == 105 || result == 108 || result == 109 || result == 256 || result == 275 || result == 209 || result == 135 || result == 218 || result == 301 || result == 999 || result == 703) // Erros que precisam de variavel valor
										{
											fimInteracoes = true;
										}
										else if (result == (int)ModeloDocumentoFiscal.HandlingErrors.ErroDesconhecido && interacao < interacoes)
										{
											if (intervalo <= 30)
											{
												intervalo += 10;
											}
										}
										else if (interacao == interacoes)
										{
											fimInteracoes = true;
											mensagem = "AGUARDANDO O PROCESSAMENTO NA SEFAZ!";
										}
									}
									else
									{
										if (interacao == interacoes)
										{
											fimInteracoes = true;
											mensagem = "AGUARDANDO O PROCESSAMENTO NA SEFAZ!";
										}
									}
								}
							}
							else
							{
								fimInteracoes = true;
							}
						}
						else
						{
							fimInteracoes = true;
						}
					}

				}
			}

			// A synchronous reply (retEnviNFe) is handled first. On success, export and printing
			// happen only with atualizar set and the order not yet rendered; otherwise the tuple
			// returns with protocol 0.
			if (retorno is not null)
			{
				if (retorno.retEnviNFe != null)
				{
					if (result == (int)ModeloDocumentoFiscal.HandlingErrors.Success) // NFCe Autorizada ao enviar a transmissão síncrona da emissão
					{
						if (atualizar && !pedido.Renderizado)
						{
							return await ExportarXMLImprimirDanfceAsync(pedido, modeloDocumentoFiscal: retorno.modeloDocumentoFiscal, retorno, outrasInformacoes: retorno.retEnviNFe.protNFe.infProt.DescricaoSituacao, enviarLocalServidor: !string.IsNullOrWhiteSpace(((Configuracao)Parametros.Configuracao).PastaLocalDownload), isImpressaoDanfce: isImpressaoDanfce, manifestoLacre: manifestoLacre);
						}
						else
						{
							return new(result, mensagem, numeroProtocolo);
						}
					}
					else
					{
						// On other statuses, the protocol text and number come from infProt when
						// present. A retEnviNFe status equal to ErroDesconhecido returns without
						// export. Every other case, including a reply without infProt, exports and
						// prints.
						if (retorno.retEnviNFe.protNFe != null && retorno.retEnviNFe.protNFe.infProt != null)
						{
							msgProtocolo = retorno.retEnviNFe.protNFe.infProt.xMotivo;
							int.TryParse(retorno.retEnviNFe.protNFe.infProt.nProt, out numeroProtocolo);
							int status = Convert.ToInt32(retorno.retEnviNFe.cStat);
							if (status == (int)ModeloDocumentoFiscal.HandlingErrors.ErroDesconhecido)
							{
								return new(result, mensagem, numeroProtocolo);
							}
							else
							{
								return await ExportarXMLImprimirDanfceAsync(pedido, modeloDocumentoFiscal: retorno.modeloDocumentoFiscal, retorno, numeroProtocolo, msgProtocolo, enviarLocalServidor: !string.IsNullOrWhiteSpace(((Configuracao)Parametros.Configuracao).PastaLocalDownload), isImpressaoDanfce: isImpressaoDanfce, manifestoLacre: manifestoLacre);
							}
						}
						else
						{
							return await ExportarXMLImprimirDanfceAsync(pedido, modeloDocumentoFiscal: retorno.modeloDocumentoFiscal, retorno, numeroProtocolo, msgProtocolo, enviarLocalServidor: !string.IsNullOrWhiteSpace(((Configuracao)Parametros.Configuracao).PastaLocalDownload), isImpressaoDanfce: isImpressaoDanfce, manifestoLacre: manifestoLacre);
						}
					}
				}
				else
				{
					/* Tratativa para exportar na pasta local, mesmo com falha no envio para sefaz */
					if (retorno.retConsReciNFe != null && !string.IsNullOrWhiteSpace(((Configuracao)Parametros.Configuracao).PastaLocalDownload))
					{
						// Receipt replies are exported to the local folder only for these codes, a
						// subset of those that end the send loop early.
						if (result == 999 || result == 77 || result == 78 || result == 135 || result == 256 || result == 275 || result == 301)
						{
							return await ExportarXMLImprimirDanfceAsync(pedido, modeloDocumentoFiscal: retorno.modeloDocumentoFiscal, retorno, numeroProtocolo, msgProtocolo, enviarLocalServidor: !string.IsNullOrWhiteSpace(((Configuracao)Parametros.Configuracao).PastaLocalDownload), isImpressaoDanfce: isImpressaoDanfce, manifestoLacre: manifestoLacre);
						}
					}
				}
			}

			return new(result, mensagem, numeroProtocolo);
		}
	}
}
