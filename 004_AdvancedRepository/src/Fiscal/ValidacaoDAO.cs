/*
 * Builds a list of ValidacaoFiscal entries describing what is still missing before fiscal use. It
 * runs in two independent blocks. The first checks the global Configuracao values and adds at most
 * one "Configurações" entry, with Registro 1, whose Descricao joins every missing item, each
 * followed by "; ". The second queries goods with missing fiscal fields and adds one "Mercadorias"
 * entry for each row, keyed by the goods code. An error in the query is passed to RecuperarErro,
 * and whatever was collected so far is still returned.
 */
using Advanced.Domain.Entities;
using Advanced.Domain.Entities.Fiscal;
using Advanced.Functions;
using System;
using System.Collections.Generic;
using System.Data;

namespace Advanced.Repository.Fiscal
{
    using static global::Advanced.Domain.Entities.Parametros;
    public class ValidacoesFiscaisDAO
    {
        public static List<ValidacaoFiscal> Listar()
        {
            List<ValidacaoFiscal> resultado = new List<ValidacaoFiscal>();

            {
                // Each failed check below appends its message to Descricao, so several gaps
                // accumulate in a single entry instead of producing separate entries.
                ValidacaoFiscal validacaoFiscal = new ValidacaoFiscal { Tipo = "Configurações", Registro = 1 };
                if (string.IsNullOrWhiteSpace(Configuracao.DiretorioEsquemasValidacao))
                    validacaoFiscal.Descricao += "Diretório dos esquemas de validação não configurado; ";
                if (string.IsNullOrWhiteSpace(Configuracao.CidadePadrao.Estado))
                    validacaoFiscal.Descricao += "Estado não configurado; ";
                if (string.IsNullOrWhiteSpace(((ConfiguracaoMin)Configuracao).CpfCnpjCliente))
                    validacaoFiscal.Descricao += "CPF/CNPJ não configurado; ";
                if (string.IsNullOrWhiteSpace(Configuracao.NomeCertificado))
                    validacaoFiscal.Descricao += "Certificado não selecionado; ";
                if (string.IsNullOrWhiteSpace(Configuracao.CSCToken))
                    validacaoFiscal.Descricao += "CSC Token não configurado; ";
                if (string.IsNullOrWhiteSpace(Configuracao.IDToken))
                    validacaoFiscal.Descricao += "ID CSC Token não configurado; ";
                // The IBGE code is numeric, so it counts as missing when it is zero rather than
                // when it is blank.
                if (Configuracao.CidadePadrao.CodigoIBGE == 0)
                    validacaoFiscal.Descricao += "Código IBGE não configurado; ";
                if (string.IsNullOrWhiteSpace(Configuracao.RazaoSocial))
                    validacaoFiscal.Descricao += "Razão Social não configurada; ";
                if (string.IsNullOrWhiteSpace(Configuracao.NomeCliente))
                    validacaoFiscal.Descricao += "Nome fantasia não configurado; ";
                if (string.IsNullOrWhiteSpace(Configuracao.Endereco))
                    validacaoFiscal.Descricao += "Endereço não configurado; ";
                if (string.IsNullOrWhiteSpace(Configuracao.Numero))
                    validacaoFiscal.Descricao += "Numéro não configurado; ";
                if (string.IsNullOrWhiteSpace(Configuracao.Bairro))
                    validacaoFiscal.Descricao += "Bairro não configurado; ";
                if (string.IsNullOrWhiteSpace(Configuracao.CidadePadrao.NomeCidade))
                    validacaoFiscal.Descricao += "Nome da cidade não configurado; ";
                if (string.IsNullOrWhiteSpace(Configuracao.CEP))
                    validacaoFiscal.Descricao += "CEP não configurado; ";
                if (string.IsNullOrWhiteSpace(Configuracao.Telefone))
                    validacaoFiscal.Descricao += "Telefone não configurado; ";
                if (string.IsNullOrWhiteSpace(Configuracao.InscricaoEstadual))
                    validacaoFiscal.Descricao += "Inscrição Estadual não configurada; ";

                // The entry is added only when at least one check failed; a complete configuration
                // contributes nothing to the result.
                if (!string.IsNullOrWhiteSpace(validacaoFiscal.Descricao))
                    resultado.Add(validacaoFiscal);
            }

            {
                // Selects goods that are not deleted and have an empty CEST, unit or NCM, or a
                // fiscal group of 0. The INNER JOIN drops goods whose RegistroCategoria matches no
                // Categorias row, so these are never reported.
                string commandText = @"SELECT m.CodigoMercadoria, m.NomeMercadoria, m.CEST, m.RegistroUnidade, m.NCM, m.RegistroGrupoFiscal 
                            FROM Mercadorias m
                            INNER JOIN Categorias c ON c.CodigoCategoria = m.RegistroCategoria
                            WHERE (m.CEST = '' OR m.RegistroUnidade = '' OR m.NCM = '' OR m.RegistroGrupoFiscal = 0) AND m.DataHoraExclusao is null";
                try
                {
                    DataTable dataTable = (DataTable)Connection.ExecutarComando(commandText, Connection.TipoComando.ExecuteDataTable, false);
                    foreach (DataRow dr in dataTable.Rows)
                    {
                        // Registro holds the goods code here, whereas the configuration entry uses
                        // the fixed value 1.
                        ValidacaoFiscal validacaoFiscal = new ValidacaoFiscal
                        {
                            Tipo = "Mercadorias",
                            Registro = dr["CodigoMercadoria"].ToString().IsInt()
                        };
                        if (string.IsNullOrWhiteSpace(dr["CEST"].ToString()))
                            validacaoFiscal.Descricao += "CEST não preenchido; ";
                        if (string.IsNullOrWhiteSpace(dr["RegistroUnidade"].ToString()))
                            validacaoFiscal.Descricao += "Unidade não preenchida; ";
                        if (string.IsNullOrWhiteSpace(dr["NCM"].ToString()))
                            validacaoFiscal.Descricao += "NCM não preenchido; ";
                        // Example: a row with CEST '' and RegistroGrupoFiscal 0 gets "CEST não
                        // preenchido; Grupo fiscal não preenchido; ".
                        if (dr["RegistroGrupoFiscal"].ToString().IsInt() == 0)
                            validacaoFiscal.Descricao += "Grupo fiscal não preenchido; ";
                        // Every row returned by the query is added, because the WHERE clause
                        // already guarantees that at least one condition failed.
                        resultado.Add(validacaoFiscal);
                    }
                }
                catch (Exception ex)
                {
                    // The configuration entry and any goods added before the failure stay in
                    // resultado.
                    Functions.Auxiliar.RecuperarErro(ex, true);
                }
            }

            return resultado;
        }
    }
}
