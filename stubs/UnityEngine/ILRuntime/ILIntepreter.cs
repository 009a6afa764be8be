// Stand-in for ILRuntime's ILIntepreter (ILRuntime is not served by any registry).
// There is no IL interpreter here (hot code runs as real .NET code); what is kept is the stack arithmetic
// and the push/free helpers that the generated CLR bindings call on the StackObject slots.
using ILRuntime.Other;
using ILRuntime.Runtime.Stack;
using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

namespace ILRuntime.Runtime.Intepreter
{
    public unsafe class ILIntepreter
    {
        readonly UncheckedList<object> managedStack;

        public ILIntepreter(AppDomain domain, UncheckedList<object> managedStack)
        {
            AppDomain = domain;
            this.managedStack = managedStack;
        }

        public AppDomain AppDomain { get; }

        public static StackObject* Minus(StackObject* a, int b)
        {
            return a - b;
        }

        // A reference slot carries the address of the slot it points to in Value and ValueLow.
        public static StackObject* ResolveReference(StackObject* esp)
        {
            return *(StackObject**)&esp->Value;
        }

        public static StackObject* GetObjectAndResolveReference(StackObject* esp)
        {
            return esp->ObjectType == ObjectTypes.StackObjectReference ? ResolveReference(esp) : esp;
        }

        // Writes obj into the slot: small integers and bools inline, longs over both words, the rest in the managed stack;
        // isBox keeps a primitive as a boxed object in the managed stack.
        public static StackObject* PushObject(StackObject* esp, UncheckedList<object> mStack, object obj, bool isBox = false)
        {
            if (obj == null)
            {
                esp->ObjectType = ObjectTypes.Null;
                esp->Value = -1;
                esp->ValueLow = 0;
            }
            else if (!isBox && obj is bool b)
            {
                esp->ObjectType = ObjectTypes.Integer;
                esp->Value = b ? 1 : 0;
            }
            else if (!isBox && (obj is int || obj is short || obj is ushort || obj is byte || obj is sbyte || obj is char))
            {
                esp->ObjectType = ObjectTypes.Integer;
                esp->Value = System.Convert.ToInt32(obj);
            }
            else if (!isBox && obj is long l)
            {
                esp->ObjectType = ObjectTypes.Long;
                *(long*)&esp->Value = l;
            }
            else
            {
                esp->ObjectType = ObjectTypes.Object;
                esp->Value = mStack.Count;
                mStack.Add(obj);
            }
            return esp + 1;
        }

        // Stores a value into a slot that holds a value type (the target of a ref/out argument).
        public static void UnboxObject(StackObject* esp, object obj, UncheckedList<object> mStack, AppDomain domain)
        {
            PushObject(esp, mStack, obj);
        }

        // Releases the managed-stack entry of a slot once the binding has read it (the top entry only, stack order).
        public void Free(StackObject* esp)
        {
            if (esp->ObjectType >= ObjectTypes.Object && esp->Value == managedStack.Count - 1)
            {
                managedStack.RemoveAt(esp->Value);
            }
            esp->ObjectType = ObjectTypes.Null;
        }
    }

    // Field values of an object whose type lives only in the hot assembly, by field index.
    public class ILTypeInstance
    {
        readonly object[] fields;

        public ILTypeInstance(int fieldCount)
        {
            fields = new object[fieldCount];
        }

        public object this[int index]
        {
            get { return fields[index]; }
            set { fields[index] = value; }
        }
    }
}
