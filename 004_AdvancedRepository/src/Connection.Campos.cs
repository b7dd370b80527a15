/*
 * Turns C# values and CampoBD column descriptions into MySQL text, and keeps a table's schema in
 * line with its CampoBD list. FormatarValor turns one value into the literal placed in SQL text.
 * The ObterNomeTipoCampo and ObterValorPadrao helpers build column definitions, and the
 * DATE_FORMAT helpers wrap column expressions. RecuperarTabela reads CampoBD attributes from a
 * type's properties and passes them to AtualizarTabela. AtualizarTabela either creates the table
 * or asks IncluirCampoTabela, which checks the shared ListaCamposExistentes snapshot, for ADD or
 * MODIFY statements per column.
 */
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Advanced.Domain.Entities;
using static Advanced.Domain.Entities.Atributos;
using Advanced.Functions;

namespace Advanced.Repository
{
    public static partial class Connection
    {
        public static object FormatarValor(object valor, string nomeObjeto, object valor2 = null)
        {
            // The type name is lower-cased so it can be matched against lower-cased names below,
            // such as "datetime", "string" or "enumcategoria"; it stays null when valor is null.
            string tipo = valor?.GetType().Name.ToLower();

            // When both values are null, the function returns the SQL keyword as text rather than
            // a C# null.
            if (valor == null && valor2 == null)
            {
                return "null";
            }
            
            // A non-null valor2 overrides the detected type, so a caller can force valor to be
            // treated as, for example, a DateTime even when it arrives as a string.
            if (valor2 != null)
            {
                tipo = valor2.GetType().Name.ToLower();
            }

            // Date text is only reformatted when valor2 supplies the type and Auxiliar.IsDate
            // parses valor to something other than DateTime.MinValue.
            if (tipo?.Equals(nameof(DateTime).ToLower()) == true && valor2 != null)
            {
                if (!Auxiliar.IsDate(valor.ToString()).Equals(DateTime.MinValue))
                {
                    // The "datahora" test must come before the "data" test, because any name
                    // containing "datahora" also contains "data".
                    if (nomeObjeto.ToLower().Contains("datahora")) // Caso o campo seja dataHora, deve enviar com horário ('yyyy-MM-dd HH:mm:ss.fff') //
                    {
                        valor = Auxiliar.IsDate(valor.ToString()).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                        // Switching tipo to string sends the formatted text through the string
                        // branch below instead of the DateTime branches.
                        tipo = nameof(String).ToLower();
                    }
                    else if (nomeObjeto.ToLower().Contains("data")) // Caso o campo seja data, deve enviar sem horário ('yyyy-MM-dd') //
                    {
                        valor = Auxiliar.IsDate(valor.ToString()).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        tipo = nameof(String).ToLower();
                    }
                }
            }

            // A byte array's ToString is its type name, so binary values are replaced by an empty
            // string.
            if (valor.ToString() == "System.Byte[]")
            {
                valor = string.Empty;
            }

            // Text and the three enum type names listed here all go through At with their string
            // form.
            if (tipo.Equals(nameof(String).ToLower())
                || tipo.Equals("enummodulo")
                || tipo.Equals("enumcategoria")
                || tipo.Equals("enumtipocst"))
            {
                valor = At(valor.ToString());
            }
            else if (tipo.Equals(nameof(DateTime).ToLower()) && (valor.Equals(DateTime.MinValue) || valor.ToString().Equals(string.Empty)))
            {
                valor = "null";
            }
            else if (tipo.Equals(nameof(DateTime).ToLower()) && nomeObjeto.ToLower().Contains("datahora"))
            {
                valor = Adth((DateTime)valor);
            }
            else if (tipo.Equals(nameof(DateTime).ToLower()))
            {
                valor = Adt((DateTime)valor);
            }
            else if (tipo.Equals(nameof(Double).ToLower()) || tipo.Equals(nameof(Decimal).ToLower()))
            {
                // Double and decimal values are first parsed from their text by Auxiliar.IsDecimal
                // before being passed to ADec.
                valor = ADec(Auxiliar.IsDecimal(valor.ToString()));
            }
            else if (tipo.Equals(nameof(Boolean).ToLower()))
            {
                // Booleans become 1 or 0. Any other type, such as int or long, is returned
                // unchanged.
                valor = Convert.ToInt32(valor);
            }

            return valor;
        }

        /// <summary>
        /// Maps a CampoBD to the MySQL type text used in CREATE TABLE and ALTER TABLE. An unlisted
        /// TipoCampo leaves the text empty, apart from a possible AUTO_INCREMENT suffix.
        /// </summary>
        private static string ObterNomeTipoCampo(CampoBD campo)
        {
            string nomeTipo = string.Empty;

            if (campo.TipoCampo == TipoCampo.Text)
            {
                nomeTipo = "text";
            }
            else if (campo.TipoCampo == TipoCampo.String)
            {
                // TamanhoCampo is inserted verbatim, so a String field with size "60" yields
                // "varchar (60)".
                nomeTipo = $"varchar ({campo.TamanhoCampo})";
            }
            else if (campo.TipoCampo == TipoCampo.Int)
            {
                nomeTipo = "int";
            }
            else if (campo.TipoCampo == TipoCampo.Date)
            {
                nomeTipo = "date";
            }
            else if (campo.TipoCampo == TipoCampo.DateTime)
            {
                nomeTipo = "datetime";
            }
            else if (campo.TipoCampo == TipoCampo.Double)
            {
                nomeTipo = "double";
            }
            else if (campo.TipoCampo == TipoCampo.SmallInt)
            {
                nomeTipo = "smallint";
            }
            else if (campo.TipoCampo == TipoCampo.Longblob)
            {
                nomeTipo = "longblob";
            }
            else if (campo.TipoCampo == TipoCampo.Decimal)
            {
                // A blank TamanhoCampo gives the default precision, so a Decimal with no size
                // becomes "decimal (15,3)", and "10,2" becomes "decimal (10,2)".
                nomeTipo = $"decimal ({(string.IsNullOrWhiteSpace(campo.TamanhoCampo) ? "15,3" : campo.TamanhoCampo)})";
            }
            else if (campo.TipoCampo == TipoCampo.Boolean)
            {
                nomeTipo = "bit";
            }
            else if (campo.TipoCampo == TipoCampo.MediumText)
            {
                nomeTipo = "mediumtext";
            }
            else if (campo.TipoCampo == TipoCampo.TinyInt)
            {
                nomeTipo = "tinyint";
            }
            else if (campo.TipoCampo == TipoCampo.BigInt)
            {
                nomeTipo = "bigint";
            }
            else if (campo.TipoCampo == TipoCampo.LongText)
            {
                nomeTipo = "longtext";
            }

            // AUTO_INCREMENT is appended after the type for any TipoCampo, for example "int
            // AUTO_INCREMENT".
            if (campo.IsAutoIncrement)
            {
                nomeTipo += $" AUTO_INCREMENT";
            }

            return nomeTipo;
        }

        /// <summary>
        /// Reverse mapping from a bare MySQL type name to TipoCampo. The comparisons are exact, so
        /// the name must be lower-case and have no size; "varchar(60)", "VARCHAR" and names with no
        /// branch all fall back to Int.
        /// </summary>
        private static TipoCampo ObterTipoCampo(string nome)
        {
            TipoCampo tipo = TipoCampo.Int;

            if (nome == "text")
            {
                tipo = TipoCampo.Text;
            }
            else if (nome == "varchar")
            {
                tipo = TipoCampo.String;
            }
            else if (nome == "int")
            {
                tipo = TipoCampo.Int;
            }
            else if (nome == "date")
            {
                tipo = TipoCampo.Date;
            }
            else if (nome == "datetime")
            {
                tipo = TipoCampo.DateTime;
            }
            else if (nome == "double")
            {
                tipo = TipoCampo.Double;
            }
            else if (nome == "longblob")
            {
                tipo = TipoCampo.Longblob;
            }
            else if (nome == "decimal")
            {
                tipo = TipoCampo.Decimal;
            }
            else if (nome == "bit")
            {
                tipo = TipoCampo.Boolean;
            }
            else if (nome == "mediumtext")
            {
                tipo = TipoCampo.MediumText;
            }
            else if (nome == "tinyint")
            {
                tipo = TipoCampo.TinyInt;
            }
            else if (nome == "bigint")
            {
                tipo = TipoCampo.BigInt;
            }
            else if (nome == "longtext")
            {
                tipo = TipoCampo.LongText;
            }

            return tipo;
        }

        /// <summary>
        /// Builds the DEFAULT clause of a column definition. A blank ValorPadrao falls back to ''
        /// for String and 0 for the integer, decimal and Boolean types, and yields no clause for
        /// other types such as dates or text.
        /// </summary>
        private static string ObterValorPadrao(CampoBD campo)
        {
            string valorPadrao = string.Empty;

            if (string.IsNullOrWhiteSpace(campo.ValorPadrao))
            {
                if (campo.TipoCampo == TipoCampo.String)
                {
                    valorPadrao = "default ''";
                }
                else if (campo.TipoCampo == TipoCampo.Int || campo.TipoCampo == TipoCampo.SmallInt
                    || campo.TipoCampo == TipoCampo.Decimal || campo.TipoCampo == TipoCampo.TinyInt
                    || campo.TipoCampo == TipoCampo.BigInt || campo.TipoCampo == TipoCampo.Boolean)
                {
                    valorPadrao = "default 0";
                }
            }
            else
            {
                // A non-blank ValorPadrao is inserted as given, so text defaults must already
                // carry their quotes, for example "'N'".
                valorPadrao = "default " + campo.ValorPadrao;
            }

            return valorPadrao;
        }

        public static string DataHoraParaDataSQL(string nomeCampo)
        {
            // Keeps only the date part as 'yyyy-MM-dd'.
            return $"DATE_FORMAT({nomeCampo}, '%Y-%m-%d')";
        }

        public static string DataParaSQL(string nomeCampo)
        {
            // Keeps date and time down to seconds, e.g. 'yyyy-MM-dd HH:mm:ss'.
            return $"DATE_FORMAT({nomeCampo}, '%Y-%m-%d %H:%i:%s')";
        }

        public static string DataHoraParaAnoSQL(string nomeCampo)
        {
            return $"DATE_FORMAT({nomeCampo}, '%Y')";
        }

        public static string DataHoraParaHoraSQL(string nomeCampo)
        {
            // Hour and minute in 24-hour form, such as '14:05'.
            return $"DATE_FORMAT({nomeCampo}, '%H:%i')";
        }

        public static string DataHoraParaMesSQL(string nomeCampo)
        {
            return $"DATE_FORMAT({nomeCampo}, '%m')";
        }

        public static string DataHoraParaDiaSQL(string nomeCampo)
        {
            return $"DATE_FORMAT({nomeCampo}, '%d')";
        }

        /// <summary>
        /// For a missing table, it gathers every column definition and the primary key names into
        /// one CREATE TABLE. For an existing table, it runs one ALTER per non-key column whose
        /// definition is missing or differs.
        /// </summary>
        public static void AtualizarTabela(string nomeTabela, List<CampoBD> listaCampos)
        {
            try
            {
                Auxiliar.AtualizarLoading($"Atualizando {nomeTabela}...");

                string campos = string.Empty;
                string primaryKeys = string.Empty;

                // Existence is checked once before the loop, so every field follows the same
                // create or alter path.
                bool existeTabela = VerificarExistenciaTabela(nomeTabela);

                foreach (CampoBD campo in listaCampos)
                {
                    if (!existeTabela)
                    {
                        if (campo.IsPrimaryKey)
                        {
                            if (!string.IsNullOrWhiteSpace(primaryKeys))
                            {
                                primaryKeys += ", ";
                            }

                            primaryKeys += campo.NomeCampo;
                        }

                        // Without the ALTER prefix, IncluirCampoTabela returns only "name type
                        // ..."; the trailing ", " lets the PRIMARY KEY clause follow the last
                        // column.
                        campos += IncluirCampoTabela(nomeTabela, campo, false) + ", ";
                    }
                    else if (!campo.IsPrimaryKey)
                    {
                        string incluirCampo = IncluirCampoTabela(nomeTabela, campo);

                        if (!string.IsNullOrWhiteSpace(incluirCampo))
                        {
                            ExecutarComando(incluirCampo);
                        }
                    }
                }

                // CREATE TABLE only runs when at least one field is a primary key. With no key
                // fields, a missing table is not created and the gathered column text is
                // discarded.
                if (!string.IsNullOrWhiteSpace(primaryKeys))
                {
                    ExecutarComando($"CREATE TABLE {nomeTabela} ({campos} PRIMARY KEY ({primaryKeys}))");
                }
            }
            catch (Exception ex)
            {
                // Errors are handed to Auxiliar.RecuperarErro instead of being thrown, so
                // statements already executed stay applied.
                Auxiliar.RecuperarErro(ex, true);
            }
        }

        /// <summary>
        /// Returns the SQL for one column: an ADD when the column is missing, a MODIFY when it
        /// differs, or an empty string when it already matches. The result is empty too if an
        /// exception is caught before any text is built.
        /// </summary>
        static string IncluirCampoTabela(string nomeTabela, CampoBD campo, bool isIncluirAlterTable = true)
        {
            string incluirCampo = string.Empty;

            try
            {
                string campoNulo = campo.IsNulo ? "NULL" : "NOT NULL";

                // The lookup compares against lower-cased table and column names, so
                // ListaCamposExistentes must hold its entries in lower case to be found.
                CampoBD campoExistente = ListaCamposExistentes.FirstOrDefault(c => c.NomeTabela == nomeTabela.ToLower() && c.NomeCampo == campo.NomeCampo.ToLower());

                if (campoExistente == null)
                {
                    // A placeholder with an empty name stands for "column not found" and sends
                    // control into the add branch.
                    campoExistente = new CampoBD(string.Empty, TipoCampo.String, string.Empty, false, false, false, string.Empty);
                }

                if (string.IsNullOrWhiteSpace(campoExistente.NomeCampo))
                {
                    if (isIncluirAlterTable)
                    {
                        incluirCampo = $"ALTER TABLE {nomeTabela} ADD ";
                    }

                    incluirCampo += $"{campo.NomeCampo} {ObterNomeTipoCampo(campo)}";

                    // Primary key columns get only their name and type, with no NULL or DEFAULT
                    // clause.
                    if (!campo.IsPrimaryKey)
                    {
                        incluirCampo += "  " + campoNulo + " " + ObterValorPadrao(campo);
                    }

                    if (isIncluirAlterTable)
                    {
                        incluirCampo += ";";
                    }
                }
                else
                {
                    string valorPadrao = campo.ValorPadrao;

                    // A blank desired default is normalised to the literal the database would
                    // report, for example "0" for Int, so that a missing default does not count as
                    // a difference.
                    if (string.IsNullOrWhiteSpace(campo.ValorPadrao))
                    {
                        if (campo.TipoCampo == TipoCampo.Int || campo.TipoCampo == TipoCampo.SmallInt
                            || campo.TipoCampo == TipoCampo.Decimal || campo.TipoCampo == TipoCampo.TinyInt
                            || campo.TipoCampo == TipoCampo.BigInt || campo.TipoCampo == TipoCampo.Boolean)
                        {
                            valorPadrao = "0";
                        }
                        else if (campo.TipoCampo == TipoCampo.String)
                        {
                            valorPadrao = "''";
                        }
                        else if (campo.TipoCampo == TipoCampo.DateTime || campo.TipoCampo == TipoCampo.Date)
                        {
                            valorPadrao = "NULL";
                        }
                    }

                    string valorPadraoTabelaAtual = campoExistente.ValorPadrao;
                    if (campo.TipoCampo == TipoCampo.Decimal)
                    {
                        // For Decimal columns, the existing default is parsed with
                        // Auxiliar.IsDecimal and turned back into text before the comparison.
                        valorPadraoTabelaAtual = Auxiliar.IsDecimal(valorPadraoTabelaAtual).ToString();
                    }

                    // This blank check reads the raw existing default, not the reparsed one, and
                    // applies the same fallbacks as for the desired default.
                    if (string.IsNullOrWhiteSpace(campoExistente.ValorPadrao))
                    {
                        if (campo.TipoCampo == TipoCampo.Int || campo.TipoCampo == TipoCampo.SmallInt
                            || campo.TipoCampo == TipoCampo.Decimal || campo.TipoCampo == TipoCampo.TinyInt
                            || campo.TipoCampo == TipoCampo.BigInt || campo.TipoCampo == TipoCampo.Boolean)
                        {
                            valorPadraoTabelaAtual = "0";
                        }
                        else if (campo.TipoCampo == TipoCampo.String)
                        {
                            valorPadraoTabelaAtual = "''";
                        }
                        else if (campo.TipoCampo == TipoCampo.DateTime || campo.TipoCampo == TipoCampo.Date)
                        {
                            valorPadraoTabelaAtual = "NULL";
                        }
                    }

                    // Because && binds tighter than ||, a size difference only counts for String
                    // columns. Defaults are compared without regard to case, so "null" and "NULL"
                    // match.
                    if (campoExistente.IsNulo != campo.IsNulo || campoExistente.TamanhoCampo != campo.TamanhoCampo && campo.TipoCampo == TipoCampo.String 
                        || valorPadraoTabelaAtual.ToUpper() != valorPadrao.ToUpper() || campoExistente.TipoCampo != campo.TipoCampo)
                    {
                        // MODIFY COLUMN restates the full definition (type, nullability and
                        // default) built from the desired CampoBD.
                        incluirCampo += $"ALTER TABLE {nomeTabela} MODIFY COLUMN {campo.NomeCampo} {ObterNomeTipoCampo(campo)} {campoNulo} {ObterValorPadrao(campo)};";
                    }
                }
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }

            return incluirCampo;
        }

        static void RecuperarTabela(string nomeTabela, Type tipo)
        {
            try
            {
                Auxiliar.AtualizarLoading($"Atualizando {nomeTabela}...");

                // Each property carrying a CampoBD attribute adds that attribute instance to the
                // list; only the first instance per property is used.
                var listaCampos = tipo.GetProperties()
                        .Where(prop => Attribute.IsDefined(prop, typeof(CampoBD)))
                        .Select(p => p.GetCustomAttributes(typeof(CampoBD), true))
                        .ToList()
                        .Select(c => c[0] as CampoBD)
                        .ToList();

                AtualizarTabela(nomeTabela, listaCampos);
            }
            catch (Exception ex)
            {
                Auxiliar.RecuperarErro(ex, true);
            }
        }

        static void LimparTabela(string nomeTabela)
        {
            // An empty name or a missing table makes this a no-op instead of a failing TRUNCATE.
            if (!string.IsNullOrEmpty(nomeTabela) && VerificarExistenciaTabela(nomeTabela))
            {
                ExecutarComando("TRUNCATE " + nomeTabela);
            }
        }
    }
}
