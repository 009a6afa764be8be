/*
 * Registers a redirection so that interpreted calls to GridLayout.WorldToCell(Vector3) run a
 * handler working directly on the ILRuntime stack. Register must run on the AppDomain before such
 * calls execute.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ILRuntime.CLR.Utils;

namespace ILRuntime.Runtime.Generated
{
    unsafe class UnityEngine_GridLayout_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // DeclaredOnly restricts the lookup to members declared on GridLayout itself.
            // Including both Instance and Static lets one flag set match either kind.
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;

            MethodBase method;
            Type[] args;
            Type type = typeof(UnityEngine.GridLayout);
            args = new Type[] { typeof(UnityEngine.Vector3) };
            method = type.GetMethod("WorldToCell", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, WorldToCell_0);

        }

        private static unsafe ILRuntime.Runtime.Stack.StackObject* WorldToCell_0(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;
            // This call consumes two slots, the instance and the position. The result is therefore
            // written where the instance sat, two below the top.
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);


            // Arguments are read last-first: the position is on top with the instance beneath it.
            // Each slot is freed once its value is copied out.
            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            UnityEngine.Vector3 @position = (UnityEngine.Vector3)typeof(UnityEngine.Vector3).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack), ILRuntime.CLR.Utils.Extensions.TypeFlags.IsValueType);
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);
            UnityEngine.GridLayout instance_of_this_method = (UnityEngine.GridLayout)typeof(UnityEngine.GridLayout).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack), ILRuntime.CLR.Utils.Extensions.TypeFlags.Default);
            __intp.Free(ptr_of_this_method);

            var result_of_this_method = instance_of_this_method.WorldToCell(@position);

            // PushObject stores the cell result at __ret and returns the new stack top to the
            // interpreter.
            return ILRuntime.Runtime.Intepreter.ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }



    }
}
