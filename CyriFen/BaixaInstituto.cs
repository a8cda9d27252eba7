/*
 * Carries the data of one write-off request: piece, branch and user ids, the OS number as text,
 * and two flags, with no defaults or logic.
 */
using System.Runtime.Serialization;

namespace CyriFen
{
    [DataContract]
    public class BaixaInstituto
    {
        [DataMember]
        public bool Instituto { get; set; }

        [DataMember]
        public int IdPeca { get; set; }

        [DataMember]
        public int IdFilial { get; set; }

        [DataMember]
        public string NumeroOS { get; set; }

        [DataMember]
        public int IdUsuario { get; set; }

        [DataMember]
        public bool Contaminado { get; set; }
    }
}
