/*
 * Sends interpreter calls to the two static methods of WorldBossFailureEffects, Active and Clear,
 * through direct handlers. The int argument to Active is read straight from its stack slot, and
 * its bool result is written back as the Integer 1 or 0. Clear takes no arguments and returns
 * nothing, so it leaves the stack unchanged.
 */
using System;
using System.Reflection;

using ILRuntime.CLR.Method;
using ILRuntime.CLR.Utils;
using ILRuntime.Other;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    unsafe class TorsaVia_WorldBoss_WorldBossFailureEffects_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly | BindingFlags.FlattenHierarchy;
            MethodBase method;
            Type[] args;
            Type type = typeof(global::TorsaVia.WorldBoss.WorldBossFailureEffects);
            args = new Type[]{typeof(System.Int32)};
            method = type.GetMethod("Active", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Active_0);
            args = new Type[]{};
            method = type.GetMethod("Clear", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Clear_1);


        }


        static StackObject* Active_0(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* __ret = __esp - 1;
            StackObject* ptr_of_this_method;
            ptr_of_this_method = __esp - 1;
            // An Int32 is kept inline in the slot's Value, so no managed object is involved and no
            // Free is needed.
            System.Int32 taskState = ptr_of_this_method->Value;


            var result_of_this_method = global::TorsaVia.WorldBoss.WorldBossFailureEffects.Active(taskState);
            // A bool is stored as the Integer 1 or 0, and returning __ret + 1 marks one slot as
            // filled: one argument in, one result out.
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }

        static StackObject* Clear_1(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // With no arguments and no result, __esp - 0 leaves the stack position unchanged, and
            // returning __ret pushes nothing.
            StackObject* __ret = __esp - 0;
            global::TorsaVia.WorldBoss.WorldBossFailureEffects.Clear();
            return __ret;
        }



    }
}
