/*
 * Binds two fields of DzBagItem for interpreted code, the string id and the int num, each with a
 * boxed getter and setter and a stack copy and assign pair. The two fields move through the
 * interpreter stack differently. id is an object reference kept on the managed stack, while num is
 * written into and read from the stack slot's Value directly with no managed-stack entry.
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

    internal class TorsaVia_WorldBoss_DzBagItem_Binding {
        public static unsafe void Register(AppDomain app) {
            BindingFlags flag = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.DeclaredOnly;
            FieldInfo field;
            Type type = typeof(TorsaVia.WorldBoss.DzBagItem);
            field = type.GetField("id", flag);
            app.RegisterCLRFieldGetter(field, get_id_0);
            app.RegisterCLRFieldSetter(field, set_id_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_id_0, AssignFromStack_id_0);
            field = type.GetField("num", flag);
            app.RegisterCLRFieldGetter(field, get_num_1);
            app.RegisterCLRFieldSetter(field, set_num_1);
            app.RegisterCLRFieldBinding(field, CopyToStack_num_1, AssignFromStack_num_1);
        }


        static object get_id_0(ref object o) {
            return ((TorsaVia.WorldBoss.DzBagItem)o).id;
        }

        static unsafe StackObject* CopyToStack_id_0(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack) {
            var result_of_this_method = ((TorsaVia.WorldBoss.DzBagItem)o).id;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        static void set_id_0(ref object o, object v) {
            ((TorsaVia.WorldBoss.DzBagItem)o).id = (System.String)v;
        }

        static unsafe StackObject* AssignFromStack_id_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack) {
            AppDomain __domain = __intp.AppDomain;
            string @id = (string)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((TorsaVia.WorldBoss.DzBagItem)o).id = @id;
            return ptr_of_this_method;
        }

        static object get_num_1(ref object o) {
            return ((TorsaVia.WorldBoss.DzBagItem)o).num;
        }

        static unsafe StackObject* CopyToStack_num_1(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack) {
            var result_of_this_method = ((TorsaVia.WorldBoss.DzBagItem)o).num;
            // num is an int, so it fits in the slot itself: for num = 5 the slot becomes
            // ObjectType Integer with Value 5, and the returned pointer is __ret + 1, one past the
            // written slot.
            __ret->ObjectType = ObjectTypes.Integer;
            __ret->Value = result_of_this_method;
            return __ret + 1;
        }

        /// <summary>
        /// Unboxing with (System.Int32) needs v to be a boxed int exactly; a boxed long or short
        /// throws InvalidCastException rather than converting.
        /// </summary>
        static void set_num_1(ref object o, object v) {
            ((TorsaVia.WorldBoss.DzBagItem)o).num = (System.Int32)v;
        }

        static unsafe StackObject* AssignFromStack_num_1(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack) {
            AppDomain __domain = __intp.AppDomain;
            // Reads the int straight from the slot's Value without checking its ObjectType, so the
            // caller must place an int-valued slot here.
            int @num = ptr_of_this_method->Value;
            ((TorsaVia.WorldBoss.DzBagItem)o).num = @num;
            return ptr_of_this_method;
        }
    }
}
