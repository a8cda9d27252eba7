/*
 * Branch as an id and name; Usuario lists several, and answers reference one.
 */
using System.Runtime.Serialization;

namespace CyriFen
{
    [DataContract]
    public class Filial
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Nome { get; set; }
    }
}
