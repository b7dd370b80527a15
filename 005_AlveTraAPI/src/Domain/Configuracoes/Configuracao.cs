namespace AlveTra.API.Domain.Configuracoes
{
    /// <summary>
    /// Settings record read as plain data. Every is-prefixed member is an int, not a bool, so
    /// callers compare numbers. The class sets no defaults beyond empty strings.
    /// </summary>
    public class Configuracao
    {
        /// <summary>
        /// Nothing here keeps ComandaInicial at or below ComandaFinal. Any ordering is up to the
        /// code that fills or reads them.
        /// </summary>
        public int ComandaInicial { get; set; }
        public int ComandaFinal { get; set; }
        
        public int RegistroTabelaPrecoPadrao { get; set; }
        public int isSolicitarNomeClienteComanda { get; set; }
        public int isUtilizarCodigoPesquisa { get; set; }
        public int isUtilizarInfoMercadoriaAdicional { get; set; }
        public int TempoExclusaoItemMobile { get; set; }
        public int isUtilizarNomeMesa { get; set; }
        public int isUtilizarNovasComandas { get; set; }
        public int RegistroBalanca { get; set; }
        public int RegistroMercadoriaSelfService { get; set; }
        public int isUtilizarBalcao { get; set; }
        /// <summary>
        /// Bairro carries its own ValorTaxaEntregaDelivery, documented there as an additional
        /// neighbourhood fee.
        /// </summary>
        public decimal TaxaEntregaDelivery { get; set; }
        public int isUtilizarClienteLocal { get; set; }
        public int isExibirInicialClienteComandas { get; set; }
        public int isUtilizarComandaGarcom { get; set; }

        public int isUtilizarTickets { get; set; }
        public string NomeCliente { get; set; } = string.Empty;
        public string VersaoServidor { get; set; } = string.Empty;
        public decimal CouvertArtistico { get; set; }

        public int CodigoEmpresaAlimentare { get; set; }

        /* Uso da nota fiscal */
        public int isUtilizarNFCe { get; set; }
        public int isExibirPerguntaImpressaoDANFCe { get; set; }
        public int isBloquearComandaImpressaoConferencia { get; set; }

        /* Debug */
        public int isDebug { get; set; }

        /* 
            Determina se deve considerar o grupo de categorias das mercadorias para a impressão
            consideraGrupoCatPro = '1' - considera sim o grupo para a impressão
            consideraGrupoCatPro = '0' - não considera e imprime categoria por categoria
        */
        public int ConsiderarGrupoCategoria { get; set; }

        /// <summary>
        /// Held as text with no initializer, unlike the decimal TaxaGarcom on Comanda, so it must
        /// be parsed before use.
        /// </summary>
        public string TaxaGarcom { get; set; }

        /*
            Configuração para controlar se a conferência de delivery é enviada para a impressora assim que o cliente finaliza
            o pedido ou então ele só vai ser impresso quando tiver alguma alteração de status no pedido
        */
        public int ImprimirConferenciaDeliveryAutomaticamente { get; set; }

        public int isCopiarInfoItens { get; set; }
    }
}
