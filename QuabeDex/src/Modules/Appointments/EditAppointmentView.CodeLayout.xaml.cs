/*
 * Builds the appointment rescheduling screen in code as a three-row grid: a navigation bar 50
 * units high, a scrolling form in the middle, and a send button in an auto-sized bottom row. The
 * constructor builds this tree, then turns on the iOS safe area and hides the host navigation
 * page's own bar. Controls are kept in fields so the rest of the partial class can reach them. All
 * text comes from translation keys, and styles and colors come from application resources.
 */
using QuabeDex.Controls;
using QuabeDex.Extensions;
using Lorvobex.ViewBaseModule;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Appointments
{
    public partial class EditAppointmentView : BaseContentView<EditAppointmentViewModel>
    {
        private NavigationBarView NavigationBar;
        private StackLayout AppointmentLayout;
        private ExtPicker PatientPicker;
        private ExtPicker HospitalPicker;
        private TapGestureRecognizer RecommendDoctorGestureRecognizer;
        private Checkbox RecommendDoctorCheckbox;
        private TapGestureRecognizer ChooseDoctorGestureRecognizer;
        private Checkbox ChooseDoctorCheckbox;
        private ExtPicker SpecializationPicker;
        private Button ChooseDoctorButton;
        private StackLayout ChangeDoctorLayout;
        private Label DoctorNameLabel;
        private TapGestureRecognizer ChangeDoctorTapGesture;
        private Grid VisitTypeCheckBox;
        private TapGestureRecognizer ChooseAdultGestureRecognizer;
        private Checkbox AdultCheckbox;
        private Label AdultLabel;
        private TapGestureRecognizer ChooseChildrenGestureRecognizer;
        private Checkbox ChildrenCheckbox;
        private Label ChildrenLabel;
        private ExtDatePicker DateRecommendedPicker;
        private ExtPicker TimeRecommendedPicker;
        private Grid DateTimeGrid;
        private ExtPicker DatePicker;
        private ExtPicker TimePicker;
        private ExtErrorEditor ConcernEntry;
        private Button MakeAppointmentButton;

        public EditAppointmentView()
        {
            InitializeComponent();

            On<iOS>().SetUseSafeArea(true);
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Row and column are set explicitly, so insertion order does not decide placement. The
        /// "choose manually" option sits in column 0 even though it is added after "recommend".
        /// Date and time split their width 3:2. The choose-doctor button, the change-doctor block
        /// and the recommended date and time pickers start hidden.
        /// </summary>
        private void InitializeComponent()
        {
            var rootGrid = new Grid { RowSpacing = 0 };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            NavigationBar = new NavigationBarView();
            NavigationBar.SetValue(NavigationBarView.TitleProperty, Translate("RESCHEDULE_APPOINTMENT_ALL_CAPS"));
            NavigationBar.SetValue(NavigationBarView.LeftImageSourceProperty, ImageSource.FromFile("backputih"));
            NavigationBar.Style = GetResource<Style>("BlueNavigationBarStyle");
            rootGrid.Children.Add(NavigationBar);

            var scrollView = new Xamarin.Forms.ScrollView { BackgroundColor = Color.White };
            Grid.SetRow(scrollView, 1);

            AppointmentLayout = new StackLayout
            {
                Padding = new Thickness(20),
                Spacing = 10
            };

            PatientPicker = new ExtPicker();
            PatientPicker.SetValue(ExtPicker.TitleProperty, Translate("CHOOSE_PATIENT_TITLE_CAPS"));
            PatientPicker.Style = GetResource<Style>("FilterPickerStyle");
            AppointmentLayout.Children.Add(PatientPicker);

            HospitalPicker = new ExtPicker();
            HospitalPicker.SetValue(ExtPicker.TitleProperty, Translate("LOCATION"));
            HospitalPicker.Style = GetResource<Style>("FilterPickerStyle");
            AppointmentLayout.Children.Add(HospitalPicker);

            var doctorOptionGrid = new Grid { Margin = new Thickness(0, 14) };
            doctorOptionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            doctorOptionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            RecommendDoctorGestureRecognizer = new TapGestureRecognizer();
            RecommendDoctorCheckbox = CreateRadioCheckbox();
            var recommendDoctorLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetColumn(recommendDoctorLayout, 1);
            recommendDoctorLayout.GestureRecognizers.Add(RecommendDoctorGestureRecognizer);
            recommendDoctorLayout.Children.Add(RecommendDoctorCheckbox);
            recommendDoctorLayout.Children.Add(CreateOptionLabel("RECOMMEND_DOCTOR_TITLE_CAPS"));
            doctorOptionGrid.Children.Add(recommendDoctorLayout);

            ChooseDoctorGestureRecognizer = new TapGestureRecognizer();
            ChooseDoctorCheckbox = CreateRadioCheckbox();
            var chooseDoctorLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetColumn(chooseDoctorLayout, 0);
            chooseDoctorLayout.GestureRecognizers.Add(ChooseDoctorGestureRecognizer);
            chooseDoctorLayout.Children.Add(ChooseDoctorCheckbox);
            chooseDoctorLayout.Children.Add(CreateOptionLabel("CHOOSE_DOCTOR_MANUALLY_TITLE_CAPS"));
            doctorOptionGrid.Children.Add(chooseDoctorLayout);

            AppointmentLayout.Children.Add(doctorOptionGrid);

            var separator = new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = GetResource<Color>("EntryLighterGray"),
                Margin = new Thickness(0, 0, 0, 10)
            };
            AppointmentLayout.Children.Add(separator);

            SpecializationPicker = new ExtPicker();
            SpecializationPicker.SetValue(ExtPicker.TitleProperty, Translate("SPECIALIZATION"));
            SpecializationPicker.Margin = new Thickness(0, 0, 0, 10);
            SpecializationPicker.Style = GetResource<Style>("FilterPickerStyle");
            AppointmentLayout.Children.Add(SpecializationPicker);

            ChooseDoctorButton = new Button
            {
                Margin = new Thickness(0, 0, 0, 10),
                CornerRadius = 5,
                IsVisible = false,
                Style = GetResource<Style>("BlueRoundedButton"),
                Text = Translate("CHOOSE_DOCTOR_ALL_CAPS"),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            AppointmentLayout.Children.Add(ChooseDoctorButton);

            ChangeDoctorLayout = new StackLayout
            {
                Margin = new Thickness(0, 10, 0, 5),
                IsVisible = false,
                Spacing = 14
            };

            DoctorNameLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Style = GetResource<Style>("Bold16Style"),
                TextColor = GetResource<Color>("TextBlack"),
                HorizontalOptions = LayoutOptions.Center
            };
            ChangeDoctorLayout.Children.Add(DoctorNameLabel);

            ChangeDoctorTapGesture = new TapGestureRecognizer();
            var changeDoctorLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Style = GetResource<Style>("Regular14Style"),
                Text = Translate("CHANGE_DOCTOR_TITLE_CAPS"),
                TextColor = GetResource<Color>("Blue")
            };
            changeDoctorLabel.GestureRecognizers.Add(ChangeDoctorTapGesture);
            ChangeDoctorLayout.Children.Add(changeDoctorLabel);

            AppointmentLayout.Children.Add(ChangeDoctorLayout);

            VisitTypeCheckBox = new Grid { Margin = new Thickness(0, 0, 0, 10) };
            VisitTypeCheckBox.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            VisitTypeCheckBox.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var visitTypeTitleLabel = new Label
            {
                Text = Translate("CHOOSE_VISIT_TYPE_TITLE_CAPS"),
                Style = GetResource<Style>("Regular14Style"),
                Margin = new Thickness(0, 0, 0, 5)
            };
            VisitTypeCheckBox.Children.Add(visitTypeTitleLabel);

            ChooseAdultGestureRecognizer = new TapGestureRecognizer();
            AdultCheckbox = CreateRadioCheckbox();
            AdultLabel = CreateOptionLabel("ADULT");
            var adultLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(adultLayout, 1);
            adultLayout.GestureRecognizers.Add(ChooseAdultGestureRecognizer);
            adultLayout.Children.Add(AdultCheckbox);
            adultLayout.Children.Add(AdultLabel);
            VisitTypeCheckBox.Children.Add(adultLayout);

            ChooseChildrenGestureRecognizer = new TapGestureRecognizer();
            ChildrenCheckbox = CreateRadioCheckbox();
            ChildrenLabel = CreateOptionLabel("CHILDREN");
            var childrenLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetColumn(childrenLayout, 1);
            Grid.SetRow(childrenLayout, 1);
            childrenLayout.GestureRecognizers.Add(ChooseChildrenGestureRecognizer);
            childrenLayout.Children.Add(ChildrenCheckbox);
            childrenLayout.Children.Add(ChildrenLabel);
            VisitTypeCheckBox.Children.Add(childrenLayout);

            AppointmentLayout.Children.Add(VisitTypeCheckBox);

            DateRecommendedPicker = new ExtDatePicker { IsVisible = false };
            if (Device.RuntimePlatform == Device.Android)
            {
                DateRecommendedPicker.Padding = new Thickness(10, 0);
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                DateRecommendedPicker.Padding = new Thickness(15, 0);
            }
            DateRecommendedPicker.Format = "dd MMMM yyyy";
            DateRecommendedPicker.SetValue(ExtDatePicker.PlaceholderProperty, Translate("DATE"));
            DateRecommendedPicker.Style = GetResource<Style>("DatePickerRoundedStyle");
            AppointmentLayout.Children.Add(DateRecommendedPicker);

            TimeRecommendedPicker = new ExtPicker { IsVisible = false };
            TimeRecommendedPicker.SetValue(ExtPicker.TitleProperty, Translate("TIME"));
            TimeRecommendedPicker.Style = GetResource<Style>("FilterPickerStyle");
            AppointmentLayout.Children.Add(TimeRecommendedPicker);

            DateTimeGrid = new Grid();
            DateTimeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            DateTimeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

            DatePicker = new ExtPicker();
            DatePicker.SetValue(ExtPicker.TitleProperty, Translate("DATE"));
            DatePicker.Style = GetResource<Style>("FilterPickerStyle");
            DateTimeGrid.Children.Add(DatePicker);

            TimePicker = new ExtPicker();
            TimePicker.SetValue(ExtPicker.TitleProperty, Translate("TIME"));
            Grid.SetColumn(TimePicker, 1);
            TimePicker.Style = GetResource<Style>("FilterPickerStyle");
            DateTimeGrid.Children.Add(TimePicker);

            AppointmentLayout.Children.Add(DateTimeGrid);

            ConcernEntry = new ExtErrorEditor();
            ConcernEntry.SetValue(ExtErrorEditor.PlaceholderProperty, Translate("MEDICAL_CONCERN_CAPS"));
            ConcernEntry.Style = GetResource<Style>("ErrorEditorStyle");
            AppointmentLayout.Children.Add(ConcernEntry);

            scrollView.Content = AppointmentLayout;
            rootGrid.Children.Add(scrollView);

            MakeAppointmentButton = new Button
            {
                Margin = new Thickness(60, 18),
                HeightRequest = 45,
                Style = GetResource<Style>("GreenRoundedButton"),
                Text = Translate("SEND_ALL_CAPS")
            };
            Grid.SetRow(MakeAppointmentButton, 2);
            rootGrid.Children.Add(MakeAppointmentButton);

            Content = rootGrid;
        }

        /// <summary>
        /// Gives an 18x18 checkbox that is drawn with radio-button images and marked not
        /// changeable.
        /// </summary>
        private static Checkbox CreateRadioCheckbox()
        {
            var checkbox = new Checkbox();
            checkbox.SetValue(Checkbox.IsChangeableProperty, false);
            checkbox.WidthRequest = 18;
            checkbox.HeightRequest = 18;
            checkbox.SetValue(Checkbox.OffImageProperty, ImageSource.FromFile("radiobtn"));
            checkbox.SetValue(Checkbox.OnImageProperty, ImageSource.FromFile("radiobtnon"));
            return checkbox;
        }

        private static Label CreateOptionLabel(string key)
        {
            return new Label
            {
                Style = GetResource<Style>("Regular14Style"),
                Text = Translate(key),
                TextColor = GetResource<Color>("TextBlack"),
                VerticalTextAlignment = TextAlignment.Center
            };
        }

        /// <summary>
        /// Calls the markup extension directly with a null service provider.
        /// </summary>
        private static string Translate(string key)
        {
            return ((IMarkupExtension<string>)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static T GetResource<T>(string key)
        {
            // A missing key or a value of another type throws, so every resource name used above
            // must exist.
            return (T)Xamarin.Forms.Application.Current.Resources[key];
        }
    }
}
