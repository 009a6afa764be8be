// Stand-in for ILRuntime's AppDomain (ILRuntime is not served by any registry). The hot-update DLL is loaded
// with .NET's own loader and Invoke calls its methods by reflection (no IL interpreter); the registrations of
// the generated bindings are kept in maps that can be read back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.CLR.Utils;

namespace ILRuntime.Runtime.Enviorment
{
    public class AppDomain
    {
        readonly List<Assembly> assemblies = new List<Assembly>();
        HotLoadContext loadContext;
        bool disposed;
        readonly Dictionary<MethodBase, CLRRedirectionDelegate> redirections = new Dictionary<MethodBase, CLRRedirectionDelegate>();
        readonly Dictionary<FieldInfo, CLRFieldGetterDelegate> fieldGetters = new Dictionary<FieldInfo, CLRFieldGetterDelegate>();
        readonly Dictionary<FieldInfo, CLRFieldSetterDelegate> fieldSetters = new Dictionary<FieldInfo, CLRFieldSetterDelegate>();
        readonly Dictionary<FieldInfo, (CLRFieldBindingDelegate CopyToStack, CLRFieldBindingDelegate AssignFromStack)> fieldBindings
            = new Dictionary<FieldInfo, (CLRFieldBindingDelegate, CLRFieldBindingDelegate)>();
        readonly Dictionary<Type, CLRCreateDefaultInstanceDelegate> defaultInstanceCreators = new Dictionary<Type, CLRCreateDefaultInstanceDelegate>();
        readonly Dictionary<Type, CLRCreateArrayInstanceDelegate> arrayInstanceCreators = new Dictionary<Type, CLRCreateArrayInstanceDelegate>();
        readonly Dictionary<Type, IType> typesByClr = new Dictionary<Type, IType>();
        readonly Dictionary<int, IType> typesByHash = new Dictionary<int, IType>();

        /// <summary>
        /// The JIT flags are ignored because nothing is interpreted or compiled here. ILRuntime's
        /// domain picks its JIT mode from them.
        /// </summary>
        public AppDomain(ILRuntimeJITFlags flags)
        {
        }

        public DelegateManager DelegateManager { get; } = new DelegateManager();

        public IReadOnlyList<Assembly> LoadedAssemblies => assemblies;
        public IReadOnlyDictionary<MethodBase, CLRRedirectionDelegate> RedirectMap => redirections;
        public IReadOnlyDictionary<FieldInfo, CLRFieldGetterDelegate> FieldGetterMap => fieldGetters;
        public IReadOnlyDictionary<FieldInfo, CLRFieldSetterDelegate> FieldSetterMap => fieldSetters;
        public IReadOnlyDictionary<FieldInfo, (CLRFieldBindingDelegate CopyToStack, CLRFieldBindingDelegate AssignFromStack)> FieldBindingMap => fieldBindings;
        public IReadOnlyDictionary<Type, CLRCreateDefaultInstanceDelegate> CreateDefaultInstanceMap => defaultInstanceCreators;
        public IReadOnlyDictionary<Type, CLRCreateArrayInstanceDelegate> CreateArrayInstanceMap => arrayInstanceCreators;

        public void LoadAssembly(Stream stream)
        {
            CheckAlive();
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            bytes.Position = 0;
            loadContext ??= new HotLoadContext();
            assemblies.Add(loadContext.LoadFromStream(bytes));
        }

        // Finds the method by name in the loaded assemblies (static, or instance when an instance is given),
        // picks the overload whose parameters the arguments convert to, calls it and returns its result.
        public object Invoke(string type, string method, object instance, params object[] p)
        {
            CheckAlive();
            Type target = FindLoadedType(type) ?? throw new TypeLoadException("No type " + type + " in the loaded hot-update assembly.");
            object[] args = p ?? Array.Empty<object>();
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy
                | (instance != null ? BindingFlags.Instance : 0);
            foreach (MethodInfo candidate in target.GetMethods(flags))
            {
                if (candidate.Name == method && !candidate.ContainsGenericParameters
                    && TryConvertArguments(candidate.GetParameters(), args, out object[] converted))
                {
                    return candidate.Invoke(candidate.IsStatic ? null : instance, BindingFlags.DoNotWrapExceptions, null, converted, null);
                }
            }
            throw new MissingMethodException(type, method);
        }

        /// <summary>
        /// Every type, hot-update ones included, is wrapped as a CLRType, since the hot assembly
        /// runs as ordinary .NET code. ILRuntime describes hot-update types with its own ILType
        /// instead.
        /// </summary>
        public IType GetType(Type t)
        {
            if (!typesByClr.TryGetValue(t, out IType result))
            {
                result = new CLRType(t, this);
                typesByClr[t] = result;
                typesByHash[result.GetHashCode()] = result;
            }
            return result;
        }

        // Types are also known by the hash code of their IType (what a StaticFieldReference slot carries).
        public IType GetType(int hash)
        {
            typesByHash.TryGetValue(hash, out IType result);
            return result;
        }

        /// <summary>
        /// This and the other Register methods only record entries for the read-back maps, and
        /// Invoke calls methods by reflection without consulting any of them. ILRuntime's
        /// interpreter runs a registered redirection in place of the CLR method.
        /// </summary>
        public void RegisterCLRMethodRedirection(MethodBase mi, CLRRedirectionDelegate func)
        {
            if (mi != null)
            {
                redirections[mi] = func;
            }
        }

        public void RegisterCLRFieldGetter(FieldInfo f, CLRFieldGetterDelegate getter)
        {
            if (f != null)
            {
                fieldGetters[f] = getter;
            }
        }

        public void RegisterCLRFieldSetter(FieldInfo f, CLRFieldSetterDelegate setter)
        {
            if (f != null)
            {
                fieldSetters[f] = setter;
            }
        }

        public void RegisterCLRFieldBinding(FieldInfo f, CLRFieldBindingDelegate copyToStack, CLRFieldBindingDelegate assignFromStack)
        {
            if (f != null)
            {
                fieldBindings[f] = (copyToStack, assignFromStack);
            }
        }

        public void RegisterCLRCreateDefaultInstance(Type t, CLRCreateDefaultInstanceDelegate createDefaultInstance)
        {
            defaultInstanceCreators[t] = createDefaultInstance;
        }

        public void RegisterCLRCreateArrayInstance(Type t, CLRCreateArrayInstanceDelegate createArray)
        {
            arrayInstanceCreators[t] = createArray;
        }

        // The loaded assemblies cannot be unloaded (their types may be in use); the domain lets go of them.
        public void Dispose()
        {
            disposed = true;
            assemblies.Clear();
            loadContext = null;
        }

        void CheckAlive()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(AppDomain));
            }
        }

        Type FindLoadedType(string name)
        {
            foreach (Assembly assembly in assemblies)
            {
                Type t = assembly.GetType(name);
                if (t != null)
                {
                    return t;
                }
            }
            return null;
        }

        // Missing trailing arguments are filled from optional parameters; an argument that does not convert rejects the overload.
        static bool TryConvertArguments(ParameterInfo[] parameters, object[] args, out object[] converted)
        {
            converted = new object[parameters.Length];
            if (args.Length > parameters.Length)
            {
                return false;
            }
            for (int i = 0; i < parameters.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                if (i >= args.Length)
                {
                    if (!parameters[i].HasDefaultValue)
                    {
                        return false;
                    }
                    converted[i] = parameters[i].DefaultValue;
                    continue;
                }
                try
                {
                    converted[i] = type.CheckCLRTypes(args[i]);
                }
                catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException || ex is ArgumentException)
                {
                    return false;
                }
                if (converted[i] != null && !type.IsInstanceOfType(converted[i]))
                {
                    return false;
                }
            }
            return true;
        }

        // Resolves the hot assembly's references (the game assembly, the engine stand-in...) to the assemblies already loaded.
        sealed class HotLoadContext : AssemblyLoadContext
        {
            public HotLoadContext() : base("ILRuntime.AppDomain")
            {
            }

            protected override Assembly Load(AssemblyName name)
            {
                foreach (Assembly loaded in System.AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (AssemblyName.ReferenceMatchesDefinition(name, loaded.GetName()))
                    {
                        return loaded;
                    }
                }
                return null;
            }
        }
    }
}
