/*
 * Turns a literal multi-row INSERT statement into a parameterised insert into one given table. A
 * regular expression checks the shape of the whole text, and the column list is rebracketed. Each
 * literal value becomes its own numbered parameter before a single INSERT runs and is committed. A
 * text that does not match, or any exception, gives false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace BellaNo
{
    public class BaseDAL
    {
        /// <summary>
        /// A value is a quoted string that uses '' for a quote inside it, an integer that may be
        /// negative, or NULL. Linha is a parenthesised, comma-separated list of such values.
        /// </summary>
        const string Valor = @"'(?:[^']|'')*'|-?\d+|NULL";
        const string Linha = @"\(\s*(?:" + Valor + @")\s*(?:,\s*(?:" + Valor + @")\s*)*\)";

        /// <summary>
        /// Grava as linhas de um comando "INSERT INTO tabela (colunas) VALUES (...), (...)" na tabela informada.
        /// O texto não é executado: cada valor (inteiro, 'texto' ou NULL) segue como parâmetro; outro comando ou outra tabela é recusado.
        /// </summary>
        public bool InsertOrUpdateDefault(string cmd, string tabela)
        {
            try
            {
                // The pattern is anchored at both ends. INTO, a dbo schema, brackets and a closing
                // semicolon are optional, and any other text around the statement makes the match
                // fail.
                Match insert = Regex.Match(cmd, @"^\s*INSERT\s+(?:INTO\s+)?(?:\[?dbo\]?\.)?\[?" + tabela + @"\]?\s*\((?<colunas>\s*\[?\w+\]?\s*(?:,\s*\[?\w+\]?\s*)*)\)\s*VALUES\s*(?<linhas>" + Linha + @"(?:\s*,\s*" + Linha + @")*)\s*;?\s*$", RegexOptions.IgnoreCase);

                if (!insert.Success)
                    return false;

                string colunas = string.Join(",", insert.Groups["colunas"].Value.Split(',').Select(c => "[" + c.Trim().Trim('[', ']') + "]"));
                Dictionary<string, object> parametros = new Dictionary<string, object>();
                List<string> linhas = new List<string>();

                foreach (Match linha in Regex.Matches(insert.Groups["linhas"].Value, Linha, RegexOptions.IgnoreCase))
                {
                    List<string> nomes = new List<string>();

                    foreach (Match valor in Regex.Matches(linha.Value, Valor, RegexOptions.IgnoreCase))
                    {
                        // Names come from the running count across all rows, so they never repeat.
                        // For example, VALUES (1, 'a''b'), (NULL, -2) gives @p0=1, @p1=a'b,
                        // @p2=null and @p3=-2, with the rows (@p0,@p1),(@p2,@p3).
                        string nome = "@p" + parametros.Count;
                        // Quotes are stripped and '' becomes a single quote. An integer too large
                        // for Int32 makes Convert throw, so the method returns false.
                        parametros[nome] = valor.Value.StartsWith("'") ? valor.Value.Substring(1, valor.Value.Length - 2).Replace("''", "'")
                            : valor.Value.ToUpper() == "NULL" ? null : (object)Convert.ToInt32(valor.Value);
                        nomes.Add(nome);
                    }

                    linhas.Add("(" + string.Join(",", nomes) + ")");
                }

                using (SqlServerDb DB = new SqlServerDb())
                {
                    DB.Execute(string.Format("INSERT INTO [dbo].[{0}] ({1}) VALUES {2}", tabela, colunas, string.Join(",", linhas)), parametros, CommandType.Text);
                    DB.Commit();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
