/*
 * Gives interpreted script code native access to FriendHandleReq. That means its fields targetId
 * and action and its parameterless constructor. Register attaches a boxed getter and setter and a
 * stack copy and assign pair to each field. It then redirects the no-argument constructor to
 * Ctor_0. The int field action moves through a slot's Value directly, and targetId is read and
 * written as a long. Register must be called on the AppDomain before script code creates or
 * accesses the type.
 */
using System;
using System.Reflection;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using ILRuntime.Reflection;
using ILRuntime.CLR.Utils;
using AutoList = ILRuntime.Other.UncheckedList<object>;

namespace ILRuntime.Runtime.Generated
{
    unsafe partial class FriendHandleReq_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            MethodBase method;
            Type[] args;
            Type type = typeof(global::FriendHandleReq);

            FieldInfo field;
            Type[] Params;
            Type arg_ret;


            field = type.GetField("targetId", flag);
            app.RegisterCLRFieldGetter(field, get_targetId_0);
            app.RegisterCLRFieldSetter(field, set_targetId_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_targetId_0, AssignFromStack_targetId_0);

            field = type.GetField("action", flag);
            app.RegisterCLRFieldGetter(field, get_action_1);
            app.RegisterCLRFieldSetter(field, set_action_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_action_1, AssignFromStack_action_1);


            // An empty parameter list picks the parameterless constructor. Other constructors keep
            // the default handling.
            args = new Type[]{};
            method = type.GetConstructor(flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Ctor_0);

        }



        /// <summary>
        /// targetId is returned as a boxed long.
        /// </summary>
        static object get_targetId_0(ref object o)
        {
            return ((global::FriendHandleReq)o).targetId;
        }


        /// <summary>
        /// Unboxing needs an exact Int64, so a boxed int throws InvalidCastException.
        /// </summary>
        static void set_targetId_0(ref object o, object v)
        {
            ((global::FriendHandleReq)o).targetId = (System.Int64)v;
        }

        static object get_action_1(ref object o)
        {
            return ((global::FriendHandleReq)o).action;
        }

        /// <summary>
        /// action is written as an Integer slot value, and the pointer to the next slot is
        /// returned.
        /// </summary>
        static StackObject* CopyToStack_action_1(ref object o, ILIntepreter __intp, StackObject* __ret, AutoList __mStack)
        {
            var result_of_this_method = ((global::FriendHandleReq)o).action;
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        static void set_action_1(ref object o, object v)
        {
            ((global::FriendHandleReq)o).action = (System.Int32)v;
        }

        static StackObject* AssignFromStack_action_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, AutoList __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The slot's Value becomes action directly. No object lookup is needed for an int.
            var @action = ptr_of_this_method->Value;
            ((global::FriendHandleReq)o).action = @action;
            return ptr_of_this_method;
        }

        /// <summary>
        /// No arguments are read, so __ret equals __esp. The new instance is pushed there, which
        /// leaves the stack one slot taller.
        /// </summary>
        static StackObject* Ctor_0(ILIntepreter __intp, StackObject* __esp, AutoList __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            StackObject* __ret = ILIntepreter.Minus(__esp, 0);


            var result_of_this_method = new global::FriendHandleReq();

            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }


    }
}
