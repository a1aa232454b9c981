// Stand-in for ReactiveUI.Fody's [ObservableAsProperty]: a get-only property that reads the helper ToPropertyEx sets.
using System;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>
    /// On a get-only auto-property of a ReactiveObject, the ReactiveUI.Fody weaver adds a field
    /// "$Name" of type ObservableAsPropertyHelper&lt;T&gt; and makes the getter return its Value
    /// (the backing field's value until ToPropertyEx has set the helper).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ObservableAsPropertyAttribute : Attribute { }
}
