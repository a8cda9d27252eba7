/*
 * Serializable record of one answer to an evaluation question, with an optional photo held as a
 * stream, bytes and file name.
 */
using System;
using System.IO;

namespace TelvoZo.Droid
{
    [Serializable]
    public class RespostaQuestionarioAvaliacao
    {
        public int id_questionario_avaliacao { get; set; }
        public int id_usuario { get; set; }
        public int resposta { get; set; }
        public int id_filial { get; set; }
        public Stream foto { get; set; }
        public byte[] bFoto { get; set; }
        public string file_name { get; set; }
    }
}
