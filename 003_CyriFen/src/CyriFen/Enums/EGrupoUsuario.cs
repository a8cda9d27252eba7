using System.ComponentModel;
using System.Runtime.Serialization;

namespace CyriFen.Enums
{
    [DataContract]
    public enum EGrupoUsuario
    {
        [Description("Administrador")]
        [DataMember]
        Adm = 1,
        [Description("Coletor")]
        [DataMember]
        Coletor = 5,
        [Description("Vendedor")]
        [DataMember]
        Vendedor = 6,
        [Description("Institucional")]
        [DataMember]
        Institucional = 7,
        [Description("Auditor")]
        [DataMember]
        Auditor = 8
    }
}
