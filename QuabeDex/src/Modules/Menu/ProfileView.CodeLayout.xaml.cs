/*
 * Builds the profile page in code: a 50-unit navigation row, a content row stacking a visible
 * logged-out panel over a hidden logged-in panel, and a 2-unit bottom border.
 */
using System;
using Xamarin.Forms;
using Lorvobex.ViewBaseModule;
using Lorvobex.Controls;
using FFImageLoading.Transformations;

namespace QuabeDex.Modules.Menu
{
    using QuabeDex.Controls;

    public partial class ProfileView : ReactiveExtPage<ProfileViewModel>
    {
        /// <summary>
        /// Creates every named control, so it must run before any code touches them; each resource
        /// cast throws if its key is missing or holds another type.
        /// </summary>
        private void InitializeComponent()
        {
            var profileTabGrid = new Grid();
            var profileContentGrid = new Grid();
            var profileNotLoginLayout = new StackLayout();
            var profileNotLoginImage = new Image();
            var profileNotLoginInfoLabel = new Label();
            var profilePageScrollView = new ScrollView();
            var profilePageLayout = new StackLayout();
            var profileNameLayout = new Grid();
            var profileNameBackgroundImage = new Image();
            var profileNameInnerLayout = new StackLayout();
            var profileInformationLayout = new Grid();
            var birthDateTitleLabel = new Label();
            var genderTitleLabel = new Label();
            var phoneNumberTitleLabel = new Label();
            var addressTitleLabel = new Label();
            var bottomBorder = new BoxView();

            this.NavigationBar = new NavigationBarView();
            this.ProfileNotLoginGrid = new Grid();
            this.LoginButton = new Button();
            this.ProfileLoginGrid = new Grid();
            this.ImageProfile = new FFImageLoading.Forms.CachedImage();
            this.ProfileNameLabel = new Label();
            this.EmailNameLabel = new Label();
            this.EditButton = new Button();
            this.MyQrCodeButton = new BelbelorPointButton();
            this.BirthDateLabel = new Label();
            this.GenderLabel = new Label();
            this.PhoneNumberLabel = new Label();
            this.AddressLabel = new Label();
            this.PatientListButton = new Button();

            this.SelectedFontFamily = (Xamarin.Forms.OnPlatform<string>)Application.Current.Resources["UbuntuB"];
            this.SelectedFontSize = (Double)Application.Current.Resources["SmallerSize"];
            this.SelectedTextColor = (Color)Application.Current.Resources["Blue"];
            this.UnselectedFontFamily = (Xamarin.Forms.OnPlatform<string>)Application.Current.Resources["UbuntuR"];
            this.UnselectedFontSize = (Double)Application.Current.Resources["SmallSize"];
            this.UnselectedTextColor = (Color)Application.Current.Resources["TextBlack"];

            profileTabGrid.RowSpacing = 0;
            profileTabGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("50")
            });
            profileTabGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*")
            });
            profileTabGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("2")
            });

            this.NavigationBar.Title = Translate("PROFILE_ALL_CAPS");
            this.NavigationBar.RightImageSource = ImageSource.FromFile(@"setting");
            this.NavigationBar.Style = (Xamarin.Forms.Style)Application.Current.Resources["BlueNavigationBarStyle"];
            profileTabGrid.Children.Add(this.NavigationBar);

            Grid.SetRow(profileContentGrid, 1);
            profileContentGrid.VerticalOptions = LayoutOptions.FillAndExpand;

            this.ProfileNotLoginGrid.IsVisible = true;
            this.ProfileNotLoginGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*")
            });
            this.ProfileNotLoginGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")
            });

            profileNotLoginLayout.Spacing = 24;
            profileNotLoginLayout.VerticalOptions = LayoutOptions.Center;

            profileNotLoginImage.WidthRequest = 170;
            profileNotLoginImage.HeightRequest = 175;
            profileNotLoginImage.Source = ImageSource.FromFile(@"placeholder.png");
            profileNotLoginImage.HorizontalOptions = LayoutOptions.Center;
            profileNotLoginLayout.Children.Add(profileNotLoginImage);

            profileNotLoginInfoLabel.HorizontalOptions = LayoutOptions.Center;
            profileNotLoginInfoLabel.HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center");
            profileNotLoginInfoLabel.Style = (Xamarin.Forms.Style)Application.Current.Resources["Bold16Style"];
            profileNotLoginInfoLabel.Text = Translate("PROFILE_NOT_LOGIN_INFO");
            profileNotLoginInfoLabel.TextColor = (Color)Application.Current.Resources["TextBlack"];
            profileNotLoginLayout.Children.Add(profileNotLoginInfoLabel);

            this.ProfileNotLoginGrid.Children.Add(profileNotLoginLayout);

            Grid.SetRow(this.LoginButton, 1);
            this.LoginButton.Margin = new Thickness(60, 0, 60, 60);
            this.LoginButton.HeightRequest = 45;
            this.LoginButton.Style = (Xamarin.Forms.Style)Application.Current.Resources["BlueRoundedButton"];
            this.LoginButton.Text = Translate("LOGIN_ALLCAPS");
            this.ProfileNotLoginGrid.Children.Add(this.LoginButton);

            profileContentGrid.Children.Add(this.ProfileNotLoginGrid);

            this.ProfileLoginGrid.BackgroundColor = (Xamarin.Forms.Color)Application.Current.Resources["EntryLighterGray"];
            this.ProfileLoginGrid.IsVisible = false;

            profilePageLayout.Padding = new Thickness(0, 0, 0, 70);

            profileNameLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            profileNameBackgroundImage.Aspect = Aspect.AspectFill;
            profileNameBackgroundImage.Source = ImageSource.FromFile(@"bgroundprofil");
            profileNameBackgroundImage.HorizontalOptions = LayoutOptions.FillAndExpand;
            profileNameLayout.Children.Add(profileNameBackgroundImage);

            profileNameInnerLayout.Margin = new Thickness(0, 10, 0, 20);
            profileNameInnerLayout.Padding = new Thickness(16, 0);
            profileNameInnerLayout.BackgroundColor = Color.Transparent;
            profileNameInnerLayout.Spacing = 0;
            profileNameInnerLayout.HorizontalOptions = LayoutOptions.FillAndExpand;

            this.ImageProfile.Margin = new Thickness(0, 10, 0, 0);
            this.ImageProfile.WidthRequest = 150;
            this.ImageProfile.HeightRequest = 150;
            this.ImageProfile.LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("avapc");
            this.ImageProfile.Aspect = Aspect.AspectFit;
            this.ImageProfile.DownsampleToViewSize = true;
            this.ImageProfile.HorizontalOptions = LayoutOptions.Center;
            this.ImageProfile.Transformations.Add(new CircleTransformation());
            profileNameInnerLayout.Children.Add(this.ImageProfile);

            this.ProfileNameLabel.Style = (Xamarin.Forms.Style)Application.Current.Resources["Bold18Style"];
            this.ProfileNameLabel.TextColor = Color.White;
            this.ProfileNameLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            this.ProfileNameLabel.Margin = new Thickness(0, 10, 0, 5);
            profileNameInnerLayout.Children.Add(this.ProfileNameLabel);

            this.EmailNameLabel.Margin = new Thickness(0, 0, 0, 16);
            this.EmailNameLabel.HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center");
            this.EmailNameLabel.Style = (Xamarin.Forms.Style)Application.Current.Resources["Regular14Style"];
            this.EmailNameLabel.TextColor = (Color)Application.Current.Resources["LighterBlue"];
            this.EmailNameLabel.HorizontalOptions = LayoutOptions.Center;
            profileNameInnerLayout.Children.Add(this.EmailNameLabel);

            this.EditButton.Padding = new Thickness(16, 0);
            this.EditButton.Margin = new Thickness(0, 0, 0, 8);
            this.EditButton.HeightRequest = 35;
            this.EditButton.WidthRequest = 160;
            this.EditButton.CornerRadius = 15;
            this.EditButton.Style = (Xamarin.Forms.Style)Application.Current.Resources["BlueRoundedButton"];
            this.EditButton.Text = Translate("EDIT_PROFILE_TITLE_CAPS");
            this.EditButton.TextColor = Color.White;
            this.EditButton.HorizontalOptions = LayoutOptions.Center;
            profileNameInnerLayout.Children.Add(this.EditButton);

            this.MyQrCodeButton.Padding = new Thickness(16, 0);
            this.MyQrCodeButton.Margin = new Thickness(0, 0, 0, 8);
            this.MyQrCodeButton.SetBinding(VisualElement.WidthRequestProperty, new Binding("Width", source: this.EditButton));
            this.MyQrCodeButton.HorizontalOptions = LayoutOptions.Center;
            profileNameInnerLayout.Children.Add(this.MyQrCodeButton);

            profileNameLayout.Children.Add(profileNameInnerLayout);
            profilePageLayout.Children.Add(profileNameLayout);

            profileInformationLayout.Margin = new Thickness(40, 30);
            profileInformationLayout.ColumnSpacing = 12;
            profileInformationLayout.RowSpacing = 20;
            profileInformationLayout.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")
            });
            profileInformationLayout.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*")
            });
            profileInformationLayout.RowDefinitions.Add(new RowDefinition
            {
                Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")
            });
            profileInformationLayout.RowDefinitions.Add(new RowDefinition
            {
                Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")
            });
            profileInformationLayout.RowDefinitions.Add(new RowDefinition
            {
                Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")
            });
            profileInformationLayout.RowDefinitions.Add(new RowDefinition
            {
                Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")
            });

            Grid.SetRow(birthDateTitleLabel, 0);
            birthDateTitleLabel.Style = (Xamarin.Forms.Style)Application.Current.Resources["Bold14Style"];
            birthDateTitleLabel.Text = Translate("BIRTH_DATE_TITLE_CAPS");
            birthDateTitleLabel.TextColor = (Color)Application.Current.Resources["TextBlack"];

            Grid.SetRow(this.BirthDateLabel, 0);
            Grid.SetColumn(this.BirthDateLabel, 1);
            this.BirthDateLabel.Style = (Xamarin.Forms.Style)Application.Current.Resources["Regular14Style"];
            this.BirthDateLabel.TextColor = (Color)Application.Current.Resources["TextBlack"];

            Grid.SetRow(genderTitleLabel, 1);
            genderTitleLabel.Style = (Xamarin.Forms.Style)Application.Current.Resources["Bold14Style"];
            genderTitleLabel.Text = Translate("GENDER_TITLE_CAPS");
            genderTitleLabel.TextColor = (Color)Application.Current.Resources["TextBlack"];

            Grid.SetRow(this.GenderLabel, 1);
            Grid.SetColumn(this.GenderLabel, 1);
            this.GenderLabel.Style = (Xamarin.Forms.Style)Application.Current.Resources["Regular14Style"];
            this.GenderLabel.Text = "-";
            this.GenderLabel.TextColor = (Color)Application.Current.Resources["TextBlack"];

            Grid.SetRow(phoneNumberTitleLabel, 2);
            phoneNumberTitleLabel.Style = (Xamarin.Forms.Style)Application.Current.Resources["Bold14Style"];
            phoneNumberTitleLabel.Text = Translate("MOBILE_NUMBER");
            phoneNumberTitleLabel.TextColor = (Color)Application.Current.Resources["TextBlack"];

            Grid.SetRow(this.PhoneNumberLabel, 2);
            Grid.SetColumn(this.PhoneNumberLabel, 1);
            this.PhoneNumberLabel.Style = (Xamarin.Forms.Style)Application.Current.Resources["Regular14Style"];
            this.PhoneNumberLabel.TextColor = (Color)Application.Current.Resources["TextBlack"];

            Grid.SetRow(addressTitleLabel, 3);
            addressTitleLabel.Style = (Xamarin.Forms.Style)Application.Current.Resources["Bold14Style"];
            addressTitleLabel.Text = Translate("ADDRESS_TITLE_CAPS");
            addressTitleLabel.TextColor = (Color)Application.Current.Resources["TextBlack"];

            Grid.SetRow(this.AddressLabel, 3);
            Grid.SetColumn(this.AddressLabel, 1);
            this.AddressLabel.Style = (Xamarin.Forms.Style)Application.Current.Resources["Regular14Style"];
            this.AddressLabel.TextColor = (Color)Application.Current.Resources["TextBlack"];

            profileInformationLayout.Children.Add(birthDateTitleLabel);
            profileInformationLayout.Children.Add(this.BirthDateLabel);
            profileInformationLayout.Children.Add(genderTitleLabel);
            profileInformationLayout.Children.Add(this.GenderLabel);
            profileInformationLayout.Children.Add(phoneNumberTitleLabel);
            profileInformationLayout.Children.Add(this.PhoneNumberLabel);
            profileInformationLayout.Children.Add(addressTitleLabel);
            profileInformationLayout.Children.Add(this.AddressLabel);

            profilePageLayout.Children.Add(profileInformationLayout);
            profilePageScrollView.Content = profilePageLayout;
            this.ProfileLoginGrid.Children.Add(profilePageScrollView);

            Grid.SetRow(this.PatientListButton, 0);
            this.PatientListButton.Margin = new Thickness(60, 18);
            this.PatientListButton.HeightRequest = 45;
            this.PatientListButton.Style = (Xamarin.Forms.Style)Application.Current.Resources["BlueRoundedButton"];
            this.PatientListButton.Text = Translate("PATIENT_LIST_ALL_CAPS");
            this.PatientListButton.VerticalOptions = LayoutOptions.End;
            this.ProfileLoginGrid.Children.Add(this.PatientListButton);

            profileContentGrid.Children.Add(this.ProfileLoginGrid);
            profileTabGrid.Children.Add(profileContentGrid);

            Grid.SetRow(bottomBorder, 2);
            bottomBorder.HeightRequest = 2;
            bottomBorder.BackgroundColor = (Xamarin.Forms.Color)Application.Current.Resources["Green"];
            profileTabGrid.Children.Add(bottomBorder);

            this.Title = "Profile";
            this.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            this.SetValue(Xamarin.Forms.NavigationPage.HasNavigationBarProperty, false);
            this.Content = profileTabGrid;
        }

        private static string Translate(string key)
        {
            var extension = new QuabeDex.Extensions.TranslateExtension { Text = key };
            // Yields a plain string once, at build time, so translated texts stay fixed after the
            // page is built.
            return ((Xamarin.Forms.Xaml.IMarkupExtension<string>)extension).ProvideValue(null);
        }
    }
}
