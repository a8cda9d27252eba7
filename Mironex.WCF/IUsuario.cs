/*
 * Declares the WCF service contract for user operations: login, listing branches (Filial) and
 * questionnaires, recording questionnaire and collection-diary answers, and updating a part's
 * movement from a scanned code. Every operation is exposed over HTTP GET with a wrapped body, and
 * each {name} segment of its UriTemplate binds to the parameter of the same name. UsuarioWcd
 * implements the contract, and most of its operations report failure through an empty object,
 * empty list, empty string or false instead of a fault.
 */
using CyriFen;
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Mironex.WCF
{
    [ServiceContract]
    public interface IUsuario
    {

        /// <summary>
        /// Takes only the login from the path and returns the branches the data layer links to it
        /// for questionnaires; the next operation does the same for the collection diary.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/GetFiliaisQuestionarioAvaliacaoByLogin/{login}", BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<Filial> GetFiliaisQuestionarioAvaliacaoByLogin(string login);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/GetFiliaisDiarioColetaByLogin/{login}", BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<Filial> GetFiliaisDiarioColetaByLogin(string login);

        /// <summary>
        /// Login and senha travel as path segments; the implementation answers a failed login with
        /// an empty Usuario rather than an error.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/DoLogin/{login}/{senha}", BodyStyle = WebMessageBodyStyle.Wrapped)]
        Usuario DoLogin(string login, string senha);



        /// <summary>
        /// The template always includes {contaminado}, so HTTP callers must supply it; the "False"
        /// default only applies to direct calls on the class.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/AtualizaMovimentacao/{qrcode}/{instituto}/{id_usuario}/{contaminado}", BodyStyle = WebMessageBodyStyle.Wrapped)]
        string AtualizaMovimentacao(string qrcode, string instituto, string id_usuario,string contaminado="False");

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/GetQuestionarioAvaliacaoByGrupoUsuario/{login_usuario}/{id_grupo_usuario}", BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<QuestionarioAvaliacao> GetQuestionarioAvaliacaoByGrupoUsuario(string login_usuario, string id_grupo_usuario);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/GetDiarioColeta", BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<DiarioColeta> GetDiarioColeta();

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/GetQuestionarioAvaliacaoVisualizaMenu/{id_usuario}/{id_grupo_usuario}", BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool GetQuestionarioAvaliacaoVisualizaMenu(string id_usuario, string id_grupo_usuario);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/SalvarRespostasAvaliacao/{id_questionario_avaliacao}/{id_usuario}/{id_filial}/{resposta}/{imagem}", BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool SalvarRespostasAvaliacao(string id_questionario_avaliacao, string id_usuario, string id_filial, string resposta, byte[] imagem);

        /// <summary>
        /// Only the user, branch and user-group ids are required; the implementation turns a
        /// non-numeric area, setor or grupo into 0.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/SalvarRespostasAvaliacaoTemp/{id_usuario}/{id_filial}/{id_grupo_usuario}/{id_area}/{id_setor}/{id_grupo}", BodyStyle = WebMessageBodyStyle.Wrapped)] 
        bool SalvarRespostasAvaliacaoTemp(string id_usuario, string id_filial, string id_grupo_usuario,string id_area,string  id_setor,string id_grupo);



        /// <summary>
        /// The cmd segment is handed unchanged to the data layer together with a fixed table name,
        /// and the diary counterpart below works the same way.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/SalvarRespostasAvaliacaoComando/{cmd}", BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool SalvarRespostasAvaliacaoComando(string cmd);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/SalvarRespostasAvaliacaoImagemFileSystem/{imagem}", BodyStyle = WebMessageBodyStyle.Wrapped)]
        string SalvarRespostasAvaliacaoImagemFileSystem(Stream imagem);


        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/SalvarRespostasAvaliacaoImagemFileSystemBytes/{imagem}/{nome_arquivo}", BodyStyle = WebMessageBodyStyle.Wrapped)]
        string SalvarRespostasAvaliacaoImagemFileSystemBytes(byte[] imagem, string nome_arquivo);

        
        /// <summary>
        /// Takes the stored file's location as caminho_arquivo; the file-system operations above
        /// return a string, which is empty when saving fails.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/SalvarRespostasAvaliacaoImagemDatabase/{id_questionario_avaliacao}/{id_usuario}/{id_filial}/{caminho_arquivo}", BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool SalvarRespostasAvaliacaoImagemDatabase(string id_questionario_avaliacao, string id_usuario, string id_filial, string caminho_arquivo);


        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/SalvarRespostasDiarioColeta/{id_diario_coleta}/{id_usuario}/{id_filial}/{resposta}", BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool SalvarRespostasDiarioColeta(string id_diario_coleta, string id_usuario, string id_filial, string resposta);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/SalvarRespostasDiarioColetaComando/{cmd}", BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool SalvarRespostasDiarioColetaComando(string cmd);
    }
}
