/*
 * Builds this appointment-editing view from its XAML markup at runtime, then looks up each named
 * element in the resulting name scope and stores it in the view field of the same name. Loading
 * has to come before any lookup, because the names exist only after the markup has been parsed
 * into this view. After the method returns, the view's other code can reach each of these elements
 * through its field.
 */
using QuabeDex.Controls;
using QuabeDex.Common;
using Plugin.FirebasePushNotification;
using Lorvobex.ViewBaseModule;
using ReactiveUI.XamForms;
using RxNavigation;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reactive;
using Rg.Plugins.Popup.Pages;
namespace QuabeDex.Modules.Appointments
{
    public partial class EditAppointmentView : BaseContentView<EditAppointmentViewModel>
    {
		/// <summary>
		/// Every field assigned below gets its value only here, so code that reads those fields
		/// must run after this method finishes.
		/// </summary>
		private void __InitComponentRuntime ()
		{
			// Parses the markup tied to this view's type and applies it to this instance, which
			// registers each x:Name in the view's name scope.
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof (global::QuabeDex.Modules.Appointments.EditAppointmentView));
			// Each lookup matches the exact x:Name string and casts to the given control type. If
			// an element is renamed in the markup and the string here is not updated, the field
			// stays unset. If an element's type changes, the type argument here must change to
			// match.
			NavigationBar = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::QuabeDex.Controls.NavigationBarView> (this, "NavigationBar");
AppointmentLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout> (this, "AppointmentLayout");
PatientPicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::QuabeDex.Controls.ExtPicker> (this, "PatientPicker");
HospitalPicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::QuabeDex.Controls.ExtPicker> (this, "HospitalPicker");
// The recommend and choose options are each a tap recognizer plus a checkbox, fetched as separate
// named elements.
RecommendDoctorGestureRecognizer = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.TapGestureRecognizer> (this, "RecommendDoctorGestureRecognizer");
RecommendDoctorCheckbox = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::QuabeDex.Controls.Checkbox> (this, "RecommendDoctorCheckbox");
ChooseDoctorGestureRecognizer = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.TapGestureRecognizer> (this, "ChooseDoctorGestureRecognizer");
ChooseDoctorCheckbox = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::QuabeDex.Controls.Checkbox> (this, "ChooseDoctorCheckbox");
SpecializationPicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::QuabeDex.Controls.ExtPicker> (this, "SpecializationPicker");
ChooseDoctorButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button> (this, "ChooseDoctorButton");
ChangeDoctorLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout> (this, "ChangeDoctorLayout");
DoctorNameLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> (this, "DoctorNameLabel");
ChangeDoctorTapGesture = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.TapGestureRecognizer> (this, "ChangeDoctorTapGesture");
// VisitTypeCheckBox is fetched as a Grid. The adult and children recognizers, checkboxes and
// labels are looked up by their own names below it.
VisitTypeCheckBox = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid> (this, "VisitTypeCheckBox");
ChooseAdultGestureRecognizer = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.TapGestureRecognizer> (this, "ChooseAdultGestureRecognizer");
AdultCheckbox = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::QuabeDex.Controls.Checkbox> (this, "AdultCheckbox");
AdultLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> (this, "AdultLabel");
ChooseChildrenGestureRecognizer = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.TapGestureRecognizer> (this, "ChooseChildrenGestureRecognizer");
ChildrenCheckbox = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::QuabeDex.Controls.Checkbox> (this, "ChildrenCheckbox");
ChildrenLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> (this, "ChildrenLabel");
// DateRecommendedPicker is an ExtDatePicker, while DatePicker further down is an ExtPicker, so the
// two date selectors are different control types.
DateRecommendedPicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::QuabeDex.Controls.ExtDatePicker> (this, "DateRecommendedPicker");
TimeRecommendedPicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::QuabeDex.Controls.ExtPicker> (this, "TimeRecommendedPicker");
DateTimeGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid> (this, "DateTimeGrid");
DatePicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::QuabeDex.Controls.ExtPicker> (this, "DatePicker");
TimePicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::QuabeDex.Controls.ExtPicker> (this, "TimePicker");
ConcernEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::QuabeDex.Controls.ExtErrorEditor> (this, "ConcernEntry");
// This is the last lookup, so once it runs every field set in this method refers to the element
// loaded from the markup.
MakeAppointmentButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button> (this, "MakeAppointmentButton");
		}
    }
}
