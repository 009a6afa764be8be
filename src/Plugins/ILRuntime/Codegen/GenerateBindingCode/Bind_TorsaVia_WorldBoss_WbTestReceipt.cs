/*
 * Lets interpreted code read and write the bool field ok on WbTestReceipt, through a boxed getter
 * and setter and through stack copy and assign callbacks that hold the bool as an integer.
 */
using System;
using System.Reflection;

using ILRuntime.CLR.Method;
using ILRuntime.CLR.Utils;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Generated
{
    class TorsaVia_WorldBoss_WbTestReceipt_Binding
    {
        public unsafe static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
            FieldInfo field;
            Type[] args;
            Type type = typeof(global::TorsaVia.WorldBoss.WbTestReceipt);
            args = new Type[]{};
            field = type.GetField("ok", flag);
            app.RegisterCLRFieldGetter(field, get_ok_0);
            app.RegisterCLRFieldSetter(field, set_ok_0);
            // The copy and assign callbacks turn the bool into the integers 1 and 0 and back.
            app.RegisterCLRFieldBinding(field, CopyToStack_ok_0, AssignFromStack_ok_0);


        }


        static object get_ok_0(ref object o)
        {
            return ((global::TorsaVia.WorldBoss.WbTestReceipt)o).ok;
        }
        static unsafe StackObject* CopyToStack_ok_0(ref object o, ILIntepreter __intp, StackObject* __ret, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            var result_of_this_method = ((global::TorsaVia.WorldBoss.WbTestReceipt)o).ok;
            __ret->ObjectType = ObjectTypes.Integer;
            // A bool is stored as an Integer slot: true becomes 1 and false becomes 0.
            __ret->Value = result_of_this_method ? 1 : 0;
            return __ret + 1;
        }
        /// <summary>
        /// v must be a boxed bool. A boxed int such as (object)1 throws on unboxing.
        /// </summary>
        static void set_ok_0(ref object o, object v)
        {
            ((global::TorsaVia.WorldBoss.WbTestReceipt)o).ok = (System.Boolean)v;
        }
        static unsafe StackObject* AssignFromStack_ok_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, ILRuntime.Other.UncheckedList<object> __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // Only the exact value 1 reads as true. Any other value, such as 2 or -1, assigns
            // false.
            System.Boolean @ok = (int)ptr_of_this_method->Value == 1;
            ((global::TorsaVia.WorldBoss.WbTestReceipt)o).ok = @ok;
            return ptr_of_this_method;
        }



    }
}
