/*
 * Gives interpreted code direct access to the static boolean field TeamRules.CanUseLure through
 * delegates registered with the ILRuntime AppDomain. Because the field is static, every accessor
 * ignores the object argument o and reads or writes the class field itself. As a result, all
 * interpreted callers share one value.
 */
using System;
using System.Reflection;

using ILRuntime.Other;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    unsafe class TeamRules_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // Static is included here because CanUseLure is a static field.
            BindingFlags flag = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            FieldInfo field;
            Type type = typeof(global::TeamRules);

            field = type.GetField("CanUseLure", flag);
            app.RegisterCLRFieldGetter(field, get_CanUseLure_0);
            app.RegisterCLRFieldSetter(field, set_CanUseLure_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_CanUseLure_0, AssignFromStack_CanUseLure_0);

        }


        static object get_CanUseLure_0(ref object o)
        {
            return global::TeamRules.CanUseLure;
        }

        static StackObject* CopyToStack_CanUseLure_0(ref object o, ILIntepreter __intp, StackObject* __ret, UncheckedList<object> __mStack)
        {
            var result_of_this_method = global::TeamRules.CanUseLure;
            __ret->ObjectType = ObjectTypes.Integer;
            // True is stored as integer 1 and false as 0 on the interpreter stack.
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }

        static void set_CanUseLure_0(ref object o, object v)
        {
            // The boxed value must be a bool, or the cast throws.
            global::TeamRules.CanUseLure = (System.Boolean)v;
        }

        static StackObject* AssignFromStack_CanUseLure_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Any stack value other than 1 becomes false.
            System.Boolean @CanUseLure = ptr_of_this_method->Value == 1;
            global::TeamRules.CanUseLure = CanUseLure;
            return ptr_of_this_method;
        }





    }
}
