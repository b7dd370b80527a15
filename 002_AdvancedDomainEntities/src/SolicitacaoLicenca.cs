/*
 * Describes a license request: the company's CNPJ and name, the user, the date, and lists of its
 * users and of its database tables with their sizes. The constructor starts both lists empty.
 */
using System;
using System.Collections.Generic;

namespace Advanced.Domain.Entities
{
    public class SolicitacaoLicenca
    {
        public SolicitacaoLicenca()
        {
            ListaUsuarios = new List<ClienteLicencaUsuarioMin>();
            ListaTabelas = new List<ClienteLicencaTabelaMin>();
        }

        public string CNPJ { get; set; }
        public string NomeLicenciadoCliente { get; set; }
        public string NomeUsuario { get; set; }
        public DateTime DataSolicitacao { get; set; }
        public List<ClienteLicencaUsuarioMin> ListaUsuarios { get; set; }
        public List<ClienteLicencaTabelaMin> ListaTabelas { get; set; }
    }

    public class ClienteLicencaUsuarioMin
    {
        public string Usuario { get; set; }
        public string NomeCompleto { get; set; }
    }

    public class ClienteLicencaTabelaMin
    {
        public string Tabela { get; set; }
        /// <summary>
        /// The row count and sizes are nullable, so a table can be listed without them. Sizes are
        /// in megabytes.
        /// </summary>
        public long? Registros { get; set; }
        public decimal? TamanhoTotalMB { get; set; }
        public decimal? TamanhoUsadoMB { get; set; }
        public decimal? TamanhoLivreMB { get; set; }
    }
}
