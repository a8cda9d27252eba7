/*
 * User group with id, name, description and a Removido flag.
 */
using System.Runtime.Serialization;

namespace CyriFen
{
    [DataContract]
    public class GrupoUsuario
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Nome { get; set; }

        [DataMember]
        public string Descricao { get; set; }

        [DataMember]
        public bool Removido { get; set; }

        /// <summary>
        /// Like the other bools here, this is false on a group built in code until it is set.
        /// </summary>
        [DataMember]
        public bool PermiteBaixaContaminados { get; set; }
    }
}
