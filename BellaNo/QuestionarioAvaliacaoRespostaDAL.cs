/*
 * Persists evaluation answers and their photos. A batch of answers goes in as one multi-row
 * INSERT, while single answers and temporary answer headers go through stored procedures. Photos
 * can be written to a fixed image folder and later loaded into the database. SalvarImagemDatabase
 * reads the file at the given path, such as one returned by SalvarImagemFileSystem, and deletes it
 * once the commit succeeds. The batch and file-writing methods report failure as false or an empty
 * string; the procedure-based methods append the error to log.txt in the image folder and rethrow.
 */
using CyriFen;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace BellaNo
{
    public class QuestionarioAvaliacaoRespostaDAL : BaseDAL
    {
        /// <summary>
        /// Works like the collection-diary batch insert, but the branch id comes before the answer
        /// here, so each tuple is question id, user id, branch id, answer. Any exception gives
        /// false.
        /// </summary>
        public bool SalvarRespostas(List<QuestionarioAvaliacaoResposta> lstRespostas)
        {
            try
            {
                string insert_sql = "INSERT dbo.questionario_avaliacao_respostas" +
                "(id_questionario_avaliacao, id_usuario, id_filial, resposta) VALUES ";
                using (SqlServerDb DB = new SqlServerDb())
                {
                    List<string> value = new List<string>();
                    foreach (QuestionarioAvaliacaoResposta resp in lstRespostas)
                    {
                        value.Add(string.Format("({0},{1},{2},{3})", resp.QuestionarioAvaliacao.Id, resp.Usuario.Id, resp.Filial.Id, Convert.ToInt32(resp.Resposta)));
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

        /// <summary>
        /// Copies the stream from its current position into a new .jpg and returns the full path.
        /// Returns an empty string when the stream is null or any step throws.
        /// </summary>
        public string SalvarImagemFileSystem(Stream imagem)
        {
            try
            {
                if (imagem != null)
                {
                    string appPath = "c:\\bravinia\\mironex\\imagens";
                    // CreateDirectory does nothing when the folder already exists, so it is safe
                    // to call on every save.
                    Directory.CreateDirectory(appPath);
                    // The name joins a second-resolution local timestamp with a GUID in "N" form,
                    // which is 32 hex digits without hyphens. Two uploads in the same second
                    // therefore still get distinct names.
                    string file_name = string.Format("{0}\\{1}_{2}.jpg", appPath, DateTime.Now.ToString("yyyyMMddHHmmss"), Guid.NewGuid().ToString("N"));

                    using (FileStream fs = new FileStream(file_name, FileMode.Create, FileAccess.Write))
                    {
                        imagem.CopyTo(fs);
                    }

                    return file_name;
                }
                else
                {
                    return "";
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Writes the bytes under a name chosen by the caller and overwrites any existing file with
        /// that name. ".jpg" is always appended: nome_arq "foto1" becomes foto1.jpg, and
        /// "foto1.jpg" becomes foto1.jpg.jpg.
        /// </summary>
        public string SalvarImagemFileSystem(byte[] imagem, string nome_arq)
        {
            try
            {
                if (imagem != null)
                {
                    string filePath = "c:\\bravinia\\mironex\\imagens";
                    Directory.CreateDirectory(filePath);
                    string file_name = string.Format("{0}\\{1}.jpg", filePath, nome_arq);
                    File.WriteAllBytes(file_name, imagem);
                    return file_name;
                }
                else
                {
                    return "";
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Loads the file, sends it with the answer's question, user and branch ids to a stored
        /// procedure, commits, and only then deletes the file. A failed save therefore leaves the
        /// file on disk. Returns true on success and otherwise throws instead of returning false.
        /// </summary>
        public bool SalvarImagemDatabase(QuestionarioAvaliacaoResposta resposta, string caminho_arquivo)
        {
            try
            {
                byte[] imageData = null;

                using (FileStream fs = new FileStream(caminho_arquivo, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader binaryReader = new BinaryReader(fs))
                    {
                        // The whole file is read into memory at once; an empty file gives a
                        // zero-length array.
                        imageData = binaryReader.ReadBytes((int)fs.Length);
                    }
                }

                List<SqlParameter> prms = new List<SqlParameter>();
                prms.Add(new SqlParameter("@id_questionario_avaliacao", SqlDbType.Int) { Value = resposta.QuestionarioAvaliacao.Id });
                prms.Add(new SqlParameter("@id_usuario", SqlDbType.Int) { Value = resposta.Usuario.Id });
                prms.Add(new SqlParameter("@id_filial", SqlDbType.Int) { Value = resposta.Filial.Id });
                // The VarBinary size is set to the exact byte count of the image.
                prms.Add(new SqlParameter("@foto", SqlDbType.VarBinary, imageData.Length) { Value = imageData });

                using (SqlServerDb DB = new SqlServerDb())
                {
                    DB.Execute("Usp_QuestionarioAvaliacaoRespostaDAL_SalvarImagem", prms, System.Data.CommandType.StoredProcedure);
                    DB.Commit();
                    // Deletion comes after Commit, so if the delete throws, the row is already
                    // stored yet the caller still receives the exception.
                    File.Delete(caminho_arquivo);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // The log is appended inside the image folder. If writing it throws, that new
                // exception propagates in place of the original.
                using (StreamWriter sw = File.AppendText("c:\\bravinia\\mironex\\imagens\\log.txt"))
                {
                    sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss"));
                    sw.WriteLine(ex.Message);
                }

                throw ex;
            }
        }

        /// <summary>
        /// Inserts one answer through a stored procedure, passing Resposta as an Int parameter.
        /// Returns true on success; on failure it logs and rethrows.
        /// </summary>
        public bool Insert(QuestionarioAvaliacaoResposta resposta)
        {
            try
            {
                List<SqlParameter> prms = new List<SqlParameter>();
                prms.Add(new SqlParameter("@id_questionario_avaliacao", SqlDbType.Int) { Value = resposta.QuestionarioAvaliacao.Id });
                prms.Add(new SqlParameter("@id_usuario", SqlDbType.Int) { Value = resposta.Usuario.Id });
                prms.Add(new SqlParameter("@id_filial", SqlDbType.Int) { Value = resposta.Filial.Id });
                prms.Add(new SqlParameter("@resposta", SqlDbType.Int) { Value = resposta.Resposta });

                // @foto is added only when a photo is present, so an answer without a photo sends
                // four parameters instead of five.
                if (resposta.Foto != null)
                {
                    prms.Add(new SqlParameter("@foto", SqlDbType.VarBinary, resposta.Foto.Length) { Value = resposta.Foto });
                }

                using (SqlServerDb DB = new SqlServerDb())
                {
                    DB.Execute("Usp_QuestionarioAvaliacaoResposta_Insert", prms, System.Data.CommandType.StoredProcedure);
                    DB.Commit();
                    return true;
                }
            }
            catch (Exception ex)
            {
                using (StreamWriter sw = File.AppendText("c:\\bravinia\\mironex\\imagens\\log.txt"))
                {
                    sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss"));
                    sw.WriteLine(ex.Message);
                }

                throw ex;
            }
        }

        /// <summary>
        /// Records a temporary answer header for a user, branch and user group through a stored
        /// procedure. It logs and rethrows on failure, like Insert.
        /// </summary>
        public bool InsertTemp(QuestionarioAvaliacaoRespostaTemp resposta)
        {
            try
            {
                List<SqlParameter> prms = new List<SqlParameter>();
                prms.Add(new SqlParameter("@id_usuario", SqlDbType.Int) { Value = resposta.Usuario.Id });
                prms.Add(new SqlParameter("@id_filial", SqlDbType.Int) { Value = resposta.Filial.Id });
                prms.Add(new SqlParameter("@id_grupo_usuario", SqlDbType.Int) { Value = resposta.GrupoUsuario.Id });

                // The area, sector and group objects must be non-null because their Id is read. An
                // Id of 0 or below omits that parameter entirely: for example, area 5 with sector
                // 0 sends @id_area but no @id_setor.
                if (resposta.AreaQuestionarioAvaliacao.Id > 0)
                {
                    prms.Add(new SqlParameter("@id_area", SqlDbType.Int) { Value = resposta.AreaQuestionarioAvaliacao.Id });
                }

                if (resposta.SetorQuestionarioAvaliacao.Id > 0)
                {
                    prms.Add(new SqlParameter("@id_setor", SqlDbType.Int) { Value = resposta.SetorQuestionarioAvaliacao.Id });
                }

                if (resposta.GrupoQuestionarioAvaliacao.Id > 0)
                {
                    prms.Add(new SqlParameter("@id_grupo", SqlDbType.Int) { Value = resposta.GrupoQuestionarioAvaliacao.Id });
                }

                using (SqlServerDb DB = new SqlServerDb())
                {
                    DB.Execute("Usp_QuestionarioAvaliacaoRespostaTemp_Insert", prms, System.Data.CommandType.StoredProcedure);
                    DB.Commit();
                    return true;
                }
            }
            catch (Exception ex)
            {
                using (StreamWriter sw = File.AppendText("c:\\bravinia\\mironex\\imagens\\log.txt"))
                {
                    sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss"));
                    sw.WriteLine(ex.Message);
                }

                throw ex;
            }
        }
    }
}
