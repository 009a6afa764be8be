/*
 * Gives interpreted code a native path to the host's static SaveSigner.Sign(string). Register
 * resolves the overload taking one string and installs Sign_0 as its redirection, and Sign_0 pops
 * that string, calls Sign and leaves the returned object where the argument was.
 */
namespace ILRuntime.Runtime.Generated {
    using System;
    using System.Reflection;
    using ILRuntime.CLR.Method;
    using ILRuntime.CLR.Utils;
    using ILRuntime.Runtime.Enviorment;
    using ILRuntime.Runtime.Intepreter;
    using ILRuntime.Runtime.Stack;
    using TorsaVia;
    using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

    internal class TorsaVia_SaveSigner_Binding {
        public static unsafe void Register(AppDomain app) {
            BindingFlags flag = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.DeclaredOnly;
            MethodBase method;
            Type[] args;
            Type type = typeof(TorsaVia.SaveSigner);
            args = new Type[] { typeof(string) };
            // The lookup matches only a Sign overload with exactly one string parameter, and
            // because of DeclaredOnly only one declared on SaveSigner itself.
            method = type.GetMethod("Sign", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Sign_0);
        }

        static unsafe StackObject* Sign_0(ILIntepreter __intp, StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj) {
            AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            StackObject* __ret = ILIntepreter.Minus(__esp, 1);
            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            // CheckCLRTypes converts the stack value to its CLR form before the cast; a value that
            // is not a string makes the cast throw InvalidCastException.
            string s = (string)typeof(string).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);
            var result_of_this_method = TorsaVia.SaveSigner.Sign(s);
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }
    }
}
