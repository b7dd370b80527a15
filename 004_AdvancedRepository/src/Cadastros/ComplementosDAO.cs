/*
 * Reads and writes complements, each joined to its complement type and to the user who deleted it.
 * Deletion is a soft state held in DataHoraExclusao: Definir turns any date other than
 * DateTime.MinValue into IsExcluido, and Excluir and Liberar set that date and flag on the
 * caller's object alongside the database call. The category and merchandise listings return only
 * undeleted complements and append the type's maximum quantity and surcharge to the type name.
 * ListarAlimentare reuses Listar, drops deleted entries, and nests the remaining complements under
 * their undeleted types as TipoComplementoVellaVik objects tagged with the configured company
 * code. Read errors are passed to Auxiliar.RecuperarErro and the method returns whatever it holds
 * at that point.
 */
using Advanced.Domain.Entities.Cadastros;
using Advanced.Domain.Entities;
using Advanced.Functions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Advanced.Domain.Entities.VellaVik;

namespace Advanced.Repository.Cadastros
{
    public static class ComplementosDAO
    {
        public static string NomeTabela { get; } = "Complementos";
        /// <summary>
        /// Shared SELECT body: all complement columns, four columns of the type, and the deleting
        /// user's name aliased as Nome plus the UsuarioExclusao property name, which Definir reads
        /// back through Complemento.Prop.NomeUsuarioExclusao. The Usuarios table is aliased by that
        /// same property name. Both joins are LEFT, so complements with no type or no deleting user
        /// still appear, with those columns empty.
        /// </summary>
        private static string Campos { get; } = $@"{NomeTabela}.*,
            {TiposComplementosDAO.NomeTabela}.{TipoComplemento.Prop.NomeTipoComplemento},
            {TiposComplementosDAO.NomeTabela}.{TipoComplemento.Prop.OrdemExibicao}, {TiposComplementosDAO.NomeTabela}.{TipoComplemento.Prop.QuantidadeMaximaComplementos},
            {TiposComplementosDAO.NomeTabela}.{TipoComplemento.Prop.AcrescimoAposQuantidadeMaximaComplementos},
            {Complemento.Prop.UsuarioExclusao}.{Domain.Entities.Cadastros.Usuario.Prop.NomeUsuario} Nome{Complemento.Prop.UsuarioExclusao}
                FROM {NomeTabela}
                LEFT JOIN {UsuariosDAO.NomeTabela} {Complemento.Prop.UsuarioExclusao} 
                    ON {Complemento.Prop.UsuarioExclusao}.{Domain.Entities.Cadastros.Usuario.Prop.CodigoUsuario} = {NomeTabela}.Registro{Complemento.Prop.UsuarioExclusao}
                LEFT JOIN {TiposComplementosDAO.NomeTabela}
                    ON {TiposComplementosDAO.NomeTabela}.{TipoComplemento.Prop.CodigoTipoComplemento} = {NomeTabela}.Registro{Complemento.Prop.TipoComplemento}";

        /// <summary>
        /// Expects the column set of Campos or an equivalent aliased one; foreign keys are read
        /// from columns named Registro followed by the property name.
        /// </summary>
        private static Complemento Definir(DataRow dr)
        {
            var model = new Complemento
            {
                //Codigo
                CodigoComplemento = Auxiliar.IsInt(dr[Domain.Entities.Cadastros.Complemento.Prop.CodigoComplemento].ToString()),
                //Nome
                NomeComplemento = dr[Domain.Entities.Cadastros.Complemento.Prop.NomeComplemento].ToString(),
                ValorComplemento = Auxiliar.IsDecimal(dr[Domain.Entities.Cadastros.Complemento.Prop.ValorComplemento].ToString()),
                isAlterarQuantidade = Auxiliar.IsBool(dr[Complemento.Prop.isAlterarQuantidade].ToString()),
                ValorComplementoOriginal = Auxiliar.IsDecimal(dr[Domain.Entities.Cadastros.Complemento.Prop.ValorComplemento].ToString()),

                //Tipo de Complemento
                TipoComplemento = new TipoComplementoMin
                {
                    CodigoTipoComplemento = Auxiliar.IsInt(dr[$"{Domain.Entities.Cadastros.Complemento.Prop.Registro}{Domain.Entities.Cadastros.Complemento.Prop.TipoComplemento}"].ToString()),
                    NomeTipoComplemento = dr[TipoComplemento.Prop.NomeTipoComplemento].ToString(),
                    OrdemExibicao = Auxiliar.IsInt(dr[TipoComplemento.Prop.OrdemExibicao].ToString()),
                    QuantidadeMaximaComplementos = Auxiliar.IsInt(dr[TipoComplemento.Prop.QuantidadeMaximaComplementos].ToString()),
                    AcrescimoAposQuantidadeMaximaComplementos = Auxiliar.IsDecimal(dr[TipoComplemento.Prop.AcrescimoAposQuantidadeMaximaComplementos].ToString()),
                },

                DataHoraExclusao = Auxiliar.IsDate(dr[Complemento.Prop.DataHoraExclusao].ToString()),
                UsuarioExclusao = new UsuarioMin
                {
                    CodigoUsuario = Auxiliar.IsInt(dr[$"{Domain.Entities.Cadastros.Complemento.Prop.Registro}{Domain.Entities.Cadastros.Complemento.Prop.UsuarioExclusao}"].ToString()),
                    NomeUsuario = dr[Complemento.Prop.NomeUsuarioExclusao].ToString()
                },
            };
            // IsExcluido is only ever set to true here; a MinValue date leaves whatever the new
            // Complemento already held.
            if (!model.DataHoraExclusao.Equals(DateTime.MinValue)) model.IsExcluido = true;
            return model;
        }
        /// <summary>
        /// Always uses CodigoComplemento as the criterion, but adds the code to the written values
        /// only when it is positive, so a model with code 0 sends no code column.
        /// </summary>
        public static bool Gravar(Complemento model)
        {
            var criterio = new Dictionary<string, object>
            {
                { Domain.Entities.Cadastros.Complemento.Prop.CodigoComplemento,  model.CodigoComplemento },
            };

            var alterar = new Dictionary<string, object>();

            if (model.CodigoComplemento > 0)
            {
                alterar.Add(Domain.Entities.Cadastros.Complemento.Prop.CodigoComplemento, model.CodigoComplemento);
            }

            alterar.Add(Domain.Entities.Cadastros.Complemento.Prop.NomeComplemento, model.NomeComplemento);
            alterar.Add(Domain.Entities.Cadastros.Complemento.Prop.ValorComplemento, model.ValorComplemento);
            // The type key is stored under Registro plus the TipoComplemento property name, the
            // same column Definir reads.
            alterar.Add($"{Domain.Entities.Cadastros.Complemento.Prop.Registro}{Domain.Entities.Cadastros.Complemento.Prop.TipoComplemento}", model.TipoComplemento.CodigoTipoComplemento);
            alterar.Add(Domain.Entities.Cadastros.Complemento.Prop.isAlterarQuantidade, model.isAlterarQuantidade);

            return Connection.GravarRegistro(NomeTabela, criterio, alterar, true, false);
        }
        /// <summary>
        /// Only the criterion reaches ExcluirRegistro; the model's exclusion date, user name and
        /// flag are set here so the caller's object shows the deletion without reloading.
        /// </summary>
        public static bool Excluir(Complemento model)
        {
            var criterio = new Dictionary<string, object>
            {
                { Domain.Entities.Cadastros.Complemento.Prop.CodigoComplemento,  model.CodigoComplemento }
            };
            model.DataHoraExclusao = DateTime.Now;
            // UsuarioExclusao must be non-null; Definir always creates one, so models it returned
            // are fine.
            model.UsuarioExclusao.NomeUsuario = Parametros.Usuario.NomeUsuario;
            model.IsExcluido = true;


            return Connection.ExcluirRegistro(NomeTabela, criterio, false, 0);
        }
        /// <summary>
        /// Reverses Excluir on the model: MinValue is the date Definir treats as not deleted, and
        /// the user name is cleared.
        /// </summary>
        public static bool Liberar(Complemento model)
        {
            var criterio = new Dictionary<string, object>
            {
                { Domain.Entities.Cadastros.Complemento.Prop.CodigoComplemento,  model.CodigoComplemento }
            };
            model.DataHoraExclusao = DateTime.MinValue;
            model.UsuarioExclusao.NomeUsuario = string.Empty;
            model.IsExcluido = false;

            return Connection.LiberarRegistro(NomeTabela, criterio);
        }
        /// <summary>
        /// Returns a new, unfilled Complemento when the code does not match or the query fails.
        /// </summary>
        public static Complemento Recuperar(int codigoComplemento)
        {
            var model = new Complemento();

            string SQL = $"SELECT {Campos} WHERE {NomeTabela}.{Domain.Entities.Cadastros.Complemento.Prop.CodigoComplemento}={codigoComplemento}";

            try
            {
                var dt = (DataTable)Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable, false);

                if (dt.Rows.Count > 0)
                {
                    model = Definir(dt.Rows[0]);
                }
            }
            catch (Exception e)
            {
                Auxiliar.RecuperarErro(e);
            }

            return model;
        }
        /// <summary>
        /// Includes deleted complements, highest code first.
        /// </summary>
        public static List<Complemento> Listar()
        {
            var lista = new List<Complemento>();
            string SQL = $"SELECT {Campos} ORDER BY {NomeTabela}.{Domain.Entities.Cadastros.Complemento.Prop.CodigoComplemento} DESC";

            try
            {
                var dt = (DataTable)Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow dr in dt.Rows)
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
        /// The inner join with CategoriasTiposComplementos keeps only complements whose type is
        /// linked to the category; the exclusion-date test in the ON clause drops deleted
        /// complements, though the type's own exclusion date is not checked.
        /// </summary>
        public static List<Complemento> ListarPorCategoria(Categoria categoria)
        {
            var lista = new List<Complemento>();
            string SQL = $@"SELECT {Campos}
                INNER JOIN CategoriasTiposComplementos ctc ON ctc.Registro{Complemento.Prop.TipoComplemento} = {NomeTabela}.Registro{Complemento.Prop.TipoComplemento} 
                    AND ctc.RegistroCategoria={categoria.CodigoCategoria} AND {NomeTabela}.DataHoraExclusao is null";

            try
            {
                var dt = (DataTable)Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow dr in dt.Rows)
                {
                    var model = Definir(dr);
                    // Builds a suffix for the type name from the maximum quantity and the
                    // surcharge, each added only when greater than zero.
                    var qtdMaxEAcrescimo = string.Empty;
                    if(model.TipoComplemento.QuantidadeMaximaComplementos > 0)
                    {
                        qtdMaxEAcrescimo += $"quantidade máxima: {model.TipoComplemento.QuantidadeMaximaComplementos}; ";
                    }
                    if(model.TipoComplemento.AcrescimoAposQuantidadeMaximaComplementos > 0)
                    {
                        // The surcharge is formatted as pt-BR currency.
                        qtdMaxEAcrescimo += $"acréscimo após qtd. máxima: {model.TipoComplemento.AcrescimoAposQuantidadeMaximaComplementos.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"))};";
                    }
                    // Trim removes the trailing space and TrimEnd the last semicolon; with only a
                    // maximum of 3 the text "quantidade máxima: 3; " becomes "quantidade máxima:
                    // 3", giving "Name (quantidade máxima: 3)". With both values zero the name is
                    // unchanged.
                    if (!qtdMaxEAcrescimo.Trim().Equals(string.Empty)) model.TipoComplemento.NomeTipoComplemento = $"{model.TipoComplemento.NomeTipoComplemento} ({qtdMaxEAcrescimo.Trim().TrimEnd(';')})";
                    lista.Add(model);
                }
            }
            catch (Exception e)
            {
                Auxiliar.RecuperarErro(e);
            }

            return lista;
        }
        /// <summary>
        /// Starts from the mercadoriastiposcomplementos link table, filtered by merchandise code
        /// and size, and excludes deleted types and deleted complements. Column aliases match the
        /// names Definir reads, so it is reused unchanged. Unlike Campos, the join to
        /// TiposComplementos is INNER, so complements without a matching type are dropped.
        /// </summary>
        public static List<Complemento> ListarPorMercadoria(int codigoMercadoria, string tamanho)
        {
            var lista = new List<Complemento>();
            string SQL = $@"SELECT c.*, tc.{TipoComplemento.Prop.NomeTipoComplemento},
	                            tc.{TipoComplemento.Prop.OrdemExibicao}, 
	                            tc.{TipoComplemento.Prop.QuantidadeMaximaComplementos},
	                            tc.{TipoComplemento.Prop.AcrescimoAposQuantidadeMaximaComplementos},
	                            u.{Domain.Entities.Cadastros.Usuario.Prop.NomeUsuario} as Nome{Domain.Entities.Cadastros.Complemento.Prop.UsuarioExclusao}
                            FROM mercadoriastiposcomplementos as mt
                            INNER JOIN complementos as c on c.{Domain.Entities.Cadastros.Complemento.Prop.Registro}{Domain.Entities.Cadastros.Complemento.Prop.TipoComplemento} = mt.{Domain.Entities.Cadastros.Complemento.Prop.Registro}{Domain.Entities.Cadastros.Complemento.Prop.TipoComplemento}
                            LEFT JOIN usuarios AS u ON c.{Domain.Entities.Cadastros.Complemento.Prop.Registro}{Domain.Entities.Cadastros.Complemento.Prop.UsuarioExclusao} = u.{Domain.Entities.Cadastros.Usuario.Prop.CodigoUsuario}
                            INNER JOIN TiposComplementos as tc
		                            ON tc.{TipoComplemento.Prop.CodigoTipoComplemento} = c.{Domain.Entities.Cadastros.Complemento.Prop.Registro}{Domain.Entities.Cadastros.Complemento.Prop.TipoComplemento}
                            WHERE mt.RegistroMercadoria = {codigoMercadoria} 
	                            AND mt.RegistroMercadoriaTamanho = {Connection.At(tamanho)}
                                AND tc.{TipoComplemento.Prop.DataHoraExclusao} IS NULL
                                AND c.{Domain.Entities.Cadastros.Complemento.Prop.DataHoraExclusao} IS NULL;";
            try
            {
                var dt = (DataTable)Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow dr in dt.Rows)
                {
                    // Same name decoration as ListarPorCategoria, so both listings show identical
                    // type labels.
                    var model = Definir(dr);
                    var qtdMaxEAcrescimo = string.Empty;
                    if(model.TipoComplemento.QuantidadeMaximaComplementos > 0)
                    {
                        qtdMaxEAcrescimo += $"quantidade máxima: {model.TipoComplemento.QuantidadeMaximaComplementos}; ";
                    }
                    if(model.TipoComplemento.AcrescimoAposQuantidadeMaximaComplementos > 0)
                    {
                        qtdMaxEAcrescimo += $"acréscimo após qtd. máxima: {model.TipoComplemento.AcrescimoAposQuantidadeMaximaComplementos.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"))};";
                    }
                    if (!qtdMaxEAcrescimo.Trim().Equals(string.Empty)) model.TipoComplemento.NomeTipoComplemento = $"{model.TipoComplemento.NomeTipoComplemento} ({qtdMaxEAcrescimo.Trim().TrimEnd(';')})";
                    lista.Add(model);
                }
            }
            catch (Exception e)
            {
                Auxiliar.RecuperarErro(e);
            }

            return lista;
        }

        /// <summary>
        /// Produces one entry per undeleted type, including types with no complements, which get an
        /// empty list. A complement whose type is deleted is attached to no entry.
        /// </summary>
        public static List<TipoComplementoVellaVik> ListarAlimentare()
        {
            // Listar swallows its own errors, so a failure there yields types with empty
            // complement lists rather than an exception.
            var complementos = Listar().Where(c => !c.IsExcluido).ToList();
            var tipos = new List<TipoComplementoVellaVik>();
            var SQL = $"SELECT * FROM TiposComplementos WHERE DataHoraExclusao is null";

            try
            {
                var dt = (DataTable)Connection.ExecutarComando(SQL, Connection.TipoComando.ExecuteDataTable, false);
                foreach (DataRow dr in dt.Rows)
                {
                    // Every type and complement carries
                    // Parametros.Configuracao.CodigoEmpresaAlimentare as its company.
                    var model = new TipoComplementoVellaVik
                    {
                        RegistroEmpresa = Parametros.Configuracao.CodigoEmpresaAlimentare,
                        CodigoTipoComplemento = Auxiliar.IsInt(dr[TipoComplemento.Prop.CodigoTipoComplemento].ToString()),
                        NomeTipoComplemento = dr[TipoComplemento.Prop.NomeTipoComplemento].ToString(),
                        QuantidadeMaximaComplementos = Auxiliar.IsInt(dr[TipoComplemento.Prop.QuantidadeMaximaComplementos].ToString()),
                        OrdemExibicao = Auxiliar.IsInt(dr[TipoComplemento.Prop.OrdemExibicao].ToString()),
                        AcrescimoAposQuantidadeMaximaComplementos = Auxiliar.IsDecimal(dr[TipoComplemento.Prop.AcrescimoAposQuantidadeMaximaComplementos].ToString()),
                        Complementos = new List<ComplementoVellaVik>(),
                        ComercializavelDelivery = Auxiliar.IsBool(dr["isComercializavelCliente"].ToString())
                    };

                    // Complements are matched to the type by type code, scanning the whole
                    // filtered list once per type.
                    foreach (var comp in complementos.Where(c => c.TipoComplemento.CodigoTipoComplemento == model.CodigoTipoComplemento).ToList())
                    {
                        var comple = new ComplementoVellaVik
                        {
                            RegistroEmpresa = Parametros.Configuracao.CodigoEmpresaAlimentare,
                            RegistroTipoComplemento = model.CodigoTipoComplemento,
                            CodigoComplemento = comp.CodigoComplemento,
                            NomeComplemento = comp.NomeComplemento,
                            ValorComplemento = comp.ValorComplemento,
                            isAlterarQuantidade = Convert.ToInt32(comp.isAlterarQuantidade)
                        };
                        model.Complementos.Add(comple);
                    }
                    tipos.Add(model);
                }
            }
            catch (Exception e)
            {
                // An error partway leaves the types built so far in the returned list.
                Auxiliar.RecuperarErro(e);
            }

            return tipos;
        }
    }
}
