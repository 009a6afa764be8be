/*
 * Routes script calls to the static EquipmentIdAdopter.Apply(string) into a native handler instead
 * of reflection. Register finds the overload by its exact single string parameter and installs
 * Apply_0 as its redirection. Apply_0 pops the one argument, calls Apply and pushes nothing back.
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
    unsafe class EquipmentIdAdopter_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            Type[] args;
            Type type = typeof(global::EquipmentIdAdopter);
            args = new Type[]{typeof(System.String)};
            // The args array picks the overload taking one String. Apply overloads with other
            // parameter lists are not redirected.
            MethodBase method = type.GetMethod("Apply", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Apply_0);

        }


        static StackObject* Apply_0(ILIntepreter __intp, StackObject* __esp, AutoList __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            // The single argument sits just below __esp. Since Apply returns void, __ret starts at
            // that same slot, and the call shrinks the stack by one.
            StackObject* __ret = ILIntepreter.Minus(__esp, 1);
            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            System.String @equipmentKey = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            // The argument slot is freed once the string has been read, before Apply runs.
            __intp.Free(ptr_of_this_method);

            global::EquipmentIdAdopter.Apply(@equipmentKey);
            // Nothing is written at __ret, so __esp minus one becomes the new stack top.
            return __ret;
        }



    }
}
