/*
 * Lets scripts running in the ILRuntime interpreter call members of WorldBossEpilogueClient
 * directly instead of through reflection. Register finds each member by name and exact parameter
 * types and pairs it with a static handler. Each handler reads the receiver and arguments from the
 * interpreter stack, calls the real member, and writes the result into the slot where those values
 * began. The static field Current gets two kinds of accessor: a plain object getter and setter,
 * and a pair that copies the value to or from a stack slot.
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
    unsafe partial class TorsaVia_WorldBoss_WorldBossEpilogueClient_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // DeclaredOnly limits lookups to members declared on this type itself, and only public
            // members match, so an inherited or non-public member with the same name is not picked
            // up.
            BindingFlags flag = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly | BindingFlags.FlattenHierarchy;
            MethodBase method;
            FieldInfo field;
            Type[] args;
            Type type = typeof(global::TorsaVia.WorldBoss.WorldBossEpilogueClient);
            // An empty type array selects the parameterless overload; the State property is found
            // through its accessor method name, get_State.
            args = new Type[]{};
            method = type.GetMethod("get_State", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, get_State_0);
            args = new Type[]{typeof(System.Int64)};
            method = type.GetMethod("Tick", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Tick_1);
            args = new Type[]{typeof(System.Int64)};
            method = type.GetMethod("CanQuery", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, CanQuery_2);
            args = new Type[]{typeof(System.String)};
            method = type.GetMethod("Action", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Action_3);
            args = new Type[]{typeof(global::TorsaVia.WorldBoss.WbEpilogueResult)};
            method = type.GetMethod("Result", flag, null, args, null);
            app.RegisterCLRMethodRedirection(method, Result_4);

            // The getter and setter serve boxed object access to the field, while the copy and
            // assign pair serve interpreted code that reads or writes the field on its own stack.
            field = type.GetField("Current", flag);
            app.RegisterCLRFieldGetter(field, get_Current_0);
            app.RegisterCLRFieldSetter(field, set_Current_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_Current_0, AssignFromStack_Current_0);


        }


        /// <summary>
        /// The only stack entry is the receiver at __esp - 1, so the State value overwrites that
        /// same slot and the stack neither grows nor shrinks.
        /// </summary>
        static StackObject* get_State_0(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            StackObject* __ret = __esp - 1;
            StackObject* ptr_of_this_method;
            ptr_of_this_method = __esp - 1;
            global::TorsaVia.WorldBoss.WorldBossEpilogueClient instance_of_this_method = (global::TorsaVia.WorldBoss.WorldBossEpilogueClient)typeof(global::TorsaVia.WorldBoss.WorldBossEpilogueClient).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            // Free drops the slot's reference in __mStack once the object has been read; the local
            // variable keeps the instance alive for the call.
            __intp.Free(ptr_of_this_method);

            var result_of_this_method = instance_of_this_method.State;

            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static StackObject* Action_3(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Values are read from the top down: the string argument sits at __esp - 1 and the
            // receiver at __esp - 2. The result goes into the receiver's slot, so two entries
            // become one.
            StackObject* __ret = __esp - 2;
            StackObject* ptr_of_this_method;
            ptr_of_this_method = __esp - 1;
            System.String action = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            ptr_of_this_method = __esp - 2;
            global::TorsaVia.WorldBoss.WorldBossEpilogueClient instance_of_this_method = (global::TorsaVia.WorldBoss.WorldBossEpilogueClient)typeof(global::TorsaVia.WorldBoss.WorldBossEpilogueClient).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);

            var result_of_this_method = instance_of_this_method.Action(action);

            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static StackObject* Result_4(ILIntepreter __intp, StackObject* __esp, UncheckedList<object> __mStack, CLRMethod __method, bool isNewObj)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Result is static, so there is no receiver and the payload is the only entry; the
            // return value takes over the payload's slot.
            StackObject* __ret = __esp - 1;
            StackObject* ptr_of_this_method;
            ptr_of_this_method = __esp - 1;
            global::TorsaVia.WorldBoss.WbEpilogueResult payload = (global::TorsaVia.WorldBoss.WbEpilogueResult)typeof(global::TorsaVia.WorldBoss.WbEpilogueResult).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            __intp.Free(ptr_of_this_method);


            var result_of_this_method = global::TorsaVia.WorldBoss.WorldBossEpilogueClient.Result(payload);

            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }



        /// <summary>
        /// The ref parameter carries an instance for instance fields; Current is static, so it is
        /// ignored here and in the three accessors below.
        /// </summary>
        static object get_Current_0(ref object o)
        {
            return global::TorsaVia.WorldBoss.WorldBossEpilogueClient.Current;
        }

        /// <summary>
        /// PushObject stores the value at __ret and returns the next free slot.
        /// </summary>
        static StackObject* CopyToStack_Current_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::TorsaVia.WorldBoss.WorldBossEpilogueClient.Current;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_Current_0(ref object o, object v)
        {
            // A null v stays null; any other object that is not a WorldBossEpilogueClient throws
            // InvalidCastException.
            global::TorsaVia.WorldBoss.WorldBossEpilogueClient.Current = (global::TorsaVia.WorldBoss.WorldBossEpilogueClient)v;
        }

        /// <summary>
        /// Reads the object held at ptr_of_this_method, checks it against the field type, stores it
        /// in Current, and hands back the same pointer.
        /// </summary>
        static StackObject* AssignFromStack_Current_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            global::TorsaVia.WorldBoss.WorldBossEpilogueClient.Current = (global::TorsaVia.WorldBoss.WorldBossEpilogueClient)typeof(global::TorsaVia.WorldBoss.WorldBossEpilogueClient).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            return ptr_of_this_method;
        }



    }
}
