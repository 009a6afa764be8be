/*
 * Lets interpreted code read and write the public fields of WbSkinLotteryState: reqId (string),
 * ownerAccountId (long), ownerZone (int) and results (an array of WbSkinLotteryResult). Register
 * finds each field by its exact name and attaches a boxed getter and setter, plus stack copy and
 * assign callbacks. Reference values such as reqId and results travel through the managed object
 * stack. ownerZone sits inline as an Integer. For scripts to build and inspect a complete lottery
 * state, the element type of results needs its own field bindings and array factory as well.
 */
using System;
using System.Reflection;

using ILRuntime.CLR.Method;
using ILRuntime.CLR.Utils;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    partial class TorsaVia_WorldBoss_WbSkinLotteryState_Binding
    {
        public unsafe static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
            FieldInfo field;
            Type[] args;
            Type type = typeof(global::TorsaVia.WorldBoss.WbSkinLotteryState);
            args = new Type[]{};
            field = type.GetField("reqId", flag);
            app.RegisterCLRFieldGetter(field, get_reqId_0);
            app.RegisterCLRFieldSetter(field, set_reqId_0);
            // The copy callback serves interpreted reads of reqId, and the assign callback serves
            // interpreted writes.
            app.RegisterCLRFieldBinding(field, CopyToStack_reqId_0, AssignFromStack_reqId_0);
            field = type.GetField("ownerAccountId", flag);
            app.RegisterCLRFieldGetter(field, get_ownerAccountId_1);
            app.RegisterCLRFieldSetter(field, set_ownerAccountId_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_ownerAccountId_1, AssignFromStack_ownerAccountId_1);
            field = type.GetField("ownerZone", flag);
            app.RegisterCLRFieldGetter(field, get_ownerZone_2);
            app.RegisterCLRFieldSetter(field, set_ownerZone_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_ownerZone_2, AssignFromStack_ownerZone_2);
            field = type.GetField("results", flag);
            app.RegisterCLRFieldGetter(field, get_results_3);
            app.RegisterCLRFieldSetter(field, set_results_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_results_3, AssignFromStack_results_3);


        }


        /// <summary>
        /// Returns the reqId string reference as it is. A null field gives null.
        /// </summary>
        static object get_reqId_0(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbSkinLotteryState)o).reqId;
        }
        static unsafe StackObject* CopyToStack_reqId_0(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbSkinLotteryState)o).reqId;
            // reqId is a reference, so it is pushed through __mStack rather than stored inline in
            // the slot.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        static void set_reqId_0(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbSkinLotteryState)o).reqId = (System.String)v;
        }
        static unsafe StackObject* AssignFromStack_reqId_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The value from the slot passes through CheckCLRTypes for String before the cast. A
            // non-string object throws before the assignment.
            System.String @reqId = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TorsaVia.WorldBoss.WbSkinLotteryState)o).reqId = @reqId;
            return ptr_of_this_method;
        }
        /// <summary>
        /// ownerAccountId is a long, so this getter returns it boxed as Int64.
        /// </summary>
        static object get_ownerAccountId_1(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbSkinLotteryState)o).ownerAccountId;
        }
        /// <summary>
        /// v must be a boxed Int64. For example, (object)5L is accepted, while (object)5, a boxed
        /// int, throws InvalidCastException on unboxing.
        /// </summary>
        static void set_ownerAccountId_1(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbSkinLotteryState)o).ownerAccountId = (System.Int64)v;
        }
        static object get_ownerZone_2(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbSkinLotteryState)o).ownerZone;
        }
        static unsafe StackObject* CopyToStack_ownerZone_2(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbSkinLotteryState)o).ownerZone;
            // ownerZone is an int, so it is written inline and tagged Integer. Exactly one slot is
            // used.
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }
        static void set_ownerZone_2(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbSkinLotteryState)o).ownerZone = (System.Int32)v;
        }
        static unsafe StackObject* AssignFromStack_ownerZone_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The int is taken directly from the slot's Value, with no object lookup.
            System.Int32 @ownerZone = (int)ptr_of_this_method->Value;
            ((global::TorsaVia.WorldBoss.WbSkinLotteryState)o).ownerZone = @ownerZone;
            return ptr_of_this_method;
        }
        static object get_results_3(ref object o)
        {
            // Returns the array reference itself, so element changes made by the caller are
            // visible through this state object.
            return ((global::TorsaVia.WorldBoss.WbSkinLotteryState)o).results;
        }
        static unsafe StackObject* CopyToStack_results_3(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbSkinLotteryState)o).results;
            // The array is pushed by reference. Interpreted code and the CLR object share the same
            // array instance.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        /// <summary>
        /// A null v clears results. A value that is not a WbSkinLotteryResult array makes the cast
        /// throw.
        /// </summary>
        static void set_results_3(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbSkinLotteryState)o).results = (global::TorsaVia.WorldBoss.WbSkinLotteryResult[])v;
        }
        static unsafe StackObject* AssignFromStack_results_3(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // CheckCLRTypes is asked for the array type, so the object in the slot must resolve to
            // a WbSkinLotteryResult array before it is stored.
            global::TorsaVia.WorldBoss.WbSkinLotteryResult[] @results = (global::TorsaVia.WorldBoss.WbSkinLotteryResult[])typeof(global::TorsaVia.WorldBoss.WbSkinLotteryResult[]).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::TorsaVia.WorldBoss.WbSkinLotteryState)o).results = @results;
            return ptr_of_this_method;
        }



    }
}
