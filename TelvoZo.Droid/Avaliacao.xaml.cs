/*
 * Runs an evaluation questionnaire one question at a time and sends the answers to a web service.
 * The constructor fills the answer picker from the enum descriptions. It then filters App.Questoes
 * by the selected area, sector and group, seeds one unanswered placeholder per question and shows
 * position 1. Navigation taps move QuestaoAtual by one, and SetVisibility redraws the buttons, the
 * question text and the picker. Picker changes and photos replace that question's entry in
 * Respostas. Salvar validates the answers, sends a header call, then sends one call per answer,
 * and the completion handler counts these to drive the progress ring and the final message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using System.IO;
using XLabs.Ioc;
using XLabs.Platform;
using XLabs.Platform.Services;
using XLabs.Platform.Services.Media;
using Xamarin.Forms.Xaml;
using TelvoZo.Droid.ServiceMironex;
using CyriFen.Enums;

using Android.Graphics;

using ProgressRingControl.Forms.Plugin;

namespace TelvoZo.Droid
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Avaliacao : ContentPage
	{
		/// <summary>
		/// Created once in the constructor and added to grdAvaliacao only when the first save
		/// completion arrives.
		/// </summary>
		public ProgressRing progressRing;

		public List<QuestionarioAvaliacao> Questoes { get; set; }
		public List<RespostaQuestionarioAvaliacao> Respostas { get; set; }
		public string CurrentSource {get; set;}
		/// <summary>
		/// Holds the OrdemFake position of the question on screen, not its Id.
		/// </summary>
		public int QuestaoAtual {get; set;}
		public bool PrimeiraAnalise {get; set;} //Distingue primeira ativacao da pagina
		public bool RespostaOK {get; set;}
		public System.IO.Stream Imagem {get; set;}
		public Byte[] ImagemByte {get; set;}
		/// <summary>
		/// Index into Imagens used by the image-save completion handlers; it advances after each
		/// database save completes.
		/// </summary>
		public int ImagemAtualSave { get; set; }
		/// <summary>
		/// Counts save completions against Respostas.Count so the last one can finish the page.
		/// </summary>
		public int RespostasSalvas { get; set; }
		/// <summary>
		/// At most one photo per question, keyed by id_questionario_avaliacao; SetAnswer copies its
		/// bytes into the matching answer.
		/// </summary>
		public List<RespostaQuestionarioAvaliacao> Imagens { get; set; }

		public Avaliacao()
		{
			InitializeComponent();

			progressRing = new ProgressRing();
			Imagens = new List<RespostaQuestionarioAvaliacao>();

			foreach (EQuestionarioAvaliacaoRespostas resposta in Enum.GetValues(typeof(EQuestionarioAvaliacaoRespostas)))
			{
				// Each enum member must carry a DescriptionAttribute, since element [0] is read.
				// Picker index i is the i-th value in Enum.GetValues order, and SetAnswer stores
				// that index as the answer.
				picRespostas.Items.Add(((DescriptionAttribute)typeof(EQuestionarioAvaliacaoRespostas).GetField(resposta.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false)[0]).Description);
			}

			GetQuestionarioAvaliacaoByGrupoUsuario();
		}

		private void Salvar()
		{
			if (!ValidaRespostas()) 
			{
				DisplayAlert("Questionário de Avaliação", "Favor preencher todas as respostas.","OK");
				return;
			}

			ainLoading.IsVisible = true;
			progressRing.IsVisible = true;

			UsuarioWcd service = new UsuarioWcd();
			RespostasSalvas = 0;
			RespostaOK = true;

			try
			{
				// Picks the question whose Id is the smallest answered question id and uses its
				// group, area, sector and subgroup for the header call.
				QuestionarioAvaliacao first_question = Questoes.Where(q => q.Id == Respostas.Min(r => r.id_questionario_avaliacao)).LastOrDefault();
				service.SalvarRespostasAvaliacaoTempAsync( App.UserLogged.Id.ToString(), 
				                                          App.SelectedFilial.Id.ToString(), 
				                                          first_question.GrupoUsuario.Id.ToString(),
				                                          first_question.AreaQuestionarioAvaliacao.Id.ToString(),
				                                          first_question.SetorQuestionarioAvaliacao.Id.ToString(),
				                                          first_question.GrupoQuestionarioAvaliacao.Id.ToString());

				// Subscribed before the per-answer calls so that every one of their completions is
				// counted.
				service.SalvarRespostasAvaliacaoCompleted += Client_SalvarRespostasAvaliacaoCompleted;

				foreach (RespostaQuestionarioAvaliacao r in Respostas.OrderBy(r => r.id_questionario_avaliacao))
				{
					service.SalvarRespostasAvaliacaoAsync(r.id_questionario_avaliacao.ToString(), r.id_usuario.ToString(), r.id_filial.ToString(), r.resposta.ToString(), r.bFoto);
				}
			}
			catch (Exception ex)
			{
				DisplayAlert("Questionário de Avaliação", ex.Message, "OK");
			}
		}

		void Client_SalvarRespostasAvaliacaoCompleted (object sender, SalvarRespostasAvaliacaoCompletedEventArgs e)
		{
			RespostasSalvas++;
			// Once any call errors or returns false, RespostaOK stays false for the rest of the
			// batch.
			RespostaOK = RespostaOK && e.Error == null && e.SalvarRespostasAvaliacaoResult;
			// Example: with 5 answers, the third completion sets the progress to 3/5 = 0.6.
			progressRing.Progress = (double)RespostasSalvas / Respostas.Count;
			if (!grdAvaliacao.Children.Contains(progressRing))
				grdAvaliacao.Children.Add(progressRing);
			Grid.SetRow (progressRing, 3);
			Grid.SetColumn (progressRing, 0);
			Grid.SetColumnSpan (progressRing, 4);

			// Only the completion matching Respostas.Count closes the loading state and replaces
			// MainPage, with the success or retry text.
			if (RespostasSalvas == Respostas.Count)
			{
				ainLoading.IsVisible = false;
				progressRing.IsVisible = false;
				Application.Current.MainPage = App.ShowMessage(RespostaOK ? "Obrigado por responder nosso questionário." : "Não foi possível salvar as respostas. Tente novamente.", RespostaOK);
			}
		}

		void Client_SalvarRespostasAvaliacaoComandoCompleted (object sender, SalvarRespostasAvaliacaoComandoCompletedEventArgs e)
		{
			ainLoading.IsVisible = false;
			Application.Current.MainPage = App.ShowMessage("Obrigado por responder nosso questionário.", true);

			// Resets the image cursor after the thank-you page is shown.
			ImagemAtualSave = 1;
		}

		void Client_SalvarRespostasAvaliacaoImagemFileSystemBytesCompleted (object sender, SalvarRespostasAvaliacaoImagemFileSystemBytesCompletedEventArgs e)
		{
			try
			{
				// Any exception here is discarded, including an ImagemAtualSave outside Imagens.
				Imagens[ImagemAtualSave].file_name = e.Result;
			}
			catch (Exception)
			{
			}
		} 

		void Client_SalvarRespostasAvaliacaoImagemFileSystemCompleted (object sender, SalvarRespostasAvaliacaoImagemFileSystemCompletedEventArgs e)
		{
			try
			{
				Imagens[ImagemAtualSave].file_name = e.Result;

				UsuarioWcd service = new UsuarioWcd();
				// Uses the server-returned file name just stored, so the database row refers to
				// the saved file.
				service.SalvarRespostasAvaliacaoImagemDatabaseAsync(Imagens[ImagemAtualSave].id_questionario_avaliacao.ToString(), Imagens[ImagemAtualSave].id_usuario.ToString(), Imagens[ImagemAtualSave].id_filial.ToString(), Imagens[ImagemAtualSave].file_name);
				service.SalvarRespostasAvaliacaoImagemDatabaseCompleted += Client_SalvarRespostasAvaliacaoImagemDatabaseCompleted;
			}
			catch (Exception)
			{
			}
		} 

		void Client_SalvarRespostasAvaliacaoImagemDatabaseCompleted (object sender, SalvarRespostasAvaliacaoImagemDatabaseCompletedEventArgs e)
		{
			// Moves the cursor so the next file-system completion writes to the next image.
			ImagemAtualSave++;
		}

		private bool ValidaRespostas()
		{
			// True only when no answer is still the -1 placeholder; an empty Respostas list
			// passes.
			return !Respostas.Any(r => r.resposta == -1);
		}

		async void PicRespostas_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Also fires when SetVisibility assigns SelectedIndex; SetAnswer ignores index -1, so
			// an unanswered placeholder is left intact.
			SetAnswer(QuestaoAtual);
		}

		void Client_GetQuestionarioAvaliacaoByGrupoUsuarioCompleted (object sender, GetQuestionarioAvaliacaoByGrupoUsuarioCompletedEventArgs e)
		{
			Questoes = new List<QuestionarioAvaliacao>();
			Respostas = new List<RespostaQuestionarioAvaliacao>();
			PrimeiraAnalise = true;

			// On an empty result the lists stay empty and no question is shown.
			if (e.Result == null || e.Result.Length == 0)
			{
				DisplayAlert("Questionário de Avaliação", "Questionário não definido","OK");
				return;
			}
			
			Questoes = e.Result.OrderBy(q => q.OrdemFake).ToList();

			PopularRespostasPadrao();
			
			QuestaoAtual = 1;

			CurrentSource = "btnProximo";

			SetPergunta(QuestaoAtual);
		}

		private void GetQuestionarioAvaliacaoByGrupoUsuario()
		{
			Respostas = new List<RespostaQuestionarioAvaliacao>();
			Questoes = new List<QuestionarioAvaliacao>();
			PrimeiraAnalise = true;

			// An id of 0 disables that filter. Example: area 3, no sector, no group keeps every
			// question whose area Id is 3, whatever its sector or group.
			int id_area = App.SelectedArea == null ? 0 : App.SelectedArea.Id;
			int id_setor = App.SelectedSetor == null ? 0 : App.SelectedSetor.Id;
			int id_grupo = App.SelectedGrupo == null ? 0 : App.SelectedGrupo.Id;

			Questoes = App.Questoes.Where(q => (id_area == 0 || (q.AreaQuestionarioAvaliacao != null && q.AreaQuestionarioAvaliacao.Id == id_area)) && 
			                          (id_setor == 0 || (q.SetorQuestionarioAvaliacao != null && q.SetorQuestionarioAvaliacao.Id == id_setor)) &&
			                          (id_grupo == 0 || (q.GrupoQuestionarioAvaliacao != null && q.GrupoQuestionarioAvaliacao.Id == id_grupo))).OrderBy(q => q.OrdemFake).ToList();

			PopularRespostasPadrao();
			
			QuestaoAtual = 1;

			CurrentSource = "btnProximo";

			SetPergunta(QuestaoAtual);
		}
		
		private void SetPergunta(int ordem)
		{
			QuestaoAtual = ordem;

			SetVisibility(ordem);
		}

		private void SetVisibility(int ordem)
		{
			btnAnterior.IsVisible = (ordem > 1);
			// Assumes OrdemFake runs contiguously from 1 to its maximum. Example: with a maximum
			// of 5 and ordem 5, Anterior is shown, Proximo is hidden and Salvar is shown.
			btnProximo.IsVisible = (ordem < Questoes.Max(q => q.OrdemFake));
			btnSalvar.IsVisible = (ordem == Questoes.Max(q => q.OrdemFake));
			lblPergunta.Text = Questoes.Where(q => q.OrdemFake == ordem).LastOrDefault().Pergunta;
			
			// The branch can only be changed while the first question is shown.
			picFilial.IsEnabled = (ordem == 1);

			picRespostas.SelectedIndex = GetAnswer(ordem);
			
		}
		
		private int GetAnswer(int ordem)
		{
			int id_questionario_avaliacao = Questoes.Where(q => q.OrdemFake == ordem).LastOrDefault().Id;
			
			// Returns -1 for an unanswered question, which clears the picker selection.
			return Respostas.Where(r => r.id_questionario_avaliacao == id_questionario_avaliacao).LastOrDefault().resposta;
		}
		
		private void SetAnswer(int ordem)
		{
			int id_questionario_avaliacao = Questoes.Where(q => q.OrdemFake == ordem).LastOrDefault().Id;
			
			if (picRespostas.SelectedIndex > -1)
			{
				// Removing before adding keeps one answer per question; the new entry goes to the
				// end, and Salvar sorts by id.
				Respostas.RemoveAll(r => r.id_questionario_avaliacao == id_questionario_avaliacao);

				RespostaQuestionarioAvaliacao item = new RespostaQuestionarioAvaliacao();

				item.id_questionario_avaliacao = id_questionario_avaliacao;
				item.id_usuario = App.UserLogged.Id;
				item.id_filial = App.SelectedFilial.Id;
				item.resposta = picRespostas.SelectedIndex;
				
				// Attaches the photo already taken for this question, if any.
				if (Imagens.Any(i => i.id_questionario_avaliacao == id_questionario_avaliacao))
				{
					item.bFoto = Imagens.Where(i => i.id_questionario_avaliacao == id_questionario_avaliacao).First().bFoto;
				}
				
				Respostas.Add(item);
			}
		}

		private void PopularRespostasPadrao()
		{
			foreach(QuestionarioAvaliacao q in Questoes)
			{
				RespostaQuestionarioAvaliacao item = new RespostaQuestionarioAvaliacao();
				
				item.id_questionario_avaliacao = q.Id;
				item.id_usuario = App.UserLogged.Id;
				item.id_filial = App.SelectedFilial.Id;
				// The -1 marker makes ValidaRespostas fail until every question is answered;
				// entries are appended, so callers reset Respostas first.
				item.resposta = -1;
				item.foto = null;
				
				Respostas.Add(item);
			}
		}

		private void Cancelar()
		{
			Application.Current.MainPage = new MainAndroid();
		}
		
		private async void AbrirCamera()
		{
			try
			{
					QuestionarioAvaliacao questionarioAvaliacao = Questoes.Where(q => q.OrdemFake == QuestaoAtual).First();
					
					CameraMediaStorageOptions options = new CameraMediaStorageOptions()
					{
						DefaultCamera = CameraDevice.Front,
						SaveMediaOnCapture = false,
						Directory = "TelvoZo_Document",
						Name = string.Format("TelvoZo_{0}_{1}_{2}_{3}", questionarioAvaliacao.Id, App.UserLogged.Id, App.SelectedFilial.Id, DateTime.Now.ToString("yyyyMMddHHmmss")),
						MaxPixelDimension = 800,
						PercentQuality = 20
					};
					
					IMediaPicker mediaPicker = Resolver.Resolve<IMediaPicker>();
					MediaFile mediaFile = await mediaPicker.TakePhotoAsync(options);

					ImagemByte = null;

					if (mediaFile != null && mediaFile.Source != null)
					{

						using (MemoryStream stream = new MemoryStream())
						{
							mediaFile.Source.CopyTo(stream);
							ImagemByte = stream.ToArray();
						}

                        Bitmap bitmap_source = BitmapFactory.DecodeByteArray(ImagemByte, 0, ImagemByte.Length);
						
						int height = bitmap_source.GetScaledHeight(Android.Util.DisplayMetrics.DensityDeviceStable);
                        int width = bitmap_source.GetScaledWidth(Android.Util.DisplayMetrics.DensityDeviceStable);
						
						// Forces landscape to 800x600 and anything else to 600x800. Example:
						// 1200x900 becomes 800x600, and a square image becomes 600x800.
						Bitmap bitmap = Bitmap.CreateScaledBitmap(bitmap_source, width > height ? 800 : 600, width > height ? 600 : 800, true);
					
						using (MemoryStream stream = new MemoryStream())
						{
							// The scaled bitmap is re-encoded as JPEG at quality 40, replacing the
							// raw capture bytes.
							bitmap.Compress(Bitmap.CompressFormat.Jpeg, 40, stream);
							ImagemByte = stream.ToArray();
						}
						
						Imagens.RemoveAll(i => i.id_questionario_avaliacao == questionarioAvaliacao.Id);
						Imagens.Add(new RespostaQuestionarioAvaliacao(){id_questionario_avaliacao = questionarioAvaliacao.Id, bFoto = ImagemByte, file_name = options.Name});
						
						// Copies the new photo into the answer, but only when the picker already
						// has a selection.
						SetAnswer(QuestaoAtual);	
					}
			}
			catch (System.Threading.Tasks.TaskCanceledException)
			{
				// The answer is re-saved even when capture is cancelled or fails.
				SetAnswer(QuestaoAtual);	
				await DisplayAlert("Questionário de Avaliação", "Captura cancelada", "OK");
			}
			catch (Exception ex)
			{
				SetAnswer(QuestaoAtual);	
				await DisplayAlert("Questionário de Avaliação", ex.Message, "OK");
			}
		}
		
		void TapGestureRecognizerAnterior_Tapped (object sender, EventArgs e)
		{
			SetPergunta(QuestaoAtual - 1);
		}
		
		void TapGestureRecognizerProximo_Tapped (object sender, EventArgs e)
		{
			SetPergunta(QuestaoAtual + 1);
		}
		
		void TapGestureRecognizerSalvar_Tapped (object sender, EventArgs e)
		{
			Salvar();
			
		}
		
		void TapGestureRecognizerCancelar_Tapped (object sender, EventArgs e)
		{
			Cancelar();
		}
		
		void TapGestureRecognizerFoto_Tapped (object sender, EventArgs e)
		{
			AbrirCamera();
		}
		
		void picFilial_SelectedIndexChanged (object sender, EventArgs e)
		{
			// Rebuilds every answer with the branch from App.SelectedFilial and keeps its
			// question, user, answer and photo bytes.
			foreach(QuestionarioAvaliacao questao in Questoes)
			{
				RespostaQuestionarioAvaliacao item = Respostas.Where(r => r.id_questionario_avaliacao == questao.Id).FirstOrDefault();

				Respostas.RemoveAll(r => r.id_questionario_avaliacao == questao.Id);
				
				RespostaQuestionarioAvaliacao resposta = new RespostaQuestionarioAvaliacao() 
				{
					id_questionario_avaliacao = item.id_questionario_avaliacao, 
					id_usuario = item.id_usuario, 
					id_filial = App.SelectedFilial.Id,
					resposta = item.resposta,
					bFoto = item.bFoto
				};

				Respostas.Add(resposta);
			}
			
		}
	}
}
