/*
 * Redirects interpreted calls to the parameterless instance methods IsClick and Release on
 * ButtonExtension to direct native calls. Register finds each method by name with an empty
 * argument list and maps it to a handler. The handler pops the instance from the interpreter
 * stack, invokes the method and writes back any result.
 */
namespace ILRuntime.Runtime.Generated
{
    using System;
    using ILRuntime.CLR.Method;
    using ILRuntime.CLR.TypeSystem;
    using ILRuntime.CLR.Utils;
    using ILRuntime.Runtime.Intepreter;
    using ILRuntime.Runtime.Stack;

    unsafe class ButtonExtension_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            System.Reflection.BindingFlags flag = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.DeclaredOnly;
            System.Reflection.MethodBase method;
            System.Type[] args;
            Type type = typeof(global::ButtonExtension);
            args = new Type[]{};
            method = type.GetMethod("IsClick", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, IsClick_0);
            args = new Type[]{};
            method = type.GetMethod("Release", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Release_1);

        }


        /// <summary>
        /// The instance is the only stack argument, so __ret and ptr_of_this_method both point at
        /// esp minus one. Its slot is freed after the object is read and then reused for the bool
        /// result.
        /// </summary>
        static StackObject* IsClick_0(ILIntepreter __intp, StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            StackObject* __ret = ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            global::ButtonExtension instance_of_this_method = (global::ButtonExtension)typeof(global::ButtonExtension).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);


            var result_of_this_method = instance_of_this_method.IsClick();
            // Bools go back as Integer 1 or 0. Returning __ret plus one leaves exactly one slot,
            // the result, where the instance was.
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }

        /// <summary>
        /// Same pop as IsClick, but Release returns nothing, so returning __ret drops the instance
        /// slot and leaves the stack one shorter.
        /// </summary>
        static StackObject* Release_1(ILIntepreter __intp, StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* ptr_of_this_method;
            StackObject* __ret = ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            global::ButtonExtension instance_of_this_method = (global::ButtonExtension)typeof(global::ButtonExtension).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);


            instance_of_this_method.Release();

            return __ret;
        }



    }
}
