using CyriFen;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;

namespace BellaNo
{
    public class FilialDAL : BaseDAL
    {
        /// <summary>
        /// Returns the branches the stored procedure yields for this login, ordered as the rows
        /// come back. It never throws: any failure returns whatever rows were mapped before it,
        /// which may be an empty list.
        /// </summary>
        public List<Filial> SelectByLoginQuestionarioAvaliacao(string login)
        {
            List<Filial> listFilial = new List<Filial>();

            try
            {
                using (SqlServerDb db = new SqlServerDb())
                {
                    try
                    {
                        DataTable dt = null;

                        string sql = "Usp_FilialDAL_SelectByLoginQuestionarioAvaliacao_MobilePermission";

                        List<SqlParameter> parms = new List<SqlParameter>();
                        // Size 100 makes longer logins be sent truncated to 100 characters.
                        parms.Add(new SqlParameter("@login_usuario", SqlDbType.VarChar, 100) { Value = login });

                        dt = db.Select(sql, parms, CommandType.StoredProcedure);

                        foreach (DataRow dr in dt.Rows)
                        {
                            // A null id_filial makes Convert.ToInt32 throw, ending the loop with
                            // only the earlier rows kept. A null nome becomes an empty string.
                            listFilial.Add(new Filial()
                            {
                                Id = Convert.ToInt32(dr["id_filial"]),
                                Nome = dr["nome"] is DBNull ? string.Empty : Convert.ToString(dr["nome"])
                            });
                        }

                        return listFilial;
                    }
                    catch (Exception)
                    {
                        return listFilial;
                    }
                }
            }
            catch (Exception)
            {
                return listFilial;
            }
        }

        /// <summary>
        /// Same contract as SelectByLoginQuestionarioAvaliacao, but it reads the branches through
        /// the diary-collection procedure.
        /// </summary>
        public List<Filial> SelectByLoginDiarioColeta(string login)
        {
            List<Filial> listFilial = new List<Filial>();

            try
            {
                using (SqlServerDb db = new SqlServerDb())
                {
                    try
                    {
                        DataTable dt = null;

                        string sql = "Usp_FilialDAL_SelectByLoginDiarioColeta_MobilePermission";

                        List<SqlParameter> parms = new List<SqlParameter>();
                        parms.Add(new SqlParameter("@login_usuario", SqlDbType.VarChar, 100) { Value = login });

                        dt = db.Select(sql, parms, CommandType.StoredProcedure);

                        foreach (DataRow dr in dt.Rows)
                        {
                            listFilial.Add(new Filial()
                            {
                                Id = Convert.ToInt32(dr["id_filial"]),
                                Nome = dr["nome"] is DBNull ? string.Empty : Convert.ToString(dr["nome"])
                            });
                        }

                        return listFilial;
                    }
                    catch (Exception)
                    {
                        return listFilial;
                    }
                }
            }
            catch (Exception)
            {
                return listFilial;
            }
        }
    }
}
