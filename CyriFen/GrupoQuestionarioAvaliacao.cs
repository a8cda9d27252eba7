/*
 * Id and name pair that evaluation questions reference as their group.
 */
using System.Runtime.Serialization;

namespace CyriFen
{
    [DataContract]
    public class GrupoQuestionarioAvaliacao
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Nome { get; set; }
    }
}
