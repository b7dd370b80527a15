/*
 * Draws a ticket for one order item onto a Graphics surface. It first prints centered header
 * lines: the optional ticket password, the client name, the CPF or CNPJ, the print time and a
 * same-day validity notice. It then prints the item's grouping name in bold. The top of each line
 * comes from the value returned by the base class's AddOffsetY, so the calls must stay in their
 * current order. The box for the name grows taller as the text gets longer, through
 * DefinirAlturaTexto.
 */
using System;
using System.Drawing;
using Advanced.Domain.Entities;
using static Advanced.Domain.Entities.Vendas.Pedido;

namespace Advanced.Repository.PrinterService.Ticket
{
	public class TicketPadrao : ImpressaoBase
	{

		/// <summary>
		/// Item whose NomeMercadoriaAgrupamento is printed as the ticket's main line.
		/// </summary>
		private readonly Item _itemTicket;

		public TicketPadrao(Item item) : base(false, "Arial", 1)
		{
			_itemTicket = item;
		}

		public void ImprimirTicket(Graphics graphics)
		{
			if (!String.IsNullOrWhiteSpace(Parametros.Configuracao.SenhaTickets))
			{
				// Drawn only when a ticket password is configured; otherwise the client name is
				// the first line printed.
				graphics.DrawString(Parametros.Configuracao.SenhaTickets, ticket13b, Brushes.Black, new RectangleF(0, AddOffsetY(0), pageWidth, ticket13b.Height), formartCenter);
			}
			graphics.DrawString(Parametros.Configuracao.NomeCliente, ticket10b, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, ticket10b.Height), formartCenter);
			// The label is chosen by the document's length: 14 characters gives "CNPJ: …", and any
			// other length, such as 11, gives "CPF: …". CpfCnpjCliente must be non-null, because
			// its Length is read.
			graphics.DrawString((Parametros.Configuracao.CpfCnpjCliente.Length == 14 ? "CNPJ" : "CPF") + ": " + Parametros.Configuracao.CpfCnpjCliente, ticket10b, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, ticket10b.Height), formartCenter);
			graphics.DrawString($"IMPRESSO EM {DateTime.Now}", ticket10, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, ticket10.Height), formartCenter);
			graphics.DrawString("SOMENTE VÁLIDO PARA ESSE DIA", ticket10, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, ticket10.Height), formartCenter);

			// The return value is discarded; the call only moves the vertical offset before the
			// name line.
			AddOffsetY(15);
			// The rectangle height must fit the wrapped name. For example, a 45-character name
			// gets twice the font height, so both wrapped lines are visible inside the centered
			// box.
			var alturaTexto = DefinirAlturaTexto(_itemTicket.NomeMercadoriaAgrupamento, ticket13b);
			graphics.DrawString(_itemTicket.NomeMercadoriaAgrupamento, ticket13b, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, alturaTexto), formartCenter);
			graphics.DrawString(string.Empty, ticket13b, Brushes.Black, new RectangleF(0, AddOffsetY(15), pageWidth, ticket13b.Height*2), formartCenter);
		}
		
		
		private float AddHeight(string item, Font font)
		{
			if (item.Length >= 95)
			{
				return font.Height * 5;
			}

			if (item.Length > 65 && item.Length < 95)
			{
				return font.Height * 4;
			}

			if (item.Length >= 30 && item.Length < 65)
			{
				return font.Height * 3;
			}

			return font.Height * 2;
		}

		/// <summary>
		/// Maps a character count to a number of text lines times the font height: 32–59 characters
		/// give 2 lines, 60–89 give 3 and 90 or more give 4. Anything up to 31 characters,
		/// including an empty string, gets 1 line.
		/// </summary>
		private int DefinirAlturaTexto(string texto, Font fonte)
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
			
			return fonte.Height * 1;
		}
		
		private void DefinirOffsetPorAltura(float altura)
		{
			if (altura <= 0)
			{
				return;
			}

			if (altura >= 95)
			{
				AddOffset(100);
			}
			else if (altura > 65 && altura < 95)
			{
				AddOffset(75);
			}
			else if (altura >= 30 && altura < 65)
			{
				AddOffset(25);
			}
			else
			{
				AddOffset(10);
			}
		}

		private void DefinirGapYQuebra(string texto)
		{
			if (texto.Length > 31 && texto.Length < 60)
			{
				AddOffsetY(15);
			}
			else if (texto.Length >= 60 && texto.Length < 90)
			{
				AddOffsetY(30);
			}
			else if (texto.Length >= 90)
			{
				AddOffsetY(45);
			}
			else
			{
				AddOffsetY(0);
			}
		}

		private void DefinirGapQuebra(string texto)
		{
			if (texto.Length > 31 && texto.Length < 60)
			{
				AddOffset(15);
			}
			else if (texto.Length >= 60 && texto.Length < 90)
			{
				AddOffset(30);
			}
			else if (texto.Length >= 90)
			{
				AddOffset(45);
			}
			else
			{
				AddOffset(0);
			}
		}

	}

}
