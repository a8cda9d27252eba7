/*
 * Three answers to an evaluation question; Nao is 0, so it is the enum's default value.
 */
using System;
using System.ComponentModel;

namespace CyriFen.Enums
{
    [Serializable]
    public enum EQuestionarioAvaliacaoRespostas
    {
        [Description("Não")]
        Nao = 0,

        [Description("Sim")]
        Sim = 1,

        [Description("Não se Aplica")]
        NA = 2
    }
}
