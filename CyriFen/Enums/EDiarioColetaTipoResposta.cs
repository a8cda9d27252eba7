/*
 * Answer types for DiarioColeta items; numbering starts at 1, so 0 names no member.
 */
using System;
using System.ComponentModel;

namespace CyriFen.Enums
{
    [Serializable]
    public enum EDiarioColetaTipoResposta
    {
        [Description("Descritivo")]
        Descritivo = 1,

        [Description("Seleção")]
        Selecao = 2,
    }
}
