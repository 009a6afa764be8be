/*
 * Redirects interpreted calls to two static Physics2D methods straight to the Unity API. Register
 * binds RaycastAll(Vector2, Vector2) and SyncTransforms() by exact signature. Each handler pops
 * its arguments from below __esp and pushes any result in their place.
 */
namespace ILRuntime.Runtime.Generated
{
    using System;
    using ILRuntime.CLR.Utils;

    internal class UnityEngine_Physics2D_Binding
    {
        public static unsafe void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            System.Reflection.BindingFlags flag = System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public;
            System.Reflection.MethodBase method;
            Type[] args;
            Type type = typeof(UnityEngine.Physics2D);
            // Only the RaycastAll overload with two Vector2 parameters is bound; overloads with
            // further parameters are not redirected.
            args = new Type[] { typeof(UnityEngine.Vector2), typeof(UnityEngine.Vector2) };
            method = type.GetMethod("RaycastAll", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, RaycastAll_0);
            args = new Type[] { };
            method = type.GetMethod("SyncTransforms", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, SyncTransforms_1);
        }

        /// <summary>
        /// origin sits at __esp-2 and direction at __esp-1. Both are popped, and the hit array
        /// replaces origin's slot.
        /// </summary>
        unsafe static global::ILRuntime.Runtime.Stack.StackObject* RaycastAll_0(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, global::ILRuntime.Runtime.Stack.StackObject* __esp, global::ILRuntime.Other.UncheckedList<object> __mStack, global::ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::ILRuntime.Runtime.Stack.StackObject* __ret = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);

            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method_1 = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            // Vector2 is a struct, so the IsValueType flag is passed and the cast unboxes the
            // value into a local copy.
            global::UnityEngine.Vector2 direction = (global::UnityEngine.Vector2)typeof(global::UnityEngine.Vector2).CheckCLRTypes(global::ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method_1, __domain, __mStack), global::ILRuntime.CLR.Utils.Extensions.TypeFlags.IsValueType);
            __intp.Free(ptr_of_this_method_1);

            ptr_of_this_method_1 = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 2);
            global::UnityEngine.Vector2 origin = (global::UnityEngine.Vector2)typeof(global::UnityEngine.Vector2).CheckCLRTypes(global::ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method_1, __domain, __mStack), global::ILRuntime.CLR.Utils.Extensions.TypeFlags.IsValueType);
            __intp.Free(ptr_of_this_method_1);


            // The locals are passed in source order (origin, direction), even though they were
            // read from the stack in reverse.
            var result_of_this_method = UnityEngine.Physics2D.RaycastAll(origin, direction);

            return global::ILRuntime.Runtime.Intepreter.ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// No arguments and no result: __ret equals __esp and is returned unchanged, so the stack
        /// is untouched.
        /// </summary>
        unsafe static global::ILRuntime.Runtime.Stack.StackObject* SyncTransforms_1(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, global::ILRuntime.Runtime.Stack.StackObject* __esp, global::ILRuntime.Other.UncheckedList<object> __mStack, global::ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::ILRuntime.Runtime.Stack.StackObject* __ret = global::ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 0);


            UnityEngine.Physics2D.SyncTransforms();

            return __ret;
        }
    }
}
