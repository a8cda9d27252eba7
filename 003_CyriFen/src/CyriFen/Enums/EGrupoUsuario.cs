using System.ComponentModel;
using System.Runtime.Serialization;

namespace CyriFen.Enums
{
    [DataContract]
    public enum EGrupoUsuario
    {
        [Description("Coletor")]
        [DataMember]
        Coletor = 5,
        [Description("Vendedor")]
        [DataMember]
        Vendedor = 6,
        [Description("Auditor")]
        [DataMember]
        Auditor = 8
    }
}
