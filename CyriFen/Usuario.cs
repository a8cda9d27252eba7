/*
 * User account with identity, login data, contact details, a group, a list of branches and a list
 * of permission grants.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyriFen
{
    [DataContract]
    public class Usuario
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Nome { get; set; }

        [DataMember]
        public bool Removido { get; set; }

        [DataMember]
        public string Login { get; set; }

        [DataMember]
        public string Senha { get; set; }

        [DataMember]
        public string Ramal { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string SenhaIntegracao { get; set; }

        [DataMember]
        public bool Ad { get; set; }

        [DataMember]
        public bool Indisponivel { get; set; }

        [DataMember]
        public GrupoUsuario GrupoUsuario { get; set; }

        /// <summary>
        /// A list despite its singular name, and null until assigned because the constructor leaves
        /// it unset.
        /// </summary>
        [DataMember]
        public List<Filial> Filial { get; set; }

        [DataMember]
        public List<GrupoPermissao> PermissaoUsuario { get; set; }

        /// <summary>
        /// Only PermissaoUsuario starts as an empty list, so adding grants needs no null check;
        /// GrupoUsuario stays null as well.
        /// </summary>
        public Usuario()
        {
            PermissaoUsuario = new List<GrupoPermissao>();
        }
    }
}
