/*
 * Redirects interpreted calls to ChatItemClick.Bind, which takes a TMP_Text and an Action of long
 * and string, to a native call. Register looks the overload up by its exact parameter types.
 * Bind_0 pops the instance and both arguments from the interpreter stack before invoking it.
 */
namespace ILRuntime.Runtime.Generated
{
    using System;
    using ILRuntime.CLR.Method;
    using ILRuntime.CLR.TypeSystem;
    using ILRuntime.CLR.Utils;
    using ILRuntime.Runtime.Intepreter;
    using ILRuntime.Runtime.Stack;

    unsafe class ChatItemClick_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            System.Reflection.BindingFlags flag = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.DeclaredOnly;
            System.Reflection.MethodBase method;
            System.Type[] args;
            Type type = typeof(global::ChatItemClick);
            args = new Type[]{typeof(TMPro.TMP_Text), typeof(System.Action<System.Int64, System.String>)};
            method = type.GetMethod("Bind", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Bind_0);

        }


        static StackObject* Bind_0(ILIntepreter __intp, StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            // Three slots are in use, the instance and two arguments, so the return point is esp
            // minus three.
            StackObject* __ret = ILIntepreter.Minus(__esp, 3);

            // Arguments are pushed in order, so the last one, onSelect, sits on top and is read
            // first. The IsDelegate flag lets CheckCLRTypes convert a delegate from the
            // interpreter into a native Action.
            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            System.Action<System.Int64, System.String> @onSelect = (System.Action<System.Int64, System.String>)typeof(System.Action<System.Int64, System.String>).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack), ILRuntime.CLR.Utils.Extensions.TypeFlags.IsDelegate);
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 2);
            TMPro.TMP_Text @selfText = (TMPro.TMP_Text)typeof(TMPro.TMP_Text).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 3);
            global::ChatItemClick instance_of_this_method = (global::ChatItemClick)typeof(global::ChatItemClick).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);


            instance_of_this_method.Bind(@selfText, @onSelect);

            // Bind returns void, so returning the lowest slot pops all three values.
            return __ret;
        }



    }
}
