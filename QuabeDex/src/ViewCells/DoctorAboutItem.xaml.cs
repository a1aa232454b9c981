/*
 * A XAML-compiled content view whose constructor does nothing except load its markup.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Splat;
using Xamarin.Forms;
using RxNavigation;
using Lorvobex.Common;
using QuabeDex.Common;

using Lorvobex.Configuration;
using QuabeDex.Data;
using ReactiveUI;
using Xamarin.Forms.Xaml;

namespace QuabeDex.ViewCells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DoctorAboutItem : ContentView
	{
		public DoctorAboutItem()
		{
			// Builds the child elements declared in the paired XAML; without this call the view
			// shows nothing.
			InitializeComponent();
		}
	}
}
