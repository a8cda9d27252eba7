using System.ComponentModel;
using System.Runtime.Serialization;

namespace CyriFen.Enums
{
    [DataContract]
    public enum ETipoOperacao
    {
        [Description("Coleta")]
        [DataMember]
        Coleta = 1,
        [Description("Venda")]
        [DataMember]
        Venda = 2
    }
}
