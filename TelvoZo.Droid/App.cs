/*
 * Holds the static state that pages share, such as the logged-in user and the selected branch,
 * area, sector and question group, and starts the app on the login page. The group and permission
 * checks read the permissions of UserLogged, so it must be set before any of them is used.
 */
using System.Collections.Generic;
using System.Linq;
using CyriFen.Enums;
using TelvoZo.Droid.ServiceMironex;
using Xamarin.Forms;

namespace TelvoZo.Droid
{
    public class App : Application
    {
        public static Usuario UserLogged { get; set; }
        public static Filial SelectedFilial { get; set; }
        public static AreaQuestionarioAvaliacao SelectedArea { get; set; }
        public static SetorQuestionarioAvaliacao SelectedSetor { get; set; }
        public static GrupoQuestionarioAvaliacao SelectedGrupo { get; set; }
        public static List<QuestionarioAvaliacao> Questoes { get; set; }
        public static bool Clicked { get; set; }
        public static object sender { get; set; }
        public static bool ShowModal { get; set; }
        public static bool Success { get; set; }

        /// <summary>
        /// Each of these checks throws NullReferenceException while UserLogged is null. A user is
        /// in a group when any permission's group Id equals the enum's integer value.
        /// </summary>
        public static bool IsColetor => PertenceAoGrupo(EGrupoUsuario.Coletor);
        public static bool IsVendedor => PertenceAoGrupo(EGrupoUsuario.Vendedor);
        public static bool IsAuditor => PertenceAoGrupo(EGrupoUsuario.Auditor);
        public static bool PermiteDescarteContaminados => UserLogged.PermissaoUsuario.Any(p => p.GrupoUsuario.PermiteBaixaContaminados);

        public App()
        {
            MainPage = new Login();
        }

        private static bool PertenceAoGrupo(EGrupoUsuario grupo)
        {
            return UserLogged.PermissaoUsuario.Any(p => p.GrupoUsuario.Id == (int)grupo);
        }

        /// <summary>
        /// Builds the page but does not show it, so the caller must display it. Its OK button
        /// replaces the main page with MainAndroid.
        /// </summary>
        public static Page ShowMessage(string mensagem, bool sucesso)
        {
            Button btnOk = new Button { Text = "OK" };
            btnOk.Clicked += (s, e) => Current.MainPage = new MainAndroid();

            return new ContentPage
            {
                Title = sucesso ? "Sucesso" : "Atenção",
                Content = new StackLayout { Children = { new Label { Text = mensagem }, btnOk } }
            };
        }
    }
}
