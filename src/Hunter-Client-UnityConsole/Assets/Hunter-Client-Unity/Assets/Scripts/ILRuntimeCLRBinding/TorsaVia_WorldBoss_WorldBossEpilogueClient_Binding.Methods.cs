/*
 * Lets interpreted code call WorldBossEpilogueClient's instance Tick(long) and static
 * CanQuery(long) by working on the interpreter stack directly. Tick reads the long from the top
 * slot and the instance from the slot below it, frees the instance slot, calls the method, and
 * returns with both slots popped. CanQuery reads its long, overwrites that same slot with the bool
 * result, and leaves exactly one value on the stack.
 */
using System;

using ILRuntime.CLR.Method;
using ILRuntime.CLR.Utils;
using ILRuntime.Other;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    // The two redirections that Register names (Tick(long), CanQuery(long)) and the generated file does not hold.
    unsafe partial class TorsaVia_WorldBoss_WorldBossEpilogueClient_Binding
    {
        static StackObject* Tick_1(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Tick returns void, so the result pointer is the lower of the two argument slots
            // (instance, then now), which pops both and pushes nothing.
            StackObject* __ret = __esp - 2;
            StackObject* ptr_of_this_method;
            ptr_of_this_method = __esp - 1;
            System.Int64 now = *(long*)&ptr_of_this_method->Value;

            ptr_of_this_method = __esp - 2;
            global::TorsaVia.WorldBoss.WorldBossEpilogueClient instance_of_this_method = (global::TorsaVia.WorldBoss.WorldBossEpilogueClient)typeof(global::TorsaVia.WorldBoss.WorldBossEpilogueClient).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            // Only the object slot is freed; the long argument sits inline in the slot's Value.
            __intp.Free(ptr_of_this_method);

            instance_of_this_method.Tick(now);

            return __ret;
        }

        static StackObject* CanQuery_2(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            StackObject* __ret = __esp - 1;
            StackObject* ptr_of_this_method;
            ptr_of_this_method = __esp - 1;
            System.Int64 now = *(long*)&ptr_of_this_method->Value;

            var result_of_this_method = global::TorsaVia.WorldBoss.WorldBossEpilogueClient.CanQuery(now);

            __ret->ObjectType = ObjectTypes.Integer;
            // The bool goes back as an Integer 1 or 0 written over the argument slot, and
            // returning __ret + 1 leaves that single value on the stack.
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }
    }
}
