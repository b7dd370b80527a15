/*
 * Stores a ticket password per date. CampoBD maps DataSenha as the primary-key Date column and
 * Senha as a nullable String column whose size argument is "100".
 */
using System;
using System.ComponentModel.DataAnnotations;
using static Advanced.Domain.Entities.Atributos;

namespace Advanced.Domain.Entities.Vendas
{
    public class SenhaTickets
    {
        [CampoBD("DataSenha", TipoCampo.Date, "", isPrimaryKey: true, isNulo: true, isAutoIncrement: false)]
        public DateTime DataSenha { get; set; } = DateTime.MinValue;

        [CampoBD("Senha", TipoCampo.String, "100", isPrimaryKey: false, isNulo: true, isAutoIncrement: false)]
        public string Senha { get; set; } = string.Empty;
    }
}
