/*
 * Redirects interpreted calls to the static ActorNameLookup.Of(string) into a direct native call.
 * Register finds the one-string overload and registers Of_0, which reads the argument off the
 * interpreter stack, calls the method and pushes the result.
 */
using System;
using System.Reflection;
using ILRuntime.CLR.Method;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.CLR.Utils;
using ILRuntime.Other;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using ILRuntime.Reflection;
using ILRuntime.Runtime.Generated;

namespace ILRuntime.Runtime.Generated
{
    unsafe class ActorNameLookup_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            MethodBase method;
            Type[] args;
            Type type = typeof(global::ActorNameLookup);
            args = new Type[]{typeof(System.String)};
            method = type.GetMethod("Of", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Of_0);
        }


        static StackObject* Of_0(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            // The single argument sits in the slot just below esp, and the result is written back
            // into that same slot, so it replaces the argument.
            StackObject* __ret = ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            System.String @roleId = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            // The argument slot is freed after its value is read, so the result can be pushed over
            // it.
            __intp.Free(ptr_of_this_method);
            var result_of_this_method = global::ActorNameLookup.Of(@roleId);
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }



    }
}
