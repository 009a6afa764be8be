/*
 * Lets interpreted code read and write the two public string fields of GameSceneControl. For each
 * field, Register hooks a boxed getter and setter and a pair of stack helpers into the AppDomain.
 * Strings are reference types, so the helpers move them through the managed object list rather
 * than storing them in the slot. Both fields follow identical code paths, told apart only by the
 * numeric suffix on their helpers.
 */
using System;
using System.Reflection;

using ILRuntime.CLR.Method;
using ILRuntime.CLR.Utils;
using ILRuntime.Other;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    unsafe class GameSceneControl_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // There is no Static flag here, so only instance fields declared directly on
            // GameSceneControl are found.
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public;
            FieldInfo field;
            Type[] args;
            Type type = typeof(global::GameSceneControl);

            field = type.GetField("returnLocId", flag);
            app.RegisterCLRFieldGetter(field, get_returnLocId_0);
            app.RegisterCLRFieldSetter(field, set_returnLocId_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_returnLocId_0, AssignFromStack_returnLocId_0);
            field = type.GetField("returnTpId", flag);
            app.RegisterCLRFieldGetter(field, get_returnTpId_1);
            app.RegisterCLRFieldSetter(field, set_returnTpId_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_returnTpId_1, AssignFromStack_returnTpId_1);


        }



        static object get_returnLocId_0(ref object o)
        {
            return ((global::GameSceneControl)o).returnLocId;
        }
        /// <summary>
        /// The string reference is pushed at __ret, and the next free slot is returned.
        /// </summary>
        static StackObject* CopyToStack_returnLocId_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::GameSceneControl)o).returnLocId;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        /// <summary>
        /// A null v leaves the field null, since casting null to String succeeds; a value of any
        /// other type throws.
        /// </summary>
        static void set_returnLocId_0(ref object o, object v)
        {
            ((global::GameSceneControl)o).returnLocId = (System.String)v;
        }
        static StackObject* AssignFromStack_returnLocId_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
           ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            // The stack value is resolved through the AppDomain, so script-side objects become CLR
            // values, then checked against String before the cast.
            System.String @returnLocId = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::GameSceneControl)o).returnLocId = @returnLocId;
            // The write happens in place on the object, and the pointer handed back is the same
            // slot that held the value.
            return ptr_of_this_method;
        }
        static object get_returnTpId_1(ref object o)
        {
            return ((global::GameSceneControl)o).returnTpId;
        }
        static StackObject* CopyToStack_returnTpId_1(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::GameSceneControl)o).returnTpId;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
        /// <summary>
        /// Same conversion rule as set_returnLocId_0: only strings or null are accepted.
        /// </summary>
        static void set_returnTpId_1(ref object o, object v)
        {
            ((global::GameSceneControl)o).returnTpId = (System.String)v;
        }
        /// <summary>
        /// Mirrors AssignFromStack_returnLocId_0, but writes returnTpId.
        /// </summary>
        static StackObject* AssignFromStack_returnTpId_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
           ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            System.String @returnTpId = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::GameSceneControl)o).returnTpId = @returnTpId;
            return ptr_of_this_method;
        }



    }
}
