/*
 * Gives interpreted scripts direct access to WorldBossOnlineServices. This covers the instance
 * getters Energy, Live, Working, ActivityRulesReady and Shadows, the static getter Current, and
 * the methods TestAction, RefreshCosmetics and RefreshEnergyPoints. Register resolves each one by
 * its accessor or method name and an exact parameter list. Each instance handler finds the
 * receiver in its deepest stack slot and the arguments above it, reads them last to first, and
 * writes the result into the receiver's slot. Bool results are stored inline as the Integer 1 or
 * 0, and all other results go through PushObject.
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
    unsafe class TorsaVia_WorldBoss_WorldBossOnlineServices_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly | BindingFlags.FlattenHierarchy;
            MethodBase method;
            Type[] args;
            Type type = typeof(global::TorsaVia.WorldBoss.WorldBossOnlineServices);
            args = new Type[]{};
            // Properties are reached through their accessor methods, so the lookup uses get_Energy
            // with an empty parameter list; the other getters below follow the same pattern.
            method = type.GetMethod("get_Energy", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_Energy_0);
            args = new Type[]{};
            method = type.GetMethod("get_Live", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_Live_1);
            args = new Type[]{};
            method = type.GetMethod("get_Current", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_Current_2);
            args = new Type[]{};
            method = type.GetMethod("get_Working", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_Working_3);
            // The type order must match the declared parameter order (mode, bossJson, totalDamage,
            // battleDuration, result). If it does not match, GetMethod finds no overload and this
            // entry is not redirected.
            args = new Type[]{typeof(System.String), typeof(System.String), typeof(System.Int32), typeof(System.Int32), typeof(System.String)};
            method = type.GetMethod("TestAction", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, TestAction_4);
            args = new Type[]{};
            method = type.GetMethod("get_ActivityRulesReady", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_ActivityRulesReady_5);
            args = new Type[]{typeof(System.Boolean)};
            method = type.GetMethod("RefreshCosmetics", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, RefreshCosmetics_6);
            args = new Type[]{};
            method = type.GetMethod("RefreshEnergyPoints", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, RefreshEnergyPoints_7);
            args = new Type[]{};
            method = type.GetMethod("get_Shadows", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_Shadows_8);

        }


        /// <summary>
        /// The receiver is the only entry, so whatever Energy returns is handed to PushObject,
        /// which writes it over the receiver's slot.
        /// </summary>
        static StackObject* get_Energy_0(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* __ret = __esp - 1;
            StackObject* ptr_of_this_method;
            ptr_of_this_method = __esp - 1;
            global::TorsaVia.WorldBoss.WorldBossOnlineServices instance_of_this_method = (global::TorsaVia.WorldBoss.WorldBossOnlineServices)typeof(global::TorsaVia.WorldBoss.WorldBossOnlineServices).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            var result_of_this_method = instance_of_this_method.Energy;

            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static StackObject* get_Live_1(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* __ret = __esp - 1;
            StackObject* ptr_of_this_method;
            ptr_of_this_method = __esp - 1;
            global::TorsaVia.WorldBoss.WorldBossOnlineServices instance_of_this_method = (global::TorsaVia.WorldBoss.WorldBossOnlineServices)typeof(global::TorsaVia.WorldBoss.WorldBossOnlineServices).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            var result_of_this_method = instance_of_this_method.Live;

            // Live is a bool, so it is written inline as the Integer 1 or 0 in the receiver's
            // slot, and the handler returns the slot just past it.
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }

        static StackObject* get_Current_2(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Current is static and takes no arguments, so __esp - 0 means nothing is consumed and
            // the result is pushed onto a new slot, growing the stack by one.
            StackObject* __ret = __esp - 0;

            var result_of_this_method = global::TorsaVia.WorldBoss.WorldBossOnlineServices.Current;

            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static StackObject* get_Working_3(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* __ret = __esp - 1;
            StackObject* ptr_of_this_method;
            ptr_of_this_method = __esp - 1;
            global::TorsaVia.WorldBoss.WorldBossOnlineServices instance_of_this_method = (global::TorsaVia.WorldBoss.WorldBossOnlineServices)typeof(global::TorsaVia.WorldBoss.WorldBossOnlineServices).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            var result_of_this_method = instance_of_this_method.Working;

            // Same inline bool encoding as Live: true becomes 1, false becomes 0.
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }

        static StackObject* TestAction_4(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The call uses six slots: the receiver plus five arguments. Working down from the
            // top, __esp - 1 holds result, -2 battleDuration, -3 totalDamage, -4 bossJson, -5 mode
            // and -6 the instance, and the return value lands in that last slot.
            StackObject* __ret = __esp - 6;
            StackObject* ptr_of_this_method;
            ptr_of_this_method = __esp - 1;
            System.String result = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = __esp - 2;
            // Int32 arguments are read directly from Value and hold no managed reference, so
            // unlike the string arguments they need no Free.
            System.Int32 battleDuration = ptr_of_this_method->Value;

            ptr_of_this_method = __esp - 3;
            System.Int32 totalDamage = ptr_of_this_method->Value;

            ptr_of_this_method = __esp - 4;
            System.String bossJson = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = __esp - 5;
            System.String mode = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = __esp - 6;
            global::TorsaVia.WorldBoss.WorldBossOnlineServices instance_of_this_method = (global::TorsaVia.WorldBoss.WorldBossOnlineServices)typeof(global::TorsaVia.WorldBoss.WorldBossOnlineServices).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            // The arguments were read last to first but are passed here in their declared order.
            var result_of_this_method = instance_of_this_method.TestAction(mode, bossJson, totalDamage, battleDuration, result);

            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// The ActivityRulesReady flag is returned as the Integer 1 or 0 in place of the receiver.
        /// </summary>
        static StackObject* get_ActivityRulesReady_5(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* __ret = __esp - 1;
            StackObject* ptr_of_this_method;
            ptr_of_this_method = __esp - 1;
            global::TorsaVia.WorldBoss.WorldBossOnlineServices instance_of_this_method = (global::TorsaVia.WorldBoss.WorldBossOnlineServices)typeof(global::TorsaVia.WorldBoss.WorldBossOnlineServices).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            var result_of_this_method = instance_of_this_method.ActivityRulesReady;

            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }

        static StackObject* RefreshCosmetics_6(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Two slots are used: force at __esp - 1 and the receiver at __esp - 2, which becomes
            // the return slot.
            StackObject* __ret = __esp - 2;
            StackObject* ptr_of_this_method;
            ptr_of_this_method = __esp - 1;
            // A bool argument arrives as an integer; only exactly 1 counts as true, and any other
            // stored value reads as false.
            System.Boolean force = ptr_of_this_method->Value == 1;
            ptr_of_this_method = __esp - 2;
            global::TorsaVia.WorldBoss.WorldBossOnlineServices instance_of_this_method = (global::TorsaVia.WorldBoss.WorldBossOnlineServices)typeof(global::TorsaVia.WorldBoss.WorldBossOnlineServices).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            var result_of_this_method = instance_of_this_method.RefreshCosmetics(force);

            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static StackObject* RefreshEnergyPoints_7(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // RefreshEnergyPoints has no parameters, so the receiver at __esp - 1 is the only
            // entry and its slot receives the return value.
            StackObject* __ret = __esp - 1;
            StackObject* ptr_of_this_method;
            ptr_of_this_method = __esp - 1;
            global::TorsaVia.WorldBoss.WorldBossOnlineServices instance_of_this_method = (global::TorsaVia.WorldBoss.WorldBossOnlineServices)typeof(global::TorsaVia.WorldBoss.WorldBossOnlineServices).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            var result_of_this_method = instance_of_this_method.RefreshEnergyPoints();

            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static StackObject* get_Shadows_8(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The Shadows getter uses the same single-slot pattern, and its value is passed to
            // PushObject, which stores it in the receiver's slot.
            StackObject* __ret = __esp - 1;
            StackObject* ptr_of_this_method;
            ptr_of_this_method = __esp - 1;
            global::TorsaVia.WorldBoss.WorldBossOnlineServices instance_of_this_method = (global::TorsaVia.WorldBoss.WorldBossOnlineServices)typeof(global::TorsaVia.WorldBoss.WorldBossOnlineServices).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            var result_of_this_method = instance_of_this_method.Shadows;

            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }



    }
}
