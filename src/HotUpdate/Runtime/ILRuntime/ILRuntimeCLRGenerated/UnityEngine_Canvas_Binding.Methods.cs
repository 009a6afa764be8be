/*
 * Reads Canvas.scaleFactor for interpreted code: it takes the canvas from the top of the ILRuntime
 * stack and writes the float back into the same slot.
 */
using System;
using ILRuntime.CLR.Utils;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    // The redirection that UnityEngine_Canvas_Binding.Register names and the generated file does not hold.
    internal unsafe partial class UnityEngine_Canvas_Binding
    {
        private static unsafe ILRuntime.Runtime.Stack.StackObject* get_scaleFactor_10(ILRuntime.Runtime.Intepreter.ILIntepreter __intp, ILRuntime.Runtime.Stack.StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, ILRuntime.CLR.Method.CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            ILRuntime.Runtime.Stack.StackObject* ptr_of_this_method;
            // The result slot is the one the instance occupies. One argument comes in and one
            // value goes out, so the stack depth is unchanged.
            ILRuntime.Runtime.Stack.StackObject* __ret = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);

            ptr_of_this_method = ILRuntime.Runtime.Intepreter.ILIntepreter.Minus(__esp, 1);
            UnityEngine.Canvas instance_of_this_method = (UnityEngine.Canvas)typeof(UnityEngine.Canvas).CheckCLRTypes(ILRuntime.Runtime.Stack.StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            // The instance slot is freed before it is overwritten with the float.
            __intp.Free(ptr_of_this_method);

            float result_of_this_method = instance_of_this_method.scaleFactor;

            __ret->ObjectType = ObjectTypes.Float;
            *(float*)&__ret->Value = result_of_this_method;
            // Returns the slot past the result as the new stack top.
            return __ret + 1;
        }
    }
}
