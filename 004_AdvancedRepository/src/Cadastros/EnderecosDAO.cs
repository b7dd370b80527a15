/*
 * Reads and writes rows of the Enderecos table and turns them into Endereco objects. Every query
 * starts from the shared Campos fragment, which already holds the column list, the FROM clause and
 * two LEFT JOINs, so callers append only WHERE and ORDER BY text. Each returned row then goes
 * through Definir. An address counts as principal when the joined Entidades row points at it
 * through RegistroEndereco, the column that EntidadesDAO.DefinirEnderecoPrincipalEntidade writes.
 * Read methods report exceptions through Auxiliar.RecuperarErro and still hand back a list or an
 * Endereco object, never null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Advanced.Repository.Cadastros
{
    using Advanced = global::Advanced;
    public class EnderecosDAO
    {
        /// <summary>
        /// Must stay declared above Campos: static initializers run in textual order, so Campos
        /// would otherwise interpolate a null table name.
        /// </summary>
        public static string NomeTabela { get; } = "Enderecos";
        /// <summary>
        /// Ends after the JOIN clauses with no WHERE, so every query written as SELECT {Campos}
        /// WHERE ... gets the address columns, the city name, state and IBGE code, and the
        /// CodigoEntidade of any entity whose RegistroEndereco equals this CodigoEndereco. That
        /// value is null when no entity points here, and there is one row per entity when several
        /// do.
        /// </summary>
        static string Campos { get; } = $"{NomeTabela}.*,\r\n" +
                    $"{CidadesDAO.NomeTabela}.{"NomeCidade"}, {CidadesDAO.NomeTabela}.{"Estado"}, {CidadesDAO.NomeTabela}.{"CodigoIBGE"},\r\n" +
                                                           $"{EntidadesDAO.NomeTabela}.{"CodigoEntidade"}\r\n" +
                 $"FROM {NomeTabela}\r\n" +
                 $"LEFT JOIN {CidadesDAO.NomeTabela}\r\n" +
                                $"\tON {CidadesDAO.NomeTabela}.{"CodigoCidade"} = {NomeTabela}.Registro{"Cidade"}\r\n" +
                 $"LEFT JOIN {EntidadesDAO.NomeTabela}\r\n" +
                                $"\tON {EntidadesDAO.NomeTabela}.Registro{"Endereco"} = {NomeTabela}.{"CodigoEndereco"}";


        /// <summary>
        /// Builds an Endereco from a row of a Campos query. Cidade is filled from RegistroCidade
        /// plus the joined city columns. Entidade.CodigoEntidade comes from RegistroEntidade, the
        /// owner, and not from the joined CodigoEntidade that callers compare for isPrincipal.
        /// CodigoVerificacao receives the same CodigoEndereco value as CodigoEndereco.
        /// </summary>
        private static Advanced.Domain.Entities.Cadastros.Endereco Definir(DataRow dr)
        {
            Advanced.Domain.Entities.Cadastros.Endereco endereco = new Advanced.Domain.Entities.Cadastros.Endereco()
            {
                CodigoVerificacao = Functions.Auxiliar.IsInt(dr[$"Codigo{"Endereco"}"].ToString()),
                CodigoEndereco = Functions.Auxiliar.IsInt(dr[$"Codigo{"Endereco"}"].ToString()),
                NomeEndereco = dr[$"Nome{"Endereco"}"].ToString(),
                Bairro = dr[$"Bairro"].ToString(),
                Numero = dr[$"Numero"].ToString(),
                Complemento = dr[$"Complemento"].ToString(),
                CEP = dr[$"CEP"].ToString(),
                Cidade = new Advanced.Domain.Entities.Cadastros.Cidade()
                {
                    CodigoCidade = Functions.Auxiliar.IsInt(dr[$"Registro{"Cidade"}"].ToString()),
                    NomeCidade = dr[$"Nome{"Cidade"}"].ToString(),
                    Estado = dr[$"{"Estado"}"].ToString(),
                    CodigoIBGE = Functions.Auxiliar.IsInt(dr["CodigoIBGE"].ToString()),
                },
                RegistroEnderecoZTR = Functions.Auxiliar.IsInt(dr["RegistroEnderecoZTR"].ToString()),
                CobrarTaxaEntrega = Functions.Auxiliar.IsBool(dr["CobrarTaxaEntrega"].ToString()),
                Entidade = new Advanced.Domain.Entities.Cadastros.EntidadeMin()
                {
                    CodigoEntidade = Domain.Entities.Utils.Extensions.DataExtension.GetDataRowProperty<int>(dr, $"Registro{"Entidade"}")
                }
            };

            return endereco;
        }

        /// <summary>
        /// Saves one address. dicParam names the key column CodigoEndereco and its value, and
        /// dicGravar holds the columns to write. Both go to Connection.GravarRegistro, with true in
        /// the slot that EntidadesDAO.Gravar fills from isGravarLog. model.Cidade and
        /// model.Entidade must be non-null, because their codes are read here.
        /// </summary>
        public static bool Gravar(Advanced.Domain.Entities.Cadastros.Endereco model)
        {
            Dictionary<string, object> dicParam = new Dictionary<string, object>()
            {
                { $"Codigo{"Endereco"}", model.CodigoEndereco }
            };
            // NomeEndereco goes through Auxiliar.QuebrarTexto with 100, as EntidadesDAO.Gravar
            // does for NomeEntidade.
            Dictionary<string, object> dicGravar = new Dictionary<string, object>()
            {
                { $"Nome{"Endereco"}" , Functions.Auxiliar.QuebrarTexto(model.NomeEndereco,100) },
                { $"Bairro" , model.Bairro },
                { $"Registro{"Cidade"}" , model.Cidade.CodigoCidade },
                { $"CEP" , model.CEP },
                { $"Complemento" , model.Complemento },
                { $"Numero" , model.Numero },
                { $"Registro{"Entidade"}" , model.Entidade.CodigoEntidade },
                { $"RegistroEnderecoZTR" , model.RegistroEnderecoZTR },
                { $"CobrarTaxaEntrega" , model.CobrarTaxaEntrega },
            };
            return Repository.Connection.GravarRegistro(NomeTabela, dicParam, dicGravar, true);
        }
        /// <summary>
        /// Deletes by CodigoEndereco alone; no other model field is read.
        /// </summary>
        public static bool Excluir(Advanced.Domain.Entities.Cadastros.Endereco model)
        {
            Dictionary<string, object> dicParam = new Dictionary<string, object>()
            {
                { $"Codigo{"Endereco"}", model.CodigoEndereco }
            };
            return Repository.Connection.ExcluirRegistro(NomeTabela, dicParam, true);
        }

        /// <summary>
        /// Lists the addresses owned by the entity through RegistroEntidade, highest code first,
        /// and flags the principal one.
        /// </summary>
        public static List<Advanced.Domain.Entities.Cadastros.Endereco> ListarPorEntidade(Advanced.Domain.Entities.Cadastros.Entidade entidade)
        {
            List<Advanced.Domain.Entities.Cadastros.Endereco> lstEnderecos = new List<Advanced.Domain.Entities.Cadastros.Endereco>();

            string comando = $"SELECT {Campos} WHERE {NomeTabela}.Registro{"Entidade"} = {entidade.CodigoEntidade} ORDER BY {NomeTabela}.{"CodigoEndereco"} DESC";

            try
            {
                DataTable dt = (DataTable)Repository.Connection.ExecutarComando(comando, Advanced.Repository.Connection.TipoComando.ExecuteDataTable, false);

                foreach (DataRow dr in dt.Rows)
                {
                    Advanced.Domain.Entities.Cadastros.Endereco endereco = Definir(dr);
                    // True when the joined Entidades row, matched through its RegistroEndereco, is
                    // this same entity, meaning the entity points at this address as its
                    // principal.
                    endereco.isPrincipal = entidade.CodigoEntidade == Domain.Entities.Utils.Extensions.DataExtension.GetDataRowProperty<int>(dr, "CodigoEntidade");
                                        
                    lstEnderecos.Add(endereco);
                }

                // Fallback when none of the entity's addresses is flagged: the first item is
                // marked, and the DESC order makes that the highest CodigoEndereco. Example: codes
                // 9, 4 and 2 with no match leave 9 as principal. An empty list stays empty.
                if (!lstEnderecos.Any(x => x.isPrincipal))
                {
                    // Select mutates the same Endereco objects; ToList only rebuilds the list
                    // around them.
                    lstEnderecos = lstEnderecos.Select((x, i) =>
                    {
                        if (i == 0)
                            x.isPrincipal = true;

                        return x;
                    }).ToList();
                }
            }
            catch (Exception ex)
            {
                // On failure the error is reported and whatever rows were already added are
                // returned.
                Advanced.Functions.Auxiliar.RecuperarErro(ex, true);
            }
            return lstEnderecos;
        }

        /// <summary>
        /// Returns each distinct pair of NomeEndereco and Bairro across the whole table, regardless
        /// of entity. Only those two properties are filled, so a street name appears once per
        /// bairro it occurs in.
        /// </summary>
        public static List<Advanced.Domain.Entities.Cadastros.Endereco> ListarLogradouros()
        {
            List<Advanced.Domain.Entities.Cadastros.Endereco> lstEnderecos = new List<Advanced.Domain.Entities.Cadastros.Endereco>();


            string comando = $"SELECT DISTINCT(e.NomeEndereco) AS NomeEndereco, e.Bairro FROM " +
                $" {NomeTabela} AS e"; 

            try
            {
                DataTable dt = (DataTable)Repository.Connection.ExecutarComando(comando, Advanced.Repository.Connection.TipoComando.ExecuteDataTable, false);

                foreach (DataRow dr in dt.Rows)
                {
                    Advanced.Domain.Entities.Cadastros.Endereco endereco = new Advanced.Domain.Entities.Cadastros.Endereco()
                    {
                        NomeEndereco = dr["NomeEndereco"].ToString(),
                        Bairro = dr["Bairro"].ToString()
                    };

                    lstEnderecos.Add(endereco);
                }
                
            }
            catch (Exception ex)
            {
                Advanced.Functions.Auxiliar.RecuperarErro(ex, true);
            }
            return lstEnderecos;
        }

        /// <summary>
        /// Fetches an address of the entity that some Entidades row names through RegistroEndereco;
        /// the extra INNER JOIN drops addresses that no entity points at.
        /// </summary>
        public static Advanced.Domain.Entities.Cadastros.Endereco RecuperarPrincipalPorEntidade(int codigoEntidade)
        {
            Advanced.Domain.Entities.Cadastros.Endereco endereco = new Advanced.Domain.Entities.Cadastros.Endereco();
            string comando = $"SELECT {Campos}\r\n" +
                $"\t\t\t\tINNER JOIN Entidades Ent ON Ent.RegistroEndereco = Codigo{"Endereco"}\r\n" +
                $"\t\t\t\tWHERE {NomeTabela}.Registro{"Entidade"} = {codigoEntidade}\r\n" +
                $"\t\t\t\tORDER BY {NomeTabela}.{"CodigoEndereco"} DESC";

            try
            {
                DataTable dt = (DataTable)Repository.Connection.ExecutarComando(comando, Advanced.Repository.Connection.TipoComando.ExecuteDataTable, false);

                // Each row overwrites the previous one, so under the DESC order the last row, the
                // lowest CodigoEndereco, is returned. With no rows, the empty Endereco created at
                // the start is returned.
                foreach (DataRow dr in dt.Rows)
                {
                    endereco = Definir(dr);
                    // isPrincipal is true only when the entity joined through the LEFT JOIN in
                    // Campos is the requested one.
                    endereco.isPrincipal = Domain.Entities.Utils.Extensions.DataExtension.GetDataRowProperty<int>(dr, "CodigoEntidade") == codigoEntidade;
                }

            }
            catch (Exception ex)
            {
                Advanced.Functions.Auxiliar.RecuperarErro(ex, true);
            }
            return endereco;
        }

        /// <summary>
        /// Looks up one address by CodigoEndereco. The result is never null: no row, or an
        /// exception, yields a new empty Endereco.
        /// </summary>
        public static Advanced.Domain.Entities.Cadastros.Endereco Recuperar(int codigoEndereco)
        {

            try
            {
                string comando = $"SELECT {Campos}\r\n" +
                $"LEFT JOIN Entidades Ent ON Codigo{"Endereco"} = Ent.RegistroEndereco\r\n" +
                $"WHERE {NomeTabela}.Codigo{"Endereco"} = {codigoEndereco}\r\n" +
                $"ORDER BY {NomeTabela}.{"CodigoEndereco"} DESC";

                // FirstOrDefault keeps the first row, which matters when the two joins to
                // Entidades return more than one row for the same address.
                return ((DataTable)Repository.Connection.ExecutarComando(comando, Advanced.Repository.Connection.TipoComando.ExecuteDataTable, false))
                    .Rows.Cast<DataRow>()
                    .Select(dr => Definir(dr))
                    .FirstOrDefault() ?? new Domain.Entities.Cadastros.Endereco();
            }
            catch (Exception ex)
            {
                Advanced.Functions.Auxiliar.RecuperarErro(ex, true);
                return new Domain.Entities.Cadastros.Endereco();
            }
        }

        /// <summary>
        /// Finds the address whose RegistroEnderecoZTR equals the given code. Only the first row is
        /// mapped, and with no ORDER BY the database decides which row comes first when several
        /// match.
        /// </summary>
        public static Advanced.Domain.Entities.Cadastros.Endereco RecuperarZTR(int codigoEnderecoZTR)
        {
            Advanced.Domain.Entities.Cadastros.Endereco endereco = new Advanced.Domain.Entities.Cadastros.Endereco();
            string comando = $"SELECT {Campos} WHERE {NomeTabela}.{"RegistroEnderecoZTR"} = {codigoEnderecoZTR}";

            try
            {
                DataTable dt = (DataTable)Repository.Connection.ExecutarComando(comando, Advanced.Repository.Connection.TipoComando.ExecuteDataTable, false);
                if (dt.Rows.Count > 0)
                {
                    endereco = Definir(dt.Rows[0]);
                }
            }
            catch (Exception ex)
            {
                Advanced.Functions.Auxiliar.RecuperarErro(ex, true);
            }
            return endereco;
        }
    }
}
