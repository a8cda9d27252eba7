/*
 * Lets the user pick a branch and then, in cascade, an area, a sector and a group drawn from the
 * questionnaire questions, before moving to the evaluation page. The constructor clears the shared
 * App selections and starts two asynchronous service calls. Their completion handlers fill the
 * branch picker, store the questions in App.Questoes and derive the area list from them. Each
 * picker change finds the chosen entry by its displayed name, mirrors it into the matching App
 * property and rebuilds the lists below it. The proceed handler checks that every level offering
 * options has a valid choice, and the file also holds a converter mapping a bool to one of two
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using TelvoZo.Droid.ServiceMironex;
using Xamarin.Forms;

namespace TelvoZo.Droid
{
    public partial class AvaliacaoFiltro : ContentPage
    {
        /// <summary>
        /// Branch list from the service; the picker's displayed names are matched back against it
        /// to find the chosen branch.
        /// </summary>
        public List<Filial> FiliaisLocal { get; set; }
        public Filial SelectedFilial { get; set; }
        /// <summary>
        /// Distinct areas found in App.Questoes, or null when no question carries an area with a
        /// positive Id, which the proceed check treats as nothing to choose.
        /// </summary>
        public List<AreaQuestionarioAvaliacao> AreasLocal { get; set; }
        public AreaQuestionarioAvaliacao SelectedArea { get; set; }
        public List<SetorQuestionarioAvaliacao> SetorsLocal { get; set; }
        public SetorQuestionarioAvaliacao SelectedSetor { get; set; }
        public List<GrupoQuestionarioAvaliacao> GruposLocal { get; set; }
        public GrupoQuestionarioAvaliacao SelectedGrupo { get; set; }

        public AvaliacaoFiltro()
        {
            try
            {
                InitializeComponent();

                // Lists start empty and selections start as fresh objects rather than null, so the
                // proceed check can read them before any service reply or picker change.
                FiliaisLocal = new List<Filial>();
                SelectedFilial = new Filial();
                AreasLocal = new List<AreaQuestionarioAvaliacao>();
                SelectedArea = new AreaQuestionarioAvaliacao();
                SetorsLocal = new List<SetorQuestionarioAvaliacao>();
                SelectedSetor = new SetorQuestionarioAvaliacao();
                GruposLocal = new List<GrupoQuestionarioAvaliacao>();
                SelectedGrupo = new GrupoQuestionarioAvaliacao();
                // Clears area, sector and group choices left in the shared App state by an earlier
                // pass, so they are not carried forward.
                App.SelectedArea = null;
                App.SelectedSetor = null;
                App.SelectedGrupo = null;

                //binding
                UsuarioWcd client = new UsuarioWcd();
                client.GetQuestionarioAvaliacaoByGrupoUsuarioAsync( App.UserLogged.Login, App.UserLogged.GrupoUsuario.Id.ToString());
                client.GetQuestionarioAvaliacaoByGrupoUsuarioCompleted += Client_GetQuestionarioAvaliacaoByGrupoUsuarioCompleted;
                client.GetFiliaisQuestionarioAvaliacaoByLoginAsync(App.UserLogged.Login);
                client.GetFiliaisQuestionarioAvaliacaoByLoginCompleted += Client_GetFiliaisQuestionarioAvaliacaoByLoginCompleted;
            }
            catch (Exception ex)
            {
                DisplayAlert("AvaliacaoFiltro()", ex.Message, "OK");
            }
        }

        private void Client_GetFiliaisQuestionarioAvaliacaoByLoginCompleted(object sender, GetFiliaisQuestionarioAvaliacaoByLoginCompletedEventArgs e)
        {
            try
            {
                // With the generated async pattern, reading e.Result throws when the call failed,
                // and the catch then shows the error message instead.
                FiliaisLocal = e.Result.ToList();
                picFilial.ItemsSource = FiliaisLocal;
            }
            catch (Exception ex)
            {
                DisplayAlert("Client_GetFiliaisQuestionarioAvaliacaoByLoginCompleted()", ex.Message, "OK");
            }
        }

        private void Client_GetQuestionarioAvaliacaoByGrupoUsuarioCompleted(object sender, GetQuestionarioAvaliacaoByGrupoUsuarioCompletedEventArgs e)
        {
            try
            {
                // Kept in App.Questoes because the sector and group handlers filter this same list
                // when their pickers change.
                App.Questoes = e.Result.ToList();

                if (App.Questoes.Any(a => a.AreaQuestionarioAvaliacao != null && a.AreaQuestionarioAvaliacao.Id > 0))
                {
                    // Keeps one area per Id, the first met in question order: areas with Ids 3, 5,
                    // 3 give a list of 3 then 5.
                    AreasLocal = App.Questoes.Select(q => q.AreaQuestionarioAvaliacao).Where(a => a != null && a.Id > 0).GroupBy(a => a.Id).Select(a => a.First()).ToList();

                    picArea.IsVisible = true;
                    // Only the area picker is shown until an area is chosen.
                    picSetor.IsVisible = picGrupo.IsVisible = false;
                }
                else
                {
                    AreasLocal = null;
                    picArea.IsVisible = picSetor.IsVisible = picGrupo.IsVisible = false;
                }

                picArea.ItemsSource = AreasLocal;
            }
            catch (Exception ex)
            {
                DisplayAlert("Client_GetQuestionarioAvaliacaoByGrupoUsuarioCompleted()", ex.Message, "OK");
            }
        }

        private void picFilial_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // SelectedIndex is -1 when nothing is selected, so the handler does nothing then.
                if (picFilial.SelectedIndex > -1)
                {
                    // The entry is found by its displayed name, so when two branches share a name
                    // the first in the list is taken, and no match leaves SelectedFilial null,
                    // which fails the proceed check.
                    string nome = picFilial.Items[picFilial.SelectedIndex];
                    SelectedFilial = FiliaisLocal.Where(f => f.Nome == nome).FirstOrDefault();

                    App.SelectedFilial = SelectedFilial;
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("picFilial_SelectedIndexChanged()", ex.Message, "OK");
            }
        }

        private void picArea_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (picArea.SelectedIndex > -1)
                {
                    string nome = picArea.Items[picArea.SelectedIndex];
                    SelectedArea = AreasLocal.Where(f => f.Nome == nome).FirstOrDefault();

                    App.SelectedArea = SelectedArea;
                    // A new area invalidates the lower levels: sector and group are reset and the
                    // group list emptied, so the proceed check no longer asks for a group from the
                    // previous sector.
                    SelectedSetor = new SetorQuestionarioAvaliacao();
                    App.SelectedSetor = null;
                    SelectedGrupo = new GrupoQuestionarioAvaliacao();
                    App.SelectedGrupo = null;
                    GruposLocal = new List<GrupoQuestionarioAvaliacao>();

                    // Sectors come only from questions of the chosen area and are deduplicated by
                    // Id, keeping first occurrences as for areas.
                    if (App.Questoes.Any(a => a.SetorQuestionarioAvaliacao != null && a.AreaQuestionarioAvaliacao != null && a.AreaQuestionarioAvaliacao.Id == SelectedArea.Id))
                    {
                        SetorsLocal = App.Questoes
                            .Where(q => q.AreaQuestionarioAvaliacao != null && q.AreaQuestionarioAvaliacao.Id == SelectedArea.Id)
                            .Select(q => q.SetorQuestionarioAvaliacao)
                            .Where(a => a != null && a.Id > 0)
                            .GroupBy(a => a.Id)
                            .Select(a => a.First()).ToList();

                        picSetor.IsVisible = true;
                        picGrupo.IsVisible = false;
                    }
                    else
                    {
                        // An empty list, like null, counts as nothing to choose in the proceed
                        // check.
                        SetorsLocal = new List<SetorQuestionarioAvaliacao>();
                        picSetor.IsVisible = picGrupo.IsVisible = false;
                    }

                    picSetor.ItemsSource = SetorsLocal;
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("picArea_SelectedIndexChanged()", ex.Message, "OK");
            }
        }

        private void picSetor_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (picSetor.SelectedIndex > -1)
                {
                    string nome = picSetor.Items[picSetor.SelectedIndex];
                    SelectedSetor = SetorsLocal.Where(f => f.Nome == nome).FirstOrDefault();

                    App.SelectedSetor = SelectedSetor;
                    // A new sector clears any group chosen under the previous one.
                    SelectedGrupo = new GrupoQuestionarioAvaliacao();
                    App.SelectedGrupo = null;

                    // Groups come only from questions of the chosen sector, deduplicated by Id in
                    // the same way.
                    if (App.Questoes.Any(a => a.GrupoQuestionarioAvaliacao != null && a.SetorQuestionarioAvaliacao != null && a.SetorQuestionarioAvaliacao.Id == SelectedSetor.Id))
                    {
                        GruposLocal = App.Questoes
                            .Where(q => q.SetorQuestionarioAvaliacao != null && q.SetorQuestionarioAvaliacao.Id == SelectedSetor.Id)
                            .Select(q => q.GrupoQuestionarioAvaliacao)
                            .Where(a => a != null && a.Id > 0)
                            .GroupBy(a => a.Id)
                            .Select(a => a.First()).ToList();

                        picGrupo.IsVisible = true;
                    }
                    else
                    {
                        GruposLocal = new List<GrupoQuestionarioAvaliacao>();
                        picGrupo.IsVisible = false;
                    }

                    picGrupo.ItemsSource = GruposLocal;
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("picSetor_SelectedIndexChanged()", ex.Message, "OK");
            }
        }

        private void picGrupo_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (picGrupo.SelectedIndex > -1)
                {
                    string nome = picGrupo.Items[picGrupo.SelectedIndex];
                    SelectedGrupo = GruposLocal.Where(f => f.Nome == nome).FirstOrDefault();

                    App.SelectedGrupo = SelectedGrupo;
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("picGrupo_SelectedIndexChanged()", ex.Message, "OK");
            }
        }

        private void TapGestureRecognizerProximo_Tapped(object sender, EventArgs e)
        {
            try
            {
                var opcaoFilial = SelectedFilial != null && SelectedFilial.Id > 0;
                // Each level passes when its list is null or empty, meaning nothing to choose, or
                // when a selection with a positive Id exists. For example, with a branch picked
                // and an area chosen that has no sectors, the sector and group lists are empty, so
                // all four flags are true and the page advances.
                var opcaoAreas = AreasLocal == null || AreasLocal.Count == 0 || (AreasLocal != null && AreasLocal.Count > 0 && SelectedArea != null && SelectedArea.Id > 0);
                var opcaoSetores = SetorsLocal == null || SetorsLocal.Count == 0 || (SetorsLocal != null && SetorsLocal.Count > 0 && SelectedSetor != null && SelectedSetor.Id > 0);
                var opcaoGrupo = GruposLocal == null || GruposLocal.Count == 0 || (GruposLocal != null && GruposLocal.Count > 0 && SelectedGrupo != null && SelectedGrupo.Id > 0);

                if (opcaoFilial && opcaoAreas && opcaoSetores && opcaoGrupo)
                {

                    // Replacing MainPage swaps the whole page instead of pushing onto a navigation
                    // stack, so there is no back step to this page.
                    Xamarin.Forms.Application.Current.MainPage = new Avaliacao();
                }
                else
                {
                    DisplayAlert("Questionário de Avaliação", "Favor preencher as opções antes de prosseguir.", "OK");
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("TapGestureRecognizerProximo_Tapped()", ex.Message, "OK");
            }
        }

        private void TapGestureRecognizerCancelar_Tapped(object sender, EventArgs e)
        {
            // The App selections made on this page are left as they are.
            Xamarin.Forms.Application.Current.MainPage = new MainAndroid();
        }
    }



    /// <summary>
    /// Maps a bool to TrueObject or FalseObject for bindings, and back by comparing a value with
    /// TrueObject.
    /// </summary>
    internal class BooleanToObjectConverter<T> : IValueConverter
    {
        public T FalseObject { set; get; }
        public T TrueObject { set; get; }

        public object Convert(object value, Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a bool: another type throws InvalidCastException and null
            // throws NullReferenceException.
            return (bool)value ? TrueObject : FalseObject;
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value not equal to TrueObject, FalseObject included, converts back to false.
            return ((T)value).Equals(TrueObject);
        }
    }
}
