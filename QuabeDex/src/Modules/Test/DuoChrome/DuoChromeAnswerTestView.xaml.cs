/*
 * Connects a yes/no answer view to its view model, so that pressing either button runs the view
 * model's single answer command while the view is active.
 */
using QuabeDex.Controls;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Test.DuoChrome
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DuoChromeAnswerTestView : BaseContentView<DuoChromeAnswerTestViewModel>
	{
		public DuoChromeAnswerTestView()
		{
			InitializeComponent();

			// The bindings are made only when the view activates, because ViewModel is available
			// then.
			this.WhenActivated((disposable) =>
			{
				this.BindCommand(ViewModel,
					 vm => vm.UserAnswerCommand,
					  v => v.YesButton);
				this.BindCommand(ViewModel,
					 vm => vm.UserAnswerCommand,
					  v => v.NoButton);
			});
		}

	}
}
