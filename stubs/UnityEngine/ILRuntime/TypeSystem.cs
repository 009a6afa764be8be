// Stand-in for ILRuntime's type system (IType, CLRType, ILType) (ILRuntime is not served by any registry).
// The hot assembly is loaded by .NET itself, so every type an AppDomain hands out is a CLRType over a real
// System.Type; ILType stays for the binding code that tests for it.
using System.Reflection;
using ILRuntime.CLR.Utils;
using ILRuntime.Runtime.Intepreter;
using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

namespace ILRuntime.CLR.TypeSystem
{
    public interface IType
    {
    }

    public class ILType : IType
    {
        public ILType(ILTypeInstance staticInstance)
        {
            StaticInstance = staticInstance;
        }

        public ILTypeInstance StaticInstance { get; }
    }

    // Fields are numbered in declaration order; registered field getters/setters are used when present.
    public class CLRType : IType
    {
        readonly AppDomain domain;
        readonly FieldInfo[] fields;

        public CLRType(System.Type type, AppDomain domain)
        {
            this.domain = domain;
            fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance
                | BindingFlags.Static | BindingFlags.DeclaredOnly);
        }

        public object GetFieldValue(int index, object target)
        {
            FieldInfo field = fields[index];
            if (domain.FieldGetterMap.TryGetValue(field, out var getter))
            {
                return getter(ref target);
            }
            return field.GetValue(target);
        }

        public void SetFieldValue(int index, ref object target, object value)
        {
            FieldInfo field = fields[index];
            value = field.FieldType.CheckCLRTypes(value);
            if (domain.FieldSetterMap.TryGetValue(field, out var setter))
            {
                setter(ref target, value);
            }
            else
            {
                field.SetValue(target, value);
            }
        }

        public void SetStaticFieldValue(int index, object value)
        {
            object none = null;
            SetFieldValue(index, ref none, value);
        }
    }
}
