/*
 * Lets interpreted code call two static members of WorldBossBattle directly: the getter of the
 * Active property, and Finish(BattleManager, bool, bool, string). Each handler reads its arguments
 * from the interpreter stack, starting with the last one and working down. It frees the slots that
 * hold objects, calls the CLR member, and writes the bool result as the Integer 1 or 0. The result
 * goes into the slot of the first argument, or at esp when there are no arguments.
 */
using System;
using System.Reflection;

using ILRuntime.CLR.Method;
using ILRuntime.CLR.Utils;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    class TorsaVia_WorldBoss_WorldBossBattle_Binding
    {
        public unsafe static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
            MethodBase method;
            Type[] args;
            Type type = typeof(global::TorsaVia.WorldBoss.WorldBossBattle);
            args = new Type[]{};
            // The property is looked up through its accessor method name, get_Active, with an
            // empty argument list.
            method = type.GetMethod("get_Active", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_Active_0);
            args = new Type[]{typeof(global::BattleManager), typeof(System.Boolean), typeof(System.Boolean), typeof(System.String)};
            method = type.GetMethod("Finish", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Finish_1);
        }


        static unsafe StackObject* get_Active_0(ILIntepreter __intp, StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // get_Active takes no arguments, so the result is written at esp itself and the stack
            // grows by one slot.
            StackObject* __ret = ILIntepreter.Minus(__esp, 0);

            var result_of_this_method = global::TorsaVia.WorldBoss.WorldBossBattle.Active;

            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }

        static unsafe StackObject* Finish_1(ILIntepreter __intp, StackObject* __esp, ILRuntime.Other.UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The four arguments fill esp - 4 to esp - 1. The result replaces the first one at esp
            // - 4, and esp - 3 is returned, so the stack shrinks by three slots in total.
            StackObject* __ret = ILIntepreter.Minus(__esp, 4);
            StackObject* ptr_of_this_method;
            // The last parameter is on top of the stack: esp - 1 is reason, esp - 2 is the third
            // parameter, esp - 3 is the second, and esp - 4 is bm. This one pointer is reused for
            // each slot in turn.
            StackObject* __param_3_ptr = ILIntepreter.Minus(__esp, 1);
            System.String reason = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(__param_3_ptr, __domain, __mStack));
            __intp.Free(__param_3_ptr);

            __param_3_ptr = ILIntepreter.Minus(__esp, 2);
            // The bool slots hold integers, not object references, so they are not freed. Only the
            // exact value 1 reads as true.
            System.Boolean victory = (int)__param_3_ptr->Value == 1;

            __param_3_ptr = ILIntepreter.Minus(__esp, 3);
            System.Boolean turnTimedOut = (int)__param_3_ptr->Value == 1;

            __param_3_ptr = ILIntepreter.Minus(__esp, 4);
            global::BattleManager bm = (global::BattleManager)typeof(global::BattleManager).CheckCLRTypes(StackObject.ToObject(__param_3_ptr, __domain, __mStack));
            __intp.Free(__param_3_ptr);


            // The values are passed in declared order: bm, then the second, third and fourth
            // parameters.
            var result_of_this_method = global::TorsaVia.WorldBoss.WorldBossBattle.Finish(bm, turnTimedOut, victory, reason);

            ptr_of_this_method = ILIntepreter.Minus(__esp, 4);
            // A true result is stored as 1 and false as 0, in the slot where bm was.
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }



    }
}
