using System;
using System.ComponentModel.DataAnnotations;
using Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Vendas
{
    public class SenhaTickets
    {
        [CampoBD("DataSenha", TipoCampo.Date, "", chave: true, notNull: false, auto_incrementavel: false)]
        public DateTime DataSenha { get; set; } = DateTime.MinValue;

        [CampoBD("Senha", TipoCampo.String, "100", chave: false, notNull: false, auto_incrementavel: false)]
        public string Senha { get; set; } = string.Empty;
    }
}
