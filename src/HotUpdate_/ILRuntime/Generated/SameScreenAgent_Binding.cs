/*
 * Redirects interpreted calls to the static getter of SameScreenAgent.Instance to a compiled
 * method. That method reads the property and pushes the resulting object onto the interpreter
 * stack.
 */
using System;
using System.Reflection;
using ILRuntime.Reflection;
using ILRuntime.CLR.Method;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using ILRuntime.Other;

namespace ILRuntime.Runtime.Generated
{
    unsafe class SameScreenAgent_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            MethodBase method;
            Type[] args;
            Type type = typeof(global::SameScreenAgent);
            args = new Type[]{};
            // get_Instance is the accessor method the C# compiler emits for the Instance property,
            // and the empty args array selects its parameterless form.
            method = type.GetMethod("get_Instance", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_Instance_0);
        }


        static StackObject* get_Instance_0(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The offset is 0 because the getter takes no arguments, so the result goes in the
            // slot at the current stack top.
            StackObject* __ret = ILIntepreter.Minus(__esp, 0);

            var result_of_this_method = global::SameScreenAgent.Instance;

            // PushObject writes the result at __ret and returns the pointer just past it.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
    }
}
