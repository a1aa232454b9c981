// Stand-in for ReactiveUI.Fody's ToPropertyEx: backs an [ObservableAsProperty] property with an observable.
using System;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reflection;

namespace ReactiveUI.Fody.Helpers
{
    public static class ObservableAsPropertyExtensions
    {
        /// <summary>
        /// Makes an ObservableAsPropertyHelper for the property (it raises PropertyChanged on the
        /// source as the observable's values come) and stores it in the "$Name" field that the
        /// weaver added, so the property's getter returns the latest value. The helper is stored
        /// before the observable is subscribed, so a value that comes at once is read too.
        /// </summary>
        public static ObservableAsPropertyHelper<TRet> ToPropertyEx<TObj, TRet>(
            this IObservable<TRet> item,
            TObj source,
            Expression<Func<TObj, TRet>> property,
            TRet initialValue = default,
            bool deferSubscription = false,
            IScheduler scheduler = null)
            where TObj : class, IReactiveObject
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            var name = (body as MemberExpression)?.Member.Name
                       ?? throw new ArgumentException("The expression must name a property of the source.", nameof(property));
            var field = FindHelperField(source.GetType(), name)
                        ?? throw new InvalidOperationException(
                            $"{source.GetType().FullName}.{name} has no ObservableAsPropertyHelper field: mark it [ObservableAsProperty] and weave the assembly with ReactiveUI.Fody.");

            var helper = item.ToProperty(source, name, initialValue, true, scheduler);
            field.SetValue(source, helper);
            if (!deferSubscription)
                _ = helper.Value;
            return helper;
        }

        static FieldInfo FindHelperField(Type type, string propertyName)
        {
            for (; type != null; type = type.BaseType)
            {
                var field = type.GetField("$" + propertyName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null)
                    return field;
            }
            return null;
        }
    }
}
