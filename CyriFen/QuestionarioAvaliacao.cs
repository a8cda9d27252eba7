/*
 * Describes one evaluation question: its text, a user group, its order, who created or removed it
 * and when, and its area, setor and group. Every reference is created at construction, so callers
 * can read the nested Id and Nome without null checks. On a new instance the ids are 0 and the
 * names are null.
 */
using System;
using System.Runtime.Serialization;

namespace CyriFen
{
    [Serializable]
    public class QuestionarioAvaliacao
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Pergunta { get; set; }

        [DataMember]
        public GrupoUsuario GrupoUsuario { get; set; } = new GrupoUsuario();

        /// <summary>
        /// Ordem starts at 0, and OrdemFake is also 0 by default without an initializer.
        /// </summary>
        [DataMember]
        public int Ordem { get; set; } = 0;

        [DataMember]
        public int OrdemFake { get; set; }

        [DataMember]
        public Usuario UsuarioCriacao { get; set; } = new Usuario();

        [DataMember]
        public DateTime DataCriacao { get; set; } = DateTime.MinValue;

        [DataMember]
        public Usuario UsuarioExclusao { get; set; } = new Usuario();

        /// <summary>
        /// Both dates keep DateTime.MinValue until they are assigned.
        /// </summary>
        [DataMember]
        public DateTime DataExclusao { get; set; } = DateTime.MinValue;

        [DataMember]
        public AreaQuestionarioAvaliacao AreaQuestionarioAvaliacao { get; set; } = new AreaQuestionarioAvaliacao();
        
        [DataMember]
        public SetorQuestionarioAvaliacao SetorQuestionarioAvaliacao { get; set; } = new SetorQuestionarioAvaliacao();
        
        [DataMember]
        public GrupoQuestionarioAvaliacao GrupoQuestionarioAvaliacao { get; set; } = new GrupoQuestionarioAvaliacao();
    }
}
