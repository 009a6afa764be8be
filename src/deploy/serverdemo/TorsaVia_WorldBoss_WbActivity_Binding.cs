/*
 * Exposes five fields of WbActivity to interpreted code: the long fields endTime, curHp and maxHp,
 * the int status and the string bossName. Register looks each field up by name and registers a
 * boxed getter, a boxed setter and a stack copy and assign pair for it. The boxed accessors pass
 * values as object and unbox with casts. status moves through a stack slot's integer Value
 * directly, and bossName travels as a reference on the managed object stack.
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

    internal partial class TorsaVia_WorldBoss_WbActivity_Binding {
        public static unsafe void Register(AppDomain app) {
            BindingFlags flag = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.DeclaredOnly;
            FieldInfo field;
            Type type = typeof(TorsaVia.WorldBoss.WbActivity);
            // The same field variable is reused for every lookup, so each field's registrations
            // must come right after its own GetField call.
            field = type.GetField("endTime", flag);
            app.RegisterCLRFieldGetter(field, get_endTime_0);
            app.RegisterCLRFieldSetter(field, set_endTime_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_endTime_0, AssignFromStack_endTime_0);
            field = type.GetField("curHp", flag);
            app.RegisterCLRFieldGetter(field, get_curHp_1);
            app.RegisterCLRFieldSetter(field, set_curHp_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_curHp_1, AssignFromStack_curHp_1);
            field = type.GetField("status", flag);
            app.RegisterCLRFieldGetter(field, get_status_2);
            app.RegisterCLRFieldSetter(field, set_status_2);
            app.RegisterCLRFieldBinding(field, CopyToStack_status_2, AssignFromStack_status_2);
            field = type.GetField("maxHp", flag);
            app.RegisterCLRFieldGetter(field, get_maxHp_3);
            app.RegisterCLRFieldSetter(field, set_maxHp_3);
            app.RegisterCLRFieldBinding(field, CopyToStack_maxHp_3, AssignFromStack_maxHp_3);
            field = type.GetField("bossName", flag);
            app.RegisterCLRFieldGetter(field, get_bossName_4);
            app.RegisterCLRFieldSetter(field, set_bossName_4);
            app.RegisterCLRFieldBinding(field, CopyToStack_bossName_4, AssignFromStack_bossName_4);
        }


        static object get_endTime_0(ref object o) {
            // Returning the long through an object return type boxes it as Int64, the form
            // set_endTime_0 expects back.
            return ((TorsaVia.WorldBoss.WbActivity)o).endTime;
        }

        /// <summary>
        /// The cast unboxes, so v must be a boxed long: a boxed int such as 5 throws
        /// InvalidCastException, while 5L is stored.
        /// </summary>
        static void set_endTime_0(ref object o, object v) {
            ((TorsaVia.WorldBoss.WbActivity)o).endTime = (System.Int64)v;
        }

        static object get_curHp_1(ref object o) {
            return ((TorsaVia.WorldBoss.WbActivity)o).curHp;
        }

        /// <summary>
        /// The same unboxing rule as endTime applies: only a boxed Int64 is accepted for curHp.
        /// </summary>
        static void set_curHp_1(ref object o, object v) {
            ((TorsaVia.WorldBoss.WbActivity)o).curHp = (System.Int64)v;
        }

        static object get_status_2(ref object o) {
            return ((TorsaVia.WorldBoss.WbActivity)o).status;
        }

        static unsafe StackObject* CopyToStack_status_2(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack) {
            var result_of_this_method = ((TorsaVia.WorldBoss.WbActivity)o).status;
            // status is an int, so it is written into the slot itself with type Integer; for
            // status = 2 the slot holds Integer and 2, and the pointer past it is returned.
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        static void set_status_2(ref object o, object v) {
            ((TorsaVia.WorldBoss.WbActivity)o).status = (System.Int32)v;
        }

        /// <summary>
        /// Reads status as the slot's raw int Value and returns the slot pointer it was given.
        /// </summary>
        static unsafe StackObject* AssignFromStack_status_2(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack) {
            AppDomain __domain = __intp.AppDomain;
            int @status = ptr_of_this_method->Value;
            ((TorsaVia.WorldBoss.WbActivity)o).status = @status;
            return ptr_of_this_method;
        }


        static object get_maxHp_3(ref object o) {
            return ((TorsaVia.WorldBoss.WbActivity)o).maxHp;
        }

        /// <summary>
        /// maxHp follows the same Int64 unboxing rule as endTime and curHp.
        /// </summary>
        static void set_maxHp_3(ref object o, object v) {
            ((TorsaVia.WorldBoss.WbActivity)o).maxHp = (System.Int64)v;
        }


        static object get_bossName_4(ref object o) {
            return ((TorsaVia.WorldBoss.WbActivity)o).bossName;
        }

        static unsafe StackObject* CopyToStack_bossName_4(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack) {
            var result_of_this_method = ((TorsaVia.WorldBoss.WbActivity)o).bossName;
            // bossName is a reference, so PushObject records it on the managed stack instead of in
            // the slot's Value.
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_bossName_4(ref object o, object v) {
            ((TorsaVia.WorldBoss.WbActivity)o).bossName = (System.String)v;
        }

        static unsafe StackObject* AssignFromStack_bossName_4(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack) {
            AppDomain __domain = __intp.AppDomain;
            // The slot's object is converted with CheckCLRTypes and cast to string; any other type
            // makes the cast throw.
            string @bossName = (string)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((TorsaVia.WorldBoss.WbActivity)o).bossName = @bossName;
            return ptr_of_this_method;
        }
    }
}
