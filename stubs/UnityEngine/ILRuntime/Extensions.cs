// Stand-in for ILRuntime's CLR.Utils.Extensions (ILRuntime is not served by any registry):
// CheckCLRTypes turns a value read off the stack into the CLR type the bound member wants;
// MatchGenericParameters picks the generic method overload that a binding registers.
using System;
using System.Globalization;
using System.Reflection;

namespace ILRuntime.CLR.Utils
{
    public static class Extensions
    {
        [Flags]
        public enum TypeFlags
        {
            Default = 0,
            IsEnum = 1,
            IsValueType = 2,
            IsDelegate = 4,
        }

        // The flags repeat what the Type already says; the conversion reads the Type itself.
        public static object CheckCLRTypes(this Type type, object obj, TypeFlags flags = TypeFlags.Default)
        {
            if (obj == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(obj))
            {
                return obj;
            }
            if (obj is Delegate d && typeof(Delegate).IsAssignableFrom(type))
            {
                return Delegate.CreateDelegate(type, d.Target, d.Method);
            }
            Type core = Nullable.GetUnderlyingType(type) ?? type;
            if (core.IsEnum)
            {
                return obj is string name ? Enum.Parse(core, name) : Enum.ToObject(core, obj);
            }
            if (obj is IConvertible && typeof(IConvertible).IsAssignableFrom(core))
            {
                return Convert.ChangeType(obj, core, CultureInfo.InvariantCulture);
            }
            return obj;
        }

        // True when the generic method definition, made with genericArguments, returns returnType and takes exactly parameters.
        public static bool MatchGenericParameters(this MethodInfo m, Type[] genericArguments, Type returnType, params Type[] parameters)
        {
            if (!m.IsGenericMethodDefinition || m.GetGenericArguments().Length != genericArguments.Length)
            {
                return false;
            }
            MethodInfo made;
            try
            {
                made = m.MakeGenericMethod(genericArguments);
            }
            catch (ArgumentException)
            {
                return false;
            }
            ParameterInfo[] madeParameters = made.GetParameters();
            if (made.ReturnType != returnType || madeParameters.Length != parameters.Length)
            {
                return false;
            }
            for (int i = 0; i < parameters.Length; i++)
            {
                if (madeParameters[i].ParameterType != parameters[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
