/*
 * Holds a tab's fixed id and title with a reactive selection flag, and offers a command that marks
 * the tab selected.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive;

namespace QuabeDex.ViewCells
{
    public class HorizontalTabViewModel : ReactiveObject
    {
        public HorizontalTabViewModel(long id, string title, bool isSelected = false)
        {
            Id = id;
            Title = title;
            IsSelected = isSelected;

            SelectTab = ReactiveCommand.Create(() => {
                // An already selected tab returns early, so this command only ever sets the flag
                // to true and never clears it.
                if (IsSelected) {
                    return;
                }
                IsSelected = true;
            });
        }

        public long Id { get; }

        public string Title { get; }

        [Reactive] public bool IsSelected { get; set; }

        public ReactiveCommand<Unit, Unit> SelectTab { get; }
    }
}
