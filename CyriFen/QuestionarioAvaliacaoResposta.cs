/*
 * Records one answer to an evaluation question by a user at a branch, as a Sim, Nao or NA value
 * plus a photo in raw bytes.
 */
using System;
using System.Runtime.Serialization;

namespace CyriFen
{
    [Serializable]
    public class QuestionarioAvaliacaoResposta
    {
        [DataMember]
        public int Id { get; set; }
        
        [DataMember]
        public QuestionarioAvaliacao QuestionarioAvaliacao { get; set; }

        [DataMember]
        public Usuario Usuario { get; set; }

        [DataMember]
        public Filial Filial { get; set; }

        [DataMember]
        public DateTime DataResposta { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Starts as NA (2) rather than the enum default Nao (0), so an answer that is never set
        /// reads as NA.
        /// </summary>
        [DataMember]
        public CyriFen.Enums.EQuestionarioAvaliacaoRespostas Resposta { get; set; } = Enums.EQuestionarioAvaliacaoRespostas.NA;

        [DataMember]
        public byte[] Foto { get; set; }
        
        /// <summary>
        /// Creates the question, user and branch up front; Foto stays null until it is assigned.
        /// </summary>
        public QuestionarioAvaliacaoResposta()
        {
            this.QuestionarioAvaliacao = new QuestionarioAvaliacao();
            this.Usuario = new Usuario();
            this.Filial = new Filial();
        }
    }
}
