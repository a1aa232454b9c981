/*
 * Popup page for choosing doctor filters by schedule day, speciality and hospital location, backed
 * by DoctorsFilterViewModel. Each picker's item list flows one way from the view model, while its
 * selected item binds both ways; the close, reset and apply controls run view model commands. All
 * bindings are made inside WhenActivated, so they exist only once the page activates.
 */
using System.Reactive;
using QuabeDex.Controls;
using ReactiveUI;
using FFImageLoading.Forms;
using Lorvobex.ReactivePopup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Doctor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    
    public partial class DoctorsFilterPopupView : ReactivePopupPage<DoctorsFilterViewModel>
    {
        public DoctorsFilterPopupView()
        {
            InitializeComponent();
            // Pickers show each item's Title property, so every item in the bound lists needs one;
            // this is set before any ItemsSource arrives.
            ScheduleDayFilterPicker.ItemDisplayBinding = new Binding("Title");
            SpecializationFilterPicker.ItemDisplayBinding = new Binding("Title");
            LocationFilterPicker.ItemDisplayBinding = new Binding("Title");
            
            this.WhenActivated(disposable =>
            {
                this.BindCommand(ViewModel,
                    vm => vm.ClosePopup,
                    v => v.CloseButton);
                
                this.OneWayBind(ViewModel,
                    vm => vm.ScheduleDays,
                    v => v.ScheduleDayFilterPicker.ItemsSource);
                
                // Two-way: picking an item updates SelectedScheduleDay, and setting it in the view
                // model moves the picker.
                this.Bind(ViewModel,
                    vm => vm.SelectedScheduleDay,
                    v => v.ScheduleDayFilterPicker.SelectedItem);
                
                this.OneWayBind(ViewModel,
                    vm => vm.Specialities,
                    v => v.SpecializationFilterPicker.ItemsSource);
                
                this.Bind(ViewModel,
                    vm => vm.SelectedSpeciality,
                    v => v.SpecializationFilterPicker.SelectedItem);
                
                this.OneWayBind(ViewModel,
                    vm => vm.Hospitals,
                    v => v.LocationFilterPicker.ItemsSource);
                
                this.Bind(ViewModel,
                    vm => vm.SelectedHospital,
                    v => v.LocationFilterPicker.SelectedItem);
                
                // Reset is bound to ResetTap rather than a button.
                this.BindCommand(ViewModel,
                    vm => vm.Reset,
                    v => v.ResetTap);
                
                this.BindCommand(ViewModel,
                    vm => vm.Apply,
                    v => v.ApplyButton);
            });
        }
    }
}
