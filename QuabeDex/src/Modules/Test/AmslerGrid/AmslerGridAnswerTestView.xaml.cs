/*
 * Binds the Yes and No buttons of this Amsler grid answer view to the view model's one answer
 * command, only while the view is active.
 */
#pragma warning disable 1591

using ReactiveUI;
using System.Reactive.Disposables;

namespace QuabeDex.Modules.Test.AmslerGrid {
    
    
    public partial class AmslerGridAnswerTestView : global::Lorvobex.ViewBaseModule.BaseContentView<AmslerGridAnswerTestViewModel> {
        
        public AmslerGridAnswerTestView() {
            this.InitializeComponent();
            // The bindings are added to the activation's disposable, so they are removed on
            // deactivation and made again on each activation.
            this.WhenActivated((System.Action<CompositeDisposable>)(disposable => {
                this.BindCommand(this.ViewModel, (vm) => vm.UserAnswerCommand, (v) => v.YesButton).DisposeWith(disposable);
                this.BindCommand(this.ViewModel, (vm) => vm.UserAnswerCommand, (v) => v.NoButton).DisposeWith(disposable);
            }));
        }
    }
}

#pragma warning restore 1591
