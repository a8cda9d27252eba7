/*
 * Operation kind, collection (1) or sale (2), with display descriptions and data contract marks.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace CyriFen.Enums
{
    [DataContract]
    public enum ETipoOperacao
    {
        [Description("Coleta")]
        [EnumMember]
        Coleta = 1,
        [Description("Venda")]
        [EnumMember]
        Venda = 2
    }
}
