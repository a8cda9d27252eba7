/*
 * Runs a one-question-at-a-time collection-diary form for the logged-in user, then sends all
 * answers to the service as one INSERT command. The constructor requests the filial list and the
 * questions, and each completion handler fills its own part of the page. Once questions arrive
 * they are sorted by Ordem and Respostas is seeded with one placeholder per question. Navigation
 * then goes SetPergunta, SetVisibility, GetAnswer, and control edits go through SetAnswer, which
 * replaces that question's entry. Picking a filial rewrites every entry's id_filial, and Salvar
 * validates the entries and builds the command.
 */
using TelvoZo.Droid.ServiceMironex;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelvoZo.Droid
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Diario : ContentPage
    {
        /// <summary>
        /// Filled from the service result; picFilial_SelectedIndexChanged finds SelectedFilial here
        /// by matching Nome against the picker's item text.
        /// </summary>
        public List<Filial> Filiais { get; set; }
        /// <summary>
        /// Stays null until a filial is picked, and SetAnswer writes id_filial 0 while it is null.
        /// </summary>
        public Filial SelectedFilial { get; set; }
        /// <summary>
        /// Kept sorted by Ordem, and Ordem values are the navigation positions: 1 is the first step
        /// and the largest Ordem is the step that shows Salvar.
        /// </summary>
        public List<DiarioColeta> Questoes { get; set; }
        /// <summary>
        /// Holds one entry per question Id after seeding, because every replacement removes the old
        /// entry before adding the new one.
        /// </summary>
        public List<RespostaDiarioColeta> Respostas { get; set; }
        public string CurrentSource { get; set; }
        /// <summary>
        /// The Ordem of the question on screen; Anterior and Proximo move it by exactly one.
        /// </summary>
        public int QuestaoAtual { get; set; }
        public bool PrimeiraAnalise { get; set; }
        /// <summary>
        /// True only when the save call finished without error and the service returned true.
        /// </summary>
        public bool RespostaOK { get; set; }

        public Diario()
        {
            InitializeComponent();

            var client = new UsuarioWcd();
            client.GetFiliaisDiarioColetaByLoginAsync(App.UserLogged.Login);
            client.GetFiliaisDiarioColetaByLoginCompleted += Client_GetFiliaisDiarioColetaByLoginCompleted;
            client.GetDiarioColetaAsync();
            client.GetDiarioColetaCompleted += Client_GetDiarioColetaCompleted;
        }

        private void Client_GetFiliaisDiarioColetaByLoginCompleted(object sender, GetFiliaisDiarioColetaByLoginCompletedEventArgs e)
        {
            // On error Filiais stays unset and the picker gets no items.
            if (e.Error != null)
            {
                DisplayAlert("Diário de Coleta", e.Error.Message, "OK");
                return;
            }

            Filiais = e.Result.ToList();
            picFilial.ItemsSource = Filiais;
        }

        private void EntRespostas_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                var res = -1;

                int.TryParse(entRespostas.Text, out res);

                if (res > -1)
                {
                    this.SetAnswer(this.QuestaoAtual);
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Diário de Coleta", ex.Message, "OK");
            }
        }

        private void PicRespostas_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.SetAnswer(this.QuestaoAtual);
        }

        private void Client_GetDiarioColetaCompleted(object sender, GetDiarioColetaCompletedEventArgs e)
        {
            // Both lists are reset on every load, so no answers carry over from an earlier result.
            this.Questoes = new List<DiarioColeta>();
            this.Respostas = new List<RespostaDiarioColeta>();
            this.PrimeiraAnalise = true;

            // With no questions an alert is shown and nothing is displayed, leaving Questoes
            // empty.
            if (e.Error != null || e.Result == null || e.Result.Length == 0)
            {
                DisplayAlert("Diário de Coleta", e.Error != null ? e.Error.Message : "Lista de resíduos não definido", "OK");
            }
            else
            {
                this.Questoes = e.Result.OrderBy(q => q.Ordem).ToList();
                // Seeding must come before SetPergunta, because GetAnswer reads the entry of the
                // shown question without a null check.
                this.PopularRespostasPadrao();
                // Display starts at Ordem 1, so the question set needs a question with that Ordem.
                this.QuestaoAtual = 1;
                this.CurrentSource = "btnProximo";
                this.SetPergunta(QuestaoAtual);
            }
        }

        private void SetPergunta(int ordem)
        {
            this.QuestaoAtual = ordem;
            this.SetVisibility(ordem);
        }

        /// <summary>
        /// With Ordem values 1 to 5: at 1 only Proximo shows, at 3 Anterior and Proximo show, and
        /// at 5 Anterior and Salvar show.
        /// </summary>
        private void SetVisibility(int ordem)
        {
            btnAnterior.IsVisible = ordem > 1;
            btnProximo.IsVisible = ordem < Questoes.Max(q => q.Ordem);
            btnSalvar.IsVisible = ordem == Questoes.Max(q => q.Ordem);

            // If two questions share an Ordem, the one later in service order wins, because
            // OrderBy keeps ties in their input order.
            var questao = Questoes.Where(q => q.Ordem == ordem).LastOrDefault();

            lblPergunta.Text = questao.Residuo;
            // The filial can only be changed on the first question.
            picFilial.IsEnabled = ordem == 1;

            var resposta = this.GetAnswer(ordem);

            switch (questao.TipoResposta)
            {
                case EDiarioColetaTipoResposta.Descritivo:
                    entRespostas.IsVisible = true;
                    picRespostas.IsVisible = false;
                    entRespostas.Text = resposta;
                    break;
                case EDiarioColetaTipoResposta.Selecao:
                    entRespostas.IsVisible = false;
                    picRespostas.IsVisible = true;
                    // The stored string is an index, and a seeded "-1" clears the selection.
                    // Setting SelectedIndex may raise PicRespostas_SelectedIndexChanged, whose
                    // SetAnswer skips -1.
                    picRespostas.SelectedIndex = Convert.ToInt32(resposta);
                    break;
            }
        }

        /// <summary>
        /// Resolves the question Id from its Ordem, then returns that question's stored answer
        /// string, which relies on PopularRespostasPadrao having created an entry.
        /// </summary>
        private string GetAnswer(int ordem)
        {
            var id_diario_coleta = this.Questoes.Where(q => q.Ordem == ordem).LastOrDefault().Id;
            var resposta = this.Respostas.Where(r => r.id_diario_coleta == id_diario_coleta).LastOrDefault();

            return resposta.resposta;
        }

        /// <summary>
        /// Builds a fresh entry from the current control and swaps it in only when the control
        /// holds a value. Empty text or no selection keeps the earlier answer, and typing " 12 "
        /// stores "12".
        /// </summary>
        private void SetAnswer(int ordem)
        {
            var questao = Questoes.Where(q => q.Ordem == ordem).LastOrDefault();
            var id_diario_coleta = questao.Id;
            var resposta = new RespostaDiarioColeta();

            resposta.id_diario_coleta = id_diario_coleta;
            resposta.id_usuario = App.UserLogged.Id;
            resposta.id_filial = this.SelectedFilial == null ? 0 : this.SelectedFilial.Id;
            resposta.tipo_resposta = questao.TipoResposta;

            switch (questao.TipoResposta)
            {
                case EDiarioColetaTipoResposta.Descritivo:
                    if (!string.IsNullOrEmpty(entRespostas.Text.Trim()))
                    {
                        this.Respostas.RemoveAll(r => r.id_diario_coleta == id_diario_coleta);

                        resposta.resposta = entRespostas.Text.Trim();

                        this.Respostas.Add(resposta);
                    }
                    break;
                case EDiarioColetaTipoResposta.Selecao:
                    if (picRespostas.SelectedIndex > -1)
                    {
                        this.Respostas.RemoveAll(r => r.id_diario_coleta == id_diario_coleta);

                        resposta.resposta = picRespostas.SelectedIndex.ToString();

                        this.Respostas.Add(resposta);
                    }
                    break;
            }
        }

        /// <summary>
        /// Seeds one entry per question with placeholders, "" for Descritivo and "-1" for Selecao.
        /// ValidaRespostas rejects exactly these values, so every question must be answered before
        /// saving, and id_filial stays 0 until a filial is chosen.
        /// </summary>
        private void PopularRespostasPadrao()
        {
            foreach (var item in Questoes)
            {
                var resposta = new RespostaDiarioColeta();

                resposta.id_diario_coleta = item.Id;
                resposta.id_usuario = App.UserLogged.Id;
                resposta.tipo_resposta = item.TipoResposta;

                switch (item.TipoResposta)
                {
                    case EDiarioColetaTipoResposta.Descritivo:
                        resposta.resposta = string.Empty;
                        break;
                    case EDiarioColetaTipoResposta.Selecao:
                        resposta.resposta = "-1";
                        break;
                }

                this.Respostas.Add(resposta);
            }
        }

        /// <summary>
        /// Replacing the main page drops this page along with all in-memory answers.
        /// </summary>
        private void Cancelar()
        {
            Application.Current.MainPage = new MainAndroid();
        }

        /// <summary>
        /// Moving back requires a filial to be chosen; from question 3 this shows question 2.
        /// </summary>
        private void TapGestureRecognizerAnterior_Tapped(object sender, EventArgs e)
        {
            if (picFilial.SelectedIndex == -1)
            {
                DisplayAlert("Questionário de Avaliação", "Favor selecionar filial.", "OK");
            }
            else
                this.SetPergunta(this.QuestaoAtual - 1);
        }

        /// <summary>
        /// Same filial check as Anterior, then advances by one, for example from 2 to 3.
        /// </summary>
        private void TapGestureRecognizerProximo_Tapped(object sender, EventArgs e)
        {
            if (picFilial.SelectedIndex == -1)
            {
                DisplayAlert("Questionário de Avaliação", "Favor selecionar filial.", "OK");
            }
            else
                this.SetPergunta(this.QuestaoAtual + 1);
        }

        private void TapGestureRecognizerSalvar_Tapped(object sender, EventArgs e)
        {
            this.Salvar();
        }

        private void TapGestureRecognizerCancelar_Tapped(object sender, EventArgs e)
        {
            this.Cancelar();
        }

        /// <summary>
        /// Matches the filial by its display name, with FirstOrDefault taking the first of any
        /// duplicate names. Each question's entry is then replaced by a copy carrying the new
        /// filial Id, so with three questions three entries are rebuilt and their answer text is
        /// kept.
        /// </summary>
        private void picFilial_SelectedIndexChanged(object sender, EventArgs e)
        {
            string nome_filial = picFilial.Items[picFilial.SelectedIndex];
            this.SelectedFilial = this.Filiais.Where(f => f.Nome == nome_filial).FirstOrDefault();

            foreach (var questao in this.Questoes)
            {
                var resposta = Respostas.Where(r => r.id_diario_coleta == questao.Id).FirstOrDefault();

                Respostas.RemoveAll(r => r.id_diario_coleta == questao.Id);

                var respostaSalva = new RespostaDiarioColeta();

                respostaSalva.id_diario_coleta = resposta.id_diario_coleta;
                respostaSalva.id_usuario = resposta.id_usuario;
                respostaSalva.id_filial = SelectedFilial.Id;
                respostaSalva.resposta = resposta.resposta;
                respostaSalva.tipo_resposta = resposta.tipo_resposta;

                Respostas.Add(respostaSalva);
            }
        }

        /// <summary>
        /// Fails if any Selecao entry still holds -1 or any Descritivo entry is blank after
        /// trimming, so both "-1" and "  " block the save.
        /// </summary>
        private bool ValidaRespostas()
        {
            bool selecaoOk = !Respostas.Any(r => r.tipo_resposta == EDiarioColetaTipoResposta.Selecao && Convert.ToInt32(r.resposta) == -1);
            bool descritivoOk = !Respostas.Any(r => r.tipo_resposta == EDiarioColetaTipoResposta.Descritivo && r.resposta.Trim() == "");

            return selecaoOk && descritivoOk;
        }

        /// <summary>
        /// Builds one multi-row INSERT with a tuple per entry, ordered by question Id, for example
        /// VALUES (4,7,'2',3),(5,7,'ok',3), and sends it as text to the service.
        /// </summary>
        private void Salvar()
        {
            if (!ValidaRespostas())
            {
                DisplayAlert("Diário de Coleta", "Favor preencher todos os itens.", "OK");
            }
            else
            {
                var cmd = "INSERT INTO [dbo].[diario_coleta_respostas] ([id_diario_coleta],[id_usuario],[resposta],[id_filial]) VALUES ";
                var lstValues = new List<string>();
                var client = new UsuarioWcd();

                try
                {
                    foreach (var item in Respostas.OrderBy(r => r.id_diario_coleta))
                        lstValues.Add(string.Format("({0},{1},'{2}',{3})", item.id_diario_coleta, item.id_usuario, (item.resposta ?? string.Empty).Replace("'", "''"), item.id_filial));

                    cmd += string.Join(",", lstValues);

                    client.SalvarRespostasDiarioColetaComandoAsync(cmd);
                    client.SalvarRespostasDiarioColetaComandoCompleted += Client_SalvarRespostasDiarioColetaComandoCompleted;
                }
                catch (Exception exc)
                {
                    // Shows a failure page, then rethrows the exception to the caller.
                    Application.Current.MainPage = App.ShowMessage(exc.Message, false);
                    throw;
                }
            }
        }

        private void Client_SalvarRespostasDiarioColetaComandoCompleted(object sender, SalvarRespostasDiarioColetaComandoCompletedEventArgs e)
        {
            // Both conditions must hold for the thank-you message; any error or a false result
            // shows the retry message.
            this.RespostaOK = e.Error == null && e.SalvarRespostasDiarioColetaComandoResult;
            Application.Current.MainPage = App.ShowMessage(this.RespostaOK ? "Obrigado por responder nosso questionário." : "Não foi possível salvar as respostas. Tente novamente.", this.RespostaOK);
        }

        private void Client_SalvarRespostasDiarioColetaCompleted(object sender, SalvarRespostasDiarioColetaCompletedEventArgs e)
        {
            Application.Current.MainPage = App.ShowMessage("Obrigado por responder nosso questionário.", true);
        }
    }

    /// <summary>
    /// One answer row; the first four properties match the columns of the INSERT in Salvar.
    /// </summary>
    [Serializable]
    public class RespostaDiarioColeta
    {
        public int id_diario_coleta { get; set; }
        public int id_usuario { get; set; }
        public string resposta { get; set; }
        public int id_filial { get; set; }

        /// <summary>
        /// Not written by Salvar; it only selects how an entry is validated and displayed.
        /// </summary>
        public EDiarioColetaTipoResposta tipo_resposta { get; set; }
    }
}
