/*
 * Exposes YierActor's public fields and its parameterless constructor to ILRuntime, so interpreted
 * code can read, write and create actors without reflecting on each access. Register gives the app
 * domain two sets of delegates for each of the nine fields: a boxed getter and setter, and a pair
 * that copies values to and from the interpreter stack. It also redirects the constructor to
 * Ctor_0. The five string fields travel as references held in the interpreter's managed object
 * list, while the four int fields are written straight into stack slots. Every delegate casts its
 * instance argument to YierActor, so it must only be given an actor.
 */
using System;
using System.Reflection;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.CLR.Method;
using ILRuntime.CLR.Utils;
using ILRuntime.Other;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using System.Runtime.CompilerServices;
using ILRuntime.Runtime;
namespace ILRuntime.Runtime.Generated
{
    /// <summary>
    /// Holds no state, only static delegates; it is unsafe because the stack delegates work through
    /// raw StackObject pointers into the interpreter's evaluation stack.
    /// </summary>
    unsafe class YierActor_Binding
    {
        /// <summary>
        /// Looks up each field by name and registers three hooks on it: the object-based getter and
        /// setter, and the copy and assign pair the interpreter uses to move values directly
        /// between stack slots and the field. The name strings must match the declarations exactly,
        /// since GetField returns null for a name it does not find.
        /// </summary>
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // DeclaredOnly limits lookups to members declared on YierActor itself, so a field
            // inherited from a base class would not be found; Public excludes private and internal
            // fields.
            BindingFlags flag = BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            MethodBase method;
            FieldInfo field;
            Type[] args;
            Type type = typeof(global::YierActor);
            field = type.GetField("id", flag);
            app.RegisterCLRFieldGetter(field, get_id_0);
            app.RegisterCLRFieldSetter(field, set_id_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_id_0, AssignFromStack_id_0);
            field = type.GetField("name", flag);
            app.RegisterCLRFieldGetter(field, get_name_1);
            app.RegisterCLRFieldSetter(field, set_name_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_name_1, AssignFromStack_name_1);
            field = type.GetField("kind", flag);
            app.RegisterCLRFieldGetter(field, get_kind_2);
            app.RegisterCLRFieldSetter(field, set_kind_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_kind_2, AssignFromStack_kind_2);
            field = type.GetField("spriteSet", flag);
            app.RegisterCLRFieldGetter(field, get_spriteSet_3);
            app.RegisterCLRFieldSetter(field, set_spriteSet_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_spriteSet_3, AssignFromStack_spriteSet_3);
            field = type.GetField("service", flag);
            app.RegisterCLRFieldGetter(field, get_service_4);
            app.RegisterCLRFieldSetter(field, set_service_4);
            app.RegisterCLRFieldBinding(field, CopyToStack_service_4, AssignFromStack_service_4);
            field = type.GetField("col", flag);
            app.RegisterCLRFieldGetter(field, get_col_5);
            app.RegisterCLRFieldSetter(field, set_col_5);
            app.RegisterCLRFieldBinding(field, CopyToStack_col_5, AssignFromStack_col_5);
            field = type.GetField("row", flag);
            app.RegisterCLRFieldGetter(field, get_row_6);
            app.RegisterCLRFieldSetter(field, set_row_6);
            app.RegisterCLRFieldBinding(field, CopyToStack_row_6, AssignFromStack_row_6);
            field = type.GetField("counterCol", flag);
            app.RegisterCLRFieldGetter(field, get_counterCol_7);
            app.RegisterCLRFieldSetter(field, set_counterCol_7);
            app.RegisterCLRFieldBinding(field, CopyToStack_counterCol_7, AssignFromStack_counterCol_7);
            field = type.GetField("counterRow", flag);
            app.RegisterCLRFieldGetter(field, get_counterRow_8);
            app.RegisterCLRFieldSetter(field, set_counterRow_8);
            app.RegisterCLRFieldBinding(field, CopyToStack_counterRow_8, AssignFromStack_counterRow_8);

            // An empty type array selects the constructor that takes no parameters.
            args = new Type[]{};
            method = type.GetConstructor(flag, null, args, null);
            // After this redirection, interpreted calls to that constructor run Ctor_0 instead of
            // invoking it reflectively.
            app.RegisterCLRMethodRedirection(method, Ctor_0);
        }

        /// <summary>
        /// Boxed access path: a null instance throws NullReferenceException, and an instance of any
        /// other type throws InvalidCastException at the cast.
        /// </summary>
        static object get_id_0(ref object o)
        {
            return ((global::YierActor)o).id;
        }

        /// <summary>
        /// Pushes the current id onto the interpreter stack at __ret. PushObject records the
        /// reference in __mStack and returns the slot after the one it filled, which the caller
        /// uses as the new top.
        /// </summary>
        static unsafe StackObject* CopyToStack_id_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::YierActor)o).id;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// A null v stores a null id; a v that is not a string throws InvalidCastException.
        /// </summary>
        static void set_id_0(ref object o, object v)
        {
            ((global::YierActor)o).id = (System.String)v;
        }

        /// <summary>
        /// Stores the value the interpreter left at ptr_of_this_method into the field. The pointer
        /// is returned unchanged, so popping that slot is left to the caller.
        /// </summary>
        static unsafe StackObject* AssignFromStack_id_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // ToObject rebuilds the value from the slot and __mStack, and CheckCLRTypes checks and
            // converts it against System.String before the cast.
            System.String @value = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::YierActor)o).id = (System.String)@value;
            return ptr_of_this_method;
        }

        static object get_name_1(ref object o)
        {
            return ((global::YierActor)o).name;
        }

        /// <summary>
        /// Same object path as id: name goes onto the stack by reference, not as a primitive slot.
        /// </summary>
        static unsafe StackObject* CopyToStack_name_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::YierActor)o).name;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_name_1(ref object o, object v)
        {
            ((global::YierActor)o).name = (System.String)v;
        }

        static unsafe StackObject* AssignFromStack_name_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.String @value = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::YierActor)o).name = (System.String)@value;
            return ptr_of_this_method;
        }

        static object get_kind_2(ref object o)
        {
            return ((global::YierActor)o).kind;
        }

        static unsafe StackObject* CopyToStack_kind_2(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::YierActor)o).kind;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_kind_2(ref object o, object v)
        {
            ((global::YierActor)o).kind = (System.String)v;
        }

        static unsafe StackObject* AssignFromStack_kind_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.String @value = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::YierActor)o).kind = (System.String)@value;
            return ptr_of_this_method;
        }

        static object get_spriteSet_3(ref object o)
        {
            return ((global::YierActor)o).spriteSet;
        }

        /// <summary>
        /// spriteSet, like the other string fields, is pushed by reference through __mStack.
        /// </summary>
        static unsafe StackObject* CopyToStack_spriteSet_3(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::YierActor)o).spriteSet;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_spriteSet_3(ref object o, object v)
        {
            ((global::YierActor)o).spriteSet = (System.String)v;
        }

        static unsafe StackObject* AssignFromStack_spriteSet_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.String @value = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::YierActor)o).spriteSet = (System.String)@value;
            return ptr_of_this_method;
        }

        static object get_service_4(ref object o)
        {
            return ((global::YierActor)o).service;
        }

        /// <summary>
        /// service is pushed the same way as id and name.
        /// </summary>
        static unsafe StackObject* CopyToStack_service_4(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::YierActor)o).service;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_service_4(ref object o, object v)
        {
            ((global::YierActor)o).service = (System.String)v;
        }

        static unsafe StackObject* AssignFromStack_service_4(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.String @value = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::YierActor)o).service = (System.String)@value;
            return ptr_of_this_method;
        }

        static object get_col_5(ref object o)
        {
            return ((global::YierActor)o).col;
        }

        /// <summary>
        /// Ints bypass __mStack. The slot is tagged Integer and holds the number itself, and __ret
        /// + 1 moves past that one slot. For example, col 7 leaves a slot with ObjectType Integer
        /// and Value 7.
        /// </summary>
        static unsafe StackObject* CopyToStack_col_5(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::YierActor)o).col;
            // The tag tells the interpreter to read Value as a 32-bit integer, not as an index
            // into __mStack.
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// Unboxing needs an exactly boxed Int32: a null v throws NullReferenceException, and a
        /// boxed long or short throws InvalidCastException.
        /// </summary>
        static void set_col_5(ref object o, object v)
        {
            ((global::YierActor)o).col = (System.Int32)v;
        }

        static unsafe StackObject* AssignFromStack_col_5(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Value is taken as it stands, without checking ObjectType, so the caller must have
            // placed an integer in this slot.
            System.Int32 @value = ptr_of_this_method->Value;
            ((global::YierActor)o).col = @value;
            // Returns the same pointer as the string assigners do, so callers handle both kinds of
            // field alike.
            return ptr_of_this_method;
        }

        static object get_row_6(ref object o)
        {
            return ((global::YierActor)o).row;
        }

        /// <summary>
        /// row uses the same one-slot integer layout as col.
        /// </summary>
        static unsafe StackObject* CopyToStack_row_6(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::YierActor)o).row;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        static void set_row_6(ref object o, object v)
        {
            ((global::YierActor)o).row = (System.Int32)v;
        }

        static unsafe StackObject* AssignFromStack_row_6(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Int32 @value = ptr_of_this_method->Value;
            ((global::YierActor)o).row = @value;
            return ptr_of_this_method;
        }

        static object get_counterCol_7(ref object o)
        {
            return ((global::YierActor)o).counterCol;
        }

        /// <summary>
        /// counterCol is written as an Integer slot; for example, 3 becomes Value 3, and the
        /// pointer advances by one.
        /// </summary>
        static unsafe StackObject* CopyToStack_counterCol_7(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::YierActor)o).counterCol;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        static void set_counterCol_7(ref object o, object v)
        {
            ((global::YierActor)o).counterCol = (System.Int32)v;
        }

        static unsafe StackObject* AssignFromStack_counterCol_7(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Int32 @value = ptr_of_this_method->Value;
            ((global::YierActor)o).counterCol = @value;
            return ptr_of_this_method;
        }

        static object get_counterRow_8(ref object o)
        {
            return ((global::YierActor)o).counterRow;
        }

        /// <summary>
        /// counterRow follows the same pattern as the other int fields.
        /// </summary>
        static unsafe StackObject* CopyToStack_counterRow_8(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::YierActor)o).counterRow;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        static void set_counterRow_8(ref object o, object v)
        {
            ((global::YierActor)o).counterRow = (System.Int32)v;
        }

        /// <summary>
        /// Reads Value straight into counterRow and leaves the pointer where it was, as the col
        /// assigner does.
        /// </summary>
        static unsafe StackObject* AssignFromStack_counterRow_8(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            System.Int32 @value = ptr_of_this_method->Value;
            ((global::YierActor)o).counterRow = @value;
            return ptr_of_this_method;
        }

        /// <summary>
        /// Runs in place of interpreted `new YierActor()`; the field initialisers and constructor
        /// body run natively before the object reaches the stack.
        /// </summary>
        static unsafe StackObject* Ctor_0(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The constructor takes no arguments, so Minus with a count of 0 pops nothing, and
            // __ret is __esp itself: the new actor goes into the current top slot.
            StackObject* __ret = ILIntepreter.Minus(__esp, 0);


            var result_of_this_method = new global::YierActor();

            // PushObject stores the new actor in __mStack and returns the slot after __ret, which
            // becomes the interpreter's new stack top.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }


    }
}
