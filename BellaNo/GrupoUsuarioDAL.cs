/*
 * Reads user groups from grupo_usuario and maps each row into a GrupoUsuario. It also counts how
 * many user-department links still reference a group. Every method opens its own SqlServerDb in a
 * using block, so no connection is shared between calls. Errors pass through two layers: the inner
 * catch rethrows, and the outer catch turns the error into null, or false for CheckPendencies, so
 * callers never see the exception. The row-to-object mapping is repeated in each select and must
 * be changed in every copy when columns change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CyriFen;

namespace BellaNo
{
    public class GrupoUsuarioDAL : BaseDAL
    {
        /// <summary>
        /// Returns every group sorted by name, including removed ones, since the only filter is 1 =
        /// 1. With no rows the result is an empty list, not null.
        /// </summary>
        public List<GrupoUsuario> SelectAll()
        {
            try
            {
                using (SqlServerDb DB = new SqlServerDb())
                {
                    try
                    {
                        List<GrupoUsuario> ListObjects = new List<GrupoUsuario>();

                        string CmdSQL = @" SELECT *
										FROM grupo_usuario WITH(NOLOCK)
										WHERE 1 = 1
										ORDER BY nome_grupo_usuario";

                        DataTable DT = DB.Select(CmdSQL);

                        foreach (DataRow row in DT.Rows)
                        {
                            // Text columns map DBNull to an empty string and is_removido maps
                            // DBNull to false. permite_baixa_contaminados has no null check, so a
                            // NULL there makes Convert.ToBoolean throw, and the whole call returns
                            // null.
                            ListObjects.Add(new GrupoUsuario
                            {
                                Id = Convert.ToInt32(row["id_grupo_usuario"]),
                                Nome = row["nome_grupo_usuario"] == DBNull.Value ? string.Empty : Convert.ToString(row["nome_grupo_usuario"]),
                                Descricao = row["descricao_grupo_usuario"] == DBNull.Value ? string.Empty : Convert.ToString(row["descricao_grupo_usuario"]),
                                Removido = row["is_removido"] != DBNull.Value && Convert.ToBoolean(row["is_removido"]),
                                PermiteBaixaContaminados = Convert.ToBoolean(row["permite_baixa_contaminados"])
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
            catch (Exception)
            {
                // Reached on any failure, including a null table reaching the foreach. Here null
                // means the query or the mapping failed, never that there were no groups.
                return null;
            }
        }

        /// <summary>
        /// Returns groups whose name contains Nome anywhere, in no ordered sequence. Unlike
        /// SelectAll, it returns null rather than an empty list when nothing matches.
        /// </summary>
        public List<GrupoUsuario> SelectByFiltro(string Nome)
        {
            try
            {
                using (SqlServerDb DB = new SqlServerDb())
                {
                    try
                    {
                        List<GrupoUsuario> ListObjects = new List<GrupoUsuario>();
                        DataTable table = null;

                        // The pattern is built in SQL around the parameter, so Nome "adm" becomes
                        // '%adm%' and matches a name such as "Xadministrador". A % or _ inside
                        // Nome still acts as a wildcard.
                        string sql = @"SELECT *
											FROM grupo_usuario WITH(NOLOCK)
										WHERE nome_grupo_usuario LIKE '%' + @nome_grupo_usuario + '%'";

                        List<System.Data.SqlClient.SqlParameter> prms = new List<System.Data.SqlClient.SqlParameter>();
                        // A null Nome is sent as an empty string, giving '%%', which matches every
                        // row whose name is not NULL.
                        prms.Add(new System.Data.SqlClient.SqlParameter("@nome_grupo_usuario", System.Data.SqlDbType.VarChar) { Value = Nome ?? string.Empty });
                        table = DB.Select(sql, prms, System.Data.CommandType.Text);

                        if (table != null && table.Rows.Count > 0)
                        {
                            foreach (DataRow row in table.Rows)
                            {
                                ListObjects.Add(new GrupoUsuario
                                {
                                    Id = Convert.ToInt32(row["id_grupo_usuario"]),
                                    Nome = row["nome_grupo_usuario"] == DBNull.Value ? string.Empty : Convert.ToString(row["nome_grupo_usuario"]),
                                    Descricao = row["descricao_grupo_usuario"] == DBNull.Value ? string.Empty : Convert.ToString(row["descricao_grupo_usuario"]),
                                    Removido = row["is_removido"] != DBNull.Value && Convert.ToBoolean(row["is_removido"]),
                                    PermiteBaixaContaminados = Convert.ToBoolean(row["permite_baixa_contaminados"])
                                });
                            }
                        }
                        else
                        {
                            // No match yields null, so callers must test for null before
                            // iterating.
                            ListObjects = null;
                        }

                        return ListObjects;
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Looks up one group by key and uses only the first row. Returns null when the key is
        /// absent or the query fails.
        /// </summary>
        public GrupoUsuario SelectById(int id)
        {
            try
            {
                using (SqlServerDb DB = new SqlServerDb())
                {
                    try
                    {
                        // This initial object is always replaced, either by the mapped row or by
                        // null.
                        GrupoUsuario ListObject = new GrupoUsuario();
                        DataTable table = null;

                        // The id is an int formatted into the SQL text, so the condition is a
                        // plain integer literal such as 42.
                        string sql = @"SELECT *
											FROM grupo_usuario WITH(NOLOCK)
										WHERE id_grupo_usuario = " + id.ToString();

                        table = DB.Select(sql);

                        if (table != null && table.Rows.Count > 0)
                        {
                            DataRow row = table.Rows[0];
                            ListObject = new GrupoUsuario
                            {
                                Id = Convert.ToInt32(row["id_grupo_usuario"]),
                                Nome = row["nome_grupo_usuario"] == DBNull.Value ? string.Empty : Convert.ToString(row["nome_grupo_usuario"]),
                                Descricao = row["descricao_grupo_usuario"] == DBNull.Value ? string.Empty : Convert.ToString(row["descricao_grupo_usuario"]),
                                Removido = row["is_removido"] != DBNull.Value && Convert.ToBoolean(row["is_removido"]),
                                PermiteBaixaContaminados = Convert.ToBoolean(row["permite_baixa_contaminados"])
                            };
                        }
                        else
                        {
                            ListObject = null;
                        }

                        return ListObject;
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Fetches the groups tied to a login through a stored procedure. The procedure's result
        /// columns must match those read below, and no rows yields null.
        /// </summary>
        public List<GrupoUsuario> SelectByLoginUsuario(string login)
        {
            try
            {
                using (SqlServerDb DB = new SqlServerDb())
                {
                    try
                    {
                        List<GrupoUsuario> ListObjects = new List<GrupoUsuario>();
                        DataTable table = null;
                        string procedure = @"Usp_GrupoUsuarioDAL_SelectByLoginUsuario_MobilePermission";
                        List<System.Data.SqlClient.SqlParameter> prms = new List<System.Data.SqlClient.SqlParameter>();
                        // The login is passed as given, without the null-to-empty substitution
                        // that SelectByFiltro applies.
                        prms.Add(new System.Data.SqlClient.SqlParameter("@login_usuario", System.Data.SqlDbType.VarChar, 100) { Value = login });

                        table = DB.Select(procedure, prms, System.Data.CommandType.StoredProcedure);

                        if (table != null && table.Rows.Count > 0)
                        {
                            foreach (DataRow row in table.Rows)
                            {
                                ListObjects.Add(new GrupoUsuario
                                {
                                    Id = Convert.ToInt32(row["id_grupo_usuario"]),
                                    Nome = row["nome_grupo_usuario"] == DBNull.Value ? string.Empty : Convert.ToString(row["nome_grupo_usuario"]),
                                    Descricao = row["descricao_grupo_usuario"] == DBNull.Value ? string.Empty : Convert.ToString(row["descricao_grupo_usuario"]),
                                    Removido = row["is_removido"] != DBNull.Value && Convert.ToBoolean(row["is_removido"]),
                                    PermiteBaixaContaminados = Convert.ToBoolean(row["permite_baixa_contaminados"])
                                });
                            }
                        }
                        else
                        {
                            ListObjects = null;
                        }

                        return ListObjects;
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns true when at least one relacao_usuario_departamento row references the group. A
        /// failed query also returns false, which reads the same as having no links.
        /// </summary>
        public bool CheckPendencies(int Id)
        {
            try
            {
                using (SqlServerDb DB = new SqlServerDb())
                {
                    try
                    {
                        int countResult = 0;
                        string sql = string.Empty;

                        sql = @" SELECT COUNT(*) FROM relacao_usuario_departamento rud WITH (NOLOCK)
									WHERE 1 = 1 
                                AND rud.id_grupo_usuario = " + Id.ToString();

                        // COUNT(*) is an SQL int, so the scalar is cast straight to int. Any other
                        // failure here ends in the outer catch and a false result.
                        countResult = (int)DB.ExecuteScalar(
                           sql,
                           System.Data.CommandType.Text);

                        // For example, a group linked to three user-department rows gives 3 and
                        // true, and a group with zero links gives false.
                        if (countResult > 0)
                        {
                            return true;
                        }

                        return false;
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
