/*
 * Exposes the static Tabs field of WorldBossActivityGuide to interpreted code for reads only.
 * Register attaches a getter and a stack copy callback, and passes null where the assign callback
 * would go.
 */
using System;
using System.Reflection;

using ILRuntime.CLR.Method;
using ILRuntime.CLR.Utils;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    class TorsaVia_WorldBoss_WorldBossActivityGuide_Binding
    {
        public unsafe static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
            FieldInfo field;
            Type[] args;
            Type type = typeof(global::TorsaVia.WorldBoss.WorldBossActivityGuide);
            field = type.GetField("Tabs", flag);
            app.RegisterCLRFieldGetter(field, get_Tabs_0);
            // Because the assign callback is null, interpreted writes to Tabs have no binding
            // here.
            app.RegisterCLRFieldBinding(field, CopyToStack_Tabs_0, null);


        }


        static object get_Tabs_0(ref object o)
        {
            // o is ignored because Tabs is static. The value is read from the type, not from an
            // instance.
            return global::TorsaVia.WorldBoss.WorldBossActivityGuide.Tabs;
        }
        static unsafe StackObject* CopyToStack_Tabs_0(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::TorsaVia.WorldBoss.WorldBossActivityGuide.Tabs;
            // The Tabs value is pushed as an object reference through __mStack.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }



    }
}
