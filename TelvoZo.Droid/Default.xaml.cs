/*
 * Home page for the Android app. It shows the collection, contaminated-discard and sale tiles
 * according to the logged user's role flags on App. Each of these three tiles opens a QR-only
 * ZXing scanner that replaces Application.Current.MainPage. The decoded text, the user id and two
 * string flags go to AtualizaMovimentacaoAsync on a service client. The shared completion handler
 * swaps the root page for App.ShowMessage. The scanPage field's IsBusy and the static
 * App.Clicked/App.sender pair carry state between handlers, and every navigation is a root-page
 * replacement, not a push.
 */
using CyriFen.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace TelvoZo.Droid
{		
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Default : ContentPage
    {
        /// <summary>
        /// Scanner page of the most recent action. Its IsBusy flag marks a scan in progress: it is
        /// set when the page is built and cleared on disappear, on service completion, on back
        /// press or on abort.
        /// </summary>
        ZXingScannerPage scanPage;

		public Default()
		{
            // Any exception during setup is swallowed, so the page keeps whatever layout was
            // applied before the failure.
            try
            {
                // App.Clicked false plus a fresh Object as App.sender (equal to no tile) lets the
                // first tap on any tile pass the repeat-tap check in the handlers.
                App.Clicked = false;
                App.sender = new Object();

                InitializeComponent();

                // Tiles are views with single-tap gesture recognizers that invoke the async
                // handlers through a Command.
                btnSair.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(async () => await btnSair_Clicked()),
                    NumberOfTapsRequired = 1
                });

                btnColeta.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(async () => await btnColeta_Clicked()),
                    NumberOfTapsRequired = 1
                });

                btnContaminado.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(async () => await btnContaminado_Clicked()),
                    NumberOfTapsRequired = 1
                });

                btnVenda.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(async () => await btnVenda_Clicked()),
                    NumberOfTapsRequired = 1
                });

                // With both roles, EGrupoUsuario.Adm matches no explicit case in
                // VisibilityByPermission and lands in its default branch, which sizes all four
                // columns at 80.
                if (App.IsColetor && App.IsVendedor)
                    VisibilityByPermission(EGrupoUsuario.Adm, true);
                else
                {
                    // Each role is applied separately. Example: a collector only, with
                    // PermiteDescarteContaminados false, gets column 0 = 110 and column 1 = 0,
                    // then the Vendedor false call sets column 2 = 0.
                    if (App.IsColetor)
                        VisibilityByPermission(EGrupoUsuario.Coletor, true);
                    else
                        VisibilityByPermission(EGrupoUsuario.Coletor, false);

                    if (App.IsVendedor)
                        VisibilityByPermission(EGrupoUsuario.Vendedor, true);
                    else
                        VisibilityByPermission(EGrupoUsuario.Vendedor, false);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Starts a collection scan. The scanned QR text is sent with both flags "False".
        /// </summary>
        private async Task btnColeta_Clicked()
        {
            try
            {
                // The tile is disabled before the checks and nothing in this page enables it
                // again; the later MainPage swap replaces this page.
                btnColeta.IsEnabled = false;

                // Goes on unless this same tile was the last one tapped while Clicked was set; a
                // tap on a different tile still passes.
                if (!App.Clicked || App.sender != btnColeta)
                {
                    App.Clicked = true;
                    App.sender = btnColeta;

                    // A new scanner is built only when none exists or the previous one has cleared
                    // IsBusy.
                    if (scanPage == null || !scanPage.IsBusy)
                    {
                        var options = new MobileBarcodeScanningOptions();
                        // Restricts decoding to QR codes, so other barcode formats produce no
                        // result.
                        options.PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE };

                        scanPage = new ZXingScannerPage(options, LayoutCancelarCaptura(typeof(Coleta)));
                        scanPage.IsBusy = true;
                        scanPage.DefaultOverlayTopText = "";
                        scanPage.DefaultOverlayBottomText = "Aguardando identificação do QR Code";
                        scanPage.Title = "Recolhendo lixo eletrônico...";
                        // Leaving the scanner stops scanning and clears IsBusy, so the next tap
                        // can build a new scanner; it also disables this Default page.
                        scanPage.Disappearing += (sender2, args2) =>
                        {
                            this.IsEnabled = false;
                            scanPage.IsScanning = false;
                            scanPage.IsBusy = false;
                        };
                        // Fires when a code is decoded. Scanning is stopped first so the camera
                        // stops reading further codes while the service call runs.
                        scanPage.OnScanResult += (result) =>
                        {
                            this.IsEnabled = false;
                            scanPage.IsScanning = false;

                            var instituto = new ServiceMironex.UsuarioWcd();
                            // Arguments are the QR text, "False", the user id as text and "False".
                            // The sale handler passes "True" second and the contaminated handler
                            // passes "True" fourth; that is the only difference between the three
                            // calls.
                            instituto.AtualizaMovimentacaoAsync(result.Text, Boolean.FalseString, App.UserLogged.Id.ToString(), Boolean.FalseString);
                            instituto.AtualizaMovimentacaoCompleted += Instituto_AtualizaMovimentacaoCompleted;
                        };

                        // Replaces the root page, so no navigation stack exists and every way back
                        // sets MainPage again.
                        Application.Current.MainPage = scanPage;
                    }
                }
            }
            catch (Exception ex)
            {
                // Shows the exception message in an alert titled after the action.
                await DisplayAlert("Coleta de Produtos", ex.Message, "OK");
            }
        }

        private void ScanPage_Unfocused(object sender, FocusEventArgs e)
        {
            Application.Current.MainPage = new Default();
        }

        /// <summary>
        /// Same flow as collection, with its own overlay title and page title, and "True" as the
        /// fourth argument.
        /// </summary>
        private async Task btnContaminado_Clicked()
        {
            try
            {
                btnContaminado.IsEnabled = false;

                if (!App.Clicked || App.sender != btnContaminado)
                {
                    App.Clicked = true;
                    App.sender = btnContaminado;

                    if (scanPage == null || !scanPage.IsBusy)
                    {
                        var options = new MobileBarcodeScanningOptions();
                        options.PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE };

                        scanPage = new ZXingScannerPage(options, LayoutCancelarCaptura(typeof(Contaminados)));
                        scanPage.IsBusy = true;
                        scanPage.DefaultOverlayTopText = "";
                        scanPage.DefaultOverlayBottomText = "Aguardando identificação do QR Code";
                        scanPage.Title = "Descartando peça contaminada...";
                        scanPage.Disappearing += (sender2, args2) =>
                        {
                            this.IsEnabled = false;
                            scanPage.IsScanning = false;
                            scanPage.IsBusy = false;
                        };
                        scanPage.OnScanResult += (result) =>
                        {
                            this.IsEnabled = false;
                            scanPage.IsScanning = false;

                            var instituto = new ServiceMironex.UsuarioWcd();
                            instituto.AtualizaMovimentacaoAsync(result.Text, Boolean.FalseString, App.UserLogged.Id.ToString(), Boolean.TrueString);
                            instituto.AtualizaMovimentacaoCompleted += Instituto_AtualizaMovimentacaoCompleted;
                        };

                        Application.Current.MainPage = scanPage;
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Descarte de Peça Contaminada", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Same flow as collection, with its own overlay title and page title, and "True" as the
        /// second argument.
        /// </summary>
        private async Task btnVenda_Clicked()
        {
            try
            {
                btnVenda.IsEnabled = false;

                if (!App.Clicked || App.sender != btnVenda)
                {
                    App.Clicked = true;
                    App.sender = btnVenda;

                    if (scanPage == null || !scanPage.IsBusy)
                    {
                        var options = new MobileBarcodeScanningOptions();
                        options.PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE };

                        scanPage = new ZXingScannerPage(options, LayoutCancelarCaptura(typeof(Venda)));
                        scanPage.IsBusy = true;
                        scanPage.DefaultOverlayTopText = "";
                        scanPage.DefaultOverlayBottomText = "Aguardando identificação do QR Code";
                        scanPage.Title = "Confirmando venda...";
                        scanPage.Disappearing += (sender2, args2) =>
                        {
                            this.IsEnabled = false;
                            scanPage.IsScanning = false;
                            scanPage.IsBusy = false;
                        };
                        scanPage.OnScanResult += (result) =>
                        {
                            this.IsEnabled = false;
                            scanPage.IsScanning = false;

                            var instituto = new ServiceMironex.UsuarioWcd();
                            instituto.AtualizaMovimentacaoAsync(result.Text, Boolean.TrueString, App.UserLogged.Id.ToString(), Boolean.FalseString);
                            instituto.AtualizaMovimentacaoCompleted += Instituto_AtualizaMovimentacaoCompleted;
                        };

                        Application.Current.MainPage = scanPage;
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Venda", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Completion handler shared by all three scan actions.
        /// </summary>
        private void Instituto_AtualizaMovimentacaoCompleted(object sender, ServiceMironex.AtualizaMovimentacaoCompletedEventArgs e)
        {
            try
            {
                // UI and page changes are marshalled to the main thread because the handler is not
                // bound to it.
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.IsEnabled = true;
                    scanPage.IsBusy = false;

                    App.ShowModal = true;
                    // Because of &&, Result is read only when Error is null. Contains is
                    // case-sensitive, so "registrado com sucesso" counts as success but "Sucesso"
                    // does not.
                    App.Success = e.Error == null && e.Result.Contains("sucesso");

                    // The message page appears only while App.Clicked is still true; constructing
                    // a new Default resets it to false.
                    if (App.Clicked)
                    {
                        // Passes the error message when the call failed, otherwise the service's
                        // result text.
                        Application.Current.MainPage = App.ShowMessage(e.Error == null ? e.Result : e.Error.Message, App.Success);
                    }
                });
            }
            catch (Exception)
            {
                // This catch only covers scheduling the lambda; exceptions thrown inside it occur
                // later on the main thread, outside this try.
                DisplayAlert("Erro", e.Result, "OK");
            }
        }

        /// <summary>
        /// Sign-out replaces the root page with a new Login page.
        /// </summary>
        private async Task btnSair_Clicked()
        {
            Application.Current.MainPage = new Login();
        }

        /// <summary>
        /// Shows or hides tiles by setting grdDefault column widths. A width of 0 collapses a
        /// column and its tile.
        /// </summary>
        private void VisibilityByPermission(EGrupoUsuario grupo, bool show)
        {
            switch (grupo)
            {
                case EGrupoUsuario.Coletor:
                    if (!show)
                    {
                        grdDefault.ColumnDefinitions[0].Width = new GridLength(0);
                        grdDefault.ColumnDefinitions[1].Width = new GridLength(0);
                    }
                    else
                    {
                        // Column 0 shows at 110; column 1 also needs
                        // App.PermiteDescarteContaminados, or it stays collapsed.
                        grdDefault.ColumnDefinitions[0].Width = new GridLength(110);
                        if (App.PermiteDescarteContaminados)
                            grdDefault.ColumnDefinitions[1].Width = new GridLength(110);
                        else
                            grdDefault.ColumnDefinitions[1].Width = new GridLength(0);
                    }
                    break;
                case EGrupoUsuario.Vendedor:
                    if (!show)
                        grdDefault.ColumnDefinitions[2].Width = new GridLength(0);
                    else
                    {
                        // Showing the seller column also fixes rows 0 and 1 at 50 high; no other
                        // branch changes row heights.
                        grdDefault.ColumnDefinitions[2].Width = new GridLength(150);
                        grdDefault.RowDefinitions[0].Height = new GridLength(50);
                        grdDefault.RowDefinitions[1].Height = new GridLength(50);
                    }
                    break;
                // Applies the same widths as the Coletor branch.
                case EGrupoUsuario.Institucional:
                    if (!show)
                    {
                        grdDefault.ColumnDefinitions[0].Width = new GridLength(0);
                        grdDefault.ColumnDefinitions[1].Width = new GridLength(0);
                    }
                    else
                    {
                        grdDefault.ColumnDefinitions[0].Width = new GridLength(110);
                        if (App.PermiteDescarteContaminados)
                            grdDefault.ColumnDefinitions[1].Width = new GridLength(110);
                        else
                            grdDefault.ColumnDefinitions[1].Width = new GridLength(0);
                    }
                    break;
                // Reached for Adm: all four columns at 80, with column 1 still depending on
                // PermiteDescarteContaminados.
                default:
                    grdDefault.ColumnDefinitions[0].Width = new GridLength(80);
                    grdDefault.ColumnDefinitions[1].Width = new GridLength(App.PermiteDescarteContaminados ? 80 : 0);
                    grdDefault.ColumnDefinitions[2].Width = new GridLength(80);
                    grdDefault.ColumnDefinitions[3].Width = new GridLength(80);
                    break;
            }
        }

        /// <summary>
        /// Returning true marks the back press as handled, so Android's default back action does
        /// not run.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (scanPage == null || !scanPage.IsBusy)
            {
                Application.Current.MainPage = new Login();
            }
            else
            {
                // Clearing IsBusy before loading a new Default lets that page's constructor reset
                // App.Clicked and App.sender for fresh taps.
                scanPage.IsBusy = false;
                Application.Current.MainPage = new Default();
            }

            return true;
        }

        /// <summary>
        /// Runs when the overlay's cancel image is tapped. Scanning stops first; a busy scan then
        /// clears its flag and goes to MainAndroid, and otherwise the app returns to Login.
        /// </summary>
        private async Task Abort_Clicked()
        {
            scanPage.IsScanning = false;

            if (scanPage == null || !scanPage.IsBusy)
            {
                Application.Current.MainPage = new Login();
            }
            else
            {
                scanPage.IsBusy = false;
                Application.Current.MainPage = new MainAndroid();
            }
        }

        /// <summary>
        /// Builds the overlay passed to ZXingScannerPage: a red confirmation title for the given
        /// page type and a tappable cancel icon with caption.
        /// </summary>
        StackLayout LayoutCancelarCaptura(Type page)
        {
            var st = new StackLayout();
            st.HorizontalOptions = LayoutOptions.Center;
            st.VerticalOptions = LayoutOptions.Center;
            
            Grid grd = new Grid
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            // Two fixed-height rows, 50 and 235.
            grd.RowDefinitions.Add(new RowDefinition { Height = 50 });
            grd.RowDefinitions.Add(new RowDefinition { Height = 235 });

            // The width is chosen from the column count before each add. i=0 sees 0 columns and
            // keeps the default width, i=1 sees 1 and gets 200, i=2 sees 2 and gets 300.
            for (int i = 0; i < 3; i++)
            {
                var column = new ColumnDefinition();
                if (grd.ColumnDefinitions.Count == 1)
                    column.Width = 200;
                if (grd.ColumnDefinitions.Count == 2)
                    column.Width = 300;
                grd.ColumnDefinitions.Add(column);
            }

            var text = "";
            // Any type other than Coleta, Contaminados or Venda leaves the title empty.
            if (page == typeof(Coleta))
                text = "Confirmação de Coleta";
            else if (page == typeof(Contaminados))
                text = "Confirmação de Baixa de Contaminados";
            else if (page == typeof(Venda))
                text = "Confirmação de Venda";

            var lblConfirmacao = new Label
            {
                Text = text,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Red,
                FontSize = 18,
                WidthRequest = 300,
                HeightRequest = 15
            };
            // Children.Add(view, left, top) takes column then row: the title goes in column 1, row
            // 0.
            grd.Children.Add(lblConfirmacao, 1, 0);

            var lblBack = new Label
            {
                Text = "Cancelar Captura",
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Red,
                FontSize = 14,
                WidthRequest = 300,
                HeightRequest = 15
            };
            // The caption sits in column 2, row 3, beside the cancel icon placed in column 1 of
            // the same row.
            grd.Children.Add(lblBack, 2, 3);

            var btnBack = new Image
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Source = "error.png",
                Aspect = Aspect.AspectFit,
                WidthRequest = 30,
                HeightRequest = 20
            };
            // A single tap on the icon runs Abort_Clicked.
            btnBack.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => await Abort_Clicked()),
                NumberOfTapsRequired = 1
            });
            grd.Children.Add(btnBack, 1, 3);

            st.Children.Add(grd);

            return st;
        }
    }
}
