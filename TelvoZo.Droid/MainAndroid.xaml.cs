/*
 * Builds the Android master-detail shell. The drawer menu is filled from the role flags on App,
 * and more entries arrive later when web service callbacks add them. Choosing an entry either
 * swaps the Detail page or, for collection, contaminated disposal and sale, replaces the whole
 * application MainPage with a QR-only ZXing scanner. That scanner's result goes to
 * AtualizaMovimentacaoAsync with a different pair of flags per operation. App.Clicked and
 * App.sender are shared with the rest of the app and stop the same scanner entry from reopening
 * while it is still marked as clicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;
using CyriFen.Enums;

namespace TelvoZo.Droid
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainAndroid : MasterDetailPage
    {
        /// <summary>
        /// Backing list for the drawer. The drawer shows a copy sorted by Index, so every method
        /// that adds here reassigns ItemsSource afterwards; otherwise the new entry would not
        /// appear.
        /// </summary>
        public List<MasterPageItem> menuList { get; set; }

        /// <summary>
        /// Holds the most recently created scanner. The scan lambdas and Abort_Clicked read this
        /// field rather than a captured local, so they act on whichever scanner was opened last.
        /// </summary>
        private ZXing.Net.Mobile.Forms.ZXingScannerPage scanPage;

        /// <summary>
        /// Only assigned in the questionnaire callback, which stores the latest service answer
        /// here.
        /// </summary>
        private bool VisualizaAvaliacao { get; set; }

        public MainAndroid()
        {
            try
            {
                InitializeComponent();

                navigationDrawerList.ItemsSource = null;

                // Resets the repeat-selection guard. A fresh object matches no menu item, so the
                // first scanner choice after building this page is never blocked.
                App.Clicked = false;
                App.sender = new object();

                menuList = new List<MasterPageItem>();

                // One service client carries every request started here, and the completion
                // handlers below are attached to this same instance.
                TelvoZo.Droid.ServiceMironex.UsuarioWcd Client = new ServiceMironex.UsuarioWcd();

                #region Atribuindo opções ao menu

                /** itens do menu sao somente para coletores*/
                if (App.IsColetor)
                {
                    // Index only controls display order: Coleta 1, Baixar Contaminado 2, Venda 3,
                    // Questionário 4, Diário 5, Sair 99.
                    menuList.Add(new MasterPageItem() { Title = "Coleta", Icon = "coleta.png", TargetType = typeof(Coleta), Index = 1 });
                }

                if (App.PermiteDescarteContaminados)
                {
                    menuList.Add(new MasterPageItem() { Title = "Baixar Contaminado", Icon = "contaminado.png", TargetType = typeof(Contaminados), Index = 2 });
                }

                // Adicionar a opção Venda para o usuário que for Vendedor, Instituto ou Cooperativa
                if (App.IsVendedor)
                {
                    menuList.Add(new MasterPageItem() { Title = "Venda", Icon = "venda.png", TargetType = typeof(Venda), Index = 3 });
                }

                // Verifica se deve exibir o Questionário de Avaliação para o coletor
                if (App.IsColetor)
                {
                    // The request starts before its handler is attached, and the handler runs when
                    // the response completes.
                    Client.GetQuestionarioAvaliacaoVisualizaMenuAsync(App.UserLogged.Id.ToString(), ((int)EGrupoUsuario.Coletor).ToString());
                    Client.GetQuestionarioAvaliacaoVisualizaMenuCompleted += Client_GetQuestionarioAvaliacaoVisualizaMenuCompleted;
                }

                // Verifica se deve exibir o Questionário de Avaliação para o auditor
                if (!VisualizaAvaliacao && App.IsAuditor)
                {
                    // A user who is both coletor and auditor reaches this block too. Removing the
                    // handler before adding it keeps a single subscription, so each completion
                    // calls it once rather than twice.
                    Client.GetQuestionarioAvaliacaoVisualizaMenuAsync(App.UserLogged.Id.ToString(), ((int)EGrupoUsuario.Auditor).ToString());
                    Client.GetQuestionarioAvaliacaoVisualizaMenuCompleted -= Client_GetQuestionarioAvaliacaoVisualizaMenuCompleted;
                    Client.GetQuestionarioAvaliacaoVisualizaMenuCompleted += Client_GetQuestionarioAvaliacaoVisualizaMenuCompleted;
                }

                // Verifica se deve exibir o Diario de Coleta
                Client.GetDiarioColetaAsync();
                // The diary entry is added only later, by the handler, and only if this call
                // returns a non-empty result.
                Client.GetDiarioColetaCompleted += Client_GetDiarioColetaCompleted;
             
                #endregion

                // Sair is always present, and Index 99 keeps it after every other entry, including
                // ones added later by callbacks.
                menuList.Add(new MasterPageItem() { Title = "Sair", Icon = "sair.png", TargetType = typeof(Login), Index = 99 });

                // Exibe por ordem
                navigationDrawerList.ItemsSource = menuList.OrderBy(m => m.Index);                
                
                navigationDrawerList.IsVisible = true;
                navigationDrawerList.SelectedItem = null;

                // The drawer opens over a Default page until the user chooses an entry.
                Detail = new NavigationPage(new Default());
            }
            catch (Exception ex)
            {
                // A failure while building the menu is reported as an alert with the exception
                // message and a blank title.
                DisplayAlert("", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Runs when GetDiarioColetaAsync completes. It inserts the diary entry at Index 5, between
        /// the questionnaire and Sair.
        /// </summary>
        private void Client_GetDiarioColetaCompleted(object sender, ServiceMironex.GetDiarioColetaCompletedEventArgs e)
        {
            try
            {
                // A service error or a null result leaves the menu unchanged.
                if (e.Error == null && e.Result != null)
                {
                    if (e.Result.Count() > 0)
                    {
                        menuList.Add(new MasterPageItem() { Title = "Diário de Coleta", Icon = "diario.png", TargetType = typeof(Diario), Index = 5 });

                        // Exibe por ordem
                        navigationDrawerList.ItemsSource = menuList.OrderBy(m => m.Index);


                        navigationDrawerList.IsVisible = true;
                        navigationDrawerList.SelectedItem = null;
                    }
                }
            }
            catch (Exception)
            {
                // Rethrows, so errors here are not turned into an alert the way the questionnaire
                // handler does.
                throw;   
            }
        }

        /// <summary>
        /// Shared by both the coletor and the auditor requests, so it can run twice. The answer
        /// from the last completion is the one kept in VisualizaAvaliacao.
        /// </summary>
        private void Client_GetQuestionarioAvaliacaoVisualizaMenuCompleted(object sender, ServiceMironex.GetQuestionarioAvaliacaoVisualizaMenuCompletedEventArgs e)
        {
            try
            {
                VisualizaAvaliacao = e.GetQuestionarioAvaliacaoVisualizaMenuResult;

                if (VisualizaAvaliacao)
                {
                    // Guards against a second copy when both requests answer true. The second call
                    // finds AvaliacaoFiltro already in the list and adds nothing.
                    if (!menuList.Any(m => m.TargetType == typeof(AvaliacaoFiltro)))
                    {

                        menuList.Add(new MasterPageItem() { Title = "Questionário de Avaliação", Icon = "questionario.png", TargetType = typeof(AvaliacaoFiltro), Index = 4 });

                        // Exibe por ordem
                        navigationDrawerList.ItemsSource = menuList.OrderBy(m => m.Index);


                        navigationDrawerList.IsVisible = true;
                        navigationDrawerList.SelectedItem = null;
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("",ex.Message, "OK");
            }
        }


        #region Método que, ao selecionar uma opção, carrega a página referente

        /// <summary>
        /// Routes a drawer selection by comparing the item's TargetType name with known page types.
        /// Types not named here fall through to generic creation.
        /// </summary>
        private async void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var item = (MasterPageItem)e.SelectedItem;
                Type page = item.TargetType;

                if (page.Name.Equals(typeof(Login).Name))
                {
                    // Logging out replaces the whole MainPage with Login and then swaps in an
                    // empty Usuario, so later reads of App.UserLogged see no logged user.
                    Application.Current.MainPage = new Login();
                    App.UserLogged = new ServiceMironex.Usuario(); //Invalidando o usuário logado.
                }
                else if (page.Name.Equals(typeof(Coleta).Name))
                {
                    // The three scanner entries close the drawer themselves, and only when a
                    // scanner actually opens.
                    GetColeta(page);

                }
                else if (page.Name.Equals(typeof(Venda).Name))
                {
                    GetVenda(page);
                }
                else if (page.Name.Equals(typeof(Contaminados).Name))
                {
                    GetContaminados(page);

                }
                else if (page.Name.Equals(typeof(AvaliacaoFiltro).Name))
                {
                    ShowAvaliacao();
                    IsPresented = false;
                }
                else
                {
                    // Any other entry, such as the diary, is created through its parameterless
                    // constructor and shown inside a new navigation stack in Detail.
                    var page2 = (Page)Activator.CreateInstance(page);
                    Detail = new NavigationPage(page2);
                    IsPresented = false;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("", ex.Message, "OK");
            }
        }
        #endregion

        #region Métodos chamados pelo menu para abrir a página correspondente
       
        private async void ShowAvaliacao()
        {
            Detail = new NavigationPage(new AvaliacaoFiltro());
        }

        /// <summary>
        /// Opens the collection scanner. Example: the first Coleta tap sets Clicked and stores the
        /// Coleta item. Another Coleta tap then returns early while Clicked stays true, but
        /// choosing Venda still proceeds because the stored item differs.
        /// </summary>
        private async void GetColeta(Type page)
        {
            try
            {
                // Looks up the menu item whose TargetType matches the page. First throws if none
                // matches, and that exception is shown by the catch below.
                var actual_sender = navigationDrawerList.ItemsSource.OfType<MasterPageItem>()
                                .Where(mpi => mpi.TargetType == page)
                                .First();

                if (!(App.Clicked && App.sender == actual_sender))
                {
                    App.Clicked = true;
                    App.sender = actual_sender;

                    var options = new MobileBarcodeScanningOptions
                    {
                        PossibleFormats = new List<ZXing.BarcodeFormat> { ZXing.BarcodeFormat.QR_CODE }
                    };

                    // The overlay from LayoutCancelarCaptura supplies the title label and the
                    // cancel image.
                    scanPage = new ZXing.Net.Mobile.Forms.ZXingScannerPage(options, LayoutCancelarCaptura(page));

                    scanPage.DefaultOverlayTopText = "";
                    scanPage.DefaultOverlayBottomText = "Aguardando identificação do QR Code";

                    scanPage.Title = "Iniciando coleta...";

                    // Turns the camera off whenever the scanner page leaves the screen.
                    scanPage.Disappearing += (sender2, args2) =>
                    {
                        scanPage.IsScanning = false;
                    };

                    // Scanning is turned off before the request is sent, which stops further
                    // results for this scan.
                    scanPage.OnScanResult += (result) =>
                    {
                        scanPage.IsScanning = false;

                        TelvoZo.Droid.ServiceMironex.UsuarioWcd Instituto = new ServiceMironex.UsuarioWcd();
                        // Coleta sends the flag pair False, False. Contaminados sends False, True
                        // and Venda sends True, False; the scanned QR text and the user id go with
                        // every call.
                        Instituto.AtualizaMovimentacaoAsync(result.Text, Boolean.FalseString, App.UserLogged.Id.ToString(), Boolean.FalseString);
                        Instituto.AtualizaMovimentacaoCompleted += Instituto_AtualizaMovimentacaoCompleted;
                    };

                    // Replaces the whole MainPage, not Detail, so this drawer is not shown until
                    // the completion handler sets a new main page.
                    Application.Current.MainPage = scanPage;
                }
                else
                {
                    return;
                }

                // Reached only when a scanner was opened, because the guarded branch returns
                // early.
                IsPresented = false;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Coleta", ex.Message, "OK");
            }
        }

        private void ScanPage_Unfocused(object sender, FocusEventArgs e)
        {
            Application.Current.MainPage = new Default();
        }        

        /// <summary>
        /// Same flow as GetColeta, but it marks the scanned piece as contaminated through the
        /// fourth argument.
        /// </summary>
        private async void GetContaminados(Type page)
        {
            try
            {
            var actual_sender = navigationDrawerList.ItemsSource.OfType<MasterPageItem>()
                                .Where(mpi => mpi.TargetType == page)
                                .First();

                if (!(App.Clicked && App.sender == actual_sender))
                {

                    App.Clicked = true;
                    App.sender = actual_sender;

                    var options = new MobileBarcodeScanningOptions
                    {
                        PossibleFormats = new List<ZXing.BarcodeFormat> { ZXing.BarcodeFormat.QR_CODE }
                    };
                    scanPage = new ZXing.Net.Mobile.Forms.ZXingScannerPage(options, LayoutCancelarCaptura(page));

                    scanPage.DefaultOverlayTopText = "";
                    scanPage.DefaultOverlayBottomText = "Aguardando identificação do QR Code";

                    scanPage.Title = "Descartando peça contaminada...";

                    scanPage.Disappearing += (sender2, args2) =>
                    {
                        scanPage.IsScanning = false;
                    };

                    scanPage.OnScanResult += (result) =>
                    {
                        scanPage.IsScanning = false;

                        TelvoZo.Droid.ServiceMironex.UsuarioWcd Instituto = new ServiceMironex.UsuarioWcd();
                        Instituto.AtualizaMovimentacaoAsync(result.Text, Boolean.FalseString, App.UserLogged.Id.ToString(), Boolean.TrueString);
                        Instituto.AtualizaMovimentacaoCompleted += Instituto_AtualizaMovimentacaoCompleted;
                    };

                    Application.Current.MainPage = scanPage;

                }
                else
                {
                    return;
                }

                IsPresented = false;

            }
            catch (Exception ex)
            {
                await DisplayAlert("Descarte de Peça Contaminada", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Same flow as GetColeta, but it marks the movement as a sale through the second argument.
        /// </summary>
        private async void GetVenda(Type page)
        {
            try
            {
                var actual_sender = navigationDrawerList.ItemsSource.OfType<MasterPageItem>()
                                    .Where(mpi => mpi.TargetType == page)
                                    .First();

                if (!(App.Clicked && App.sender == actual_sender))
                {

                    App.Clicked = true;
                    App.sender = actual_sender;

                    var options = new MobileBarcodeScanningOptions
                    {
                        PossibleFormats = new List<ZXing.BarcodeFormat> { ZXing.BarcodeFormat.QR_CODE }
                    };
                    scanPage = new ZXing.Net.Mobile.Forms.ZXingScannerPage(options, LayoutCancelarCaptura(page));

                    scanPage.DefaultOverlayTopText = "";
                    scanPage.DefaultOverlayBottomText = "Aguardando identificação do QR Code";

                    scanPage.Title = "Confirmando venda...";

                    scanPage.Disappearing += (sender2, args2) =>
                    {
                        scanPage.IsScanning = false;
                    };

                    scanPage.OnScanResult += (result) =>
                    {
                        scanPage.IsScanning = false;

                        TelvoZo.Droid.ServiceMironex.UsuarioWcd Instituto = new ServiceMironex.UsuarioWcd();
                        Instituto.AtualizaMovimentacaoAsync(result.Text, Boolean.TrueString, App.UserLogged.Id.ToString(), Boolean.FalseString);
                        Instituto.AtualizaMovimentacaoCompleted += Instituto_AtualizaMovimentacaoCompleted;
                    };

                    Application.Current.MainPage = scanPage;
                }
                else
                {
                    return;
                } 

                IsPresented = false;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Venda", ex.Message, "OK");
            }
        }

        #endregion

        /// <summary>
        /// Shared completion handler for all three scanner operations. Its page changes are
        /// marshalled onto the main thread.
        /// </summary>
        private void Instituto_AtualizaMovimentacaoCompleted(object sender, ServiceMironex.AtualizaMovimentacaoCompletedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Detail = new NavigationPage(new Default());
                IsPresented = false;

                IsBusy = false;

                // Short-circuit evaluation means Result is read only when Error is null. Success
                // counts only when the result text contains "sucesso", which is case-sensitive.
                App.Success = e.Error == null && e.Result.Contains("sucesso");// serve caso precise saber o sucesso
                // The message page receives the error message when the call failed, and the
                // service's own text otherwise.
                Application.Current.MainPage = App.ShowMessage(e.Error == null ? e.Result : e.Error.Message, App.Success);
            });
        }

        #region Métodos para trabalhar com o botão voltar do celular físico
        /// <summary>
        /// Returning true marks the back press as handled, so instead of the default back
        /// navigation the app restarts at Login.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Application.Current.MainPage = new Login();//esse cara funciona como um "reset" para o app, pois essa página é a primeira a ser carregada.

            return true;
        }
        #endregion


        /// <summary>
        /// Cancelling the capture stops the camera and builds a new MainAndroid. Its constructor
        /// resets the repeat-selection guard and queries the services again for the optional menu
        /// entries.
        /// </summary>
        private async Task Abort_Clicked()
        {
            scanPage.IsScanning = false;
            Application.Current.MainPage = new MainAndroid();
        }

        /// <summary>
        /// Builds the overlay shown on the scanner. It is a grid with rows of height 50 and 235 and
        /// three columns, holding the operation title, a cancel label and a tappable image.
        /// </summary>
        private StackLayout LayoutCancelarCaptura(Type page)
        {            

            StackLayout layoutPrincipal = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            Grid grid = new Grid()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
            };

            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(235) });

            // Widths are chosen from the count before each add. Pass 0 sees 0 columns and keeps
            // the default width; pass 1 sees 1 and sets 200; pass 2 sees 2 and sets 300.
            for (int i = 0; i < 3; i++)
            {
                ColumnDefinition coldef = new ColumnDefinition();

                if(grid.ColumnDefinitions.Count ==1)
                    coldef.Width = new GridLength(200);
                if (grid.ColumnDefinitions.Count == 2)
                    coldef.Width = new GridLength(300);
                grid.ColumnDefinitions.Add(coldef);
            }


            #region Label de mensagem
            // Stays empty for any page other than the three scanner operations, so the title label
            // then shows no text.
            var strMessage = "";

            if (page == typeof(Coleta))
                strMessage = "Confirmação de Coleta";
            else if (page == typeof(Contaminados))
                strMessage = "Confirmação de Baixa de Contaminados";
            else if(page == typeof(Venda))
                strMessage = "Confirmação de Venda";

            var lblMessage = new Label
            {
                Text = strMessage,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Start,            
                TextColor = Color.Red,
                FontSize = 18,
                WidthRequest = 300,
                HeightRequest = 15
            };

            // Grid.Children.Add takes column then row, so the title sits in the 200-wide column on
            // the 50-high first row.
            grid.Children.Add(lblMessage, 1, 0);
            #endregion

            var lblAbort = new Label
            {
                Text = "Cancelar Captura",
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Red,
                FontSize = 14,
                WidthRequest = 300,
                HeightRequest = 15
            };
            // The cancel text goes in column 2, at row index 3.
            grid.Children.Add(lblAbort, 2, 3);

            /** Adiciona o botão/imagem*/
            var abortBtn = new Image
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Source = "error.png",
                Aspect = Aspect.AspectFit,
                WidthRequest = 30,
                HeightRequest = 20,
            };

            /* add tap event to the Xamarin.Forms image button*/
            abortBtn.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => await Abort_Clicked()),
                NumberOfTapsRequired = 1
            });

            // The tappable image is placed in column 1, at the same row index as the cancel text.
            // A single tap runs Abort_Clicked.
            grid.Children.Add(abortBtn, 1, 3);

            layoutPrincipal.Children.Add(grid);
            return layoutPrincipal;
        }
    }
}
