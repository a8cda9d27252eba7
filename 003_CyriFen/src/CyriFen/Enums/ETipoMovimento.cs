using System.ComponentModel;
using System.Runtime.Serialization;

namespace CyriFen.Enums
{
    [DataContract]
    public enum ETipoMovimento
    {
        [Description("Entrada")]
        [DataMember]
        EntradaEstoque = 1,

        [Description("Saida")]
        [DataMember]
        SaidaEstoque = 2
    }
}
