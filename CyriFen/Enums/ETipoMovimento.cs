/*
 * Stock movement direction, 1 for entry and 2 for exit, each with a display description.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace CyriFen.Enums
{
    [DataContract]
    public enum ETipoMovimento
    {
        [Description("Entrada")]
        [EnumMember]
        EntradaEstoque = 1,

        [Description("Saida")]
        [EnumMember]
        SaidaEstoque = 2
    }
}
