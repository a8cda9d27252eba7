/*
 * Describes a module with an id, name, description, a page string, a menu number and two flags,
 * Removido and IsShow.
 */
using System.Runtime.Serialization;

namespace CyriFen
{
    [DataContract]
    public class Modulo
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Nome { get; set; }

        [DataMember]
        public bool Removido { get; set; }

        [DataMember]
        public string Pagina { get; set; }

        [DataMember]
        public string Descricao { get; set; }

        /// <summary>
        /// A plain int with no range check here, so any value is accepted.
        /// </summary>
        [DataMember]
        public int Menu { get; set; }

        [DataMember]
        public bool IsShow { get; set; }
    }
}
