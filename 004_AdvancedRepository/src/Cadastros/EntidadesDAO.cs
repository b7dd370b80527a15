/*
 * Maps rows of the Entidades table to Entidade and EntidadeMin objects and writes them back
 * through Repository.Connection. Two query shapes feed Definir: the Campos fragment (Entidades.*
 * plus the excluding user's name, already ending in its FROM and JOIN) and COLUNAS_ENTIDADES,
 * which uses the aliases e and u. Both supply the NomeUsuarioExclusao column that Definir reads.
 * Gravar checks for a duplicate CpfCnpj and name before saving, while Excluir and Liberar set or
 * clear the exclusion fields on the model and then delegate to the connection. RegistroEndereco,
 * written by DefinirEnderecoPrincipalEntidade, is the link that EnderecosDAO joins on to find a
 * principal address.
 */
using System;
using System.Collections.Generic;
using System.Data;


namespace Advanced.Repository.Cadastros
{
    using Advanced = global::Advanced;
    public class EntidadesDAO
    {

        /// <summary>
        /// Must stay above Campos, since static initializers run in textual order.
        /// </summary>
        public static string NomeTabela { get; } = "Entidades";


        /// <summary>
        /// Joins Usuarios under the alias UsuarioExclusao and renames its NomeUsuario to
        /// NomeUsuarioExclusao. Because the fragment ends after the JOIN, callers append WHERE or
        /// ORDER BY directly.
        /// </summary>
        static string Campos { get; } = $"{NomeTabela}.*,\r\n" +
            $"\t\t\t{"UsuarioExclusao"}.{"NomeUsuario"} Nome{"UsuarioExclusao"}\r\n" +
            $"\t\tFROM {NomeTabela}\r\n" +
            $"\t\tLEFT JOIN {UsuariosDAO.NomeTabela} {"UsuarioExclusao"} ON {"UsuarioExclusao"}.{"CodigoUsuario"} = {NomeTabela}.Registro{"UsuarioExclusao"}";


        /// <summary>
        /// Maps a full row and reads every column listed below, including NomeUsuarioExclusao and
        /// CartaoId. A row missing any of them makes the DataRow indexer throw, so only rows from
        /// Campos or COLUNAS_ENTIDADES queries fit.
        /// </summary>
        private static Advanced.Domain.Entities.Cadastros.Entidade Definir(DataRow dr)
        {
            Advanced.Domain.Entities.Cadastros.Entidade entidade = new Advanced.Domain.Entities.Cadastros.Entidade()
            {
                CodigoEntidade = Functions.Auxiliar.IsInt(dr["CodigoEntidade"].ToString()),
                TipoEntidade = (Advanced.Domain.Entities.Cadastros.Entidade.Tipo)Functions.Auxiliar.IsInt(dr["TipoEntidade"].ToString()),
                NomeEntidade = dr["NomeEntidade"].ToString(),
                RazaoSocial = dr["RazaoSocial"].ToString(),
                CpfCnpj = dr["CpfCnpj"].ToString(),
                RGIE = dr["RGIE"].ToString(),
                DataNascimento = Functions.Auxiliar.IsDate(dr["DataNascimento"].ToString()),
                Telefone = dr["Telefone"].ToString(),
                Celular = dr["Celular"].ToString(),
                Email = dr["Email"].ToString(),
                Observacao = dr["Observacao"].ToString(),
                DataCadastro = Functions.Auxiliar.IsDate(dr["DataCadastro"].ToString()),
                RegistroClienteZTR = Functions.Auxiliar.IsInt(dr["RegistroClienteZTR"].ToString()),
                ValorCarteiraEntregador = Functions.Auxiliar.IsDecimal(dr["ValorCarteiraEntregador"].ToString()),
                DataHoraExclusao = Functions.Auxiliar.IsDate(dr["DataHoraExclusao"].ToString()),
                UsuarioExclusao = new Domain.Entities.Cadastros.UsuarioMin()
                {
                    CodigoUsuario = Functions.Auxiliar.IsInt(dr["RegistroUsuarioExclusao"].ToString()),
                    NomeUsuario = dr["NomeUsuarioExclusao"].ToString()
                },
                CartaoId = dr["CartaoId"].ToString()
            };

            // The entity counts as excluded exactly when the parsed exclusion date differs from
            // DateTime.MinValue, which is the value Liberar puts back.
            entidade.IsExcluido = entidade.DataHoraExclusao != DateTime.MinValue;

            return entidade;
        }
        /// <summary>
        /// Maps the reduced row of ListarMin; BairroPrincipal comes from the Bairro of the address
        /// joined through RegistroEndereco.
        /// </summary>
        private static Advanced.Domain.Entities.Cadastros.EntidadeMin DefinirMin(DataRow dr)
        {
            return new Advanced.Domain.Entities.Cadastros.EntidadeMin()
            {
                CodigoEntidade = Functions.Auxiliar.IsInt(dr["CodigoEntidade"].ToString()),
                NomeEntidade = dr["NomeEntidade"].ToString(),
                RazaoSocial = dr["RazaoSocial"].ToString(),
                Celular = dr["Celular"].ToString(),
                TipoEntidade = (Advanced.Domain.Entities.Cadastros.Entidade.Tipo)Functions.Auxiliar.IsInt(dr["TipoEntidade"].ToString()),
                CartaoId = dr["CartaoId"].ToString(),
                BairroPrincipal = Domain.Entities.Utils.Extensions.DataExtension.GetDataRowProperty<string>(dr, "Bairro")
            };
        }

        /// <summary>
        /// Saves the entity after two duplicate checks. Both checks are skipped when isSemMensagem
        /// is true, and in that case duplicates are saved without notice.
        /// </summary>
        public static bool Gravar(Advanced.Domain.Entities.Cadastros.Entidade model, bool isGravarLog = true, bool isSemMensagem = false)
        {
            // A non-empty CpfCnpj that already belongs to another code blocks the save outright.
            // Example: saving code 12 while code 30 holds the same CpfCnpj shows a message naming
            // 30 and returns false, while a lookup result of 0 or 12 lets the save through.
            // CpfCnpj must not be null, because Trim is called on it.
            if (!model.CpfCnpj.Trim().Equals(string.Empty))
            {
                Dictionary<string, object> dicParamValidarCPF = new Dictionary<string, object>() { { "CpfCnpj", model.CpfCnpj } };
                int codigoEntidadeCpf = Repository.Connection.VerificarExistenciaRegistro(NomeTabela, "CodigoEntidade", dicParamValidarCPF);
                if (!codigoEntidadeCpf.Equals(0) && !codigoEntidadeCpf.Equals(model.CodigoEntidade) && !isSemMensagem)
                {
                    Functions.Auxiliar.ExibirMensagem("Já existe uma entidade cadastrada com este CPF/CNPJ. O código da entidade é: " + codigoEntidadeCpf.ToString(), NomeTabela);
                    return false;
                }
            }

            // A name that matches another code only warns. The Yes/No answer decides, and
            // declining returns false before anything is written.
            Dictionary<string, object> dicParamValidar = new Dictionary<string, object>() { { "NomeEntidade", model.NomeEntidade } };            
            int codigoEntidade = Repository.Connection.VerificarExistenciaRegistro(NomeTabela, "CodigoEntidade", dicParamValidar);
            if (!codigoEntidade.Equals(0) && !codigoEntidade.Equals(model.CodigoEntidade) && !isSemMensagem)
            {
                if (!Functions.Auxiliar.ExibirMensagem($"Já existe uma entidade cadastrada com esse nome ({model.NomeEntidade}). " +
                    "O código da entidade é: " +
                    codigoEntidade.ToString() + ". " +
                    "Deseja prosseguir?",
                    NomeTabela, Advanced.Domain.Entities.MessageBoxTipo.YesNo, Advanced.Domain.Entities.MessageBoxImagem.Interrogacao))
                {
                    return false;
                }
            }

            // Rewrites NomeEntidade on the caller's model as well as in the saved values.
            model.NomeEntidade = Functions.Auxiliar.QuebrarTexto(model.NomeEntidade, 100);

            Dictionary<string, object> dicParam = new Dictionary<string, object>()
            {
                { $"Codigo{"Entidade"}", model.CodigoEntidade }
            };
            // ValorCarteiraEntregador and RegistroEndereco are left out here; they are written
            // only by GravarValorCarteiraEntregador and DefinirEnderecoPrincipalEntidade. A
            // DataCadastro of DateTime.MinValue is replaced by the current time.
            Dictionary<string, object> dicGravar = new Dictionary<string, object>()
            {
                { $"{"NomeEntidade"}", model.NomeEntidade },
                { $"{"RazaoSocial"}", model.RazaoSocial },
                { $"CpfCnpj" , model.CpfCnpj },
                { $"RGIE" , model.RGIE },
                { $"DataNascimento" , model.DataNascimento },
                { $"Telefone" , model.Telefone },
                { $"Email" , model.Email },
                { $"Observacao" , model.Observacao },
                { $"TipoEntidade" , (int)model.TipoEntidade },
                { $"DataCadastro" , model.DataCadastro.Equals(DateTime.MinValue) ? DateTime.Now : model.DataCadastro},
                { $"RegistroClienteZTR" , model.RegistroClienteZTR },
                { $"CartaoId" , model.CartaoId },
            };
            // A null Celular leaves the column out of the write, whereas an empty string is
            // written.
            if (model.Celular != null)
            {
                dicGravar.Add("Celular", model.Celular);
            }

            return Repository.Connection.GravarRegistro(NomeTabela, dicParam, dicGravar, isGravarLog);
        }
        /// <summary>
        /// Marks the model as excluded in memory, using the current time and the name held in
        /// Domain.Entities.Parametros.Usuario, before calling ExcluirRegistro. These model changes
        /// remain even if the call returns false. UsuarioExclusao must be non-null.
        /// </summary>
        public static bool Excluir(Advanced.Domain.Entities.Cadastros.Entidade model)
        {
            Dictionary<string, object> dicParam = new Dictionary<string, object>()
            {
                { $"Codigo{"Entidade"}", model.CodigoEntidade }
            };

            model.DataHoraExclusao = DateTime.Now;
            model.UsuarioExclusao.NomeUsuario = Domain.Entities.Parametros.Usuario.NomeUsuario;
            model.IsExcluido = true;
                        
            return Repository.Connection.ExcluirRegistro(NomeTabela, dicParam);
        }
        /// <summary>
        /// Undoes Excluir on the model, restoring DateTime.MinValue so that Definir's IsExcluido
        /// rule reads false, then calls LiberarRegistro.
        /// </summary>
        public static bool Liberar(Advanced.Domain.Entities.Cadastros.Entidade model)
        {
            Dictionary<string, object> dicParam = new Dictionary<string, object>()
            {
                { $"Codigo{"Entidade"}", model.CodigoEntidade }
            };

            model.DataHoraExclusao = DateTime.MinValue;
            model.UsuarioExclusao.NomeUsuario = string.Empty;
            model.IsExcluido = false;

            return Repository.Connection.LiberarRegistro(NomeTabela, dicParam);
        }

        /// <summary>
        /// Explicit column list for the e and u aliases. It includes NomeUsuarioExclusao and every
        /// other column Definir reads, which Recuperar and RecuperarPorCpf depend on.
        /// </summary>
        private static readonly string COLUNAS_ENTIDADES = $"e.CpfCnpj, \r\n" +
                                                                $"e.RGIE,e.DataNascimento,  \r\n" +
                                                                $"e.Telefone, e.Celular, e.Email,  \r\n" +
                                                                $"e.Observacao,e.DataCadastro, " +
                                                                $" e.ISUF, \r\n" +
                                                                $"e.InscricaoMunicipal, e.DataHoraExclusao, \r\n" +
                                                                $"e.RegistroUsuarioExclusao,e.RegistroEndereco ,\r\n" +
                                                                $"e.ValorCarteiraEntregador,e.CodigoEntidade, e.TipoEntidade,\r\n" +
                                                                $"e.NomeEntidade,e.RazaoSocial,e.RegistroClienteZTR,\r\n " +
                                                                $"e.CartaoId, u.NomeUsuario AS NomeUsuarioExclusao";

        
        /// <summary>
        /// Loads one entity by CodigoEntidade; no row, or an exception, leaves the new empty
        /// Entidade as the result.
        /// </summary>
        public static Advanced.Domain.Entities.Cadastros.Entidade Recuperar(int codigo)
        {
            Domain.Entities.Cadastros.Entidade entidade = new Domain.Entities.Cadastros.Entidade();

            string comando = $"SELECT {COLUNAS_ENTIDADES} " +
                $"FROM {NomeTabela} AS e " +
                $"LEFT JOIN Usuarios AS u ON e.RegistroUsuarioExclusao = u.CodigoUsuario " + 
                $"WHERE e.CodigoEntidade={codigo}";
            try
            {
                DataTable dt = (DataTable)Repository.Connection.ExecutarComando(comando, Advanced.Repository.Connection.TipoComando.ExecuteDataTable, false);
                if (dt.Rows.Count > 0)
                {
                    entidade = Definir(dt.Rows[0]);
                }
            }
            catch (Exception ex)
            {
                Advanced.Functions.Auxiliar.RecuperarErro(ex, true);
            }

            return entidade;
        }

        /// <summary>
        /// Doubles backslashes and single quotes for use inside a quoted SQL literal; for example,
        /// a'b becomes a''b. Null stays null and then interpolates as empty text.
        /// </summary>
        private static string EscaparTexto(string valor)
        {
            return valor?.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Searches by CartaoId whenever idCartao is non-empty, ignoring cpf in that case;
        /// otherwise it searches by CpfCnpj. Only the first matching row is mapped.
        /// </summary>
        public static Advanced.Domain.Entities.Cadastros.Entidade RecuperarPorCpf(string cpf, string idCartao = "")
        {
            Advanced.Domain.Entities.Cadastros.Entidade entidade = new Advanced.Domain.Entities.Cadastros.Entidade();

            string comando = string.Empty;

            if (string.IsNullOrEmpty(idCartao))
            {
                comando = $"SELECT {COLUNAS_ENTIDADES} " +
                    $"FROM {NomeTabela} AS e LEFT JOIN Usuarios AS u ON e.RegistroUsuarioExclusao = u.CodigoUsuario " +
                    $"WHERE e.CpfCnpj='{EscaparTexto(cpf)}'";
            }
            else
            {
                comando = $"SELECT {COLUNAS_ENTIDADES} " +
                    $"FROM {NomeTabela} AS e LEFT JOIN Usuarios AS u ON e.RegistroUsuarioExclusao = u.CodigoUsuario " +
                    $"WHERE e.CartaoId='{EscaparTexto(idCartao)}'";
            }

            try
            {
                DataTable dt = (DataTable)Repository.Connection.ExecutarComando(comando, Advanced.Repository.Connection.TipoComando.ExecuteDataTable, false);
                if (dt.Rows.Count > 0)
                {
                    entidade = Definir(dt.Rows[0]);
                }
            }
            catch (Exception ex)
            {
                Advanced.Functions.Auxiliar.RecuperarErro(ex, true);
            }

            return entidade;
        }


        /// <summary>
        /// Finds the entity whose RegistroClienteZTR equals the code, through the Campos join; only
        /// the first row is mapped.
        /// </summary>
        public static Advanced.Domain.Entities.Cadastros.Entidade RecuperarZTR(int codigoClienteZTR)
        {
            Advanced.Domain.Entities.Cadastros.Entidade entidade = new Advanced.Domain.Entities.Cadastros.Entidade();
            string comando = $"SELECT {Campos} " +
                $" WHERE {NomeTabela}.{"RegistroClienteZTR"} = {codigoClienteZTR}";
            try
            {
                DataTable dt = (DataTable)Repository.Connection.ExecutarComando(comando, Advanced.Repository.Connection.TipoComando.ExecuteDataTable, false);
                if (dt.Rows.Count > 0)
                {
                    entidade = Definir(dt.Rows[0]);
                }
            }
            catch (Exception ex)
            {
                Advanced.Functions.Auxiliar.RecuperarErro(ex, true);
            }
            return entidade;
        }





        /// <summary>
        /// A tipoEntidade of 0 means every type. Excluded entities are included, unlike ListarMin,
        /// and the highest code comes first.
        /// </summary>
        public static List<Domain.Entities.Cadastros.Entidade> Listar(int tipoEntidade)
        {
            List<Domain.Entities.Cadastros.Entidade> lstEntidades = new List<Advanced.Domain.Entities.Cadastros.Entidade>();

            string comando = $"SELECT " + Campos;
            if (!tipoEntidade.Equals(0))
                comando += $" WHERE TipoEntidade = {tipoEntidade}";

            comando += $" ORDER BY {NomeTabela}.{"CodigoEntidade"} DESC";

            try
            {
                DataTable dt = (DataTable)Repository.Connection.ExecutarComando(comando, Advanced.Repository.Connection.TipoComando.ExecuteDataTable, false);

                foreach (DataRow dr in dt.Rows)
                {
                    Domain.Entities.Cadastros.Entidade entidade = Definir(dr);

                    lstEntidades.Add(entidade);
                }
            }
            catch (Exception ex)
            {
                Advanced.Functions.Auxiliar.RecuperarErro(ex, true);
            }
            return lstEntidades;
        }
        /// <summary>
        /// Returns only rows with DataHoraExclusao IS NULL, and filters by type when tipoEntidade
        /// is positive, so 0 or a negative value lists all types.
        /// </summary>
        public static List<Domain.Entities.Cadastros.EntidadeMin> ListarMin(int tipoEntidade,bool isExibirRazaoSocial = false)
        {
            List<Domain.Entities.Cadastros.EntidadeMin> lstEntidades = new List<Domain.Entities.Cadastros.EntidadeMin>();

            string comando = $"SELECT {ENTIDADES_MIN} FROM {NomeTabela} AS e " +
                $"LEFT JOIN Enderecos as ed on e.RegistroEndereco = ed.CodigoEndereco WHERE e.DataHoraExclusao IS NULL";

            if (tipoEntidade > 0)
                comando += $" AND TipoEntidade = {tipoEntidade}";

            try
            {
                DataTable dt = (DataTable)Repository.Connection.ExecutarComando(comando, Advanced.Repository.Connection.TipoComando.ExecuteDataTable, false);

                foreach (DataRow dr in dt.Rows)
                {
                    Domain.Entities.Cadastros.EntidadeMin entidade = DefinirMin(dr);

                    // With isExibirRazaoSocial set, a non-empty RazaoSocial replaces the display
                    // name; an empty one keeps NomeEntidade.
                    if (isExibirRazaoSocial && !entidade.RazaoSocial.Equals(string.Empty))
                        entidade.NomeEntidade = entidade.RazaoSocial;

                    lstEntidades.Add(entidade);
                }
            }
            catch (Exception ex)
            {
                Advanced.Functions.Auxiliar.RecuperarErro(ex, true);
            }
            return lstEntidades;
        }


        /// <summary>
        /// Stores entidade.Endereco.CodigoEndereco as the entity's RegistroEndereco, the column
        /// EnderecosDAO joins on to set isPrincipal. Only that column is written, with false where
        /// Gravar passes isGravarLog.
        /// </summary>
        public static bool DefinirEnderecoPrincipalEntidade(Domain.Entities.Cadastros.Entidade entidade)
        {
            Dictionary<string, object> dicParam = new Dictionary<string, object>()
            {
                { $"Codigo{"Entidade"}", entidade.CodigoEntidade }
            };
            Dictionary<string, object> dicGravar = new Dictionary<string, object>()
            {
                { $"Registro{"Endereco"}" , entidade.Endereco.CodigoEndereco }
            };
            return Repository.Connection.GravarRegistro(NomeTabela, dicParam, dicGravar, false);
        }

        /// <summary>
        /// Writes only ValorCarteiraEntregador, the one field that Gravar never saves.
        /// </summary>
        public static bool GravarValorCarteiraEntregador(Domain.Entities.Cadastros.Entidade entidade)
        {
            Dictionary<string, object> dicParam = new Dictionary<string, object>()
            {
                { $"Codigo{"Entidade"}", entidade.CodigoEntidade }
            };
            Dictionary<string, object> dicGravar = new Dictionary<string, object>()
            {
                { $"ValorCarteiraEntregador" , entidade.ValorCarteiraEntregador }
            };
            return Repository.Connection.GravarRegistro(NomeTabela, dicParam, dicGravar, false);
        }

        /// <summary>
        /// Read only by ListarMin. ed.Bairro comes from the LEFT JOIN on RegistroEndereco and feeds
        /// DefinirMin's BairroPrincipal. Its place below ListarMin does not matter, because static
        /// fields are set before any method runs.
        /// </summary>
        private static readonly string ENTIDADES_MIN = "e.CodigoEntidade,e.NomeEntidade,e.RazaoSocial, " +
            "e.Celular, e.CartaoId, e.TipoEntidade, ed.Bairro";
    }
}
