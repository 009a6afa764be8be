/*
 * Lets interpreted code read the instance property Now on WorldBossClient straight from the CLR
 * object. The handler takes the instance from the top slot, frees that slot, reads Now, and writes
 * the long result into the same slot.
 */
using System;
using System.Reflection;

using ILRuntime.CLR.Method;
using ILRuntime.CLR.Utils;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    class TorsaVia_WorldBoss_WorldBossClient_Binding
    {
        public unsafe static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
            MethodBase method;
            Type[] args;
            Type type = typeof(global::TorsaVia.WorldBoss.WorldBossClient);
            args = new Type[]{};
            method = type.GetMethod("get_Now", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_Now_0);
        }


        static unsafe StackObject* get_Now_0(ILIntepreter __intp, StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The instance occupies esp - 1, and the result overwrites it, so esp is returned: one
            // slot in, one slot out.
            StackObject* __ret = ILIntepreter.Minus(__esp, 1);

            StackObject* ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            // An object in the slot that is not a WorldBossClient makes this cast throw before Now
            // is read.
            var instance_of_this_method = (global::TorsaVia.WorldBoss.WorldBossClient)typeof(global::TorsaVia.WorldBoss.WorldBossClient).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);
            var result_of_this_method = instance_of_this_method.Now;

            // The slot is tagged Long so that it is read back as 64 bits. The value itself is
            // written through a long pointer aimed at Value.
            __ret->ObjectType = ObjectTypes.Long;
            *(long*)&__ret->Value = result_of_this_method;
            return __ret + 1;
        }



    }
}
