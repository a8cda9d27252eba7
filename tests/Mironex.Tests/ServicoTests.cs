using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using CyriFen.Enums;
using Mironex.WCF;
using Xunit;

namespace Mironex.Tests
{
    /// <summary>
    /// Every operation of UsuarioWcd called over SOAP (basicHttpBinding) on the running self-host.
    /// </summary>
    public class ServicoTests
    {
        readonly IUsuario servico;

        public ServicoTests()
        {
            // 1 << 26 = 67,108,864 bytes (64 MiB). The size and array limits are raised so large
            // photo byte arrays fit.
            BasicHttpBinding binding = new BasicHttpBinding { MaxReceivedMessageSize = 1 << 26 };
            binding.ReaderQuotas.MaxArrayLength = 1 << 26;
            servico = new ChannelFactory<IUsuario>(binding, new EndpointAddress(ConfigurationManager.AppSettings["UsuarioWcd"])).CreateChannel();
        }

        [Fact]
        public void DoLogin_PermissoesOuUsuarioVazio()
        {
            CyriFen.Usuario usuario = servico.DoLogin("coletor", "123");
            Assert.Equal(1, usuario.Id);
            Assert.Equal(5, usuario.GrupoUsuario.Id);
            Assert.Equal(new[] { 5 }, usuario.PermissaoUsuario.Select(p => p.GrupoUsuario.Id));
            Assert.True(usuario.PermissaoUsuario[0].GrupoUsuario.PermiteBaixaContaminados);
            // The password must not be sent back over the wire.
            Assert.Null(usuario.Senha);

            // A failed login returns an empty user with Id 0, not null and not a fault.
            Assert.Equal(0, servico.DoLogin("coletor", "321").Id);
            Assert.Equal(0, servico.DoLogin("ninguem", "123").Id);
        }

        [Fact]
        public void GetFiliais_DoUsuario()
        {
            // Sorted here because the order the service returns is not part of the check.
            Assert.Equal(new[] { "Filial Centro", "Filial Norte" }, servico.GetFiliaisQuestionarioAvaliacaoByLogin("auditor").Select(f => f.Nome).OrderBy(n => n));
            Assert.Equal(new[] { 1 }, servico.GetFiliaisDiarioColetaByLogin("vendedor").Select(f => f.Id));
            Assert.Empty(servico.GetFiliaisDiarioColetaByLogin("ninguem"));
        }

        [Fact]
        public void AtualizaMovimentacao_RegistraOuRecusa()
        {
            // The QR text is key=value pairs joined by "&&". The row is then found by this OS
            // number, so the number must appear only in this test.
            Assert.Contains("sucesso", servico.AtualizaMovimentacao("Filial=2&&Peca=41&&NumeroOS=OS-SERVICO", "False", "1", "True"));
            DataRow mov = Banco.Select("SELECT * FROM movimentacao_estoque WHERE numero_os = 'OS-SERVICO'").Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { 2, 41, 1, true, (int)ETipoOperacao.Coleta, (int)ETipoMovimento.SaidaEstoque },
                new[] { mov["id_filial"], mov["id_peca"], mov["id_usuario"], mov["is_contaminado"], mov["id_tipo_operacao"], mov["id_tipo_movimento"] });

            // Text in any other format is refused with a message, not with a fault.
            Assert.StartsWith("QR Code inválido", servico.AtualizaMovimentacao("texto qualquer", "False", "1", "False"));
        }

        [Fact]
        public void Questionario_PerguntasMenuEDiario()
        {
            var questoes = servico.GetQuestionarioAvaliacaoByGrupoUsuario("auditor", "8");
            // The list is sorted by Ordem. OrdemFake does not follow that order: here it reads 1,
            // 2, 1.
            Assert.Equal(new[] { "Os EPIs estão em uso?:1", "O estoque está organizado?:2", "Os documentos estão arquivados?:1" },
                questoes.OrderBy(q => q.Ordem).Select(q => q.Pergunta + ":" + q.OrdemFake));
            Assert.Equal("Produção/Estoque/Segurança", string.Join("/", questoes[0].AreaQuestionarioAvaliacao.Nome, questoes[0].SetorQuestionarioAvaliacao.Nome, questoes[0].GrupoQuestionarioAvaliacao.Nome));

            Assert.True(servico.GetQuestionarioAvaliacaoVisualizaMenu("3", "8"));
            Assert.False(servico.GetQuestionarioAvaliacaoVisualizaMenu("2", "8"));

            Assert.Equal(new[] { "Placas coletadas (kg)", "Houve descarte de baterias?" }, servico.GetDiarioColeta().Select(d => d.Residuo));
        }

        [Fact]
        public void SalvarRespostasAvaliacao_ComESemFotoTempEComando()
        {
            // A null photo is stored as DBNull, which is checked further down.
            Assert.True(servico.SalvarRespostasAvaliacao("4", "3", "2", "1", null));
            Assert.True(servico.SalvarRespostasAvaliacao("4", "3", "2", "2", new byte[] { 9, 8, 7 }));
            // The empty trailing arguments are expected to store NULL. The count further down
            // checks this for id_setor.
            Assert.True(servico.SalvarRespostasAvaliacaoTemp("3", "2", "8", "2", "", ""));
            Assert.True(servico.SalvarRespostasAvaliacaoComando("INSERT INTO questionario_avaliacao_respostas (id_questionario_avaliacao, id_usuario, id_filial, resposta) VALUES (4, 3, 2, 0)"));
            // A failing statement and a DELETE both return false rather than throwing a fault.
            Assert.False(servico.SalvarRespostasAvaliacaoComando("INSERT INTO tabela_inexistente VALUES (1)"));
            Assert.False(servico.SalvarRespostasAvaliacaoComando("DELETE FROM questionario_avaliacao_respostas"));

            DataTable respostas = Banco.Select("SELECT resposta, foto FROM questionario_avaliacao_respostas WHERE id_questionario_avaliacao = 4 AND id_filial = 2 ORDER BY id");
            // Rows come back in id order: 1 and 2 from the two saves, then 0 from the raw INSERT.
            Assert.Equal(new object[] { 1, 2, 0 }, respostas.Rows.Cast<DataRow>().Select(r => r["resposta"]));
            Assert.Equal(new byte[] { 9, 8, 7 }, respostas.Rows[1]["foto"]);
            Assert.Equal(DBNull.Value, respostas.Rows[0]["foto"]);
            // COUNT(*) comes back as a boxed int, so it compares equal to 1.
            Assert.Equal(1, Banco.Scalar("SELECT COUNT(*) FROM questionario_avaliacao_respostas_temp WHERE id_filial = 2 AND id_area = 2 AND id_setor IS NULL"));
        }

        [Fact]
        public void SalvarRespostasAvaliacaoImagem_ArquivoDepoisBanco()
        {
            // The answer row has to exist before the database step can fill in its photo.
            Assert.True(servico.SalvarRespostasAvaliacao("5", "1", "2", "1", null));

            // The file step returns a path, and the database step later reads from it. Each upload
            // gets its own path.
            string caminho = servico.SalvarRespostasAvaliacaoImagemFileSystem(new MemoryStream(new byte[] { 1, 2, 3 }));
            Assert.NotEqual("", caminho);
            Assert.NotEqual(caminho, servico.SalvarRespostasAvaliacaoImagemFileSystem(new MemoryStream(new byte[] { 6 })));
            Assert.True(servico.SalvarRespostasAvaliacaoImagemDatabase("5", "1", "2", caminho));
            // The photo column holds the file's bytes, not the path.
            Assert.Equal(new byte[] { 1, 2, 3 }, Banco.Scalar("SELECT foto FROM questionario_avaliacao_respostas WHERE id_questionario_avaliacao = 5 AND id_filial = 2"));

            caminho = servico.SalvarRespostasAvaliacaoImagemFileSystemBytes(new byte[] { 4, 5 }, "foto_bytes");
            Assert.EndsWith("foto_bytes.jpg", caminho);
            Assert.True(servico.SalvarRespostasAvaliacaoImagemDatabase("5", "1", "2", caminho));
            Assert.Equal(new byte[] { 4, 5 }, Banco.Scalar("SELECT foto FROM questionario_avaliacao_respostas WHERE id_questionario_avaliacao = 5 AND id_filial = 2"));
        }

        [Fact]
        public void SalvarRespostasDiarioColeta_UmaEComando()
        {
            Assert.True(servico.SalvarRespostasDiarioColeta("2", "2", "1", "1"));
            // '15,5' has a decimal comma and 'd''água' has an escaped quote. Both must be stored
            // as text, unchanged.
            Assert.True(servico.SalvarRespostasDiarioColetaComando("INSERT INTO [dbo].[diario_coleta_respostas] ([id_diario_coleta],[id_usuario],[resposta],[id_filial]) VALUES (1,2,'15,5',1),(1,2,'d''água',1)"));
            Assert.False(servico.SalvarRespostasDiarioColetaComando("DELETE FROM diario_coleta_respostas"));

            // resposta is a text column, so the single save is stored as "1".
            Assert.Equal(new object[] { "1", "15,5", "d'água" }, Banco.Select("SELECT resposta FROM diario_coleta_respostas WHERE id_usuario = 2 ORDER BY id").Rows.Cast<DataRow>().Select(r => r["resposta"]));
        }
    }
}
