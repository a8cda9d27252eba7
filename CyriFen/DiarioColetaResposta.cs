/*
 * Records one answer to a DiarioColeta item, given by a user at a branch at a given time, with the
 * answer kept as free text.
 */
using System;
using System.Runtime.Serialization;

namespace CyriFen
{
    [Serializable]
    public class DiarioColetaResposta
    {
        [DataMember]
        public DiarioColeta DiarioColeta { get; set; }

        [DataMember]
        public Usuario Usuario { get; set; }

        [DataMember]
        public DateTime DataResposta { get; set; } = DateTime.MinValue;

        [DataMember]
        public string Resposta { get; set; }

        [DataMember]
        public Filial Filial { get; set; }

        /// <summary>
        /// Creates all three references, so a new answer never starts with a null item, user or
        /// branch; Resposta stays null.
        /// </summary>
        public DiarioColetaResposta()
        {
            this.DiarioColeta = new DiarioColeta();
            this.Usuario = new Usuario();
            this.Filial = new Filial();
        }
    }
}
