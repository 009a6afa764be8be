/*
 * Exposes the string field id of WbAttackEffect to interpreted code with a boxed getter and setter
 * and a stack copy and assign pair. All four cast the target object to WbAttackEffect, so passing
 * any other type throws InvalidCastException.
 */
namespace ILRuntime.Runtime.Generated {
    using System;
    using System.Reflection;
    using ILRuntime.CLR.Method;
    using ILRuntime.CLR.Utils;
    using ILRuntime.Runtime.Enviorment;
    using ILRuntime.Runtime.Intepreter;
    using ILRuntime.Runtime.Stack;
    using TorsaVia.WorldBoss;
    using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

    internal class TorsaVia_WorldBoss_WbAttackEffect_Binding {
        public static unsafe void Register(AppDomain app) {
            BindingFlags flag = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.DeclaredOnly;
            FieldInfo field;
            field = typeof(TorsaVia.WorldBoss.WbAttackEffect).GetField("id", flag);
            app.RegisterCLRFieldGetter(field, get_id_0);
            app.RegisterCLRFieldSetter(field, set_id_0);
            // RegisterCLRFieldBinding adds the stack-based path alongside the getter and setter
            // registered on the two lines above.
            app.RegisterCLRFieldBinding(field, CopyToStack_id_0, AssignFromStack_id_0);
        }


        static object get_id_0(ref object o) {
            return ((TorsaVia.WorldBoss.WbAttackEffect)o).id;
        }

        /// <summary>
        /// The string is pushed by reference through the managed stack, and the returned pointer is
        /// one past __ret.
        /// </summary>
        static unsafe StackObject* CopyToStack_id_0(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack) {
            var result_of_this_method = ((TorsaVia.WorldBoss.WbAttackEffect)o).id;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_id_0(ref object o, object v) {
            ((TorsaVia.WorldBoss.WbAttackEffect)o).id = (System.String)v;
        }

        /// <summary>
        /// Stores the slot's value into id after the string cast and returns the pointer it
        /// received.
        /// </summary>
        static unsafe StackObject* AssignFromStack_id_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack) {
            AppDomain __domain = __intp.AppDomain;
            string @id = (string)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((TorsaVia.WorldBoss.WbAttackEffect)o).id = @id;
            return ptr_of_this_method;
        }
    }
}
