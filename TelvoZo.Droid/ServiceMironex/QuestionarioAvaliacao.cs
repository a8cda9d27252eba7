using System;
using System.Xml.Serialization;

namespace TelvoZo.Droid.ServiceMironex
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.datacontract.org/2004/07/CyriFen")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class QuestionarioAvaliacao
    {
        private AreaQuestionarioAvaliacao areaQuestionarioAvaliacaok__BackingFieldField;

        private System.DateTime dataCriacaok__BackingFieldField;

        private System.DateTime dataExclusaok__BackingFieldField;

        private GrupoQuestionarioAvaliacao grupoQuestionarioAvaliacaok__BackingFieldField;

        private GrupoUsuario grupoUsuariok__BackingFieldField;

        private int idk__BackingFieldField;

        private int ordemFakek__BackingFieldField;

        private int ordemk__BackingFieldField;

        private string perguntak__BackingFieldField;

        private SetorQuestionarioAvaliacao setorQuestionarioAvaliacaok__BackingFieldField;

        private Usuario usuarioCriacaok__BackingFieldField;

        private Usuario usuarioExclusaok__BackingFieldField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("<AreaQuestionarioAvaliacao>k__BackingField", IsNullable = true)]
        public AreaQuestionarioAvaliacao AreaQuestionarioAvaliacao
        {
            get
            {
                return areaQuestionarioAvaliacaok__BackingFieldField;
            }
            set
            {
                areaQuestionarioAvaliacaok__BackingFieldField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("<DataCriacao>k__BackingField")]
        public System.DateTime DataCriacao
        {
            get
            {
                return dataCriacaok__BackingFieldField;
            }
            set
            {
                dataCriacaok__BackingFieldField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("<DataExclusao>k__BackingField")]
        public System.DateTime DataExclusao
        {
            get
            {
                return dataExclusaok__BackingFieldField;
            }
            set
            {
                dataExclusaok__BackingFieldField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("<GrupoQuestionarioAvaliacao>k__BackingField", IsNullable = true)]
        public GrupoQuestionarioAvaliacao GrupoQuestionarioAvaliacao
        {
            get
            {
                return grupoQuestionarioAvaliacaok__BackingFieldField;
            }
            set
            {
                grupoQuestionarioAvaliacaok__BackingFieldField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("<GrupoUsuario>k__BackingField", IsNullable = true)]
        public GrupoUsuario GrupoUsuario
        {
            get
            {
                return grupoUsuariok__BackingFieldField;
            }
            set
            {
                grupoUsuariok__BackingFieldField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("<Id>k__BackingField")]
        public int Id
        {
            get
            {
                return idk__BackingFieldField;
            }
            set
            {
                idk__BackingFieldField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("<OrdemFake>k__BackingField")]
        public int OrdemFake
        {
            get
            {
                return ordemFakek__BackingFieldField;
            }
            set
            {
                ordemFakek__BackingFieldField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("<Ordem>k__BackingField")]
        public int Ordem
        {
            get
            {
                return ordemk__BackingFieldField;
            }
            set
            {
                ordemk__BackingFieldField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("<Pergunta>k__BackingField", IsNullable = true)]
        public string Pergunta
        {
            get
            {
                return perguntak__BackingFieldField;
            }
            set
            {
                perguntak__BackingFieldField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("<SetorQuestionarioAvaliacao>k__BackingField", IsNullable = true)]
        public SetorQuestionarioAvaliacao SetorQuestionarioAvaliacao
        {
            get
            {
                return setorQuestionarioAvaliacaok__BackingFieldField;
            }
            set
            {
                setorQuestionarioAvaliacaok__BackingFieldField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("<UsuarioCriacao>k__BackingField", IsNullable = true)]
        public Usuario UsuarioCriacao
        {
            get
            {
                return usuarioCriacaok__BackingFieldField;
            }
            set
            {
                usuarioCriacaok__BackingFieldField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("<UsuarioExclusao>k__BackingField", IsNullable = true)]
        public Usuario UsuarioExclusao
        {
            get
            {
                return usuarioExclusaok__BackingFieldField;
            }
            set
            {
                usuarioExclusaok__BackingFieldField = value;
            }
        }
    }
}
