/*
 * Login page that checks that both fields are filled, sends the credentials to a UsuarioWcd
 * service client asynchronously, and routes the returned Usuario when the call completes. A
 * loading indicator is shown while the request is pending. It is hidden once the result is handled
 * or reading it fails.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelvoZo.Droid.ServiceMironex;

namespace TelvoZo.Droid
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Login : ContentPage
	{
		public Login()
		{
			try
			{
				NavigationPage.SetHasNavigationBar(this, false);
				InitializeComponent();

				Application.Current.MainPage = this;
			}
			catch (Exception)
			{
			}
		}

		void Button_Clicked(object sender, EventArgs e)
		{
			LoginAssincrono();
		}

		void Client_DoLoginCompleted(object sender, TelvoZo.Droid.ServiceMironex.DoLoginCompletedEventArgs e)
		{
			try
			{
				// Any exception from reading the result or validating it lands in the catch below,
				// which reports it as a communication failure.
				ValidacaoLogin(e.Result);
			}
			catch (Exception)
			{
				DisplayAlert("Erro no aplicativo", "Falha de comunicação. Tente novamente mais tarde", "OK");
				ainLoading.IsVisible = false;
			}
		}

		void LoginAssincrono()
		{
			try
			{
				// A null or empty field stops here, before any service call.
				if (string.IsNullOrEmpty(entUsuario.Text) || string.IsNullOrEmpty(entSenha.Text))
				{
					DisplayAlert("Erro de Acesso", "Favor informar usuário e senha", "OK");
					return;
				}

				UsuarioWcd client = new UsuarioWcd();
				client.DoLoginAsync(entUsuario.Text, entSenha.Text);
				client.DoLoginCompleted += Client_DoLoginCompleted;

				ainLoading.IsVisible = true;
			}
			catch (Exception)
			{
				DisplayAlert("Erro no aplicativo", "Falha de comunicação. Tente novamente mais tarde", "OK");
			}
		}

		void ValidacaoLogin(Usuario user)
		{
			try
			{
				ainLoading.IsVisible = false;

				// The permission check must come before the plain Id test. Id 5 with no
				// permissions gets this alert, Id 5 with permissions opens MainAndroid, and Id 0
				// means wrong credentials.
				if (user.Id > 0 && user.PermissaoUsuario.Length == 0)
				{
					DisplayAlert("Erro de Acesso", "Usuário sem permissão para utilizar este recurso. Favor solicitar acesso através do portal.", "OK");
					entSenha.Text = entUsuario.Text = "";
					entUsuario.Focus();
				}
				else if (user.Id > 0)
				{
					// The user is stored before MainPage is replaced.
					App.UserLogged = user;

					Application.Current.MainPage = new MainAndroid();
				}
				else
				{
					DisplayAlert("Erro de Acesso", "Usuário e/ou Senha incorreto", "OK");
					entSenha.Text = entUsuario.Text = "";
					entUsuario.Focus();
				}
			}
			catch (Exception)
			{
				// Rethrowing sends errors such as a null PermissaoUsuario to the caller's catch.
				throw;
			}
		}

		void entUsuario_Unfocused(object sender, FocusEventArgs e)
		{

		}
	}
}
