/*
 * Exposes the seven fields of WbPendingMutation and its parameterless constructor to code running
 * in the ILRuntime interpreter. Register looks up each field by name and attaches four accessors
 * to it. The boxed getter and setter work on plain objects, while CopyToStack and AssignFromStack
 * move values directly between the field and interpreter stack slots. The string fields pass
 * through the managed object list __mStack, and the two int fields travel as raw Integer slots.
 * Register also redirects the parameterless constructor to Ctor_0, so interpreted code can create
 * instances without reflection. Nothing is bound until Register is called with the AppDomain.
 */
using System;
using System.Reflection;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using ILRuntime.Reflection;
using ILRuntime.CLR.Utils;

namespace ILRuntime.Runtime.Generated
{
    unsafe class TorsaVia_WorldBoss_WbPendingMutation_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // The flags cover static and instance members, public or not. DeclaredOnly keeps the
            // lookup to members declared on WbPendingMutation itself, and a name not found there
            // gives a null FieldInfo.
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            Type torsaVia_WorldBoss_WbPendingMutation = typeof(global::TorsaVia.WorldBoss.WbPendingMutation);
            MethodBase method;
            FieldInfo field;
            Type[] args;
            Type type;
            // Every field is registered in the same order: getter, setter, then the stack
            // copy/assign pair. The numeric suffix on each accessor only tells the fields apart.
            field = torsaVia_WorldBoss_WbPendingMutation.GetField("reqId", flag);
            app.RegisterCLRFieldGetter(field, get_reqId_0);
            app.RegisterCLRFieldSetter(field, set_reqId_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_reqId_0, AssignFromStack_reqId_0);
            field = torsaVia_WorldBoss_WbPendingMutation.GetField("action", flag);
            app.RegisterCLRFieldGetter(field, get_action_1);
            app.RegisterCLRFieldSetter(field, set_action_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_action_1, AssignFromStack_action_1);
            field = torsaVia_WorldBoss_WbPendingMutation.GetField("shadowKey", flag);
            app.RegisterCLRFieldGetter(field, get_shadowKey_2);
            app.RegisterCLRFieldSetter(field, set_shadowKey_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_shadowKey_2, AssignFromStack_shadowKey_2);
            field = torsaVia_WorldBoss_WbPendingMutation.GetField("itemId", flag);
            app.RegisterCLRFieldGetter(field, get_itemId_3);
            app.RegisterCLRFieldSetter(field, set_itemId_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_itemId_3, AssignFromStack_itemId_3);
            field = torsaVia_WorldBoss_WbPendingMutation.GetField("index", flag);
            app.RegisterCLRFieldGetter(field, get_index_4);
            app.RegisterCLRFieldSetter(field, set_index_4);
            app.RegisterCLRFieldBinding(field, CopyToStack_index_4, AssignFromStack_index_4);
            field = torsaVia_WorldBoss_WbPendingMutation.GetField("tier", flag);
            app.RegisterCLRFieldGetter(field, get_tier_5);
            app.RegisterCLRFieldSetter(field, set_tier_5);
            app.RegisterCLRFieldBinding(field, CopyToStack_tier_5, AssignFromStack_tier_5);
            field = torsaVia_WorldBoss_WbPendingMutation.GetField("ticket", flag);
            app.RegisterCLRFieldGetter(field, get_ticket_6);
            app.RegisterCLRFieldSetter(field, set_ticket_6);
            app.RegisterCLRFieldBinding(field, CopyToStack_ticket_6, AssignFromStack_ticket_6);


            // Passing an empty argument array to GetConstructor selects the constructor that takes
            // no parameters.
            args = new Type[]{};
            method = torsaVia_WorldBoss_WbPendingMutation.GetConstructor(flag, null, args, null);
            // With this redirection in place, an interpreted constructor call runs Ctor_0 instead
            // of invoking the constructor through reflection.
            app.RegisterCLRMethodRedirection(method, Ctor_0);

        }


        /// <summary>
        /// The getters return the field as object, so the int fields index and tier come back
        /// boxed.
        /// </summary>
        static object get_reqId_0(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbPendingMutation)o).reqId;
        }

        /// <summary>
        /// reqId is a reference, so it is pushed onto __mStack and the slot refers to it.
        /// PushObject returns the next free slot.
        /// </summary>
        static StackObject* CopyToStack_reqId_0(ref object o, ILIntepreter __intp, StackObject* __ret, Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbPendingMutation)o).reqId;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// A cast to string accepts null, which leaves the field null. Any non-string value throws
        /// InvalidCastException.
        /// </summary>
        static void set_reqId_0(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbPendingMutation)o).reqId = (System.String)v;
        }

        static StackObject* AssignFromStack_reqId_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The object is fetched from __mStack through the slot, converted by CheckCLRTypes to
            // the CLR string type, and then cast. A null reference stays null.
            System.String @reqId = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TorsaVia.WorldBoss.WbPendingMutation)o).reqId = @reqId;
            // The pointer is returned as it was received, since assigning a field leaves nothing
            // on the stack.
            return ptr_of_this_method;
        }

        static object get_action_1(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbPendingMutation)o).action;
        }

        static StackObject* CopyToStack_action_1(ref object o, ILIntepreter __intp, StackObject* __ret, Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbPendingMutation)o).action;
            // action uses the same reference-based push as reqId.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_action_1(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbPendingMutation)o).action = (System.String)v;
        }

        static StackObject* AssignFromStack_action_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The decode follows the same three steps as reqId: ToObject, then CheckCLRTypes, then
            // a string cast.
            System.String @action = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TorsaVia.WorldBoss.WbPendingMutation)o).action = @action;
            return ptr_of_this_method;
        }

        static object get_shadowKey_2(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbPendingMutation)o).shadowKey;
        }

        static StackObject* CopyToStack_shadowKey_2(ref object o, ILIntepreter __intp, StackObject* __ret, Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbPendingMutation)o).shadowKey;
            // shadowKey is pushed by reference like the other string fields.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_shadowKey_2(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbPendingMutation)o).shadowKey = (System.String)v;
        }

        static StackObject* AssignFromStack_shadowKey_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // shadowKey is decoded with the same path as reqId, so a null on the stack assigns
            // null.
            System.String @shadowKey = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TorsaVia.WorldBoss.WbPendingMutation)o).shadowKey = @shadowKey;
            return ptr_of_this_method;
        }

        static object get_itemId_3(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbPendingMutation)o).itemId;
        }

        static StackObject* CopyToStack_itemId_3(ref object o, ILIntepreter __intp, StackObject* __ret, Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbPendingMutation)o).itemId;
            // itemId is handled as a string reference, not as a number, so it goes through
            // __mStack.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_itemId_3(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbPendingMutation)o).itemId = (System.String)v;
        }

        static StackObject* AssignFromStack_itemId_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // itemId is decoded like the other string fields.
            System.String @itemId = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TorsaVia.WorldBoss.WbPendingMutation)o).itemId = @itemId;
            return ptr_of_this_method;
        }

        static object get_index_4(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbPendingMutation)o).index;
        }

        static StackObject* CopyToStack_index_4(ref object o, ILIntepreter __intp, StackObject* __ret, Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbPendingMutation)o).index;
            // index is an int, so it is written straight into the slot tagged Integer, and the
            // method returns __ret + 1. No __mStack entry is involved.
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// This is an unboxing cast, so v must be a boxed Int32. A boxed long or short, or null,
        /// throws rather than widening or defaulting.
        /// </summary>
        static void set_index_4(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbPendingMutation)o).index = (System.Int32)v;
        }

        static StackObject* AssignFromStack_index_4(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The raw Value is read without checking ObjectType, so the slot is assumed to carry
            // an Integer.
            System.Int32 @index = ptr_of_this_method->Value;
            ((global::TorsaVia.WorldBoss.WbPendingMutation)o).index = @index;
            return ptr_of_this_method;
        }

        static object get_tier_5(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbPendingMutation)o).tier;
        }

        static StackObject* CopyToStack_tier_5(ref object o, ILIntepreter __intp, StackObject* __ret, Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbPendingMutation)o).tier;
            // tier is encoded exactly like index: one Integer slot holding the value.
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// tier is set with the same strict unboxing rule as index.
        /// </summary>
        static void set_tier_5(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbPendingMutation)o).tier = (System.Int32)v;
        }

        static StackObject* AssignFromStack_tier_5(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // tier takes the raw slot payload with no range check, so any Int32 is accepted.
            System.Int32 @tier = ptr_of_this_method->Value;
            ((global::TorsaVia.WorldBoss.WbPendingMutation)o).tier = @tier;
            return ptr_of_this_method;
        }

        static object get_ticket_6(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbPendingMutation)o).ticket;
        }

        static StackObject* CopyToStack_ticket_6(ref object o, ILIntepreter __intp, StackObject* __ret, Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbPendingMutation)o).ticket;
            // ticket is a string, so it goes by reference through __mStack.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_ticket_6(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbPendingMutation)o).ticket = (System.String)v;
        }

        static StackObject* AssignFromStack_ticket_6(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // ticket is decoded like the other string fields: ToObject, CheckCLRTypes, then a
            // string cast.
            System.String @ticket = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TorsaVia.WorldBoss.WbPendingMutation)o).ticket = @ticket;
            return ptr_of_this_method;
        }



        /// <summary>
        /// This replaces the parameterless constructor for interpreted code. It builds a
        /// WbPendingMutation and leaves it on the interpreter stack as the call's result.
        /// </summary>
        static StackObject* Ctor_0(ILIntepreter __intp, StackObject* __esp, Other.UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            // Minus steps back one slot per argument. The constructor takes no arguments, so
            // Minus(__esp, 0) is __esp itself, and the result goes into the current top slot.
            StackObject* __ret = ILIntepreter.Minus(__esp, 0);


            // There are no argument slots to read, so the object is built directly.
            var result_of_this_method = new global::TorsaVia.WorldBoss.WbPendingMutation();

            // The new object is stored by reference in __mStack, and the slot after __ret is
            // returned as the new stack top.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }


    }
}
