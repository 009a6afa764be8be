// Stand-in for ILRuntime's StackObject and ObjectTypes (ILRuntime is not served by any registry).
// One slot of the interpreter stack as the generated CLR bindings read and write it: a kind, a 32-bit value
// and a second 32-bit word, so that a long or a pointer spans Value and ValueLow.
using ILRuntime.Other;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.Runtime.Intepreter;
using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

namespace ILRuntime.Runtime.Stack
{
    // Kinds from Object on hold their value in the managed stack (Value is the index there).
    public enum ObjectTypes
    {
        Null,
        Integer,
        Long,
        Float,
        StackObjectReference,
        StaticFieldReference,
        Object,
        FieldReference,
        ArrayReference,
    }

    public struct StackObject
    {
        public ObjectTypes ObjectType;
        public int Value;
        public int ValueLow;

        public static unsafe object ToObject(StackObject* esp, AppDomain appdomain, UncheckedList<object> mStack)
        {
            switch (esp->ObjectType)
            {
                case ObjectTypes.Integer:
                    return esp->Value;
                case ObjectTypes.Long:
                    return *(long*)&esp->Value;
                case ObjectTypes.Object:
                    return mStack[esp->Value];
                case ObjectTypes.StackObjectReference:
                    return ToObject(ILIntepreter.ResolveReference(esp), appdomain, mStack);
                case ObjectTypes.ArrayReference:
                    return ((System.Array)mStack[esp->Value]).GetValue(esp->ValueLow);
                case ObjectTypes.FieldReference:
                {
                    object owner = mStack[esp->Value];
                    if (owner is ILTypeInstance instance)
                    {
                        return instance[esp->ValueLow];
                    }
                    return ((CLRType)appdomain.GetType(owner.GetType())).GetFieldValue(esp->ValueLow, owner);
                }
                case ObjectTypes.StaticFieldReference:
                {
                    IType type = appdomain.GetType(esp->Value);
                    if (type is ILType ilType)
                    {
                        return ilType.StaticInstance[esp->ValueLow];
                    }
                    return ((CLRType)type).GetFieldValue(esp->ValueLow, null);
                }
                default:
                    return null;
            }
        }
    }
}
