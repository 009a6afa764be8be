/*
 * Gives interpreted script code native access to FriendApplyReq. That means its string field
 * targetName and its parameterless constructor. Field access is registered twice, once as a boxed
 * getter and setter and once as stack copy and assign handlers. Script code that creates the type
 * with `new` goes through Ctor_0, which builds the object natively and pushes it onto the
 * interpreter stack. Register must run on the AppDomain before either path is used.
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
    unsafe class FriendApplyReq_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            MethodBase method;
            Type[] args;
            Type type = typeof(global::FriendApplyReq);

            FieldInfo field;
            Type[] Params;
            Type arg_ret;


            field = type.GetField("targetName", flag);
            app.RegisterCLRFieldGetter(field, get_targetName_0);
            app.RegisterCLRFieldSetter(field, set_targetName_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_targetName_0, AssignFromStack_targetName_0);


            // The empty args array selects the constructor with no parameters, and only that one
            // is redirected.
            args = new Type[]{};
            method = type.GetConstructor(flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Ctor_0);

        }



        static object get_targetName_0(ref object o)
        {
            return ((global::FriendApplyReq)o).targetName;
        }

        /// <summary>
        /// targetName is pushed as an object reference held in __mStack.
        /// </summary>
        static StackObject* CopyToStack_targetName_0(ref object o, ILIntepreter __intp, StackObject* __ret, AutoList __mStack)
        {
            var result_of_this_method = ((global::FriendApplyReq)o).targetName;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Unboxing is not involved here: v must be null or a string, or the cast throws.
        /// </summary>
        static void set_targetName_0(ref object o, object v)
        {
            ((global::FriendApplyReq)o).targetName = (System.String)v;
        }

        static StackObject* AssignFromStack_targetName_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, AutoList __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The slot's object is resolved and checked against String, then stored into
            // targetName.
            var @targetName = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::FriendApplyReq)o).targetName = @targetName;
            return ptr_of_this_method;
        }

        static StackObject* Ctor_0(ILIntepreter __intp, StackObject* __esp, AutoList __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;

            // The constructor has no arguments, so nothing is popped: __ret is __esp itself and
            // the new object lands in the current top slot.
            StackObject* __ret = ILIntepreter.Minus(__esp, 0);


            var result_of_this_method = new global::FriendApplyReq();

            // PushObject stores the new instance in __mStack and returns the slot after it, so the
            // stack grows by one.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }


    }
}
