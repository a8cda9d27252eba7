/*
 * Links a user group, a module and a permission into one grant with its own id, name and Removido
 * flag; Usuario holds a list of these.
 */
using System.Runtime.Serialization;

namespace CyriFen
{
    [DataContract]
    public class GrupoPermissao
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Nome { get; set; }

        [DataMember]
        public bool Removido { get; set; }

        [DataMember]
        public GrupoUsuario GrupoUsuario { get; set; }

        [DataMember]
        public Modulo Modulo { get; set; }

        [DataMember]
        public Permissao Permissao { get; set; }
    }
}
