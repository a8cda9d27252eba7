/*
 * Holds who answered, when and at which branch, plus the user group and the area, setor and group
 * that questions carry, but no question or answer value itself.
 */
using System;
using System.Runtime.Serialization;

namespace CyriFen
{
    [Serializable]
    public class QuestionarioAvaliacaoRespostaTemp
    {
        [DataMember]
        public Usuario Usuario { get; set; }

        /// <summary>
        /// It has no initializer, yet default(DateTime) equals DateTime.MinValue, the same start
        /// value the other answer classes set.
        /// </summary>
        [DataMember]
        public DateTime DataResposta { get; set; }

        [DataMember]
        public Filial Filial { get; set; }

        [DataMember]
        public GrupoUsuario GrupoUsuario { get; set; }

        [DataMember]
        public AreaQuestionarioAvaliacao AreaQuestionarioAvaliacao { get; set; }

        [DataMember]
        public SetorQuestionarioAvaliacao SetorQuestionarioAvaliacao { get; set; }

        [DataMember]
        public GrupoQuestionarioAvaliacao GrupoQuestionarioAvaliacao { get; set; }

        /// <summary>
        /// Creates all six references, so every nested Id and Nome is readable on a new instance;
        /// ids start at 0 and names at null.
        /// </summary>
        public QuestionarioAvaliacaoRespostaTemp()
        {
            this.AreaQuestionarioAvaliacao = new AreaQuestionarioAvaliacao();
            this.SetorQuestionarioAvaliacao = new SetorQuestionarioAvaliacao();            
            this.GrupoQuestionarioAvaliacao = new GrupoQuestionarioAvaliacao();
            this.GrupoUsuario = new GrupoUsuario();
            this.Usuario = new Usuario();
            this.Filial = new Filial();
        }
    }
}
