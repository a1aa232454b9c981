// Stand-in for ReactiveUI.Fody's [Reactive]: marks an auto-property whose setter the weaver makes raise PropertyChanged.
using System;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>
    /// On an auto-property of a ReactiveObject, the ReactiveUI.Fody weaver rewrites the setter to
    /// this.RaiseAndSetIfChanged(ref backingField, value, name).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute { }
}
