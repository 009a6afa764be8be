/*
 * Lets interpreted calls to the static WorldBossActivityRewards.Name(string) run the CLR method
 * directly. Register finds the method by its exact parameter list and attaches Name_0 as the
 * redirection.
 */
using System;
using System.Reflection;

using ILRuntime.CLR.Method;
using ILRuntime.CLR.Utils;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    class TorsaVia_WorldBoss_WorldBossActivityRewards_Binding
    {
        public unsafe static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
            MethodBase method;
            Type[] args;
            Type type = typeof(global::TorsaVia.WorldBoss.WorldBossActivityRewards);
            // GetMethod matches this Type array against the parameter list exactly, which picks
            // the overload that takes a single String.
            args = new Type[]{typeof(System.String)};
            method = type.GetMethod("Name", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Name_0);
        }


        static unsafe StackObject* Name_0(ILIntepreter __intp, StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The one argument sits at esp - 1, and the result is written back into that same
            // slot. For example, the id goes in at esp - 1, the name comes out at esp - 1, and esp
            // is returned, so the call takes one slot and gives one back.
            StackObject* __ret = ILIntepreter.Minus(__esp, 1);
            StackObject* ptr_of_this_method;
            ptr_of_this_method = ILIntepreter.Minus(__esp, 1);
            System.String id = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            // The slot's reference is released only after id has been read, because that slot is
            // then reused for the result.
            __intp.Free(ptr_of_this_method);

            var result_of_this_method = global::TorsaVia.WorldBoss.WorldBossActivityRewards.Name(id);

            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }



    }
}
