/*
 * Runs the application's MySQL work through one static partial class. ExecutarComando opens a new
 * connection for each call and runs one statement as a non-query, a scalar or a DataTable, and
 * most other methods here build SQL text and pass it to it. The backup methods export or import
 * the whole database with MySqlBackup, and an import is followed by the schema update, data import
 * and configuration reload. GravarRegistro, ExcluirRegistro and LiberarRegistro build WHERE
 * clauses from key dictionaries, write LogSQL entries and pass changed keys to
 * VerificarAlteracaoDados, which keeps a per-user key list in RegistrosSincronizacao for later
 * listing and clearing. Shared state matters: the existence checks read ListaCamposExistentes,
 * which RecuperarListaCamposExistentes must fill first, and inserts store their generated id in
 * Parametros.AutoIncrement for RecuperarAutoIncrement.
 */
using Advanced.Domain.Entities;
using static Advanced.Domain.Entities.Atributos;
using Advanced.Domain.Entities.Cadastros;
using Advanced.Functions;
using Advanced.Repository.Cadastros;
using Advanced.Repository.Financeiro;
using Advanced.Repository.Fiscal;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Serialization;

namespace Advanced.Repository
{
    public static partial class Connection
    {
        /// <summary>
        /// Realiza Backup do Banco de Dados que está Conectado e salva na pasta informada
        /// </summary>
        public static bool RealizarBackup(string diretorio)
        {
            // Stays false unless the export finishes; any exception is passed to
            // Auxiliar.RecuperarErro and the caller only sees false.
            bool retorno = false;
            try
            {
                // The file name is the connected database name plus the current date in yyyy-MM-dd
                // form, so there is one .sql file per database per day.
                diretorio = Path.Combine(diretorio, $"{Conexao.GetInstance().BancoDados}_{DateTime.Now:yyyy-MM-dd}.sql");
                // A file already made today is deleted so the export writes a fresh one instead of
                // mixing with the old dump.
                if (File.Exists(diretorio))
                {
                    File.Delete(diretorio);
                }

                // utf8mb4 is appended to the connection string so the dump keeps four-byte
                // characters such as emoji intact.
                using (var cn = new MySqlConnection(Conexao.GetStringConnection() + "charset=utf8mb4;"))
                {
                    using (var cm = new MySqlCommand())
                    {
                        using (var mb = new MySqlBackup(cm))
                        {
                            // MySqlBackup works through this command, so the command must be
                            // attached to the connection and the connection opened before
                            // ExportToFile runs.
                            cm.Connection = cn;
                            cn.Open();
                            mb.ExportToFile(diretorio);
                            cn.Close();
                        }
                    }
                }

                retorno = true;
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return retorno;
        }

        /// <summary>
        /// O backup diário das Configurações: feito na pasta de backup quando marcado e a pasta ainda não tem o de hoje
        /// </summary>
        public static bool RealizarBackupDiario()
        {
            // Built without an extension so the same base name can be checked both as the .sql
            // dump and as a .zip archive of it.
            string backupHoje = Path.Combine(Parametros.Configuracao.DiretorioBackup, $"{Conexao.GetInstance().BancoDados}_{DateTime.Now:yyyy-MM-dd}");
            // Short-circuits: the backup runs only when daily backup is enabled and neither
            // today's .sql nor today's .zip exists. A false result therefore means either skipped
            // or failed.
            return Parametros.Configuracao.isRealizarBackupDiario && !File.Exists($"{backupHoje}.sql") && !File.Exists($"{backupHoje}.zip")
                && RealizarBackup(Parametros.Configuracao.DiretorioBackup);
        }

        /// <summary>
        /// Importa Backup em Banco de Dados que o Usuário informar
        /// </summary>
        public static bool ImportarBackup(string arquivo)
        {
            // Stays false when the file does not exist or any step throws; errors are reported
            // through Auxiliar.RecuperarErro.
            bool retorno = false;
            try
            {
                if (File.Exists(arquivo))
                {
                    // Raises the server-wide packet limit before the import connection is opened,
                    // since a GLOBAL setting only applies to sessions started after it; large
                    // multi-row INSERT statements in a dump need the bigger limit.
                    ExecutarComando("SET GLOBAL max_allowed_packet = 32777216;", TipoComando.ExecuteNonQuery);
                    using (var cn = new MySqlConnection(Conexao.GetStringConnection() + "charset=utf8mb4;"))
                    {
                        using (var cm = new MySqlCommand())
                        {
                            using (var mb = new MySqlBackup(cm))
                            {
                                cm.Connection = cn;
                                cn.Open();
                                mb.ImportFromFile(arquivo);
                                cn.Close();
                            }
                        }
                    }

                    // After the dump is loaded, the schema update, data import and configuration
                    // reload run in this order; if any of them throws, the method returns false
                    // even though the dump itself was already imported.
                    AtualizarBanco();
                    ImportarDados();
                    ConfiguracoesDAO.Recuperar();
                    retorno = true;
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return retorno;
        }

        /// <summary>
        /// Método pra executar os comandos SQL desejados no Banco.
        /// Comandos disponíveis: ExecuteNonQuery, ExecuteScalar, ExecuteDataTable.
        /// <para>>>ExecuteNonQuery: Execução de comandos que não sejam de retorno. Ex.: INSERT, UPDATE, DELETE</para>
        /// <para>>>ExecuteScalar: Execução uma única coluna de retortno. Ex.: SELECT COUNT(nome) FROM Cidades</para>
        /// <para>>>ExecuteDataTable: Execução de de comandos que retornem várias colunas e vários registros.</para>
        /// </summary>
        public static object ExecutarComando(string strComando, TipoComando tipoComando = TipoComando.ExecuteDataTable, bool isNoDB = false)
        {
            // The result type follows tipoComando: the affected row count for ExecuteNonQuery, the
            // first column of the first row (null when there are no rows) for ExecuteScalar, or a
            // filled DataTable; any other value returns null.
            object objRetorno = null;
            // isNoDB is negated before being passed to Conexao.GetStringConnection; callers that
            // query server-level data (information_schema, SHOW DATABASES, mysql.user, CREATE
            // DATABASE) pass true. Allow User Variables lets statements use @variables.
            MySqlConnection cnn = new MySqlConnection(Conexao.GetStringConnection(!isNoDB) + "Allow User Variables=True");
            try
            {
                cnn.Open();
                // Each statement gets a 60-second timeout on its own new connection.
                var cmm = new MySqlCommand(strComando, cnn)
                {
                    CommandTimeout = 60
                };
                switch (tipoComando)
                {
                    case TipoComando.ExecuteNonQuery:
                        objRetorno = cmm.ExecuteNonQuery();
                        // LastInsertedId is positive only when the statement generated an
                        // auto-increment value; other statements leave Parametros.AutoIncrement at
                        // its earlier value, so readers get the id of the last insert on any
                        // table.
                        if (cmm.LastInsertedId > 0)
                        {
                            Parametros.AutoIncrement = cmm.LastInsertedId;
                        }
                        break;
                    case TipoComando.ExecuteScalar:
                        objRetorno = cmm.ExecuteScalar();
                        break;
                    case TipoComando.ExecuteDataTable:
                        DataTable dtt = new DataTable();
                        // The reader is read fully into the DataTable and closed before the
                        // finally block closes the connection.
                        MySqlDataReader drr = cmm.ExecuteReader();
                        dtt.Load(drr);
                        drr.Close();
                        objRetorno = dtt;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Unlike most methods in this class, failures are not reported here but rethrown,
                // so each caller decides how to handle them.
                throw ex;
            }
            finally
            {
                // Runs on success and failure alike, so no connection is left open between calls.
                cnn.Close();
                cnn.Dispose();
            }

            return objRetorno;
        }

        /// <summary>
        /// Retorna a Lista de Tabelas e Campos Existentes no Banco de Dados
        /// </summary>
        public static void RecuperarListaCamposExistentes()
        {
            // The list is replaced before the query runs, so after a failure it is empty instead
            // of holding an older schema.
            ListaCamposExistentes = new List<CampoBD>();
            try
            {
                // Table and column names are lower-cased in SQL, which is why the existence checks
                // lower-case their arguments; a null character length (numeric types) becomes 0
                // and IS_NULLABLE is mapped to 1 or 0.
                DataTable dt = (DataTable)ExecutarComando(@"SELECT lower(c.TABLE_NAME) NomeTabela, lower(c.COLUMN_NAME) NomeCampo, 
                    lower(c.DATA_TYPE) Tipo, ifnull(c.CHARACTER_MAXIMUM_LENGTH, 0) TamanhoCampo, 
                    CASE c.IS_NULLABLE WHEN 'YES' THEN 1 ELSE 0 END isNulo , c.COLUMN_DEFAULT ValorPadrao
                        FROM information_schema.columns c
                        WHERE table_schema = " + At(Conexao.GetInstance().BancoDados), TipoComando.ExecuteDataTable, true);
                foreach (DataRow r in dt.Rows)
                {
                    // isNulo goes through IsInt and then Convert.ToBoolean, so 1 becomes true and
                    // 0 becomes false.
                    var campoBD = new CampoBD(r["NomeCampo"].ToString(), ObterTipoCampo(r["Tipo"].ToString()), r["TamanhoCampo"].ToString(), false, false, Convert.ToBoolean(r["isNulo"].ToString().IsInt()), r["ValorPadrao"].ToString())
                    {
                        NomeTabela = r["NomeTabela"].ToString()
                    };
                    ListaCamposExistentes.Add(campoBD);
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        /// <summary>
        /// Verifica se a Tabela existe no Banco de Dados
        /// </summary>
        /// <param name="tabela">Nome da Tabela</param>
        public static bool VerificarExistenciaTabela(string tabela)
        {
            // Needs RecuperarListaCamposExistentes to have run; the match is case-insensitive
            // because stored names are lower-case and the argument is lowered.
            return ListaCamposExistentes.Where(c => c.NomeTabela == tabela.ToLower()).ToList().Count > 0;
        }

        /// <summary>
        /// Verifica se o Campo que pertence a uma Tabela existe no Banco de Dados
        /// </summary>
        /// <param name="tabela">Nome da Tabela</param>
        /// <param name="campo">Nome do Campo</param>
        /// <returns></returns>
        public static bool VerificarExistenciaCampo(string tabela, string campo)
        {
            // A column counts only when both its table and column name match, both compared in
            // lower case.
            return ListaCamposExistentes.Where(c => c.NomeTabela == tabela.ToLower() && c.NomeCampo == campo.ToLower()).ToList().Count > 0;
        }

        /// <summary>
        /// Testa a Conexão com o Servidor e/ou Banco de Dados caso seja informado
        /// </summary>
        public static bool TestarConexao(bool isExibirMensagem = true)
        {
            // Uses the same connection-string variant that ExecutarComando uses when isNoDB is
            // true; success means only that a connection could be opened and closed.
            MySqlConnection conn = new MySqlConnection(Conexao.GetStringConnection(false));
            var ret = false;

            try
            {
                conn.Open();
                conn.Close();
                ret = true;
            }
            catch (Exception ex)
            {
                // isExibirMensagem is passed on so silent checks can report the error without
                // showing it.
                Auxiliar.RecuperarErro(ex, isExibirMensagem);
            }
            finally
            {
                conn?.Close();
            }

            return ret;
        }

        public static bool VerificarBanco(string nomeBanco)
        {
            var retorno = false;
            try
            {
                // SHOW DATABASES LIKE returns the first matching name or null; only null triggers
                // creation. Backticks in the name are doubled so it stays inside the quoted
                // identifier.
                if(ExecutarComando($"SHOW DATABASES LIKE {At(nomeBanco)}", TipoComando.ExecuteScalar, true) == null)
                {
                    ExecutarComando($"CREATE DATABASE `{nomeBanco.Replace("`", "``")}`", TipoComando.ExecuteNonQuery, true);
                }
                // True whether the database already existed or was just created.
                retorno = true;
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return retorno;
        }

        public static bool VerificarExistenciaBanco(string nomeBanco)
        {
            var retorno = false;
            try
            {
                // True only when the server lists a database matching the name.
                if(ExecutarComando($"SHOW DATABASES LIKE {At(nomeBanco)}", TipoComando.ExecuteScalar, true) != null)
                {
                    retorno = true;
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            return retorno;
        }

        public static bool VerificarExistenciaUsuario()
        {
            try
            {
                // Counts server accounts whose user name contains "root"; a query error is
                // reported and returns false, the same as finding none.
                return Convert.ToInt32(ExecutarComando("Select count(user) from mysql.user where user like '%root%';", TipoComando.ExecuteScalar, true)) > 0;
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
                return false;
            }
        }

        /// <summary>
        /// ZipFile.CreateFromDirectory throws when the target exists, so an existing archive is
        /// deleted first; with includeBaseDirectory false the folder's contents sit at the archive
        /// root.
        /// </summary>
        private static void ComprimirArquivo(string diretorioEntrada, string arquivoSaida)
        {
            if (!File.Exists(arquivoSaida))
            {
                ZipFile.CreateFromDirectory(diretorioEntrada, arquivoSaida, CompressionLevel.Optimal, false);
            }
            else
            {
                File.Delete(arquivoSaida);
                ZipFile.CreateFromDirectory(diretorioEntrada, arquivoSaida, CompressionLevel.Optimal, false);
            }

            Auxiliar.AtualizarLoading("Arquivo Zipado", TipoLoading.Normal);
        }

        private static void UploadBD(string arquivo, string endereco, string usuario, string senha)
        {
            // The local file name becomes the remote file name under /db/backups/ on the given
            // host.
            FileInfo fileInfo = new FileInfo(arquivo);
            try
            {
                // The FTP request uses explicit TLS, passive mode and binary transfer, with a
                // 900000 ms (15-minute) timeout.
                FtpWebRequest request = WebRequest.Create(new Uri("ftp://" + endereco + "/db/backups/" + fileInfo.Name)) as FtpWebRequest;
                request.Method = WebRequestMethods.Ftp.UploadFile;
                request.Proxy = null;
                request.UseBinary = true;
                request.EnableSsl = true;
                request.Credentials = new NetworkCredential(usuario, senha);
                request.KeepAlive = false;
                request.UsePassive = true;
                request.Timeout = 900000;
                request.ContentLength = fileInfo.Length;
                // The whole file is read into memory in one buffer and then written to the request
                // stream in one call.
                byte[] buffer = new Byte[fileInfo.Length];
                using (FileStream fs = fileInfo.OpenRead())
                {
                    Auxiliar.AtualizarLoading("Lendo Arquivo", TipoLoading.Normal);
                    fs.Read(buffer, 0, Convert.ToInt32(fileInfo.Length));
                }


                using (Stream stream = request.GetRequestStream())
                {
                    Auxiliar.AtualizarLoading("Enviando...", TipoLoading.Normal);
                    stream.Write(buffer, 0, buffer.Length);
                }

                // The server's status text is shown in the loading display; only WebException is
                // caught here, so other exceptions reach the caller.
                FtpWebResponse response = request.GetResponse() as FtpWebResponse;
                Auxiliar.AtualizarLoading(response.StatusDescription, TipoLoading.Normal);
                response.Close();
            }
            catch (WebException ex)
            {
                Auxiliar.ExibirMensagem("Erro ao enviar arquivo!", retorno: MessageBoxTipo.OK, imagem: MessageBoxImagem.Atencao);
                Auxiliar.RecuperarErro(ex);
            }
        }

        /// <summary>
        /// Recupera o Auto_Increment (Última adição na tabela)
        /// </summary>
        /// <returns>Retorna o Último Código Inserido na Tabela Cadastrada</returns>
        public static int RecuperarAutoIncrement()
        {
            // Returns the id stored by the last ExecuteNonQuery that generated one, narrowed from
            // long to int.
            return (int)Parametros.AutoIncrement;
        }

        /// <summary>
        /// Recupera o Próximo Registro da Tabela solicitada
        /// </summary>
        /// <param name="nomeTabela">Nome da Tabela que deseja recuperar o Novo Código</param>
        /// <param name="nomePK">Nome do Primary Key da Tabela</param>
        /// <param name="condicao">Queira efetuar algum filtro na tabela, mas verificar apenas o próximo código do grupo informado no filtro</param>
        /// <returns>Retorna o Próximo Registro da Tabela</returns>
        public static int RecuperarNovoCodigo(string nomeTabela, string nomePK, string condicao = "")
        {
            // On error this stays 0, so the method then returns 1.
            int retorno = 0;
            try
            {
                // condicao is appended after the table name as written, so it must carry its own
                // WHERE keyword. IFNULL turns an empty table into 0, so its first code is 1; a
                // maximum of 41 gives 42.
                DataTable dt = (DataTable)ExecutarComando($"SELECT IFNULL(MAX({nomePK}), 0) {nomePK} FROM {nomeTabela} {condicao}", TipoComando.ExecuteDataTable);
                if(dt.Rows.Count > 0)
                {
                    retorno = dt.Rows[0][nomePK].ToString().IsInt();
                }
            }
            catch(Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
            // Always adds one to the highest code found.
            return (retorno + 1);
        }

        /// <summary>
        /// Returns the integer in column retorno of the first row matching every pair in dicWhere,
        /// or 0 when nothing matches or the query fails.
        /// </summary>
        public static int VerificarExistenciaRegistro(string nomeTabela, string retorno, Dictionary<string, object> dicWhere, bool isLower = false)
        {
            int result = 0;
            try
            {
                string where = string.Empty;
                string strQry = $"SELECT {retorno} FROM {nomeTabela} WHERE";

                // Each pair becomes "key = value" with the value formatted by FormatarValor,
                // joined by AND; with isLower both sides are wrapped in LOWER for a
                // case-insensitive match. An empty dictionary leaves nothing after WHERE, the
                // command fails and the result is 0.
                foreach (KeyValuePair<string, object> d in dicWhere)
                {
                    if(!string.IsNullOrWhiteSpace(where))
                    {
                        where += " AND ";
                    }

                    object valorChave = FormatarValor(d.Value, d.Key);
                    if(isLower)
                    {
                        where += $" LOWER({d.Key}) = LOWER({valorChave})";
                    }
                    else
                    {
                        where += $" {d.Key} = {valorChave}";
                    }
                }

                strQry += where;

                DataTable dt = (DataTable)ExecutarComando(strQry, TipoComando.ExecuteDataTable);
                if(dt.Rows.Count > 0)
                {
                    // The column is read by the name given in retorno, so retorno must be a single
                    // column name or an alias matching it.
                    result = dt.Rows[0][retorno].ToString().IsInt();
                }
            }
            catch(Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return result;
        }

        /// <summary>
        /// Exclui o Registro da Tabela informada e Grava em Log
        /// </summary>
        /// <param name="nomeTabela">Nome da Tabela</param>
        /// <param name="dicPK">Dicitionary com as chaves que deseja Excluir, ex: Codigo e valor</param>
        /// <param name="isExclusaoReal">Se deseja Deletar o registro em questão</param>
        /// <param name="codigoUsuario">Código do Usuário que está fazendo a exclusão, se tiver PK ou valor 0, será pego o usuário logado</param>
        /// <returns>Retorna true se tiver sucesso na gravação e false se não tiver</returns>
        public static bool ExcluirRegistro(string nomeTabela, Dictionary<string, object> dicPK, bool isExclusaoReal = false, int codigoUsuario = 0)
        {
            bool retorno = false;
            try
            {
                string strQry = string.Empty;
                string where = string.Empty;
                string primaryKey = string.Empty;

                // Builds the WHERE clause from formatted values and a pipe-joined key from raw
                // values; keys Codigo=5 and Loja=2 give primaryKey "5|2".
                foreach (KeyValuePair<string, object> d in dicPK)
                {
                    object valorChave = FormatarValor(d.Value, d.Key);
                    if (!string.IsNullOrWhiteSpace(where))
                    {
                        where += " AND ";
                    }

                    where += $"{d.Key} = {valorChave}";

                    if (!string.IsNullOrWhiteSpace(primaryKey))
                    {
                        primaryKey += "|";
                    }
                    primaryKey += $"{d.Value}";
                }

                // A code of 0 means the logged-in user is recorded as the one who deleted the row.
                if(codigoUsuario == 0)
                {
                    codigoUsuario = Parametros.Usuario.CodigoUsuario;
                }

                // A real delete removes the row; otherwise the row is only stamped with the time
                // and user of deletion, and the mercadorias table (any letter case) also gets
                // IsExcluido set to 1.
                if (isExclusaoReal)
                {
                    strQry = "DELETE FROM " + nomeTabela + " WHERE " + where;
                }
                else
                {
                    if (nomeTabela.ToLower().Equals("mercadorias"))
                    {
                        strQry = $"UPDATE {nomeTabela} SET DataHoraExclusao=now(), RegistroUsuarioExclusao={codigoUsuario}, IsExcluido=1 WHERE {where}";
                    }
                    else
                    {
                        strQry = $"UPDATE {nomeTabela} SET DataHoraExclusao=now(), RegistroUsuarioExclusao={codigoUsuario} WHERE {where}";
                    }
                }

                ExecutarComando(strQry, TipoComando.ExecuteNonQuery);

                // Only soft deletes are written to LogSQL; real deletes leave no log entry.
                if (!isExclusaoReal)
                {
                    LogSQLDAO.Gravar(new LogSQL()
                    {
                        NomeTabela = nomeTabela,
                        PrimaryKey = primaryKey,
                        TipoEventoLog = LogSQL.TipoEvento.Exclusão,
                        Usuario = new UsuarioMin()
                        {
                            CodigoUsuario = codigoUsuario
                        }
                    });
                }

                // Synchronization bookkeeping runs for both kinds of deletion.
                VerificarAlteracaoDados(nomeTabela, primaryKey);

                retorno = true;
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return retorno;
        }

        /// <summary>
        /// Reverses a soft delete: clears the deletion time, resets the user to 0 and, for
        /// mercadorias, IsExcluido; the release is logged under the logged-in user.
        /// </summary>
        public static bool LiberarRegistro(string nomeTabela, Dictionary<string, object> dicPK)
        {
            bool retorno = false;
            try
            {
                string strQry = string.Empty;
                string where = string.Empty;
                string primaryKey = string.Empty;

                // Same key handling as ExcluirRegistro: formatted values for WHERE, raw values
                // joined with "|" for the log and synchronization key.
                foreach (KeyValuePair<string, object> d in dicPK)
                {
                    object valorChave = FormatarValor(d.Value, d.Key);

                    if (!string.IsNullOrWhiteSpace(where))
                    {
                        where += " AND ";
                    }
                    where += $"{d.Key} = {valorChave}";

                    if (!string.IsNullOrWhiteSpace(primaryKey))
                    {
                        primaryKey += "|";
                    }
                    primaryKey += $"{d.Value}";
                }


                if (nomeTabela.ToLower().Equals("mercadorias"))
                {
                    ExecutarComando("UPDATE " + nomeTabela + " SET DataHoraExclusao=null, RegistroUsuarioExclusao=0,IsExcluido=0 WHERE " + where, TipoComando.ExecuteNonQuery);
                }
                else
                {
                    ExecutarComando("UPDATE " + nomeTabela + " SET DataHoraExclusao=null, RegistroUsuarioExclusao=0 WHERE " + where, TipoComando.ExecuteNonQuery);
                }

                LogSQLDAO.Gravar(new LogSQL()
                {
                    NomeTabela = nomeTabela,
                    PrimaryKey = primaryKey,
                    TipoEventoLog = LogSQL.TipoEvento.Liberação,
                    Usuario = new UsuarioMin()
                    {
                        CodigoUsuario = Parametros.Usuario.CodigoUsuario
                    }
                });

                // Marks the released row for synchronization just like a change or deletion.
                VerificarAlteracaoDados(nomeTabela, primaryKey);

                retorno = true;
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return retorno;
        }

        /// <summary>
        /// Saves a row by trying an UPDATE on the keys in dicPK and falling back to an INSERT, logs
        /// changed columns when isGravarLog is set, and marks changed keys for synchronization.
        /// Returns true unless an exception occurs.
        /// </summary>
        public static bool GravarRegistro(string nomeTabela, Dictionary<string, object> dicPK, Dictionary<string, object> dicDados, bool isGravarLog = true, bool isSomenteExecutarUpdate = false)
        {
            bool retorno = false;
            try
            {
                bool isInsert = false;
                string strQryInsert = string.Empty;
                string camposInsert = string.Empty;
                string valoresInsert = string.Empty;
                string strQryUpdate = string.Empty;
                string camposValoresUpdate = string.Empty;
                string where = string.Empty;
                string primaryKey = string.Empty;
                object valor = null;
                // Key values are formatted for the WHERE clause and joined raw with "|" into
                // primaryKey for logging.
                foreach(var d in dicPK)
                {
                    valor = FormatarValor(d.Value, d.Key);
                    if (!string.IsNullOrWhiteSpace(where))
                    {
                        where += " AND ";
                    }
                    where += $"{d.Key} = {valor}";

                    if (!primaryKey.Equals(string.Empty))
                    {
                        primaryKey += "|";
                    }
                    primaryKey += $"{d.Value}";
                }

                // No keys means the row is new and only an INSERT makes sense.
                if (dicPK.Count == 0)
                {
                    isInsert = true; 
                }

                foreach (var d in dicDados)
                {
                    valor = FormatarValor(d.Value, d.Key);

                    // For a new notasfiscais row, a numero equal to the last stored numbering is
                    // moved up by one: last 120 and given 120 gives 121. The value must be a boxed
                    // int for the cast.
                    if(isInsert && nomeTabela.ToLower().Equals("notasfiscais") && d.Key.ToLower().Equals("numero"))
                    {
                        int ultimoNF = NotasFiscaisDAO.ObterUltimaNumeracao();
                        int nfAtual = (int)d.Value;

                        if(ultimoNF == nfAtual)
                        {
                            nfAtual++;
                            var d2 = new KeyValuePair<string, object>("Numero", nfAtual);
                            valor = FormatarValor(d2.Value, d2.Key);
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(camposInsert))
                    {
                        camposInsert += ", ";
                    }
                    if (!string.IsNullOrWhiteSpace(valoresInsert))
                    {
                        valoresInsert += ", ";
                    }

                    // Every data column goes into the INSERT column and value lists and into the
                    // UPDATE SET list at once.
                    camposInsert += d.Key;
                    valoresInsert += $"{valor}";


                    if (!camposValoresUpdate.Equals(string.Empty))
                    {
                        camposValoresUpdate += ", ";
                    }

                    camposValoresUpdate += $"{d.Key} = {valor}";
                }

                strQryInsert = $"INSERT INTO {nomeTabela} ({camposInsert}) VALUES ({valoresInsert})";
                strQryUpdate = $"UPDATE {nomeTabela} SET {camposValoresUpdate} WHERE {where}";

                // Without keys the UPDATE would have an empty WHERE, so the INSERT is run in its
                // place.
                if(dicPK.Count == 0)
                {
                    strQryUpdate = strQryInsert;
                    isInsert = true; 
                }


                string campos = string.Empty;
                string valores = string.Empty;
                Dictionary<string, object> dicDadosBuscados = new Dictionary<string, object>();

                // Before saving, the current row is read so old and new values can be compared;
                // each old value is formatted like the new one, passing the new value as the third
                // argument.
                if (isGravarLog && !string.IsNullOrWhiteSpace(where))
                {
                    DataTable dtTemp = (DataTable)ExecutarComando($"SELECT {camposInsert} FROM {nomeTabela} WHERE {where}", TipoComando.ExecuteDataTable);
                    if (dtTemp.Rows.Count > 0)
                    {
                        foreach(var dados in dicDados)
                        {
                            dicDadosBuscados.Add(dados.Key, FormatarValor(dtTemp.Rows[0][dados.Key].ToString(), dados.Key, dicDados.FirstOrDefault(u => u.Key == dados.Key).Value));
                        }
                    }
                }


                // A boxed 0 from the UPDATE means no row was affected, so the INSERT runs unless
                // isSomenteExecutarUpdate is set; with no keys the statement run was already the
                // INSERT.
                if (ExecutarComando(strQryUpdate, TipoComando.ExecuteNonQuery).Equals(0) && !isSomenteExecutarUpdate)
                {
                    ExecutarComando(strQryInsert, TipoComando.ExecuteNonQuery);
                    isInsert = true;
                }

                    
                    // Only an update of a row that was found gets a change log. Values are
                    // compared with apostrophes removed, and key columns and columns whose names
                    // contain Imagem or Logomarca are skipped; Nome changing from Ana to Ane logs
                    // "Nome = Ana" and "Nome = Ane".
                    if (isGravarLog && !isInsert && dicDadosBuscados.Count > 0)
                    {
                        foreach (var dados in dicDados)
                        {
                            string valorBuscado = dicDadosBuscados.FirstOrDefault(u => u.Key.Equals(dados.Key)).Value.ToString().Replace("'", string.Empty);
                            string valorNovo = FormatarValor(dados.Value, dados.Key, dados.Value).ToString().Replace("'", string.Empty);

                            if (!dicPK.Contains(dados) && !valorNovo.Equals(valorBuscado) && !dados.Key.ToString().Contains("Imagem") && !dados.Key.ToString().Contains("Logomarca"))
                            {
                                if (!string.IsNullOrWhiteSpace(campos))
                                {
                                    campos += ", ";
                                }
                                if (!string.IsNullOrWhiteSpace(valores))
                                {
                                    valores += ", ";
                                }
                                campos += $"{dados.Key} = {valorBuscado}";
                                valores += $"{dados.Key} = {valorNovo}";
                            }
                        }

                        if (!campos.Equals(string.Empty))
                        {
                            LogSQLDAO.Gravar(new LogSQL()
                            {
                                NomeTabela = nomeTabela,
                                PrimaryKey = primaryKey,
                                TipoEventoLog = LogSQL.TipoEvento.Alteração,
                                Usuario = new UsuarioMin()
                                {
                                    CodigoUsuario = Parametros.Usuario.CodigoUsuario
                                },
                                Observacao = "Dados antigos: " + campos,
                                Observacao2 = "Dados novos: " + valores
                            });

                            // isInsert is reused here as a "something changed" flag so the
                            // synchronization step below runs for logged updates too.
                            isInsert = true;
                        }
                    }

                    // Synchronization is marked only when logging is on and the row was inserted
                    // or had logged changes; updates with no real change are not marked.
                    if (isGravarLog & isInsert)
                    {
                        VerificarAlteracaoDados(nomeTabela, primaryKey);
                    }
                
                // Also true when the UPDATE matched nothing and isSomenteExecutarUpdate prevented
                // the INSERT.
                retorno = true;
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }

            return retorno;
        }

        private static void VerificarAlteracaoDados(string nomeTabela, string primaryKey)
        {
            try
            {
                // Only the tables listed here are tracked for synchronization; names are compared
                // with exact case and other tables are ignored.
                if (nomeTabela.Equals(CategoriasDAO.NomeTabela) || nomeTabela.Equals(MercadoriasDAO.NomeTabela) 
                    || nomeTabela.Equals(TabelasPrecoDAO.NomeTabela) || nomeTabela.Equals(UsuariosDAO.NomeTabela) || nomeTabela.Equals(EntidadesDAO.NomeTabela) || nomeTabela.Equals(ConfiguracoesDAO.NomeTabela)
                    || nomeTabela.Equals("TabelasPrecoMercadorias") || nomeTabela.Equals("MercadoriasTamanhos")|| nomeTabela.Equals("CategoriasTiposComplementos")|| nomeTabela.Equals("CategoriasObservacoes")
                    || nomeTabela.Equals(ComplementosDAO.NomeTabela) || nomeTabela.Equals(ObservacoesDAO.NomeTabela) || nomeTabela.Equals(FormasPagamentoDAO.NomeTabela) || nomeTabela.Equals(OperadorasDAO.NomeTabela)
                    || nomeTabela.Equals("FormasPagamentoOperadoras") || nomeTabela.Equals(PromocoesDAO.NomeTabela) || nomeTabela.Equals("PromocoesDias") || nomeTabela.Equals("ComandasCadastradas") || nomeTabela.Equals(CaixasDAO.NomeTabela)
                    || nomeTabela.Equals("CategoriasTamanhos"))
                {
                    // A key of "0" is replaced with the last generated auto-increment id, which
                    // relies on the insert that produced it having just run.
                    if(primaryKey.Equals("0"))
                    {
                        primaryKey = RecuperarAutoIncrement().ToString();
                    }

                    // For these linking tables only composite keys (containing "|") are recorded;
                    // a single-part key returns without marking.
                    if(!primaryKey.Contains("|"))
                    {
                        if(nomeTabela.Equals("TabelasPrecoMercadorias") || nomeTabela.Equals("MercadoriasTamanhos")
                            || nomeTabela.Equals("CategoriasTiposComplementos") || nomeTabela.Equals("CategoriasObservacoes") 
                            || nomeTabela.Equals("FormasPagamentoOperadoras") || nomeTabela.Equals("PromocoesDias") || nomeTabela.Equals("CategoriasTamanhos"))
                        {
                            return;
                        }
                    }

                    

                    // Each user has one RegistrosSincronizacao row per table, holding keys wrapped
                    // in dots and joined by commas, such as ".5.,.15.".
                    foreach (var u in UsuariosDAO.ListarMin().ToList())
                    {
                        string registros = string.Empty;
                        DataTable dt = (DataTable)ExecutarComando($"SELECT * FROM RegistrosSincronizacao WHERE RegistroUsuario={u.CodigoUsuario} AND NomeTabela={At(nomeTabela)}", TipoComando.ExecuteDataTable);
                        if(dt.Rows.Count > 0)
                        {
                           registros = dt.Rows[0]["Registros"].ToString();
                        }

                        // Wrapping the key in dots keeps "5" from matching inside "15", so each
                        // key is added only once per user.
                        if (!registros.Contains("." + primaryKey + "."))
                        {
                            if(!registros.Trim().Equals(string.Empty))
                            {
                                registros += ",";
                            }
                            registros += "." + primaryKey + ".";
                            // Saved through GravarRegistro with logging off, so this write is not
                            // logged and does not call this method again; the first time, the
                            // UPDATE matches nothing and the INSERT creates the row.
                            GravarRegistro("RegistrosSincronizacao", new Dictionary<string, object>()
                            {
                                {"RegistroUsuario", u.CodigoUsuario},
                                {"NomeTabela", nomeTabela}
                            },
                            new Dictionary<string, object>()
                            {
                                 {"RegistroUsuario", u.CodigoUsuario},
                                 {"NomeTabela", nomeTabela},
                                 {"Registros", registros}
                            }, false);
                        }

                        
                    }
                }
            }
            catch(Exception ex)
            {
                Auxiliar.RecuperarErro(ex);
            }
        }

        /// <summary>
        /// Returns the stored key text for one user and table, plus a list of keys only when they
        /// are composite.
        /// </summary>
        public static Tuple<string, List<string>> ListarRegistrosSincronizacao(int registroUsuario, string nomeTabela)
        {
            string dados = string.Empty;
            try
            {
                DataTable dt = (DataTable)ExecutarComando($"SELECT * FROM RegistrosSincronizacao WHERE RegistroUsuario={registroUsuario} AND NomeTabela={At(nomeTabela)}", TipoComando.ExecuteDataTable);
                if (dt.Rows.Count > 0)
                {
                    // Dots become spaces and the ends are trimmed: ".5|2.,.7|2." becomes "5|2 ,
                    // 7|2", and ".5.,.15." becomes "5 , 15".
                    dados = dt.Rows[0]["Registros"].ToString().Replace(".", " ").Trim();
                }

                // Only composite keys are split into the list, and the entries keep their spaces,
                // so "5|2 , 7|2" gives "5|2 " and " 7|2"; single keys return an empty list with
                // the text alone.
                if(dados.Contains("|"))
                {
                    return (new Tuple<string, List<string>>(dados, dados.Split(',').ToList()));
                }
                
                return (new Tuple<string, List<string>>(dados, new List<string>()));
            }
            catch(Exception ex)
            {
                // Errors are rethrown to the caller instead of being reported here.
                throw ex;
            }
        }

        /// <summary>
        /// Clears one table's pending keys for one user; returns an empty string on success or the
        /// error message.
        /// </summary>
        public static string LimparTabelaRegistroSincronizacao(int registroUsuario, string nomeTabela)
        {
            string retorno = string.Empty;
            try
            {
                ExecutarComando($"DELETE FROM RegistrosSincronizacao WHERE RegistroUsuario={registroUsuario} AND NomeTabela={At(nomeTabela)}", TipoComando.ExecuteNonQuery);
            }
            catch(Exception ex)
            {
                retorno = ex.Message;
            }

            return retorno;
        }

        /// <summary>
        /// Clears pending keys for every table of one user; returns an empty string on success or
        /// the error message.
        /// </summary>
        public static string LimparRegistrosSincronizacao(int registroUsuario)
        {
            string retorno = string.Empty;
            try
            {
                ExecutarComando($"DELETE FROM RegistrosSincronizacao WHERE RegistroUsuario={registroUsuario}", TipoComando.ExecuteNonQuery);
            }
            catch (Exception ex)
            {
                retorno = ex.Message;
            }

            return retorno;
        }

        /// <summary>
        /// Coloca o texto Informado dentro de Apóstrofes (' texto ')
        /// </summary>
        /// <param name="txt">Texto que deseja colocar dentro de Apóstrofes</param>
        public static string At(string txt)
        {
            // Apostrophes are removed, not escaped, before quoting: O'Brien becomes 'OBrien'.
            return "'" + txt.Replace("'", string.Empty) + "'";
        }

        /// <summary>
        /// Formata uma Data para o Formato que o MySQL trabalha, ex.: Ano-Mês-Dia
        /// </summary>
        /// <param name="dateTime">Valor da Data</param>
        public static string Adt(DateTime dateTime)
        {
            // Keeps only the date part, quoted through At.
            return At(dateTime.ToString("yyyy-MM-dd"));
        }

        /// <summary>
        /// Formata uma Data com Horário para o Formato que o MySQL trabalha, ex.: Ano-Mês-Dia horas:minutos:segundos
        /// </summary>
        /// <param name="dateTime">Valor da Data</param>
        /// <returns></returns>
        public static string Adth(DateTime dateTime)
        {
            // Uses a 24-hour clock, so 3 PM is written as 15:00:00 inside quotes.
            return $"'{dateTime.ToString("yyyy-MM-dd HH:mm:ss")}'";
        }

        /// <summary>
        /// Formata um Decimal para o Formato que o MySQL trabalha, ex.: 100.00, trocando a vírgula por ponto
        /// </summary>
        /// <param name="valor">Valor do Decimal</param>
        public static string ADec(decimal valor)
        {
            // The decimal is printed in the current culture and any comma is swapped for a dot, so
            // 100,50 becomes '100.50'; the result is quoted like text.
            return "'" + valor.ToString().Replace(',', '.') + "'";
        }
    }
}
