/*
 * Redirects interpreted calls to the static Input.GetKeyDown(KeyCode) to a handler that takes the
 * key from the ILRuntime stack. The handler writes the boolean answer straight into a stack slot.
 * Register must run on the AppDomain before the redirection applies.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ILRuntime.CLR.Utils;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    unsafe class UnityEngine_Input_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;

            MethodBase method;
            Type[] args;
            Type type = typeof(UnityEngine.Input);
            args = new Type[] { typeof(UnityEngine.KeyCode) };
            method = type.GetMethod("GetKeyDown", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, GetKeyDown_0);

        }

        private static unsafe ILRuntime.Runtime.Stack.StackObject* GetKeyDown_0(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;
            // A static call with one argument consumes one slot, so the result replaces the key at
            // esp minus one.
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            // The conversion check treats KeyCode as both an enum and a value type.
            UnityEngine.KeyCode @key = (UnityEngine.KeyCode)typeof(UnityEngine.KeyCode).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack), ILRuntime.CLR.Utils.Extensions.TypeFlags.IsEnum | ILRuntime.CLR.Utils.Extensions.TypeFlags.IsValueType);
            __intp.Free(ptr_of_this_method);


            var result_of_this_method = UnityEngine.Input.GetKeyDown(@key);

            // The bool is stored as an Integer slot, with true as 1 and false as 0. __ret + 1 is
            // then handed back as the new stack top.
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method == true ? 1 : 0;
            return __ret + 1;
        }



    }
}
