/*
 * Redirects calls to the static StoryHelper.GetInstance made from interpreted code. The handler
 * calls the method natively and pushes its return value onto the interpreter stack.
 */
using System;
using System.Reflection;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.CLR.Method;
using ILRuntime.Other;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using System.Runtime.CompilerServices;
using ILRuntime.Runtime;

namespace ILRuntime.Runtime.Generated
{
    unsafe class StoryHelper_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // Static is included here, unlike in the DTO bindings, because GetInstance is a static
            // method.
            BindingFlags flag = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            MethodBase method;
            Type[] args;
            Type type = typeof(global::StoryHelper);

            // An empty argument list selects the GetInstance overload that takes no parameters.
            args = new Type[]{};
            method = type.GetMethod("GetInstance", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, GetInstance_0);
        }


        /// <summary>
        /// Takes no arguments, so __ret equals __esp, and the returned object is pushed at the
        /// current stack top.
        /// </summary>
        static StackObject* GetInstance_0(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* __ret = ILIntepreter.Minus(__esp, 0);

            var result_of_this_method = global::StoryHelper.GetInstance();

            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }



    }
}
