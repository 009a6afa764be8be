/*
 * Exposes the int field step of DzProgress to interpreted code through a boxed getter and setter.
 * It also registers a stack copy and assign pair that skip boxing by reading and writing the stack
 * slot's Value directly.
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

    internal class TorsaVia_WorldBoss_DzProgress_Binding {
        public static unsafe void Register(AppDomain app) {
            BindingFlags flag = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.DeclaredOnly;
            FieldInfo field;
            field = typeof(TorsaVia.WorldBoss.DzProgress).GetField("step", flag);
            app.RegisterCLRFieldGetter(field, get_step_0);
            app.RegisterCLRFieldSetter(field, set_step_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_step_0, AssignFromStack_step_0);
        }


        static object get_step_0(ref object o) {
            return ((TorsaVia.WorldBoss.DzProgress)o).step;
        }

        static unsafe StackObject* CopyToStack_step_0(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack) {
            var result_of_this_method = ((TorsaVia.WorldBoss.DzProgress)o).step;
            // Marking the slot Integer tells the interpreter how to read Value; step = 3 leaves
            // Integer and 3 in __ret, and __ret + 1 is returned.
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// v must be a boxed int; unboxing any other boxed numeric type throws
        /// InvalidCastException.
        /// </summary>
        static void set_step_0(ref object o, object v) {
            ((TorsaVia.WorldBoss.DzProgress)o).step = (System.Int32)v;
        }

        static unsafe StackObject* AssignFromStack_step_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack) {
            AppDomain __domain = __intp.AppDomain;
            // The slot is read as a raw int, and the same pointer is handed back.
            int @step = ptr_of_this_method->Value;
            ((TorsaVia.WorldBoss.DzProgress)o).step = @step;
            return ptr_of_this_method;
        }
    }
}
