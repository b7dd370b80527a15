/*
 * Reads and writes rows of the Cidades table through static methods. Each read builds a SQL
 * string, runs it through Connection.ExecutarComando as a DataTable and maps rows with Definir.
 * Any exception goes to Auxiliar.RecuperarErro and is not rethrown, so a failed read gives the
 * caller an empty list, zero or a blank Cidade. Gravar can first call RecuperarMinPorCodigoIBGE so
 * that an IBGE code already stored is not inserted again.
 */
using Advanced.Domain.Entities.Cadastros;
using Advanced.Functions;
using System;
using System.Collections.Generic;

namespace Advanced.Repository.Cadastros
{
    public class CidadesDAO
    {
        /// <summary>
        /// Table name used to build every query in this class.
        /// </summary>
        public static string NomeTabela { get; } = "Cidades";
        /// <summary>
        /// Holds everything after SELECT, FROM clause included, so callers append WHERE or nothing;
        /// "SELECT " + Campos yields "SELECT Cidades.* FROM Cidades".
        /// </summary>
        private static string Campos { get; } = $"{NomeTabela}.* FROM {NomeTabela}";

        /// <summary>
        /// Maps one row by column name, so the row must carry CodigoCidade, NomeCidade, CodigoIBGE
        /// and Estado; numeric text is converted through Auxiliar.IsInt.
        /// </summary>
        private static Cidade Definir(System.Data.DataRow dr)
        {
            return new Cidade
            {
                CodigoCidade = Auxiliar.IsInt(dr["CodigoCidade"].ToString()),
                NomeCidade = dr["NomeCidade"].ToString(),
                CodigoIBGE = Auxiliar.IsInt(dr["CodigoIBGE"].ToString()),
                Estado = dr["Estado"].ToString()
            };
        }

        /// <summary>
        /// With isExisteCidades true (the default), the IBGE lookup runs first; the write is keyed
        /// on CodigoCidade as criterion, with name, state and IBGE code as the values to store.
        /// </summary>
        public static bool Gravar(Cidade model, bool isExisteCidades = true)
        {
            if (isExisteCidades)
            {
                var cidade = RecuperarMinPorCodigoIBGE(model.CodigoIBGE);
                // A positive code means a row with this IBGE code was found, so success is
                // reported and nothing is written.
                if(cidade.CodigoCidade > 0) return true;
            }
            var alterar = new Dictionary<string, object>
            {
                {"NomeCidade", model.NomeCidade},
                {"Estado", model.Estado},
                {"CodigoIBGE", model.CodigoIBGE}
            };
            var criterio = new Dictionary<string, object>
            {
                {"CodigoCidade", model.CodigoCidade}
            };

            return Connection.GravarRegistro(NomeTabela, criterio, alterar, false, false);
        }

        /// <summary>
        /// Returns every city in the order the database yields them, since no ORDER BY is given.
        /// </summary>
        public static List<Cidade> Listar()
        {
            var lista = new List<Cidade>();
            string SQL = "SELECT " + Campos;

            try
            {
                var dt = (System.Data.DataTable)Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable, false);
                // If mapping throws partway, the catch below lets the rows already added be
                // returned.
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    lista.Add(Definir(dr));
                }
               
            }
            catch (Exception e)
            {
                Auxiliar.RecuperarErro(e);
            }

            return lista;
        }
        public static List<Cidade> Listar(string uf)
        {
            var lista = new List<Cidade>();
            // The state value passes through Connection.At before it is placed in the WHERE
            // clause.
            string SQL = $"SELECT {Campos} WHERE Estado = {Connection.At(uf)}";

            try
            {
                var dt = (System.Data.DataTable)Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable, false);
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    lista.Add(Definir(dr));
                }

            }
            catch (Exception e)
            {
                Auxiliar.RecuperarErro(e);
            }

            return lista;
        }
        /// <summary>
        /// Returns 0 if the count query fails.
        /// </summary>
        public static int MostrarQuantidadeCadastrada()
        {
            var quantidade = 0;
            string SQL = $"SELECT Count(*) AS Quantidade FROM {NomeTabela}";

            try
            {
                var dt = (System.Data.DataTable)Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable, false);
                quantidade = Auxiliar.IsInt(dt.Rows[0]["Quantidade"].ToString());
            }
            catch (Exception e)
            {
                Auxiliar.RecuperarErro(e);
            }

            return quantidade;
        }

        /// <summary>
        /// Matches on the IBGE code and keeps only the first row; with no match or an error the
        /// new, unfilled Cidade is returned.
        /// </summary>
        public static Cidade RecuperarMinPorCodigoIBGE(int codigoIBGE)
        {
            var cidade = new Cidade();
            string SQL = $"SELECT {Campos} WHERE {NomeTabela}.{Cidade.Prop.CodigoIBGE} = {codigoIBGE}";

            try
            {
                var dt = (System.Data.DataTable)Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable, false);

                if (dt.Rows.Count > 0)
                {
                    cidade = Definir(dt.Rows[0]);
                }
            }
            catch (Exception e)
            {
                Auxiliar.RecuperarErro(e);
            }

            return cidade;
        }
        /// <summary>
        /// Looks up by exact name and state together; returns 0 when nothing matches or the query
        /// fails, and the first row when several do.
        /// </summary>
        public static int RecuperarCodigoCidade(string nomeCidade, string estado)
        {
            var codigoCidade = 0;
            string SQL = $"SELECT CodigoCidade FROM Cidades WHERE NomeCidade = {Connection.At(nomeCidade)} AND Estado = {Connection.At(estado)}";

            try
            {
                var dt = (System.Data.DataTable)Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable, false);

                if (dt.Rows.Count > 0)
                {
                    codigoCidade = Auxiliar.IsInt(dt.Rows[0]["CodigoCidade"].ToString());
                }
            }
            catch (Exception e)
            {
                Auxiliar.RecuperarErro(e);
            }

            return codigoCidade;
        }

        /// <summary>
        /// Same pattern as RecuperarMinPorCodigoIBGE, but keyed on CodigoCidade.
        /// </summary>
        public static Cidade Recuperar(int codigoCidade)
        {
            var cidade = new Cidade();
            string SQL = $"SELECT {Campos} WHERE {NomeTabela}.{Cidade.Prop.CodigoCidade} = {codigoCidade}";

            try
            {
                var dt = (System.Data.DataTable)Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable, false);

                if (dt.Rows.Count > 0)
                {
                    cidade = Definir(dt.Rows[0]);
                }
            }
            catch (Exception e)
            {
                Auxiliar.RecuperarErro(e);
            }

            return cidade;
        }
    }
}
