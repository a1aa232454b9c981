// Stand-in for the ReactiveUI.Fody weaver: makes [Reactive] and [ObservableAsProperty] properties raise PropertyChanged.
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

/// <summary>
/// Run by Fody after the compiler, on the projects that import ReactiveUI.Fody.props.
/// [Reactive] auto-property: the setter becomes this.RaiseAndSetIfChanged(ref backingField, value, "Name").
/// [ObservableAsProperty] get-only auto-property: a field "$Name" of type ObservableAsPropertyHelper&lt;T&gt;
/// is added, which ToPropertyEx sets; the getter returns its Value, or the backing field until it is set.
/// </summary>
public class ModuleWeaver : BaseModuleWeaver
{
    const string ReactiveAttribute = "ReactiveUI.Fody.Helpers.ReactiveAttribute";
    const string ObservableAsPropertyAttribute = "ReactiveUI.Fody.Helpers.ObservableAsPropertyAttribute";

    public override IEnumerable<string> GetAssembliesForScanning()
    {
        yield return "ReactiveUI";
    }

    public override bool ShouldCleanReference => false;

    /// <summary>
    /// Only [Reactive] and [ObservableAsProperty] properties are woven here, whereas
    /// ReactiveUI.Fody's weaver also handles [ReactiveDependency] properties, which this stub
    /// leaves as written.
    /// </summary>
    public override void Execute()
    {
        var properties = ModuleDefinition.GetTypes()
                                         .Where(x => x.IsClass)
                                         .SelectMany(x => x.Properties)
                                         .Where(x => HasAttribute(x, ReactiveAttribute) || HasAttribute(x, ObservableAsPropertyAttribute))
                                         .ToList();
        if (properties.Count == 0)
            return;

        var raiseAndSetIfChanged = ModuleDefinition.ImportReference(
            FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions")
                .Methods.Single(x => x.Name == "RaiseAndSetIfChanged" && x.Parameters.Count == 4));
        var helperType = ModuleDefinition.ImportReference(FindTypeDefinition("ReactiveUI.ObservableAsPropertyHelper`1"));
        var helperValue = ModuleDefinition.ImportReference(
            FindTypeDefinition("ReactiveUI.ObservableAsPropertyHelper`1").Properties.Single(x => x.Name == "Value").GetMethod);

        foreach (var property in properties)
        {
            var type = property.DeclaringType;
            var backingField = type.Fields.FirstOrDefault(x => x.Name == $"<{property.Name}>k__BackingField");
            if (backingField == null)
            {
                WriteInfo($"{type.FullName}.{property.Name} is not an auto-property; left as written.");
                continue;
            }
            if (!IsReactiveObject(type))
            {
                WriteError($"{type.FullName}.{property.Name}: its class must implement ReactiveUI.IReactiveObject.");
                continue;
            }

            var self = type.HasGenericParameters ? type.MakeGenericInstanceType(type.GenericParameters.ToArray()) : (TypeReference)type;
            var backingFieldReference = new FieldReference(backingField.Name, backingField.FieldType, self);

            if (HasAttribute(property, ReactiveAttribute))
            {
                if (property.SetMethod == null)
                {
                    WriteError($"{type.FullName}.{property.Name}: [Reactive] needs a setter.");
                    continue;
                }
                var raise = new GenericInstanceMethod(raiseAndSetIfChanged);
                raise.GenericArguments.Add(self);
                raise.GenericArguments.Add(property.PropertyType);
                Rewrite(property.SetMethod, il =>
                {
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Ldflda, backingFieldReference);
                    il.Emit(OpCodes.Ldarg_1);
                    il.Emit(OpCodes.Ldstr, property.Name);
                    il.Emit(OpCodes.Call, raise);
                    il.Emit(OpCodes.Pop);
                    il.Emit(OpCodes.Ret);
                });
            }
            else
            {
                var fieldType = helperType.MakeGenericInstanceType(property.PropertyType);
                var helperField = new FieldDefinition("$" + property.Name, FieldAttributes.Private, fieldType);
                type.Fields.Add(helperField);
                var helperFieldReference = new FieldReference(helperField.Name, fieldType, self);
                var getValue = new MethodReference(helperValue.Name, helperValue.ReturnType, fieldType) { HasThis = true };
                Rewrite(property.GetMethod, il =>
                {
                    var hasHelper = il.Create(OpCodes.Callvirt, getValue);
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Ldfld, helperFieldReference);
                    il.Emit(OpCodes.Dup);
                    il.Emit(OpCodes.Brtrue, hasHelper);
                    il.Emit(OpCodes.Pop);
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Ldfld, backingFieldReference);
                    il.Emit(OpCodes.Ret);
                    il.Append(hasHelper);
                    il.Emit(OpCodes.Ret);
                });
            }
        }
    }

    static bool HasAttribute(PropertyDefinition property, string attribute) =>
        property.CustomAttributes.Any(x => x.AttributeType.FullName == attribute);

    static void Rewrite(MethodDefinition method, System.Action<ILProcessor> emit)
    {
        method.Body.Instructions.Clear();
        method.Body.ExceptionHandlers.Clear();
        method.Body.Variables.Clear();
        method.DebugInformation.SequencePoints.Clear();
        emit(method.Body.GetILProcessor());
    }

    static bool IsReactiveObject(TypeDefinition type)
    {
        for (var current = type; current != null; current = current.BaseType?.Resolve())
        {
            if (current.Interfaces.Any(x => x.InterfaceType.FullName == "ReactiveUI.IReactiveObject"))
                return true;
        }
        return false;
    }
}
