/*
 * Lets interpreted script code get and set the string field id of EnemyGetItem. Register attaches
 * the object-based getter and setter and the stack-based pair to the same field. Strings travel
 * through the interpreter's managed object list, not a value slot. Register has to be called on
 * the AppDomain before script code accesses the field.
 */
using System;
using System.Reflection;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using ILRuntime.Reflection;
using ILRuntime.CLR.Utils;
using AutoList = ILRuntime.Other.UncheckedList<object>;

namespace ILRuntime.Runtime.Generated
{
    unsafe class EnemyGetItem_Binding
    {
        public static void Register(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            BindingFlags flag = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            Type[] args;
            Type type = typeof(global::EnemyGetItem);

            FieldInfo field;
            Type[] Params;
            Type arg_ret;


            field = type.GetField("id", flag);
            app.RegisterCLRFieldGetter(field, get_id_0);
            app.RegisterCLRFieldSetter(field, set_id_0);
            app.RegisterCLRFieldBinding(field, CopyToStack_id_0, AssignFromStack_id_0);


        }



        static object get_id_0(ref object o)
        {
            return ((global::EnemyGetItem)o).id;
        }

        /// <summary>
        /// PushObject places the string reference in __mStack and returns the slot after the one it
        /// filled.
        /// </summary>
        static StackObject* CopyToStack_id_0(ref object o, ILIntepreter __intp, StackObject* __ret, AutoList __mStack)
        {
            var result_of_this_method = ((global::EnemyGetItem)o).id;
            return ILIntepreter.PushObject(__ret, __mStack, result_of_this_method);
        }

        /// <summary>
        /// Null is accepted and clears id. Any object other than a string throws
        /// InvalidCastException.
        /// </summary>
        static void set_id_0(ref object o, object v)
        {
            ((global::EnemyGetItem)o).id = (System.String)v;
        }

        static StackObject* AssignFromStack_id_0(ref object o, ILIntepreter __intp, StackObject* ptr_of_this_method, AutoList __mStack)
        {
            ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
            // The slot is turned back into a CLR object and checked against String before it is
            // cast, so a value of another type fails here.
            var @id = (System.String)typeof(System.String).CheckCLRTypes(StackObject.ToObject(ptr_of_this_method, __domain, __mStack));
            ((global::EnemyGetItem)o).id = @id;
            // The slot itself is left in place for the caller.
            return ptr_of_this_method;
        }


    }
}
