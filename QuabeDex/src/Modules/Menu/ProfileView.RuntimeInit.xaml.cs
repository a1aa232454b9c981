/*
 * Builds the profile page's visual tree from its XAML at run time. It then binds each named
 * element to the page's field of the same name so code-behind can reach it: the navigation bar,
 * the logged-in and logged-out grids, the profile image and labels, and the action buttons.
 */
using System.Reactive.Linq;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Menu
{
    public partial class ProfileView : global::QuabeDex.Modules.ReactiveExtPage<ProfileViewModel>
	{
        /// <summary>
        /// Does the component setup with runtime XAML loading, then a name lookup for each element.
        /// </summary>
        private void __InitComponentRuntime()
		{
			// This has to run before any lookup, because FindByName only finds names registered
			// while the XAML is loaded. A name missing from the XAML would leave its field null.
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ProfileView));
            // Each lookup casts the element to the field's declared type, so the XAML element
            // types must match these.
            NavigationBar = this.FindByName<global::QuabeDex.Controls.NavigationBarView>("NavigationBar");
            ProfileNotLoginGrid = this.FindByName<global::Xamarin.Forms.Grid>("ProfileNotLoginGrid");
            LoginButton = this.FindByName<global::Xamarin.Forms.Button>("LoginButton");
            ProfileLoginGrid = this.FindByName<global::Xamarin.Forms.Grid>("ProfileLoginGrid");
            ImageProfile = this.FindByName<global::FFImageLoading.Forms.CachedImage>("ImageProfile");
            ProfileNameLabel = this.FindByName<global::Xamarin.Forms.Label>("ProfileNameLabel");
            EmailNameLabel = this.FindByName<global::Xamarin.Forms.Label>("EmailNameLabel");
            EditButton = this.FindByName<global::Xamarin.Forms.Button>("EditButton");
            MyQrCodeButton = this.FindByName<global::QuabeDex.Controls.BelbelorPointButton>("MyQrCodeButton");
            BirthDateLabel = this.FindByName<global::Xamarin.Forms.Label>("BirthDateLabel");
            GenderLabel = this.FindByName<global::Xamarin.Forms.Label>("GenderLabel");
            PhoneNumberLabel = this.FindByName<global::Xamarin.Forms.Label>("PhoneNumberLabel");
            AddressLabel = this.FindByName<global::Xamarin.Forms.Label>("AddressLabel");
            PatientListButton = this.FindByName<global::Xamarin.Forms.Button>("PatientListButton");
        }
    }
}
