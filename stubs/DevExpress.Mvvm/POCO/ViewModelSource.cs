// Stand-in for an unserved library, written from its callers: builds view models as run-time subclasses adding notification, commands and services.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using DevExpress.Mvvm.DataAnnotations;

namespace DevExpress.Mvvm.POCO
{
    /// <summary>
    /// Create(() => new T(args) { Initialisers }) runs the same constructor and initialisers on a
    /// subclass of T, built once per T, which
    /// - overrides the setter of each virtual auto-property: an equal value does nothing, otherwise
    ///   On{Name}Changing() runs, the value is stored, PropertyChanged is raised and
    ///   On{Name}Changed() runs (each only where T has that method without parameters); this also
    ///   holds for assignments made by T's own constructor;
    /// - overrides each virtual get-only property of an interface type to return that service from
    ///   the view model's container, searched as its [ServiceProperty] says (PreferLocal without);
    /// - adds a {Name}Command property for each public void method with at most one parameter
    ///   (DelegateCommand or DelegateCommand&lt;P&gt;), with Can{Name} as can-execute where T has it;
    /// - implements INotifyPropertyChanged and ISupportServices where T does not, and
    ///   ISupportParentViewModel / ISupportParameter where T has the object property but not the
    ///   interface.
    /// </summary>
    public static class ViewModelSource
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private const MethodAttributes Implementation = MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.SpecialName;

        private static readonly ModuleBuilder Module = AssemblyBuilder
            .DefineDynamicAssembly(new AssemblyName("POCOViewModels"), AssemblyBuilderAccess.Run)
            .DefineDynamicModule("POCOViewModels");

        private static readonly Dictionary<Type, Type> Subclasses = new Dictionary<Type, Type>();

        public static T Create<T>(Expression<Func<T>> constructorExpression) where T : class
        {
            Type subclass;
            lock (Subclasses)
            {
                if (!Subclasses.TryGetValue(typeof(T), out subclass))
                    Subclasses[typeof(T)] = subclass = Build(typeof(T));
            }
            var init = constructorExpression.Body as MemberInitExpression;
            var newExpression = init?.NewExpression ?? constructorExpression.Body as NewExpression
                ?? throw new ArgumentException("Expected () => new T(...) { ... }.", nameof(constructorExpression));
            var types = newExpression.Constructor.GetParameters().Select(p => p.ParameterType).ToArray();
            Expression created = Expression.New(subclass.GetConstructor(types), newExpression.Arguments);
            if (init != null)
                created = Expression.MemberInit((NewExpression)created, init.Bindings);
            return Expression.Lambda<Func<T>>(created).Compile()();
        }

        private static Type Build(Type type)
        {
            var builder = Module.DefineType($"POCO.{type.Name}_{Subclasses.Count}", TypeAttributes.Public | TypeAttributes.Class, type);
            foreach (var constructor in type.GetConstructors(Members).Where(Visible))
            {
                var parameters = constructor.GetParameters().Select(p => p.ParameterType).ToArray();
                var il = builder.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, parameters).GetILGenerator();
                for (short i = 0; i <= parameters.Length; i++)
                    il.Emit(OpCodes.Ldarg, i);
                il.Emit(OpCodes.Call, constructor);
                il.Emit(OpCodes.Ret);
            }

            MethodInfo raise = typeof(INotifyPropertyChanged).IsAssignableFrom(type)
                ? type.GetMethod("RaisePropertyChanged", Members, new[] { typeof(string) })
                    ?? throw new NotSupportedException($"{type} notifies without a RaisePropertyChanged(string) method.")
                : AddPropertyChanged(builder);
            if (!typeof(ISupportServices).IsAssignableFrom(type))
                AddServiceContainer(builder);
            // DevExpress POCO view models implement ISupportParentViewModel with their own
            // storage; here the interface is added only when T has a public object ParentViewModel
            // property with public get and set.
            AddForwarding(builder, type, typeof(ISupportParentViewModel), nameof(ISupportParentViewModel.ParentViewModel));
            AddForwarding(builder, type, typeof(ISupportParameter), nameof(ISupportParameter.Parameter));

            // No [BindableProperty] attribute is read, so a virtual auto-property cannot be left
            // without notification or tied to other change methods, as DevExpress allows.
            foreach (var property in type.GetProperties(Members).Where(p => p.GetIndexParameters().Length == 0))
            {
                if (property.SetMethod == null && Overridable(property.GetMethod) && property.PropertyType.IsInterface)
                    OverrideService(builder, property);
                else if (Overridable(property.SetMethod) && property.GetMethod != null && Visible(property.GetMethod)
                    && property.DeclaringType.GetField($"<{property.Name}>k__BackingField", Members | BindingFlags.DeclaredOnly) != null)
                    OverrideSetter(builder, type, property, raise);
            }

            var names = new HashSet<string>(type.GetMembers(Members).Select(m => m.Name));
            // No [Command] attribute is read, so a method cannot be excluded, renamed or given
            // another can-execute method, as DevExpress allows.
            foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                var parameters = method.GetParameters().Select(p => p.ParameterType).ToArray();
                // Only void methods become commands here; DevExpress also turns public methods
                // returning Task into AsyncCommand properties, which this stub skips.
                if (method.IsSpecialName || method.ReturnType != typeof(void) || method.DeclaringType == typeof(object) || method.IsGenericMethodDefinition
                    || parameters.Length > 1 || parameters.Any(p => p.IsByRef) || !names.Add(method.Name + "Command"))
                    continue;
                AddCommand(builder, type, method, parameters);
            }
            return builder.CreateType();
        }

        private static bool Visible(MethodBase method) => method.IsPublic || method.IsFamily || method.IsFamilyOrAssembly;

        private static bool Overridable(MethodInfo method) => method != null && method.IsVirtual && !method.IsFinal && Visible(method);

        private static MethodBuilder Override(TypeBuilder builder, MethodInfo method)
        {
            var access = method.IsPublic ? MethodAttributes.Public : MethodAttributes.Family;
            var result = builder.DefineMethod(method.Name, access | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.SpecialName,
                method.ReturnType, method.GetParameters().Select(p => p.ParameterType).ToArray());
            builder.DefineMethodOverride(result, method);
            return result;
        }

        private static MethodInfo AddPropertyChanged(TypeBuilder builder)
        {
            var handlerType = typeof(PropertyChangedEventHandler);
            var field = builder.DefineField("propertyChanged", handlerType, FieldAttributes.Private);
            var propertyChanged = builder.DefineEvent(nameof(INotifyPropertyChanged.PropertyChanged), EventAttributes.None, handlerType);
            foreach (var accessor in new[] { "add", "remove" })
            {
                var method = builder.DefineMethod($"{accessor}_PropertyChanged", MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.SpecialName, null, new[] { handlerType });
                var il = method.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldfld, field);
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Call, typeof(Delegate).GetMethod(accessor == "add" ? nameof(Delegate.Combine) : nameof(Delegate.Remove), new[] { typeof(Delegate), typeof(Delegate) }));
                il.Emit(OpCodes.Castclass, handlerType);
                il.Emit(OpCodes.Stfld, field);
                il.Emit(OpCodes.Ret);
                builder.DefineMethodOverride(method, typeof(INotifyPropertyChanged).GetMethod(method.Name));
                if (accessor == "add")
                    propertyChanged.SetAddOnMethod(method);
                else
                    propertyChanged.SetRemoveOnMethod(method);
            }
            // The generated type does not implement IPOCOViewModel, which DevExpress POCO view
            // models do and its RaisePropertyChanged extension methods rely on.
            builder.AddInterfaceImplementation(typeof(INotifyPropertyChanged));

            var raise = builder.DefineMethod("RaisePropertyChanged", MethodAttributes.Private | MethodAttributes.HideBySig, null, new[] { typeof(string) });
            var code = raise.GetILGenerator();
            var none = code.DefineLabel();
            code.Emit(OpCodes.Ldarg_0);
            code.Emit(OpCodes.Ldfld, field);
            code.Emit(OpCodes.Dup);
            code.Emit(OpCodes.Brfalse_S, none);
            code.Emit(OpCodes.Ldarg_0);
            code.Emit(OpCodes.Ldarg_1);
            code.Emit(OpCodes.Newobj, typeof(PropertyChangedEventArgs).GetConstructor(new[] { typeof(string) }));
            code.Emit(OpCodes.Callvirt, handlerType.GetMethod(nameof(PropertyChangedEventHandler.Invoke)));
            code.Emit(OpCodes.Ret);
            code.MarkLabel(none);
            code.Emit(OpCodes.Pop);
            code.Emit(OpCodes.Ret);
            return raise;
        }

        private static void AddServiceContainer(TypeBuilder builder)
        {
            var field = builder.DefineField("serviceContainer", typeof(IServiceContainer), FieldAttributes.Private);
            var getter = typeof(ISupportServices).GetProperty(nameof(ISupportServices.ServiceContainer)).GetMethod;
            var method = builder.DefineMethod("ISupportServices." + getter.Name, Implementation, typeof(IServiceContainer), Type.EmptyTypes);
            EmitLazy(method.GetILGenerator(), field, il =>
            {
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Newobj, typeof(ServiceContainer).GetConstructor(new[] { typeof(object) }));
            });
            builder.DefineMethodOverride(method, getter);
            builder.AddInterfaceImplementation(typeof(ISupportServices));
        }

        private static void AddForwarding(TypeBuilder builder, Type type, Type contract, string name)
        {
            var property = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
            if (contract.IsAssignableFrom(type) || property?.PropertyType != typeof(object) || property.GetMethod?.IsPublic != true || property.SetMethod?.IsPublic != true)
                return;
            builder.AddInterfaceImplementation(contract);
            var declared = contract.GetProperty(name);
            foreach (var (accessor, target) in new[] { (declared.GetMethod, property.GetMethod), (declared.SetMethod, property.SetMethod) })
            {
                var parameters = accessor.GetParameters().Select(p => p.ParameterType).ToArray();
                var method = builder.DefineMethod(contract.Name + "." + accessor.Name, Implementation, accessor.ReturnType, parameters);
                var il = method.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                if (parameters.Length == 1)
                    il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Callvirt, target);
                il.Emit(OpCodes.Ret);
                builder.DefineMethodOverride(method, accessor);
            }
        }

        private static void OverrideService(TypeBuilder builder, PropertyInfo property)
        {
            var searchMode = property.GetCustomAttribute<ServicePropertyAttribute>()?.SearchMode ?? ServiceSearchMode.PreferLocal;
            var il = Override(builder, property.GetMethod).GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Castclass, typeof(ISupportServices));
            il.Emit(OpCodes.Callvirt, typeof(ISupportServices).GetProperty(nameof(ISupportServices.ServiceContainer)).GetMethod);
            il.Emit(OpCodes.Ldc_I4, (int)searchMode);
            il.Emit(OpCodes.Callvirt, typeof(IServiceContainer).GetMethod(nameof(IServiceContainer.GetService)).MakeGenericMethod(property.PropertyType));
            il.Emit(OpCodes.Ret);
        }

        private static void OverrideSetter(TypeBuilder builder, Type type, PropertyInfo property, MethodInfo raise)
        {
            var comparer = typeof(EqualityComparer<>).MakeGenericType(property.PropertyType);
            var il = Override(builder, property.SetMethod).GetILGenerator();
            var unchanged = il.DefineLabel();
            il.Emit(OpCodes.Call, comparer.GetProperty(nameof(EqualityComparer<object>.Default)).GetMethod);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, property.GetMethod);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Callvirt, comparer.GetMethod(nameof(Equals), BindingFlags.Instance | BindingFlags.Public, new[] { property.PropertyType, property.PropertyType }));
            il.Emit(OpCodes.Brtrue, unchanged);
            EmitCallback(il, type, $"On{property.Name}Changing");
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Call, property.SetMethod);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldstr, property.Name);
            il.Emit(OpCodes.Call, raise);
            EmitCallback(il, type, $"On{property.Name}Changed");
            il.MarkLabel(unchanged);
            il.Emit(OpCodes.Ret);
        }

        private static void EmitCallback(ILGenerator il, Type type, string name)
        {
            // Only parameterless callbacks are found; DevExpress also accepts On{Name}Changed and
            // On{Name}Changing taking one parameter of the property type, the old or new value.
            var callback = type.GetMethod(name, Members, Type.EmptyTypes);
            if (callback == null || !Visible(callback))
                return;
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Callvirt, callback);
            if (callback.ReturnType != typeof(void))
                il.Emit(OpCodes.Pop);
        }

        private static void AddCommand(TypeBuilder builder, Type type, MethodInfo method, Type[] parameters)
        {
            var commandType = parameters.Length == 0 ? typeof(DelegateCommand) : typeof(DelegateCommand<>).MakeGenericType(parameters);
            var actionType = parameters.Length == 0 ? typeof(Action) : typeof(Action<>).MakeGenericType(parameters);
            var canType = parameters.Length == 0 ? typeof(Func<bool>) : typeof(Func<,>).MakeGenericType(parameters[0], typeof(bool));
            var can = type.GetMethod("Can" + method.Name, Members, parameters);
            var field = builder.DefineField(method.Name + "Command", commandType, FieldAttributes.Private);
            var getter = builder.DefineMethod($"get_{method.Name}Command", MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName, commandType, Type.EmptyTypes);
            EmitLazy(getter.GetILGenerator(), field, il =>
            {
                EmitDelegate(il, method, actionType);
                if (can != null && can.ReturnType == typeof(bool) && Visible(can))
                    EmitDelegate(il, can, canType);
                else
                    il.Emit(OpCodes.Ldnull);
                il.Emit(OpCodes.Ldc_I4_1);
                il.Emit(OpCodes.Newobj, commandType.GetConstructor(new[] { actionType, canType, typeof(bool) }));
            });
            builder.DefineProperty(method.Name + "Command", PropertyAttributes.None, commandType, null).SetGetMethod(getter);
        }

        private static void EmitDelegate(ILGenerator il, MethodInfo method, Type delegateType)
        {
            il.Emit(OpCodes.Ldarg_0);
            if (method.IsVirtual && !method.IsFinal)
            {
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldvirtftn, method);
            }
            else
                il.Emit(OpCodes.Ldftn, method);
            il.Emit(OpCodes.Newobj, delegateType.GetConstructor(new[] { typeof(object), typeof(IntPtr) }));
        }

        // Returns the field, first storing in it the value that create pushes when the field is still null.
        private static void EmitLazy(ILGenerator il, FieldInfo field, Action<ILGenerator> create)
        {
            var ready = il.DefineLabel();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, field);
            il.Emit(OpCodes.Brtrue_S, ready);
            il.Emit(OpCodes.Ldarg_0);
            create(il);
            il.Emit(OpCodes.Stfld, field);
            il.MarkLabel(ready);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, field);
            il.Emit(OpCodes.Ret);
        }
    }
}
