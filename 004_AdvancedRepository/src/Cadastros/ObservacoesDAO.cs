/*
 * Reads rows of the Observacoes table into Observacao objects and saves, deletes and restores them
 * through the shared Connection helpers. Each read builds SQL text, runs it with
 * Connection.ExecutarComando as a DataTable and turns each row into an object, mostly through
 * Definir. A read error goes to RecuperarErro and the method still returns what it has: a blank
 * model or the list built so far. Excluir and Liberar change the model's deletion fields in memory
 * before calling Connection. Those fields are not set back if the call returns false.
 */
using Advanced.Domain.Entities.Cadastros;
using static Advanced.Domain.Entities.Parametros;
using Advanced.Domain.Entities.VellaVik;
using Advanced.Functions;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;

namespace Advanced.Repository.Cadastros
{
    public static class ObservacoesDAO
    {
        public static string NomeTabela { get; } = "Observacoes";
        /// <summary>
        /// Starts just after SELECT and already holds FROM and the LEFT JOIN, so callers write
        /// "SELECT " before it and may add WHERE, INNER JOIN or ORDER BY after it. Usuarios is
        /// aliased as UsuarioExclusao and matched on RegistroUsuarioExclusao. The deleting user's
        /// name comes out as the NomeUsuarioExclusao column that Definir reads.
        /// </summary>
        private static string Campos { get; } = $"{NomeTabela}.*, {nameof(Observacao.UsuarioExclusao)}.{nameof(UsuarioMin.NomeUsuario)} Nome{nameof(Observacao.UsuarioExclusao)}\r\n                FROM {NomeTabela}\r\n                LEFT JOIN {UsuariosDAO.NomeTabela} {nameof(Observacao.UsuarioExclusao)} \r\n                    ON {nameof(Observacao.UsuarioExclusao)}.{nameof(UsuarioMin.CodigoUsuario)} = {NomeTabela}.Registro{nameof(Observacao.UsuarioExclusao)}";
        /// <summary>
        /// The row must have CodigoObservacao, NomeObservacao, isComercializavelCliente,
        /// DataHoraExclusao, RegistroUsuarioExclusao and NomeUsuarioExclusao. Both Campos and the
        /// query in ListarPorMercadora supply all six. UsuarioExclusao is always created, even when
        /// the join found no user.
        /// </summary>
        private static Observacao Definir(DataRow dr)
        {
            var model = new Observacao()
            {
                CodigoObservacao = dr[nameof(Observacao.CodigoObservacao)].ToString().IsInt(),
                NomeObservacao = dr[nameof(Observacao.NomeObservacao)].ToString(),
                isComercializavelCliente = dr[nameof(Observacao.isComercializavelCliente)].ToString().IsBool(),
                DataHoraExclusao = dr[nameof(Observacao.DataHoraExclusao)].ToString().IsDate(),
                UsuarioExclusao = new UsuarioMin { CodigoUsuario = dr["RegistroUsuarioExclusao"].ToString().IsInt(), NomeUsuario = dr["NomeUsuarioExclusao"].ToString() },
            };

            // A record counts as deleted only when the parsed date differs from DateTime.MinValue,
            // which is the same value Liberar assigns to mark a record as active.
            if (model.DataHoraExclusao != DateTime.MinValue)
            {
                model.IsExcluido = true;
            }

            return model;
        }

        public static bool Gravar(Observacao model)
        {
            // The key always holds the code, even when it is zero.
            var chave = new Dictionary<string, object>
            {
                { nameof(Observacao.CodigoObservacao), model.CodigoObservacao }
            };

            var GridValues = new Dictionary<string, object>();

            // With a code of 0 or less, the values hold only the name and the flag, while the key
            // still holds the code.
            if (model.CodigoObservacao > 0)
            {
                GridValues.Add(nameof(Observacao.CodigoObservacao), model.CodigoObservacao);
            }

            GridValues.Add(nameof(Observacao.NomeObservacao), model.NomeObservacao);
            GridValues.Add(nameof(Observacao.isComercializavelCliente), model.isComercializavelCliente);

            return Connection.GravarRegistro(ObservacoesDAO.NomeTabela, chave, GridValues, true, false);
        }

        public static bool Excluir(Observacao model)
        {
            var chave = new Dictionary<string, object>
            {
                { nameof(Observacao.CodigoObservacao), model.CodigoObservacao }
            };

            model.DataHoraExclusao = DateTime.Now;
            // UsuarioExclusao must not be null here. Only the name is set: CodigoUsuario keeps
            // whatever the model already had.
            model.UsuarioExclusao.NomeUsuario = Domain.Entities.Parametros.Usuario.NomeUsuario;
            model.IsExcluido = true;

            return Connection.ExcluirRegistro(ObservacoesDAO.NomeTabela, chave, false, 0);
        }

        public static bool Liberar(Observacao model)
        {
            var chave = new Dictionary<string, object>
            {
                { nameof(Observacao.CodigoObservacao), model.CodigoObservacao }
            };

            model.DataHoraExclusao = DateTime.MinValue;
            model.UsuarioExclusao.NomeUsuario = string.Empty;
            model.IsExcluido = false;

            return Connection.LiberarRegistro(NomeTabela, chave);
        }

        public static Observacao Recuperar(int codigoObservacao)
        {
            // This blank model is what comes back when no row matches or the query fails.
            var model = new Observacao();
            string sql = $"SELECT {ObservacoesDAO.Campos} WHERE {ObservacoesDAO.NomeTabela}.{nameof(Observacao.CodigoObservacao)}={codigoObservacao}";

            try
            {
                var dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);
                if (dt.Rows.Count > 0)
                    model = ObservacoesDAO.Definir(dt.Rows[0]);
            }
            catch (Exception ex) { ex.RecuperarErro(true); }

            return model;
        }

        public static List<Observacao> Listar()
        {
            List<Observacao> lista = new List<Observacao>();

            // Lists every record, including deleted ones, with the highest code first.
            string sql = $"SELECT {Campos} ORDER BY {ObservacoesDAO.NomeTabela}.{nameof(Observacao.CodigoObservacao)} DESC";

            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);

                foreach (DataRow item in dt.Rows)
                    lista.Add(ObservacoesDAO.Definir(item));
            }
            catch (Exception ex) { ex.RecuperarErro(true); }

            return lista;
        }

        public static List<Observacao> ListarPorCategoria(Categoria categoria)
        {
            List<Observacao> lista = new List<Observacao>();

            // Campos has no WHERE clause, so the category filter and the "not deleted" filter sit
            // in the INNER JOIN's ON clause. An observation linked to the category twice would
            // therefore appear twice.
            string sql = $@"SELECT {ObservacoesDAO.Campos}
                INNER JOIN CategoriasObservacoes ON CategoriasObservacoes.Registro{nameof(Observacao)} = {ObservacoesDAO.NomeTabela}.{nameof(Observacao.CodigoObservacao)} 
                    AND CategoriasObservacoes.Registro{nameof(Categoria)}={categoria.CodigoCategoria} AND {ObservacoesDAO.NomeTabela}.DataHoraExclusao is null";

            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);

                foreach (DataRow item in dt.Rows)
                    lista.Add(ObservacoesDAO.Definir(item));
            }
            catch (Exception ex) { ex.RecuperarErro(true); }

            return lista;
        }

        public static List<Observacao> ListarPorMercadora(int codigoMercadoria, string tamanho)
        {
            var lista = new List<Observacao>();

            // Written out by hand instead of using Campos, but it keeps the column names Definir
            // needs, such as NomeUsuarioExclusao. A null tamanho is sent as an empty string and
            // only matches rows whose size is empty.
            string sql = $@"SELECT o.*, u.NomeUsuario as NomeUsuarioExclusao
                            FROM Observacoes as o
                            LEFT JOIN Usuarios as u 
                                ON u.CodigoUsuario = o.RegistroUsuarioExclusao
                            INNER JOIN mercadoriasobservacoes as m ON m.RegistroObservacao = o.CodigoObservacao 
                            WHERE  m.RegistroMercadoria = {codigoMercadoria} 
                                AND m.RegistroMercadoriaTamanho = '{MySqlHelper.EscapeString(tamanho ?? string.Empty)}' 
                                AND o.DataHoraExclusao is null;";

            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);

                foreach (DataRow item in dt.Rows)
                    lista.Add(ObservacoesDAO.Definir(item));
            }
            catch (Exception ex) { ex.RecuperarErro(true); }

            return lista;
        }

        /// <summary>
        /// Builds ObservacaoVellaVik items directly from the row, without Definir, so the deletion
        /// fields are not copied.
        /// </summary>
        public static List<ObservacaoVellaVik> ListarZensano ()
        {
            var lista = new List<ObservacaoVellaVik>();

            // Only records whose DataHoraExclusao is null are returned.
            string sql = $"SELECT {Campos} WHERE {ObservacoesDAO.NomeTabela}.DataHoraExclusao is null";

            try
            {
                DataTable dt = (DataTable)Connection.ExecutarComando(sql, Connection.TipoComando.ExecuteDataTable);

                foreach ( DataRow item in dt.Rows )
                    lista.Add( new ObservacaoVellaVik
                    {
                        RegistroEmpresa = Configuracao.CodigoEmpresaAlimentare,
                        CodigoObservacao = item[nameof(Observacao.CodigoObservacao)].ToString().IsInt(),
                        NomeObservacao = item[nameof(Observacao.NomeObservacao)].ToString(),
                        ComercializavelDelivery = item[nameof(Observacao.isComercializavelCliente)].ToString().IsBool()
                    } );
            }
            catch ( Exception ex ) { ex.RecuperarErro( true ); }

            return lista;
        }
    }

}
