/*
 * Redirects interpreted subscriptions to the static ServerSelectLogic.OnZoneEnterFailed event. The
 * handler is taken off the interpreter stack, converted to a CLR Action<string, bool>, and added
 * with +=.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using ILRuntime.CLR.Utils;
using ILRuntime.Other;
namespace ILRuntime.Runtime.Generated
{
    unsafe class ServerSelectLogic_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            MethodBase method;
            Type[] args;
            Type type = typeof(global::ServerSelectLogic);
            // GetMethod matches only the add accessor that takes exactly one Action<string, bool>
            // parameter.
            args = new Type[]{typeof(System.Action<System.String, System.Boolean>)};
            method = type.GetMethod("add_OnZoneEnterFailed", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, add_OnZoneEnterFailed_0);

        }


        /// <summary>
        /// Consumes one argument. __ret points at that argument's slot, and because the accessor
        /// returns nothing, returning __ret leaves the stack one slot lower than on entry.
        /// </summary>
        static StackObject* add_OnZoneEnterFailed_0(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            StackObject* __ret = ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            // The IsDelegate flag tells CheckCLRTypes to treat the value as a delegate when
            // adapting it to Action<string, bool>.
            System.Action<System.String, System.Boolean> @value = (System.Action<System.String, System.Boolean>)typeof(System.Action<System.String, System.Boolean>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack), ILRuntime.CLR.Utils.Extensions.TypeFlags.IsDelegate);
            // The argument slot is freed once the handler has been extracted, before the
            // subscription is made.
            __intp.Free(ptr_of_this_method);

            global::ServerSelectLogic.OnZoneEnterFailed += value;
            return __ret;
        }
    }
}
