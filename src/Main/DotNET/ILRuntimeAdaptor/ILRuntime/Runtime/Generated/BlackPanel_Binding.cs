/*
 * Lets interpreted scripts call the static BlackPanel.GetInstance natively. Register swaps the
 * interpreter's call to that method for GetInstance_0, which calls it and pushes the result onto
 * the interpreter stack.
 */
namespace ILRuntime.Runtime.Generated
{
    using System;
    using ILRuntime.CLR.Method;
    using ILRuntime.CLR.TypeSystem;
    using ILRuntime.Runtime.Intepreter;
    using ILRuntime.Runtime.Stack;

    unsafe class BlackPanel_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            System.Reflection.BindingFlags flag = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.DeclaredOnly;
            System.Reflection.MethodBase method;
            System.Type[] args;
            Type type = typeof(global::BlackPanel);
            args = new Type[]{};
            method = type.GetMethod("GetInstance", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, GetInstance_0);

        }

        /// <summary>
        /// The method takes no arguments, so Minus by zero leaves the result slot at the current
        /// top. PushObject stores the returned instance there and returns the slot after it.
        /// </summary>
        static unsafe StackObject* GetInstance_0(ILIntepreter __intp, StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* __ret = ILIntepreter.Minus(__esp, 0);

            var result_of_this_method = global::BlackPanel.GetInstance();
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }



    }
}
