/*
 * Describes one item of a daily collection log: the waste name, its answer type, its position, and
 * who created or removed it and when. The nested users are created up front, so their fields can
 * be read without null checks.
 */
using System;
using System.Runtime.Serialization;

namespace CyriFen
{
    [Serializable]
    public class DiarioColeta
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Residuo { get; set; }

        /// <summary>
        /// 0 matches neither named member (1 or 2), so an item whose type is never set holds no
        /// valid answer type.
        /// </summary>
        [DataMember]
        public Enums.EDiarioColetaTipoResposta TipoResposta { get; set; } = 0;

        [DataMember]
        public int Ordem { get; set; } = 0;

        [DataMember]
        public Usuario UsuarioCriacao { get; set; } = new Usuario();

        /// <summary>
        /// Both dates keep DateTime.MinValue until they are assigned.
        /// </summary>
        [DataMember]
        public DateTime DataCriacao { get; set; } = DateTime.MinValue;

        [DataMember]
        public Usuario UsuarioExclusao { get; set; } = new Usuario();

        [DataMember]
        public DateTime DataExclusao { get; set; } = DateTime.MinValue;
    }
}
