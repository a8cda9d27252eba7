/*
 * User group kinds with explicit numbers 1 and 5 to 8, so values 2 to 4 have no member. Each
 * member carries a display Description and an EnumMember mark for data contract serialization.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace CyriFen.Enums
{
    [DataContract]
    public enum EGrupoUsuario
    {
        [Description("Administrador")]
        [EnumMember]
        Adm = 1,
        [Description("Coletor")]
        [EnumMember]
        Coletor = 5,
        [Description("Vendedor")]
        [EnumMember]
        Vendedor = 6,
        [Description("Institucional")]
        [EnumMember]
        Institucional = 7,
        [Description("Auditor")]
        [EnumMember]
        Auditor = 8
    }
}
