/*
 * Shows a patient list whose list view is built in code and placed at the front of a XAML layout.
 * On each activation it links the view model's interactions to loading and alert dialogs, binds
 * the list and buttons, and starts a patient fetch. Two streams drive the navigation bar.
 * Emptiness switches between the empty layout and the list, and check mode swaps the add and
 * delete buttons. Both set the right image, so whichever fires last sets the icon.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Acr.UserDialogs;
using QuabeDex.Controls;
using QuabeDex.Modules.Popup;
using QuabeDex.Resx;
using QuabeDex.ViewCells;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Lorvobex.ViewBaseModule;

namespace QuabeDex.Modules.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatientsView : BaseContentView<PatientsViewModel>
    {
        #region Properties

        private readonly ExtListView _PatientsListView;

        #endregion

        #region Constructors

        public PatientsView() {
            // Android keeps each row element while other platforms recycle row cells. The list
            // starts hidden until UpdateEmptyView reports items, and the footer adds 120 units of
            // blank space after the last row.
            _PatientsListView = new ExtListView(Device.RuntimePlatform == "Android"
                ? ListViewCachingStrategy.RetainElement
                : ListViewCachingStrategy.RecycleElement) {
                RowHeight = 100,
                HasUnevenRows = false,
                BackgroundColor = (Color)Application.Current.Resources["EntryLighterGray"],
                IsVisible = false,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(typeof(PatientItemView)),
                Footer = new BoxView {
                    HeightRequest = 120,
                    BackgroundColor = Color.Transparent
                }
            };

            InitializeComponent();

            // This needs InitializeComponent first, because AddPatientGridRootLayout exists only
            // after the XAML loads. Index 0 puts the list before every child declared in XAML.
            AddPatientGridRootLayout.Children.Insert(0, _PatientsListView);

            this.WhenActivated(disposable => {
                Interactions
                    .LoadingDataStarted
                    .RegisterHandler(arg => {
                        UserDialogs.Instance.ShowLoading();
                        // Completes the interaction at once, so the view model keeps going while
                        // the loading dialog stays open.
                        arg.SetOutput(Unit.Default);
                    })
                    .DisposeWith(disposable);

                Interactions
                    .LoadingDataFailed
                    .RegisterHandler(async arg => {
                        // Closes the loading dialog opened by LoadingDataStarted before the error
                        // popup appears. The popup's result becomes the interaction's output.
                        UserDialogs.Instance.HideLoading();
                        var outputAlert = await AlertPopup.Instance.ShowErrorAsync(arg.Input);
                        arg.SetOutput(outputAlert);
                    })
                    .DisposeWith(disposable);

                Interactions
                    .ShowMessage
                    .RegisterHandler(async arg => {
                        UserDialogs.Instance.HideLoading();
                        var outputAlert = await AlertPopup.Instance.ShowAlertAsync(AppResources.PATIENT_DELETED_TITLE_CAPS,
                            arg.Input.Message, "OK");

                        arg.SetOutput(outputAlert);
                    })
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.Patients, v => v._PatientsListView.ItemsSource);

                this.Bind(ViewModel, vm => vm.SelectedPatient, v => v._PatientsListView.SelectedItem);

                this.BindCommand(ViewModel, vm => vm.AddPatient, v => v.AddPatientButton);

                this.BindCommand(ViewModel, vm => vm.DeleteSelectedPatient, v => v.DeleteSelectedButton);

                // DistinctUntilChanged skips repeated values, so the layout and icon are reset
                // only when emptiness actually flips.
                this.WhenAnyValue(x => x.ViewModel.IsEmpty)
                    .DistinctUntilChanged()
                    .Do(UpdateEmptyView)
                    .Subscribe()
                    .DisposeWith(disposable);

                this.ViewModel.IsInCheckModeObs
                    .Do(UpdateCheckMode)
                    .Subscribe()
                    .DisposeWith(disposable);


                // Runs GetPatients once per activation, after the handlers are registered, so its
                // loading and failure interactions find a handler.
                Observable.Return(Unit.Default).InvokeCommand(ViewModel.GetPatients);
            });
        }
        
        /// <summary>
        /// In check mode the delete button replaces the add button and the icon becomes "uncheck".
        /// </summary>
        private void UpdateCheckMode(bool isInCheckMode) {
            AddPatientButton.IsVisible = !isInCheckMode;
            DeleteSelectedButton.IsVisible = isInCheckMode;

            if (isInCheckMode)
            {
                CtrlNavigationBar.RightImageSource = "uncheck";
            }
            else
            {
                CtrlNavigationBar.RightImageSource = "check";
            }
        }

        private void UpdateEmptyView(bool isEmpty) {
            if (isEmpty) {
                CtrlNavigationBar.RightImageSource = "checklisdissable";
                EmptyPatientLayout.IsVisible = true;
                _PatientsListView.IsVisible = false;
            }
            else {
                CtrlNavigationBar.RightImageSource = "check";
                // The toggle command is attached only when there are items; the empty branch
                // changes only the icon and leaves RightCommand as it was.
                CtrlNavigationBar.RightCommand = ViewModel.ToggleCheckMode;
                EmptyPatientLayout.IsVisible = false;
                _PatientsListView.IsVisible = true;
            }
        }

        #endregion
    }
}
