/*
 * Loads the entries of the collection diary, with the names of the users who created and deleted
 * them, ordered by ordem. Entries that have a data_exclusao are left out unless show_inativos is
 * true. Any exception makes the method return null, while a query with no rows returns an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using CyriFen;
using CyriFen.Enums;

namespace BellaNo
{
    public class DiarioColetaDAL : BaseDAL
    {
        public List<DiarioColeta> Select(DiarioColeta diario, Boolean show_inativos = false)
        {
            try
            {
                List<SqlParameter> prms = new List<SqlParameter>();
                prms.Add(new SqlParameter("@show_inativos", SqlDbType.Bit) { Value = show_inativos });

                using (SqlServerDb DB = new SqlServerDb())
                {
                    List<DiarioColeta> ListObjects = new List<DiarioColeta>();

                    // NOLOCK lets the read ignore locks held by other transactions, so rows that
                    // are not yet committed can appear. Both joins are LEFT, so a missing user
                    // leaves that name as DBNull instead of dropping the row.
                    DataTable DT = DB.Select(@"SELECT dc.*, uc.nome_usuario AS nome_usuario_criacao, ue.nome_usuario AS nome_usuario_exclusao
                                                FROM diario_coleta dc WITH(NOLOCK)
                                                LEFT JOIN usuario uc ON uc.id_usuario = dc.id_usuario_criacao
                                                LEFT JOIN usuario ue ON ue.id_usuario = dc.id_usuario_exclusao
                                                WHERE @show_inativos = 1 OR dc.data_exclusao IS NULL
                                                ORDER BY dc.ordem", prms, CommandType.Text);

                    foreach (DataRow row in DT.Rows)
                    {
                        // For a row that was never deleted, UsuarioExclusao gets Id 0 and an empty
                        // name, and DataExclusao is DateTime.MinValue. A DBNull in
                        // id_usuario_criacao, tipo_resposta, ordem or data_criacao makes Convert
                        // throw, which turns the whole call into null.
                        ListObjects.Add(new DiarioColeta
                        {
                            Id = Convert.ToInt32(row["id_diario_coleta"]),
                            Residuo = row["residuo"].ToString(),
                            TipoResposta = (EDiarioColetaTipoResposta)Convert.ToInt32(row["tipo_resposta"]),
                            Ordem = Convert.ToInt32(row["ordem"]),
                            UsuarioCriacao = new Usuario { Id = Convert.ToInt32(row["id_usuario_criacao"]), Nome = row["nome_usuario_criacao"].ToString() },
                            UsuarioExclusao = new Usuario { Id = row["id_usuario_exclusao"] == DBNull.Value ? 0 : Convert.ToInt32(row["id_usuario_exclusao"]), Nome = row["nome_usuario_exclusao"] == DBNull.Value ? "" : row["nome_usuario_exclusao"].ToString() },
                            DataCriacao = Convert.ToDateTime(row["data_criacao"]),
                            DataExclusao = row["data_exclusao"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(row["data_exclusao"])
                        });
                    }

                    return ListObjects;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
