/*
 * Draws a non-fiscal check receipt for one order onto a System.Drawing Graphics surface laid out
 * for a POS page. The constructor resolves the order and its items from the print parameters: it
 * reads them from the comanda or delivery tables through PedidosDAO, or builds an in-memory Pedido
 * from the parameters' Saida, and it loads the stored couvert amount. ImprimirConferencia then
 * calls the section printers from top to bottom. Each section advances the vertical offsets kept
 * by the base class, so the call order fixes the layout. The item sections replace _itens and
 * _itensMercadoria with grouped rows, and ImprimirTotal later sums whatever _itens holds.
 * ImprimirAbatimentos has to run before the totals so that totalAbatimentos is already set when
 * they are computed.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities.Enums.Vendas;
using Advanced.Domain.Entities.Utils;
using Advanced.Domain.Entities.Vendas;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Vendas;
using System.Drawing;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Text;

namespace Advanced.Repository.PrinterService.Conferencia
{
	using Pedido = global::Advanced.Domain.Entities.Vendas.Pedido;
	/// <summary>
	/// Holds one order's receipt state and draws it section by section. Pedido can stay null (for
	/// PDV and for any Tipo that DefinirPedido does not handle), so the sections that read it test
	/// for null or use the null-conditional operator.
	/// </summary>
	internal class ConferenciaPos : ImpressaoBase
	{

		/// <summary>
		/// Print parameters. Tipo selects branches throughout the class and may be rewritten to
		/// "MESA" by DefinirPedido. ImprimirInfo dereferences Saida without a check, so Saida must
		/// not be null for any Tipo.
		/// </summary>
		private readonly ParametrosImpressaoConferencia _param;
		/// <summary>
		/// Order being printed. DefinirPedido sets it, and it stays null for PDV and for unhandled
		/// types.
		/// </summary>
		private Pedido Pedido { get; set; }
		/// <summary>
		/// Rows that are printed and summed. It starts as the loaded list; ImprimirItens then
		/// replaces it with grouped rows, and ImprimirTotal sums whatever it holds at that point.
		/// </summary>
		private IEnumerable<Pedido.Item> _itens = Array.Empty<Pedido.Item>();
		/// <summary>
		/// Finer grouping that keeps Mercadoria, RegistroCategoria and Observacao, which the coarse
		/// rows in _itens lack. The listing methods look up each _itens row here to get its size,
		/// category and additional information.
		/// </summary>
		private IEnumerable<Pedido.Item> _itensMercadoria = Array.Empty<Pedido.Item>();

		/// <summary>
		/// Sum of open abatements. Only ImprimirAbatimentos sets it, and only when it prints some;
		/// it stays 0 otherwise, which ExibirTotal and ExbirAbatimentoEDesconto treat as "no
		/// abatement".
		/// </summary>
		private decimal totalAbatimentos = 0;
		/// <summary>
		/// Couvert amount. It is loaded in the constructor, may be replaced by
		/// CalcularCouvertArtistico, and is added to the totals only for non-delivery types.
		/// </summary>
		private decimal totalCouvertArtistico = 0;
		/// <summary>
		/// Running total shared by the total sections. ImprimirTotal sets it to items plus
		/// surcharges, ExbirAbatimentoEDesconto subtracts the discount, ExibirTroco reads that
		/// value, and ExibirTotal recomputes it from scratch before printing.
		/// </summary>
		private decimal total = 0;

		/// <summary>
		/// Imagem de fontes padroes pra fins de projeto
		/// </summary>
		Image setaDireitaImg = BytesToImage(Convert.FromBase64String(
			"iVBORw0KGgoAAAANSUhEUgAAAEAAAABACAYAAACqaXHeAAAACXBIWXMAAAsTAAALEwEAmpwYAAABdUlEQVR4nO3avUoDQRRF8b8hfnYRi4B2VmLjE9ho4QdWJp1gZ2ul+AAWlj6EIIg2KugDWImtpYWFWkUsRBHFkYENLCGYrOxmx73nB6fPPbDs7NyAiIiIiIiIiORsFKgDG8ASMIwRg8Ae8AG4WJ6BNQquBBy1DN6afaCPgqp1GL6ZA6CfArrssgCfc2CEgrlPUIDPFVChQF4SFuBzC4zn8WPHgB3gDLgGblLI1x8K8LkDJns5/Hz0WnIB5QmY6cXw08BrAAO3i3+EZrMu4CSAQX/LG7CS1fBl4D2AITvlE1jPooBqAMN1m29gM+0CJgIYLGkJdcsFOOARGLJcgAOWrRewbb2ALesFLFou4CG6ZTL7GqyRoqr1g1A5Oms7q0dh7ziAAXP7GPKmrH8Oe3NAI4CBc7kQiW9u/Anr1OKVWFb+1aVoFsxfi19YX4ysWl+NlYBDy8tRbwDYbbMeb1hYj8dVokfC/0FiIc1rLRERERERERGh6QcTm7fcFUL+qQAAAABJRU5ErkJggg=="
			));

		/// <summary>
		/// Construtor para impressão de conferencia de pedido. 
		/// </summary>
		/// <param name="param">parametros da impressão. Tipo ex: MESA, COMANDA, PEDIDO, DELIVERY</param>
		/// <param name="pageWidth">largura da pagina</param>
		public ConferenciaPos(ParametrosImpressaoConferencia param, float pageWidth) : base(true, "Arial", 1)//usando impressora POS (80mm)
		{
			// The order of steps matters here: DefinirPedido reads _param, and the couvert lookup
			// uses param.CodigoPedido directly, so the lookup runs even when no order was loaded.
			_param = param;
			// Used as the width of every centred or right-aligned box and as the base for the
			// percentage column positions.
			this.pageWidth = pageWidth;

			// Must run before anything reads Pedido or _itens; afterwards Pedido may still be null
			// and _itens may still be empty.
			DefinirPedido();
			this.totalCouvertArtistico = PedidosDAO.ObterTotalCouvertArtistico(param.CodigoPedido);
			// Separator text with one dash per unit of page width, truncated. For example, a width
			// of 280.9 gives 280 dashes.
			line = new string('-', (int)pageWidth);
		}

		/// <summary>
		/// Imprime o cupom com o conteudo montado.
		/// </summary>
		public void ImprimirConferencia(Graphics graphics)
		{
			// Sections share the base class's vertical offsets, so this order is the printed
			// order. ImprimirItens must come before ImprimirTotal because the totals sum the
			// regrouped _itens, and ImprimirAbatimentos must come before it to set
			// totalAbatimentos.
			ImprimirCabecalho(graphics);
			ImprimirInfoPDV(graphics);
			ImprimirInfo(graphics);
			ImprimirInfoCliente(graphics);
			ImprimirItens(graphics);
			ImprimirAbatimentos(graphics);
			ImprimirPagamentos(graphics);
            ImprimirTotal(graphics);
			ImprimirRodape(graphics);
		}
		/// <summary>
		/// Chooses where the order and its items come from, by Tipo. COMANDA, MESA and DELIVERY
		/// read the stored order when CodigoSaida is 0, and otherwise build a Pedido from the Saida
		/// fields with the items from ListaItens. PDV only takes ListaItens. Any other Tipo keeps
		/// the defaults: a null Pedido and no items.
		/// </summary>
		void DefinirPedido()
		{
			if (this._param.Tipo == "COMANDA" || this._param.Tipo == "MESA")
			{
				if (_param.Saida.CodigoSaida == 0)
				{
					// Reads from the comanda table. The waiter rate from the parameters then
					// overwrites whatever rate was stored.
					Pedido = PedidosDAO.Recuperar(PedidosDAO.NomeTabelaComandas, _param.CodigoPedido);
                    Pedido.TaxaGarcom = _param.TaxaGarcom;

                    // Removes the configured couvert product from the items, because the couvert
                    // is printed as its own line from totalCouvertArtistico. The filter is
                    // deferred, so it runs again each time _itens is enumerated, and every item
                    // needs a non-null Mercadoria.
                    _itens = (PedidosDAO.ListarItensConferencia(PedidosDAO.NomeTabelaComandas, Pedido.CodigoPedido, _param.Itens)
						).Where(x => x.Mercadoria.CodigoMercadoria != Parametros.Configuracao.MercadoriaCouvertArtistico.CodigoMercadoria);
						
                    // Once items exist, the code is reset to the requested one, so the header line
                    // and the abatement lookup use CodigoPedido from the parameters.
                    if (_itens.Any())
					{
						Pedido.CodigoPedido = _param.CodigoPedido;
					}					
                }
						 
				else
				{
					// Builds an in-memory order from the Saida with only these fields set.
					// ValorTaxaGarcom arrives already computed, so ImprimirTotal derives it from
					// TaxaGarcom only when this value is zero or less.
					Pedido = new Pedido()
					{
						CodigoPedido = _param.CodigoPedido,
						NomeCliente = _param.Saida.Entidade.NomeEntidade, 
						ValorTaxaGarcom = _param.Saida.ValorTaxaGarcom,
						IsVellaVik = _param.Saida.isAlimentare
					};
					// Items come as given. No couvert filter is applied on this path.
					_itens = _param.ListaItens;
				}

				// Forces the label to MESA, including for COMANDA. ImprimirInfo prints the
				// rewritten Tipo, and every later Tipo check treats COMANDA and MESA alike, so
				// only the printed label changes.
				if (Parametros.Configuracao.isUtilizarNomeMesa)
				{
					_param.Tipo = "MESA";
				}

				// For server-side printing, the configured waiter rate replaces any rate set
				// above. This applies on both comanda paths.
				if (_param.IsImpressaoServidor)
				{
                    Pedido.TaxaGarcom = Parametros.Configuracao.TaxaGarcom;
                }
				
				return;
			}
			if (_param.Tipo == "DELIVERY")
			{
				if (_param.Saida.CodigoSaida == 0)
				{
					// When delivery abatements are enabled and the print comes from an exit, the
					// order is read through RecuperarPorSaida. Its items are then listed without
					// the _param.Itens filter.
					if (Parametros.Configuracao.isUtilizarAbatimentoDelivery && _param.IsImpressaoSaida)
					{
						Pedido = PedidosDAO.RecuperarPorSaida(_param.CodigoPedido);
						_itens = PedidosDAO.ListarItensConferencia(Pedido.CodigoPedido);
						return;
					}
					
					// Default delivery path. It works like the comanda path, but with no couvert
					// filter and no waiter-rate override.
					Pedido = PedidosDAO.Recuperar(PedidosDAO.NomeTabelaDeliverys, _param.CodigoPedido);
					_itens = PedidosDAO.ListarItensConferencia(PedidosDAO.NomeTabelaDeliverys, Pedido.CodigoPedido,_param.Itens);			
					
				}
				else
				{
					// Builds the delivery order from the Saida and fetches the customer's main
					// address by entity code. Entidade is filled here because
					// ImprimirInfoDeliveryCliente dereferences it without a null check.
					Pedido = new Pedido()
					{
						CodigoPedido = _param.CodigoPedido,
						NomeCliente = _param.Saida.Entidade.NomeEntidade,
						Entidade = new Entidade()
						{
							CodigoEntidade = _param.Saida.Entidade.CodigoEntidade,
							NomeEntidade = _param.Saida.Entidade.NomeEntidade
						},
						Endereco = EnderecosDAO.RecuperarPrincipalPorEntidade(_param.Saida.Entidade.CodigoEntidade),
						TaxaEntrega = _param.Saida.TaxaEntrega,
						IsVellaVik = _param.Saida.isAlimentare,
						RegistroPedidoZTR = _param.Saida.RegistroPedidoZTR
					};
					_itens = _param.ListaItens;
				}
				return;
			}
			// PDV keeps Pedido null. When ListaItens is null, the items stay empty and
			// ImprimirItens prints the no-items notice.
			if (this._param.Tipo == "PDV" && _param.ListaItens != null)
			{
				this._itens = _param.ListaItens;
			}
		}

		/// <summary>
		/// Header: a separator, the CNPJ when present, the establishment name and the non-fiscal
		/// notice. Each line is centred in a box spanning pageWidth.
		/// </summary>
		void ImprimirCabecalho(Graphics graphics)
		{
			graphics.DrawString(line, regular, Brushes.Black, 0, 0);
			AddOffset(-5);

			int height = boldEight.Height;
			// Only a 14-character value, the length of a CNPJ, is printed here. Any other length,
			// such as an 11-character value, prints nothing on this line.
			if (Parametros.Configuracao.CpfCnpjCliente.Length == 14)
			{
				string cnpj = Formatacao.FormatarCpfCnpj(Parametros.Configuracao.CpfCnpjCliente);
				string x = "CNPJ - " + cnpj;
				graphics.DrawString(x, boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, boldEight.Height), formartCenter);
			}

			height = boldEight.Height;
			// A name of 50 or more characters gets a box two font heights tall, so the wrapped
			// second line is not clipped. A shorter name keeps one height.
			if (Parametros.Configuracao.NomeCliente.Length >= 50)
			{
				height = boldEight.Height * 2;
			}

			graphics.DrawString(Parametros.Configuracao.NomeCliente, boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, height), formartCenter);
			graphics.DrawString("NÃO É DOCUMENTO FISCAL", regular, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, 100), formartCenter);
			graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(10));
		}

		/// <summary>
		/// Prints only for PDV, compared ignoring case: the current time at 48% of the width, then
		/// the attendant's name.
		/// </summary>
		void ImprimirInfoPDV(Graphics graphics)
		{
			if (!this._param.Tipo.Equals("pdv", StringComparison.InvariantCultureIgnoreCase))
				return;

			graphics.DrawString(DateTime.Now.ToString(), bold, Brushes.Black, pageWidth * 0.48f, AddOffsetY(15));
			graphics.DrawString("Atendente: " + _param.NomeUsuario, regular, Brushes.Black, 0, AddOffsetY(15));
			graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(10));
		}

		/// <summary>
		/// Prints the timestamp and the "Tipo: number" line. A Saida with a non-zero code supplies
		/// its own timestamp; otherwise the current time is used, and both are formatted as
		/// dd/MM/yyyy HH:mm:ss.
		/// </summary>
		void ImprimirInfo(Graphics graphics)
		{
			var isSalida = _param.Saida.CodigoSaida != 0;
			string Datetime = isSalida ? _param.Saida.DataHoraSaida.ToString("dd/MM/yyyy HH:mm:ss") : DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
			// Stays 0 when there is no Pedido, so a PDV receipt prints "PDV: 0".
			var pedido = 0;

			if (this.Pedido is not null)
			{
				pedido = Pedido.CodigoPedido;
			}

			graphics.DrawString(Datetime, bold, Brushes.Black, 0, AddOffsetY(15));
			AddOffsetY(15);
			if (this.Pedido is not null)
			{
				pedido = Pedido.CodigoPedido;
			}

			// Orders flagged IsVellaVik replace the type line and the attendant with
			// ImprimirInfoDeliveryVellaVik, and the method stops there.
			if (this.Pedido?.IsVellaVik ?? false)
			{
				ImprimirInfoDeliveryVellaVik(graphics, Datetime);
				return;
			}

			graphics.DrawString($"{_param.Tipo}: {pedido}", bold, Brushes.Black, 0, AddOffsetY(15));


			// The attendant is printed only for orders with no Saida code, that is, orders read
			// from the tables or PDV.
			if (!isSalida)
			{
				graphics.DrawString("Atendente: " + _param.NomeUsuario, bold, Brushes.Black, 0, AddOffsetY(15));
			}
		}
		/// <summary>
		/// Prints RegistroPedidoZTR twice, once with a label and once alone, then the timestamp
		/// passed in from ImprimirInfo in a boldEight box.
		/// </summary>
		void ImprimirInfoDeliveryVellaVik(Graphics graphics,string data)
		{
			if (Pedido is null)
				return;

            graphics.DrawString($"PEDIDO VELLAVIK: {Pedido.RegistroPedidoZTR}", bold, Brushes.Black, 0, AddOffsetY(15));
			graphics.DrawString($"{Pedido.RegistroPedidoZTR}", bold, Brushes.Black, 0, AddOffsetY(15));
            graphics.DrawString(data, boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, boldEight.Height));
        }

		/// <summary>
		/// Delivery (compared ignoring case) hands off to the full customer block. Other types
		/// print the customer's name, or only a separator when the name is blank or Pedido is null.
		/// </summary>
		void ImprimirInfoCliente(Graphics graphics)
		{
			if (_param.Tipo.Equals("delivery", StringComparison.InvariantCultureIgnoreCase))
			{
				ImprimirInfoDeliveryCliente(graphics);
				return;
			}

			if (string.IsNullOrWhiteSpace(Pedido?.NomeCliente))
			{
				graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(15));
				return;
			}

			graphics.DrawString("Cliente:", regular, Brushes.Black, 0, AddOffsetY(15));
			// The box height grows with the length of the name. For example, a 40-character name
			// gets two line heights from DefinirAlturaTexto.
			int height = DefinirAlturaTexto(Pedido.NomeCliente, bold);
			graphics.DrawString(Pedido.NomeCliente ?? "", bold, Brushes.Black, new RectangleF(5, AddOffsetY(15), pageWidth, height));
			graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(15));
		}

		/// <summary>
		/// Customer block for deliveries: name with entity code, street and number, district,
		/// complement, mobile number, scheduled delivery time and the pickup flag. Entidade must be
		/// set. Endereco may be null, because each address field is read through the
		/// null-conditional operator.
		/// </summary>
		void ImprimirInfoDeliveryCliente(Graphics graphics)
		{
			if (Pedido is null)
				return;

			graphics.DrawString("DADOS DO CLIENTE", bold, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, 120), formartCenter);
			graphics.DrawString("Nome: ", regular, Brushes.Black, 0, AddOffsetY(15));
			graphics.DrawString($"{Pedido.Entidade.NomeEntidade} [{Pedido.Entidade.CodigoEntidade}]", boldEight, Brushes.Black, 5, AddOffsetY(15));
			// Adds 15, 30 or 45 to the Y offset when the name wraps to 2, 3 or 4 lines, as
			// estimated from its character count.
			DefinirGapYQuebra(Pedido.Entidade.NomeEntidade);

			if (!string.IsNullOrWhiteSpace(Pedido.Endereco?.NomeEndereco))
			{
				// The street is printed only when both the street name and the number are present.
				// A missing number hides the street line too.
				if (!string.IsNullOrWhiteSpace(Pedido.Endereco?.Numero))
				{
					string RuaNumero = Pedido.Endereco.NomeEndereco + ", " + Pedido.Endereco.Numero;
					DefinirAlturaTexto(RuaNumero, regular);
					graphics.DrawString("Rua:", regular, Brushes.Black, 0, AddOffsetY(15));
					graphics.DrawString(RuaNumero, boldEight, Brushes.Black, 5, AddOffsetY(15));
					DefinirGapYQuebra(RuaNumero);
				}
			}

			if (!string.IsNullOrWhiteSpace(Pedido.Endereco?.Bairro))
			{
				graphics.DrawString("Bairro:", regular, Brushes.Black, 0, AddOffsetY(15));
				graphics.DrawString(Pedido.Endereco.Bairro ?? "", boldEight, Brushes.Black, 5, AddOffsetY(15));
			}

			if (!string.IsNullOrWhiteSpace(Pedido.Endereco?.Complemento))
			{
				graphics.DrawString("Complemento:", regular, Brushes.Black, 0, AddOffsetY(15));
				graphics.DrawString(Pedido.Endereco.Complemento ?? "", boldEight, Brushes.Black, 0, AddOffsetY(15));
				// The complement is drawn without a box, so extra space is added by length: 32 to
				// 59 characters add 15, and 60 or more add 25.
				if (Pedido.Endereco.Complemento.Length > 31 && Pedido.Endereco.Complemento.Length < 60)
				{
					AddOffsetY(15);
				}
				else if (Pedido.Endereco.Complemento.Length >= 60)
				{
					AddOffsetY(25);
				}
			}

			if (!string.IsNullOrWhiteSpace(Pedido.Entidade.Celular))
			{
				// A complement longer than 32 characters pushes the mobile label down by 30
				// instead of 15.
				int height = Pedido.Endereco?.Complemento?.Length > 32 ? 30 : 15;

				graphics.DrawString("Celular:", regular, Brushes.Black, 0, AddOffsetY(height));
				graphics.DrawString(Formatacao.FormatarCelular(Pedido.Entidade.Celular), boldEight, Brushes.Black, 5, AddOffsetY(15));
			}
			if (Pedido.DataHoraEntrega.HasValue)
				if (Pedido.DataHoraEntrega != DateTime.MinValue && Parametros.Configuracao.isUtilizarAbatimentoDelivery)
				{
					graphics.DrawString("DATA HORA DE ENTREGA:", regular, Brushes.Black, 0, AddOffsetY(15));
					graphics.DrawString($"{Pedido.DataHoraEntrega:dd/MM/yyyy HH:mm:ss}", bold, Brushes.Black, 0, AddOffsetY(15));
				}
			if (Pedido.isRetiradaEstabelecimento)
			{
				graphics.DrawString("RETIRADA NO ESTABELECIMENTO", bold, Brushes.Black, 0, AddOffsetY(15));
			}
			graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(15));
		}

		/// <summary>
		/// Chooses the item layout. An empty list prints a notice and a short rule. Agrupamento 1
		/// groups by customer. Otherwise the items are grouped, then printed as food followed by
		/// drinks when isImpressaoAgrupada is set, in the column layout for PDV, or by ListarItens.
		/// </summary>
		void ImprimirItens(Graphics graphics)
		{
			graphics.DrawString("ITENS CONSUMIDOS", boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, boldEight.Height), formartCenter);

			// Enumerates _itens, which also runs the deferred couvert filter from DefinirPedido.
			if (!_itens.Any())
			{
				graphics.DrawString("NENHUM ITEM CONSUMIDO", regular, Brushes.Black, new RectangleF(0, AddOffsetY(25), pageWidth, 100), formartCenter);
				graphics.DrawLine(Pens.Black, 0, AddOffsetY(15), 150, AddOffset(15));
				return;
			}

			if (this._param.Agrupamento == 1)
			{
				ExibirItensAgrupados(graphics);
				return;
			}


            var itens = _itens;
			// Both groupings start from the same ungrouped sequence. _itens now holds the coarse
			// grouping (name, price, complements, drink flag) that the listing methods iterate,
			// and _itensMercadoria holds the finer grouping they look rows up in.
			var agrupados = _itens = AgruparItens(itens);
			_itensMercadoria = AgruparMercadorias(itens);
			// Kept so _itens can be reset after the food and drink passes. As a deferred query, it
			// builds fresh rows when ImprimirTotal enumerates it, so price changes made on the
			// listed copies do not reach the totals.
			var agrupadosGeral = _itens;
			if (Parametros.Configuracao.isImpressaoAgrupada)
			{
				//Imprimir Comida
				_itens = agrupados.Where(x => !x.IsBebida).ToList();
				ListarItensAgrupadosAlimentos(graphics);

				// Drink pass. It is materialised the same way, and an empty list makes the section
				// print nothing.
				_itens = agrupados.Where(x => x.IsBebida).ToList();

				ListarItensAgrupadoBebidas(graphics);

				//retorna a lista original. 
				_itens = agrupadosGeral;
				return;
			}
			if (this._param.Tipo == "PDV")
			{
				ExibirCabecalhoPDV(graphics);
				ListarItensPDV(graphics);
				return;
			}

			ListarItens(graphics);
		}

		/// <summary>
		/// Prints one block per distinct NomeCliente, in ascending order. Each block has the name
		/// (or a placeholder when blank), the customer's subtotal right-aligned on the same line, a
		/// separator, and then that customer's items grouped and printed by ListarItens.
		/// </summary>
		void ExibirItensAgrupados(Graphics graphics)
		{
			var itensEntrada = this._itens;
			var itens = this._itens;

			foreach (var cl in itens.OrderBy(obj => obj.NomeCliente).GroupBy(obj => obj.NomeCliente).Select(grp => grp.Key))
			{
				var itns = itens.Where(i => i.NomeCliente == cl).ToList();
				// Sums Subtotal over the raw rows before grouping. For example, rows of 12.00 and
				// 8.50 print 20.50 in currency format.
				decimal valorTotal = itns.Sum(i => i.Subtotal);

				string nome = string.IsNullOrWhiteSpace(cl) ? "* Cliente Não Definido *" : cl;
				graphics.DrawString(nome, regular, Brushes.Black, 0, AddOffsetY(15));
				graphics.DrawString(valorTotal.ToString("C2"), boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, 100), formartRight);
				graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(10));

				// Both fields are overwritten for each customer, so ListarItens sees only this
				// customer's rows.
				this._itens = AgruparItens(itns);
				_itensMercadoria = AgruparMercadorias(itns);

				ListarItens(graphics);

                AddOffset(5);
			}


			// Restores the ungrouped input and discards the per-customer lists, so ImprimirTotal
			// sums every original row.
			_itens = itensEntrada;
		}

		/// <summary>
		/// Column header for the PDV layout, with titles at 0, 30% and 80% of the width and a rule
		/// under them reaching 95% of the width.
		/// </summary>
		void ExibirCabecalhoPDV(Graphics graphics)
		{
			if (_param.Tipo == "PDV")
			{
				graphics.DrawString("Qtd.", regular, Brushes.Black, 0f, AddOffsetY(15));
				graphics.DrawString("V. Un", regular, Brushes.Black, pageWidth * 0.3f, AddOffsetY(0));
				graphics.DrawString("Total", regular, Brushes.Black, pageWidth * 0.8f, AddOffsetY(0));
				graphics.DrawLine(Pens.Black, 0, AddOffsetY(15), pageWidth * 0.95f, AddOffsetY(0));
				AddOffset(15);
			}
		}

		/// <summary>
		/// Lists the open (not concluded) abatements for COMANDA, MESA and any Tipo starting with
		/// DELIVERY, newest first, and stores their sum for the totals. The lookup passes
		/// TipoFinalizacao.Delivery or TipoFinalizacao.Comanda to match the order kind, and code 0
		/// when there is no Pedido.
		/// </summary>
		void ImprimirAbatimentos(Graphics graphics)
		{
			if (this._param.Tipo == "COMANDA" || this._param.Tipo == "MESA" || this._param.Tipo.StartsWith("DELIVERY"))
			{
				var tiporef = this._param.Tipo.StartsWith("DELIVERY") ? TipoFinalizacao.Delivery : TipoFinalizacao.Comanda;
				var ref_pedido = 0;

				if (this.Pedido is not null)
				{
					ref_pedido = Pedido.CodigoPedido;
				}

				if (this.Pedido is not null)
				{
					ref_pedido = Pedido.CodigoPedido;
				}

				var abatimentos = (AbatimentosDAO.ListaAbatimentos(ref_pedido, tiporef)
					.Where(x => !x.isConcluido)
					.OrderByDescending(x => x.DataHoraAbatimento)).ToList();

				// Skips the section, leaving totalAbatimentos at 0, when there are no abatements
				// or they net to zero, such as +10 and -10.
				if (abatimentos.Any()
					&& abatimentos.Sum(x => x.ValorAbatido) != 0)
				{
					graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(10));
					graphics.DrawString("ABATIMENTOS", boldEight, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, boldEight.Height), formartCenter);
					foreach (var abatimento in abatimentos)
					{
						// Each entry is drawn with AddOffset and is bracketed by
						// EqualizeOffsetToOffsetY and EqualizeOffsetYToOffset, the same pattern
						// the item lists use around each row.
						EqualizeOffsetToOffsetY();

						string nome = string.IsNullOrWhiteSpace(abatimento.NomeCliente) ? " " : abatimento.NomeCliente;

						graphics.DrawString($"{nome}", bold, Brushes.Black, 5, AddOffset(15));
						graphics.DrawString(abatimento.FormaPagamento.NomeFormaPagamento, regularItens, Brushes.Black, 5, AddOffset(15));
						graphics.DrawString(abatimento.ValorAbatido.ToString("C2"), regularItens, Brushes.Black, new RectangleF(0, AddOffset(0), pageWidth, regularItens.Height), formartRight);

						// Only delivery abatements show when they were recorded.
						if (tiporef == TipoFinalizacao.Delivery)
						{
							graphics.DrawString($"Abatido Em: {abatimento.DataHoraAbatimento:dd/MM/yyyy HH:mm:ss}", regularItens, Brushes.Black, 0, AddOffset(15));
						}

						EqualizeOffsetYToOffset();
					}

					// Set only after printing, which is why ImprimirAbatimentos must precede
					// ImprimirTotal.
					totalAbatimentos = abatimentos.Sum(x => x.ValorAbatido);

				}
			}
		}

		/// <summary>
		/// Computes the item value and the waiter fee, then prints the item value, discount and
		/// abatements, fees, payment, change and final amount, in that order. The sums use the
		/// current _itens, so this must run after ImprimirItens.
		/// </summary>
		void ImprimirTotal(Graphics graphics)
		{
			// Resolves the couvert before ExibirTaxas and ExibirTotal read it.
			CalcularCouvertArtistico();
			decimal acrescimo = this._itens.Sum(i => i.Acrescimo);
            // Sums Preco * Quantidade without the surcharge, which is added separately as
            // acrescimo. Grouped rows already carry the summed quantity.
            decimal subTotalItens = this._itens.Sum(x => x.Preco * x.Quantidade);

			total = subTotalItens + acrescimo;

            if (this.Pedido is not null)
			{
				// The waiter fee is derived only when no fee is stored and a positive rate exists,
				// as a percentage of the item value after discount. For example, TaxaGarcom 10,
				// total 120.00 and ValorDesconto 20.00 give (10/100) * 100.00 = 10.00.
				if (this.Pedido.ValorTaxaGarcom <= 0 && this.Pedido.TaxaGarcom > 0)
				{
					this.Pedido.ValorTaxaGarcom = (this.Pedido.TaxaGarcom / 100) * (total - this._param.ValorDesconto);
				}
            }

			graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(10));
			graphics.DrawString("Valor dos Itens", regular, Brushes.Black, 5, AddOffsetY(15));
			graphics.DrawString($"R$ {total:N2}", regular, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, regular.Height), formartRight);

			ExbirAbatimentoEDesconto(graphics);
			ExibirTaxas(graphics);
			ExibirPagamento(graphics);
			ExibirTroco(graphics);

			ExibirTotal(graphics, subTotalItens, acrescimo);
		}

		/// <summary>
		/// Sets the couvert in this priority: a positive ValorCouvertArtistico from the parameters;
		/// else the amount loaded in the constructor; else, when that is 0, the configured
		/// CouvertArtistico. For example, parameter 0, stored 0 and configured 15 give 15.
		/// </summary>
		private void CalcularCouvertArtistico()
		{
			if (this._param.ValorCouvertArtistico > 0)
			{
				this.totalCouvertArtistico = this._param.ValorCouvertArtistico;
				return;
            }

			this.totalCouvertArtistico = this.totalCouvertArtistico == 0 ? Parametros.Configuracao.CouvertArtistico: totalCouvertArtistico;
		}

		/// <summary>
		/// Prints the discount and the abatement total, and subtracts the discount from total.
		/// ExibirTroco reads that reduced total before ExibirTotal recomputes it.
		/// </summary>
		private void ExbirAbatimentoEDesconto(Graphics graphics)
		{
			if (_param.ValorDesconto > 0)
			{
				total -= _param.ValorDesconto;

				graphics.DrawString("Desconto", regular, Brushes.Black, 5, AddOffsetY(25));
				graphics.DrawString($"- R$ {this._param.ValorDesconto:N2}", regular, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, bold.Height), formartRight);
			}

			if (totalAbatimentos > 0)
			{
				// The label switches to "Total Recebido" only when the abated sum exactly equals
				// the compared amount. Any difference keeps "Total Abatido".
				var text = totalAbatimentos != (total - _param.ValorDesconto) ? "Total Abatido" : "Total Recebido";
				graphics.DrawString(text, regular, Brushes.Black, 5, AddOffsetY(15));
				graphics.DrawString($"- {totalAbatimentos:N2}", regular, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, regular.Height), formartRight);
			}
		}

		/// <summary>
		/// Recomputes total from scratch. Delivery adds TaxaEntrega; other types add
		/// ValorTaxaGarcom and the couvert; the discount is always subtracted. Abatements are
		/// subtracted only when they are positive and not above the gross amount computed first.
		/// </summary>
		private void ExibirTotal(Graphics graphics, decimal subTotalItens, decimal acrescimo)
		{
			// Gross amount, used only as the bound for the abatement test. For example, a delivery
			// with items 50, surcharge 2 and fee 5 gives 57.
			this.total = subTotalItens + acrescimo + (this._param.Tipo.StartsWith("DELIVERY") ? (Pedido?.TaxaEntrega ?? 0) : (Pedido?.ValorTaxaGarcom ?? 0) + this.totalCouvertArtistico) - this._param.ValorDesconto;
			// Continuing the example: abatements of 20 are within 57, so total becomes 50 + 5 - 20
			// = 35, and the surcharge then makes 37. Abatements of 60 would exceed 57 and be left
			// out, giving 55 + 2 = 57.
			if (this.totalAbatimentos > 0 && this.totalAbatimentos <= this.total)
			{
				if (this._param.Tipo.StartsWith("DELIVERY"))
				{
					this.total = subTotalItens + (Pedido?.TaxaEntrega ?? 0) - totalAbatimentos - this._param.ValorDesconto;
				}
				else
				{
					this.total = subTotalItens + (Pedido?.ValorTaxaGarcom ?? 0) + this.totalCouvertArtistico - totalAbatimentos - this._param.ValorDesconto;
				}

			}
			else
			{
				if (this._param.Tipo.StartsWith("DELIVERY"))
				{
					this.total = subTotalItens + (Pedido?.TaxaEntrega ?? 0) - this._param.ValorDesconto;
				}
				else
				{
					this.total = subTotalItens + (Pedido?.ValorTaxaGarcom ?? 0) + this.totalCouvertArtistico - this._param.ValorDesconto;
				}
			}

			// The branch formulas leave the surcharge out, so it is added back here. A negative
			// surcharge sum is not applied.
			if (acrescimo > 0)
			{
				this.total += acrescimo;
			}

			graphics.DrawString($"TOTAL A PAGAR", bold, Brushes.Black, 0, AddOffsetY(15));
			graphics.DrawString(this.total.ToString("C2"), bold, Brushes.Black, 0, AddOffsetY(15));

			// Lifted comparison: with no Pedido it is false and the note is skipped. Otherwise the
			// note prints only when no change is recorded and the payment name starts with
			// "dinheiro", ignoring case.
			if (this.Pedido?.ValorTroco <= 0)
			{
				if (this.Pedido?.FormaPagamento?.NomeFormaPagamento?.StartsWith("dinheiro", StringComparison.CurrentCultureIgnoreCase)  ?? false)
				{
					graphics.DrawString("(NÃO PRECISA DE TROCO)", boldEight, Brushes.Black, 5, AddOffsetY(15));
				}
			}
		}

		/// <summary>
		/// Footer: the optional configured text, the fixed company and contact lines, a separator,
		/// and a final empty string that advances the offset by 15.
		/// </summary>
		void ImprimirRodape(Graphics graphics)
		{
			graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(15));

			if (!string.IsNullOrWhiteSpace(Parametros.Configuracao.RodapeImpressaoConferencia))
			{
				graphics.DrawString(Parametros.Configuracao.RodapeImpressaoConferencia, regular, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, 120), formartCenter);
			}
			graphics.DrawString(Parametros.EMPRESA_IMPRESSAO, regular, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, 120), formartCenter);
			graphics.DrawString(Parametros.CONTATO_IMPRESSAO, regular, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, 120), formartCenter);

			graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(15));
			graphics.DrawString("", regular, Brushes.Black, 0, AddOffsetY(15));
		}

		/// <summary>
		/// Prints the change when it is positive. For deliveries it also prints troco + total +
		/// TaxaEntrega, where total at this point is items plus surcharges minus the discount. For
		/// example, change 10, total 40 and fee 5 print 55.00.
		/// </summary>
		void ExibirTroco(Graphics graphics)
		{
			decimal troco = 0;
            if (this.Pedido is not null)
			{
				troco = this.Pedido.ValorTroco;
			}

            if (this.Pedido is not null)
			{
				troco = this.Pedido.ValorTroco;
			}

			if (troco > 0)
			{
				graphics.DrawString("Valor Troco", regular, Brushes.Black, 5, AddOffsetY(15));
				graphics.DrawString($"+ R$ {troco:N2}", regular, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, regular.Height), formartRight);

				if (this._param.Tipo.StartsWith("DELIVERY"))
				{
					graphics.DrawString("Valor a receber", regular, Brushes.Black, 5, AddOffsetY(15));
					graphics.DrawString($"+ R$ {troco+total+Pedido?.TaxaEntrega:N2}", regular, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, regular.Height), formartRight);
				}
			}
		}

		/// <summary>
		/// When the order has a payment form with a positive code, prints it and, if present, the
		/// operator, then returns. Without one, only the operator is printed, and only when its
		/// code is positive. A printed name must not be null, because ToUpper is called on it.
		/// </summary>
		void ExibirPagamento(Graphics graphics)
		{
			if (Pedido?.FormaPagamento?.CodigoFormaPagamento > 0)
			{
				graphics.DrawString("Forma Pagamento:", regular, Brushes.Black, 5, AddOffsetY(15));
				graphics.DrawString(Pedido.FormaPagamento.NomeFormaPagamento.ToUpper() ?? "", bold, Brushes.Black, 0, AddOffsetY(15));

				if (Pedido.Operadora?.CodigoOperadora > 0)
				{
					graphics.DrawString("Operadora:", regular, Brushes.Black, 5, AddOffsetY(15));
					graphics.DrawString(Pedido.Operadora.NomeOperadora.ToUpper() ?? "", regular, Brushes.Black, 0, AddOffsetY(15));
				}
				return;
			}
			else if (Pedido?.FormaPagamento?.CodigoFormaPagamento > 0)
			{
				graphics.DrawString("Forma Pagamento:", regular, Brushes.Black, 5, AddOffsetY(15));
				graphics.DrawString(Pedido.FormaPagamento.NomeFormaPagamento.ToUpper() ?? "", bold, Brushes.Black, 0, AddOffsetY(15));
			}

			if (Pedido?.Operadora?.CodigoOperadora > 0)
			{
				graphics.DrawString("Operadora:", regular, Brushes.Black, 5, AddOffsetY(15));
				graphics.DrawString(Pedido.Operadora.NomeOperadora.ToUpper() ?? "", regular, Brushes.Black, 0, AddOffsetY(15));
			}
		}

		/// <summary>
		/// For a delivery with a positive fee, prints only the delivery fee and returns. COMANDA
		/// and MESA print the service fee (suffixed "(OPCIONAL)" when configured) and the couvert,
		/// each only when positive. Other types print nothing here.
		/// </summary>
		void ExibirTaxas(Graphics graphics)
		{
			if (Pedido?.TaxaEntrega > 0 && this._param.Tipo.StartsWith("DELIVERY"))
			{
				graphics.DrawString("Taxa de Entrega", regular, Brushes.Black, 5, AddOffsetY(15));
				graphics.DrawString($"+ R$ {Pedido.TaxaEntrega:N2}", regular, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, regular.Height), formartRight);
				return;
			}

			if (this._param.Tipo == "COMANDA" || this._param.Tipo == "MESA")
			{
				string forcionalAspas = Parametros.Configuracao.isTaxaServicoOpcional ? " (OPCIONAL)" : string.Empty;
 				string taxaservico = "Taxa de Serviços" + forcionalAspas;

				if (Pedido?.ValorTaxaGarcom > 0)
				{
					graphics.DrawString(taxaservico, regular, Brushes.Black, 5, AddOffsetY(15));
					graphics.DrawString($"+ R$ {Pedido.ValorTaxaGarcom:N2}", regular, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, regular.Height), formartRight);
				}

				if (this.totalCouvertArtistico > 0)
				{
					graphics.DrawString("Couvert Artístico", regular, Brushes.Black, 5, AddOffsetY(15));
					graphics.DrawString($"+ {this.totalCouvertArtistico:N2}", regular, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, regular.Height), formartRight);
				}
			}

		}

		/// <summary>
		/// Lists each payment by NomeFormaPagamentoAntigo, with the amount right-aligned on the
		/// same line. A null or empty Pagamentos skips the section.
		/// </summary>
		void ImprimirPagamentos(Graphics graphics)
		{
			if (_param.Pagamentos?.Any() ?? false)
			{
				AddOffsetY(10);
				graphics.DrawString(line, regular, Brushes.Black, 0, AddOffsetY(0));

				graphics.DrawString("Forma de Pagamento", boldEight, Brushes.Black, 0, AddOffsetY(15));
				graphics.DrawString("Valor Pago (R$)", boldEight, Brushes.Black, 0, AddOffsetY(15));
				AddOffsetY(15);
				foreach (var pgto in _param.Pagamentos)
				{
					graphics.DrawString(pgto.NomeFormaPagamentoAntigo, bold, Brushes.Black, 0, AddOffsetY(15));
					graphics.DrawString(pgto.Valor.ToString("N2"), regular, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, boldEight.Height), formartRight);
				}
				AddOffsetY(10);
			}
		}
		/// <summary>
		/// Merges rows that share name, price, complements string and drink flag into new Items
		/// with summed quantity and surcharge and concatenated observations, ordered by name. For
		/// example, rows of 1 and 3 at 8.00 become one row of quantity 4. Mercadoria,
		/// RegistroCategoria and Observacao are not copied. The result is deferred, so each
		/// enumeration builds new rows.
		/// </summary>
		IEnumerable<Pedido.Item> AgruparItens(IEnumerable<Pedido.Item> _itens)
		{
			var groupListed = _itens
				.GroupBy(row => new
				{
					row.NomeMercadoriaAgrupamento,
					row.Preco,
					row.StrComplementos,
					row.IsBebida,
				})
				.Select(g =>
				{
					var row = new Pedido.Item();
					row.NomeMercadoriaAgrupamento = g.Key.NomeMercadoriaAgrupamento;
					row.StrComplementos = g.Key.StrComplementos;
					row.Preco = g.Key.Preco;
					row.Quantidade = g.Sum(x => x.Quantidade);
					row.Acrescimo = g.Sum(x => x.Acrescimo);
					row.Observacoes = g.SelectMany(x => x.Observacoes).ToList();
					row.IsBebida = g.Key.IsBebida;
					return row;
				})
				.OrderBy(x => x.NomeMercadoriaAgrupamento);

			return groupListed;
		}

		/// <summary>
		/// Same merge, but Observacao, Mercadoria and RegistroCategoria are also part of the key
		/// and are carried over, so one coarse row can match several of these rows. Equality of
		/// Mercadoria in the key follows that type's Equals.
		/// </summary>
		IEnumerable<Pedido.Item> AgruparMercadorias(IEnumerable<Pedido.Item> itens)
		{
			var groupListed = itens
				.GroupBy(row => new
				{
					row.NomeMercadoriaAgrupamento,
					row.Preco,
					row.StrComplementos,
					row.Observacao,
					row.Mercadoria,
					row.RegistroCategoria,
					row.IsBebida,
				})
				.Select(g =>
				{
					var row = new Pedido.Item();
					row.NomeMercadoriaAgrupamento = g.Key.NomeMercadoriaAgrupamento;
					row.Mercadoria = g.Key.Mercadoria;
					row.StrComplementos = g.Key.StrComplementos;
					row.Preco = g.Key.Preco;
					row.RegistroCategoria = g.Key.RegistroCategoria;
					row.Quantidade = g.Sum(x => x.Quantidade);
					row.Acrescimo = g.Sum(x => x.Acrescimo);
					row.Observacoes = g.SelectMany(x => x.Observacoes).ToList();
					row.Observacao = g.Key.Observacao;
					row.IsBebida = g.Key.IsBebida;
					return row;
				})
				.OrderBy(x => x.NomeMercadoriaAgrupamento);

			return groupListed;
		}

		/// <summary>
		/// Drinks section: an icon and title, then one block per _itens row with the marker image,
		/// name, quantity × unit price, line total and, when configured, complements, observations
		/// and additional information. Leaves the materialised rows in _itens.
		/// </summary>
		void ListarItensAgrupadoBebidas(Graphics graphics)
		{
			if (!_itens.Any())
			{
				return;
			}
			// Icon image built from the embedded base64 data each time the section prints, and
			// drawn at 20×20 beside the title.
			byte[] IconBebidaBytes = Convert.FromBase64String
			("iVBORw0KGgoAAAANSUhEUgAAAGQAAABkCAYAAABw4pVUAAAACXBIWXMAAAsTAAALEwEAmpwYAAAEPUlEQVR4nO2dT4hWVRjGfzom42Isl447x4WaEaQOuHDaBE6z8M+iRSO0aAqJLAkbc+OflbpJZ5hNuhBSEFGDUKfAKDdhLoSU1DBwoRJajhg64WLCK0c/F76M9Pn5jec557w/OMu5PO95Lud897zPvQOO4ziO4zwP04DZwFvAe8AXwG7gGHAGOPVcV3eeabJvA9X/jDtPXtJphOXA9Tomu94xvSEVzkMmN9mMMOY/urTTCK8/42TfAy4DPwOHgB3AOuAdYCHQDkxqSInzkE/NhP8NnAD2AluBD4EeYAHwyqM/cSaSb4wh4W53IjEJuGkMCUuYE4nXjBm3apu8E4lPjCHfuhNxOWIM+cwNibt//GUMecMNicerxox/gBY3JB4fG0OOuhlxOWQMWe+GxN0/bhhDFrkh8Zg/zpH5FDckHh8ZQ4bdjLgcNIZscEPi8qcxpNMNicdcY8Zd4CU3JB5rjCHfuxlxOWAM2eiGaO0fS9yQ+s6ZdgHngdEmBxCqCRijNa07cws4TAWGgP8EJrlqcATtgzn8UAhm/CAwoVWTxonUTRkSmMSqyWOAhPcMu0xdqCUK29CnDVgBXDQ1jAHzSJBd45iRYhzzZeB3U8uXJMgFU0S421JllanlNxLkjikihWXqaUzPIQ1fZT6SI/aEVW7Ik1wTmLRqgsZVEuTtmvAczegmA34yhS1Dl26j9UcyZJ8psg9dPjBavyZDtpsiN6PLFqN1Gxmy1hQZ3oRVZY/RGhKR2bEyoZjOdxmdMjyVxabIs+hyroQEZLspcgRdbhmtM8mQybWj68dF3gda0aO1pu2xzrGcX2mwD4od6DHHaLxCxvxiiu1CjzeNxlMlvf/Xix6rjcbDZMyAKbYfPTYYjaHzmS39CQQGBo3Gz8mYXlNsWMLUl9V3yZguU2zY5NU4bTQuJWM6xuktqDfWZpMx6g9dLYk8vDaVEXMHhiMVFWYZbeGrQtlz1hQdDh1V6DTafqUAhk3R4VheNRB3nALYbYoOjSvVTzt9RQFsNkWH1q4KO4y2TRRAnyk6hB9U2G+0vU8B2IhNiAepcDKhqFLTWGCKvoQOfxht4R2X7Jlhiv4XHUaNtmK+6atY+AyjKWgsBrs0hGVM7fOySktpkTnf7hLyvPX+vOwTzPPuoyAUc75bSsjzppTz3VNCnrfeQ7xhwTzvSgqiUzDne064LfDCc743BRtnMykItVZpq3hrOUqYoEMoz6sYvnjhcZsuoTyvYjypqJxvb0l53nojm/1CeV7FiGtRkzAodHNEQ2mZOFJSnjeFjfS00A+MaCjlfK+VlOdVfxhrEXtIpfTjinbBY5yiD/Q6BQ86i875rioxz1tvU2itQJ5XoVkm0zbdLpDnVWgnFx0s2C8YuCg653tSMJIkE06rBIZCaE8mvlkJDIVYq9S/K6oijqCleHpEPrp8tfatYcdxHMchRR4AWAOPzWrP10oAAAAASUVORK5CYII=");
			graphics.DrawImage(BytesToImage(IconBebidaBytes),
				new Rectangle(10, AddOffsetY(40), 20, 20));
			graphics.DrawString("Bebidas", bold, Brushes.Black, 35, AddOffsetY(0));
			var itens = this._itensMercadoria.Where(x => x.IsBebida).ToList();
			AddOffsetY(15);
			var lista = _itens.ToList();
			// Pairs each printed row with the first finer row that matches on name, price,
			// complements and drink flag, so itens[i] supplies the Mercadoria and Observacao for
			// lista[i]. First throws when no row matches.
			itens = lista.Select(l => itens.First(m => m.NomeMercadoriaAgrupamento == l.NomeMercadoriaAgrupamento && m.Preco == l.Preco && m.StrComplementos == l.StrComplementos && m.IsBebida == l.IsBebida)).ToList();

			for (int i = 0; i < lista.Count; i++)
			{
				string res = itens[i].Mercadoria.TamanhoPadrao.CodigoTamanho;
				var observacoes = itens[i].Observacoes;
				EqualizeOffsetToOffsetY();
				graphics.DrawImage(
				setaDireitaImg, new RectangleF(0, AddOffset(15), 15, 10));
				string nomeMercadoria = lista[i].NomeMercadoriaAgrupamento ?? "";
				// A name longer than 48 characters is cut to 48 and suffixed with "...".
				graphics.DrawString(nomeMercadoria.Length > 48 ? nomeMercadoria[0..48] + "..." : nomeMercadoria, regularItens, Brushes.Black, 35, AddOffset(5));

				// A name over 31 characters takes an extra 15 of offset. NomeMercadoriaAgrupamento
				// must be non-null here, since only the line above guards it with ??.
				if (lista[i].NomeMercadoriaAgrupamento.Length > 31)
				{
					AddOffset(15);
				}

				string pos = string.Empty;
				// Without the hide-surcharge option, the line shows the surcharge before the
				// total. For example, Preco 10.00, Quantidade 2 and Acrescimo 3.00 print (+R$3.00)
				// and then R$ 23.00.
				if (!Parametros.Configuracao.isNaoImprimirValorTotalAcrescimoConferencia)
				{
					pos = lista[i].Acrescimo == 0 ? string.Empty : $"(+R${lista[i].Acrescimo:N2})";
				}
				else
				{
					// With the hide-surcharge option, the surcharge is spread into the unit price:
					// the same row shows 11.50 and a line total of 23.00. Quantidade must be
					// non-zero, because decimal division by zero throws.
					lista[i].Preco += lista[i].Acrescimo / lista[i].Quantidade;
				}

				graphics.DrawString(lista[i].Quantidade.ToString("N3"), regularSeven, Brushes.Black, 5, AddOffset(15));
				graphics.DrawString("X", regularSeven, Brushes.Black, pageWidth * 0.25f, AddOffset(0));
				graphics.DrawString($"{lista[i].Preco:C2}", regularSeven, Brushes.Black, pageWidth * 0.3f, AddOffset(0));
				var valor = $"R$ {(lista[i].Preco * lista[i].Quantidade) + (!Parametros.Configuracao.isNaoImprimirValorTotalAcrescimoConferencia ? lista[i].Acrescimo : 0):N2}";

				if (!string.IsNullOrEmpty(pos))
				{
					valor = pos + " " + valor;
					graphics.DrawString(valor, regularSeven, Brushes.Black, new RectangleF(0, AddOffset(0), pageWidth, regularSeven.Height), formartRight);
				}
				else
				{
					valor = $"R$ {(lista[i].Preco * lista[i].Quantidade) + (!Parametros.Configuracao.isNaoImprimirValorTotalAcrescimoConferencia ? lista[i].Acrescimo : 0):N2}";
					graphics.DrawString(valor, regularSeven, Brushes.Black, new RectangleF(0, AddOffset(0), pageWidth, regularSeven.Height), formartRight);
				}


				if (Parametros.Configuracao.isImprimirDescricaoAcrescimoConferencia)
				{
					if (!string.IsNullOrWhiteSpace(lista[i].StrComplementos))
					{
						List<Complemento> complementos = Auxiliar.Deserializar<List<Complemento>>(lista[i].StrComplementos);

						UnicodeEncoding encoding = new UnicodeEncoding();
						var listComplementos = complementos.OrderBy(x => x.TipoComplemento.OrdemExibicao)
							.GroupBy(x => x.TipoComplemento.NomeTipoComplemento)
							.Select(x => new { NomeTipoComplemento = x.Key, Complementos = x.ToList() })
							.ToList();

						if (listComplementos.Any())
						{
							graphics.DrawString("COMPLEMENTOS", regular, Brushes.Black, new RectangleF(0, AddOffset(15), pageWidth, regular.Height));
							foreach (var itemComplemento in listComplementos)
							{
								graphics.DrawString($"{itemComplemento.NomeTipoComplemento}", boldEight, Brushes.Black, new RectangleF(0, AddOffset(15), pageWidth, boldEight.Height));
								foreach (var complemento in itemComplemento.Complementos)
								{
									char sqc = '✓';
									// Whole quantities print without decimals and fractional ones
									// with three, in a culture with a comma decimal separator. For
									// example, 2.000 gives "2,000", then "2" after the
									// replacement, so N0 prints 2; 1.500 keeps its comma and
									// prints with N3.
									string nmc = complemento.Quantidade.ToString().Replace(",000", string.Empty).Contains(",") ? complemento.Quantidade.ToString("N3") : complemento.Quantidade.ToString("N0");

									var nf = $" {sqc} {nmc} {complemento.NomeComplemento}";


									// The returned height sizes the box, so wrapped complement
									// names are not clipped.
									int height = DefinirAlturaTexto(nf, bold);

									graphics.DrawString($"{nf}", bold, Brushes.Black, new RectangleF(5, AddOffset(15), pageWidth, height));
								}
							}
						}
					}

					// Observations come from the finer row and hold the concatenated Observacoes
					// of all its source rows. The list must be non-null for Count.
					if (observacoes.Count >= 1)
					{
						graphics.DrawString("OBSERVAÇÕES", boldEight, Brushes.Black, 5, AddOffset(15));
						foreach (var observacao in observacoes)
						{
							var simbolo = '˃';
							graphics.DrawString($"{simbolo} {observacao.NomeObservacao}", regularItens, Brushes.Black, 5, AddOffset(15));
						}
					}

					// Additional information comes from the paired finer row. When several finer
					// rows match, only the first one's text is printed.
					if (!string.IsNullOrEmpty(itens[i].Observacao))
					{
						graphics.DrawString("INFORMAÇÕES ADICIONAIS", boldEight, Brushes.Black, 5, AddOffset(25));
						graphics.DrawString(itens[i].Observacao, regularItens, Brushes.Black, 5, AddOffset(15));
					}

				}
				EqualizeOffsetYToOffset();
			}

			// _itens keeps the materialised list, and ImprimirItens resets it after both passes.
			_itens = lista;
		}

		/// <summary>
		/// Food section, with the same layout as drinks plus special naming for sized items. When
		/// the paired product has a TamanhoPadrao code, pizza-category items and names containing
		/// "1/" print each fraction with the size suffix cut off, followed by a "Tamanho" line.
		/// </summary>
		void ListarItensAgrupadosAlimentos(Graphics graphics)
		{
			if (!_itens.Any())
			{
				return;
			}
			// Icon image built from the embedded base64 data on each call, and drawn at 15×15
			// beside the title.
			byte[] IconeFastfoodBytes = Convert.FromBase64String
			("iVBORw0KGgoAAAANSUhEUgAAAGQAAABkCAYAAABw4pVUAAAACXBIWXMAAAsTAAALEwEAmpwYAAAGj0lEQVR4nO2da4ycUxjHf2ZrXbqWTQl1qWy3fCBl00rxoRpqJbS2ikhp6y6NRBSJWyQr7luXCJVIiEubfqmgSCNIJEWsVuuSiLJVl0aXYqvYRXe33ZEjz27HcWbec2bemXln5vkl58vsnvOe83/Oey7Pec4MKIqiKIqiKIqiKIqiKEptMx64GHgceBPYBPwKDALpCkuDUvdu4A3gMWCetDHRHAwsBj5MgIjpEqV1wPXAOBLEkdJr/kyAQOkypX7gUeDwchqiHrhNKlNuQdIJSX3ALcDepTbGscDHOSq2C3gXuBuYAxwHNAFjqDzGSN2PB84D7gHekzZma/96YFKpKtguPcFVkc3ADcChVD+HATcCX2fR4g9gVrErcU2WnrEVuAxI5Tn0LQF+AHqATvmsUqgDrpC627oMAVcV68HmocOOhz4NHFBAuZ2OMjupPBqBZxxtGZbOGiuzHW/G38D8GHq+q2f1ULksFG3sN+XsuB7QAuxwrCZOi6nnV5tBEG3seXY70EwM46O90TPWn+6R11dol+EeoPKZAey02vVBnvPsKIsdYi3wzOtrkHoxSk+FTuq5uNShwXX5FjZOlm6ZhT0bkL9ae34oyywNfpN9TTD3WwX9KCsJX6q554dwILDN0tJsLoNoAH63CrmaeKj0fUc+LHK8JfuHFHClVcCWGN0e1bLvCMH4tr632hy0N1ljZb6Z+KjGZa4Pt1ttftsrl8wTmQdJu4EjKK5BjOul2jnK8nQM+s7Jcyyx1sZcsVpefa232n2uT6a7rEwPxlypWl59PWJpe6dPppetTBcVv541wzxL25d8MtkHT1OKX8+aYaqlrRnCItniGOM1URQNvosyRrPDIaaJomlgVlqTsxnDbPzeVwNQ6g74bbYwIuNf0beBsmjwlhx1jDLdcSL4OrCXz6SjBPOUwyijDscmx0TeI5GIPqTkiHeWbeUCaJWQG+MpLQYnS/TM2BjDohYGBMrtIxvuTM2HZVPO844/zPQs+EQJpxzJ+xnQln+7MPFbqzPKM0fHHYFu/1yYunVZHe/yAk7xDgGezBhd+uVQr84z4tN2yxsP+//c7CZ9ClwLHO0oaKxYcpX4uVxjohH1hICGjZeGDWUpz5xH31FAdMtMCW7LNoZ/FNiRzPHEreJGd5VnYrVuAiY68u4rz1qWZUX7nx7pSr3AJ8AGeVCuiL3MZIy1Uh7uct2b+Wka8ATwl2eZvRK+6jOcpuTZ7wRMrmvEM7FfjqHJuJZ+CShzu2y2N8gtgIEc/2v+xkHA8gJXCX0RVw36ZUlt3DIvikh2JEvaSnYoTWYakqsBiyTCo0UiCafK3LNUDsDyLX9QBHwVeEFc5VHlRbUnKn0DnJFp/dMDe9OI0EtkLD1GfDPpAtPnwDkyoXdID0vHmFbLpG4m4OdyDLu+aasEfph54xLgi8D8P0s7sy4wcmXeJZZcKY4y12TbLqKGNmyzTLD28NYo80dvAaKZhcprwEmO+k6WN9cVlekzfJr5xDUUd0rYT1SHijzKtTOYZfEEmeB93eQpidRbAfyUozLb5H9mexwRN4gAIb62Aek8UzxXeCawY2OOt2aHGHZ+4JK5UXRscpQZSXAGDyZI4NhcGeNnyAlaPtTJvHGvzCNfyZWzfhnn10mM7YKAvZRLwGnSqeZKfSfFtFFOhEGUPahBEoYaJGGoQarNIJooqgY5l6omCkINQEk16HA5N+tkfa3GoCwavGJ7iF3Ba5ooqQb3jRijxbEz7RKXdVwHOMoejKZnilvFdktNdEXTddVQJGE5qXcY5WHEzZz5oe9poVI4bZb2xin7rx8o80MdpkpHg6W9OahTgyTNIPaQZSYcpTSc5Rqy7EndTDQ6qRcfVyjQQ8hSa7fDKG2O0zClcBrkzVjrWPY2Z7sCrYmSa2AO3Eapk+27GoKyaLDK5c9KiaNLjUL5nYuZqEEoqQaRBGdQglCDJAw1SMJQgyQMNUjCUIMkDDVIwlCDJAw1SMJQg1S6QexvIlUXfHw0um7dRvGllcnck1Di4RRLW3P9LZIVVibzO1JKPCy1tDWXbSO50Mq0U75ZQSmMVseV6PN9v9J0k+OmqRolf1pFw0xNu0N+GqndcSt1QF45Mw7qRB+N0ehU0cx+M4blomsQes5Oac7PfUmJUULvb2siqwbDYoyCbvO2y3inQlOQBt35DFPZMJPPBbJM25jjV9o0MapBn2i1XFZTJf9tQ0VRFEVRFEVRFEVRFEWhiPwDHWBrGgnv5qgAAAAASUVORK5CYII=");
			graphics.DrawImage(BytesToImage(IconeFastfoodBytes),
				new Rectangle(10, AddOffsetY(40), 15, 15));
			graphics.DrawString("Alimentos", bold, Brushes.Black, 35, AddOffsetY(0));
			var itens = this._itensMercadoria.Where(x => !x.IsBebida).ToList();
			AddOffsetY(15);
			var lista = _itens.ToList();
			itens = lista.Select(l => itens.First(m => m.NomeMercadoriaAgrupamento == l.NomeMercadoriaAgrupamento && m.Preco == l.Preco && m.StrComplementos == l.StrComplementos && m.IsBebida == l.IsBebida)).ToList();

			for (int i = 0; i < lista.Count; i++)
			{
				// TamanhoPadrao must be non-null. An empty code takes the plain-name branch below.
				string res = itens[i].Mercadoria.TamanhoPadrao.CodigoTamanho;
				var observacoes = itens[i].Observacoes;
				EqualizeOffsetToOffsetY();

				if (!string.IsNullOrEmpty(res))
				{
					string pizza = string.Empty;
					// The category is fetched for each row through CategoriasDAO, and its name is
					// compared in lower case against the "pizza" prefix.
					var category = CategoriasDAO.ObterCategoria(itens[i].RegistroCategoria);

					if (category?.NomeCategoria.ToLower().StartsWith("pizza") == true || (itens[i].NomeMercadoriaAgrupamento.Contains("1/")))
					{
						var strArray = new string[] { "1/" };
						// Splitting on "1/" gives one piece per fraction. A pizza-category name
						// with no "1/" gives one piece, which still gets the prefix.
						var pizzas = itens[i].NomeMercadoriaAgrupamento
							.Split(strArray, StringSplitOptions.RemoveEmptyEntries);
						var sb = new StringBuilder();

						for (int j = 0; j < pizzas.Length; j++)
						{
							string itemPizza = string.Empty;

							itemPizza = pizzas[j];
							// Each piece loses its last res.Length + 3 characters. For example,
							// the piece "Calabresa (M)" with code "M" drops 4 and prints
							// "1/Calabresa". A piece shorter than that throws
							// ArgumentOutOfRangeException.
							pizza = "1/" + itemPizza[..(itemPizza.Length - (res.Length + 3))];
							sb.Append($"{pizza} ");
						}

						graphics.DrawImage(setaDireitaImg, new RectangleF(0, AddOffset(15), 15, 10));
						var str = sb.ToString();
						DefinirAlturaTexto(str, regularItens);
						graphics.DrawString(str, regularItens, Brushes.Black, 20, AddOffset(5));
						// Moves AddOffset down for a wrapped fraction list before the size line is
						// drawn.
						DefinirGapQuebra(str);
						graphics.DrawString("Tamanho: " + itens[i].Mercadoria.TamanhoPadrao.CodigoTamanho, boldEight, Brushes.Black, 5, AddOffset(15));
					}
					else
					{
						graphics.DrawImage(setaDireitaImg, new RectangleF(0, AddOffset(15), 15, 10));
						var nomeMercadoria = lista[i].NomeMercadoriaAgrupamento ?? "";
						int height = DefinirAlturaTexto(nomeMercadoria, regularItens);

						graphics.DrawString(nomeMercadoria.Length > 48 ? nomeMercadoria[0..48] + "..." : nomeMercadoria, regularItens, Brushes.Black, 20, AddOffset(2));
						DefinirGapQuebra(nomeMercadoria);
					}
				}
				else
				{
					graphics.DrawImage(setaDireitaImg, new RectangleF(0, AddOffset(15), 15, 10));
					var nomeMercadoria = lista[i].NomeMercadoriaAgrupamento ?? "";
					int height = DefinirAlturaTexto(nomeMercadoria, regularItens);

					graphics.DrawString(nomeMercadoria.Length > 48 ? nomeMercadoria[0..48] + "..." : nomeMercadoria, regularItens, Brushes.Black, 20, AddOffset(2));
					DefinirGapQuebra(nomeMercadoria);
				}


				string pos = string.Empty;
				if (!Parametros.Configuracao.isNaoImprimirValorTotalAcrescimoConferencia)
				{
					var acrescimo = lista.Where(x => x.CodigoItem == lista[i].CodigoItem)
						.Sum(x => x.Acrescimo);
					// The surcharge label uses the row's own summed Acrescimo. It is empty for
					// zero, so only the plain total prints.
					pos = lista[i].Acrescimo == 0 ? string.Empty : $"(+R${lista[i].Acrescimo:N2})";

				}
				else
				{
					// With the hide-surcharge option, the surcharge is folded into the price but
					// Acrescimo is kept. The line total adds Acrescimo only when the option is
					// off, so the total counts the surcharge once.
					lista[i].Preco += lista[i].Acrescimo / lista[i].Quantidade;
				}

				graphics.DrawString(lista[i].Quantidade.ToString("N3"), regularSeven, Brushes.Black, 5, AddOffset(15));
				graphics.DrawString("X", regularSeven, Brushes.Black, pageWidth * 0.25f, AddOffset(0));
				graphics.DrawString($"{lista[i].Preco:C2}", regularSeven, Brushes.Black, pageWidth * 0.3f, AddOffset(0));
				var valor = $"R$ {(lista[i].Preco * lista[i].Quantidade) + (!Parametros.Configuracao.isNaoImprimirValorTotalAcrescimoConferencia ? lista[i].Acrescimo : 0):N2}";

				if (!string.IsNullOrEmpty(pos))
				{
					valor = pos + " " + valor;
					graphics.DrawString(valor, regularSeven, Brushes.Black, new RectangleF(0, AddOffset(0), pageWidth, regularSeven.Height), formartRight);
				}
				else
				{
					valor = $"R$ {(lista[i].Preco * lista[i].Quantidade) + (!Parametros.Configuracao.isNaoImprimirValorTotalAcrescimoConferencia ? lista[i].Acrescimo : 0):N2}";
					graphics.DrawString(valor, regularSeven, Brushes.Black, new RectangleF(0, AddOffset(0), pageWidth, regularSeven.Height), formartRight);
				}


				if (Parametros.Configuracao.isImprimirDescricaoAcrescimoConferencia)
				{
					if (!string.IsNullOrWhiteSpace(lista[i].StrComplementos))
					{
						List<Complemento> complementos = Functions.Auxiliar.Deserializar<List<Complemento>>(lista[i].StrComplementos);

						UnicodeEncoding encoding = new UnicodeEncoding();
						var listComplementos = complementos.OrderBy(x => x.TipoComplemento.OrdemExibicao)
							.GroupBy(x => x.TipoComplemento.NomeTipoComplemento)
							.Select(x => new { NomeTipoComplemento = x.Key, Complementos = x.ToList() })
							.ToList();

						if (listComplementos.Any())
						{
							graphics.DrawString("COMPLEMENTOS", regular, Brushes.Black, new RectangleF(0, AddOffset(15), pageWidth, regular.Height));
							foreach (var itemComplemento in listComplementos)
							{
								graphics.DrawString($"{itemComplemento.NomeTipoComplemento}", boldEight, Brushes.Black, new RectangleF(0, AddOffset(15), pageWidth, boldEight.Height));
								foreach (var complemento in itemComplemento.Complementos)
								{
									char sqc = '✓';
									string nmc = complemento.Quantidade.ToString().Replace(",000", string.Empty).Contains(",") ? complemento.Quantidade.ToString("N3") : complemento.Quantidade.ToString("N0");

									var nf = $" {sqc} {nmc} {complemento.NomeComplemento}";


									DefinirAlturaTexto(nf, bold);

									graphics.DrawString($"{nf}", bold, Brushes.Black, 5, AddOffset(15));
								}
							}
						}
					}

					if (observacoes.Count >= 1)
					{
						graphics.DrawString("OBSERVAÇÕES", boldEight, Brushes.Black, 5, AddOffset(25));
						foreach (var observacao in observacoes)
						{
							var simbolo = '˃';
							graphics.DrawString($"{simbolo} {observacao.NomeObservacao}", regularItens, Brushes.Black, 5, AddOffset(15));
						}
					}

					if (!string.IsNullOrEmpty(itens[i].Observacao))
					{
						graphics.DrawString("INFORMAÇÕES ADICIONAIS", boldEight, Brushes.Black, 5, AddOffset(25));
						graphics.DrawString(itens[i].Observacao, regularItens, Brushes.Black, 5, AddOffset(15));
					}

				}
				EqualizeOffsetYToOffset();
			}

			// _itens keeps the materialised list until ImprimirItens restores the deferred
			// grouping.
			_itens = lista;
		}

		/// <summary>
		/// General item list, used on the default path and for each customer. It has the same
		/// layout as the food section, and with the hide-surcharge option it zeroes Acrescimo after
		/// folding it into Preco.
		/// </summary>
		void ListarItens(Graphics graphics)
		{
			if (!_itens.Any())
			{
				return;
			}

			// Materialised once, so each First lookup below does not re-run the grouping query.
			var mercadorias = this._itensMercadoria.ToList();
			var lista = _itens.ToList();
			var itens = lista.Select(l => mercadorias.First(m => m.NomeMercadoriaAgrupamento == l.NomeMercadoriaAgrupamento && m.Preco == l.Preco && m.StrComplementos == l.StrComplementos && m.IsBebida == l.IsBebida)).ToList();

			for (int i = 0; i < lista.Count; i++)
			{
				string res = itens[i].Mercadoria.TamanhoPadrao.CodigoTamanho;
				var observacoes = itens[i].Observacoes;
				EqualizeOffsetToOffsetY();

				if (!string.IsNullOrEmpty(res))
				{
					string pizza = string.Empty;
					var category = CategoriasDAO.ObterCategoria(itens[i].RegistroCategoria);

					if (category?.NomeCategoria.ToLower().StartsWith("pizza") == true || (itens[i].NomeMercadoriaAgrupamento.Contains("1/")))
					{
						var strArray = new string[] { "1/" };
						var pizzas = itens[i].NomeMercadoriaAgrupamento
							.Split(strArray, StringSplitOptions.RemoveEmptyEntries);
						var sb = new StringBuilder();

						for (int j = 0; j < pizzas.Length; j++)
						{
							string itemPizza = string.Empty;

							itemPizza = pizzas[j];
							pizza = "1/" + itemPizza[..(itemPizza.Length - (res.Length + 3))];
							sb.Append($"{pizza} ");
						}

						graphics.DrawImage(setaDireitaImg, new RectangleF(0, AddOffset(15), 15, 10));
						var str = sb.ToString();
						DefinirAlturaTexto(str, regularItens);
						graphics.DrawString(str, regularItens, Brushes.Black, 20, AddOffset(0));
						DefinirGapQuebra(str);
						graphics.DrawString("Tamanho: " + itens[i].Mercadoria.TamanhoPadrao.CodigoTamanho, regularItens, Brushes.Black, 5, AddOffset(15));
					}
					else
					{
						graphics.DrawImage(setaDireitaImg, new RectangleF(0, AddOffset(15), 15, 10));
						var nomeMercadoria = lista[i].NomeMercadoriaAgrupamento ?? "";
						int height = DefinirAlturaTexto(nomeMercadoria, regularItens);

						graphics.DrawString(nomeMercadoria.Length > 48 ? nomeMercadoria[0..48] + "..." : nomeMercadoria, regularItens, Brushes.Black, 20, AddOffset(0));
						DefinirGapQuebra(nomeMercadoria);
					}
				}
				else
				{
					graphics.DrawImage(setaDireitaImg, new RectangleF(0, AddOffset(15), 15, 10));
					var nomeMercadoria = lista[i].NomeMercadoriaAgrupamento ?? "";
					int height = DefinirAlturaTexto(nomeMercadoria, regularItens);

					graphics.DrawString(nomeMercadoria.Length > 48 ? nomeMercadoria[0..48] + "..." : nomeMercadoria, regularItens, Brushes.Black, 20, AddOffset(0));
					DefinirGapQuebra(nomeMercadoria);
				}


				string pos = string.Empty;
				if (!Parametros.Configuracao.isNaoImprimirValorTotalAcrescimoConferencia)
				{
					pos = lista[i].Acrescimo == 0 ? string.Empty : $"(+R${lista[i].Acrescimo:N2})";

				}
				else
				{
					// Folds the surcharge into the unit price, then clears it. On the default path
					// these rows stay in _itens, so ImprimirTotal's Preco * Quantidade sum already
					// includes the surcharge and its acrescimo sum is 0. For example, 10.00 × 2
					// with 3.00 becomes 11.50 × 2 = 23.00.
					lista[i].Preco += lista[i].Acrescimo / lista[i].Quantidade;
					lista[i].Acrescimo = 0;
				}

				graphics.DrawString(lista[i].Quantidade.ToString("N3"), regularSeven, Brushes.Black, 5, AddOffset(15));
				graphics.DrawString("X", regularSeven, Brushes.Black, pageWidth * 0.25f, AddOffset(0));
				graphics.DrawString($"{lista[i].Preco:C2}", regularSeven, Brushes.Black, pageWidth * 0.3f, AddOffset(0));
				var valor = $"R$ {(lista[i].Preco * lista[i].Quantidade) + (!Parametros.Configuracao.isNaoImprimirValorTotalAcrescimoConferencia ? lista[i].Acrescimo : 0):N2}";

				if (!string.IsNullOrEmpty(pos))
				{
					valor = pos + " " + valor;
					graphics.DrawString(valor, regularSeven, Brushes.Black, new RectangleF(0, AddOffset(10), pageWidth, regularSeven.Height), formartRight);
				}
				else
				{
					valor = $"R$ {(lista[i].Preco * lista[i].Quantidade) + (!Parametros.Configuracao.isNaoImprimirValorTotalAcrescimoConferencia ? lista[i].Acrescimo : 0):N2}";
					graphics.DrawString(valor, regularSeven, Brushes.Black, new RectangleF(0, AddOffset(0), pageWidth, regularSeven.Height), formartRight);
				}


				if (Parametros.Configuracao.isImprimirDescricaoAcrescimoConferencia)
				{
					if (!string.IsNullOrWhiteSpace(lista[i].StrComplementos))
					{
						List<Complemento> complementos = Functions.Auxiliar.Deserializar<List<Complemento>>(lista[i].StrComplementos);

						UnicodeEncoding encoding = new UnicodeEncoding();
						var listComplementos = complementos.OrderBy(x => x.TipoComplemento.OrdemExibicao)
							.GroupBy(x => x.TipoComplemento.NomeTipoComplemento)
							.Select(x => new { NomeTipoComplemento = x.Key, Complementos = x.ToList() })
							.ToList();

						if (listComplementos.Any())
						{
							graphics.DrawString("COMPLEMENTOS", regular, Brushes.Black, new RectangleF(0, AddOffset(15), pageWidth, regular.Height));
							foreach (var itemComplemento in listComplementos)
							{
								graphics.DrawString($"{itemComplemento.NomeTipoComplemento}", boldEight, Brushes.Black, new RectangleF(0, AddOffset(15), pageWidth, boldEight.Height));
								foreach (var complemento in itemComplemento.Complementos)
								{
									char sqc = '✓';
									string nmc = complemento.Quantidade.ToString().Replace(",000", string.Empty).Contains(",") ? complemento.Quantidade.ToString("N3") : complemento.Quantidade.ToString("N0");

									var nf = $" {sqc} {nmc} {complemento.NomeComplemento}";

									DefinirAlturaTexto(nf, bold);

									graphics.DrawString($"{nf}", bold, Brushes.Black, 5, AddOffset(15));
								}
							}
						}
					}

					if (observacoes.Count >= 1)
					{
						graphics.DrawString("OBSERVAÇÕES", boldEight, Brushes.Black, 5, AddOffset(15));
						foreach (var observacao in observacoes)
						{
							var simbolo = '˃';
							graphics.DrawString($"{simbolo} {observacao.NomeObservacao}", regularItens, Brushes.Black, 5, AddOffset(15));
						}
					}

					if (!string.IsNullOrEmpty(itens[i].Observacao))
					{
						graphics.DrawString("INFORMAÇÕES ADICIONAIS", boldEight, Brushes.Black, 5, AddOffset(25));
						graphics.DrawString(itens[i].Observacao, regularItens, Brushes.Black, 5, AddOffset(15));
					}

				}
				EqualizeOffsetYToOffset();
			}

			// On the default path this list stays in _itens for the totals. ExibirItensAgrupados
			// overwrites it afterwards.
			_itens = lista;
		}

		/// <summary>
		/// PDV rows: the name in a box at x = 35 sized by DefinirAlturaTexto, then the unit price
		/// at 30%, "X" at 25% and the quantity at 5 on the same line, with the line total
		/// right-aligned. The complements, observations and additional information that follow
		/// differ from the other lists in format.
		/// </summary>
		void ListarItensPDV(Graphics graphics)
		{
			if (!_itens.Any())
			{
				return;
			}

			// Finer rows, paired with each printed row by the same four-field match used in
			// ListarItens.
			var itens = this._itensMercadoria.ToList();
			var lista = _itens.ToList();
			itens = lista.Select(l => itens.First(m => m.NomeMercadoriaAgrupamento == l.NomeMercadoriaAgrupamento && m.Preco == l.Preco && m.StrComplementos == l.StrComplementos && m.IsBebida == l.IsBebida)).ToList();

			for (int i = 0; i < lista.Count; i++)
			{
				string res = itens[i].Mercadoria.TamanhoPadrao.CodigoTamanho;
				var observacoes = itens[i].Observacoes;
				EqualizeOffsetToOffsetY();

				if (!string.IsNullOrEmpty(res))
				{
					string pizza = string.Empty;
					var nomeMercadoria = lista[i].NomeMercadoriaAgrupamento ?? "";
					int height = DefinirAlturaTexto(nomeMercadoria, regularItens);

					graphics.DrawString(nomeMercadoria.Length > 48 ? nomeMercadoria[0..48] + "..." : nomeMercadoria, regularItens, Brushes.Black, new RectangleF(35, AddOffset(5), pageWidth, height));
					DefinirGapQuebra(nomeMercadoria);
				}
				else
				{
					var nomeMercadoria = lista[i].NomeMercadoriaAgrupamento ?? "";
					int height = DefinirAlturaTexto(nomeMercadoria, regularItens);

					graphics.DrawString(nomeMercadoria.Length > 48 ? nomeMercadoria[0..48] + "..." : nomeMercadoria, regularItens, Brushes.Black, new RectangleF(35, AddOffset(5), pageWidth, height));
					DefinirGapQuebra(nomeMercadoria);
				}


				string pos = string.Empty;
				if (!Parametros.Configuracao.isNaoImprimirValorTotalAcrescimoConferencia)
				{
					pos = lista[i].Acrescimo == 0 ? string.Empty : $"(+R${lista[i].Acrescimo:N2})";

				}
				else
				{
					lista[i].Preco += lista[i].Acrescimo / lista[i].Quantidade;
					lista[i].Acrescimo = 0;
				}

				graphics.DrawString($"{lista[i].Preco:C2}", regularSeven, Brushes.Black, pageWidth * 0.3f, AddOffset(15));
				graphics.DrawString("X", regularSeven, Brushes.Black, pageWidth * 0.25f, AddOffset(0));
				graphics.DrawString(lista[i].Quantidade.ToString("N3"), regularSeven, Brushes.Black, 5, AddOffset(0));
				var valor = $"R$ {(lista[i].Preco * lista[i].Quantidade) + (!Parametros.Configuracao.isNaoImprimirValorTotalAcrescimoConferencia ? lista[i].Acrescimo : 0):N2}";

				if (!string.IsNullOrEmpty(pos))
				{
					valor = pos + " " + valor;
					graphics.DrawString(valor, regularSeven, Brushes.Black, new RectangleF(0, AddOffset(0), pageWidth, regularSeven.Height), formartRight);
				}
				else
				{
					valor = $"R$ {(lista[i].Preco * lista[i].Quantidade) + (!Parametros.Configuracao.isNaoImprimirValorTotalAcrescimoConferencia ? lista[i].Acrescimo : 0):N2}";
					graphics.DrawString(valor, regularSeven, Brushes.Black, new RectangleF(0, AddOffset(0), pageWidth, regularSeven.Height), formartRight);
				}


				if (Parametros.Configuracao.isImprimirDescricaoAcrescimoConferencia)
				{
					if (!string.IsNullOrWhiteSpace(lista[i].StrComplementos))
					{
						List<Complemento> complementos = Functions.Auxiliar.Deserializar<List<Complemento>>(lista[i].StrComplementos);

						UnicodeEncoding encoding = new UnicodeEncoding();
						var listComplementos = complementos.OrderBy(x => x.TipoComplemento.OrdemExibicao)
										.GroupBy(x => x.TipoComplemento.NomeTipoComplemento)
										.Select(x => new { NomeTipoComplemento = x.Key, Complementos = x.ToList() })
										.ToList();

						// Complements print under a single "ADICIONAIS" heading, each as " ✓ "
						// followed by the quantity when above 1, the name, and "(+ subtotal)" when
						// positive.
						foreach (var itemComplemento in listComplementos)
						{
							// IndexOf locates the group by equality, so the heading prints once,
							// before the first group.
							if (listComplementos.IndexOf(itemComplemento) == 0)
							{
								graphics.DrawString("ADICIONAIS", boldEight, Brushes.Black, 5, AddOffset(15));
							}
							foreach (var complemento in itemComplemento.Complementos)
							{
								char sqc = '✓';
								string txt = $" {sqc} ";
								byte[] unicode = encoding.GetBytes(txt);
								string res2 = encoding.GetString(unicode);

								if (complemento.Quantidade > 1)
								{
									res2 += $"{complemento.Quantidade} ";
								}

								res2 += complemento.NomeComplemento;

								if (complemento.Subtotal > 0)
								{
									res2 += $" (+ {complemento.Subtotal:C2})";
								}

								graphics.DrawString(res2, regularItens, Brushes.Black, 0, AddOffset(15));

								// A complement line over 31 characters gets an extra 15 of offset,
								// because it is drawn without a box.
								if (res2.Length > 31)
								{
									AddOffset(15);
								}

								EqualizeOffsetYToOffset();
							}
						}

					}

					if (observacoes.Count >= 1)
					{
						graphics.DrawString("OBSERVAÇÕES", boldEight, Brushes.Black, 5, AddOffset(15));
						foreach (var observacao in observacoes)
						{
							var simbolo = '˃';
							graphics.DrawString($"{simbolo} {observacao.NomeObservacao}", regularItens, Brushes.Black, 5, AddOffset(15));
						}
					}

					if (!string.IsNullOrEmpty(itens[i].Observacao))
					{
						graphics.DrawString("INFORMAÇÕES ADICIONAIS", boldEight, Brushes.Black, 5, AddOffset(25));
						graphics.DrawString(itens[i].Observacao, regularItens, Brushes.Black, 5, AddOffset(15));
					}

				}
				EqualizeOffsetYToOffset();
			}

			// The materialised rows, with any folded prices, remain in _itens, and ImprimirTotal
			// sums them.
			_itens = lista;
		}
		/// <summary>
		/// Estimates the wrapped height from the character count, not from the measured width. Up
		/// to 31 characters gives one font height, 32 to 59 two, 60 to 89 three, and 90 or more
		/// four; for example, a 65-character text returns 3 * fonte.Height. A null texto throws.
		/// </summary>
		int DefinirAlturaTexto(string texto, Font fonte)
		{
			if (texto.Length > 31 && texto.Length < 60)
			{
				return fonte.Height * 2;
			}
			if (texto.Length >= 60 && texto.Length < 90)
			{
				return fonte.Height * 3;
			}
			if (texto.Length >= 90)
			{
				return fonte.Height * 4;
			}

			return fonte.Height;
		}
		/// <summary>
		/// Uses the same length bands as DefinirAlturaTexto but advances the Y offset by 15 per
		/// extra line (15, 30 or 45). A single line adds 0.
		/// </summary>
		void DefinirGapYQuebra(string texto)
		{
			if (texto.Length > 31 && texto.Length < 60)
			{
				AddOffsetY(15);
				return;
			}
			if (texto.Length >= 60 && texto.Length < 90)
			{
				AddOffsetY(30);
				return;
			}
			if (texto.Length >= 90)
			{
				AddOffsetY(45);
				return;
			}

			AddOffsetY(0);
		}
		/// <summary>
		/// Uses the same length bands but advances AddOffset by 10 per extra line (10, 20 or 30),
		/// so the quantity line after an item name clears a wrapped name.
		/// </summary>
		void DefinirGapQuebra(string texto)
		{
			if (texto.Length > 31 && texto.Length < 60)
			{
				AddOffset(10);
				return;
			}
			if (texto.Length >= 60 && texto.Length < 90)
			{
				AddOffset(20);
				return;
			}
			if (texto.Length >= 90)
			{
				AddOffset(30);
				return;
			}
			AddOffset(0);
		}

		#region IDisposable Support
		private bool _disposedValue = false;        // Para detectar chamadas redundantes
		/// <summary>
		/// Handle created over IntPtr.Zero and owned by this instance, released in Dispose.
		/// </summary>
		private SafeHandle _safeHandle = new Microsoft.Win32.SafeHandles.SafeFileHandle(IntPtr.Zero, true);

		/// <summary>
		/// The first call with disposing true releases and clears the handle. _disposedValue makes
		/// every later call skip that part, while base.Dispose runs on every call.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!_disposedValue)
			{
				if (disposing)
				{
					_safeHandle?.Dispose();
					_safeHandle = null;
				}

				_disposedValue = true;
			}

			base.Dispose(disposing);
		}
		#endregion

	}
}
