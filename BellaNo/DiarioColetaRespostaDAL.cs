/*
 * Saves a batch of collection answers with one multi-row INSERT, executed and committed on a
 * single SqlServerDb. Any exception, including one raised by a null nested object, becomes a false
 * return.
 */
using CyriFen;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace BellaNo
{
    public class DiarioColetaRespostaDAL : BaseDAL
    {
        public bool SalvarRespostas(List<DiarioColetaResposta> lstRespostas)
        {
            try
            {
                string insert_sql = "INSERT INTO [dbo].[diario_coleta_respostas] ([id_diario_coleta],[id_usuario],[resposta],[id_filial]) VALUES ";
                using (SqlServerDb DB = new SqlServerDb())
                {
                    List<string> value = new List<string>();
                    foreach (DiarioColetaResposta resp in lstRespostas)
                    {
                        // Each tuple must follow the column order declared above, with the answer
                        // third as an integer literal. Two answers yield two tuples joined by a
                        // comma. An empty list leaves nothing after VALUES.
                        value.Add(string.Format("({0},{1},{2},{3})", resp.DiarioColeta.Id, resp.Usuario.Id, Convert.ToInt32(resp.Resposta), resp.Filial.Id));
                    }

                    insert_sql += string.Join(",", value);

                    DB.Execute(insert_sql, CommandType.Text);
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
