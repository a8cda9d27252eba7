/*
 * Implements the user service contract by turning route strings into entity objects and handing
 * each operation to a new data-access object created per call, so requests share no state.
 * Required ids are parsed inside the try block, so a malformed id is absorbed like any data-layer
 * error. Failures become a neutral result: an empty Usuario, an empty list, an empty string,
 * false, or a fixed message for movement updates. The two Comando operations have no handler, and
 * the image-database save rethrows, so only these let exceptions reach the WCF layer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;


using CyriFen;
using BellaNo;



namespace Mironex.WCF
{
    public class UsuarioWcd : IUsuario
    {

        #region Public Methods

        public Usuario DoLogin(string login, string senha)
        {
            Usuario user = new Usuario();
            List<GrupoUsuario> permissao;           


            try
            {

                user = new UsuarioDAL().SelectUsuarioLogin(login);
                if (user != null)
                {

                    // The stored Senha is compared with the MD5 form of the supplied password, so
                    // the table must hold that form.
                    if (user.Senha == Framework.Helpers.Encryption.EncryptMd5(senha))
                    {
                        // Clears the stored value so the returned object carries no password.
                        user.Senha = null;
                        permissao = new GrupoUsuarioDAL().SelectByLoginUsuario(login);
                        // The first group becomes GrupoUsuario, and every group, that one
                        // included, becomes one GrupoPermissao; e.g. groups [A, B] give
                        // GrupoUsuario A and two permissions.
                        if (permissao.Count > 0)
                        {
                            user.GrupoUsuario = permissao.FirstOrDefault();
                            user.PermissaoUsuario = new List<GrupoPermissao>();
                            permissao.ForEach(g => user.PermissaoUsuario.Add(new GrupoPermissao { GrupoUsuario = g }));        
                        }

                    }
                    else
                        user = new Usuario();
                    
                }
                else
                    user = new Usuario();
            }
            catch (Exception ex)
            {
                // An unknown login, a wrong password and any exception all produce the same empty
                // Usuario, so callers cannot tell them apart.
                user = new Usuario();
            }
            return user;
        }



        public string AtualizaMovimentacao(string qrcode, string instituto, string id_usuario, string contaminado = "False")
        {
            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();

                // Parses key=value pairs joined by "&&", e.g. "Filial=3&&Peca=12&&NumeroOS=A7"
                // gives Filial 3, Peca 12 and NumeroOS "A7"; empty pieces from doubled separators
                // are dropped.
                List<string> lstQrCode = new List<string>(qrcode.Split(new string[] { "&&" }, StringSplitOptions.RemoveEmptyEntries));
                foreach (string item in lstQrCode)
                {
                    List<string> lstItem = new List<string>(item.Split('='));
                    // A piece without '=' makes lstItem[1] throw, and a repeated key makes Add
                    // throw; text after a second '=' is ignored.
                    dic.Add(lstItem[0], lstItem[1]);
                }

                BaixaInstituto obj = new BaixaInstituto();
                // A missing Filial, Peca or NumeroOS key, or a non-numeric value, throws here.
                obj.IdFilial = Convert.ToInt32(dic["Filial"]);
                obj.IdPeca = Convert.ToInt32(dic["Peca"]);
                obj.IdUsuario = Convert.ToInt32(id_usuario);
                obj.Instituto = Convert.ToBoolean(instituto);
                obj.NumeroOS = dic["NumeroOS"];
                obj.Contaminado = Convert.ToBoolean(contaminado);

                return new BaixaInstitutoDAL().AtualizaMovimentacao(obj);
            }
            catch (Exception ex)
            {
                // Every failure, including a bad id_usuario, a flag that is not "true" or "false",
                // or a data-layer error, yields this same message.
                return "QR Code inválido. Favor solicitar análise de um QR Code gerado pelo sistema Mironex.";
            }
        }

        public List<QuestionarioAvaliacao> GetQuestionarioAvaliacaoByGrupoUsuario(string login_usuario, string id_grupo_usuario)
        {
            List<QuestionarioAvaliacao> retorno = new List<QuestionarioAvaliacao>();
            try
            {

                 // Filters by group id and login; a non-numeric group id lands in the catch, and
                 // the empty list is returned.
                 retorno = new QuestionarioAvaliacaoDAL().Select(new QuestionarioAvaliacao { GrupoUsuario = new GrupoUsuario { Id = Convert.ToInt32(id_grupo_usuario) } }, new Usuario { Login = login_usuario }, false);

                return retorno;
            }
            catch (Exception ex)
            {
                return retorno;
            }
        }


        public bool SalvarRespostasAvaliacao(string id_questionario_avaliacao, string id_usuario, string id_filial, string resposta, byte[] imagem)
        {
            QuestionarioAvaliacaoResposta obj = new QuestionarioAvaliacaoResposta();

            try
            {
                // Writes into the nested QuestionarioAvaliacao and Usuario without creating them,
                // so a null there throws, and the method returns false.
                obj.QuestionarioAvaliacao.Id = Convert.ToInt32(id_questionario_avaliacao);
                obj.Usuario.Id = Convert.ToInt32(id_usuario);
                // The answer is parsed as Int16 and cast to the enum, e.g. "2" becomes the value
                // 2; the cast does not check that such a member exists.
                obj.Resposta = (CyriFen.Enums.EQuestionarioAvaliacaoRespostas)Convert.ToInt16(resposta);
                obj.Filial = new Filial { Id = Convert.ToInt32(id_filial) };
                obj.Foto = imagem;

                return new QuestionarioAvaliacaoRespostaDAL().Insert(obj);
            }
            catch (Exception ex)
            {
                return false;
            }
        }



        public bool SalvarRespostasAvaliacaoTemp(string id_usuario, string id_filial, string id_grupo_usuario, string id_area,string id_setor,string id_grupo)
        {
            QuestionarioAvaliacaoRespostaTemp obj = new QuestionarioAvaliacaoRespostaTemp();

            try
            {                
                obj.Usuario.Id = Convert.ToInt32(id_usuario);               
                obj.Filial = new Filial { Id = Convert.ToInt32(id_filial) };
                obj.GrupoUsuario.Id = Convert.ToInt32(id_grupo_usuario);

                int id_area_aux = 0;
                int id_setor_aux = 0;
                int id_grupo_aux = 0;

                // TryParse leaves each optional id at 0 when its text is not a number, e.g.
                // id_setor "abc" gives 0, while the required ids above throw and return false.
                int.TryParse(id_area, out id_area_aux);
                int.TryParse(id_setor, out id_setor_aux);
                int.TryParse(id_grupo, out id_grupo_aux);

                obj.AreaQuestionarioAvaliacao.Id = id_area_aux;
                obj.SetorQuestionarioAvaliacao.Id = id_setor_aux;
                obj.GrupoQuestionarioAvaliacao.Id = id_grupo_aux;

                return new QuestionarioAvaliacaoRespostaDAL().InsertTemp(obj);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public bool SalvarRespostasDiarioColeta(string id_diario_coleta, string id_usuario, string id_filial, string resposta)
        {
            DiarioColetaResposta obj = new DiarioColetaResposta();

            try
            {
                obj.DiarioColeta.Id = Convert.ToInt32(id_diario_coleta);
                obj.Usuario.Id = Convert.ToInt32(id_usuario);
                obj.Resposta = resposta;
                obj.Filial.Id = Convert.ToInt32(id_filial);               

                // The data layer saves a batch, so the single answer is wrapped in a one-item
                // list; resposta is stored as the raw text received.
                return new DiarioColetaRespostaDAL().SalvarRespostas(new List<DiarioColetaResposta>() {obj});
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public bool GetQuestionarioAvaliacaoVisualizaMenu(string id_usuario, string id_grupo_usuario)
        {           
            try
            {
                // false stands both for a hidden menu and for a bad id or a data-layer error.
                return new QuestionarioAvaliacaoDAL().VisualizaMenu(Convert.ToInt32(id_usuario), Convert.ToInt32(id_grupo_usuario));
            }
            catch (Exception ex)
            {
                return false;
            }
        }


        public List<Filial> GetFiliaisQuestionarioAvaliacaoByLogin(string login)
        {          
            try
            {
                return new FilialDAL().SelectByLoginQuestionarioAvaliacao( login);
            }
            catch (Exception ex)
            {
                // An error yields an empty list, which callers cannot tell apart from a login with
                // no branches.
                return new List<Filial>();
            }
        }


        public List<Filial> GetFiliaisDiarioColetaByLogin(string login)
        {           
            try
            {
                return new FilialDAL().SelectByLoginDiarioColeta(login);
            }
            catch (Exception ex)
            {
                return new List<Filial>();
            }
        }

        public List<DiarioColeta> GetDiarioColeta()
        {
            List<DiarioColeta> retorno = new List<DiarioColeta>();
            try
            {
                // A new, unfilled DiarioColeta is passed as the filter; what it selects is decided
                // by the data layer.
                retorno = new DiarioColetaDAL().Select(new DiarioColeta(), false);
                return retorno;
            }
            catch (Exception ex)
            {
                return retorno;
            }
        }

        public bool SalvarRespostasAvaliacaoComando(string cmd)
        {
            // Passes cmd unchanged with the answers table name; with no try block, a data-layer
            // exception reaches the WCF caller as a fault.
            return new QuestionarioAvaliacaoRespostaDAL().InsertOrUpdateDefault(cmd, "questionario_avaliacao_respostas");
        }

        public bool SalvarRespostasDiarioColetaComando(string cmd)
        {
            return new DiarioColetaDAL().InsertOrUpdateDefault(cmd, "diario_coleta_respostas");
        }



        public string SalvarRespostasAvaliacaoImagemFileSystem(Stream imagem)
        {
            try
            {
                return new QuestionarioAvaliacaoRespostaDAL().SalvarImagemFileSystem(imagem);
            }
            catch (Exception ex)
            {
                // An empty string tells the caller the image was not saved.
                return "";
            }
        }


        public string SalvarRespostasAvaliacaoImagemFileSystemBytes(byte[] imagem, string nome_arquivo)
        {
            try
            {
                return new QuestionarioAvaliacaoRespostaDAL().SalvarImagemFileSystem(imagem, nome_arquivo);
            }
            catch (Exception ex)
            {
                return "";
            }
        }


        public bool SalvarRespostasAvaliacaoImagemDatabase(string id_questionario_avaliacao, string id_usuario, string id_filial, string caminho_arquivo)
        {
            try
            {
                QuestionarioAvaliacaoResposta obj = new QuestionarioAvaliacaoResposta();

                obj.QuestionarioAvaliacao.Id = Convert.ToInt32(id_questionario_avaliacao);
                obj.Usuario.Id = Convert.ToInt32(id_usuario);
                // Unlike SalvarRespostasAvaliacao, this sets Filial.Id on the existing nested
                // object instead of replacing Filial.
                obj.Filial.Id = Convert.ToInt32(id_filial);

                return new QuestionarioAvaliacaoRespostaDAL().SalvarImagemDatabase(obj, caminho_arquivo);
            }
            catch (Exception ex)
            {
                // Rethrows instead of returning false, so parse and data-layer errors surface to
                // the caller as a fault.
                throw ex;
            }
            
        }

        
        #endregion

        

    }
}
