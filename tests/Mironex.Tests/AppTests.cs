using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using AndroidHUD;
using CyriFen.Enums;
using TelvoZo.Droid;
using Xunit;

namespace Mironex.Tests
{
    /// <summary>
    /// The app's jobs, run as its users run them: on the phone (stubs/Launcher) against the running service.
    /// </summary>
    public class AppTests
    {
        const string Menu = "ListView navigationDrawerList selected=none items=";

        [Fact]
        public void Login_EntraOuAvisa()
        {
            string saida = Telefone.Usar("tap btnEntrar", "type entUsuario coletor", "type entSenha 999", "tap btnEntrar", Telefone.Entrar("coletor"));

            Assert.Contains("ALERT Erro de Acesso: Favor informar usuário e senha", saida.Apos("tap btnEntrar"));
            Assert.Contains("ALERT Erro de Acesso: Usuário e/ou Senha incorreto", saida.Apos("tap btnEntrar", 2));
            Assert.StartsWith("PAGE MainAndroid", saida.Apos("tap btnEntrar", 3));
        }

        [Fact]
        public void MenuEBotoes_PorPermissao()
        {
            string coletor = Telefone.Usar(Telefone.Entrar("coletor")).Apos("tap btnEntrar");
            Assert.Contains(Menu + "[\"Coleta\", \"Baixar Contaminado\", \"Questionário de Avaliação\", \"Diário de Coleta\", \"Sair\"]", coletor);
            Assert.Contains("btnColeta", coletor);
            Assert.Contains("btnContaminado", coletor);
            Assert.DoesNotContain("btnVenda", coletor);

            string vendedor = Telefone.Usar(Telefone.Entrar("vendedor")).Apos("tap btnEntrar");
            Assert.Contains(Menu + "[\"Venda\", \"Diário de Coleta\", \"Sair\"]", vendedor);
            Assert.Contains("btnVenda", vendedor);
            Assert.DoesNotContain("btnColeta", vendedor);
        }

        [Fact]
        public void Coleta_PeloMenuEPeloBotao()
        {
            EscanearPeloMenuEPeloBotao("coletor", "Coleta", "btnColeta", "OS-COLETA");
            AssertMovimentos("OS-COLETA", false, ETipoOperacao.Coleta, ETipoMovimento.EntradaEstoque);
        }

        [Fact]
        public void BaixaDeContaminado_PeloMenuEPeloBotao()
        {
            EscanearPeloMenuEPeloBotao("coletor", "Baixar Contaminado", "btnContaminado", "OS-CONTAMINADO");
            AssertMovimentos("OS-CONTAMINADO", true, ETipoOperacao.Coleta, ETipoMovimento.SaidaEstoque);
        }

        [Fact]
        public void Venda_PeloMenuEPeloBotao()
        {
            EscanearPeloMenuEPeloBotao("vendedor", "Venda", "btnVenda", "OS-VENDA");
            AssertMovimentos("OS-VENDA", false, ETipoOperacao.Venda, ETipoMovimento.SaidaEstoque);
        }

        [Fact]
        public void QuestionarioDeAvaliacao_FiltraRespondeFotografaESalva()
        {
            string foto = Telefone.Foto(1024, 768, ImageFormat.Jpeg);
            string saida = Telefone.Usar(Telefone.Entrar("auditor"), "choose Questionário de Avaliação",
                "pick picFilial Filial Norte", "pick picArea Produção", "pick picSetor Estoque", "pick picGrupo Segurança", "tap btnProximo",
                "pick picRespostas Sim", "tap btnProximo", "tap btnSalvar",
                "pick picRespostas Não se Aplica", "tap btnFoto", "photo " + foto, "tap btnAnterior", "tap btnProximo", "tap btnSalvar");

            Assert.Contains("Label lblPergunta \"Os EPIs estão em uso?\"", saida.Apos("tap btnProximo"));
            Assert.Contains("ALERT Questionário de Avaliação: Favor preencher todas as respostas.", saida.Apos("tap btnSalvar"));
            Assert.Contains("Picker picRespostas selected=\"Sim\"", saida.Apos("tap btnAnterior"));
            Assert.Contains("Obrigado por responder nosso questionário.", saida.Apos("tap btnSalvar", 2));

            Assert.Equal(1, Banco.Scalar("SELECT COUNT(*) FROM questionario_avaliacao_respostas_temp WHERE id_usuario = 3 AND id_filial = 2 AND id_grupo_usuario = 8 AND id_area = 1 AND id_setor = 1 AND id_grupo = 1"));
            DataRow[] respostas = Banco.Select("SELECT resposta, foto FROM questionario_avaliacao_respostas WHERE id_usuario = 3 AND id_filial = 2 AND id_questionario_avaliacao IN (1, 2) ORDER BY id_questionario_avaliacao").Rows.Cast<DataRow>().ToArray();
            Assert.Equal(new object[] { 1, 2 }, respostas.Select(r => r["resposta"]));
            Assert.Equal(DBNull.Value, respostas[0]["foto"]);
            using (Bitmap gravada = new Bitmap(new MemoryStream((byte[])respostas[1]["foto"])))
            {
                Assert.Equal(new Size(800, 600), gravada.Size);
            }
        }

        [Fact]
        public void DiarioDeColeta_RespondeESalva()
        {
            string saida = Telefone.Usar(Telefone.Entrar("coletor"), "choose Diário de Coleta", "pick picFilial Filial Norte",
                "tap btnProximo", "tap btnSalvar", "pick picRespostas Sim", "tap btnAnterior", "type entRespostas 12,5", "tap btnProximo", "tap btnSalvar");

            Assert.Contains("Label lblPergunta \"Houve descarte de baterias?\"", saida.Apos("tap btnProximo"));
            Assert.Contains("ALERT Diário de Coleta: Favor preencher todos os itens.", saida.Apos("tap btnSalvar"));
            Assert.Contains("Obrigado por responder nosso questionário.", saida.Apos("tap btnSalvar", 2));
            Assert.Equal(new object[] { "12,5", "1" }, Banco.Select("SELECT resposta FROM diario_coleta_respostas WHERE id_usuario = 1 AND id_filial = 2 ORDER BY id_diario_coleta").Rows.Cast<DataRow>().Select(r => r["resposta"]));

            string antesDaFilial = Telefone.Usar(Telefone.Entrar("coletor"), "choose Diário de Coleta", "type entRespostas 7", "pick picFilial Filial Centro",
                "tap btnProximo", "pick picRespostas Não", "tap btnSalvar");
            Assert.Contains("Obrigado por responder nosso questionário.", antesDaFilial.Apos("tap btnSalvar"));
            Assert.Equal(new object[] { "7", "0" }, Banco.Select("SELECT resposta FROM diario_coleta_respostas WHERE id_usuario = 1 AND id_filial = 1 ORDER BY id_diario_coleta").Rows.Cast<DataRow>().Select(r => r["resposta"]));
        }

        [Fact]
        public void QuestionarioDeAvaliacao_FiltroSemEscolhasAntigas()
        {
            string saida = Telefone.Usar(Telefone.Entrar("auditor"), "choose Questionário de Avaliação", "pick picFilial Filial Norte",
                "pick picArea Produção", "pick picSetor Estoque", "pick picGrupo Segurança", "pick picArea Administrativo", "tap btnProximo",
                "tap btnCancelar", "choose Sair", Telefone.Entrar("coletor"), "choose Questionário de Avaliação", "pick picFilial Filial Norte", "tap btnProximo");

            Assert.Contains("Label lblPergunta \"Os documentos estão arquivados?\"", saida.Apos("tap btnProximo"));
            Assert.Contains("Label lblPergunta \"A peça está identificada?\"", saida.Apos("tap btnProximo", 2));
        }

        [Fact]
        public void FalhasDoServico_AvisadasSemDerrubarOApp()
        {
            string semDiario;
            using (ServicoComFalhas servico = new ServicoComFalhas("GetDiarioColeta"))
            {
                semDiario = Telefone.UsarApp(Telefone.AppApontadoPara(servico.Url), Telefone.Entrar("coletor"));
            }
            Assert.DoesNotContain("EXCEPTION", semDiario);
            Assert.Contains(Menu + "[\"Coleta\", \"Baixar Contaminado\", \"Questionário de Avaliação\", \"Sair\"]", semDiario.Apos("tap btnEntrar"));

            using (ServicoComFalhas servico = new ServicoComFalhas("AtualizaMovimentacao", "SalvarRespostasAvaliacao", "SalvarRespostasDiarioColetaComando"))
            {
                string app = Telefone.AppApontadoPara(servico.Url);
                string qr = Telefone.QrCode("Filial=1&&Peca=300&&NumeroOS=OS-FALHA");
                string coletor = Telefone.UsarApp(app, Telefone.Entrar("coletor"), "choose Coleta", "scan " + qr, "tap OK", "tap btnColeta", "scan " + qr,
                    "tap OK", "choose Diário de Coleta", "pick picFilial Filial Centro", "type entRespostas 3", "tap btnProximo", "pick picRespostas Sim", "tap btnSalvar");
                string auditor = Telefone.UsarApp(app, Telefone.Entrar("auditor"), "choose Questionário de Avaliação", "pick picFilial Filial Centro",
                    "pick picArea Produção", "pick picSetor Estoque", "pick picGrupo Segurança", "tap btnProximo",
                    "pick picRespostas Sim", "tap btnProximo", "pick picRespostas Não", "tap btnSalvar");

                Assert.DoesNotContain("EXCEPTION", coletor + auditor);
                Assert.StartsWith("PAGE ContentPage \"Atenção\"", coletor.Apos("scan " + qr));
                Assert.StartsWith("PAGE ContentPage \"Atenção\"", coletor.Apos("scan " + qr, 2));
                Assert.Contains("Não foi possível salvar as respostas.", coletor.Apos("tap btnSalvar"));
                Assert.Contains("Não foi possível salvar as respostas.", auditor.Apos("tap btnSalvar"));
            }
        }

        [Fact]
        public void SairEVoltar_LevamAoLogin()
        {
            string saida = Telefone.Usar(Telefone.Entrar("coletor"), "choose Sair", Telefone.Entrar("coletor"), "back", Telefone.Entrar("coletor"), "tap btnSair");

            Assert.StartsWith("PAGE Login", saida.Apos("choose Sair"));
            Assert.StartsWith("PAGE Login", saida.Apos("back"));
            Assert.StartsWith("PAGE Login", saida.Apos("tap btnSair"));
        }

        [Fact]
        public void MediaService_RedimensionaAImagem()
        {
            byte[] imagem = File.ReadAllBytes(Telefone.Foto(400, 200, ImageFormat.Png));

            using (Bitmap reduzida = new Bitmap(new MemoryStream(new MediaService().ResizeImage(imagem, 100, 100))))
            {
                Assert.Equal(new Size(100, 50), reduzida.Size);
            }
        }

        [Fact]
        public void LoadingService_MostraProgressoEEsconde()
        {
            LoadingService loading = new LoadingService();

            loading.Show(40);
            Assert.True(SpinWait.SpinUntil(() => AndHUD.Shared.Progress == 40, 5000));
            loading.Hide();
            Assert.True(SpinWait.SpinUntil(() => !AndHUD.Shared.IsShowing, 5000));
        }

        static void EscanearPeloMenuEPeloBotao(string login, string menu, string botao, string os)
        {
            string qr = Telefone.QrCode("Filial=1&&Peca=300&&NumeroOS=" + os);
            string saida = Telefone.Usar(Telefone.Entrar(login), "choose " + menu, "scan " + qr, "tap OK", "tap " + botao, "scan " + qr);

            Assert.StartsWith("PAGE ZXingScannerPage", saida.Apos("choose " + menu));
            Assert.StartsWith("PAGE ZXingScannerPage", saida.Apos("tap " + botao));
            Assert.Contains("registrada com sucesso", saida.Apos("scan " + qr));
            Assert.Contains("registrada com sucesso", saida.Apos("scan " + qr, 2));
        }

        static void AssertMovimentos(string os, bool contaminado, ETipoOperacao operacao, ETipoMovimento movimento)
        {
            DataRow[] movimentos = Banco.Select("SELECT * FROM movimentacao_estoque WHERE numero_os = '" + os + "'").Rows.Cast<DataRow>().ToArray();
            Assert.Equal(2, movimentos.Length);
            Assert.All(movimentos, m => Assert.Equal(new object[] { 1, 300, contaminado, (int)operacao, (int)movimento },
                new[] { m["id_filial"], m["id_peca"], m["is_contaminado"], m["id_tipo_operacao"], m["id_tipo_movimento"] }));
        }
    }
}
