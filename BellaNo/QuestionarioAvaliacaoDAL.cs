/*
 * Reads the pending evaluation questions for a user group and login through a stored procedure.
 * Each row, with its creator, remover, area, sector and question group, becomes a
 * QuestionarioAvaliacao. A database scalar function decides whether the evaluation menu is
 * visible. Each call opens its own SqlServerDb, and errors become null for the list and false for
 * the menu check.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using CyriFen;

namespace BellaNo
{
    public class QuestionarioAvaliacaoDAL : BaseDAL
    {
        /// <summary>
        /// Only the group id taken from quest and the login taken from usuario are sent. A null
        /// quest, GrupoUsuario or usuario throws before the connection opens, and the method
        /// returns null.
        /// </summary>
        public List<QuestionarioAvaliacao> Select(QuestionarioAvaliacao quest, Usuario usuario, Boolean show_inativos = false)
        {
            try
            {
                List<SqlParameter> prms = new List<SqlParameter>();
                prms.Add(new SqlParameter("@id_grupo_usuario", SqlDbType.Int) { Value = quest.GrupoUsuario.Id });
                prms.Add(new SqlParameter("@login_usuario", SqlDbType.VarChar, 100) { Value = usuario.Login });

                using (SqlServerDb DB = new SqlServerDb())
                {
                    try
                    {
                        List<QuestionarioAvaliacao> ListObjects = new List<QuestionarioAvaliacao>();

                        // The table is not null-checked before the loop, so a null result ends in
                        // the outer catch and a null return. An empty table gives an empty list.
                        DataTable DT = DB.Select("Usp_QuestionarioAvaliacaoDAL_SelectPendencias", prms, System.Data.CommandType.StoredProcedure);

                        foreach (DataRow row in DT.Rows)
                        {
                            // Optional columns get fixed fallbacks: a missing remover becomes Id 0
                            // with an empty name, and a missing removal date becomes
                            // DateTime.MinValue. A missing area, sector or group becomes a fresh
                            // object with nothing set. Creator id, creation date, ordem and
                            // ordem_fake have no DBNull check, so a NULL in any of them throws.
                            ListObjects.Add(new QuestionarioAvaliacao
                            {
                                Id = Convert.ToInt32(row["id_questionario_avaliacao"]),
                                GrupoUsuario = new GrupoUsuario { Id = Convert.ToInt32(row["id_grupo_usuario"]), Nome = row["nome_grupo_usuario"].ToString() },
                                Ordem = Convert.ToInt32(row["ordem"]),
                                OrdemFake = Convert.ToInt32(row["ordem_fake"]),
                                UsuarioCriacao = new Usuario { Id = Convert.ToInt32(row["id_usuario_criacao"]), Nome = row["nome_usuario_criacao"].ToString() },
                                UsuarioExclusao = new Usuario { Id = row["id_usuario_exclusao"] == DBNull.Value ? 0 : Convert.ToInt32(row["id_usuario_exclusao"]), Nome = row["nome_usuario_exclusao"] == DBNull.Value ? "" : row["nome_usuario_exclusao"].ToString() },
                                DataCriacao = Convert.ToDateTime(row["data_criacao"]),
                                DataExclusao = row["data_exclusao"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(row["data_exclusao"]),
                                Pergunta = row["pergunta"].ToString(),
                                AreaQuestionarioAvaliacao = row["id_area_questionario_avaliacao"] == DBNull.Value ? new AreaQuestionarioAvaliacao { } : new AreaQuestionarioAvaliacao { Id = Convert.ToInt32(row["id_area_questionario_avaliacao"]), Nome = row["nome_area"].ToString() },
                                SetorQuestionarioAvaliacao = row["id_setor_questionario_avaliacao"] == DBNull.Value ? new SetorQuestionarioAvaliacao { } : new SetorQuestionarioAvaliacao { Id = Convert.ToInt32(row["id_setor_questionario_avaliacao"]), Nome = row["nome_setor"].ToString() },
                                GrupoQuestionarioAvaliacao = row["id_grupo_questionario_avaliacao"] == DBNull.Value ? new GrupoQuestionarioAvaliacao { } : new GrupoQuestionarioAvaliacao { Id = Convert.ToInt32(row["id_grupo_questionario_avaliacao"]), Nome = row["nome_grupo"].ToString() }
                            });
                        }

                        return ListObjects;
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Converts the scalar function's result to a boolean. An error at either catch level gives
        /// false, which reads the same as a denial.
        /// </summary>
        public bool VisualizaMenu(int id_usuario, int id_grupo_usuario)
        {
            try
            {
                List<SqlParameter> prms = new List<SqlParameter>();
                prms.Add(new SqlParameter("@id_usuario", SqlDbType.Int) { Value = id_usuario });
                prms.Add(new SqlParameter("@id_grupo_usuario", SqlDbType.Int) { Value = id_grupo_usuario });

                using (SqlServerDb DB = new SqlServerDb())
                {
                    try
                    {
                        // The function is called inside a SELECT in text mode, with both ids bound
                        // as parameters of that query. A result of 1 converts to true and 0 to
                        // false. A NULL arriving as DBNull cannot be converted and also ends in
                        // false.
                        return Convert.ToBoolean(DB.ExecuteScalar(@"SELECT dbo.Usp_QuestionarioAvaliacaoDAL_VisualizaMenu(@id_usuario, @id_grupo_usuario)", prms, System.Data.CommandType.Text));
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
