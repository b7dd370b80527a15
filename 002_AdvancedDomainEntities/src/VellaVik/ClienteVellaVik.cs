/*
 * Customer contact for an order: the name, an optional address reference, a phone and a mobile
 * number.
 */
using System;

namespace Advanced.Domain.Entities.VellaVik
{
    public class ClienteVellaVik
    {
        public String NomeCliente { get; set; }
        public int? RegistroEndereco { get; set; }
        public String Telefone { get; set; }
        public String Celular { get; set; }
    }
}
