/*
 * Lists the XML invoice files given in Arquivos in a grid and imports the ones not yet recorded as
 * stock entries. On load, each existing file is parsed into an Entrada. Parses that yield
 * CodigoEntrada 0 are dropped, and entries whose NF key already exists in the entries table are
 * flagged IsExcluido. Import, started by the button or F6, re-parses the files and skips the same
 * cases. It then assigns the default purchase operation, resolves or creates the supplier by
 * CpfCnpj, and saves each entry. Arquivos must be assigned before the window loads.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Advanced.Functions;
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Estoque;
using Advanced.Repository;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Estoque;

namespace Advanced.View.Estoque
{
    using static global::Advanced.Domain.Entities.Parametros;
    public partial class EntradaXMLsWindow
    {
        /// <summary>
        /// Both loops enumerate this array, so it must be non-null. Paths that no longer exist are
        /// skipped without notice.
        /// </summary>
        public string[] Arquivos { get; set; }

        public EntradaXMLsWindow()
        {
            InitializeComponent();
        }

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // The return keeps Escape from reaching the F6 check after the window closes.
            if (e.Key.Equals(Key.Escape))
            {
                Close();
                return;
            }

            if (e.Key.Equals(Key.F6))
            {
                Importar();
            }
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ListarRegistros();
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnImportar_Click(object sender, RoutedEventArgs e)
        {
            Importar();
        }

        #region Funções

        private void ListarRegistros()
        {
            List<Entrada> lista = new List<Entrada>();
            foreach (string arquivo in Arquivos)
            {
                if (File.Exists(arquivo))
                {
                    Entrada entrada = EntradasDAO.AbrirXMLEntrada(arquivo);

                    // A zero CodigoEntrada from the parser means the file gave no usable entry, so
                    // it is left out of both the grid and the import.
                    if (entrada.CodigoEntrada.Equals(0))
                    {
                        continue;
                    }

                    // Only a non-blank key can be checked for duplicates, so entries without one
                    // always appear as new.
                    if (!entrada.NF.Chave.Trim().Equals(string.Empty))
                    {
                        // A nonzero result means a row with this Chave exists. The entry is
                        // flagged rather than removed so the grid still shows it.
                        if (!Connection.VerificarExistenciaRegistro(EntradasDAO.NomeTabela, "CodigoEntrada", new Dictionary<string, object> { { "Chave", entrada.NF.Chave } }, false).Equals(0))
                        {
                            entrada.IsExcluido = true;
                        }
                    }

                    lista.Add(entrada);
                }
            }

            dgRegistros.ItemsSource = lista;
        }

        private void Importar()
        {
            if (!Auxiliar.ExibirMensagem("Confirma importar todas as notas de entradas que ainda não foram importadas?", Title, MessageBoxTipo.YesNo, MessageBoxImagem.Interrogacao))
            {
                return;
            }

            int quantidadeImportada = 0;

            // The files are read again instead of reusing the grid list, so duplicates are judged
            // against the database as it is at import time.
            foreach (string arquivo in Arquivos)
            {
                if (File.Exists(arquivo))
                {
                    Entrada entrada = EntradasDAO.AbrirXMLEntrada(arquivo);

                    if (entrada.CodigoEntrada.Equals(0))
                    {
                        continue;
                    }

                    if (!entrada.NF.Chave.Trim().Equals(string.Empty))
                    {
                        Dictionary<string, object> filtroPesquisa = new Dictionary<string, object> { { "Chave", entrada.NF.Chave } };

                        if (!Connection.VerificarExistenciaRegistro(EntradasDAO.NomeTabela, "CodigoEntrada", filtroPesquisa, false).Equals(0))
                        {
                            // An already imported note is skipped and not counted.
                            continue;
                        }
                    }

                    entrada.Operacao = Configuracao.OperacaoPadraoCompra;

                    if (!entrada.NF.Entidade.CpfCnpj.Trim().Equals(string.Empty))
                    {
                        // Punctuation is stripped, so "12.345.678/0001-95" is searched as
                        // "12345678000195".
                        Dictionary<string, object> filtroPesquisa = new Dictionary<string, object> { { "CpfCnpj", entrada.NF.Entidade.CpfCnpj.Replace(".", string.Empty).Replace("-", string.Empty).Replace("/", string.Empty) } };

                        // A zero result means no supplier matched, so one is created from the XML
                        // data. With a blank CpfCnpj the entity code is left as parsed.
                        entrada.Entidade.CodigoEntidade = Connection.VerificarExistenciaRegistro(EntidadesDAO.NomeTabela, "CodigoEntidade", filtroPesquisa, false);

                        if (entrada.Entidade.CodigoEntidade.Equals(0))
                        {
                            entrada.Entidade.CodigoEntidade = EntradasDAO.CriarFornecedorXML(entrada);
                        }
                    }

                    // The nonzero value from parsing only served as the load check. It is replaced
                    // by the code the save returns, and 0 there counts as not saved.
                    entrada.CodigoEntrada = 0;

                    entrada.CodigoEntrada = EntradasDAO.GravarImportacaoXML(entrada);

                    if (!entrada.CodigoEntrada.Equals(0))
                    {
                        quantidadeImportada++;
                    }
                }
            }

            Auxiliar.ExibirMensagem($"Quantidade de entradas criadas: {quantidadeImportada}", Title, MessageBoxTipo.OK);

            // This is set whenever the user confirmed, even if nothing was imported.
            DialogResult = true;
        }

        #endregion
    }
}
